/*
 * Shared enums for the transfer code. Every member has an explicit number, so a member's value
 * does not depend on declaration order. The comparison statuses start at 10 and step by ten,
 * leaving 0 undefined. InventoryItemStatus and AccountingDocumentRelation define 0, so their
 * default value is a real member.
 */
namespace GalleLio.Core
{
    public enum AccountingDocumentRelation
    {
        NotApplicable = 0,
        HasAccountingDocument = 10,
        WithoutAccountingDocument = 20,
        DependsOnOperation = 30
    }

    public enum CodingComparisonStatus
    {
        ReadyToTransfer = 10,
        ExistsSame = 20,
        ExistsDifferent = 25,
        Conflict = 30
    }

    public enum InventoryIssueComparisonStatus
    {
        ReadyToTransfer = 10,
        ExistsInDestination = 20
    }

    /// <summary>
    /// Values run from 0 to 4 with no gaps. Ready is 0, so an unset value reads as Ready.
    /// </summary>
    public enum InventoryItemStatus
    {
        Ready = 0,
        OptionalMissing = 1,
        MissingInSource = 2,
        MissingInDestination = 3,
        MissingInBoth = 4
    }

    public enum InventoryMasterKind
    {
        KalaGroup = 10,
        Kala = 20,
        Warehouse = 30
    }

    public enum InventoryOperationComparisonStatus
    {
        ReadyToTransfer = 10,
        ExistsInDestination = 20
    }

    public enum InventoryOperationKind
    {
        WarehouseTransfer = 10,
        StockAdjustment = 20,
        AssemblyCut = 30
    }

    public enum InventoryReceiptComparisonStatus
    {
        ReadyToTransfer = 10,
        ExistsInDestination = 20
    }

    public enum ManualDocumentComparisonStatus
    {
        ReadyToTransfer = 10,
        ExistsInDestination = 20
    }

    public enum ManualDocumentDependencyType
    {
        Coding = 10,
        SubDetail = 20
    }

    /// <summary>
    /// The master items of the module classes use this enum. ExistsDifferent is 25, between
    /// ExistsSame and Conflict. ParentMissingInDestination is the only member that
    /// CodingComparisonStatus lacks.
    /// </summary>
    public enum MasterDataComparisonStatus
    {
        ReadyToTransfer = 10,
        ExistsSame = 20,
        ExistsDifferent = 25,
        Conflict = 30,
        ParentMissingInDestination = 40
    }

    public enum SqlAuthenticationMode
    {
        Windows = 1,
        SqlServer = 2
    }

    /// <summary>
    /// Other is 900, far past the run from 10 to 130, which leaves the numbers between them free.
    /// </summary>
    public enum TransferModule
    {
        BaseInformation = 10,
        AccountingDocuments = 20,
        Receipts = 30,
        Payments = 40,
        ReceivedChecks = 50,
        PaidChecks = 60,
        Inventory = 70,
        Sales = 80,
        PettyCash = 90,
        FixedAssets = 100,
        Payroll = 110,
        ProductionIndustrial = 120,
        ForeignPurchase = 130,
        Other = 900
    }

    public enum TransferSection
    {
        BaseInformation = 10,
        Operations = 20
    }

    public enum TransferSubsystem
    {
        FinancialAccounting = 10,
        Treasury = 20,
        Inventory = 30,
        Sales = 40,
        FixedAssets = 50,
        Payroll = 60,
        ProductionIndustrial = 70,
        ForeignPurchase = 80
    }
}
