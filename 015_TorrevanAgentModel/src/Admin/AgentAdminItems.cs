/*
 * Holds the read models behind an agent admin screen: company and year contexts, agent settings
 * joined with their last run, and execution history rows. Apart from plain properties, the only
 * logic is display text. DisplayName joins company and year, and the status and trigger bytes map
 * to fixed Persian labels through switch statements. Both execution-status switches give the same
 * label for each code from 1 to 7, so a new status code has to be added to both to keep the admin
 * list and the history list in step.
 */
using System;

namespace Torrevan.Agent.Model.Admin
{
    public sealed class AgentContextItem
    {
        public Guid ContextId { get; set; }

        public int CompanyId { get; set; }

        /// <summary>
        /// Nullable, unlike CompanyId, so a context row can exist without this Guid.
        /// </summary>
        public Guid? GCompanyId { get; set; }

        public string CompanyName { get; set; }

        public int FinancialYear { get; set; }

        public string DatabaseName { get; set; }

        public bool IsEnabled { get; set; }

        /// <summary>
        /// Formats as "{CompanyName} - {FinancialYear}". CompanyName "Central" with year 3 gives
        /// "Central - 3", and a null CompanyName gives " - 3" because string.Format writes null as
        /// nothing.
        /// </summary>
        public string DisplayName
        {
            get
            {
                return string.Format("{0} - {1}", CompanyName, FinancialYear);
            }
        }
    }

    public sealed class AgentAdminItem
    {
        public Guid AgentId { get; set; }

        public Guid? AgentInstanceId { get; set; }

        public string AgentCode { get; set; }

        public string AgentName { get; set; }

        public string AgentDescription { get; set; }

        public string CategoryCode { get; set; }

        public string CategoryName { get; set; }

        public byte AgentLevel { get; set; }

        public byte TriggerType { get; set; }

        public string DefaultSchedule { get; set; }

        public string AgentVersion { get; set; }

        public bool DefinitionActive { get; set; }

        public bool LocalEnabled { get; set; }

        public bool RemoteEnabled { get; set; }

        public bool IsForceDisabled { get; set; }

        /// <summary>
        /// Stored, not derived here from DefinitionActive, LocalEnabled, RemoteEnabled or
        /// IsForceDisabled, so whatever fills the item decides its value.
        /// </summary>
        public bool EffectiveEnabled { get; set; }

        public short Priority { get; set; }

        public int TimeoutSeconds { get; set; }

        public DateTime? LastRunDate { get; set; }

        public DateTime? NextRunDate { get; set; }

        public string ConfigJson { get; set; }

        public bool IsAIRequired { get; set; }

        public bool CanExecuteAction { get; set; }

        public bool NeedApproval { get; set; }

        /// <summary>
        /// Null means no execution is recorded; LastExecutionStatusTitle gives that case its own
        /// label, separate from the fallback label for unknown codes.
        /// </summary>
        public byte? LastExecutionStatus { get; set; }

        public long? LastExecutionDurationMs { get; set; }

        public int? LastExecutionFindingsCount { get; set; }

        public string LastExecutionError { get; set; }

        /// <summary>
        /// Null gets its own label and codes 1 to 7 get one label each. Any other byte, including 0
        /// or 8, falls to the default label.
        /// </summary>
        public string LastExecutionStatusTitle
        {
            get
            {
                if (!this.LastExecutionStatus.HasValue)
                {
                    return "اجرا نشده";
                }

                switch (this.LastExecutionStatus.Value)
                {
                    case 1: return "در صف";
                    case 2: return "در حال اجرا";
                    case 3: return "موفق";
                    case 4: return "خطا";
                    case 5: return "لغو شده";
                    case 6: return "مهلت تمام شده";
                    case 7: return "رد شده";
                    default: return "نامشخص";
                }
            }
        }
    }

    public sealed class AgentExecutionHistoryItem
    {
        public Guid ExecutionId { get; set; }

        public Guid AgentId { get; set; }

        public Guid AgentInstanceId { get; set; }

        public string AgentCode { get; set; }

        public string AgentName { get; set; }

        public DateTime? StartDate { get; set; }

        public DateTime? EndDate { get; set; }

        public byte ExecutionStatus { get; set; }

        public long? DurationMs { get; set; }

        public int? RowsRead { get; set; }

        public int? FindingsCount { get; set; }

        public string ErrorMessage { get; set; }

        public DateTime? QueueDate { get; set; }

        public int FinancialYear { get; set; }

        public string DatabaseName { get; set; }

        public byte TriggerType { get; set; }

        public long? DatabaseTimeMs { get; set; }

        /// <summary>
        /// Codes 1 to 4 have labels, and 0 or anything above 4 gives the default label. The label
        /// for code 1 contains U+200C, a zero-width non-joiner, which keeps the two parts of the
        /// Persian word visually unjoined while they read as one word.
        /// </summary>
        public string TriggerTitle
        {
            get
            {
                switch (this.TriggerType)
                {
                    case 1: return "زمان\u200Cبندی";
                    case 2: return "رویداد";
                    case 3: return "دستی";
                    case 4: return "مرکزی";
                    default: return "نامشخص";
                }
            }
        }

        /// <summary>
        /// ExecutionStatus is not nullable here, unlike LastExecutionStatus, so there is no
        /// separate not-run label and a 0 lands in the default case.
        /// </summary>
        public string StatusTitle
        {
            get
            {
                switch (this.ExecutionStatus)
                {
                    case 1: return "در صف";
                    case 2: return "در حال اجرا";
                    case 3: return "موفق";
                    case 4: return "خطا";
                    case 5: return "لغو شده";
                    case 6: return "مهلت تمام شده";
                    case 7: return "رد شده";
                    default: return "نامشخص";
                }
            }
        }
    }
}
