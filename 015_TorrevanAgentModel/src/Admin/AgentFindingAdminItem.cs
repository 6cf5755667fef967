/*
 * A flat row for one finding, joined with the agent that raised it and the reader's inbox state
 * (read, dismissed, snoozed). Three computed properties turn the numeric severity and status and
 * those inbox flags into display labels. The labels are computed on each read, so they follow the
 * current values and the current clock.
 */
using System;

namespace Torrevan.Agent.Model.Admin
{
    public sealed class AgentFindingAdminItem
    {
        public Guid FindingId { get; set; }
        public Guid AgentId { get; set; }
        public Guid AgentInstanceId { get; set; }
        public string AgentCode { get; set; }
        public string AgentName { get; set; }

        public string FindingType { get; set; }
        public byte Severity { get; set; }
        public string EntityType { get; set; }
        public string EntityId { get; set; }

        public string Title { get; set; }
        public string Description { get; set; }

        public byte FindingStatus { get; set; }
        public DateTime FirstSeenDate { get; set; }
        public DateTime LastSeenDate { get; set; }
        public int OccurrenceCount { get; set; }

        public DateTime? ResolvedDate { get; set; }
        public string DataJson { get; set; }

        public bool IsRead { get; set; }
        public DateTime? ReadDate { get; set; }

        public bool IsDismissed { get; set; }
        public DateTime? DismissDate { get; set; }

        public DateTime? SnoozeUntil { get; set; }

        public string InboxStatusTitle
        {
            get
            {
                // The checks run in a fixed order, and the first match wins: status 2, then
                // dismissed, then an active snooze, then unread, else read. For example, a finding
                // with FindingStatus 2 and IsRead false shows the status-2 label, not the unread
                // one.
                if (FindingStatus == 2)
                    return "رسیدگی شده";

                if (IsDismissed)
                    return "نادیده گرفته شده";

                // SnoozeUntil is compared with UtcNow, so it must hold a UTC time. Once the snooze
                // time passes, the finding falls through to the read or unread label.
                if (SnoozeUntil.HasValue &&
                    SnoozeUntil.Value > DateTime.UtcNow)
                    return "یادآوری بعدی";

                if (!IsRead)
                    return "جدید";

                return "خوانده شده";
            }
        }
        public string SeverityTitle
        {
            get
            {
                switch (Severity)
                {
                    case 1:
                        return "اطلاع";

                    case 2:
                        return "هشدار";

                    case 3:
                        return "بحرانی";

                    // Severity values outside 1–3, including 0, get a fallback label.
                    default:
                        return "نامشخص";
                }
            }
        }

        public string StatusTitle
        {
            get
            {
                // Any FindingStatus other than 2, including 0, yields the second label.
                return FindingStatus == 2
                    ? "رسیدگی شده"
                    : "فعال";
            }
        }
    }
}
