/*
 * Declares migration version 9, which reuses the exact SQL script of
 * Migration008_AddInteractiveIntelligence instead of defining its own.
 */
namespace Torrevan.Agent.Migrations.Migrations
{
    public sealed class Migration009_RepairInteractiveCatalogSeed
        : MigrationBase
    {
        public override int Version
        {
            get
            {
                return 9;
            }
        }

        public override string Name
        {
            get
            {
                return "Repair Interactive AI catalog seed";
            }
        }

        public override string Sql
        {
            get
            {
                // A new Migration008 instance is built on every read of this property, and nothing
                // is cached.
                return new Migration008_AddInteractiveIntelligence().Sql;
            }
        }
    }
}
