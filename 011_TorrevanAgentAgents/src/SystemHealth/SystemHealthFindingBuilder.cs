/*
 * Builds an AgentFinding from one system-health alert row, the same way the audit and data-quality
 * builders do. The rule code picks type, severity, entity type, title and fingerprint prefix. The
 * row's non-blank, non-zero fields form a " | "-joined description, and the fingerprint joins the
 * prefix with the cleaned entity id and date. Fourteen system codes have their own metadata; any
 * other code gets generic Warning metadata.
 */
using System;
using System.Collections.Generic;
using Torrevan.Agent.Model;
using Torrevan.Agent.Model.Runtime;
namespace Torrevan.Agent.Agents.SystemHealth
{
    /// <summary>
    /// Keeps no state between calls, so each row is converted independently of the others.
    /// </summary>
    internal static class SystemHealthFindingBuilder
    {
        public static AgentFinding Build(string code, ControlAlertItem r)
        {
            Meta m=Meta.For(code);
            // Guid.Empty counts as absent, so the id falls back to EntityId, then Number, then
            // "SUMMARY".
            string entityId=r.EntityGuid!=Guid.Empty?r.EntityGuid.ToString("D"):(r.EntityId??r.Number??"SUMMARY");
            var parts=new List<string>();
            if(!string.IsNullOrWhiteSpace(r.Date))parts.Add("تاریخ: "+r.Date);
            if(!string.IsNullOrWhiteSpace(r.Name))parts.Add("عنوان: "+r.Name);
            if(!string.IsNullOrWhiteSpace(r.Code))parts.Add("کد: "+r.Code);
            if(!string.IsNullOrWhiteSpace(r.GroupName))parts.Add("گروه: "+r.GroupName);
            if(r.Amount!=0m||r.CompareAmount!=0m)parts.Add("مقدار: "+r.Amount.ToString("N2")+" | مقایسه: "+r.CompareAmount.ToString("N2"));
            if(r.Difference!=0m)parts.Add("اختلاف: "+r.Difference.ToString("N2"));
            if(r.PercentValue!=0m)parts.Add("درصد/شاخص: "+r.PercentValue.ToString("N2"));
            // Count1 appears only when it is non-zero, so a real count of zero never shows in the
            // description.
            if(r.Count1!=0)parts.Add("تعداد: "+r.Count1.ToString());
            if(!string.IsNullOrWhiteSpace(r.Status))parts.Add("وضعیت: "+r.Status);
            if(!string.IsNullOrWhiteSpace(r.Description))parts.Add(r.Description);
            if(!string.IsNullOrWhiteSpace(r.Extra1))parts.Add(r.Extra1);
            if(!string.IsNullOrWhiteSpace(r.Extra2))parts.Add(r.Extra2);
            // A new JavaScriptSerializer is created for each finding to fill DataJson.
            // DetectedDate is the current UTC time and is kept out of the fingerprint.
            return new AgentFinding { FindingType=m.Type,Severity=m.Severity,EntityType=m.Entity,EntityId=entityId,Title=m.Title,Description=string.Join(" | ",parts.ToArray()),Fingerprint=m.Prefix+":"+Clean(entityId+":"+r.Date),DetectedDate=DateTime.UtcNow,DataJson=new System.Web.Script.Serialization.JavaScriptSerializer().Serialize(r)};
        }
        /// <summary>
        /// Removing the separators turns "ab:1402/03/04" into "ab14020304".
        /// </summary>
        private static string Clean(string s){return(s??"NA").Replace(" ","").Replace("/","").Replace(":","").Replace("\\","");}
        private sealed class Meta
        {
            public string Type,Entity,Title,Prefix;public FindingSeverity Severity;
            public static Meta For(string c)
            {
                // Upper-casing lets "system.disk.space" match the SYSTEM.DISK.SPACE case.
                switch((c??"").ToUpperInvariant())
                {
                    case "SYSTEM.DATABASE.HEALTH":return M("SYSTEM_DATABASE_HEALTH",FindingSeverity.High,"SYSTEM_DATABASE","سلامت دیتابیس نیازمند بررسی است","SYDB");
                    case "SYSTEM.DATABASE.GROWTH":return M("SYSTEM_DATABASE_GROWTH",FindingSeverity.Information,"SYSTEM_DATABASE","وضعیت رشد دیتابیس","SYGROW");
                    case "SYSTEM.BACKUP.HEALTH":return M("SYSTEM_BACKUP_HEALTH",FindingSeverity.High,"SYSTEM_BACKUP","سلامت پشتیبان‌گیری نامناسب است","SYBKP");
                    case "SYSTEM.BACKUP.MISSING":return M("SYSTEM_BACKUP_MISSING",FindingSeverity.High,"SYSTEM_BACKUP","پشتیبان‌گیری انجام نشده است","SYBKPM");
                    case "SYSTEM.AGENT_SERVICE.HEALTH":return M("SYSTEM_AGENT_SERVICE",FindingSeverity.High,"AGENT_SERVICE","سلامت سرویس Agent نامناسب است","SYSVC");
                    case "SYSTEM.AGENT.FAILURE":return M("SYSTEM_AGENT_FAILURE",FindingSeverity.High,"AGENT_EXECUTION","خطای Agent شناسایی شد","SYFAIL");
                    case "SYSTEM.AGENT.TIMEOUT":return M("SYSTEM_AGENT_TIMEOUT",FindingSeverity.Warning,"AGENT_EXECUTION","زمان اجرای Agent غیرعادی است","SYTIME");
                    case "SYSTEM.LONG_QUERY":return M("SYSTEM_LONG_QUERY",FindingSeverity.Warning,"AGENT_EXECUTION","کوئری Agent طولانی است","SYLONG");
                    case "SYSTEM.QUEUE.BACKLOG":return M("SYSTEM_QUEUE_BACKLOG",FindingSeverity.Warning,"AGENT_QUEUE","صف Agent متراکم شده است","SYQUEUE");
                    case "SYSTEM.JALNOVO.CONNECTIVITY":return M("SYSTEM_JALNOVO_CONNECTIVITY",FindingSeverity.High,"REMOTE_CONTROL","ارتباط با مرکز کنترل ارگس نیازمند بررسی است","SYARG");
                    case "SYSTEM.LICENSE.STATUS":return M("SYSTEM_LICENSE_STATUS",FindingSeverity.Warning,"REMOTE_CONTROL","وضعیت مجوز/Policy نیازمند بررسی است","SYLIC");
                    case "SYSTEM.AGENT.VERSION":return M("SYSTEM_AGENT_VERSION",FindingSeverity.Warning,"AGENT_DEFINITION","نسخه Agent نیازمند بررسی است","SYVER");
                    // Shares the SYSTEM_DATABASE entity type with the database-health,
                    // database-growth and SQL Server cases, while keeping its own prefix.
                    case "SYSTEM.DISK.SPACE":return M("SYSTEM_DISK_SPACE",FindingSeverity.High,"SYSTEM_DATABASE","فضای آزاد فایل دیتابیس کم است","SYDISK");
                    case "SYSTEM.SQLSERVER.HEALTH":return M("SYSTEM_SQLSERVER_HEALTH",FindingSeverity.High,"SYSTEM_DATABASE","سلامت SQL Server/Database نامناسب است","SYSQL");
                    // Fallback for unknown or null codes, with Warning severity and prefix SYS.
                    default:return M("SYSTEMHEALTH_FINDING",FindingSeverity.Warning,"SYSTEMHEALTH","یافته کنترلی","SYS");
                }
            }
            private static Meta M(string t,FindingSeverity s,string e,string title,string p){return new Meta{Type=t,Severity=s,Entity=e,Title=title,Prefix=p};}
        }
    }
}
