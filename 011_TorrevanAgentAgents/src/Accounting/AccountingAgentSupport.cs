/*
 * Turns accounting alert rows into agent findings and supplies Persian-calendar date helpers for
 * the accounting agents. ToFinding looks up metadata for the agent code through
 * AccountingFindingMeta: finding type, severity, entity type, title and fingerprint prefix. It
 * then picks an entity id from the row, builds a " | "-joined description from the row's populated
 * fields, and serializes the whole row as the finding's data. The metadata is a fixed table keyed
 * by agent code, with one case whose severity and title depend on the row's balance and the
 * configured threshold.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Torrevan.Agent.Model;
using Torrevan.Agent.Model.Runtime;
using System.Web.Script.Serialization;

namespace Torrevan.Agent.Agents.Accounting
{
    internal static class AccountingAgentSupport
    {
        /// <summary>
        /// Returns today when today falls in the given Persian financial year, otherwise day 29 of
        /// month 12 of that year converted to a Gregorian DateTime. Example: financialYear 1402
        /// while today is in Persian year 1403 gives 1402/12/29. Day 29 exists in month 12 of every
        /// Persian year, so the date is valid in leap and common years. Any exception, such as a
        /// year outside the calendar's supported range, falls back to today.
        /// </summary>
        public static DateTime GetReferenceDate(int financialYear)
        {
            try
            {
                var pc=new PersianCalendar();
                var today=DateTime.Today;
                if(pc.GetYear(today)==financialYear) return today;
                return pc.ToDateTime(financialYear,12,29,0,0,0,0);
            }
            catch { return DateTime.Today; }
        }
        /// <summary>
        /// Formats as zero-padded yyyy/MM/dd in the Persian calendar with invariant digits, e.g.
        /// 1403/01/05. The fixed width keeps ordinal string order equal to date order.
        /// </summary>
        public static string ToPersianDate(DateTime date)
        {
            var pc=new System.Globalization.PersianCalendar();
            return string.Format(CultureInfo.InvariantCulture,"{0:0000}/{1:00}/{2:00}",pc.GetYear(date),pc.GetMonth(date),pc.GetDayOfMonth(date));
        }
        /// <summary>
        /// The entity id prefers a non-empty EntityGuid. Otherwise it takes the first non-null of
        /// EntityId, Number and AccountCode, and falls back to "SUMMARY" when all three are null.
        /// An empty string is not null, so it is taken as is.
        /// </summary>
        public static AgentFinding ToFinding(string agentCode,AccountingAlertItem row,AccountingAgentConfig cfg)
        {
            var meta=AccountingFindingMeta.For(agentCode,row,cfg);
            var entityId=row.EntityGuid!=Guid.Empty?row.EntityGuid.ToString("D"):(row.EntityId??row.Number??row.AccountCode??"SUMMARY");
            var description=BuildDescription(row);
            // Fingerprint is the metadata prefix plus either the GUID without hyphens or the
            // entity id joined with Extra1, stripped by CleanFingerprint. Example: prefix ACCNO,
            // no GUID, Number "1402/15" and Extra1 null give "1402/15:", which is cleaned to
            // "140215", so the result is "ACCNO:140215". DetectedDate is UTC.
            return new AgentFinding
            {
                FindingType=meta.FindingType,Severity=meta.Severity,EntityType=meta.EntityType,EntityId=entityId,
                Title=meta.Title,Description=description,
                Fingerprint=meta.Prefix+":"+(row.EntityGuid!=Guid.Empty?row.EntityGuid.ToString("N"):CleanFingerprint(entityId+":"+(row.Extra1??string.Empty))),
                DetectedDate=DateTime.UtcNow,DataJson=new JavaScriptSerializer().Serialize(row)
            };
        }
        /// <summary>
        /// Adds only the populated parts, in a fixed order, joined with " | ". Debit and credit are
        /// shown together when either is non-zero, and Count1 appears only when above 1. Amounts
        /// use N0 with invariant culture, so 1234567.8 prints as "1,234,568". A row with nothing
        /// populated yields an empty string.
        /// </summary>
        private static string BuildDescription(AccountingAlertItem row)
        {
            var parts=new List<string>();
            if(!string.IsNullOrWhiteSpace(row.Number))parts.Add("شماره: "+row.Number);
            if(!string.IsNullOrWhiteSpace(row.Date))parts.Add("تاریخ: "+row.Date);
            if(!string.IsNullOrWhiteSpace(row.AccountCode))parts.Add("حساب: "+row.AccountCode+" - "+row.AccountName);
            if(row.Debit!=0||row.Credit!=0)parts.Add("بدهکار: "+row.Debit.ToString("N0",CultureInfo.InvariantCulture)+" | بستانکار: "+row.Credit.ToString("N0",CultureInfo.InvariantCulture));
            if(row.Balance!=0)parts.Add("مانده/اختلاف: "+row.Balance.ToString("N0",CultureInfo.InvariantCulture));
            if(!string.IsNullOrWhiteSpace(row.Description))parts.Add(row.Description);
            if(!string.IsNullOrWhiteSpace(row.Extra1))parts.Add(row.Extra1);
            if(!string.IsNullOrWhiteSpace(row.Extra2))parts.Add(row.Extra2);
            if(row.Count1>1)parts.Add("تعداد: "+row.Count1.ToString(CultureInfo.InvariantCulture));
            return string.Join(" | ",parts.ToArray());
        }
        private static string CleanFingerprint(string value)
        {
            // Blank input maps to "NA"; otherwise only spaces, slashes, backslashes and colons are
            // removed.
            if(string.IsNullOrWhiteSpace(value))return "NA";
            return value.Replace(" ","").Replace("/","").Replace("\\","").Replace(":","");
        }
        private sealed class AccountingFindingMeta
        {
            public string FindingType;
            public FindingSeverity Severity;
            public string EntityType;
            public string Title;
            public string Prefix;
            public static AccountingFindingMeta For(string code,AccountingAlertItem row,AccountingAgentConfig cfg)
            {
                // Null becomes empty and the code is upper-cased invariantly, so matching ignores
                // case. An unknown or null code falls to the generic default with Warning
                // severity.
                var c=(code??string.Empty).ToUpperInvariant();
                switch(c)
                {
                    case "ACCOUNTING.VOUCHER.UNBALANCED":return M("VOUCHER_UNBALANCED",FindingSeverity.Critical,"ACCOUNTING_VOUCHER","سند حسابداری نامتوازن است","ACCUNBAL");
                    case "ACCOUNTING.VOUCHER.DRAFT_AGING":return M("VOUCHER_DRAFT_AGING",FindingSeverity.Warning,"ACCOUNTING_VOUCHER","سند موقت بیش از حد باز مانده است","ACCDRAFT");
                    case "ACCOUNTING.VOUCHER.DUPLICATE":return M("VOUCHER_DUPLICATE",FindingSeverity.Critical,"ACCOUNTING_VOUCHER","سند حسابداری مشابه/تکراری شناسایی شد","ACCDUP");
                    case "ACCOUNTING.VOUCHER.MISSING_NUMBER":return M("VOUCHER_MISSING_NUMBER",FindingSeverity.Warning,"ACCOUNTING_VOUCHER","ناپیوستگی یا اشکال در شماره سند","ACCNO");
                    case "ACCOUNTING.VOUCHER.DATE_ANOMALY":return M("VOUCHER_DATE_ANOMALY",FindingSeverity.Warning,"ACCOUNTING_VOUCHER","تاریخ سند با سال مالی سازگار نیست","ACCDATE");
                    case "ACCOUNTING.VOUCHER.ACCOUNT_ANOMALY":return M("VOUCHER_ACCOUNT_ANOMALY",FindingSeverity.Critical,"ACCOUNTING_VOUCHER_LINE","حساب آرتیکل سند نامعتبر است","ACCACC");
                    case "ACCOUNTING.ACCOUNT.UNUSUAL_USAGE":return M("ACCOUNT_UNUSUAL_USAGE",FindingSeverity.Warning,"ACCOUNTING_ACCOUNT","استفاده غیرعادی از حساب شناسایی شد","ACCUSAGE");
                    case "ACCOUNTING.ACCOUNT.UNEXPECTED_DEBIT":return M("ACCOUNT_UNEXPECTED_DEBIT",FindingSeverity.Warning,"ACCOUNTING_ACCOUNT","حساب با ماهیت بستانکار دارای مانده بدهکار است","ACCDEBIT");
                    case "ACCOUNTING.ACCOUNT.UNEXPECTED_CREDIT":return M("ACCOUNT_UNEXPECTED_CREDIT",FindingSeverity.Warning,"ACCOUNTING_ACCOUNT","حساب با ماهیت بدهکار دارای مانده بستانکار است","ACCCREDIT");
                    case "ACCOUNTING.ACCOUNT.TEMP_BALANCE":return M("TEMP_ACCOUNT_BALANCE",FindingSeverity.Warning,"ACCOUNTING_ACCOUNT","حساب موقت دارای مانده است","ACCTEMP");
                    case "ACCOUNTING.ACCOUNT.SUSPENSE":return M("SUSPENSE_ACCOUNT_BALANCE",FindingSeverity.Warning,"ACCOUNTING_ACCOUNT","حساب واسط/معلق دارای مانده است","ACCSUSP");
                    case "ACCOUNTING.ACCOUNT.OPEN_BALANCE":return M("OPEN_ACCOUNT_BALANCE",FindingSeverity.Warning,"ACCOUNTING_ACCOUNT","مانده حساب بدون گردش جدید باقی مانده است","ACCOPEN");
                    case "ACCOUNTING.CLOSING.MONTH":return M("MONTH_CLOSING_READINESS",FindingSeverity.Warning,"ACCOUNTING_CLOSING","مانع بستن ماه شناسایی شد","ACCMONTH");
                    case "ACCOUNTING.CLOSING.YEAR":return M("YEAR_CLOSING_READINESS",FindingSeverity.Critical,"ACCOUNTING_CLOSING","مانع بستن سال مالی شناسایی شد","ACCYEAR");
                    case "ACCOUNTING.CODING.VALIDATION":return M("CODING_VALIDATION",FindingSeverity.Critical,"ACCOUNTING_ACCOUNT","اشکال در کدینگ حسابداری","ACCCODE");
                    case "ACCOUNTING.COSTCENTER.VALIDATION":return M("COSTCENTER_VALIDATION",FindingSeverity.Warning,"ACCOUNTING_VOUCHER_LINE","مرکز هزینه موردنیاز ثبت نشده است","ACCCC");
                    case "ACCOUNTING.SUBLEDGER.VALIDATION":return M("SUBLEDGER_VALIDATION",FindingSeverity.Warning,"ACCOUNTING_VOUCHER_LINE","تفصیلی سند با کدینگ حساب سازگار نیست","ACCSUB");
                    case "ACCOUNTING.DESCRIPTION.QUALITY":return M("DESCRIPTION_QUALITY",FindingSeverity.Info,"ACCOUNTING_VOUCHER_LINE","شرح آرتیکل حسابداری ناقص است","ACCDESC");
                    case "ACCOUNTING.AMOUNT.ANOMALY":return M("AMOUNT_ANOMALY",FindingSeverity.Warning,"ACCOUNTING_VOUCHER_LINE","مبلغ غیرعادی در سند حسابداری","ACCAMT");
                    // Severity and title depend on the absolute balance against cfg.Threshold,
                    // which is read only in this case. Example: Threshold 1000 with Balance -1500
                    // gives Critical and the discrepancy title; a Balance of 1000 or 0 gives Info
                    // and the summary title.
                    case "ACCOUNTING.TRIAL_BALANCE.ANALYSIS":return M("TRIAL_BALANCE_ANALYSIS",Math.Abs(row.Balance)>cfg.Threshold?FindingSeverity.Critical:FindingSeverity.Info,"ACCOUNTING_SUMMARY",Math.Abs(row.Balance)>cfg.Threshold?"تراز آزمایشی دارای اختلاف است":"خلاصه تراز آزمایشی","ACCTRIAL");
                    case "ACCOUNTING.LEDGER.CONTROL":return M("LEDGER_CONTROL",FindingSeverity.Critical,"ACCOUNTING_LEDGER","اشکال ساختاری در دفتر کل شناسایی شد","ACCLEDGER");
                    default:return M("ACCOUNTING_FINDING",FindingSeverity.Warning,"ACCOUNTING","یافته حسابداری","ACCOUNTING");
                }
            }
            /// <summary>
            /// Factory that fills all five metadata fields in one call.
            /// </summary>
            private static AccountingFindingMeta M(string type,FindingSeverity severity,string entity,string title,string prefix)
            {return new AccountingFindingMeta{FindingType=type,Severity=severity,EntityType=entity,Title=title,Prefix=prefix};}
        }
    }
}
