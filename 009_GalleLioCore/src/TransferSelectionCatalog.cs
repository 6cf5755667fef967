using System;
using System.Collections.Generic;
using System.Linq;

namespace GalleLio.Core
{
    /// <summary>
    /// Hierarchical catalog of the operation-based transfer selection.
    /// </summary>
    public static class TransferSelectionCatalog
    {
        /// <summary>
        /// Returns eight subsystems with Order 10 through 80 in steps of 10. Each gets exactly one
        /// base-information section from B and one operations section from O, and items inside a
        /// section are numbered 10, 20, 30 and so on. Every item repeats its subsystem and section
        /// as arguments, and those values must match the S and B/O call that wraps it, because
        /// GetAllItems and ResolveTables read the item's own fields, not the enclosing node. Item
        /// keys must also stay unique, since ResolveTables deduplicates on key plus table name.
        /// </summary>
        public static IList<TransferSubsystemDefinition> GetDefaultSubsystems()
        {
            // A new list is built on each call, so GetAllItems and GetSubsystemTitle, which both
            // call this method, rebuild the whole tree every time they run.
            var result = new List<TransferSubsystemDefinition>();

            // FIN.SUBDETAIL also lists tables that other items list again, such as tblEmploy under
            // PAY.EMPLOYEE. Selecting both items therefore yields that table twice from
            // ResolveTables, once per key. The single operations item carries just tblSanad and
            // tblSanadrad and maps to the AccountingDocuments legacy module.
            result.Add(S(TransferSubsystem.FinancialAccounting, "حسابداری مالی", 10,
                B(
                    I("FIN.CODING", TransferSubsystem.FinancialAccounting, TransferSection.BaseInformation, "کدینگ حسابداری", 10, TransferModule.BaseInformation, AccountingDocumentRelation.NotApplicable, "tblCoding"),
                    I("FIN.DETAILGROUP", TransferSubsystem.FinancialAccounting, TransferSection.BaseInformation, "گروه‌های تفصیلی", 20, TransferModule.BaseInformation, AccountingDocumentRelation.NotApplicable, "tblDetailGroup"),
                    I("FIN.SUBDETAIL", TransferSubsystem.FinancialAccounting, TransferSection.BaseInformation, "تفصیلی‌های یک گروه", 30, TransferModule.BaseInformation, AccountingDocumentRelation.NotApplicable, "tblSubDetailGroup", "tblCustomer", "tblEmploy", "tblCenterBase", "ProjectInfo", "Vizitor")),
                O(
                    I("FIN.MANUALSANAD", TransferSubsystem.FinancialAccounting, TransferSection.Operations, "سند حسابداری دستی", 10, TransferModule.AccountingDocuments, AccountingDocumentRelation.NotApplicable, "tblSanad", "tblSanadrad"))));

            // Treasury has the largest operations section, seventeen items ordered 10 to 170.
            // Every item marked HasAccountingDocument lists tblSanad and tblSanadrad beside its
            // own tables. The TR.RC items are DependsOnOperation and share TransChkdMaster,
            // tblTransChkd and tblChkd, except TR.RC.OPENING, which lists tblChkd alone. The
            // legacy module need not follow the section: TR.CHECKBOOK is base information yet maps
            // to PaidChecks. The parenthesized numbers are plain title text that this class never
            // parses.
            result.Add(S(TransferSubsystem.Treasury, "خزانه‌داری", 20,
                B(
                    I("TR.CASH", TransferSubsystem.Treasury, TransferSection.BaseInformation, "(۱۰۱) تعریف صندوق", 10, TransferModule.BaseInformation, AccountingDocumentRelation.NotApplicable, "Cash"),
                    I("TR.ACCOUNT", TransferSubsystem.Treasury, TransferSection.BaseInformation, "(۱۰۲) حسابهای جاری", 20, TransferModule.BaseInformation, AccountingDocumentRelation.NotApplicable, "tblAccount"),
                    I("TR.CHECKBOOK", TransferSubsystem.Treasury, TransferSection.BaseInformation, "(۱۰۳) تعریف دسته چک", 30, TransferModule.PaidChecks, AccountingDocumentRelation.NotApplicable, "dastehcheck", "tblCheckDetail"),
                    I("TR.TANKHAH", TransferSubsystem.Treasury, TransferSection.BaseInformation, "(۱۰۵) تعریف تنخواه دار", 40, TransferModule.BaseInformation, AccountingDocumentRelation.NotApplicable, "Tankhah"),
                    I("TR.CARDREADER", TransferSubsystem.Treasury, TransferSection.BaseInformation, "(۱۰۸) تعریف کارتخوان", 50, TransferModule.BaseInformation, AccountingDocumentRelation.NotApplicable, "DefineKartKhan")),
                O(
                    I("TR.RECEIPT", TransferSubsystem.Treasury, TransferSection.Operations, "(۲۰۱) دریافت وجه", 10, TransferModule.Receipts, AccountingDocumentRelation.HasAccountingDocument, "tblDaryaft", "DaryaftDetail", "KasrDetail", "tblChkd", "DaryaftKartKhan", "tblSanad", "tblSanadrad"),
                    I("TR.PAYMENT", TransferSubsystem.Treasury, TransferSection.Operations, "(۲۰۳) برگ پرداخت وجه", 20, TransferModule.Payments, AccountingDocumentRelation.HasAccountingDocument, "tblPardakht", "PardakhtDetail", "KasrDetail", "tblCheckDetail", "tblChkd", "tblTransChkd", "tblSanad", "tblSanadrad"),
                    I("TR.TANKHAHCOST", TransferSubsystem.Treasury, TransferSection.Operations, "(۲۰۷) ثبت سند هزینه های تنخواه", 30, TransferModule.Payments, AccountingDocumentRelation.HasAccountingDocument, "TankhahCost", "TankhahCostDetail", "tblSanad", "tblSanadrad"),
                    I("TR.CARDSETTLEMENT", TransferSubsystem.Treasury, TransferSection.Operations, "(۲۰۹) تسویه کارتخوان", 40, TransferModule.Payments, AccountingDocumentRelation.HasAccountingDocument, "TasvKartkhan", "TasvKartkhanDetail", "DefineKartKhan", "tblSanad", "tblSanadrad"),
                    I("TR.PAIDCHECKPASS", TransferSubsystem.Treasury, TransferSection.Operations, "(۳۰۱) وصول چکهای پرداختنی", 50, TransferModule.PaidChecks, AccountingDocumentRelation.HasAccountingDocument, "tblChkpPass", "tblCheckDetail", "tblSanad", "tblSanadrad"),
                    I("TR.PAIDCHECKCANCEL", TransferSubsystem.Treasury, TransferSection.Operations, "(۳۰۲) ابطال چکهای پرداختنی", 60, TransferModule.PaidChecks, AccountingDocumentRelation.HasAccountingDocument, "tblChkpEbtal", "tblCheckDetail", "tblSanad", "tblSanadrad"),
                    I("TR.BANKTOCASH", TransferSubsystem.Treasury, TransferSection.Operations, "(۳۰۳) انتقال وجه از بانک به صندوق", 70, TransferModule.PaidChecks, AccountingDocumentRelation.HasAccountingDocument, "tblBankToCashChkp", "tblSanad", "tblSanadrad"),
                    I("TR.FUNDSTRANSFER", TransferSubsystem.Treasury, TransferSection.Operations, "(۳۰۴) انتقال وجوه", 80, TransferModule.Payments, AccountingDocumentRelation.HasAccountingDocument, "tblSanad", "tblSanadrad"),
                    I("TR.RC.MOVE", TransferSubsystem.Treasury, TransferSection.Operations, "(۴۰۲) جابجایی اسناد دریافتی", 90, TransferModule.ReceivedChecks, AccountingDocumentRelation.DependsOnOperation, "TransChkdMaster", "tblTransChkd", "tblChkd", "tblSanad", "tblSanadrad"),
                    I("TR.RC.CASH", TransferSubsystem.Treasury, TransferSection.Operations, "(۴۰۳) نقد کردن چک دریافتی", 100, TransferModule.ReceivedChecks, AccountingDocumentRelation.DependsOnOperation, "TransChkdMaster", "tblTransChkd", "PassChkd", "tblChkd", "tblSanad", "tblSanadrad"),
                    I("TR.RC.TOBANK", TransferSubsystem.Treasury, TransferSection.Operations, "(۴۰۴) واگذاری چک به بانک", 110, TransferModule.ReceivedChecks, AccountingDocumentRelation.DependsOnOperation, "TransChkdMaster", "tblTransChkd", "tblChkd", "tblSanad", "tblSanadrad"),
                    I("TR.RC.PASS", TransferSubsystem.Treasury, TransferSection.Operations, "(۴۰۵) وصول چک در جریان", 120, TransferModule.ReceivedChecks, AccountingDocumentRelation.DependsOnOperation, "TransChkdMaster", "tblTransChkd", "tblChkd", "tblSanad", "tblSanadrad"),
                    I("TR.RC.PROTESTBANK", TransferSubsystem.Treasury, TransferSection.Operations, "(۴۰۶) واخواست چک در جریان", 130, TransferModule.ReceivedChecks, AccountingDocumentRelation.DependsOnOperation, "TransChkdMaster", "tblTransChkd", "tblChkd", "tblSanad", "tblSanadrad"),
                    I("TR.RC.RETURNSPENT", TransferSubsystem.Treasury, TransferSection.Operations, "(۴۰۷) عودت چک خرج شده", 140, TransferModule.ReceivedChecks, AccountingDocumentRelation.DependsOnOperation, "TransChkdMaster", "tblTransChkd", "tblChkd", "tblSanad", "tblSanadrad"),
                    I("TR.RC.PROTESTSPENT", TransferSubsystem.Treasury, TransferSection.Operations, "(۴۰۸) واخواست چک خرج شده", 150, TransferModule.ReceivedChecks, AccountingDocumentRelation.DependsOnOperation, "TransChkdMaster", "tblTransChkd", "tblChkd", "tblSanad", "tblSanadrad"),
                    I("TR.RC.RETURNCUSTOMER", TransferSubsystem.Treasury, TransferSection.Operations, "(۴۰۹) برگشت چک به مشتری", 160, TransferModule.ReceivedChecks, AccountingDocumentRelation.DependsOnOperation, "TransChkdMaster", "tblTransChkd", "tblChkd", "tblSanad", "tblSanadrad"),
                    I("TR.RC.OPENING", TransferSubsystem.Treasury, TransferSection.Operations, "(۴۱۰) چکهای دریافتی اول دوره", 170, TransferModule.ReceivedChecks, AccountingDocumentRelation.DependsOnOperation, "tblChkd"))));

            // All five inventory operations are DependsOnOperation and list SanadKala, KalaSerial,
            // Serial, tblSanad and tblSanadrad alongside their own header and line tables. When
            // several of them are selected, ResolveTables repeats those shared tables once per
            // item. Every inventory item, base or operation, maps to the Inventory legacy module.
            result.Add(S(TransferSubsystem.Inventory, "انبارداری", 30,
                B(
                    I("INV.GROUP", TransferSubsystem.Inventory, TransferSection.BaseInformation, "گروه کالاها", 10, TransferModule.Inventory, AccountingDocumentRelation.NotApplicable, "KalaGroup", "Attribute2KalaGroup", "Attribute", "AttributeDetail"),
                    I("INV.KALA", TransferSubsystem.Inventory, TransferSection.BaseInformation, "کالاها", 20, TransferModule.Inventory, AccountingDocumentRelation.NotApplicable, "tblKala", "tblSecondaryUnits", "KalaBarcode", "Attribute2TblKala", "KalaLabel", "Brand", "Variety", "ModelKala", "Country"),
                    I("INV.WAREHOUSE", TransferSubsystem.Inventory, TransferSection.BaseInformation, "انبارها", 30, TransferModule.Inventory, AccountingDocumentRelation.NotApplicable, "tblInv", "InvGroup")),
                O(
                    I("INV.RECEIPT", TransferSubsystem.Inventory, TransferSection.Operations, "رسید انبار", 10, TransferModule.Inventory, AccountingDocumentRelation.DependsOnOperation, "tblReceiptStock", "tblReceiptStockItem", "SanadKala", "OtherCostStock", "TakmilDetail", "KalaSerial", "Serial", "tblSanad", "tblSanadrad"),
                    I("INV.ISSUE", TransferSubsystem.Inventory, TransferSection.Operations, "حواله انبار", 20, TransferModule.Inventory, AccountingDocumentRelation.DependsOnOperation, "tblOrderStock", "tblOrderStockItems", "SanadKala", "TakmilDetail", "KalaSerial", "Serial", "tblSanad", "tblSanadrad", "StockOrderKind"),
                    I("INV.TRANSFER", TransferSubsystem.Inventory, TransferSection.Operations, "انتقال بین انبار", 30, TransferModule.Inventory, AccountingDocumentRelation.DependsOnOperation, "tblTransfer", "tblTransferItems", "SanadKala", "KalaSerial", "Serial", "tblSanad", "tblSanadrad"),
                    I("INV.ADJUST", TransferSubsystem.Inventory, TransferSection.Operations, "تعدیل موجودی", 40, TransferModule.Inventory, AccountingDocumentRelation.DependsOnOperation, "StockInventoryBalancing", "StockInventoryBalancingType", "SanadKala", "KalaSerial", "Serial", "tblSanad", "tblSanadrad"),
                    I("INV.ASSEMBLYCUT", TransferSubsystem.Inventory, TransferSection.Operations, "مونتاژ و برش", 50, TransferModule.Inventory, AccountingDocumentRelation.DependsOnOperation, "KalaAssembly", "KalaAssemblyConsum", "KalaAssemblyProduct", "SanadKala", "KalaSerial", "Serial", "tblSanad", "tblSanadrad"))));

            // Both sales operations are DependsOnOperation and share SaleSerial and KalaSerial,
            // but they list neither tblSanad nor tblSanadrad. A selection of only these items
            // therefore resolves to none of the document tables.
            result.Add(S(TransferSubsystem.Sales, "فروش", 40,
                B(
                    I("SALE.SERVICE", TransferSubsystem.Sales, TransferSection.BaseInformation, "خدمات", 10, TransferModule.Sales, AccountingDocumentRelation.NotApplicable, "ServiceGroup", "ServiceInfo"),
                    I("SALE.ELEMENT", TransferSubsystem.Sales, TransferSection.BaseInformation, "عوامل فروش", 20, TransferModule.Sales, AccountingDocumentRelation.NotApplicable, "SaleElement"),
                    I("SALE.BRANCH", TransferSubsystem.Sales, TransferSection.BaseInformation, "شعب فروش", 30, TransferModule.Sales, AccountingDocumentRelation.NotApplicable, "Branches")),
                O(
                    I("SALE.FACTOR", TransferSubsystem.Sales, TransferSection.Operations, "فاکتور فروش", 10, TransferModule.Sales, AccountingDocumentRelation.DependsOnOperation, "SaleFactorMaster", "SaleFactorDetail", "SaleFactorElement", "SaleFactorDetailElement", "SaleFactorToVisitor", "SaleSerial", "KalaSerial"),
                    I("SALE.RETURN", TransferSubsystem.Sales, TransferSection.Operations, "برگشت از فروش", 20, TransferModule.Sales, AccountingDocumentRelation.DependsOnOperation, "SaleReturnFactorMaster", "SaleReturnFactorDetail", "SaleReturnFactorElement", "SaleReturnFactorDetailElement", "SaleReturnFactorToVisitor", "SaleSerial", "KalaSerial", "SaleRetReason"))));

            // Fixed assets has nine operations, ordered 10 to 90, each DependsOnOperation and each
            // listing tblSanad and tblSanadrad after its own tables. The keys
            // ASSET.SURPLUS.DECLARE and ASSET.SURPLUS are separate strings; nothing in this class
            // treats the dotted suffix as making one a child of the other.
            result.Add(S(TransferSubsystem.FixedAssets, "اموال و دارایی ثابت", 50,
                B(
                    I("ASSET.KIND", TransferSubsystem.FixedAssets, TransferSection.BaseInformation, "انواع و تنظیمات اموال", 10, TransferModule.FixedAssets, AccountingDocumentRelation.NotApplicable, "ChattelsKind", "AssetCodingSanad", "AssetAccKind", "AssetIntroType", "ChattelsCreatType", "DemolType", "ChattelsTransferable"),
                    I("ASSET.DIVISION", TransferSubsystem.FixedAssets, TransferSection.BaseInformation, "تقسیم‌بندی اموال", 20, TransferModule.FixedAssets, AccountingDocumentRelation.NotApplicable, "AssetsDivision", "AssetsDivisionToKala"),
                    I("ASSET.CHATTELS", TransferSubsystem.FixedAssets, TransferSection.BaseInformation, "اطلاعات اموال", 30, TransferModule.FixedAssets, AccountingDocumentRelation.NotApplicable, "ChattelsInfo", "Relation_orderStockItem_ChattelsInfo")),
                O(
                    I("ASSET.RECEIPT", TransferSubsystem.FixedAssets, TransferSection.Operations, "رسید اموال", 10, TransferModule.FixedAssets, AccountingDocumentRelation.DependsOnOperation, "ReceiptAssets", "ReceiptAssetsItem", "OtherCostAssets", "tblSanad", "tblSanadrad"),
                    I("ASSET.EXIT", TransferSubsystem.FixedAssets, TransferSection.Operations, "خروج اموال از سازمان", 20, TransferModule.FixedAssets, AccountingDocumentRelation.DependsOnOperation, "AssetsExitFromOrgan", "AssetsExitFromOrganDetail", "tblSanad", "tblSanadrad"),
                    I("ASSET.TRANSFER", TransferSubsystem.FixedAssets, TransferSection.Operations, "جابجایی اموال", 30, TransferModule.FixedAssets, AccountingDocumentRelation.DependsOnOperation, "AssetsTransfer", "AssetsTransferDetail", "tblSanad", "tblSanadrad"),
                    I("ASSET.REVALUATION", TransferSubsystem.FixedAssets, TransferSection.Operations, "تجدید ارزیابی اموال", 40, TransferModule.FixedAssets, AccountingDocumentRelation.DependsOnOperation, "AssetsRevaluation", "AssetsRevaluationDetail", "tblSanad", "tblSanadrad"),
                    I("ASSET.BASICREPAIR", TransferSubsystem.FixedAssets, TransferSection.Operations, "تعمیر اساسی اموال", 50, TransferModule.FixedAssets, AccountingDocumentRelation.DependsOnOperation, "AssetsBasicRepair", "tblSanad", "tblSanadrad"),
                    I("ASSET.SURPLUS.DECLARE", TransferSubsystem.FixedAssets, TransferSection.Operations, "اعلام مازاد اموال", 60, TransferModule.FixedAssets, AccountingDocumentRelation.DependsOnOperation, "AssetsSurPlus", "AssetsSurPlusDetail", "tblSanad", "tblSanadrad"),
                    I("ASSET.SURPLUS", TransferSubsystem.FixedAssets, TransferSection.Operations, "تحویل / استفاده از مازاد اموال", 70, TransferModule.FixedAssets, AccountingDocumentRelation.DependsOnOperation, "AssetsUseSurPlus", "AssetsUseSurPlusDetail", "tblSanad", "tblSanadrad"),
                    I("ASSET.SCRAP", TransferSubsystem.FixedAssets, TransferSection.Operations, "اسقاط اموال", 80, TransferModule.FixedAssets, AccountingDocumentRelation.DependsOnOperation, "AssetsEsghat", "AssetsEsghatDetail", "tblSanad", "tblSanadrad"),
                    I("ASSET.DEMOLITION", TransferSubsystem.FixedAssets, TransferSection.Operations, "استهلاک اموال", 90, TransferModule.FixedAssets, AccountingDocumentRelation.DependsOnOperation, "AssetsDemolition", "AssetsDemolitionDetail", "tblSanad", "tblSanadrad"))));

            // tblTax appears in both PAY.PARAM and PAY.SALARY, and tblEmploy under PAY.EMPLOYEE
            // repeats the table from FIN.SUBDETAIL; ResolveTables emits one row per item for each.
            // PAY.FUNCTION is the only payroll operation marked WithoutAccountingDocument, and it
            // lists no document tables.
            result.Add(S(TransferSubsystem.Payroll, "حقوق و دستمزد", 60,
                B(
                    I("PAY.EMPLOYEE", TransferSubsystem.Payroll, TransferSection.BaseInformation, "پرسنل", 10, TransferModule.Payroll, AccountingDocumentRelation.NotApplicable, "tblEmploy"),
                    I("PAY.PARAM", TransferSubsystem.Payroll, TransferSection.BaseInformation, "پارامترهای حقوق", 20, TransferModule.Payroll, AccountingDocumentRelation.NotApplicable, "tblEmpParam", "tblHokmParam", "tblChangeParam", "tblKasrParam", "tblConstant", "SalaryOption", "tblTaxMaster", "tblTax"),
                    I("PAY.FORMULA", TransferSubsystem.Payroll, TransferSection.BaseInformation, "فرمول‌های حقوق", 30, TransferModule.Payroll, AccountingDocumentRelation.NotApplicable, "tblFormula"),
                    I("PAY.CODING", TransferSubsystem.Payroll, TransferSection.BaseInformation, "کدینگ حقوق", 40, TransferModule.Payroll, AccountingDocumentRelation.NotApplicable, "CodingSalary", "CodingSalaryToCenterBace", "CodingSalarySaveToCenterBace"),
                    I("PAY.ITEMS", TransferSubsystem.Payroll, TransferSection.BaseInformation, "گروه آیتم‌های حقوق", 50, TransferModule.Payroll, AccountingDocumentRelation.NotApplicable, "PayrollItems", "PayrollItemsDetail")),
                O(
                    I("PAY.FUNCTION", TransferSubsystem.Payroll, TransferSection.Operations, "کارکرد ماهانه", 10, TransferModule.Payroll, AccountingDocumentRelation.WithoutAccountingDocument, "tblChange"),
                    I("PAY.SALARY", TransferSubsystem.Payroll, TransferSection.Operations, "محاسبه حقوق", 20, TransferModule.Payroll, AccountingDocumentRelation.DependsOnOperation, "tblSalary", "tblTotal", "tblTax", "SalaryTax", "SalarySanadNo", "tblSanad", "tblSanadrad"),
                    I("PAY.EID", TransferSubsystem.Payroll, TransferSection.Operations, "عیدی", 30, TransferModule.Payroll, AccountingDocumentRelation.DependsOnOperation, "PayrolEid", "PayrolEidDetail", "tblSanad", "tblSanadrad"),
                    I("PAY.SANAVAT", TransferSubsystem.Payroll, TransferSection.Operations, "سنوات", 40, TransferModule.Payroll, AccountingDocumentRelation.DependsOnOperation, "PayrolSanavat", "PayrolSanavatDetail", "tblSanad", "tblSanadrad"),
                    I("PAY.PAYMENT", TransferSubsystem.Payroll, TransferSection.Operations, "پرداخت حقوق", 50, TransferModule.Payroll, AccountingDocumentRelation.DependsOnOperation, "PayrollPardakht", "PayrollPardakhtDetail", "tblSanad", "tblSanadrad"),
                    I("PAY.ADVANCE", TransferSubsystem.Payroll, TransferSection.Operations, "مساعده", 60, TransferModule.Payroll, AccountingDocumentRelation.DependsOnOperation, "PayMosaede", "PayMosaedeDetail", "tblSanad", "tblSanadrad"),
                    I("PAY.LOAN", TransferSubsystem.Payroll, TransferSection.Operations, "وام پرسنلی", 70, TransferModule.Payroll, AccountingDocumentRelation.DependsOnOperation, "tblLoans", "tblSanad", "tblSanadrad"))));

            // PROD.ORDER and PROD.PRE are WithoutAccountingDocument and list no tblSanad. The
            // other three operations pair SanadKala with tblSanad and tblSanadrad. PROD.PRODUCTION
            // has the longest table list in the catalog, fifteen names, and ResolveTables emits
            // its rows in the order written.
            result.Add(S(TransferSubsystem.ProductionIndustrial, "تولید و صنعتی", 70,
                B(
                    I("PROD.WORKSTATION", TransferSubsystem.ProductionIndustrial, TransferSection.BaseInformation, "ایستگاه‌های کاری و خدمات استاندارد", 10, TransferModule.ProductionIndustrial, AccountingDocumentRelation.NotApplicable, "WorkStation", "WorkStationToService", "ServiceStandard"),
                    I("PROD.FORMULA", TransferSubsystem.ProductionIndustrial, TransferSection.BaseInformation, "فرمول تولید", 20, TransferModule.ProductionIndustrial, AccountingDocumentRelation.NotApplicable, "Formula", "Ingredients", "Capsule", "LossProduct", "FormulaToCenterBase", "FormulaToWorkStation", "FormulaQualityControl"),
                    I("PROD.QC", TransferSubsystem.ProductionIndustrial, TransferSection.BaseInformation, "کنترل کیفیت", 30, TransferModule.ProductionIndustrial, AccountingDocumentRelation.NotApplicable, "TestMethod", "QCIndex"),
                    I("PROD.LINE", TransferSubsystem.ProductionIndustrial, TransferSection.BaseInformation, "خط تولید", 40, TransferModule.ProductionIndustrial, AccountingDocumentRelation.NotApplicable, "IndProductionLine"),
                    I("PROD.ABSORPTION", TransferSubsystem.ProductionIndustrial, TransferSection.BaseInformation, "نرخ جذب", 50, TransferModule.ProductionIndustrial, AccountingDocumentRelation.NotApplicable, "NerkhJazb", "NerkhJazbDetail")),
                O(
                    I("PROD.ORDER", TransferSubsystem.ProductionIndustrial, TransferSection.Operations, "سفارش و اولویت تولید", 10, TransferModule.ProductionIndustrial, AccountingDocumentRelation.WithoutAccountingDocument, "ProductionOrder", "ProductionOrderDetail", "ProductionOrderPriority", "ProductionOrderPriorityDetail", "IndEstimatePlanning", "IndEstimatePlanningDetail"),
                    I("PROD.PRODUCTION", TransferSubsystem.ProductionIndustrial, TransferSection.Operations, "ثبت تولید", 20, TransferModule.ProductionIndustrial, AccountingDocumentRelation.DependsOnOperation, "Production", "ProductionIngredients", "ProductionLossProduct", "ProductionOtherCost", "ProductionService", "ProductionQC", "ProductionQCDetail", "ProductionToCenterBase", "ProductionToWorkStation", "ProductionToOperator", "LossToOperator", "ProductionKardex", "SanadKala", "tblSanad", "tblSanadrad"),
                    I("PROD.AGGREGATE", TransferSubsystem.ProductionIndustrial, TransferSection.Operations, "تولید تجمیعی", 30, TransferModule.ProductionIndustrial, AccountingDocumentRelation.DependsOnOperation, "IndAggregateProductionMaster", "IndAggregateProduction", "IndAggregateProductionIngredients", "IndAggregateProductionLossProduct", "SanadKala", "tblSanad", "tblSanadrad"),
                    I("PROD.PINP", TransferSubsystem.ProductionIndustrial, TransferSection.Operations, "تکمیل محصول", 40, TransferModule.ProductionIndustrial, AccountingDocumentRelation.DependsOnOperation, "PinpProduct", "PinpProductDetail", "PinpProductIng", "PinpFormula", "PinpFormulaDetail", "PinpFormulaIng", "SanadKala", "tblSanad", "tblSanadrad"),
                    I("PROD.PRE", TransferSubsystem.ProductionIndustrial, TransferSection.Operations, "پیش‌تولید", 50, TransferModule.ProductionIndustrial, AccountingDocumentRelation.WithoutAccountingDocument, "PreProduction", "PreProductionIngredients", "PreProductionLoss"))));

            // Only FOREIGN.PAYMENT carries document tables; the proforma and order operations are
            // WithoutAccountingDocument. This subsystem's Order of 80 is the highest, but
            // GetAllItems sorts by the enum's integer value rather than this Order, so its
            // position there follows the enum.
            result.Add(S(TransferSubsystem.ForeignPurchase, "سفارشات و خرید خارجی", 80,
                B(
                    I("FOREIGN.COST", TransferSubsystem.ForeignPurchase, TransferSection.BaseInformation, "انواع و اطلاعات هزینه‌های خرید خارجی", 10, TransferModule.ForeignPurchase, AccountingDocumentRelation.NotApplicable, "FOCostKind", "FOCostInfo"),
                    I("FOREIGN.PAYMENTMETHOD", TransferSubsystem.ForeignPurchase, TransferSection.BaseInformation, "نحوه پرداخت", 20, TransferModule.ForeignPurchase, AccountingDocumentRelation.NotApplicable, "NahvehPardakhtForProferma", "BuyTypeForProferma"),
                    I("FOREIGN.TRANSPORT", TransferSubsystem.ForeignPurchase, TransferSection.BaseInformation, "اطلاعات حمل و مبدا/مقصد", 30, TransferModule.ForeignPurchase, AccountingDocumentRelation.NotApplicable, "EnterAndExitKala", "HamlType")),
                O(
                    I("FOREIGN.PROFORMA", TransferSubsystem.ForeignPurchase, TransferSection.Operations, "پروفرما", 10, TransferModule.ForeignPurchase, AccountingDocumentRelation.WithoutAccountingDocument, "Proferma", "KalaToProferma", "HamlKalaToProferma", "Bime", "GoshayeshEtebar", "MojavezTypeRegister", "WeeklyMahmoleToProferma", "HamlDakheli"),
                    I("FOREIGN.ORDER", TransferSubsystem.ForeignPurchase, TransferSection.Operations, "سفارش خرید خارجی", 20, TransferModule.ForeignPurchase, AccountingDocumentRelation.WithoutAccountingDocument, "FOKalaOrder", "FOKalaToKalaOrder"),
                    I("FOREIGN.PAYMENT", TransferSubsystem.ForeignPurchase, TransferSection.Operations, "پرداخت خرید خارجی", 30, TransferModule.ForeignPurchase, AccountingDocumentRelation.DependsOnOperation, "FOPay", "FOPayMahmoleh", "FOPayKala", "FOPayToKala", "tblSanad", "tblSanadrad"))));

            // Subsystems come back in the order they were added; nothing here sorts by the Order
            // values passed to S.
            return result;
        }

        /// <summary>
        /// Flattens every section of every subsystem into one list. Item Order restarts at 10 in
        /// each section, so sorting by Order alone would interleave FIN.CODING, TR.CASH and
        /// INV.GROUP, which are all 10. Subsystem and section are sorted first to keep each group
        /// together. Both use the enums' integer values, so the final order depends on how
        /// TransferSubsystem and TransferSection are numbered, not on the Order given to S, B and
        /// O.
        /// </summary>
        public static IList<TransferSelectionItemDefinition> GetAllItems()
        {
            // OrderBy and ThenBy are stable sorts, so items with equal keys keep the order in
            // which the catalog lists them.
            return GetDefaultSubsystems()
                .SelectMany(x => x.Sections)
                .SelectMany(x => x.Items)
                .OrderBy(x => (int)x.Subsystem)
                .ThenBy(x => (int)x.Section)
                .ThenBy(x => x.Order)
                .ToList();
        }

        /// <summary>
        /// Expands selected items into table rows, one per distinct pair of item key and table
        /// name, in the order the items and their table names arrive. A table shared by several
        /// items is returned once per item. For example, selecting FIN.MANUALSANAD and TR.RECEIPT
        /// yields tblSanad twice, deduplicated as FIN.MANUALSANAD|tblSanad and TR.RECEIPT|tblSanad,
        /// and each row is tagged with its own item.
        /// </summary>
        public static IList<TransferTableDefinition> ResolveTables(IEnumerable<TransferSelectionItemDefinition> selectedItems)
        {
            // Indexes the schema catalog by table name, ignoring case. Grouping first keeps the
            // first definition when a name is listed twice, where a plain ToDictionary would throw
            // on the duplicate key.
            var definitions = TransferSchemaCatalog.GetDefaultTables()
                .GroupBy(x => x.TableName, StringComparer.OrdinalIgnoreCase)
                .ToDictionary(x => x.Key, x => x.First(), StringComparer.OrdinalIgnoreCase);

            var result = new List<TransferTableDefinition>();
            // Deduplication is scoped to the item key rather than the table alone, and it ignores
            // case. Passing the same item twice, or listing tblSanad and TBLSANAD under one item,
            // adds the row only once.
            var seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

            // A null selection is treated as empty, so the method returns an empty list instead of
            // throwing.
            foreach (var item in selectedItems ?? Enumerable.Empty<TransferSelectionItemDefinition>())
            {
                foreach (var tableName in item.TableNames ?? new List<string>())
                {
                    // The pipe separates key from table name. Catalog keys use dots and table
                    // names contain no pipe, so two different pairs cannot produce the same
                    // string.
                    var key = item.Key + "|" + tableName;
                    if (!seen.Add(key))
                        continue;

                    TransferTableDefinition template;
                    // A name missing from the schema catalog still produces a row instead of being
                    // dropped, so every listed table reaches the caller.
                    if (!definitions.TryGetValue(tableName, out template))
                    {
                        // The synthesized definition assumes the dbo schema, uses the table name
                        // as its title, borrows the item's Order and marks the table
                        // RequiredForModule.
                        template = new TransferTableDefinition
                        {
                            Module = item.LegacyModule,
                            SchemaName = "dbo",
                            TableName = tableName,
                            Title = tableName,
                            Order = item.Order,
                            RequiredForModule = true
                        };
                    }

                    // Each row is a new object, and the template is not modified here. Module
                    // always comes from the item's LegacyModule, overriding any module the schema
                    // catalog records. DefineKartKhan, for instance, gets BaseInformation through
                    // TR.CARDREADER and Payments through TR.CARDSETTLEMENT. TableName comes from
                    // the template, so a case-insensitive match takes the schema catalog's
                    // spelling. SubsystemTitle calls GetSubsystemTitle, which rebuilds the catalog
                    // for every row.
                    result.Add(new TransferTableDefinition
                    {
                        Module = item.LegacyModule,
                        SchemaName = template.SchemaName,
                        TableName = template.TableName,
                        Title = template.Title,
                        Order = template.Order,
                        RequiredForModule = template.RequiredForModule,
                        SelectionItemKey = item.Key,
                        SelectionItemTitle = item.Title,
                        SubsystemTitle = GetSubsystemTitle(item.Subsystem),
                        SectionTitle = GetSectionTitle(item.Section)
                    });
                }
            }

            // Rows keep insertion order; they are not sorted by Order or by module.
            return result;
        }

        /// <summary>
        /// Each call builds the catalog afresh and scans it for the first matching subsystem. A
        /// value with no entry falls back to Enum.ToString, which gives the member name, or the
        /// number if the value is not a defined member.
        /// </summary>
        public static string GetSubsystemTitle(TransferSubsystem subsystem)
        {
            var item = GetDefaultSubsystems().FirstOrDefault(x => x.Subsystem == subsystem);
            return item == null ? subsystem.ToString() : item.Title;
        }

        /// <summary>
        /// Any value other than BaseInformation, including Operations, gets the operations title.
        /// The two strings match the titles that B and O give their sections.
        /// </summary>
        public static string GetSectionTitle(TransferSection section)
        {
            return section == TransferSection.BaseInformation ? "اطلاعات پایه" : "عملیات";
        }

        /// <summary>
        /// Builds one subsystem node. Because sections is a params array, callers pass B(...) and
        /// O(...) directly. ToList copies them into a new list detached from the array, and an
        /// explicit null becomes an empty list.
        /// </summary>
        private static TransferSubsystemDefinition S(TransferSubsystem subsystem, string title, int order, params TransferSectionDefinition[] sections)
        {
            return new TransferSubsystemDefinition
            {
                Subsystem = subsystem,
                Title = title,
                Order = order,
                Sections = sections == null ? new List<TransferSectionDefinition>() : sections.ToList()
            };
        }

        /// <summary>
        /// Builds the base-information section with a fixed Order of 10, below the 20 that O uses.
        /// Section and title are fixed here, while each item inside still states its own section in
        /// I, and the two must agree.
        /// </summary>
        private static TransferSectionDefinition B(params TransferSelectionItemDefinition[] items)
        {
            return new TransferSectionDefinition
            {
                Section = TransferSection.BaseInformation,
                Title = "اطلاعات پایه",
                Order = 10,
                Items = items == null ? new List<TransferSelectionItemDefinition>() : items.ToList()
            };
        }

        /// <summary>
        /// Builds the operations section, mirroring B, with Order 20 and the same operations title
        /// that GetSectionTitle returns. Items are copied into a new list, and a null array becomes
        /// empty.
        /// </summary>
        private static TransferSectionDefinition O(params TransferSelectionItemDefinition[] items)
        {
            return new TransferSectionDefinition
            {
                Section = TransferSection.Operations,
                Title = "عملیات",
                Order = 20,
                Items = items == null ? new List<TransferSelectionItemDefinition>() : items.ToList()
            };
        }

        /// <summary>
        /// Creates one selectable item. Subsystem and section come from these arguments, not from
        /// the S or B/O call that wraps the item. A mismatched argument would therefore place the
        /// item under one node of the tree while GetAllItems sorts it, and ResolveTables titles it,
        /// under another. LegacyModule becomes the Module of every row ResolveTables produces for
        /// this item.
        /// </summary>
        private static TransferSelectionItemDefinition I(
            string key,
            TransferSubsystem subsystem,
            TransferSection section,
            string title,
            int order,
            TransferModule legacyModule,
            AccountingDocumentRelation accountingDocumentRelation,
            params string[] tableNames)
        {
            // TableNames is copied from the params array in the given order, which is the order
            // ResolveTables emits their rows. Only an explicit null argument gives a null array,
            // and it becomes an empty list that yields no rows.
            return new TransferSelectionItemDefinition
            {
                Key = key,
                Subsystem = subsystem,
                Section = section,
                Title = title,
                Order = order,
                LegacyModule = legacyModule,
                AccountingDocumentRelation = accountingDocumentRelation,
                TableNames = tableNames == null ? new List<string>() : tableNames.ToList()
            };
        }
    }
}
