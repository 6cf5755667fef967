/*
 * Holds two cheque-monitoring agents and the helpers they share. Each agent reads its settings
 * from JSON, using clamped defaults, and turns a day count into a Persian-calendar cutoff date
 * relative to today. It then fetches matching cheques from the monitor repository while timing the
 * query, and passes the rows and a finding factory to BuildResult. BuildResult makes one finding
 * per row, fills the metrics and returns a completed task, so each run is synchronous.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Torrevan.Agent.Core;
using Torrevan.Agent.Data.Treasury;
using Torrevan.Agent.Model;
using Torrevan.Agent.Model.Runtime;

namespace Torrevan.Agent.Agents.Treasury
{
    /// <summary>
    /// ToPersianDate and ReadInt behave like the cheque-due agent's private helpers, except that
    /// ReadInt here also accepts a null dictionary.
    /// </summary>
    internal static class TreasuryChequeAgentSupport
    {
        public static string ToPersianDate(DateTime date)
        {
            var pc=new System.Globalization.PersianCalendar();
            return string.Format(CultureInfo.InvariantCulture,"{0:0000}/{1:00}/{2:00}",pc.GetYear(date),pc.GetMonth(date),pc.GetDayOfMonth(date));
        }
        /// <summary>
        /// Cheque number, due date and amount always appear. ChequeFor, the cashbox name and the
        /// caller's extra text are appended with " | " only when non-blank.
        /// </summary>
        public static string BuildDescription(TreasuryChequeMonitorItem row,string extra)
        {
            var sb=new StringBuilder();
            sb.Append("شماره چک: ").Append(row.ChequeNo)
              .Append(" | سررسید: ").Append(row.DueDate)
              .Append(" | مبلغ: ").Append(row.Amount.ToString("N0",CultureInfo.InvariantCulture));
            if(!string.IsNullOrWhiteSpace(row.ChequeFor)) sb.Append(" | بابت/در وجه: ").Append(row.ChequeFor);
            if(!string.IsNullOrWhiteSpace(row.CashName)) sb.Append(" | صندوق: ").Append(row.CashName);
            if(!string.IsNullOrWhiteSpace(extra)) sb.Append(" | ").Append(extra);
            return sb.ToString();
        }
        /// <summary>
        /// Serializes a fixed set of cheque fields as the finding's data, including the lifecycle
        /// dates and the Sayad registration fields.
        /// </summary>
        public static string BuildDataJson(TreasuryChequeMonitorItem row)
        {
            return new System.Web.Script.Serialization.JavaScriptSerializer().Serialize(new
            {
                row.ChequeId,row.ChequeGuid,row.ChequeNo,row.DueDate,row.Amount,row.OperKind,row.CheckStatus,
                row.ReceiptDate,row.ReturnToCustomerDate,row.ReturnFromCustomerDate,row.ProtestFromBankDate,row.ProtestFromCustomerDate,
                row.CollectionDate,row.IsRegisteredInSayad,row.SayadDate,row.SayadTrackingNo,
                row.ChequeFor,row.Subject,row.CashName,row.AccountNo
            });
        }
        /// <summary>
        /// A missing, null or non-integer value returns the fallback; any other value is clamped.
        /// Example: HoldDays "0" with min 1 becomes 1.
        /// </summary>
        public static int ReadInt(Dictionary<string,object> values,string key,int fallback,int min,int max)
        {
            object o; int i;
            if(values==null||!values.TryGetValue(key,out o)||o==null||!int.TryParse(Convert.ToString(o,CultureInfo.InvariantCulture),out i)) return fallback;
            if(i<min)i=min; if(i>max)i=max; return i;
        }
        /// <summary>
        /// A missing or unparseable value returns the fallback, but a negative value becomes 0, so
        /// MinimumAmount -50 means no minimum.
        /// </summary>
        public static decimal ReadDecimal(Dictionary<string,object> values,string key,decimal fallback)
        {
            object o; decimal d;
            if(values==null||!values.TryGetValue(key,out o)||o==null||!decimal.TryParse(Convert.ToString(o,CultureInfo.InvariantCulture),System.Globalization.NumberStyles.Any,CultureInfo.InvariantCulture,out d)) return fallback;
            return d<0?0:d;
        }
        /// <summary>
        /// Blank JSON, malformed JSON or a null deserialization result all yield an empty
        /// case-insensitive dictionary, so callers always get a dictionary and fall back to their
        /// defaults.
        /// </summary>
        public static Dictionary<string,object> ParseJson(string json)
        {
            if(string.IsNullOrWhiteSpace(json)) return new Dictionary<string,object>(StringComparer.OrdinalIgnoreCase);
            try { return new System.Web.Script.Serialization.JavaScriptSerializer().Deserialize<Dictionary<string,object>>(json)??new Dictionary<string,object>(StringComparer.OrdinalIgnoreCase); }
            catch { return new Dictionary<string,object>(StringComparer.OrdinalIgnoreCase); }
        }
        /// <summary>
        /// Callers must stop db before this call, or DatabaseTimeMs also counts finding creation.
        /// total is stopped here after the findings are built. Cancellation is checked before each
        /// row, and an exception from it or from the factory propagates without filling the
        /// metrics.
        /// </summary>
        public static Task<AgentResult> BuildResult(IReadOnlyList<TreasuryChequeMonitorItem> rows,Stopwatch total,Stopwatch db,Func<TreasuryChequeMonitorItem,AgentFinding> factory,CancellationToken cancellationToken)
        {
            var result=new AgentResult{Success=true};
            foreach(var row in rows)
            {
                cancellationToken.ThrowIfCancellationRequested();
                result.Findings.Add(factory(row));
            }
            total.Stop();
            result.Metrics.RowsRead=rows.Count;
            result.Metrics.FindingsCount=result.Findings.Count;
            result.Metrics.DatabaseTimeMs=db.ElapsedMilliseconds;
            result.Metrics.DurationMs=total.ElapsedMilliseconds;
            result.Message=string.Format(CultureInfo.InvariantCulture,"{0} cheque finding(s).",result.Findings.Count);
            return Task.FromResult(result);
        }
    }

    public sealed class ChequeStuckCashboxAgent : ITorrevanAgent
    {
        private readonly ITreasuryChequeMonitorRepository _repository;
        /// <summary>
        /// A null repository throws at construction rather than on the first run.
        /// </summary>
        public ChequeStuckCashboxAgent(ITreasuryChequeMonitorRepository repository)
        { _repository=repository??throw new ArgumentNullException("repository"); }
        public string AgentCode { get { return "TREASURY.CHEQUE.STUCK_CASHBOX"; } }
        public Task<AgentResult> ExecuteAsync(AgentContext context,CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            var cfg=TreasuryChequeAgentSupport.ParseJson(context.ConfigJson);
            // HoldDays defaults to 7 and is kept within 1..3650; MaxRows defaults to 500 and is
            // kept within 1..2000.
            int holdDays=TreasuryChequeAgentSupport.ReadInt(cfg,"HoldDays",7,1,3650);
            decimal minimumAmount=TreasuryChequeAgentSupport.ReadDecimal(cfg,"MinimumAmount",0);
            int maxRows=TreasuryChequeAgentSupport.ReadInt(cfg,"MaxRows",500,1,2000);
            // The cutoff is today minus holdDays, as a Persian date string. Example: with the
            // default 7, a run on 1403/01/10 passes 1403/01/03 to the repository.
            string reference=TreasuryChequeAgentSupport.ToPersianDate(DateTime.Today.AddDays(-holdDays));
            var total=Stopwatch.StartNew();
            var db=Stopwatch.StartNew();
            var rows=_repository.GetStuckInCashbox(context.DatabaseName,reference,minimumAmount,maxRows);
            db.Stop();
            // The fingerprint holds only the cheque GUID, so the same cheque maps to the same
            // fingerprint on every run, whatever its dates.
            return TreasuryChequeAgentSupport.BuildResult(rows,total,db,row=>new AgentFinding
            {
                FindingType="CHEQUE_STUCK_CASHBOX",Severity=FindingSeverity.Warning,EntityType="RECEIVABLE_CHEQUE",EntityId=row.ChequeGuid.ToString("D"),
                Title="چک دریافتی مدت زیادی نزد صندوق مانده است",Description=TreasuryChequeAgentSupport.BuildDescription(row,"تاریخ دریافت: "+row.ReceiptDate+" | بیش از "+holdDays.ToString(CultureInfo.InvariantCulture)+" روز نزد صندوق"),
                Fingerprint="CHKSTUCK:"+row.ChequeGuid.ToString("N"),DetectedDate=DateTime.UtcNow,DataJson=TreasuryChequeAgentSupport.BuildDataJson(row)
            },cancellationToken);
        }
    }

    public sealed class ChequeBankDepositPendingAgent : ITorrevanAgent
    {
        private readonly ITreasuryChequeMonitorRepository _repository;
        public ChequeBankDepositPendingAgent(ITreasuryChequeMonitorRepository repository)
        { _repository=repository??throw new ArgumentNullException("repository"); }
        public string AgentCode { get { return "TREASURY.CHEQUE.BANK_DEPOSIT_PENDING"; } }
        public Task<AgentResult> ExecuteAsync(AgentContext context,CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            var cfg=TreasuryChequeAgentSupport.ParseJson(context.ConfigJson);
            // GraceDays may be 0, which makes the cutoff today itself; the default of 1 gives
            // yesterday.
            int graceDays=TreasuryChequeAgentSupport.ReadInt(cfg,"GraceDays",1,0,365);
            decimal minimumAmount=TreasuryChequeAgentSupport.ReadDecimal(cfg,"MinimumAmount",0);
            int maxRows=TreasuryChequeAgentSupport.ReadInt(cfg,"MaxRows",500,1,2000);
            string reference=TreasuryChequeAgentSupport.ToPersianDate(DateTime.Today.AddDays(-graceDays));
            var total=Stopwatch.StartNew();
            var db=Stopwatch.StartNew();
            var rows=_repository.GetBankDepositPending(context.DatabaseName,reference,minimumAmount,maxRows);
            db.Stop();
            // Every pending cheque is reported as Critical, and the fingerprint again depends only
            // on the cheque GUID.
            return TreasuryChequeAgentSupport.BuildResult(rows,total,db,row=>new AgentFinding
            {
                FindingType="CHEQUE_BANK_DEPOSIT_PENDING",Severity=FindingSeverity.Critical,EntityType="RECEIVABLE_CHEQUE",EntityId=row.ChequeGuid.ToString("D"),
                Title="چک واگذار شده به بانک هنوز تعیین تکلیف نشده است",Description=TreasuryChequeAgentSupport.BuildDescription(row,"از سررسید/مهلت تعیین\u200Cشده عبور کرده و هنوز وصول یا واخواست ثبت نشده است"),
                Fingerprint="CHKBANKPENDING:"+row.ChequeGuid.ToString("N"),DetectedDate=DateTime.UtcNow,DataJson=TreasuryChequeAgentSupport.BuildDataJson(row)
            },cancellationToken);
        }
    }
}
