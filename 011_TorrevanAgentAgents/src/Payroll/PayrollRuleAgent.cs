/*
 * Turns payroll alert rows into agent findings for one configured rule code. ExecuteAsync parses
 * the JSON settings into PayrollAgentConfig and gets the Persian-calendar reference month from
 * PayrollDateSupport. It passes both, with the agent code, to the repository, then maps each
 * returned row through PayrollFindingBuilder. The builder's Meta table picks the finding type,
 * severity, entity kind, title and fingerprint prefix from the agent code. The work runs
 * synchronously inside a completed task, and the repository time and the total time are recorded
 * in the result metrics.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Script.Serialization;
using Torrevan.Agent.Core;
using Torrevan.Agent.Data.Payroll;
using Torrevan.Agent.Model;
using Torrevan.Agent.Model.Runtime;

namespace Torrevan.Agent.Agents.Payroll
{
    /// <summary>
    /// The same class serves every payroll rule; AgentCode is the only thing that differs, and it
    /// is handed both to the repository query and to the finding builder's metadata lookup.
    /// </summary>
    internal sealed class PayrollRuleAgent : ITorrevanAgent
    {
        private readonly IPayrollAgentRepository _repository;
        public PayrollRuleAgent(string code, IPayrollAgentRepository repository) { AgentCode = code; _repository = repository; }
        public string AgentCode { get; private set; }
        public Task<AgentResult> ExecuteAsync(AgentContext context, CancellationToken cancellationToken)
        {
            // Missing, blank or malformed settings fall back to defaults inside Parse, so bad JSON
            // never stops the run.
            var cfg = PayrollAgentConfig.Parse(context.ConfigJson);
            // If today's Persian year equals the financial year, the current Persian month is
            // used; for any other year the last month, 12, is used.
            int month = PayrollDateSupport.GetReferenceMonth(context.FinancialYear);
            var options = new PayrollQueryOptions {
                MaxRows = cfg.MaxRows, LookbackMonths = cfg.LookbackMonths, MinimumAmount = cfg.MinimumAmount,
                ChangePercent = cfg.ChangePercent, MaxOvertimeHours = cfg.MaxOvertimeHours, MaxAbsenceAmount = cfg.MaxAbsenceAmount,
                TaxTolerance = cfg.TaxTolerance, InsuranceTolerance = cfg.InsuranceTolerance, PaymentTolerance = cfg.PaymentTolerance, LoanTolerance = cfg.LoanTolerance
            };
            // total starts after config parsing, so DurationMs covers the repository call plus row
            // mapping; db covers only the repository call.
            Stopwatch total = Stopwatch.StartNew(); Stopwatch db = Stopwatch.StartNew();
            IReadOnlyList<PayrollAlertItem> rows = _repository.GetAlerts(context.DatabaseName, AgentCode, context.FinancialYear, month, options);
            db.Stop();
            var findings = new List<AgentFinding>();
            // Cancellation is checked before each row, so a cancelled run throws instead of
            // returning a partial result.
            foreach (var row in rows) { cancellationToken.ThrowIfCancellationRequested(); findings.Add(PayrollFindingBuilder.Build(AgentCode, row)); }
            total.Stop();
            // Success is true even when nothing was found, giving a message such as "0 payroll
            // finding(s).".
            var result = new AgentResult { Success = true, Message = findings.Count.ToString() + " payroll finding(s)." };
            result.Findings.AddRange(findings);
            result.Metrics.RowsRead = rows.Count; result.Metrics.FindingsCount = findings.Count; result.Metrics.DatabaseTimeMs = db.ElapsedMilliseconds; result.Metrics.DurationMs = total.ElapsedMilliseconds;
            return Task.FromResult(result);
        }
    }
    /// <summary>
    /// Thresholds that are passed on to the repository unchanged; only MaxRows and LookbackMonths
    /// are range-limited here.
    /// </summary>
    internal sealed class PayrollAgentConfig
    {
        public int MaxRows { get; set; } public int LookbackMonths { get; set; } public decimal MinimumAmount { get; set; } public decimal ChangePercent { get; set; }
        public decimal MaxOvertimeHours { get; set; } public decimal MaxAbsenceAmount { get; set; } public decimal TaxTolerance { get; set; }
        public decimal InsuranceTolerance { get; set; } public decimal PaymentTolerance { get; set; } public decimal LoanTolerance { get; set; }
        public static PayrollAgentConfig Parse(string json)
        {
            // These defaults stay in effect for every key the JSON omits or gives an unparsable
            // value.
            var cfg = new PayrollAgentConfig { MaxRows=500, LookbackMonths=6, MinimumAmount=0m, ChangePercent=30m, MaxOvertimeHours=100m, MaxAbsenceAmount=0m, TaxTolerance=1m, InsuranceTolerance=1m, PaymentTolerance=1m, LoanTolerance=1m };
            if (string.IsNullOrWhiteSpace(json)) return cfg;
            // If the JSON is malformed, Deserialize throws and the exception is swallowed, so
            // every setting keeps its default.
            try {
                var d = new JavaScriptSerializer().Deserialize<Dictionary<string, object>>(json);
                cfg.MaxRows=ReadInt(d,"MaxRows",cfg.MaxRows,1,5000); cfg.LookbackMonths=ReadInt(d,"LookbackMonths",cfg.LookbackMonths,1,12);
                cfg.MinimumAmount=ReadDecimal(d,"MinimumAmount",cfg.MinimumAmount); cfg.ChangePercent=ReadDecimal(d,"ChangePercent",cfg.ChangePercent);
                cfg.MaxOvertimeHours=ReadDecimal(d,"MaxOvertimeHours",cfg.MaxOvertimeHours); cfg.MaxAbsenceAmount=ReadDecimal(d,"MaxAbsenceAmount",cfg.MaxAbsenceAmount);
                cfg.TaxTolerance=ReadDecimal(d,"TaxTolerance",cfg.TaxTolerance); cfg.InsuranceTolerance=ReadDecimal(d,"InsuranceTolerance",cfg.InsuranceTolerance);
                cfg.PaymentTolerance=ReadDecimal(d,"PaymentTolerance",cfg.PaymentTolerance); cfg.LoanTolerance=ReadDecimal(d,"LoanTolerance",cfg.LoanTolerance);
            } catch { }
            return cfg;
        }
        /// <summary>
        /// An absent key or a non-integer value (for example 2.5) gives the fallback; a parsed
        /// value is clamped, so MaxRows 9000 becomes 5000 and LookbackMonths 0 becomes 1. The value
        /// is turned into a string with the current culture.
        /// </summary>
        private static int ReadInt(Dictionary<string,object> d,string key,int fallback,int min,int max){ object v; int r; if(!(d!=null&&d.TryGetValue(key,out v))||!int.TryParse(Convert.ToString(v),out r))return fallback; return Math.Max(min,Math.Min(max,r)); }
        /// <summary>
        /// Parses with the invariant culture and NumberStyles.Any, so "1,500" reads as 1500. There
        /// is no range check, so negative tolerances pass through.
        /// </summary>
        private static decimal ReadDecimal(Dictionary<string,object> d,string key,decimal fallback){ object v; decimal r; if(!(d!=null&&d.TryGetValue(key,out v))||!decimal.TryParse(Convert.ToString(v,System.Globalization.CultureInfo.InvariantCulture),System.Globalization.NumberStyles.Any,System.Globalization.CultureInfo.InvariantCulture,out r))return fallback; return r; }
    }
    internal static class PayrollDateSupport
    {
        /// <summary>
        /// A new PersianCalendar is created on each call; the result is always in 1..12.
        /// </summary>
        public static int GetReferenceMonth(int year) { var pc=new System.Globalization.PersianCalendar(); DateTime t=DateTime.Today; return pc.GetYear(t)==year?pc.GetMonth(t):12; }
    }
    internal static class PayrollFindingBuilder
    {
        /// <summary>
        /// Builds a single-line, pipe-separated description from whichever row fields are filled
        /// in, and a fingerprint from the rule prefix, entity and period.
        /// </summary>
        public static AgentFinding Build(string code, PayrollAlertItem r)
        {
            var meta = Meta.For(code);
            // Entity id preference: a non-empty GUID in "D" format, otherwise EntityId, otherwise
            // Number, otherwise the literal "SUMMARY" for rows that describe a whole group.
            string entity = r.EntityGuid != Guid.Empty ? r.EntityGuid.ToString("D") : (r.EntityId ?? r.Number ?? "SUMMARY");
            var lines = new List<string>();
            if (!string.IsNullOrWhiteSpace(r.Period)) lines.Add("دوره: " + r.Period);
            if (!string.IsNullOrWhiteSpace(r.EmployeeName)) lines.Add("پرسنل: " + r.EmployeeCode + " - " + r.EmployeeName);
            if (!string.IsNullOrWhiteSpace(r.Department)) lines.Add("واحد/مرکز: " + r.Department);
            // The amount line appears when either value is non-zero; N0 drops decimals and uses
            // the current culture's digit grouping.
            if (r.Amount!=0||r.CompareAmount!=0) lines.Add("مبلغ: "+r.Amount.ToString("N0")+" | مقایسه: "+r.CompareAmount.ToString("N0"));
            if (r.Difference!=0) lines.Add("اختلاف: "+r.Difference.ToString("N0"));
            // Zero is treated as absent for percent, difference and hours, so a true zero value is
            // never shown.
            if (r.PercentValue!=0) lines.Add("درصد: "+r.PercentValue.ToString("N2"));
            if (r.Hours!=0) lines.Add("ساعت: "+r.Hours.ToString("N2"));
            if (!string.IsNullOrWhiteSpace(r.Description)) lines.Add(r.Description);
            if (!string.IsNullOrWhiteSpace(r.Extra1)) lines.Add(r.Extra1);
            if (!string.IsNullOrWhiteSpace(r.Extra2)) lines.Add(r.Extra2);
            // With prefix PAYDUP, entity "E7" and period "A/B", the fingerprint is "PAYDUP:E7AB";
            // a null period gives "PAYDUP:E7". DataJson keeps the whole row serialized for later
            // use.
            return new AgentFinding { FindingType=meta.Type, Severity=meta.Severity, EntityType=meta.Entity, EntityId=entity, Title=meta.Title, Description=string.Join(" | ", lines.ToArray()), Fingerprint=meta.Prefix+":"+Clean(entity+":"+r.Period), DetectedDate=DateTime.UtcNow, DataJson=new JavaScriptSerializer().Serialize(r) };
        }
        /// <summary>
        /// Strips spaces, slashes and colons so the fingerprint key has no separators; null becomes
        /// "NA".
        /// </summary>
        private static string Clean(string s){ return (s??"NA").Replace(" ","").Replace("/","").Replace(":",""); }
        /// <summary>
        /// Per-code metadata: finding type, severity, entity kind, Persian title and the
        /// fingerprint prefix.
        /// </summary>
        private sealed class Meta { public string Type; public FindingSeverity Severity; public string Entity; public string Title; public string Prefix;
            public static Meta For(string c){
                // Matching is case-insensitive, and a null code becomes empty, which falls through
                // to the default.
                switch((c??"").ToUpperInvariant()){
                    case "PAYROLL.CALCULATION.CONTROL": return Create("PAYROLL_CALC_CONTROL",FindingSeverity.Critical,"PAYROLL","اشکال در محاسبه حقوق","PAYCALC");
                    case "PAYROLL.SALARY.CHANGE_ANOMALY": return Create("SALARY_CHANGE_ANOMALY",FindingSeverity.Warning,"EMPLOYEE","تغییر غیرعادی حقوق","PAYCHG");
                    case "PAYROLL.DUPLICATE": return Create("PAYROLL_DUPLICATE",FindingSeverity.Critical,"PAYROLL","حقوق تکراری شناسایی شد","PAYDUP");
                    case "PAYROLL.UNEXPECTED_SALARY": return Create("UNEXPECTED_SALARY",FindingSeverity.Critical,"EMPLOYEE","حقوق غیرمنتظره برای پرسنل","PAYUNEXP");
                    case "PAYROLL.OVERTIME.ANOMALY": return Create("OVERTIME_ANOMALY",FindingSeverity.Warning,"EMPLOYEE","اضافه‌کار غیرعادی","PAYOT");
                    case "PAYROLL.ABSENCE.ANOMALY": return Create("ABSENCE_ANOMALY",FindingSeverity.Warning,"EMPLOYEE","غیبت غیرعادی","PAYABS");
                    case "PAYROLL.ATTENDANCE.DISCREPANCY": return Create("ATTENDANCE_DISCREPANCY",FindingSeverity.Warning,"EMPLOYEE","مغایرت حضور و غیاب","PAYATT");
                    case "PAYROLL.TAX.CONTROL": return Create("PAYROLL_TAX_CONTROL",FindingSeverity.Critical,"EMPLOYEE","مغایرت مالیات حقوق","PAYTAX");
                    case "PAYROLL.INSURANCE.CONTROL": return Create("PAYROLL_INSURANCE_CONTROL",FindingSeverity.Critical,"EMPLOYEE","مغایرت بیمه حقوق","PAYINS");
                    case "PAYROLL.LOAN.DEDUCTION": return Create("LOAN_DEDUCTION",FindingSeverity.Warning,"EMPLOYEE","مغایرت کسر قسط وام","PAYLOAN");
                    case "PAYROLL.PAYMENT.MONITOR": return Create("PAYROLL_PAYMENT_MONITOR",FindingSeverity.Critical,"PAYROLL","مغایرت پرداخت حقوق","PAYPMT");
                    case "PAYROLL.UNPAID_SALARY": return Create("UNPAID_SALARY",FindingSeverity.Critical,"EMPLOYEE","حقوق پرداخت نشده","PAYUNPAID");
                    case "PAYROLL.EMPLOYEE.COST_TREND": return Create("EMPLOYEE_COST_TREND",FindingSeverity.Info,"PAYROLL_SUMMARY","روند هزینه پرسنل","PAYTREND");
                    case "PAYROLL.DEPARTMENT.ANALYSIS": return Create("DEPARTMENT_PAYROLL_ANALYSIS",FindingSeverity.Info,"PAYROLL_SUMMARY","تحلیل حقوق واحدها","PAYDEPT");
                    case "PAYROLL.CLOSING": return Create("PAYROLL_CLOSING",FindingSeverity.Warning,"PAYROLL_CLOSING","مانع بستن حقوق شناسایی شد","PAYCLOSE");
                    // An unrecognised code still produces a Warning finding with the generic PAY
                    // prefix instead of failing.
                    default: return Create("PAYROLL_FINDING",FindingSeverity.Warning,"PAYROLL","یافته حقوق و دستمزد","PAY");
                }
            }
            /// <summary>
            /// A plain factory so each switch case fits on one line.
            /// </summary>
            private static Meta Create(string t,FindingSeverity s,string e,string title,string p){ return new Meta{Type=t,Severity=s,Entity=e,Title=title,Prefix=p}; }
        }
    }
}
