/*
 * Runs InteractiveQueryService end to end against in-memory fakes. The constructor seeds a catalog
 * of four intents, a treasury snapshot and two payables, then wires a router, an evidence planner,
 * a scope fake and metric providers around them. Each result exposes a route, evidence, gaps and a
 * status, which the fake catalog also records by query id. The acceptance runner replays stored
 * questions through the same service. xUnit builds a new instance for each test, so every test
 * starts from this seed.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Torrevan.Agent.Core.Interactive;
using Torrevan.Agent.Data.Interactive;
using Torrevan.Agent.Model.Interactive;
using Torrevan.Agent.Model.Runtime;
using Xunit;

namespace Torrevan.Agent.Tests
{
    public class InteractiveTests
    {
        private readonly FakeCatalog _catalog = new FakeCatalog();
        private readonly FakeScope _scope = new FakeScope();
        private readonly FakeTreasury _treasury = new FakeTreasury();
        private readonly InteractiveQueryService _service;

        public InteractiveTests()
        {
            // The first pipe-separated part of each evidence string is the metric code that later
            // assertions expect; entries marked UNIMPLEMENTED are the ones that come back as gaps.
            _catalog.AddIntent("TREASURY.CASH_GAP.30D", "TREASURY", InteractiveQuestionClass.DirectMetric, "آیا در ۳۰ روز آینده شکاف نقدینگی وجود دارد؟",
                "TREASURY.CASH.CURRENT|TREASURY_SNAPSHOT|CASH_AND_BANK", "TREASURY.PAYMENTS.COMMITTED_30D|TREASURY_SNAPSHOT|OUTGOING_30D", "TREASURY.RECEIPTS.COMMITTED_30D|TREASURY_SNAPSHOT|INCOMING_30D");
            _catalog.AddIntent("TREASURY.LARGEST_UPCOMING_PAYMENTS", "TREASURY", InteractiveQuestionClass.DirectMetric, "بزرگ‌ترین پرداخت‌های پیش‌رو کدام‌اند؟",
                "TREASURY.PAYMENTS.UPCOMING|TREASURY_LIST|PAYMENTS_UPCOMING", "TREASURY.SUMMARY|UNIMPLEMENTED");
            _catalog.AddIntent("TREASURY.SUMMARY", "TREASURY", InteractiveQuestionClass.ManagementSummary, "خلاصه وضعیت خزانه چیست؟", "TREASURY.SUMMARY|UNIMPLEMENTED");
            // The scenario intent belongs to the SALES domain, which the scope test later denies.
            _catalog.AddIntent("SCENARIO.SALES.DOWN", "SALES", InteractiveQuestionClass.Scenario, "اگر فروش ۱۰٪ کاهش یابد، سود چه تغییری می‌کند؟", "TREASURY.CASH.CURRENT|TREASURY_SNAPSHOT|CASH_AND_BANK");
            // Cash 100 plus bank 400 gives 500; 500 + 250 incoming - 900 outgoing = -150, the gap
            // the cash question reports.
            _treasury.Snapshot = new TreasurySnapshot { CashBalance = 100, BankBalance = 400, IncomingDue = 250, OutgoingDue = 900 };
            // The larger payable is listed second, so the largest-first order shows in the answer.
            _treasury.Payables = new[]
            {
                new TreasuryAlertItem { EntityId = "7", Number = "C-7", Date = "1403/02/01", Amount = 50, Name = "Bank A" },
                new TreasuryAlertItem { EntityId = "9", Number = "C-9", Date = "1403/02/03", Amount = 80, Name = "Bank B" }
            };
            var providers = new MetricProviderRegistry(new IMetricProvider[]
            {
                new TreasurySnapshotMetricProvider(_treasury), new TreasuryListMetricProvider(_treasury), new UnsupportedMetricProvider()
            });
            _service = new InteractiveQueryService(_catalog, new RuleBasedQuestionRouter(_catalog, 0.34m), new EvidencePlanner(_catalog), _scope, providers, new DeterministicEvidenceEngine(), null);
        }

        private InteractiveQueryResult Ask(string text)
        {
            // Blocks on the task; each call gets a fresh GuCode but the same year and database.
            return _service.AskAsync(new InteractiveQuestionRequest { GuCode = Guid.NewGuid(), FinancialYear = 1403, DatabaseName = "Co1403", QuestionText = text }, CancellationToken.None).Result;
        }

        [Fact]
        public void Normalizer_FoldsArabicLettersDigitsAndSpacing()
        {
            // The Arabic kaf, the zero-width non-joiner, Arabic commas, Arabic-Indic digits,
            // repeated spaces and the question mark all fold away.
            Assert.Equal("شکاف 30 روز", PersianQuestionNormalizer.Normalize("  شكاف\u200C،، ٣٠   روز؟ "));
            Assert.Equal("نقدینگی", PersianQuestionNormalizer.Normalize("نقدينگي"));
            // Persian digits with a decimal point are read as one number, giving 12.5, and the
            // later 30 is ignored.
            Assert.Equal(12.5m, PersianQuestionNormalizer.ExtractFirstNumber("افزایش ۱۲.۵٪ در ۳۰ روز"));
            Assert.Null(PersianQuestionNormalizer.ExtractFirstNumber("بدون عدد"));
        }

        [Fact]
        public void CashGapQuestion_TypedWithArabicLetters_IsAnsweredFromTreasuryEvidence()
        {
            var result = Ask("آيا در 30 روز آينده شكاف نقدينگي وجود دارد");

            Assert.Equal(InteractiveQueryStatus.Success, result.Status);
            Assert.Equal("TREASURY.CASH_GAP.30D", result.Route.IntentCode);
            // The Arabic-lettered text without a question mark matches the intent's question
            // fully, and its 30 becomes the Value parameter.
            Assert.Equal(1m, result.Route.Confidence);
            Assert.Equal(30m, result.Route.ScenarioParameters["Value"]);
            // Three snapshot metrics come first, then one derived result row carrying the -150
            // computed from the snapshot.
            Assert.Equal(new[] { "TREASURY.CASH.CURRENT", "TREASURY.PAYMENTS.COMMITTED_30D", "TREASURY.RECEIPTS.COMMITTED_30D", "TREASURY.CASH_GAP.30D.RESULT" }, result.Evidence.Select(x => x.MetricCode));
            Assert.Equal(-150m, result.Evidence.Last().NumericValue);
            Assert.Contains("شکاف نقدینگی پیش", result.Evidence.Last().TextValue);
            Assert.Empty(result.Gaps);
            Assert.Equal(InteractiveQueryStatus.Success, _catalog.Completed[result.QueryId]);
        }

        [Fact]
        public void Statuses_FollowGapsScopeAndRouting()
        {
            var gap = Ask("خلاصه وضعیت خزانه چیست؟");
            Assert.Equal(InteractiveQueryStatus.CapabilityGap, gap.Status);
            Assert.Equal("TREASURY.SUMMARY", gap.Gaps.Single().MetricCode);
            Assert.Contains("TREASURY.SUMMARY", gap.AnswerText);
            // The status recorded in the catalog is checked by its numeric value, 3.
            Assert.Equal((byte)3, (byte)_catalog.Completed[gap.QueryId]);

            // The payments list is served but the summary evidence is not, so the answer is
            // partial.
            var partial = Ask("بزرگ ترین پرداخت های پیش رو کدام اند");
            Assert.Equal(InteractiveQueryStatus.Partial, partial.Status);
            Assert.Equal(new decimal?[] { 80, 50 }, partial.Evidence.Select(x => x.NumericValue));

            var scenario = Ask("اگر فروش ۱۰٪ کاهش یابد، سود چه تغییری می‌کند؟");
            Assert.Equal(InteractiveQueryStatus.Partial, scenario.Status);
            // The scenario's snapshot evidence is gathered, but the missing scenario engine is
            // reported as a gap, leaving the result partial.
            Assert.StartsWith("ScenarioEngineNotImplemented:", scenario.Gaps.Single().MissingCapability);

            _scope.Denied.Add("SALES");
            // The same question comes back Unauthorized once its SALES domain is denied.
            Assert.Equal(InteractiveQueryStatus.Unauthorized, Ask("اگر فروش ۱۰٪ کاهش یابد، سود چه تغییری می‌کند؟").Status);

            var unknown = Ask("هوا فردا چطور است؟");
            Assert.Equal(InteractiveQueryStatus.Unrecognized, unknown.Status);
            Assert.Equal("UNRECOGNIZED_QUESTION", unknown.Gaps.Single().MissingCapability);
        }

        [Fact]
        public async Task AcceptanceRunner_RunsQuestionsInOrderAndCountsEvidenceAndGaps()
        {
            // The questions are added out of number order so that the runner's ordering by
            // QuestionNo shows.
            _catalog.Acceptance.Add(new InteractiveAcceptanceQuestion { QuestionNo = 3, QuestionText = "هوا فردا چطور است؟", IntentCode = "X.EXPECTED" });
            _catalog.Acceptance.Add(new InteractiveAcceptanceQuestion { QuestionNo = 1, QuestionText = "آیا در ۳۰ روز آینده شکاف نقدینگی وجود دارد؟", IntentCode = "TREASURY.CASH_GAP.30D" });
            _catalog.Acceptance.Add(new InteractiveAcceptanceQuestion { QuestionNo = 2, QuestionText = "خلاصه وضعیت خزانه چیست؟", IntentCode = "TREASURY.SUMMARY" });
            var runner = new InteractiveAcceptanceRunner(_catalog, _service);
            var template = new InteractiveQuestionRequest { GuCode = Guid.NewGuid(), FinancialYear = 1403, DatabaseName = "Co1403" };

            var all = await runner.RunAsync(template, null, CancellationToken.None);

            Assert.Equal(new[] { 1, 2, 3 }, all.Select(x => x.QuestionNo));
            Assert.Equal(new[] { InteractiveQueryStatus.Success, InteractiveQueryStatus.CapabilityGap, InteractiveQueryStatus.Unrecognized }, all.Select(x => x.Status).ToArray());
            // Four evidence rows for the cash question, and none where the only evidence is
            // missing or no intent matched.
            Assert.Equal(new[] { 4, 0, 0 }, all.Select(x => x.EvidenceCount));
            Assert.Equal(new[] { 0, 1, 1 }, all.Select(x => x.GapCount));
            Assert.Equal("Approved metric provider has not been implemented for TREASURY.SUMMARY.", all[1].MissingCapabilities);
            // The expected intent code comes from the acceptance entry, since routing found none.
            Assert.Equal("X.EXPECTED", all[2].IntentCode);
            // Running must not write any question text into the template itself.
            Assert.Null(template.QuestionText);
            // Passing 2 limits the run to the question with that number.
            Assert.Single(await runner.RunAsync(template, 2, CancellationToken.None));
        }
    }
}
