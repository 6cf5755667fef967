/*
 * Lists the flat set of transfer modules and defines the nested subsystem, section and item shape
 * for describing selectable transfer data. GetDefaultModules is the only logic here. The three
 * definition classes just hold values, and nothing here fills them.
 */
using System.Collections.Generic;

namespace GalleLio.Core
{
    public sealed class TransferModuleDefinition
    {
        public TransferModule Module { get; set; }
        public string Title { get; set; }
        public int Order { get; set; }
        public bool Implemented { get; set; }
        public override string ToString() { return Title; }
    }

    public static class TransferModuleCatalog
    {
        /// <summary>
        /// Builds a new list on each call, so callers may change it without affecting later calls.
        /// The entries are already in ascending Order, in steps of ten from 10 to 130, with Other
        /// placed last at 900. Every entry has Implemented set to false.
        /// </summary>
        public static IList<TransferModuleDefinition> GetDefaultModules()
        {
            return new List<TransferModuleDefinition>
            {
                new TransferModuleDefinition{Module=TransferModule.BaseInformation,Title="اطلاعات پایه",Order=10,Implemented=false},
                new TransferModuleDefinition{Module=TransferModule.AccountingDocuments,Title="اسناد حسابداری",Order=20,Implemented=false},
                new TransferModuleDefinition{Module=TransferModule.Receipts,Title="دریافت",Order=30,Implemented=false},
                new TransferModuleDefinition{Module=TransferModule.Payments,Title="پرداخت",Order=40,Implemented=false},
                new TransferModuleDefinition{Module=TransferModule.ReceivedChecks,Title="عملیات چک دریافتی",Order=50,Implemented=false},
                new TransferModuleDefinition{Module=TransferModule.PaidChecks,Title="عملیات چک پرداختی",Order=60,Implemented=false},
                new TransferModuleDefinition{Module=TransferModule.Inventory,Title="عملیات انبار",Order=70,Implemented=false},
                new TransferModuleDefinition{Module=TransferModule.Sales,Title="عملیات فروش",Order=80,Implemented=false},
                new TransferModuleDefinition{Module=TransferModule.PettyCash,Title="تنخواه\u200Cداری",Order=90,Implemented=false},
                new TransferModuleDefinition{Module=TransferModule.FixedAssets,Title="اموال و دارایی ثابت",Order=100,Implemented=false},
                new TransferModuleDefinition{Module=TransferModule.Payroll,Title="حقوق و دستمزد",Order=110,Implemented=false},
                new TransferModuleDefinition{Module=TransferModule.ProductionIndustrial,Title="تولید و صنعتی",Order=120,Implemented=false},
                new TransferModuleDefinition{Module=TransferModule.ForeignPurchase,Title="سفارشات و خرید خارجی",Order=130,Implemented=false},
                new TransferModuleDefinition{Module=TransferModule.Other,Title="سایر عملیات",Order=900,Implemented=false}
            };
        }
    }

    public sealed class TransferSelectionItemDefinition
    {
        public string Key { get; set; }
        public TransferSubsystem Subsystem { get; set; }
        public TransferSection Section { get; set; }
        public string Title { get; set; }
        public int Order { get; set; }
        /// <summary>
        /// Ties an item in the nested shape to a value of the flat TransferModule enum.
        /// </summary>
        public TransferModule LegacyModule { get; set; }
        public AccountingDocumentRelation AccountingDocumentRelation { get; set; }
        /// <summary>
        /// Not initialized, so it stays null until a caller sets it; the same holds for Items and
        /// Sections below.
        /// </summary>
        public IList<string> TableNames { get; set; }
        public override string ToString() { return Title; }
    }

    public sealed class TransferSectionDefinition
    {
        public TransferSection Section { get; set; }
        public string Title { get; set; }
        public int Order { get; set; }
        /// <summary>
        /// Items and Order are separate values here; nothing in these classes sorts by Order or
        /// checks it against Section.
        /// </summary>
        public IList<TransferSelectionItemDefinition> Items { get; set; }
    }

    public sealed class TransferSubsystemDefinition
    {
        public TransferSubsystem Subsystem { get; set; }
        public string Title { get; set; }
        public int Order { get; set; }
        public IList<TransferSectionDefinition> Sections { get; set; }
        public override string ToString() { return Title; }
    }
}
