/*
 * Checks the migration catalog and two of its consumers without opening a database. The catalog
 * must return versions 1 to 11 in order with non-blank SQL that is the same on every call. The
 * runner must reject a list with a repeated version. The agent seed script must define exactly the
 * agents the service host registers. The seed check reads the registry's private item collection
 * through reflection and parses the seed SQL with a regular expression, so it depends on that
 * field name and on the exact INSERT layout.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using Torrevan.Agent.Core.Runtime;
using Torrevan.Agent.Data;
using Torrevan.Agent.Migrations;
using Torrevan.Agent.Migrations.Migrations;
using Xunit;

namespace Torrevan.Agent.Tests
{
    public class MigrationCatalogTests
    {
        [Fact]
        public void Catalog_VersionsAreUniqueOrderedAndScriptsStable()
        {
            var first = MigrationCatalog.GetAll();
            var second = MigrationCatalog.GetAll();

            // Enumerable.Range(1, 11) yields 1 through 11, so a gap, a repeat, a wrong order or
            // any count other than eleven fails here.
            Assert.Equal(Enumerable.Range(1, 11), first.Select(x => x.Version));
            Assert.All(first, m => Assert.False(string.IsNullOrWhiteSpace(m.Sql)));
            // Calling GetAll twice and comparing the scripts pins that the catalog builds
            // identical SQL each time.
            Assert.Equal(first.Select(x => x.Sql), second.Select(x => x.Sql));
        }

        [Fact]
        public void Runner_RefusesDuplicateVersionsBeforeConnecting()
        {
            // Appending a second instance of migration 4 to the full catalog gives two entries
            // with version 4.
            var migrations = MigrationCatalog.GetAll().Concat(new IMigration[] { new Migration004_CreateCompanyDatabaseContext() }).ToList();
            var runner = new MigrationRunner(new SqlConnectionFactory("Data Source=localhost;Initial Catalog=TorrevanAgentDB;Integrated Security=True"), migrations);

            // The connection string names a local server, yet the expected outcome is this
            // duplicate-version exception from Migrate, so the check has to happen before any
            // connection is attempted.
            var error = Assert.Throws<InvalidOperationException>(() => runner.Migrate());
            Assert.Equal("Duplicate migration version: 4", error.Message);
        }

        [Fact]
        public void AgentCatalogSeed_DefinesEveryAgentTheServiceRegisters()
        {
            var root = new SqlConnectionFactory("Data Source=localhost;Initial Catalog=TorrevanAgentDB;Integrated Security=True");
            var registry = new AgentRegistry();
            Torrevan.Agent.Service.AgentServiceHost.RegisterAgents(registry, root);
            // The private _items field is read by reflection to get the registered count; renaming
            // that field makes GetValue fail and breaks this test.
            var registered = (System.Collections.ICollection)typeof(AgentRegistry).GetField("_items", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(registry);

            // Group 1 is the agent code, group 2 a prefix the code must start with, group 3 a
            // single digit that is not checked, and group 4 the default interval as h:m:s text. A
            // seed row in another column order or spacing is not matched and shows up as a count
            // mismatch below.
            var seeded = Regex.Matches(new Migration003_SeedAgentCatalog().Sql, @"INSERT INTO \[Agent\]\.\[AgentDefinition\] \([^)]*\) VALUES \('([^']+)',N'[^']*','([^']+)',(\d),1,'([0-9:]+)'")
                .Cast<Match>().ToList();
            Assert.Equal(registered.Count, seeded.Count);
            foreach (var m in seeded)
            {
                AgentRegistration registration;
                Assert.True(registry.TryGet(m.Groups[1].Value, out registration), m.Groups[1].Value);
                Assert.Equal(registration.DefaultInterval, TimeSpan.Parse(m.Groups[4].Value));
                // For example, a code of TREASURY.CHEQUE.DUE passes only when group 2 is TREASURY
                // or TREASURY.CHEQUE.
                Assert.StartsWith(m.Groups[2].Value + ".", m.Groups[1].Value);
            }
            // Equal counts plus distinct codes together mean the seed neither repeats an agent nor
            // leaves out one the service registers.
            Assert.Equal(registered.Count, seeded.Select(m => m.Groups[1].Value).Distinct().Count());
        }
    }
}
