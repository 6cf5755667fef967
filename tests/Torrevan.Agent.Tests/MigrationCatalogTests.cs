using System;
using System.Linq;
using System.Text.RegularExpressions;
using Torrevan.Agent.Agents.Treasury;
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

            Assert.Equal(Enumerable.Range(1, 11), first.Select(x => x.Version));
            Assert.All(first, m => Assert.False(string.IsNullOrWhiteSpace(m.Sql)));
            Assert.Equal(first.Select(x => x.Sql), second.Select(x => x.Sql));
            Assert.Equal(first[7].Sql, first[8].Sql);
        }

        [Fact]
        public void Runner_RefusesDuplicateVersionsBeforeConnecting()
        {
            var migrations = MigrationCatalog.GetAll().Concat(new IMigration[] { new Migration004_CreateCompanyDatabaseContext() }).ToList();
            var runner = new MigrationRunner(new SqlConnectionFactory("Data Source=localhost;Initial Catalog=TorrevanAgentDB;Integrated Security=True"), migrations);

            var error = Assert.Throws<InvalidOperationException>(() => runner.Migrate());
            Assert.Equal("Duplicate migration version: 4", error.Message);
        }

        [Fact]
        public void AgentCatalogSeed_DefinesEveryAgentTheServiceRegisters()
        {
            var root = new SqlConnectionFactory("Data Source=localhost;Initial Catalog=TorrevanAgentDB;Integrated Security=True");
            var registry = new AgentRegistry();
            var monitor = new Torrevan.Agent.Data.Treasury.TreasuryChequeMonitorRepository(root);
            var intelligence = new Torrevan.Agent.Data.Intelligence.IntelligenceAgentRepository(root);
            registry.Register(new ChequeDueAgent(new Torrevan.Agent.Data.Treasury.ChequeDueRepository(root)), TimeSpan.FromMinutes(30));
            registry.Register(new ChequeStuckCashboxAgent(monitor), TimeSpan.FromMinutes(60));
            registry.Register(new ChequeBankDepositPendingAgent(monitor), TimeSpan.FromMinutes(30));
            registry.Register(new ChequeSayadAgent(monitor), TimeSpan.FromMinutes(60));
            registry.Register(new ChequeReturnFollowupAgent(monitor), TimeSpan.FromMinutes(60));
            registry.Register(new ChequeProtestAgent(monitor), TimeSpan.FromMinutes(60));
            TreasuryCompleteAgentPack.Register(registry, new Torrevan.Agent.Data.Treasury.TreasuryRepository(root));
            Torrevan.Agent.Agents.Accounting.FinancialAccountingCompleteAgentPack.Register(registry, new Torrevan.Agent.Data.Accounting.FinancialAccountingRepository(root));
            Torrevan.Agent.Agents.Sales.SalesCompleteAgentPack.Register(registry, new Torrevan.Agent.Data.Sales.SalesAgentRepository(root));
            Torrevan.Agent.Agents.Inventory.InventoryCompleteAgentPack.Register(registry, new Torrevan.Agent.Data.Inventory.InventoryAgentRepository(root));
            Torrevan.Agent.Agents.Production.ProductionCompleteAgentPack.Register(registry, new Torrevan.Agent.Data.Production.ProductionAgentRepository(root));
            Torrevan.Agent.Agents.Payroll.PayrollCompleteAgentPack.Register(registry, new Torrevan.Agent.Data.Payroll.PayrollAgentRepository(root));
            Torrevan.Agent.Agents.Assets.AssetCompleteAgentPack.Register(registry, new Torrevan.Agent.Data.Assets.AssetAgentRepository(root));
            Torrevan.Agent.Agents.Management.ManagementCompleteAgentPack.Register(registry, new Torrevan.Agent.Data.Management.ManagementAgentRepository(root));
            Torrevan.Agent.Agents.Audit.AuditCompleteAgentPack.Register(registry, new Torrevan.Agent.Data.Audit.AuditAgentRepository(root));
            Torrevan.Agent.Agents.DataQuality.DataQualityCompleteAgentPack.Register(registry, new Torrevan.Agent.Data.DataQuality.DataQualityAgentRepository(root));
            Torrevan.Agent.Agents.SystemHealth.SystemHealthCompleteAgentPack.Register(registry, new Torrevan.Agent.Data.SystemHealth.SystemHealthAgentRepository(root));
            Torrevan.Agent.Agents.AI.AiCompleteAgentPack.Register(registry, intelligence, null);
            Torrevan.Agent.Agents.Actions.ActionCompleteAgentPack.Register(registry, intelligence);

            var seeded = Regex.Matches(new Migration003_SeedAgentCatalog().Sql, @"INSERT INTO \[Agent\]\.\[AgentDefinition\] \([^)]*\) VALUES \('([^']+)',N'[^']*','([^']+)',(\d),1,'([0-9:]+)'")
                .Cast<Match>().ToList();
            Assert.Equal(205, seeded.Count);
            foreach (var m in seeded)
            {
                AgentRegistration registration;
                Assert.True(registry.TryGet(m.Groups[1].Value, out registration), m.Groups[1].Value);
                Assert.Equal(registration.DefaultInterval, TimeSpan.Parse(m.Groups[4].Value));
                Assert.StartsWith(m.Groups[2].Value + ".", m.Groups[1].Value);
            }
            Assert.Equal(205, seeded.Select(m => m.Groups[1].Value).Distinct().Count());
        }
    }
}
