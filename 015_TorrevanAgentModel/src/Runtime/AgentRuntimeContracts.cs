/*
 * Defines the row shapes used by agent runtime code. These cover the instance to run, the record
 * of a started run, a treasury snapshot of totals, alert rows for inventory, production, assets,
 * cheques, treasury, accounting, payroll, controls and sales, and intelligence findings with a
 * summary of counts. Every type has only settable properties and no logic, so any rule about what
 * a field holds lives in the code that fills it. Every *AlertItem type carries EntityGuid,
 * EntityId, Number, Status, Description, Extra1 and Extra2. All of them except PayrollAlertItem,
 * which has Period instead, also carry Date.
 */
using System;

namespace Torrevan.Agent.Model.Runtime
{
    /// <summary>
    /// Unlike AgentAdminItem, AgentInstanceId is non-nullable here, and the row also names the
    /// company, year and database it targets, so each item carries both an instance and its
    /// context.
    /// </summary>
    public sealed class AgentRuntimeItem
    {
        public Guid AgentId { get; set; }
        public Guid AgentInstanceId { get; set; }
        public string AgentCode { get; set; }
        public Guid? GCompanyId { get; set; }
        public int? CompanyId { get; set; }
        public int FinancialYear { get; set; }
        public string DatabaseName { get; set; }
        public short Priority { get; set; }
        /// <summary>
        /// A plain count of seconds; turning it into a timeout is up to the caller, for example 90
        /// becomes TimeSpan.FromSeconds(90), which is 1 minute 30 seconds.
        /// </summary>
        public int TimeoutSeconds { get; set; }
        public string ConfigJson { get; set; }
        /// <summary>
        /// Both run dates are nullable. In C#, a lifted comparison such as NextRunDate &lt;= now is
        /// false when NextRunDate is null, so a scheduler test must decide the null case
        /// explicitly.
        /// </summary>
        public DateTime? LastRunDate { get; set; }
        public DateTime? NextRunDate { get; set; }
    }

    public sealed class AgentExecutionStart
    {
        public Guid ExecutionId { get; set; }
        public DateTime StartDateUtc { get; set; }
        public AgentTriggerType TriggerType { get; set; }
    }

    /// <summary>
    /// Each money total except CashBalance, BankBalance and ProjectedBalance is paired with an int
    /// count, for example IncomingOverdue with IncomingOverdueCount. ProjectedBalance is stored
    /// rather than computed here, so its formula and the HorizonDays window belong to the code that
    /// fills it.
    /// </summary>
    public sealed class TreasurySnapshot
    {
        public decimal CashBalance { get; set; }
        public decimal BankBalance { get; set; }
        public decimal IncomingDue { get; set; }
        public int IncomingDueCount { get; set; }
        public decimal IncomingOverdue { get; set; }
        public int IncomingOverdueCount { get; set; }
        public decimal OutgoingDue { get; set; }
        public int OutgoingDueCount { get; set; }
        public decimal OutgoingOverdue { get; set; }
        public int OutgoingOverdueCount { get; set; }
        public decimal PendingPaymentRequests { get; set; }
        public int PendingPaymentRequestCount { get; set; }
        public decimal UnresolvedBankDifference { get; set; }
        public int UnresolvedBankDifferenceCount { get; set; }
        public decimal ProjectedBalance { get; set; }
        public int HorizonDays { get; set; }
    }

    /// <summary>
    /// Value is stored rather than computed from UnitPrice and CurrentQuantity. Nothing in this
    /// class defines MetricValue, Count1, Days1, Extra1 or Extra2, so their meaning comes from
    /// whatever fills the row.
    /// </summary>
    public sealed class InventoryAlertItem
    {
        public Guid EntityGuid { get; set; }
        public string EntityId { get; set; }
        public string Number { get; set; }
        /// <summary>
        /// Text, not DateTime, so sorting or comparing it is an ordinal or culture string
        /// comparison unless it is parsed first.
        /// </summary>
        public string Date { get; set; }
        public Guid InventoryId { get; set; }
        public string InventoryCode { get; set; }
        public string InventoryName { get; set; }
        public Guid ProductId { get; set; }
        public string ProductCode { get; set; }
        public string ProductName { get; set; }
        public decimal CurrentQuantity { get; set; }
        public decimal ThresholdQuantity { get; set; }
        public decimal SuggestedQuantity { get; set; }
        public decimal UnitPrice { get; set; }
        public decimal Value { get; set; }
        public decimal MetricValue { get; set; }
        public int Count1 { get; set; }
        public int Days1 { get; set; }
        public string Status { get; set; }
        public string Description { get; set; }
        public string Extra1 { get; set; }
        public string Extra2 { get; set; }
    }

    /// <summary>
    /// VarianceQuantity and VarianceCost are stored values, not derived here. For example,
    /// PlannedQuantity 100 and ActualQuantity 90 do not set VarianceQuantity to -10 or 10 by
    /// themselves; it keeps whatever was assigned.
    /// </summary>
    public sealed class ProductionAlertItem
    {
        public Guid EntityGuid { get; set; }
        public string EntityId { get; set; }
        public string Number { get; set; }
        public string Date { get; set; }
        public Guid ProductId { get; set; }
        public string ProductCode { get; set; }
        public string ProductName { get; set; }
        public string FormulaCode { get; set; }
        public string FormulaName { get; set; }
        public decimal PlannedQuantity { get; set; }
        public decimal ActualQuantity { get; set; }
        public decimal VarianceQuantity { get; set; }
        public decimal StandardCost { get; set; }
        public decimal ActualCost { get; set; }
        public decimal VarianceCost { get; set; }
        public decimal MetricValue { get; set; }
        public int Count1 { get; set; }
        public int Days1 { get; set; }
        public string Status { get; set; }
        public string Description { get; set; }
        public string Extra1 { get; set; }
        public string Extra2 { get; set; }
    }

    /// <summary>
    /// BookValue is its own stored field, and the class does not compute it from PurchasePrice and
    /// Depreciation. AgeYears is likewise stored rather than derived from Date.
    /// </summary>
    public sealed class AssetAlertItem
    {
        public Guid EntityGuid { get; set; }
        public string EntityId { get; set; }
        public string Number { get; set; }
        public string Date { get; set; }
        public string AssetName { get; set; }
        public string PlaqueNo { get; set; }
        public Guid AssetKindId { get; set; }
        public string AssetKindName { get; set; }
        public decimal PurchasePrice { get; set; }
        public decimal Depreciation { get; set; }
        public decimal BookValue { get; set; }
        public decimal CompareValue { get; set; }
        public int Count1 { get; set; }
        public int AgeYears { get; set; }
        public string Status { get; set; }
        public string Location { get; set; }
        public string Custodian { get; set; }
        public string Description { get; set; }
        public string Extra1 { get; set; }
        public string Extra2 { get; set; }
    }

    /// <summary>
    /// FindingId is a non-nullable Guid here, while AgentActionProposal and NotificationInboxItem
    /// hold it as Guid?, so every source item carries a finding id value. DataJson is kept as a raw
    /// string for the reader to parse.
    /// </summary>
    public sealed class IntelligenceSourceItem
    {
        public Guid FindingId { get; set; }
        public string AgentCode { get; set; }
        public string AgentName { get; set; }
        public string CategoryCode { get; set; }
        public string FindingType { get; set; }
        public byte Severity { get; set; }
        public string EntityType { get; set; }
        public string EntityId { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public string DataJson { get; set; }
        public int OccurrenceCount { get; set; }
        public DateTime LastSeenDate { get; set; }
    }

    /// <summary>
    /// Holds counts only; the 24-hour window and what counts as running are decided where the
    /// numbers are produced.
    /// </summary>
    public sealed class IntelligenceSummaryItem
    {
        public int ActiveFindingCount { get; set; }
        public int CriticalFindingCount { get; set; }
        public int WarningFindingCount { get; set; }
        public int FailedExecutionCount24Hours { get; set; }
        public int RunningExecutionCount { get; set; }
    }

    /// <summary>
    /// Every field here also exists on TreasuryChequeMonitorItem with the same name and type, so a
    /// copy between them only maps matching properties. The monitor row adds the lifecycle dates
    /// and the Sayad registration fields.
    /// </summary>
    public sealed class ChequeDueItem
    {
        public int ChequeId { get; set; }
        public Guid ChequeGuid { get; set; }
        public string ChequeNo { get; set; }
        public string DueDate { get; set; }
        public decimal Amount { get; set; }
        /// <summary>
        /// A nullable byte with no label mapping in this file; null is a separate state from any
        /// code.
        /// </summary>
        public byte? OperKind { get; set; }
        public string CheckStatus { get; set; }
        public string ChequeFor { get; set; }
        public string Subject { get; set; }
        public string CashName { get; set; }
        public string AccountNo { get; set; }
    }

    public sealed class TreasuryChequeMonitorItem
    {
        public int ChequeId { get; set; }
        public Guid ChequeGuid { get; set; }
        public string ChequeNo { get; set; }
        public string DueDate { get; set; }
        public decimal Amount { get; set; }
        public byte? OperKind { get; set; }
        public string CheckStatus { get; set; }
        /// <summary>
        /// Each lifecycle date is a string, so an unset step is null and a set step needs parsing
        /// before any date arithmetic.
        /// </summary>
        public string ReceiptDate { get; set; }
        public string ReturnToCustomerDate { get; set; }
        public string ReturnFromCustomerDate { get; set; }
        public string ProtestFromBankDate { get; set; }
        public string ProtestFromCustomerDate { get; set; }
        public string CollectionDate { get; set; }
        /// <summary>
        /// Has three states. A test such as IsRegisteredInSayad == true is false for null, so null
        /// behaves like false unless it is checked separately.
        /// </summary>
        public bool? IsRegisteredInSayad { get; set; }
        public string SayadDate { get; set; }
        public string SayadTrackingNo { get; set; }
        public string ChequeFor { get; set; }
        public string Subject { get; set; }
        public string CashName { get; set; }
        public string AccountNo { get; set; }
    }

    /// <summary>
    /// Shared shape for treasury checks; Name, Extra1 and Extra2 depend on which check produced the
    /// row.
    /// </summary>
    public sealed class TreasuryAlertItem
    {
        public Guid EntityGuid { get; set; }
        public string EntityId { get; set; }
        public string Number { get; set; }
        public string Date { get; set; }
        public decimal Amount { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string Status { get; set; }
        public byte? OperKind { get; set; }
        public string Extra1 { get; set; }
        public string Extra2 { get; set; }
    }

    /// <summary>
    /// Shared shape for accounting checks; Count1, Value1 and the extra fields depend on the check.
    /// </summary>
    public sealed class AccountingAlertItem
    {
        public Guid EntityGuid { get; set; }
        public string EntityId { get; set; }
        public string Number { get; set; }
        public string Date { get; set; }
        /// <summary>
        /// Balance is stored, not computed here. For example, Debit 500 and Credit 200 leave
        /// Balance at whatever was assigned rather than 300.
        /// </summary>
        public decimal Debit { get; set; }
        public decimal Credit { get; set; }
        public decimal Balance { get; set; }
        public string AccountCode { get; set; }
        public string AccountName { get; set; }
        public string Description { get; set; }
        public string Status { get; set; }
        public string Extra1 { get; set; }
        public string Extra2 { get; set; }
        public int Count1 { get; set; }
        public decimal Value1 { get; set; }
    }

    /// <summary>
    /// Shared shape for payroll checks; Period is the payroll month the row belongs to.
    /// </summary>
    public sealed class PayrollAlertItem
    {
        public Guid EntityGuid { get; set; }
        public string EntityId { get; set; }
        public string Number { get; set; }
        public string Period { get; set; }
        public Guid EmployeeId { get; set; }
        public string EmployeeCode { get; set; }
        public string EmployeeName { get; set; }
        public string Department { get; set; }
        public decimal Amount { get; set; }
        public decimal CompareAmount { get; set; }
        /// <summary>
        /// Difference and PercentValue are stored values. Amount 120 with CompareAmount 100 does
        /// not set Difference to 20 or PercentValue to 20 unless the producer does so.
        /// </summary>
        public decimal Difference { get; set; }
        public decimal PercentValue { get; set; }
        public decimal Hours { get; set; }
        public decimal Days { get; set; }
        public int Count1 { get; set; }
        public string Status { get; set; }
        public string Description { get; set; }
        public string Extra1 { get; set; }
        public string Extra2 { get; set; }
    }

    /// <summary>
    /// Shared shape for audit, data quality, management and system health checks; the generic
    /// fields depend on the check.
    /// </summary>
    public sealed class ControlAlertItem
    {
        public Guid EntityGuid { get; set; }
        public string EntityId { get; set; }
        public string Number { get; set; }
        public string Date { get; set; }
        public string Name { get; set; }
        public string Code { get; set; }
        public string GroupName { get; set; }
        public decimal Amount { get; set; }
        public decimal CompareAmount { get; set; }
        public decimal Difference { get; set; }
        public decimal PercentValue { get; set; }
        public int Count1 { get; set; }
        /// <summary>
        /// ControlAlertItem is the only alert row with a second counter; the other alert types have
        /// Count1 alone.
        /// </summary>
        public int Count2 { get; set; }
        public string Status { get; set; }
        public string Description { get; set; }
        public string Extra1 { get; set; }
        public string Extra2 { get; set; }
    }

    /// <summary>
    /// Shared shape for sales checks; the customer and product parts are empty where the check
    /// has none.
    /// </summary>
    public sealed class SalesAlertItem
    {
        public Guid EntityGuid { get; set; }
        public string EntityId { get; set; }
        public string Number { get; set; }
        public string Date { get; set; }
        public Guid CustomerId { get; set; }
        public string CustomerCode { get; set; }
        public string CustomerName { get; set; }
        public Guid ProductId { get; set; }
        public string ProductCode { get; set; }
        public string ProductName { get; set; }
        public decimal Amount { get; set; }
        public decimal CompareAmount { get; set; }
        public decimal PercentValue { get; set; }
        public decimal Quantity { get; set; }
        /// <summary>
        /// Quantity, UnitPrice, CostPrice and Amount are independent stored values, so a reader
        /// computes any margin itself. For example, UnitPrice 10 against CostPrice 7 gives 3 per
        /// unit, and 30 for Quantity 10.
        /// </summary>
        public decimal UnitPrice { get; set; }
        public decimal CostPrice { get; set; }
        public int Count1 { get; set; }
        public int Days1 { get; set; }
        public string Status { get; set; }
        public string Description { get; set; }
        public string Extra1 { get; set; }
        public string Extra2 { get; set; }
    }
}
