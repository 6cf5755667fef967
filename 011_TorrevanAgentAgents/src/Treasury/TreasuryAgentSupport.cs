/*
 * Turns a treasury alert row into an agent finding and formats dates on the Persian calendar.
 * ToFinding builds an id, a readable description, a fingerprint and a JSON copy of the row.
 */
using System;
using System.Data.SqlClient;
using System.Globalization;
using Torrevan.Agent.Core;
using Torrevan.Agent.Data;
using Torrevan.Agent.Model;
using Torrevan.Agent.Model.Runtime;

namespace Torrevan.Agent.Agents.Treasury
{
    internal static class TreasuryAgentSupport
    {
        public static string ToPersianDate(DateTime date)
        {
            var p=new System.Globalization.PersianCalendar();
            // Invariant culture fixes the output format whatever the thread culture: a four-digit
            // year, then a two-digit month and day.
            return string.Format(CultureInfo.InvariantCulture,"{0:0000}/{1:00}/{2:00}",p.GetYear(date),p.GetMonth(date),p.GetDayOfMonth(date));
        }

        public static AgentFinding ToFinding(TreasuryAlertItem row, string type, FindingSeverity severity, string entityType, string title, string prefix)
        {
            // With an empty Guid, the id falls back to EntityId, then Number, and stays null if
            // both are null.
            var id = row.EntityGuid == Guid.Empty ? (row.EntityId ?? row.Number) : row.EntityGuid.ToString("D");
            var desc = "شماره/شناسه: "+(row.Number??row.EntityId??"-")+" | تاریخ: "+(row.Date??"-")+" | مبلغ: "+row.Amount.ToString("N0",CultureInfo.InvariantCulture);
            // Optional parts are added only when they hold non-whitespace text.
            if(!string.IsNullOrWhiteSpace(row.Name)) desc+=" | "+row.Name;
            if(!string.IsNullOrWhiteSpace(row.Description)) desc+=" | "+row.Description;
            if(!string.IsNullOrWhiteSpace(row.Extra1)) desc+=" | "+row.Extra1;
            // The fingerprint uses the Guid without hyphens, or EntityId, Number or "NA" with
            // spaces removed.
            return new AgentFinding{FindingType=type,Severity=severity,EntityType=entityType,EntityId=id,Title=title,Description=desc,Fingerprint=prefix+":"+(row.EntityGuid==Guid.Empty?(row.EntityId??row.Number??"NA").Replace(" " ,""):row.EntityGuid.ToString("N")),DetectedDate=DateTime.UtcNow,DataJson=new System.Web.Script.Serialization.JavaScriptSerializer().Serialize(row)};
        }
    }
}
