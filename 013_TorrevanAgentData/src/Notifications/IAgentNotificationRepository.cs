/*
 * Declares a per-user notification inbox: listing entries with an option to include read ones and
 * a count cap, counting unread entries, and marking, dismissing or snoozing a recipient entry.
 * gCompanyId is nullable, and every write takes the user's guCode alongside the recipient id.
 */
using System;
using System.Collections.Generic;
using Torrevan.Agent.Model.Notifications;

namespace Torrevan.Agent.Data.Notifications
{
    public interface IAgentNotificationRepository
    {
        IReadOnlyList<NotificationInboxItem> GetInbox(Guid guCode, Guid? gCompanyId, int financialYear, string databaseName, bool includeRead, int maxCount);
        int GetUnreadCount(Guid guCode, Guid? gCompanyId, int financialYear, string databaseName);
        void MarkRead(Guid notificationRecipientId, Guid guCode, bool isRead);
        void Dismiss(Guid notificationRecipientId, Guid guCode);
        void Snooze(Guid notificationRecipientId, Guid guCode, DateTime? snoozeUntilUtc);
    }
}
