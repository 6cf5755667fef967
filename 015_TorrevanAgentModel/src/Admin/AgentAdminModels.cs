/*
 * Plain data classes for the agent admin screens: an update payload for one agent instance, a row
 * of dashboard counts, the status of the agent service, and one row per agent in a user-assignment
 * list. None of them holds logic beyond read-only title properties. Those properties compute a
 * display label from another property each time they are read, so a label always matches its
 * source value and is never stored.
 */
using System;

namespace Torrevan.Agent.Model.Admin
{
    public sealed class AgentInstanceUpdate
    {
        public Guid AgentId { get; set; }

        public Guid ContextId { get; set; }

        public bool LocalEnabled { get; set; }

        public short Priority { get; set; }

        public string ConfigJson { get; set; }
    }

    public sealed class AgentDashboardSummaryItem
    {
        public int TotalAgents { get; set; }

        public int ActiveAgents { get; set; }

        public int UnreadFindings { get; set; }

        public int CriticalFindings { get; set; }

        public int FailedExecutionsLast24Hours { get; set; }

        public int RunningExecutions { get; set; }
    }

    public sealed class AgentServiceStatusItem
    {
        public bool IsOnline { get; set; }

        /// <summary>
        /// Nullable, like the other service fields below, so the row can still be built when no
        /// service instance has reported and only IsOnline is known.
        /// </summary>
        public Guid? ServiceInstanceId { get; set; }

        public string MachineName { get; set; }

        public string AgentServiceVersion { get; set; }

        public DateTime? LastHeartbeat { get; set; }

        public DateTime? ServiceStartDate { get; set; }

        public int? QueueLength { get; set; }

        public string StatusTitle
        {
            get
            {
                // Computed from IsOnline on each read, with one fixed label for true and another
                // for false.
                return IsOnline ? "آنلاین" : "آفلاین";
            }
        }
    }

    public sealed class AgentUserAssignmentItem
    {
        /// <summary>
        /// Carries the checkbox state for the row in the assignment list, separate from IsEnabled.
        /// </summary>
        public bool Selected { get; set; }

        public Guid AgentId { get; set; }

        public string AgentCode { get; set; }

        public string AgentName { get; set; }

        public string AgentDescription { get; set; }

        public string CategoryCode { get; set; }

        public string CategoryName { get; set; }

        public byte AgentLevel { get; set; }

        public bool IsAIRequired { get; set; }

        public bool CanExecuteAction { get; set; }

        public bool NeedApproval { get; set; }

        public bool IsEnabled { get; set; }

        public short Priority { get; set; }

        public byte MinimumSeverity { get; set; }

        public string Notes { get; set; }

        public string StatusTitle
        {
            get
            {
                return IsEnabled ? "فعال" : "غیرفعال";
            }
        }

        public string MinimumSeverityTitle
        {
            get
            {
                // Values 1, 2 and 3 each get their own label. Any other value, including 0 from an
                // unset byte, falls to the default branch, which returns the same label as 1. A
                // row with no threshold set therefore displays as the lowest threshold.
                switch (MinimumSeverity)
                {
                    case 1:
                        return "اطلاع و بالاتر";

                    case 2:
                        return "هشدار و بحرانی";

                    case 3:
                        return "فقط بحرانی";

                    default:
                        return "اطلاع و بالاتر";
                }
            }
        }
    }
}
