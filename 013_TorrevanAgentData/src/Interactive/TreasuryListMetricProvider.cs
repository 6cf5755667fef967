/*
 * Answers TREASURY_LIST requirements by picking one treasury repository query from the
 * requirement's provider argument. The returned rows are converted into evidence items. Date
 * windows are computed from the local current date and passed as Persian-calendar strings. Rows
 * are ranked by amount, and an empty result becomes one zero-valued placeholder item.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Torrevan.Agent.Core.Interactive;
using Torrevan.Agent.Data.Treasury;
using Torrevan.Agent.Model.Interactive;

namespace Torrevan.Agent.Data.Interactive
{
    public sealed class TreasuryListMetricProvider : IMetricProvider
    {
        private readonly ITreasuryRepository _repository;

        public string ProviderKey { get { return "TREASURY_LIST"; } }

        public TreasuryListMetricProvider(ITreasuryRepository repository)
        {
            if (repository == null) throw new ArgumentNullException("repository");
            _repository = repository;
        }

        public IReadOnlyList<InteractiveEvidenceItem> GetEvidence(
            InteractiveQuestionRequest request,
            MetricRequirement requirement,
            System.Threading.CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            // DateTime.Today is the local machine date, not UTC. The default window runs from
            // today to 30 days ahead.
            var today = DateTime.Today;
            var from = ToPersianDate(today);
            var to = ToPersianDate(today.AddDays(30));
            // The argument is normalised: null becomes empty, then it is trimmed and upper-cased,
            // so " receivable_due " still matches.
            var argument = (requirement.Definition.ProviderArgument ?? string.Empty).Trim().ToUpperInvariant();

            if (argument == "PAYMENTS_UPCOMING")
                return ConvertRows(requirement.MetricCode,
                    _repository.GetPayableDue(request.DatabaseName, from, to, 0m, 20),
                    "TreasuryRepository.GetPayableDue");
            if (argument == "RECEIVABLE_DUE")
                return ConvertRows(requirement.MetricCode,
                    _repository.GetReceivableDue(request.DatabaseName, from, to, 0m, 50),
                    "TreasuryRepository.GetReceivableDue");
            // The overdue window runs from 3650 days before today up to today.
            if (argument == "RECEIVABLE_OVERDUE")
                return ConvertRows(requirement.MetricCode,
                    _repository.GetReceivableOverdue(request.DatabaseName, ToPersianDate(today.AddDays(-3650)), from, 0m, 50),
                    "TreasuryRepository.GetReceivableOverdue");

            // Any other argument, including an empty one, throws with the normalised argument in
            // the message.
            throw new NotSupportedException("Unknown TREASURY_LIST argument: " + argument);
        }

        /// <summary>
        /// Null or empty rows give one ":EMPTY" placeholder with NumericValue 0. Otherwise rows are
        /// sorted by Amount descending and at most 50 are kept. The evidence code suffix is
        /// EntityId, else Number, else a fresh GUID, so rows without either get a different code on
        /// every call. AsOfUtc is the conversion time, not a row date.
        /// </summary>
        private static IReadOnlyList<InteractiveEvidenceItem> ConvertRows(string metricCode, IReadOnlyList<Model.Runtime.TreasuryAlertItem> rows, string source)
        {
            if (rows == null || rows.Count == 0)
            {
                return new[]
                {
                    new InteractiveEvidenceItem
                    {
                        EvidenceCode = metricCode + ":EMPTY",
                        MetricCode = metricCode,
                        NumericValue = 0m,
                        Unit = "ریال",
                        TextValue = "در بازه موردنظر موردی یافت نشد.",
                        AsOfUtc = DateTime.UtcNow,
                        Source = source
                    }
                };
            }
            return rows.OrderByDescending(x => x.Amount).Take(50).Select(x => new InteractiveEvidenceItem
            {
                EvidenceCode = metricCode + ":" + (x.EntityId ?? x.Number ?? Guid.NewGuid().ToString("N")),
                MetricCode = metricCode,
                NumericValue = x.Amount,
                Unit = "ریال",
                TextValue = BuildText(x.Number, x.Date, x.Name, x.Description),
                AsOfUtc = DateTime.UtcNow,
                Source = source,
                EntityCode = x.EntityId,
                EntityName = x.Name
            }).ToList();
        }

        /// <summary>
        /// Keeps only non-blank parts and joins them with " | ". The number and due date get
        /// Persian labels. For example, number "12", no date and name "X" give "&lt;number
        /// label&gt; 12 | X". When every part is blank the result is an empty string.
        /// </summary>
        private static string BuildText(string number, string date, string name, string description)
        {
            var parts = new List<string>();
            if (!string.IsNullOrWhiteSpace(number)) parts.Add("شماره: " + number);
            if (!string.IsNullOrWhiteSpace(date)) parts.Add("سررسید: " + date);
            if (!string.IsNullOrWhiteSpace(name)) parts.Add(name);
            if (!string.IsNullOrWhiteSpace(description)) parts.Add(description);
            return string.Join(" | ", parts.ToArray());
        }

        /// <summary>
        /// Formats year, month and day as zero-padded yyyy/MM/dd using invariant digits. For
        /// example, Persian day 5 of month 1 in year 1403 becomes "1403/01/05".
        /// </summary>
        private static string ToPersianDate(DateTime date)
        {
            var pc = new PersianCalendar();
            return string.Format(CultureInfo.InvariantCulture,
                "{0:0000}/{1:00}/{2:00}",
                pc.GetYear(date), pc.GetMonth(date), pc.GetDayOfMonth(date));
        }
    }
}
