/*
 * Reports receivable cheques whose due date falls in a window around today, with one finding per
 * cheque. ExecuteAsync parses optional JSON settings and converts the window edges and today to
 * Persian date strings. It asks the repository for matching cheques, then marks each one overdue
 * or due by comparing its due-date string with today's. The work runs synchronously; the result
 * comes back as a completed task with row, finding and timing metrics.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Torrevan.Agent.Core;
using Torrevan.Agent.Data.Treasury;
using Torrevan.Agent.Model;
using Torrevan.Agent.Model.Runtime;

namespace Torrevan.Agent.Agents.Treasury
{
    public sealed class ChequeDueAgent : ITorrevanAgent
    {
        private readonly IChequeDueRepository _repository;

        /// <summary>
        /// Settings default to 3 lead days, 30 lookback days, no minimum amount and 500 rows; a
        /// missing key keeps its default.
        /// </summary>
        private sealed class ChequeDueConfig
        {
            public int LeadDays { get; set; }
            public int OverdueLookbackDays { get; set; }
            public decimal MinimumAmount { get; set; }
            public int MaxRows { get; set; }

            /// <summary>
            /// Blank JSON returns the defaults. Malformed JSON is swallowed, and any value not yet
            /// read keeps its default. MinimumAmount is taken only when it parses as a non-negative
            /// number; otherwise it stays 0.
            /// </summary>
            public static ChequeDueConfig Parse(string json)
            {
                var c=new ChequeDueConfig{LeadDays=3,OverdueLookbackDays=30,MinimumAmount=0,MaxRows=500};
                if(string.IsNullOrWhiteSpace(json)) return c;
                try
                {
                    var v=new System.Web.Script.Serialization.JavaScriptSerializer().Deserialize<Dictionary<string,object>>(json);
                    c.LeadDays=ReadInt(v,"LeadDays",c.LeadDays,0,365);
                    c.OverdueLookbackDays=ReadInt(v,"OverdueLookbackDays",c.OverdueLookbackDays,0,3650);
                    c.MaxRows=ReadInt(v,"MaxRows",c.MaxRows,1,2000);
                    object o; decimal d;
                    if(v.TryGetValue("MinimumAmount",out o)&&o!=null)
                    {
                        if(decimal.TryParse(Convert.ToString(o,CultureInfo.InvariantCulture),System.Globalization.NumberStyles.Any,CultureInfo.InvariantCulture,out d)&&d>=0) c.MinimumAmount=d;
                    }
                }
                catch { }
                return c;
            }
            /// <summary>
            /// A missing, null or non-integer value returns the fallback; any other value is
            /// clamped into [min,max]. Example: MaxRows 5000 becomes 2000, while "3.5" keeps the
            /// fallback because int.TryParse rejects it.
            /// </summary>
            private static int ReadInt(Dictionary<string,object> values,string key,int fallback,int min,int max)
            {
                object o; int i;
                if(!values.TryGetValue(key,out o)||o==null||!int.TryParse(Convert.ToString(o,CultureInfo.InvariantCulture),out i)) return fallback;
                if(i<min)i=min; if(i>max)i=max; return i;
            }
        }

        public ChequeDueAgent(IChequeDueRepository repository)
        {
            if(repository==null) throw new ArgumentNullException("repository");
            _repository=repository;
        }

        public string AgentCode { get { return "TREASURY.CHEQUE.DUE"; } }

        public Task<AgentResult> ExecuteAsync(AgentContext context,CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            // total spans the whole run, while db below times only the repository query, reported
            // as DatabaseTimeMs.
            var total=Stopwatch.StartNew();
            var result=new AgentResult{Success=true};
            var cfg=ChequeDueConfig.Parse(context==null?null:context.ConfigJson);
            var today=DateTime.Today;
            // The query window is formatted as Persian date strings; it runs from OverdueLookbackDays
            // back to LeadDays ahead of today.
            string from=ToPersianDate(today.AddDays(-cfg.OverdueLookbackDays)), to=ToPersianDate(today.AddDays(cfg.LeadDays));
            var db=Stopwatch.StartNew();
            var rows=_repository.GetDueCheques(context.DatabaseName,from,to,cfg.MinimumAmount,cfg.MaxRows);
            db.Stop();
            string currentDate=ToPersianDate(today);
            foreach(var r in rows)
            {
                cancellationToken.ThrowIfCancellationRequested();
                // A cheque is overdue only when its due-date string sorts ordinally before
                // today's. This works because both strings are zero-padded yyyy/MM/dd. A cheque
                // due today counts as due, with Warning severity, not as overdue.
                bool overdue=string.CompareOrdinal(r.DueDate,currentDate)<0;
                // The fingerprint includes the due date, so a cheque whose due date changes gets a
                // new fingerprint.
                result.Findings.Add(new AgentFinding
                {
                    FindingType=overdue?"CHEQUE_OVERDUE":"CHEQUE_DUE",
                    Severity=overdue?FindingSeverity.Critical:FindingSeverity.Warning,
                    EntityType="RECEIVABLE_CHEQUE",
                    EntityId=r.ChequeGuid.ToString("D"),
                    Title=overdue?"چک دریافتی سررسید گذشته است":"چک دریافتی به سررسید نزدیک شده است",
                    Description=BuildDescription(r,overdue),
                    Fingerprint="CHQDUE:"+r.ChequeGuid.ToString("N")+":"+r.DueDate,
                    DetectedDate=DateTime.UtcNow,
                    DataJson=BuildDataJson(r)
                });
            }
            total.Stop();
            // RowsRead equals FindingsCount here, since each row produces exactly one finding.
            result.Metrics.RowsRead=rows.Count;
            result.Metrics.FindingsCount=result.Findings.Count;
            result.Metrics.DatabaseTimeMs=db.ElapsedMilliseconds;
            result.Metrics.DurationMs=total.ElapsedMilliseconds;
            result.Message=string.Format("{0} cheque finding(s).",result.Findings.Count);
            return Task.FromResult(result);
        }

        private static string ToPersianDate(DateTime date)
        {
            var pc=new System.Globalization.PersianCalendar();
            return string.Format(CultureInfo.InvariantCulture,"{0:0000}/{1:00}/{2:00}",pc.GetYear(date),pc.GetMonth(date),pc.GetDayOfMonth(date));
        }
        /// <summary>
        /// Cheque number, due date and amount always appear. ChequeFor and the cashbox name are
        /// added only when non-blank, and overdue cheques get an extra closing sentence.
        /// </summary>
        private static string BuildDescription(ChequeDueItem row,bool overdue)
        {
            var sb=new StringBuilder();
            sb.Append("شماره چک: ").Append(row.ChequeNo).Append(" | سررسید: ").Append(row.DueDate)
              .Append(" | مبلغ: ").Append(row.Amount.ToString("N0",CultureInfo.InvariantCulture));
            if(!string.IsNullOrWhiteSpace(row.ChequeFor)) sb.Append(" | بابت/در وجه: ").Append(row.ChequeFor);
            if(!string.IsNullOrWhiteSpace(row.CashName)) sb.Append(" | صندوق: ").Append(row.CashName);
            if(overdue) sb.Append(" | این چک از تاریخ سررسید عبور کرده است.");
            return sb.ToString();
        }
        /// <summary>
        /// Serializes a fixed subset of cheque fields, not the whole item, as the finding's data.
        /// </summary>
        private static string BuildDataJson(ChequeDueItem row)
        {
            return new System.Web.Script.Serialization.JavaScriptSerializer().Serialize(new
            {
                row.ChequeId,row.ChequeGuid,row.ChequeNo,row.DueDate,row.Amount,row.OperKind,row.CheckStatus,
                row.ChequeFor,row.Subject,row.CashName,row.AccountNo
            });
        }
    }
}
