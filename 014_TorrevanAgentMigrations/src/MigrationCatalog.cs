/*
 * Lists the migration objects that make up the Agent schema history, which the runner receives as
 * its catalog.
 */
using System.Collections.Generic;
using Torrevan.Agent.Migrations.Migrations;

namespace Torrevan.Agent.Migrations
{
    public static class MigrationCatalog
    {
        public static IReadOnlyList<IMigration> GetAll()
        {
            // A new array of new instances is built on each call; version numbers must be unique
            // or MigrationRunner.Migrate throws before connecting, and array order does not matter
            // because the runner sorts by Version.
            return new IMigration[]
            {
                new Migration001_CreateCoreSchema(),
                new Migration002_CreatePerformanceIndexes(),
                new Migration003_SeedAgentCatalog(),
                new Migration004_CreateCompanyDatabaseContext(),
                new Migration005_PrepareSchedulerAndChequeDue(),
                new Migration006_AddFindingInteractionState(),
                new Migration007_AddRecipientRouting(),
                new Migration008_AddInteractiveIntelligence(),
                new Migration009_RepairInteractiveCatalogSeed(),
                new Migration010_AddTorrevanMessageDeliveryOutbox(),
                new Migration011_AddUserAgentDeliverySettings()
            };
        }
    }
}
