/*
 * Covers the desktop side of the agent: how bootstrap settings resolve, the SQL predicate built
 * from category keywords, how the assistant form turns a query result into customer-facing text
 * and status titles, and the agent picker dialog. Tests that need known bootstrap state call
 * Configure themselves or reset its private field by reflection. Some expectations come from the
 * test project's app configuration, which has to supply the config database name and a connection
 * string under one of the accepted keys. The picker test runs the real form and finds its controls
 * by type and caption.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Janus.Windows.GridEX;
using Torrevan.Agent.Data.Admin;
using Torrevan.Agent.Data.Interactive;
using Torrevan.Agent.Model.Admin;
using Torrevan.Agent.Model.Interactive;
using Torrevan.Agent.Win.Forms;
using Torrevan.Agent.Win.Infrastructure;
using Xunit;

// AgentUiBootstrap keeps process-wide state, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Torrevan.Agent.Win.Tests
{
    public class AgentUiBootstrapTests
    {
        private const string AgentDb = "Data Source=localhost;Initial Catalog=AgentTest;Integrated Security=True";

        [Fact]
        public void ConfiguredValuesWinAndBlankNamesFallBackToAppSettings()
        {
            // Surrounding spaces are trimmed from the given config name.
            AgentUiBootstrap.Configure(AgentDb, " Cfg ");
            Assert.Equal(AgentDb, AgentUiBootstrap.ResolveAgentConnectionString());
            Assert.Equal("Cfg", AgentUiBootstrap.ResolveConfigDatabaseName());

            // The one-argument form clears the name, so the trimmed appSettings entry is used.
            AgentUiBootstrap.Configure(AgentDb);
            // This value comes from the test project's appSettings.
            Assert.Equal("JalnovoConfig", AgentUiBootstrap.ResolveConfigDatabaseName());

            // A blank connection string is rejected, and the value configured earlier stays in
            // force.
            Assert.Throws<ArgumentException>(() => AgentUiBootstrap.Configure("  ", "Cfg"));
            Assert.Equal(AgentDb, AgentUiBootstrap.ResolveAgentConnectionString());
        }

        [Fact]
        public void UnconfiguredConnectionIsReadFromEitherSpellingOfTheConfigKey()
        {
            // Nulling the private static field gives the state of a process that never called
            // Configure, so the resolver has to fall back to the config file.
            typeof(AgentUiBootstrap).GetField("_agentDatabaseConnectionString", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            Assert.Contains("Initial Catalog=TorrevanAgentDB", AgentUiBootstrap.ResolveAgentConnectionString());
        }
    }

    public class InteractiveAnswerScopeResolverTests
    {
        [Fact]
        public void CategoryKeywordsBecomeOneParameterisedLikePairEach()
        {
            // Surrounding spaces are ignored, and the category yields its five keywords in a fixed
            // order.
            var keywords = InteractiveAnswerScopeResolver.GetKeywords(" treasury ");
            Assert.Equal(new[] { "خزانه", "دریافت و پرداخت", "بانک", "صندوق", "چک" }, keywords);
            // Each keyword becomes a parameter, @K0 to @K4 here, matched with LIKE against both
            // the title and the program code columns. The pairs are joined with OR, and the
            // keyword text itself never appears in the SQL.
            string predicate = InteractiveAnswerScopeResolver.BuildKeywordPredicate(keywords);
            Assert.StartsWith("(ISNULL(m.[mTitle],N'') LIKE @K0 OR ISNULL(m.[mPrgCode],N'') LIKE @K0) OR ", predicate);
            Assert.EndsWith("LIKE @K4)", predicate);
            Assert.DoesNotContain("خزانه", predicate);

            Assert.Empty(InteractiveAnswerScopeResolver.GetKeywords("UNKNOWN"));
            // With no keywords the predicate is 1=0, which matches no rows.
            Assert.Equal("1=0", InteractiveAnswerScopeResolver.BuildKeywordPredicate(InteractiveAnswerScopeResolver.GetKeywords(null)));
        }
    }

    public class AiAssistantAnswerTests
    {
        /// <summary>
        /// Configure runs first, so the form is built against a known connection and config name
        /// rather than whatever an earlier test left.
        /// </summary>
        private static frmTorrevanAiAssistant CreateForm()
        {
            AgentUiBootstrap.Configure("Data Source=localhost;Initial Catalog=AgentTest;Integrated Security=True", "Cfg");
            return new frmTorrevanAiAssistant(Guid.NewGuid(), Guid.NewGuid(), 1403, "Db1403");
        }

        [Fact]
        public void RefusalsGetFixedMessagesAndExternalNarrativeWins()
        {
            using (var form = CreateForm())
            {
                var evidence = new List<InteractiveEvidenceItem> { new InteractiveEvidenceItem { MetricCode = "X", NumericValue = 1 } };
                // Unauthorized gets the fixed refusal text even when evidence is attached.
                Assert.Contains("دسترسی لازم را ندارید", form.BuildCustomerAnswer(new InteractiveQueryResult { Status = InteractiveQueryStatus.Unauthorized, Evidence = evidence }));
                Assert.Contains("دقیق‌تر بیان کنید", form.BuildCustomerAnswer(new InteractiveQueryResult { Status = InteractiveQueryStatus.Unrecognized }));
                Assert.Contains("دوباره تلاش کنید", form.BuildCustomerAnswer(new InteractiveQueryResult { Status = InteractiveQueryStatus.Failed }));
                // A successful external answer is returned trimmed.
                Assert.Equal("پاسخ مدل", form.BuildCustomerAnswer(new InteractiveQueryResult
                {
                    Status = InteractiveQueryStatus.Success, UsedExternalProvider = true, AnswerText = " پاسخ مدل ", Evidence = evidence
                }));
            }
        }

        [Fact]
        public void EvidenceIsListedWithCaptionsTechnicalLinesDroppedAndGapsNoted()
        {
            using (var form = CreateForm())
            {
                // A partial result whose internal answer text is expected nowhere in the output;
                // only evidence lines and the gap note appear.
                var result = new InteractiveQueryResult
                {
                    Status = InteractiveQueryStatus.Partial,
                    AnswerText = "internal",
                    Evidence = new List<InteractiveEvidenceItem>
                    {
                        new InteractiveEvidenceItem { MetricCode = "treasury.cash.current", NumericValue = 1234567m, Unit = "ریال", TextValue = "TreasurySnapshot Provider" },
                        new InteractiveEvidenceItem { MetricCode = "X.Y", EntityName = "مشتری الف", NumericValue = 10m, TextValue = "سررسید گذشته" },
                        new InteractiveEvidenceItem { MetricCode = "X.Z", TextValue = " بدون مورد " }
                    },
                    Gaps = new List<CoverageGapItem> { new CoverageGapItem() }
                };
                // Splitting on Environment.NewLine keeps empty entries, so the blank line before
                // the gap note is checked too.
                string[] lines = form.BuildCustomerAnswer(result).Split(new[] { Environment.NewLine }, StringSplitOptions.None);
                // The known metric code gets a caption and its unit, formatted N0 in the current
                // culture, and its technical text is dropped. An entity name prefixes its value,
                // with its text on the next line. A text-only item is trimmed and labelled. Any
                // gap adds a blank line and one note.
                Assert.Equal(new[]
                {
                    "موجودی نقد و بانک: " + 1234567m.ToString("N0") + " ریال",
                    "مشتری الف: " + 10m.ToString("N0"),
                    "سررسید گذشته",
                    "نتیجه: بدون مورد",
                    "",
                    "بخشی از اطلاعات لازم برای پاسخ کامل به این سؤال هنوز در نسخه فعلی دستیار باتیز متصل نشده است."
                }, lines);

                // CapabilityGap with no evidence gives a fixed no-result sentence.
                Assert.Equal("در اطلاعات قابل دسترس برای این سؤال، نتیجه‌ای پیدا نشد.",
                    form.BuildCustomerAnswer(new InteractiveQueryResult { Status = InteractiveQueryStatus.CapabilityGap }));
                // Without the external flag, a success still shows the service's answer text
                // exactly as given.
                Assert.Equal("پاسخ سرویس", form.BuildCustomerAnswer(new InteractiveQueryResult { Status = InteractiveQueryStatus.Success, AnswerText = "پاسخ سرویس" }));
            }
        }

        [Fact]
        public void StatusTitlesFollowTheStoredVocabulary()
        {
            Assert.Equal("موفق", frmTorrevanAiAssistant.GetStatusTitle(InteractiveQueryStatus.Success));
            Assert.Equal("پاسخ جزئی", frmTorrevanAiAssistant.GetStatusTitle(InteractiveQueryStatus.Partial));
            Assert.Equal("اطلاعات لازم هنوز متصل نشده", frmTorrevanAiAssistant.GetStatusTitle(InteractiveQueryStatus.CapabilityGap));
            Assert.Equal("عدم دسترسی", frmTorrevanAiAssistant.GetStatusTitle(InteractiveQueryStatus.Unauthorized));
            Assert.Equal("سؤال تشخیص داده نشد", frmTorrevanAiAssistant.GetStatusTitle(InteractiveQueryStatus.Unrecognized));
            Assert.Equal("خطا", frmTorrevanAiAssistant.GetStatusTitle(InteractiveQueryStatus.Failed));
            // A status without a title falls back to its enum name.
            Assert.Equal("NotRun", frmTorrevanAiAssistant.GetStatusTitle(InteractiveQueryStatus.NotRun));
            // Text containing the English word evidence counts as technical; ordinary Persian text
            // does not.
            Assert.True(frmTorrevanAiAssistant.LooksTechnical("از evidence محلی"));
            Assert.False(frmTorrevanAiAssistant.LooksTechnical("موجودی بانک ملت"));
        }
    }

    public class UserAgentPickerTests
    {
        /// <summary>
        /// Offers three agents, two of whose names share the search word, and records what
        /// AssignAgents receives. Every other member throws, so an unexpected call fails the test.
        /// </summary>
        private sealed class FakeAssignments : IAgentUserAssignmentRepository
        {
            public readonly List<string> Assigned = new List<string>();
            public IReadOnlyList<AgentUserAssignmentItem> GetAvailableAgents(Guid guCode, string searchText) => new[]
            {
                new AgentUserAssignmentItem { AgentCode = "TREASURY_CHEQUE_DUE", AgentName = "چک‌های سررسید", CategoryName = "خزانه" },
                new AgentUserAssignmentItem { AgentCode = "INVENTORY_LOW_STOCK", AgentName = "کمبود موجودی", CategoryName = "انبار" },
                new AgentUserAssignmentItem { AgentCode = "TREASURY_CHEQUE_BOUNCED", AgentName = "چک برگشتی", CategoryName = "خزانه" }
            };
            public void AssignAgents(Guid guCode, IEnumerable<string> agentCodes) => Assigned.AddRange(agentCodes);
            public IReadOnlyList<AgentUserAssignmentItem> GetAssignedAgents(Guid guCode) => throw new NotSupportedException();
            public AgentUserAssignmentItem GetAssignment(Guid guCode, string agentCode) => throw new NotSupportedException();
            public void AssignAgent(Guid guCode, string agentCode) => throw new NotSupportedException();
            public void UpdateAssignment(Guid guCode, string agentCode, bool isEnabled, short priority, byte minimumSeverity, string notes) => throw new NotSupportedException();
            public void RemoveAgent(Guid guCode, string agentCode) => throw new NotSupportedException();
        }

        /// <summary>
        /// Depth-first list of every control below root, not including root itself.
        /// </summary>
        private static IEnumerable<Control> All(Control root) => root.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(All(c)));

        [Fact]
        public void FiltersTheListAndAssignsTheTickedAgentsKeptAcrossFilters()
        {
            var repository = new FakeAssignments();
            using (var form = new frmUserAgentPicker(repository, Guid.NewGuid()))
            {
                // The form is shown so its controls are created and bound before the test reads
                // them.
                form.Show();
                var grid = All(form).OfType<GridEX>().Single();
                // The grid holds text boxes of its own, so they are excluded to leave the single
                // search box.
                var search = All(form).OfType<TextBox>().Except(All(grid)).Single();
                // The first status strip item carries the count text checked below.
                var status = All(form).OfType<StatusStrip>().Single().Items[0];

                // Setting Text filters at once: the two agents whose names contain the word
                // remain, in source order.
                search.Text = "چک";
                var rows = grid.GetRows().Select(r => (AgentUserAssignmentItem)r.DataRow).ToList();
                Assert.Equal(new[] { "TREASURY_CHEQUE_DUE", "TREASURY_CHEQUE_BOUNCED" }, rows.Select(x => x.AgentCode));

                // Ticking the check box in the grid writes Selected on the bound row.
                rows[1].Selected = true;
                // Clearing the filter shows all three again, and the status count of one shows
                // that the tick made while filtered is kept.
                search.Text = string.Empty;
                Assert.Equal(3, grid.GetRows().Length);
                Assert.Equal("3 ایجنت قابل انتخاب - 1 مورد انتخاب شده", status.Text);

                // The save button is found by its caption.
                var save = All(form).OfType<ToolStrip>().SelectMany(s => s.Items.OfType<ToolStripButton>()).Single(b => b.Text == "افزودن انتخاب شده ها");
                save.PerformClick();
                // Only the ticked agent is passed to the repository, and the dialog closes with
                // OK.
                Assert.Equal(new[] { "TREASURY_CHEQUE_BOUNCED" }, repository.Assigned);
                Assert.Equal(DialogResult.OK, form.DialogResult);
            }
        }
    }
}
