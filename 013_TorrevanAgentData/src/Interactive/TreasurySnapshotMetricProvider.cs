/*
 * Supplies treasury metrics under the provider key "TREASURY_SNAPSHOT". Each call loads one
 * snapshot from the treasury repository for the request's database, passing three Persian-calendar
 * date strings: today, 30 days ahead and 180 days back. The requirement's ProviderArgument then
 * chooses which snapshot figure, or sum of figures, becomes the value of the single evidence item
 * returned. An unrecognised argument throws.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using Torrevan.Agent.Core.Interactive;
using Torrevan.Agent.Model.Interactive;

namespace Torrevan.Agent.Data.Interactive
{
    public sealed class TreasurySnapshotMetricProvider : IMetricProvider
    {
        private readonly Torrevan.Agent.Data.Treasury.ITreasuryRepository _repository;
        public string ProviderKey { get { return "TREASURY_SNAPSHOT"; } }
        public TreasurySnapshotMetricProvider(Torrevan.Agent.Data.Treasury.ITreasuryRepository repository)
        {
            this._repository = repository ?? throw new ArgumentNullException("repository");
        }

        public IReadOnlyList<InteractiveEvidenceItem> GetEvidence(
            InteractiveQuestionRequest request,
            MetricRequirement requirement,
            CancellationToken cancellationToken)
        {
            // Cancellation is checked only once, before the repository call, and not during it.
            cancellationToken.ThrowIfCancellationRequested();

            // The snapshot dates are built from local time through DateTime.Today, while the
            // evidence stamp below uses UtcNow.
            DateTime today = DateTime.Today;

            var snapshot = this._repository.GetSnapshot(
                request.DatabaseName,
                ToPersianDate(today),
                ToPersianDate(today.AddDays(30)),
                ToPersianDate(today.AddDays(-180)));

            decimal value;

            // The argument is trimmed and upper-cased, so " cash_only " selects CASH_ONLY. A null
            // argument becomes empty and falls to the default case.
            string arg =
                (requirement.Definition.ProviderArgument ?? string.Empty)
                .Trim()
                .ToUpperInvariant();

            switch (arg)
            {
                case "CASH_ONLY":
                    value = snapshot.CashBalance;
                    break;

                case "CASH_AND_BANK":
                    // Cash and bank balances are added together, so 100 cash plus 250 bank gives
                    // 350.
                    value = snapshot.CashBalance + snapshot.BankBalance;
                    break;

                case "OUTGOING_30D":
                    value = snapshot.OutgoingDue;
                    break;

                case "INCOMING_30D":
                    value = snapshot.IncomingDue;
                    break;

                case "PROJECTED_30D":
                    value = snapshot.ProjectedBalance;
                    break;

                case "OVERDUE_RECEIVABLE":
                    value = snapshot.IncomingOverdue;
                    break;

                case "OVERDUE_PAYABLE":
                    value = snapshot.OutgoingOverdue;
                    break;

                default:
                    // The exception message includes the normalised argument. An empty string ends
                    // up here too.
                    throw new NotSupportedException(
                        "Unknown TREASURY_SNAPSHOT argument: " + arg);
            }

            return new[]
            {
                new InteractiveEvidenceItem
                {
                    // EvidenceCode reuses the metric code. The unit falls back to a fixed default
                    // when the definition's Unit is blank, and TextValue is a fixed explanatory
                    // message.
                    EvidenceCode =
                        requirement.MetricCode,

                    MetricCode =
                        requirement.MetricCode,

                    NumericValue =
                        value,

                    Unit =
                        string.IsNullOrWhiteSpace(
                            requirement.Definition.Unit)
                        ? "ریال"
                        : requirement.Definition.Unit,

                    TextValue =
                        "مقدار از TreasurySnapshot محاسبه شد. "
                        + "افق پیش\u200Cبینی 30 روز است.",

                    AsOfUtc =
                        DateTime.UtcNow,

                    Source =
                        "TreasuryRepository.GetSnapshot"
                }
            };
        }

        /// <summary>
        /// Formats a date in the Persian calendar as zero-padded year/month/day with invariant
        /// digits. For example, 20 March 2024 becomes "1403/01/01".
        /// </summary>
        private static string ToPersianDate(DateTime date)
        {
            PersianCalendar calendar = new PersianCalendar();

            return string.Format(
                CultureInfo.InvariantCulture,
                "{0:0000}/{1:00}/{2:00}",
                calendar.GetYear(date),
                calendar.GetMonth(date),
                calendar.GetDayOfMonth(date));
        }
    }
}
