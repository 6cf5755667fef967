/*
 * Models for comparing payroll master records and payroll operations between a source and a
 * destination, and for reporting transfers. Master items carry TableName and IdColumn to name
 * where their row lives. Their MasterDataComparisonStatus decides whether the row may be sent and
 * how it is labelled. Operation items add FinancialYear, Month and IsMonthlyBatch, and are
 * selectable only when ReadyToTransfer. Comparison results keep source and destination lists
 * apart, both starting empty. Transfer results are counters, plus a list of newly assigned
 * operation numbers for operations.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;

namespace GalleLio.Core
{
    /// <summary>
    /// اطلاعات پایه منابع انسانی و حقوق و دستمزد.
    /// </summary>
    public enum PayrollMasterKind
    {
        Employee = 10,        // کارکنان
        Parameter = 20,       // پارامترهای حقوق
        Formula = 30,         // فرمول‌های حقوق
        Coding = 40,          // سرفصل حقوق و دستمزد
        PayrollItems = 50     // اقلام پرداخت و کسور
    }

    /// <summary>
    /// This type is separate from the master-data status and has only two outcomes, with no member
    /// for an existing but different record.
    /// </summary>
    public enum PayrollOperationComparisonStatus
    {
        ReadyToTransfer = 10,
        ExistsInDestination = 20
    }

    /// <summary>
    /// عملیات و محاسبات حقوق و دستمزد.
    /// </summary>
    public enum PayrollOperationKind
    {
        MonthlyFunction = 10,          // فعل و انفعالات ماهانه پرسنل
        SalaryCalculation = 20,        // محاسبه حقوق و دستمزد
        Eid = 30,                      // عیدی
        Sanavat = 40,                  // سنوات
        Payment = 50,                  // پرداختی‌ها
        Advance = 60,                  // مساعده‌ها
        Loan = 70                      // تسویه وام‌ها
    }

    public sealed class PayrollMasterItem
    {
        public PayrollMasterKind Kind { get; set; }
        public string TableName { get; set; }
        public string IdColumn { get; set; }
        public Guid GlobalId { get; set; }
        public string Code { get; set; }
        public string Name { get; set; }
        public string RelatedInfo { get; set; }
        public string DataSignature { get; set; }
        public MasterDataComparisonStatus ComparisonStatus { get; set; }
        public string ConflictMessage { get; set; }

        /// <summary>
        /// A row is selectable when it is new to the destination or differs there. Identical rows,
        /// conflicts and rows whose parent is absent in the destination are excluded.
        /// </summary>
        public bool CanSelectForTransfer
        {
            get { return ComparisonStatus == MasterDataComparisonStatus.ReadyToTransfer || ComparisonStatus == MasterDataComparisonStatus.ExistsDifferent; }
        }

        public string StatusText
        {
            get
            {
                // The default branch covers ReadyToTransfer and any undefined value, and both get
                // the transferable label.
                switch (ComparisonStatus)
                {
                    case MasterDataComparisonStatus.ExistsSame: return "موجود و یکسان";
                    case MasterDataComparisonStatus.ExistsDifferent: return "موجود با اختلاف";
                    case MasterDataComparisonStatus.Conflict: return "تعارض";
                    case MasterDataComparisonStatus.ParentMissingInDestination: return "وابستگی موجود نیست";
                    default: return "قابل انتقال";
                }
            }
        }
    }

    public sealed class PayrollMasterComparisonResult
    {
        public PayrollMasterComparisonResult()
        {
            SourceItems = new List<PayrollMasterItem>();
            DestinationItems = new List<PayrollMasterItem>();
        }

        public List<PayrollMasterItem> SourceItems { get; private set; }
        public List<PayrollMasterItem> DestinationItems { get; private set; }
    }

    public sealed class PayrollMasterTransferResult
    {
        public int RequestedCount { get; set; }
        public int InsertedCount { get; set; }
        public int UpdatedCount { get; set; }
        public int ExistingSameCount { get; set; }
        public int DependencyInsertedCount { get; set; }
        public int ChildInsertedCount { get; set; }

        /// <summary>
        /// The empty constructor sets nothing: all six counters begin at 0, and there is no list to
        /// create.
        /// </summary>
        public PayrollMasterTransferResult()
        {
        }
    }

    public sealed class PayrollOperationItem
    {
        public PayrollOperationKind Kind { get; set; }
        public Guid OperationId { get; set; }
        public string MasterTable { get; set; }
        public string MasterIdColumn { get; set; }
        public string OperationNo { get; set; }
        public string OperationDate { get; set; }
        public string Description { get; set; }
        public string RelatedInfo { get; set; }
        /// <summary>
        /// FinancialYear and Month are plain ints with no range check here, and both default to 0.
        /// </summary>
        public int FinancialYear { get; set; }
        public int Month { get; set; }
        public int DetailCount { get; set; }
        public int EmployeeCount { get; set; }
        public bool HasAccountingDocument { get; set; }
        public Guid AccountingDocumentId { get; set; }
        public PayrollOperationComparisonStatus ComparisonStatus { get; set; }
        public bool IsMonthlyBatch { get; set; }

        /// <summary>
        /// Only ReadyToTransfer qualifies. An item whose status was never set holds 0, which
        /// matches neither member, so it is not selectable.
        /// </summary>
        public bool CanSelectForTransfer
        {
            get { return ComparisonStatus == PayrollOperationComparisonStatus.ReadyToTransfer; }
        }

        public string StatusText
        {
            // This checks only for ExistsInDestination; every other value, including the unset 0,
            // displays as transferable.
            get { return ComparisonStatus == PayrollOperationComparisonStatus.ExistsInDestination ? "قبلاً منتقل شده" : "قابل انتقال"; }
        }
    }

    public sealed class PayrollOperationComparisonResult
    {
        public PayrollOperationComparisonResult()
        {
            SourceItems = new List<PayrollOperationItem>();
            DestinationItems = new List<PayrollOperationItem>();
        }

        /// <summary>
        /// The private setters keep the constructor's lists in place, so callers fill them with Add
        /// instead of replacing them.
        /// </summary>
        public List<PayrollOperationItem> SourceItems { get; private set; }
        public List<PayrollOperationItem> DestinationItems { get; private set; }
    }

    public sealed class PayrollOperationTransferResult
    {
        public PayrollOperationKind Kind { get; set; }
        public int RequestedCount { get; set; }
        public int InsertedCount { get; set; }
        public int AlreadyExistingCount { get; set; }
        public int InsertedDetailRowCount { get; set; }
        public int InsertedEmployeeRowCount { get; set; }
        public int InsertedAccountingDocumentCount { get; set; }
        public int InsertedAccountingDetailRowCount { get; set; }
        public int DependencyInsertedCount { get; set; }
        public List<string> NewOperationNumbers { get; private set; }

        /// <summary>
        /// Creates NewOperationNumbers, which has no public setter, so transfer code can append to
        /// it without a null check.
        /// </summary>
        public PayrollOperationTransferResult()
        {
            NewOperationNumbers = new List<string>();
        }
    }
}
