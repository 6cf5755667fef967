/*
 * Holds the data for sending one notification message to one user: the delivery, notification and
 * user ids, an optional company with year and database, the title, message and severity, and an
 * attempt count.
 */
using System;
using System.Data.SqlClient;

namespace Torrevan.Agent.Data.Notifications
{
    public sealed class TorrevanMessageDeliveryItem
    {
        public Guid DeliveryId { get; set; }
        public Guid NotificationId { get; set; }
        public Guid GuCode { get; set; }
        public Guid? GCompanyId { get; set; }
        public int FinancialYear { get; set; }
        public string DatabaseName { get; set; }
        public string Title { get; set; }
        public string Message { get; set; }
        public byte Severity { get; set; }
        public int AttemptCount { get; set; }
    }
}
