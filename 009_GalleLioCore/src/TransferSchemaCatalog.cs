/*
 * Builds the fixed catalog of database tables a transfer can cover, grouped by module. Each entry
 * carries a Persian display title, an order within its module and a flag marking whether the
 * module needs the table. TransferTableDefinition describes one table and forms its
 * schema-qualified name. TransferSchemaCatalog.GetDefaultTables creates every definition through
 * the helper T, which always sets the schema to dbo and leaves the selection and section titles
 * unset. A TableInventoryItem from the preflight models holds one of these definitions next to the
 * existence flags and row counts found on each side.
 */
using System.Collections.Generic;

namespace GalleLio.Core
{
    /// <summary>
    /// One table in the transfer catalog. The catalog fills Module, TableName, Title, Order and
    /// RequiredForModule; the four selection and section titles stay settable, but the catalog's
    /// helper leaves them null.
    /// </summary>
    public sealed class TransferTableDefinition
    {
        /// <summary>
        /// The same table name can belong to more than one module; KasrDetail is listed under both
        /// Receipts and Payments.
        /// </summary>
        public TransferModule Module { get; set; }
        /// <summary>
        /// A null, empty or whitespace value is read as dbo when FullName is built.
        /// </summary>
        public string SchemaName { get; set; }
        /// <summary>
        /// Not unique within the catalog: tblTax appears twice under Payroll, with orders 47 and
        /// 120 and different titles, and KasrDetail appears in two modules. A key built from the
        /// name, or from FullName, alone would therefore collide. Names such as tblCustomer and
        /// tblEmploy are also returned by AccountingGroupTypeCatalog.GetRelatedTableName.
        /// </summary>
        public string TableName { get; set; }
        /// <summary>
        /// Persian text shown to the user; it is not used to identify the table.
        /// </summary>
        public string Title { get; set; }
        /// <summary>
        /// Only meaningful within one module. Values are not contiguous: Sales starts at 5, and
        /// FixedAssets uses 12, 14, 16, 18 and 19 between 10 and 20. Because entries of one module
        /// are not all adjacent in the list, position in the list does not give this order; the
        /// PaidChecks entries with order 10 and 20 are separated by other modules.
        /// </summary>
        public int Order { get; set; }
        /// <summary>
        /// False marks a table the module can do without, such as KasrDetail and many of the detail
        /// and lookup tables under FixedAssets, Payroll and ProductionIndustrial.
        /// </summary>
        public bool RequiredForModule { get; set; }
        /// <summary>
        /// This key and the three title properties below are never set by T, so they are null in
        /// every default definition.
        /// </summary>
        public string SelectionItemKey { get; set; }
        public string SelectionItemTitle { get; set; }
        public string SubsystemTitle { get; set; }
        public string SectionTitle { get; set; }

        public string FullName
        {
            // Substitutes dbo for a blank schema, so a null SchemaName with TableName "tblKala"
            // gives "dbo.tblKala". No brackets or quoting are added to either part.
            get { return (string.IsNullOrWhiteSpace(SchemaName) ? "dbo" : SchemaName) + "." + TableName; }
        }
    }

    /// <summary>
    /// Stateless holder of the default definitions; every call rebuilds them.
    /// </summary>
    public static class TransferSchemaCatalog
    {
        /// <summary>
        /// Returns a newly built list with new definition objects on every call, so a caller may
        /// add, remove, reorder or edit entries without affecting later calls.
        /// </summary>
        public static IList<TransferTableDefinition> GetDefaultTables()
        {
            // Entries are mostly grouped by module, but not strictly. The first PaidChecks entry,
            // tblDastehCheck, sits between BaseInformation and AccountingDocuments, and the other
            // PaidChecks entries come after ReceivedChecks. Main tables are usually marked
            // required, while many dependent detail, link and lookup tables are marked optional.
            // The duplicated names noted on TableName, KasrDetail and tblTax, keep their own
            // module, title and order here. A caller that needs one entry per physical table has
            // to group by FullName itself.
            return new List<TransferTableDefinition>
            {
                T(TransferModule.BaseInformation,"tblCoding","کدینگ حسابداری",10,true),
                T(TransferModule.BaseInformation,"tblDetailGroup","گروه تفصیلی",20,true),
                T(TransferModule.BaseInformation,"tblSubDetailGroup","تفصیلی",30,true),
                T(TransferModule.BaseInformation,"tblCustomer","اشخاص / طرف حساب‌ها",40,true),
                T(TransferModule.BaseInformation,"Coding2DetailGroup","ارتباط کدینگ و گروه تفصیلی",50,true),
                T(TransferModule.BaseInformation,"TUA_User","کاربران",60,true),
                T(TransferModule.BaseInformation,"TUA_ChildUser","ارتباط کاربران زیرمجموعه",70,true),
                T(TransferModule.BaseInformation,"Cash","صندوق‌ها",80,true),
                T(TransferModule.BaseInformation,"tblAccountNo","حساب‌های بانکی",90,true),
                T(TransferModule.PaidChecks,"tblDastehCheck","دسته‌چک",10,true),
                T(TransferModule.AccountingDocuments,"tblSanad","سند حسابداری",10,true),
                T(TransferModule.AccountingDocuments,"tblSanadrad","آرتیکل سند حسابداری",20,true),
                T(TransferModule.Receipts,"tblDaryaft","دریافت",10,true),
                T(TransferModule.Receipts,"DaryaftDetail","جزئیات دریافت",20,true),
                T(TransferModule.Receipts,"KasrDetail","کسورات دریافت / پرداخت",30,false),
                T(TransferModule.Payments,"tblPardakht","پرداخت",10,true),
                T(TransferModule.Payments,"PardakhtDetail","جزئیات پرداخت",20,true),
                T(TransferModule.Payments,"KasrDetail","کسورات دریافت / پرداخت",30,false),
                T(TransferModule.ReceivedChecks,"tblChkd","چک‌های دریافتی",10,true),
                T(TransferModule.ReceivedChecks,"TransChkdMaster","سرآیند عملیات چک دریافتی",20,false),
                T(TransferModule.ReceivedChecks,"tblTransChkd","جزئیات عملیات چک دریافتی",30,false),
                T(TransferModule.ReceivedChecks,"PassChkd","وصول / نقد چک دریافتی",40,false),
                T(TransferModule.PaidChecks,"tblCheckDetail","چک‌های پرداختی",20,true),
                T(TransferModule.PaidChecks,"tblChkpPass","وصول چک پرداختی",30,false),
                T(TransferModule.PaidChecks,"tblChkpEbtal","ابطال چک پرداختی",40,false),
                T(TransferModule.Inventory,"InvKalaType","نوع کالا",10,true),
                T(TransferModule.Inventory,"tblKala","کالا",20,true),
                T(TransferModule.Inventory,"tblInv","انبار",30,true),
                T(TransferModule.Inventory,"tblReceiptStock","رسید انبار",40,true),
                T(TransferModule.Inventory,"tblReceiptStockItem","اقلام رسید انبار",50,true),
                T(TransferModule.Inventory,"tblOrderStock","حواله انبار",60,true),
                T(TransferModule.Inventory,"tblOrderStockItems","اقلام حواله انبار",70,true),
                T(TransferModule.Inventory,"tblTransfer","انتقال بین انبارها",80,true),
                T(TransferModule.Inventory,"tblTransferItems","اقلام انتقال بین انبارها",90,true),
                T(TransferModule.Sales,"SaleElement","عوامل فروش",5, true),
                T(TransferModule.Sales, "SaleFactorMaster", "فاکتور فروش", 10,true),
                T(TransferModule.Sales, "SaleFactorDetail", "جزئیات فاکتور فروش", 20,true),
                T(TransferModule.Sales, "SaleFactorElement", "عوامل سطح فاکتور", 30,false),
                T(TransferModule.Sales, "SaleFactorDetailElement", "عوامل سطح ردیف فاکتور", 40,false),
                T(TransferModule.Sales, "SaleReturnFactorMaster", "برگشت از فروش", 50,true),
                T(TransferModule.Sales, "SaleReturnFactorDetail", "جزئیات برگشت از فروش", 60,true),
                T(TransferModule.Sales, "SaleReturnFactorDetailElement", "عوامل ردیف برگشت از فروش", 70,false),
                T(TransferModule.FixedAssets, "ChattelsKind", "نوع مال", 10, true),
                T(TransferModule.FixedAssets, "AssetCodingSanad", "کدینگ حسابداری نوع مال", 12, false),
                T(TransferModule.FixedAssets, "AssetAccKind", "نوع حساب اموال", 14, false),
                T(TransferModule.FixedAssets, "AssetIntroType", "نوع معرفی اموال", 16, false),
                T(TransferModule.FixedAssets, "ChattelsCreatType", "نوع ایجاد مال", 18, false),
                T(TransferModule.FixedAssets, "DemolType", "نوع استهلاک", 19, false),
                T(TransferModule.FixedAssets, "ChattelsTransferable", "نوع انتقال‌پذیری مال", 20, false),
                T(TransferModule.FixedAssets, "AssetsDivision", "تقسیم‌بندی اموال", 30, true),
                T(TransferModule.FixedAssets, "AssetsDivisionToKala", "ارتباط تقسیم‌بندی اموال با کالا", 32, false),
                T(TransferModule.FixedAssets, "ChattelsInfo", "اطلاعات مال", 40, true),
                T(TransferModule.FixedAssets, "Relation_orderStockItem_ChattelsInfo", "ارتباط مال با قلم حواله", 42, false),
                T(TransferModule.FixedAssets, "ReceiptAssets", "رسید اموال", 50, true),
                T(TransferModule.FixedAssets, "ReceiptAssetsItem", "اقلام رسید اموال", 60, true),
                T(TransferModule.FixedAssets, "OtherCostAssets", "هزینه‌های جانبی رسید اموال", 62, false),
                T(TransferModule.FixedAssets, "AssetsExitFromOrgan", "خروج اموال از سازمان", 70, true),
                T(TransferModule.FixedAssets, "AssetsExitFromOrganDetail", "جزئیات خروج اموال", 80, true),
                T(TransferModule.FixedAssets, "ExitOfOrganization", "نوع خروج از سازمان", 82, false),
                T(TransferModule.FixedAssets, "AssetsEsghat", "اسقاط اموال", 90, true),
                T(TransferModule.FixedAssets, "AssetsEsghatDetail", "جزئیات اسقاط اموال", 100, true),
                T(TransferModule.FixedAssets, "AssetsDemolition", "استهلاک اموال", 110, true),
                T(TransferModule.FixedAssets, "AssetsDemolitionDetail", "جزئیات استهلاک اموال", 120, true),
                T(TransferModule.FixedAssets, "AssetsTransfer", "جابجایی اموال", 130, true),
                T(TransferModule.FixedAssets, "AssetsTransferDetail", "جزئیات جابجایی اموال", 140, true),
                T(TransferModule.FixedAssets, "AssetsRevaluation", "تجدید ارزیابی اموال", 150, true),
                T(TransferModule.FixedAssets, "AssetsRevaluationDetail", "جزئیات تجدید ارزیابی اموال", 160, true),
                T(TransferModule.FixedAssets, "AssetsBasicRepair", "تعمیر اساسی اموال", 170, true),
                T(TransferModule.FixedAssets, "AssetsSurPlus", "اعلام مازاد اموال", 180, true),
                T(TransferModule.FixedAssets, "AssetsSurPlusDetail", "جزئیات اعلام مازاد اموال", 190, true),
                T(TransferModule.FixedAssets, "AssetsUseSurPlus", "تحویل / استفاده از مازاد اموال", 200, true),
                T(TransferModule.FixedAssets, "AssetsUseSurPlusDetail", "جزئیات استفاده از مازاد اموال", 210, true),
                T(TransferModule.Payroll, "tblEmploy", "پرسنل", 10, true),
                T(TransferModule.Payroll, "tblEmpParam", "پارامترهای حقوق", 20, true),
                T(TransferModule.Payroll, "tblHokmParam", "پارامترهای حکم", 25, false),
                T(TransferModule.Payroll, "tblChangeParam", "پارامترهای کارکرد", 30, false),
                T(TransferModule.Payroll, "tblKasrParam", "پارامترهای کسورات", 35, false),
                T(TransferModule.Payroll, "tblConstant", "ثابت‌های حقوق", 40, false),
                T(TransferModule.Payroll, "SalaryOption", "گزینه‌های حقوق", 45, false),
                T(TransferModule.Payroll, "tblTaxMaster", "تعریف مالیات حقوق سالانه", 46, false),
                T(TransferModule.Payroll, "tblTax", "پلکان مالیات حقوق سالانه", 47, false),
                T(TransferModule.Payroll, "tblFormula", "فرمول حقوق", 50, true),
                T(TransferModule.Payroll, "CodingSalary", "کدینگ حقوق", 60, true),
                T(TransferModule.Payroll, "CodingSalaryToCenterBace", "اتصال کدینگ حقوق به مرکز", 65, false),
                T(TransferModule.Payroll, "CodingSalarySaveToCenterBace", "اتصال ذخیره کدینگ حقوق به مرکز", 70, false),
                T(TransferModule.Payroll, "PayrollItems", "گروه آیتم‌های پرداخت حقوق", 80, true),
                T(TransferModule.Payroll, "PayrollItemsDetail", "جزئیات گروه آیتم‌های پرداخت", 85, false),
                T(TransferModule.Payroll, "tblChange", "کارکرد ماهانه", 90, true),
                T(TransferModule.Payroll, "tblSalary", "حقوق محاسبه‌شده", 100, true),
                T(TransferModule.Payroll, "tblTotal", "جمع حقوق", 110, false),
                T(TransferModule.Payroll, "tblTax", "مالیات حقوق", 120, false),
                T(TransferModule.Payroll, "SalaryTax", "سند مالیات حقوق", 130, false),
                T(TransferModule.Payroll, "SalarySanadNo", "ارتباط سند حقوق", 140, false),
                T(TransferModule.Payroll, "PayrolEid", "عیدی", 150, true),
                T(TransferModule.Payroll, "PayrolEidDetail", "جزئیات عیدی", 155, false),
                T(TransferModule.Payroll, "PayrolSanavat", "سنوات", 160, true),
                T(TransferModule.Payroll, "PayrolSanavatDetail", "جزئیات سنوات", 165, false),
                T(TransferModule.Payroll, "PayrollPardakht", "پرداخت حقوق", 170, true),
                T(TransferModule.Payroll, "PayrollPardakhtDetail", "جزئیات پرداخت حقوق", 175, false),
                T(TransferModule.Payroll, "PayMosaede", "پرداخت مساعده", 180, true),
                T(TransferModule.Payroll, "PayMosaedeDetail", "جزئیات مساعده", 185, false),
                T(TransferModule.Payroll, "tblLoans", "وام پرسنلی", 190, true),
                T(TransferModule.Payroll, "LoansType", "نوع وام", 195, false),
                T(TransferModule.Payroll, "tblLoansType", "نوع وام قدیمی", 196, false),
                T(TransferModule.ProductionIndustrial, "WorkStation", "ایستگاه کاری", 10, true),
                T(TransferModule.ProductionIndustrial, "WorkStationToService", "خدمات ایستگاه کاری", 15, false),
                T(TransferModule.ProductionIndustrial, "ServiceStandard", "استاندارد خدمت", 18, false),
                T(TransferModule.ProductionIndustrial, "Formula", "فرمول تولید", 20, true),
                T(TransferModule.ProductionIndustrial, "Ingredients", "مواد اولیه فرمول", 30, true),
                T(TransferModule.ProductionIndustrial, "Capsule", "محصول/کپسول فرمول", 40, false),
                T(TransferModule.ProductionIndustrial, "LossProduct", "ضایعات فرمول", 50, false),
                T(TransferModule.ProductionIndustrial, "FormulaToCenterBase", "مراکز فرمول", 52, false),
                T(TransferModule.ProductionIndustrial, "FormulaToWorkStation", "ایستگاه‌های فرمول", 54, false),
                T(TransferModule.ProductionIndustrial, "FormulaQualityControl", "کنترل کیفیت فرمول", 56, false),
                T(TransferModule.ProductionIndustrial, "TestMethod", "روش آزمون", 58, true),
                T(TransferModule.ProductionIndustrial, "QCIndex", "شاخص کنترل کیفیت", 59, true),
                T(TransferModule.ProductionIndustrial, "IndProductionLine", "خط تولید", 60, true),
                T(TransferModule.ProductionIndustrial, "NerkhJazb", "نرخ جذب", 62, true),
                T(TransferModule.ProductionIndustrial, "NerkhJazbDetail", "حساب‌های نرخ جذب", 63, false),
                T(TransferModule.ProductionIndustrial, "ProductionOrder", "سفارش تولید", 70, true),
                T(TransferModule.ProductionIndustrial, "ProductionOrderDetail", "جزئیات سفارش تولید", 72, false),
                T(TransferModule.ProductionIndustrial, "ProductionOrderPriority", "اولویت تولید", 74, true),
                T(TransferModule.ProductionIndustrial, "ProductionOrderPriorityDetail", "جزئیات اولویت تولید", 76, false),
                T(TransferModule.ProductionIndustrial, "IndEstimatePlanning", "برنامه‌ریزی برآورد تولید", 78, true),
                T(TransferModule.ProductionIndustrial, "IndEstimatePlanningDetail", "جزئیات برنامه‌ریزی تولید", 79, false),
                T(TransferModule.ProductionIndustrial, "Production", "ثبت تولید", 80, true),
                T(TransferModule.ProductionIndustrial, "ProductionIngredients", "مواد مصرفی تولید", 82, false),
                T(TransferModule.ProductionIndustrial, "ProductionLossProduct", "ضایعات تولید", 84, false),
                T(TransferModule.ProductionIndustrial, "ProductionOtherCost", "سایر هزینه‌های تولید", 86, false),
                T(TransferModule.ProductionIndustrial, "ProductionService", "خدمات تولید", 88, false),
                T(TransferModule.ProductionIndustrial, "ProductionQC", "کنترل کیفیت تولید", 90, false),
                T(TransferModule.ProductionIndustrial, "ProductionQCDetail", "جزئیات کنترل کیفیت تولید", 91, false),
                T(TransferModule.ProductionIndustrial, "ProductionToCenterBase", "مراکز تولید", 92, false),
                T(TransferModule.ProductionIndustrial, "ProductionToWorkStation", "ایستگاه‌های تولید", 93, false),
                T(TransferModule.ProductionIndustrial, "ProductionToOperator", "اپراتورهای تولید", 94, false),
                T(TransferModule.ProductionIndustrial, "LossToOperator", "اپراتور ضایعات", 95, false),
                T(TransferModule.ProductionIndustrial, "ProductionKardex", "کاردکس تولید", 96, false),
                T(TransferModule.ProductionIndustrial, "IndAggregateProductionMaster", "تولید تجمیعی", 100, true),
                T(TransferModule.ProductionIndustrial, "IndAggregateProduction", "محصولات تولید تجمیعی", 101, false),
                T(TransferModule.ProductionIndustrial, "IndAggregateProductionIngredients", "مواد تولید تجمیعی", 102, false),
                T(TransferModule.ProductionIndustrial, "IndAggregateProductionLossProduct", "ضایعات تولید تجمیعی", 103, false),
                T(TransferModule.ProductionIndustrial, "PinpProduct", "تکمیل محصول", 110, true),
                T(TransferModule.ProductionIndustrial, "PinpProductDetail", "جزئیات تکمیل محصول", 111, false),
                T(TransferModule.ProductionIndustrial, "PinpProductIng", "مواد تکمیل محصول", 112, false),
                T(TransferModule.ProductionIndustrial, "PinpFormula", "فرمول تکمیل", 115, true),
                T(TransferModule.ProductionIndustrial, "PinpFormulaDetail", "جزئیات فرمول تکمیل", 116, false),
                T(TransferModule.ProductionIndustrial, "PinpFormulaIng", "مواد فرمول تکمیل", 117, false),
                T(TransferModule.ProductionIndustrial, "PreProduction", "پیش‌تولید", 120, true),
                T(TransferModule.ProductionIndustrial, "PreProductionIngredients", "مواد پیش‌تولید", 121, false),
                T(TransferModule.ProductionIndustrial, "PreProductionLoss", "ضایعات پیش‌تولید", 122, false),
                T(TransferModule.ForeignPurchase, "FOCostKind", "نوع هزینه خرید خارجی", 10, true),
                T(TransferModule.ForeignPurchase, "FOCostInfo", "اطلاعات هزینه خرید خارجی", 20, true),
                T(TransferModule.ForeignPurchase, "Proferma", "پروفرما", 30, true),
                T(TransferModule.ForeignPurchase, "KalaToProferma", "اقلام پروفرما", 40, true),
                T(TransferModule.ForeignPurchase, "FOKalaOrder", "سفارش خرید خارجی", 50, true),
                T(TransferModule.ForeignPurchase, "FOKalaToKalaOrder", "اقلام سفارش خرید خارجی", 60, true),
                T(TransferModule.ForeignPurchase, "FOPay", "پرداخت خرید خارجی", 70, true),
                T(TransferModule.ForeignPurchase, "FOPayMahmoleh", "محموله‌های پرداخت خرید خارجی", 80, false),
                T(TransferModule.ForeignPurchase, "FOPayKala", "کالاهای پرداخت خرید خارجی", 90, false),
                T(TransferModule.ForeignPurchase, "FOPayToKala", "ارتباط پرداخت و کالا", 100, false),
                T(TransferModule.PettyCash, "Tankhah", "تنخواه", 10, true),
                T(TransferModule.PettyCash, "TankhahCost", "هزینه / عملیات تنخواه", 20, true),
                T(TransferModule.PettyCash, "TankhahCostDetail", "جزئیات هزینه / عملیات تنخواه", 30, true)
            };
        }

        /// <summary>
        /// Short factory that keeps the list readable. Its parameters are, in order, module, table
        /// name, title, order and required flag, and the schema is fixed to dbo.
        /// </summary>
        private static TransferTableDefinition T(TransferModule module, string tableName, string title, int order, bool required)
        {
            // No check is made on the values, so duplicate names, repeated orders or non-ascending
            // orders pass through unchanged.
            return new TransferTableDefinition
            {
                Module = module,
                SchemaName = "dbo",
                TableName = tableName,
                Title = title,
                Order = order,
                RequiredForModule = required
            };
        }
    }
}
