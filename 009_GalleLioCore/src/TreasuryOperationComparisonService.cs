/*
 * Models treasury operations (receipts, payments, check moves and transfers, selected by
 * TreasuryOperationKind) for a source/destination comparison, and the report from transferring
 * them. Each item carries the master table and id column it comes from. Selection requires both
 * ReadyToTransfer and, for most kinds, a known master table. Diagnostic strings exist on items, on
 * the comparison result and as a list on the transfer result, each set from outside.
 */
using System;
using System.Collections.Generic;

namespace GalleLio.Core
{
    /// <summary>
    /// Two states only: ready or already in the destination.
    /// </summary>
    public enum TreasuryOperationComparisonStatus
    {
        ReadyToTransfer = 10,
        ExistsInDestination = 20
    }

    /// <summary>
    /// عملیات خزانه.
    /// </summary>
    public enum TreasuryOperationKind
    {
        /// <summary>
        /// Values are explicit, non-contiguous codes, and some members have no comment. An integer
        /// that is not listed can still be cast to this type, and CanSelectForTransfer would then
        /// apply the MasterTable rule to it.
        /// </summary>
        Receipt = 100, // دریافت‌ها
        Payment = 101, // پرداخت‌ها
        TankhahCost = 102, // هزینه‌های تنخواه
        CardReaderSettlement = 209, // تسویه بارخوان
        PaidCheckPass = 301, // پاس چک‌های پرداختی
        PaidCheckCancel = 302, // ابطال چک‌های پرداختی
        BankToCash = 303,
        FundsTransfer = 304, // انتقال وجه
        ReceivedCheckMove = 402, // دریافتی جابجایی چک
        ReceivedCheckCash = 403, // دریافتی وصول چک
        ReceivedCheckToBank = 404, // دریافتی ارسال به بانک چک
        ReceivedCheckPass = 405, // دریافتی پاس چک
        ReceivedCheckProtestBank = 406, // دریافتی اعتراض به بانک چک
        ReceivedCheckReturnSpent = 407, // دریافتی عودت چک خرج شده
        ReceivedCheckProtestSpent = 408, // دریافتی اعتراض به خرج شده چک
        ReceivedCheckReturnCustomer = 409, // دریافتی عودت چک به مشتری
        OpeningReceivedCheck = 410 // ورود چک در شروع سال
    }

    public sealed class TreasuryOperationItem
    {
        public TreasuryOperationKind Kind { get; set; }
        public Guid OperationId { get; set; }
        /// <summary>
        /// OperKindCode is a separate integer from Kind, and nothing in this type keeps the two in
        /// step.
        /// </summary>
        public int OperKindCode { get; set; }
        public string MasterTable { get; set; }
        public string MasterIdColumn { get; set; }
        public string OperationNo { get; set; }
        public string OperationDate { get; set; }
        public string PartyInfo { get; set; }
        public string AccountInfo { get; set; }
        public int DetailCount { get; set; }
        public int RelatedCheckCount { get; set; }
        public bool HasAccountingDocument { get; set; }
        /// <summary>
        /// AccountingDocumentId is stored next to HasAccountingDocument. This type does not check
        /// that they agree.
        /// </summary>
        public Guid AccountingDocumentId { get; set; }
        public string Diagnostic { get; set; }
        public TreasuryOperationComparisonStatus ComparisonStatus { get; set; }

        /// <summary>
        /// A status other than ReadyToTransfer always gives false. OpeningReceivedCheck and
        /// FundsTransfer are selectable without a MasterTable. Every other kind needs a non-blank
        /// MasterTable. For example, a ready Payment with MasterTable null gives false, and a ready
        /// FundsTransfer with MasterTable null gives true.
        /// </summary>
        public bool CanSelectForTransfer
        {
            get
            {
                if (ComparisonStatus != TreasuryOperationComparisonStatus.ReadyToTransfer) return false;
                if (Kind == TreasuryOperationKind.OpeningReceivedCheck || Kind == TreasuryOperationKind.FundsTransfer)
                    return true;
                return !string.IsNullOrWhiteSpace(MasterTable);
            }
        }

        /// <summary>
        /// Only ExistsInDestination gets the already-transferred label; the label does not reflect
        /// the MasterTable rule.
        /// </summary>
        public string StatusText
        {
            get { return ComparisonStatus == TreasuryOperationComparisonStatus.ExistsInDestination ? "قبلاً منتقل شده" : "قابل انتقال"; }
        }
    }

    public sealed class TreasuryOperationComparisonResult
    {
        public List<TreasuryOperationItem> SourceItems { get; private set; }
        public List<TreasuryOperationItem> DestinationItems { get; private set; }
        /// <summary>
        /// Diagnostic is not set in the constructor, so it stays null until assigned, unlike the
        /// two lists.
        /// </summary>
        public string Diagnostic { get; set; }

        public TreasuryOperationComparisonResult()
        {
            SourceItems = new List<TreasuryOperationItem>();
            DestinationItems = new List<TreasuryOperationItem>();
        }
    }

    /// <summary>
    /// Kind ties the counters to one operation kind. InsertedCheckRowCount and UpdatedCheckRowCount
    /// count separate actions on check rows.
    /// </summary>
    public sealed class TreasuryOperationTransferResult
    {
        public TreasuryOperationKind Kind { get; set; }
        public int RequestedCount { get; set; }
        public int InsertedCount { get; set; }
        public int AlreadyExistingCount { get; set; }
        public int InsertedDetailRowCount { get; set; }
        public int InsertedCheckRowCount { get; set; }
        public int UpdatedCheckRowCount { get; set; }
        public int InsertedHistoryRowCount { get; set; }
        public int InsertedAccountingDocumentCount { get; set; }
        public int InsertedAccountingDetailRowCount { get; set; }
        public int DependencyInsertedCount { get; set; }
        public List<string> NewOperationNumbers { get; private set; }
        /// <summary>
        /// Created empty in the constructor alongside NewOperationNumbers. Both lists have private
        /// setters and are never null.
        /// </summary>
        public List<string> Diagnostics { get; private set; }

        public TreasuryOperationTransferResult()
        {
            NewOperationNumbers = new List<string>();
            Diagnostics = new List<string>();
        }
    }
}
