/*
 * Checks, before a data transfer, that a source and a destination SQL Server database are
 * different, carry matching detected versions, and both hold the tables that the selected transfer
 * definitions need. The module overload expands a module selection into catalog table definitions
 * and hands them to the definition overload. That overload opens both connections, probes each
 * side's version, reads every user table's row count into a schema.table dictionary, and then
 * builds one inventory item per definition. A version mismatch or a missing required table adds a
 * blocking message, while an undetectable version only adds a warning.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using GalleLio.Core;

namespace GalleLio.Data
{
    public sealed class DatabasePreflightService
    {
        /// <summary>
        /// Builds the connection strings for both profiles, and the same instance serves every
        /// Analyze call.
        /// </summary>
        private readonly SqlServerConnectionService connectionService;

        public DatabasePreflightService()
        {
            connectionService = new SqlServerConnectionService();
        }

        public PreflightReport Analyze(
            ConnectionProfile sourceProfile,
            ConnectionProfile destinationProfile,
            ICollection<TransferModule> modules)
        {
            // A null or empty module list falls back to the catalog's default modules instead of
            // selecting nothing, and the HashSet drops duplicate modules.
            HashSet<TransferModule> selectedModules = modules == null || modules.Count == 0
                ? new HashSet<TransferModule>(TransferModuleCatalog.GetDefaultModules().Select(x => x.Module))
                : new HashSet<TransferModule>(modules);

            // Keeps only the catalog tables whose module was selected. The other overload re-sorts
            // by titles and Order, and OrderBy is stable, so this module order survives only among
            // definitions equal on all of those keys.
            IList<TransferTableDefinition> definitions = TransferSchemaCatalog.GetDefaultTables()
                .Where(x => selectedModules.Contains(x.Module))
                .OrderBy(x => (int)x.Module)
                .ThenBy(x => x.Order)
                .ToList();

            return Analyze(sourceProfile, destinationProfile, definitions);
        }

        public PreflightReport Analyze(
            ConnectionProfile sourceProfile,
            ConnectionProfile destinationProfile,
            ICollection<TransferTableDefinition> definitions)
        {
            if (sourceProfile == null) throw new ArgumentNullException("sourceProfile");
            if (destinationProfile == null) throw new ArgumentNullException("destinationProfile");

            // Refuses to compare a database with itself before any connection is opened;
            // PointsToSameDatabase decides what counts as the same.
            if (sourceProfile.PointsToSameDatabase(destinationProfile))
            {
                throw new InvalidOperationException("دیتابیس مبدأ و مقصد یکسان هستند.");
            }

            // Null definitions are dropped and null titles sort as empty strings, so items group
            // by subsystem, section and selection item, with Order as the last tie-breaker. A null
            // collection becomes empty and then fails the check below.
            IList<TransferTableDefinition> ordered = (definitions ?? new List<TransferTableDefinition>())
                .Where(x => x != null)
                .OrderBy(x => x.SubsystemTitle ?? string.Empty)
                .ThenBy(x => x.SectionTitle ?? string.Empty)
                .ThenBy(x => x.SelectionItemTitle ?? string.Empty)
                .ThenBy(x => x.Order)
                .ToList();

            // An empty list, including one left after nulls are removed, raises an error instead
            // of returning an empty report.
            if (ordered.Count == 0)
            {
                throw new InvalidOperationException("هیچ موردی برای Pre-Check انتخاب نشده است.");
            }

            PreflightReport report = new PreflightReport();

            // Both connections stay open for the version probes and the metadata reads. An
            // exception from Open or from any query propagates, and the using blocks dispose both
            // connections.
            using (SqlConnection sourceConnection = new SqlConnection(connectionService.BuildConnectionString(sourceProfile)))
            using (SqlConnection destinationConnection = new SqlConnection(connectionService.BuildConnectionString(destinationProfile)))
            {
                sourceConnection.Open();
                destinationConnection.Open();

                // Versions are evaluated before the table loop, and a mismatch does not stop it,
                // so the report still lists every item.
                report.SourceVersion = ProbeVersion(sourceConnection);
                report.DestinationVersion = ProbeVersion(destinationConnection);
                EvaluateVersion(report);

                // Each side is read once into a dictionary, so the loop does lookups instead of
                // one query per definition.
                Dictionary<string, TableMetadata> sourceMetadata = ReadTableMetadata(sourceConnection);
                Dictionary<string, TableMetadata> destinationMetadata = ReadTableMetadata(destinationConnection);

                foreach (TransferTableDefinition definition in ordered)
                {
                    TableMetadata sourceInfo;
                    TableMetadata destinationInfo;
                    // Lookups use the same Key format as ReadTableMetadata, and the dictionary
                    // ignores case, so Sales.Orders matches sales.orders. A null SchemaName is
                    // looked up as dbo.
                    bool sourceExists = sourceMetadata.TryGetValue(Key(definition.SchemaName, definition.TableName), out sourceInfo);
                    bool destinationExists = destinationMetadata.TryGetValue(Key(definition.SchemaName, definition.TableName), out destinationInfo);

                    // An absent table reports 0 rows, so a 0 alone does not tell an empty table
                    // from a missing one; the Exists flags do.
                    TableInventoryItem item = new TableInventoryItem
                    {
                        Definition = definition,
                        SourceExists = sourceExists,
                        DestinationExists = destinationExists,
                        SourceRows = sourceExists ? sourceInfo.RowCount : 0,
                        DestinationRows = destinationExists ? destinationInfo.RowCount : 0,
                        Status = DetermineStatus(definition, sourceExists, destinationExists)
                    };

                    report.Items.Add(item);

                    // Only required tables produce blocking messages, and a missing optional table
                    // shows up only as OptionalMissing in its item. These branches follow the same
                    // order as DetermineStatus, so each message agrees with its status.
                    if (definition.RequiredForModule)
                    {
                        if (!sourceExists && !destinationExists)
                            report.BlockingMessages.Add(definition.Title + " (" + definition.FullName + ") در مبدأ و مقصد وجود ندارد.");
                        else if (!sourceExists)
                            report.BlockingMessages.Add(definition.Title + " (" + definition.FullName + ") در مبدأ وجود ندارد.");
                        else if (!destinationExists)
                            report.BlockingMessages.Add(definition.Title + " (" + definition.FullName + ") در مقصد وجود ندارد.");
                    }
                }
            }

            return report;
        }

        private static void EvaluateVersion(PreflightReport report)
        {
            // Comparison needs a detected value on both sides. ProbeVersion returns Detected false
            // when no candidate column gives a non-blank value.
            report.VersionComparisonAvailable =
                report.SourceVersion != null &&
                report.DestinationVersion != null &&
                report.SourceVersion.Detected &&
                report.DestinationVersion.Detected;

            if (!report.VersionComparisonAvailable)
            {
                report.WarningMessages.Add("Version دیتابیس در یکی از دو سمت به\u200Cصورت خودکار قابل تشخیص نبود؛ در این حالت کنترل ساختار جداول مبنای Pre-Check است.");
                return;
            }

            // Values are compared as trimmed text ignoring case, not as numbers. For example, 5
            // and 5.0 count as a mismatch, while v5 and V5 match.
            report.VersionMismatch = !string.Equals(
                (report.SourceVersion.Value ?? string.Empty).Trim(),
                (report.DestinationVersion.Value ?? string.Empty).Trim(),
                StringComparison.OrdinalIgnoreCase);

            if (report.VersionMismatch)
            {
                report.BlockingMessages.Add("Version دیتابیس مبدأ و مقصد یکسان نیست. مبدأ: " + report.SourceVersion.Value + " / مقصد: " + report.DestinationVersion.Value);
            }
        }

        /// <summary>
        /// A table present on both sides is Ready whatever its Required flag. A missing optional
        /// table is OptionalMissing and never reaches the Missing statuses.
        /// </summary>
        internal static InventoryItemStatus DetermineStatus(TransferTableDefinition definition, bool sourceExists, bool destinationExists)
        {
            if (sourceExists && destinationExists) return InventoryItemStatus.Ready;
            if (!definition.RequiredForModule) return InventoryItemStatus.OptionalMissing;
            // For a required table, missing on both sides is tested before the single-side cases,
            // so it is never reported as only MissingInSource.
            if (!sourceExists && !destinationExists) return InventoryItemStatus.MissingInBoth;
            if (!sourceExists) return InventoryItemStatus.MissingInSource;
            return InventoryItemStatus.MissingInDestination;
        }

        private static Dictionary<string, TableMetadata> ReadTableMetadata(SqlConnection connection)
        {
            // Keys ignore case, so definitions match tables whatever casing the catalog uses, and
            // a repeated key overwrites the earlier entry.
            Dictionary<string, TableMetadata> metadata = new Dictionary<string, TableMetadata>(StringComparer.OrdinalIgnoreCase);

            // Sums only heap (index_id 0) or clustered index (1) partitions, so nonclustered
            // indexes do not multiply the count, and summing covers partitioned tables. The LEFT
            // JOIN plus ISNULL gives 0 for a table with no partition rows.
            const string commandText = @"
SELECT
    s.name AS SchemaName,
    t.name AS TableName,
    ISNULL(SUM(CASE WHEN p.index_id IN (0, 1) THEN p.rows ELSE 0 END), 0) AS [RowCount]
FROM sys.tables t
INNER JOIN sys.schemas s ON s.schema_id = t.schema_id
LEFT JOIN sys.partitions p ON p.object_id = t.object_id
WHERE t.is_ms_shipped = 0
GROUP BY s.name, t.name;";

            using (SqlCommand command = new SqlCommand(commandText, connection))
            {
                command.CommandTimeout = 30;
                using (SqlDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        string schemaName = reader["SchemaName"].ToString();
                        string tableName = reader["TableName"].ToString();
                        // RowCount arrives as a bigint sum, and DBNull maps to 0.
                        long rowCount = reader["RowCount"] == DBNull.Value ? 0L : Convert.ToInt64(reader["RowCount"]);
                        metadata[Key(schemaName, tableName)] = new TableMetadata { RowCount = rowCount };
                    }
                }
            }

            return metadata;
        }

        private static DatabaseVersionInfo ProbeVersion(SqlConnection connection)
        {
            List<VersionCandidate> candidates = new List<VersionCandidate>();

            // Finds up to 20 user-table columns whose lowercased table and column names appear in
            // fixed lists and whose types are integer, decimal or character. They are ranked by
            // table-name preference, then column-name preference, then column position, and listed
            // names outside the CASE share rank 20.
            const string commandText = @"
SELECT TOP (20)
    s.name AS SchemaName,
    t.name AS TableName,
    c.name AS ColumnName
FROM sys.tables t
INNER JOIN sys.schemas s ON s.schema_id = t.schema_id
INNER JOIN sys.columns c ON c.object_id = t.object_id
WHERE t.is_ms_shipped = 0
  AND LOWER(t.name) IN
      ('versioninfo','tblversioninfo','version','tblversion','dbversion','databaseversion','dorsanex_versioninfo','programversion')
  AND LOWER(c.name) IN
      ('version','versionno','versionnumber','versioncode','dbversion','versionid','verno','vno','ver')
  AND TYPE_NAME(c.user_type_id) IN
      ('tinyint','smallint','int','bigint','decimal','numeric','char','nchar','varchar','nvarchar')
ORDER BY
    CASE LOWER(t.name)
        WHEN 'versioninfo' THEN 1
        WHEN 'tblversioninfo' THEN 2
        WHEN 'dbversion' THEN 3
        WHEN 'databaseversion' THEN 4
        WHEN 'tblversion' THEN 5
        WHEN 'version' THEN 6
        ELSE 20
    END,
    CASE LOWER(c.name)
        WHEN 'version' THEN 1
        WHEN 'versionno' THEN 2
        WHEN 'versionnumber' THEN 3
        WHEN 'versioncode' THEN 4
        WHEN 'dbversion' THEN 5
        WHEN 'versionid' THEN 6
        WHEN 'verno' THEN 7
        WHEN 'vno' THEN 8
        WHEN 'ver' THEN 9
        ELSE 20
    END,
    c.column_id;";

            using (SqlCommand command = new SqlCommand(commandText, connection))
            using (SqlDataReader reader = command.ExecuteReader())
            {
                while (reader.Read())
                {
                    candidates.Add(new VersionCandidate
                    {
                        SchemaName = reader["SchemaName"].ToString(),
                        TableName = reader["TableName"].ToString(),
                        ColumnName = reader["ColumnName"].ToString()
                    });
                }
            }

            // All candidates are read before any value query, because the first reader must be
            // closed before another command runs on the same connection. Candidates are tried in
            // rank order, the first non-blank value wins, and a column with no non-null row is
            // skipped.
            foreach (VersionCandidate candidate in candidates)
            {
                // Identifiers come from sys metadata and are bracket-quoted. The value is
                // converted to nvarchar(128), so numeric and text columns compare as text.
                string valueQuery = "SELECT TOP (1) CONVERT(nvarchar(128), " + Quote(candidate.ColumnName) + ") FROM " + Quote(candidate.SchemaName) + "." + Quote(candidate.TableName) + " WHERE " + Quote(candidate.ColumnName) + " IS NOT NULL;";

                using (SqlCommand command = new SqlCommand(valueQuery, connection))
                {
                    object raw = command.ExecuteScalar();
                    if (raw == null || raw == DBNull.Value || string.IsNullOrWhiteSpace(raw.ToString()))
                    {
                        continue;
                    }

                    return new DatabaseVersionInfo
                    {
                        Detected = true,
                        Value = raw.ToString().Trim(),
                        SourceDescription = candidate.SchemaName + "." + candidate.TableName + "." + candidate.ColumnName
                    };
                }
            }

            // When no candidate gives a value, the result uses empty strings rather than null, and
            // EvaluateVersion then skips the comparison and warns.
            return new DatabaseVersionInfo
            {
                Detected = false,
                Value = string.Empty,
                SourceDescription = string.Empty
            };
        }

        private static string Quote(string identifier)
        {
            // Doubles closing brackets, so a]b becomes [a]]b], and a null identifier becomes [].
            return "[" + (identifier ?? string.Empty).Replace("]", "]]") + "]";
        }

        private static string Key(string schemaName, string tableName)
        {
            // A null schema defaults to dbo, so (null, Orders) gives dbo.Orders, the same key the
            // metadata read produces for a dbo table.
            return (schemaName ?? "dbo") + "." + (tableName ?? string.Empty);
        }

        /// <summary>
        /// Holds only the row count, because existence is shown by the table's presence in the
        /// dictionary.
        /// </summary>
        private sealed class TableMetadata
        {
            public long RowCount { get; set; }
        }

        /// <summary>
        /// One ranked location to try for a version value, kept in the query's order.
        /// </summary>
        private sealed class VersionCandidate
        {
            public string SchemaName { get; set; }
            public string TableName { get; set; }
            public string ColumnName { get; set; }
        }
    }
}
