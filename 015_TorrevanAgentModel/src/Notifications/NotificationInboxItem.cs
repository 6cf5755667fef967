/*
 * Represents one notification as one recipient sees it, with read, dismissed and snooze state and
 * two computed Persian labels for severity and read state.
 */
using System;

namespace Torrevan.Agent.Model.Notifications
{
    public sealed class NotificationInboxItem
    {
        public Guid NotificationRecipientId { get; set; }

        public Guid NotificationId { get; set; }

        public Guid? FindingId { get; set; }

        public string AgentCode { get; set; }

        public string AgentName { get; set; }

        public string CategoryCode { get; set; }

        public string Title { get; set; }

        public string Message { get; set; }

        public byte Severity { get; set; }

        public DateTime CreatedDate { get; set; }

        public bool IsRead { get; set; }

        /// <summary>
        /// Nullable and set separately from IsRead; nothing here keeps the two in step.
        /// </summary>
        public DateTime? ReadDate { get; set; }

        public bool IsDismissed { get; set; }

        public DateTime? SnoozeUntil { get; set; }

        public string DatabaseName { get; set; }

        public int FinancialYear { get; set; }

        /// <summary>
        /// Severities 1 to 3 have one label each, and 0 or anything above 3 gives the default
        /// label.
        /// </summary>
        public string SeverityTitle
        {
            get
            {
                switch (this.Severity)
                {
                    case 1: return "اطلاع";
                    case 2: return "هشدار";
                    case 3: return "بحرانی";
                    default: return "نامشخص";
                }
            }
        }

        /// <summary>
        /// Depends on IsRead alone; ReadDate, IsDismissed and SnoozeUntil do not change the label.
        /// </summary>
        public string ReadTitle
        {
            get
            {
                return this.IsRead ? "خوانده شده" : "جدید";
            }
        }
    }
}
