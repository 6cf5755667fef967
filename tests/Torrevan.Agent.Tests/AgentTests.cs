/*
 * Tests the agent framework through fake repositories. Each test fills a fake's rows and runs an
 * agent, either directly or after looking it up in an AgentRegistry by code. It then checks the
 * findings, their fingerprints and the arguments the fake recorded. Expected dates are built with
 * the same Persian-calendar helper from today's date, so the tests do not depend on the day they
 * run. Contexts come from one factory, which fills the ids, year and database name that the guard
 * test spoils one at a time.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Torrevan.Agent.Agents.Sales;
using Torrevan.Agent.Agents.Treasury;
using Torrevan.Agent.Core;
using Torrevan.Agent.Core.Runtime;
using Torrevan.Agent.Model;
using Torrevan.Agent.Model.Runtime;
using Xunit;

namespace Torrevan.Agent.Tests
{
    public class AgentTests
    {
        /// <summary>
        /// Formats a date as zero-padded year/month/day in the Persian calendar with invariant
        /// digits. For example, year 1403, month 1, day 2 gives "1403/01/02", matching the stored
        /// DueDate strings compared below.
        /// </summary>
        private static string Persian(DateTime d)
        {
            var pc = new PersianCalendar();
            return string.Format(CultureInfo.InvariantCulture, "{0:0000}/{1:00}/{2:00}", pc.GetYear(d), pc.GetMonth(d), pc.GetDayOfMonth(d));
        }

        /// <summary>
        /// Fresh Guids on each call keep contexts distinct. The config argument is passed through
        /// as ConfigJson and stays null unless a test supplies one.
        /// </summary>
        private static AgentContext Context(string config = null)
        {
            return new AgentContext { AgentId = Guid.NewGuid(), AgentInstanceId = Guid.NewGuid(), ExecutionId = Guid.NewGuid(), FinancialYear = 1403, DatabaseName = "Co1403", ConfigJson = config };
        }

        [Fact]
        public async Task ChequeDueAgent_SplitsDueAndOverdueCheques()
        {
            var repo = new FakeChequeDue();
            Guid due = Guid.NewGuid(), late = Guid.NewGuid();
            string tomorrow = Persian(DateTime.Today.AddDays(1)), yesterday = Persian(DateTime.Today.AddDays(-1));
            repo.Rows = new[]
            {
                new ChequeDueItem { ChequeGuid = due, ChequeNo = "100", DueDate = tomorrow, Amount = 1250000, CashName = "صندوق مرکزی" },
                new ChequeDueItem { ChequeGuid = late, ChequeNo = "200", DueDate = yesterday, Amount = 10 }
            };

            // LeadDays is 999 in the config, yet the asserts below expect the window the fake
            // recorded to run from 30 days before today to 365 days after. Tomorrow's cheque is
            // expected as a due warning and yesterday's as an overdue critical finding.
            var result = await new ChequeDueAgent(repo).ExecuteAsync(Context("{\"LeadDays\":999}"), CancellationToken.None);

            Assert.True(result.Success);
            Assert.Equal(Persian(DateTime.Today.AddDays(-30)), repo.From);
            Assert.Equal(Persian(DateTime.Today.AddDays(365)), repo.To);
            Assert.Equal(2, result.Metrics.FindingsCount);
            var a = result.Findings[0];
            Assert.Equal(FindingSeverity.Warning, a.Severity);
            Assert.Equal("CHEQUE_DUE", a.FindingType);
            Assert.Equal("RECEIVABLE_CHEQUE", a.EntityType);
            Assert.Equal(due.ToString("D"), a.EntityId);
            // The Guid in N format is 32 hex digits without dashes, and it is followed by the due
            // date.
            Assert.Equal("CHQDUE:" + due.ToString("N") + ":" + tomorrow, a.Fingerprint);
            // The amount 1250000 is expected with group separators, as 1,250,000.
            Assert.Contains("مبلغ: 1,250,000", a.Description);
            var b = result.Findings[1];
            Assert.Equal(FindingSeverity.Critical, b.Severity);
            Assert.Equal("CHEQUE_OVERDUE", b.FindingType);
            Assert.Contains("عبور کرده", b.Description);
        }

        [Fact]
        public async Task SalesPackAgent_FromRegistry_BuildsFindingsFromAlertRows()
        {
            var repo = new FakeSales();
            var registry = new AgentRegistry();
            SalesCompleteAgentPack.Register(registry, repo);
            Guid line = Guid.NewGuid();
            repo.Rows = new[]
            {
                new SalesAlertItem { EntityGuid = line, Number = "F-1", CustomerName = "Ali", Amount = 900, CostPrice = 1000 },
                new SalesAlertItem { Number = "F-2", Date = "1403/01/02", Extra1 = "1403/01" }
            };

            AgentRegistration registration;
            Assert.True(registry.TryGet("sales.below_cost", out registration));
            var result = await registration.Agent.ExecuteAsync(Context(), CancellationToken.None);

            // The lookup used "sales.below_cost" in lower case, while the fake recorded the
            // upper-case code, so registry lookup is expected to ignore case.
            Assert.Equal("SALES.BELOW_COST", repo.AgentCode);
            Assert.All(result.Findings, f => Assert.Equal(FindingSeverity.Critical, f.Severity));
            Assert.All(result.Findings, f => Assert.Equal("SALE_FACTOR_DETAIL", f.EntityType));
            Assert.Equal(line.ToString("D"), result.Findings[0].EntityId);
            Assert.Equal("SALECOST:" + line.ToString("N"), result.Findings[0].Fingerprint);
            // A row without an EntityGuid is expected to use its Number as the id. Its fingerprint
            // "F-2140301" matches Number plus Extra1 "1403/01" with the slash removed.
            Assert.Equal("F-2", result.Findings[1].EntityId);
            Assert.Equal("SALECOST:F-2140301", result.Findings[1].Fingerprint);
            Assert.Equal(TimeSpan.FromMinutes(60), registration.DefaultInterval);
        }

        [Fact]
        public async Task CashAgents_AnEmptyCashBoxIsLowAndOnlyBalancesBelowACentNegativeAreNegative()
        {
            var repo = new FakeTreasury();
            var registry = new AgentRegistry();
            TreasuryCompleteAgentPack.Register(registry, repo);
            // For these six balances, -0.01, -0.005, 0 and 500 are expected as low. Only -50 is
            // expected as negative, so -0.01 is low but not negative.
            repo.Cash = new[] { -50m, -0.01m, -0.005m, 0m, 500m, 100000000m }
                .Select(a => new TreasuryAlertItem { EntityId = a.ToString(CultureInfo.InvariantCulture), Amount = a }).ToArray();

            AgentRegistration low, negative;
            Assert.True(registry.TryGet("TREASURY.CASH.LOW", out low));
            Assert.True(registry.TryGet("TREASURY.CASH.NEGATIVE", out negative));
            var lows = (await low.Agent.ExecuteAsync(Context(), CancellationToken.None)).Findings;
            var negatives = (await negative.Agent.ExecuteAsync(Context(), CancellationToken.None)).Findings;

            Assert.Equal(new[] { "-0.01", "-0.005", "0", "500" }, lows.Select(f => f.EntityId));
            Assert.All(lows, f => Assert.Equal("CASH_LOW", f.FindingType));
            Assert.Equal(new[] { "-50" }, negatives.Select(f => f.EntityId));
        }

        [Fact]
        public void Registry_RefusesDuplicateCodesInAnyCase()
        {
            var registry = new AgentRegistry();
            // The interval asked for is 5 seconds, but the default read back is expected to be one
            // minute. A second agent with the same code must throw, and a blank code is not found.
            registry.Register(new ChequeDueAgent(new FakeChequeDue()), TimeSpan.FromSeconds(5));
            AgentRegistration registration;
            Assert.True(registry.TryGet("treasury.cheque.due", out registration));
            Assert.Equal(TimeSpan.FromMinutes(1), registration.DefaultInterval);
            Assert.Throws<InvalidOperationException>(() => registry.Register(new ChequeDueAgent(new FakeChequeDue()), TimeSpan.FromMinutes(30)));
            Assert.False(registry.TryGet(" ", out registration));
        }

        [Fact]
        public void ExecutionGuard_RejectsIncompleteContexts()
        {
            var guard = new AgentExecutionGuard();
            guard.Validate(Context());
            Assert.Throws<ArgumentNullException>(() => guard.Validate(null));
            // Each action clears one field of a fresh context, so each field is rejected on its
            // own. A null context throws ArgumentNullException instead of
            // InvalidOperationException.
            foreach (Action<AgentContext> spoil in new Action<AgentContext>[]
            {
                c => c.AgentId = Guid.Empty, c => c.AgentInstanceId = Guid.Empty, c => c.ExecutionId = Guid.Empty,
                c => c.FinancialYear = 0, c => c.DatabaseName = " "
            })
            {
                var context = Context();
                spoil(context);
                Assert.Throws<InvalidOperationException>(() => guard.Validate(context));
            }
        }
    }
}
