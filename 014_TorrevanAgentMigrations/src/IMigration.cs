/*
 * Describes one schema migration as a version number, a display name and its SQL script.
 */
namespace Torrevan.Agent.Migrations
{
    public interface IMigration
    {
        int Version { get; }
        string Name { get; }
        string Sql { get; }
    }
}
