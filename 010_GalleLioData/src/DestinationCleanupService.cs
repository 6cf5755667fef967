/*
 * Deletes selected data from a destination SQL Server database inside one serializable
 * transaction, so that either every requested deletion is kept or none is. Cleanup removes
 * duplicate targets and builds a set of table names the caller may touch. It then runs four passes
 * in a fixed order: whole-table bundles, year/month batches, tblSanad-only documents, and per-root
 * deletions that first clear rows in related tables. Before keys are deleted, other tables and
 * declared foreign keys are checked for rows that still point at them, and any hit throws. All
 * helpers share the one connection and transaction, read schema from the sys catalog views,
 * bracket identifiers through Escape and send GUID lists as batched parameters.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using System.Linq;
using GalleLio.Core;

namespace GalleLio.Data
{
    /// <summary>
    /// Every helper is static and takes the open connection and transaction as arguments, so each
    /// one runs inside the transaction that Cleanup opened; the only instance state is the
    /// connection-string helper.
    /// </summary>
    public sealed class DestinationCleanupService
    {
        /// <summary>
        /// Used only to turn the destination profile into a connection string.
        /// </summary>
        private readonly SqlServerConnectionService connectionService = new SqlServerConnectionService();

        /// <summary>
        /// Returns counters accumulated across all passes. It throws for a null profile or item,
        /// for no usable targets, or for any failure inside the transaction; in that last case the
        /// transaction is rolled back before the exception is rethrown.
        /// </summary>
        public DestinationCleanupResult Cleanup(ConnectionProfile destinationProfile, TransferSelectionItemDefinition item, IEnumerable<DestinationCleanupTarget> targets)
        {
            if (destinationProfile == null) throw new ArgumentNullException("destinationProfile");
            if (item == null) throw new ArgumentNullException("item");
            // Runs before targets are examined or a connection is opened, so an invalid profile
            // fails without touching the database.
            destinationProfile.Validate();
            // A null collection counts as empty and null entries are dropped; targets with the
            // same BuildTargetKey, compared case-insensitively, collapse to the first one. For
            // example, two normal targets on "tblX" and "TBLX" with the same column and id leave
            // only one target.
            var normalizedTargets = (targets ?? Enumerable.Empty<DestinationCleanupTarget>()).Where(x => x != null).GroupBy(x => BuildTargetKey(x), StringComparer.OrdinalIgnoreCase).Select(x => x.First()).ToList();
            // The check runs after normalization, so a list holding only nulls also ends up here,
            // before any connection is made.
            if (normalizedTargets.Count == 0) throw new InvalidOperationException("هیچ رکوردی برای پاک\u200Cسازی مقصد انتخاب نشده است.");

            // RequestedCount is the deduplicated count, not the number of targets passed in.
            var result = new DestinationCleanupResult { RequestedCount = normalizedTargets.Count };
            using (var connection = new SqlConnection(connectionService.BuildConnectionString(destinationProfile)))
            {
                connection.Open();
                // Serializable isolation keeps the range locks taken by the existence and
                // reference checks until commit. Rows that were counted as absent therefore cannot
                // be inserted by another session before the later DELETE runs.
                using (var transaction = connection.BeginTransaction(IsolationLevel.Serializable))
                {
                    try
                    {
                        // This set is the union of the item's tables and every target's root and
                        // bundle tables, trimmed and compared case-insensitively. It decides which
                        // FK child tables the whole-table check ignores and whether tblSanad
                        // documents may be deleted.
                        var allowedTables = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                        foreach (var table in item.TableNames ?? new List<string>()) if (!string.IsNullOrWhiteSpace(table)) allowedTables.Add(table.Trim());
                        foreach (var target in normalizedTargets)
                        {
                            // Root tables come from every target, including bundle and year/month
                            // targets, not only from normal ones.
                            if (!string.IsNullOrWhiteSpace(target.RootTable)) allowedTables.Add(target.RootTable.Trim());
                            foreach (var table in target.BundleTables ?? new List<string>()) if (!string.IsNullOrWhiteSpace(table)) allowedTables.Add(table.Trim());
                        }

                        // Bundles run before year/month batches, document-only targets and normal
                        // targets, and each pass filters on its own flag.
                        foreach (var bundle in normalizedTargets.Where(x => x.DeleteWholeTableBundle)) CleanupBundle(connection, transaction, bundle, allowedTables, result);
                        foreach (var target in normalizedTargets.Where(x => x.DeleteByYearMonth)) CleanupYearMonthBatch(connection, transaction, item, target, allowedTables, result);

                        // Document-only targets with an empty id are skipped, and ids shared by
                        // several targets are deleted once.
                        var orphanDocuments = normalizedTargets.Where(x => x.DeleteAccountingDocumentOnly && x.AccountingDocumentId != Guid.Empty).Select(x => x.AccountingDocumentId).Distinct().ToList();
                        if (orphanDocuments.Count > 0) DeleteAccountingDocuments(connection, transaction, orphanDocuments, allowedTables, result);

                        // Normal targets have no mode flag set; a target of this kind with an
                        // empty RootId is dropped silently.
                        var normalTargets = normalizedTargets.Where(x => !x.DeleteWholeTableBundle && !x.DeleteByYearMonth && !x.DeleteAccountingDocumentOnly && x.RootId != Guid.Empty).ToList();
                        // Targets that share a root table and key column (case-insensitive,
                        // untrimmed) are handled as one batch of ids.
                        foreach (var group in normalTargets.GroupBy(x => (x.RootTable ?? string.Empty) + "|" + (x.RootIdColumn ?? string.Empty), StringComparer.OrdinalIgnoreCase))
                        {
                            var first = group.First();
                            // Each group works on its own copy, so protected tables removed for
                            // one group stay allowed for the next.
                            var localAllowed = new HashSet<string>(allowedTables, StringComparer.OrdinalIgnoreCase);
                            var ownedTables = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                            // Protected tables from every target in the group are combined. They
                            // are removed from the allowed copy and passed to DeleteRelatedRows as
                            // tables to leave untouched. If tblSanad is protected, the linked
                            // documents at the end of the group are not deleted.
                            foreach (var target in group) foreach (var table in target.ProtectedTables ?? new List<string>()) if (!string.IsNullOrWhiteSpace(table)) ownedTables.Add(table.Trim());
                            foreach (var ownedTable in ownedTables) localAllowed.Remove(ownedTable);
                            // Only the first target's names are checked and used; the other
                            // targets in the group match them up to case.
                            var rootTable = RequireName(first.RootTable, "نام جدول Master برای پاک\u200Cسازی مشخص نشده است.");
                            var rootIdColumn = RequireName(first.RootIdColumn, "ستون GUID جدول Master برای پاک\u200Cسازی مشخص نشده است.");
                            var ids = group.Select(x => x.RootId).Where(x => x != Guid.Empty).Distinct().ToList();
                            if (ids.Count == 0) continue;

                            // Unlike related tables, which are skipped when missing, a missing
                            // root table or key column aborts the whole cleanup.
                            EnsureTableAndColumn(connection, transaction, rootTable, rootIdColumn);
                            // Document ids come from the targets themselves plus the GSanadID or
                            // GSanadId values stored on the root rows. They must be read now,
                            // because the root rows are deleted further down.
                            var accountingDocumentIds = new HashSet<Guid>(group.Select(x => x.AccountingDocumentId).Where(x => x != Guid.Empty));
                            foreach (var explicitDocumentId in ReadLinkedGuidValues(connection, transaction, rootTable, rootIdColumn, ids, new[] { "GSanadID", "GSanadId" })) accountingDocumentIds.Add(explicitDocumentId);

                            // Related rows go first, so that their copies of the root key do not
                            // count as outside references in the checks that follow.
                            DeleteRelatedRows(connection, transaction, item, localAllowed, ownedTables, rootTable, rootIdColumn, ids, result);
                            // When the root is tblSanad keyed by GSanadID, its tblSanadrad detail
                            // rows are removed first. Each deleted row is counted both as a root
                            // and as a document.
                            if (string.Equals(rootTable, "tblSanad", StringComparison.OrdinalIgnoreCase) && string.Equals(rootIdColumn, "GSanadID", StringComparison.OrdinalIgnoreCase))
                            {
                                // tblSanadrad is touched only if it exists and has a GSanadID
                                // column.
                                if (TableExists(connection, transaction, "tblSanadrad") && ColumnExists(connection, transaction, "tblSanadrad", "GSanadID"))
                                    result.DeletedAccountingDetailRowCount += DeleteRowsByGuid(connection, transaction, "tblSanadrad", "GSanadID", ids);
                                // The check must follow the detail delete: tblSanadrad holds a
                                // GSanadID column, so its remaining rows would otherwise be
                                // counted as outside references and abort the cleanup.
                                EnsureNoExternalSameKeyReferences(connection, transaction, localAllowed, rootTable, rootIdColumn, ids);
                                var deletedDocuments = DeleteRowsByGuid(connection, transaction, rootTable, rootIdColumn, ids);
                                result.DeletedRootCount += deletedDocuments;
                                result.DeletedAccountingDocumentCount += deletedDocuments;
                            }
                            else
                            {
                                // Throws if any other table still holds these ids in a same-named
                                // column or through a declared foreign key.
                                EnsureNoExternalSameKeyReferences(connection, transaction, localAllowed, rootTable, rootIdColumn, ids);
                                result.DeletedRootCount += DeleteRowsByGuid(connection, transaction, rootTable, rootIdColumn, ids);
                                // Linked documents are deleted only after the root rows. The root
                                // rows carry GSanadID, so if they remained, the reference check
                                // inside DeleteAccountingDocuments would count them and throw. The
                                // delete happens only while tblSanad is still allowed for this
                                // group.
                                if (accountingDocumentIds.Count > 0 && localAllowed.Contains("tblSanad")) DeleteAccountingDocuments(connection, transaction, accountingDocumentIds.ToList(), localAllowed, result);
                            }
                        }

                        // Commit happens only after every pass has finished, so a failure in any
                        // group undoes the bundles and batches that already ran.
                        transaction.Commit();
                    }
                    catch
                    {
                        // A failed rollback is swallowed so that the original exception, not the
                        // rollback error, propagates through throw.
                        try { transaction.Rollback(); } catch { }
                        throw;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Handles only the PAY.FUNCTION and PAY.SALARY item keys; any other key throws. The year
        /// must be positive and the month between 1 and 12, so year 2020 with month 0 throws before
        /// any SQL runs.
        /// </summary>
        private static void CleanupYearMonthBatch(SqlConnection connection, SqlTransaction transaction, TransferSelectionItemDefinition item, DestinationCleanupTarget target, HashSet<string> allowedTables, DestinationCleanupResult result)
        {
            if (target.FinancialYear <= 0 || target.Month < 1 || target.Month > 12) throw new InvalidOperationException("سال/ماه انتخاب\u200Cشده برای پاک\u200Cسازی معتبر نیست.");
            if (string.Equals(item.Key, "PAY.FUNCTION", StringComparison.OrdinalIgnoreCase))
            {
                // Both filter columns are required here, and a missing one throws; the GUID key
                // column is optional.
                EnsureTableAndColumns(connection, transaction, "tblChange", new[] { "cYear", "cMonth" });
                // The reference check runs only when GChangeID exists; without it, the rows are
                // deleted by year and month with no check.
                if (ColumnExists(connection, transaction, "tblChange", "GChangeID"))
                {
                    var guids = ReadGuidValuesByYearMonth(connection, transaction, "tblChange", "GChangeID", "cYear", "cMonth", target.FinancialYear, target.Month);
                    if (guids.Count > 0) EnsureNoExternalSameKeyReferences(connection, transaction, allowedTables, "tblChange", "GChangeID", guids);
                }
                // All matching tblChange rows count as roots.
                var deleted = DeleteRowsByYearMonth(connection, transaction, "tblChange", "cYear", "cMonth", target.FinancialYear, target.Month);
                result.DeletedRootCount += deleted;
                return;
            }
            if (string.Equals(item.Key, "PAY.SALARY", StringComparison.OrdinalIgnoreCase))
            {
                // The salary pass follows the same pattern with sYear and sMonth, then also clears
                // the linked tables.
                EnsureTableAndColumns(connection, transaction, "tblSalary", new[] { "sYear", "sMonth" });
                if (ColumnExists(connection, transaction, "tblSalary", "GSalaryID"))
                {
                    var salaryGuids = ReadGuidValuesByYearMonth(connection, transaction, "tblSalary", "GSalaryID", "sYear", "sMonth", target.FinancialYear, target.Month);
                    if (salaryGuids.Count > 0) EnsureNoExternalSameKeyReferences(connection, transaction, allowedTables, "tblSalary", "GSalaryID", salaryGuids);
                }
                // Document ids are collected from SalarySanadNo and SalaryTax before those tables
                // are cleared below, since the links disappear with the rows.
                var accountingDocumentIds = new HashSet<Guid>();
                AddYearMonthLinkedSanadIds(connection, transaction, accountingDocumentIds, "SalarySanadNo", "AccYear", "AccMonth", target.FinancialYear, target.Month);
                AddYearMonthLinkedSanadIds(connection, transaction, accountingDocumentIds, "SalaryTax", "SalaryTaxYear", "SalaryTaxMonth", target.FinancialYear, target.Month);
                if (target.AccountingDocumentId != Guid.Empty) accountingDocumentIds.Add(target.AccountingDocumentId);
                // These three tables are optional: a missing table or filter column adds 0 instead
                // of throwing.
                result.DeletedRelatedRowCount += DeleteOptionalRowsByYearMonth(connection, transaction, "SalarySanadNo", "AccYear", "AccMonth", target.FinancialYear, target.Month);
                result.DeletedRelatedRowCount += DeleteOptionalRowsByYearMonth(connection, transaction, "SalaryTax", "SalaryTaxYear", "SalaryTaxMonth", target.FinancialYear, target.Month);
                result.DeletedRelatedRowCount += DeleteOptionalRowsByYearMonth(connection, transaction, "tblTotal", "tYear", "tMonth", target.FinancialYear, target.Month);
                // tblSalary is deleted after its linked tables, and its row count goes to
                // DeletedRootCount.
                var deleted = DeleteRowsByYearMonth(connection, transaction, "tblSalary", "sYear", "sMonth", target.FinancialYear, target.Month);
                result.DeletedRootCount += deleted;
                // tblSanad is deleted last, after the salary-side rows that held its GSanadID
                // values are gone, so they do not trip its reference check. It runs only when
                // tblSanad is in the allowed set.
                if (accountingDocumentIds.Count > 0 && allowedTables.Contains("tblSanad")) DeleteAccountingDocuments(connection, transaction, accountingDocumentIds.ToList(), allowedTables, result);
                return;
            }
            throw new InvalidOperationException("پاک\u200Cسازی سال/ماه برای این نوع اطلاعات تعریف نشده است: " + item.Title);
        }

        /// <summary>
        /// Quietly adds nothing if the table, either filter column or a document column is missing.
        /// GSanadID is tried before GSanadId, and empty GUIDs are skipped.
        /// </summary>
        private static void AddYearMonthLinkedSanadIds(SqlConnection connection, SqlTransaction transaction, HashSet<Guid> output, string table, string yearColumn, string monthColumn, int year, int month)
        {
            if (!TableExists(connection, transaction, table) || !ColumnExists(connection, transaction, table, yearColumn) || !ColumnExists(connection, transaction, table, monthColumn)) return;
            var guidColumn = ColumnExists(connection, transaction, table, "GSanadID") ? "GSanadID" : (ColumnExists(connection, transaction, table, "GSanadId") ? "GSanadId" : string.Empty);
            if (string.IsNullOrWhiteSpace(guidColumn)) return;
            foreach (var id in ReadGuidValuesByYearMonth(connection, transaction, table, guidColumn, yearColumn, monthColumn, year, month)) if (id != Guid.Empty) output.Add(id);
        }

        /// <summary>
        /// Returns an empty list when the table or any of the three columns is missing. Values are
        /// parsed from their text form, so a value that does not parse as a GUID is skipped rather
        /// than thrown on.
        /// </summary>
        private static List<Guid> ReadGuidValuesByYearMonth(SqlConnection connection, SqlTransaction transaction, string table, string guidColumn, string yearColumn, string monthColumn, int year, int month)
        {
            var output = new List<Guid>();
            if (!TableExists(connection, transaction, table) || !ColumnExists(connection, transaction, table, guidColumn) || !ColumnExists(connection, transaction, table, yearColumn) || !ColumnExists(connection, transaction, table, monthColumn)) return output;
            using (var command = connection.CreateCommand())
            {
                command.Transaction = transaction;
                command.CommandText = "SELECT DISTINCT [" + Escape(guidColumn) + "] FROM dbo.[" + Escape(table) + "] WHERE " + BuildYearMonthWhere(yearColumn, monthColumn) + " AND [" + Escape(guidColumn) + "] IS NOT NULL;";
                AddYearMonthParameters(command, year, month);
                using (var reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        Guid id;
                        if (Guid.TryParse(Convert.ToString(reader[0], CultureInfo.InvariantCulture), out id) && id != Guid.Empty) output.Add(id);
                    }
                }
            }
            // The result is returned as a list without repeated values.
            return output.Distinct().ToList();
        }

        private static int DeleteOptionalRowsByYearMonth(SqlConnection connection, SqlTransaction transaction, string table, string yearColumn, string monthColumn, int year, int month)
        {
            if (!TableExists(connection, transaction, table) || !ColumnExists(connection, transaction, table, yearColumn) || !ColumnExists(connection, transaction, table, monthColumn)) return 0;
            return DeleteRowsByYearMonth(connection, transaction, table, yearColumn, monthColumn, year, month);
        }

        /// <summary>
        /// Unlike the optional variant, this does no existence check, so a missing table makes SQL
        /// Server throw and the whole cleanup roll back. The DELETE may run for up to 120 seconds.
        /// </summary>
        private static int DeleteRowsByYearMonth(SqlConnection connection, SqlTransaction transaction, string table, string yearColumn, string monthColumn, int year, int month)
        {
            using (var command = connection.CreateCommand())
            {
                command.Transaction = transaction;
                command.CommandTimeout = 120;
                command.CommandText = "DELETE FROM dbo.[" + Escape(table) + "] WHERE " + BuildYearMonthWhere(yearColumn, monthColumn) + ";";
                AddYearMonthParameters(command, year, month);
                return command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Both sides are compared as trimmed text, so integer, char and padded columns all match
        /// the same parameter. For example, a char value " 1400 " becomes "1400" and equals year
        /// 1400. A month stored as "05" does not equal "5".
        /// </summary>
        private static string BuildYearMonthWhere(string yearColumn, string monthColumn)
        {
            return "LTRIM(RTRIM(CONVERT(nvarchar(20),[" + Escape(yearColumn) + "])))=@CleanupYear AND LTRIM(RTRIM(CONVERT(nvarchar(20),[" + Escape(monthColumn) + "])))=@CleanupMonth";
        }

        private static void AddYearMonthParameters(SqlCommand command, int year, int month)
        {
            // Values are formatted with the invariant culture to match the plain digits that
            // BuildYearMonthWhere produces.
            command.Parameters.Add("@CleanupYear", SqlDbType.NVarChar, 20).Value = year.ToString(CultureInfo.InvariantCulture);
            command.Parameters.Add("@CleanupMonth", SqlDbType.NVarChar, 20).Value = month.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Throws on the first missing table or column; a null column list checks only the table.
        /// </summary>
        private static void EnsureTableAndColumns(SqlConnection connection, SqlTransaction transaction, string table, IEnumerable<string> columns)
        {
            if (!TableExists(connection, transaction, table)) throw new InvalidOperationException("جدول dbo." + table + " در دیتابیس مقصد پیدا نشد.");
            foreach (var column in columns ?? Enumerable.Empty<string>()) if (!ColumnExists(connection, transaction, table, column)) throw new InvalidOperationException("ستون " + column + " در جدول dbo." + table + " مقصد پیدا نشد.");
        }

        /// <summary>
        /// Empties each bundle table completely, in reverse of the listed order, so the last-listed
        /// table is emptied first. Tables that do not exist are skipped. Deleted rows are counted
        /// as related rows, not roots.
        /// </summary>
        private static void CleanupBundle(SqlConnection connection, SqlTransaction transaction, DestinationCleanupTarget bundle, HashSet<string> allowedTables, DestinationCleanupResult result)
        {
            // Blank names and case-insensitive duplicates are dropped; if nothing is left, the
            // call throws.
            var tables = (bundle.BundleTables ?? new List<string>()).Where(x => !string.IsNullOrWhiteSpace(x)).Distinct(StringComparer.OrdinalIgnoreCase).ToList();
            if (tables.Count == 0) throw new InvalidOperationException("برای پاک\u200Cسازی بسته اطلاعات پایه، نام جداول مشخص نشده است.");
            tables.Reverse();
            foreach (var table in tables)
            {
                if (!TableExists(connection, transaction, table)) continue;
                // Runs before each table's DELETE. A child table outside the allowed set that has
                // any rows blocks the delete. A child inside the set is ignored, so if it still
                // holds references, the DELETE itself fails on the FK and everything rolls back.
                EnsureNoExternalForeignKeyReferencesForWholeTable(connection, transaction, table, allowedTables);
                using (var command = connection.CreateCommand())
                {
                    command.Transaction = transaction;
                    command.CommandTimeout = 120;
                    command.CommandText = "DELETE FROM dbo.[" + Escape(table) + "];";
                    result.DeletedRelatedRowCount += command.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Clears rows that point at the root ids from the item's other tables, children first. The
        /// table list excludes the root itself, tblSanad, tblSanadrad and protected tables, because
        /// documents and roots are deleted separately by the caller.
        /// </summary>
        private static void DeleteRelatedRows(SqlConnection connection, SqlTransaction transaction, TransferSelectionItemDefinition item, HashSet<string> allowedTables, HashSet<string> protectedTables, string rootTable, string rootIdColumn, IList<Guid> ids, DestinationCleanupResult result)
        {
            var tables = (item.TableNames ?? new List<string>()).Where(x => !string.IsNullOrWhiteSpace(x)).Distinct(StringComparer.OrdinalIgnoreCase).Where(x => !string.Equals(x, rootTable, StringComparison.OrdinalIgnoreCase)).Where(x => !string.Equals(x, "tblSanad", StringComparison.OrdinalIgnoreCase)).Where(x => !string.Equals(x, "tblSanadrad", StringComparison.OrdinalIgnoreCase)).Where(x => protectedTables == null || !protectedTables.Contains(x)).ToList();
            // Reorders the list so that tables referencing others come before the tables they
            // reference.
            tables = OrderTablesForDelete(connection, transaction, tables);
            foreach (var table in tables)
            {
                // Missing tables are skipped rather than treated as errors.
                if (!TableExists(connection, transaction, table)) continue;
                var columns = ReadColumns(connection, transaction, table);
                // Only uniqueidentifier columns whose names match the root key or root table, or
                // one of the fixed operation-id names, count as links.
                var relationColumns = FindRelationColumns(columns, rootTable, rootIdColumn);
                if (relationColumns.Count == 0)
                {
                    // جدول بدون ارتباط قابل اتکا را حذف نمی\u200Cکنیم؛ خطای FK در صورت وجود از SQL گزارش می\u200Cشود.
                    continue;
                }
                // A row is deleted if any of its link columns holds any of the ids.
                var deleted = DeleteRowsByAnyGuidColumn(connection, transaction, table, relationColumns, ids);
                result.DeletedRelatedRowCount += deleted;
            }
        }

        /// <summary>
        /// Removes tblSanadrad detail rows first and then tblSanad headers, counting each kind
        /// separately. A null or empty id list returns at once, and either table is skipped if it
        /// or its GSanadID column is missing.
        /// </summary>
        private static void DeleteAccountingDocuments(SqlConnection connection, SqlTransaction transaction, IList<Guid> sanadIds, HashSet<string> allowedTables, DestinationCleanupResult result)
        {
            if (sanadIds == null || sanadIds.Count == 0) return;
            if (TableExists(connection, transaction, "tblSanadrad") && ColumnExists(connection, transaction, "tblSanadrad", "GSanadID"))
                result.DeletedAccountingDetailRowCount += DeleteRowsByGuid(connection, transaction, "tblSanadrad", "GSanadID", sanadIds);
            if (TableExists(connection, transaction, "tblSanad") && ColumnExists(connection, transaction, "tblSanad", "GSanadID"))
            {
                // The check comes after the detail delete, because tblSanadrad's GSanadID column
                // would otherwise be seen as an outside reference.
                EnsureNoExternalSameKeyReferences(connection, transaction, allowedTables, "tblSanad", "GSanadID", sanadIds);
                result.DeletedAccountingDocumentCount += DeleteRowsByGuid(connection, transaction, "tblSanad", "GSanadID", sanadIds);
            }
        }

        /// <summary>
        /// Runs two checks. The first counts, in every other dbo table with a uniqueidentifier
        /// column of the same name, the rows that hold any of the ids; this ignores declared keys
        /// and the allowed set. For example, deleting roots keyed by GFooID while another table has
        /// 3 rows with those GFooID values throws and reports 3. The second check covers declared
        /// foreign keys.
        /// </summary>
        private static void EnsureNoExternalSameKeyReferences(SqlConnection connection, SqlTransaction transaction, HashSet<string> allowedTables, string rootTable, string rootIdColumn, IList<Guid> ids)
        {
            var candidates = FindTablesContainingColumn(connection, transaction, rootIdColumn);
            foreach (var table in candidates)
            {
                // The root table is skipped because its own rows always match the ids being
                // deleted.
                if (string.Equals(table, rootTable, StringComparison.OrdinalIgnoreCase)) continue;
                var count = CountRowsByGuid(connection, transaction, table, rootIdColumn, ids);
                if (count > 0) throw new InvalidOperationException(string.Format(CultureInfo.CurrentCulture, "پاک\u200Cسازی متوقف شد: {0:N0} رکورد در جدول dbo.{1} هنوز به {2}.{3} انتخاب\u200Cشده وابسته است. برای جلوگیری از Orphan، ابتدا اطلاعات وابسته را پاک\u200Cسازی کنید.", count, table, rootTable, rootIdColumn));
            }
            EnsureNoExternalForeignKeyRows(connection, transaction, rootTable, rootIdColumn, ids, allowedTables);
        }

        /// <summary>
        /// Finds declared foreign keys that reference this root column, then counts child rows
        /// holding any of the ids; any count above zero throws. Child tables are counted under dbo
        /// by name.
        /// </summary>
        private static void EnsureNoExternalForeignKeyRows(SqlConnection connection, SqlTransaction transaction, string rootTable, string rootIdColumn, IList<Guid> ids, HashSet<string> allowedTables)
        {
            using (var command = connection.CreateCommand())
            {
                command.Transaction = transaction;
                command.CommandText = @"
SELECT OBJECT_NAME(fkc.parent_object_id) AS ChildTable,
       pc.name AS ChildColumn
FROM sys.foreign_key_columns fkc
JOIN sys.columns pc ON pc.object_id=fkc.parent_object_id AND pc.column_id=fkc.parent_column_id
JOIN sys.columns rc ON rc.object_id=fkc.referenced_object_id AND rc.column_id=fkc.referenced_column_id
WHERE fkc.referenced_object_id=OBJECT_ID(@ObjectName) AND rc.name=@RootColumn;";
                command.Parameters.AddWithValue("@ObjectName", "dbo." + rootTable);
                command.Parameters.AddWithValue("@RootColumn", rootIdColumn);
                using (var reader = command.ExecuteReader())
                {
                    var pairs = new List<KeyValuePair<string, string>>();
                    while (reader.Read()) pairs.Add(new KeyValuePair<string, string>(Convert.ToString(reader["ChildTable"]), Convert.ToString(reader["ChildColumn"])));
                    // The reader is closed before counting, because CountRowsByGuid runs new
                    // commands on the same connection, and ADO.NET rejects that while a reader is
                    // open unless MARS is enabled.
                    reader.Close();
                    foreach (var pair in pairs)
                    {
                        var count = CountRowsByGuid(connection, transaction, pair.Key, pair.Value, ids);
                        if (count > 0) throw new InvalidOperationException(string.Format(CultureInfo.CurrentCulture, "پاک\u200Cسازی متوقف شد: جدول dbo.{0} با FK به رکوردهای انتخاب\u200Cشده وابسته است ({1:N0} ردیف).", pair.Key, count));
                    }
                }
            }
        }

        /// <summary>
        /// Since the whole parent table is being emptied, any child table with rows at all blocks
        /// the delete, not only rows with matching values, and even rows whose FK column is null.
        /// </summary>
        private static void EnsureNoExternalForeignKeyReferencesForWholeTable(SqlConnection connection, SqlTransaction transaction, string parentTable, HashSet<string> allowedTables)
        {
            using (var command = connection.CreateCommand())
            {
                command.Transaction = transaction;
                command.CommandText = @"
SELECT DISTINCT OBJECT_NAME(fkc.parent_object_id) AS ChildTable
FROM sys.foreign_key_columns fkc
WHERE fkc.referenced_object_id=OBJECT_ID(@ObjectName);";
                command.Parameters.AddWithValue("@ObjectName", "dbo." + parentTable);
                using (var reader = command.ExecuteReader())
                {
                    var childTables = new List<string>();
                    while (reader.Read()) childTables.Add(Convert.ToString(reader["ChildTable"]));
                    // Closed for the same reason as above: the count commands below share the
                    // connection.
                    reader.Close();
                    foreach (var childTable in childTables)
                    {
                        // Child tables the caller may clean are not counted.
                        if (allowedTables.Contains(childTable)) continue;
                        using (var countCommand = connection.CreateCommand())
                        {
                            countCommand.Transaction = transaction;
                            countCommand.CommandText = "SELECT COUNT_BIG(*) FROM dbo.[" + Escape(childTable) + "];";
                            var count = Convert.ToInt64(countCommand.ExecuteScalar(), CultureInfo.InvariantCulture);
                            if (count > 0) throw new InvalidOperationException("پاک\u200Cسازی کل جدول dbo." + parentTable + " به دلیل وابستگی جدول dbo." + childTable + " انجام نشد.");
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Sorts the tables with Kahn's algorithm over dbo foreign keys among the given tables
        /// only. An edge runs from child to parent, and a parent becomes ready once all its listed
        /// children are placed. Tables caught in a cycle are appended at the end. Example: for [A,
        /// B, C] where C references A, the reversed list is [C, B, A]. Only C and B start ready;
        /// placing C frees A, giving C, B, A.
        /// </summary>
        private static List<string> OrderTablesForDelete(SqlConnection connection, SqlTransaction transaction, IList<string> tables)
        {
            // Ready tables are taken in reverse of the given order, so without any FK edges the
            // result is the given list reversed.
            var requested = tables.Reverse().ToList();
            var set = new HashSet<string>(tables, StringComparer.OrdinalIgnoreCase);
            var outgoing = set.ToDictionary(x => x, x => new HashSet<string>(StringComparer.OrdinalIgnoreCase), StringComparer.OrdinalIgnoreCase);
            var indegree = set.ToDictionary(x => x, x => 0, StringComparer.OrdinalIgnoreCase);
            using (var command = connection.CreateCommand())
            {
                command.Transaction = transaction;
                command.CommandText = @"
SELECT OBJECT_NAME(fkc.parent_object_id) AS ChildTable,
       OBJECT_NAME(fkc.referenced_object_id) AS ParentTable
FROM sys.foreign_key_columns fkc
WHERE OBJECT_SCHEMA_NAME(fkc.parent_object_id)='dbo' AND OBJECT_SCHEMA_NAME(fkc.referenced_object_id)='dbo';";
                using (var reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        var child = Convert.ToString(reader["ChildTable"]);
                        var parent = Convert.ToString(reader["ParentTable"]);
                        if (!set.Contains(child) || !set.Contains(parent) || string.Equals(child, parent, StringComparison.OrdinalIgnoreCase)) continue;
                        // HashSet.Add returns false for a repeated child/parent pair, such as a
                        // multi-column key or a second FK, so each pair raises the parent's count
                        // once. Self-references are skipped just above so that they cannot block a
                        // table.
                        if (outgoing[child].Add(parent)) indegree[parent]++;
                    }
                }
            }
            var ordered = new List<string>();
            var ready = new List<string>(requested.Where(x => indegree[x] == 0));
            while (ready.Count > 0)
            {
                var table = ready[0]; ready.RemoveAt(0);
                // Skips a table that has already been placed.
                if (ordered.Contains(table, StringComparer.OrdinalIgnoreCase)) continue;
                ordered.Add(table);
                foreach (var parent in outgoing[table])
                {
                    indegree[parent]--;
                    if (indegree[parent] == 0) ready.Add(parent);
                }
            }
            // Tables whose count never reached zero, because they are part of a cycle, are still
            // deleted, in reversed request order.
            foreach (var table in requested) if (!ordered.Contains(table, StringComparer.OrdinalIgnoreCase)) ordered.Add(table);
            return ordered;
        }

        /// <summary>
        /// Column names are matched in three ways: exactly equal to the root key, equal to GOperID
        /// or GOperationID, or having the same stem as the root key or root table. Example: with
        /// root "tblOrderMaster" and key "GOrderID", both stems are "order", so a uniqueidentifier
        /// column "GOrder_ID" matches.
        /// </summary>
        private static List<string> FindRelationColumns(IList<ColumnInfo> columns, string rootTable, string rootIdColumn)
        {
            var output = new List<string>();
            var rootStem = NormalizeIdentifierStem(rootIdColumn);
            var rootTableStem = NormalizeIdentifierStem(rootTable);
            foreach (var col in columns)
            {
                if (!string.Equals(col.TypeName, "uniqueidentifier", StringComparison.OrdinalIgnoreCase)) continue;
                var name = col.Name;
                var stem = NormalizeIdentifierStem(name);
                // The two operation-id names match whatever the root is.
                var isStandardRootId = string.Equals(name, rootIdColumn, StringComparison.OrdinalIgnoreCase) || string.Equals(name, "GOperID", StringComparison.OrdinalIgnoreCase) || string.Equals(name, "GOperationID", StringComparison.OrdinalIgnoreCase);
                var matchesRootStem = (!string.IsNullOrWhiteSpace(rootStem) && string.Equals(stem, rootStem, StringComparison.OrdinalIgnoreCase)) || (!string.IsNullOrWhiteSpace(rootTableStem) && string.Equals(stem, rootTableStem, StringComparison.OrdinalIgnoreCase));
                if (isStandardRootId || matchesRootStem)
                {
                    if (!output.Contains(name, StringComparer.OrdinalIgnoreCase)) output.Add(name);
                }
            }
            return output;
        }

        /// <summary>
        /// Lower-cases the name and then removes, in order: a "dbo." prefix, brackets and
        /// underscores, a "tbl" prefix, one leading "g", a trailing "id" and every "master".
        /// Example: "tblOrderMaster" becomes "ordermaster" and then "order". The leading "g" is
        /// dropped from any name that starts with it.
        /// </summary>
        private static string NormalizeIdentifierStem(string value)
        {
            var normalized = (value ?? string.Empty).Trim().ToLowerInvariant();
            if (normalized.StartsWith("dbo.")) normalized = normalized.Substring(4);
            normalized = normalized.Replace("[", string.Empty).Replace("]", string.Empty).Replace("_", string.Empty);
            if (normalized.StartsWith("tbl")) normalized = normalized.Substring(3);
            if (normalized.StartsWith("g") && normalized.Length > 1) normalized = normalized.Substring(1);
            if (normalized.EndsWith("id") && normalized.Length > 2) normalized = normalized.Substring(0, normalized.Length - 2);
            normalized = normalized.Replace("master", string.Empty);
            return normalized;
        }

        /// <summary>
        /// Reads from the first candidate column the table actually has, checked in the order given
        /// and case-insensitively. If none exists, the result is empty. Non-null values from rows
        /// whose key is in ids are collected without duplicates, in batches of 400.
        /// </summary>
        private static IEnumerable<Guid> ReadLinkedGuidValues(SqlConnection connection, SqlTransaction transaction, string table, string keyColumn, IList<Guid> ids, IEnumerable<string> possibleColumns)
        {
            var columns = ReadColumns(connection, transaction, table);
            var targetColumn = possibleColumns.FirstOrDefault(x => columns.Any(c => string.Equals(c.Name, x, StringComparison.OrdinalIgnoreCase)));
            if (string.IsNullOrWhiteSpace(targetColumn)) return Enumerable.Empty<Guid>();
            var output = new HashSet<Guid>();
            // Each batch gets a fresh command, so parameter names restart at @p0 and stay well
            // under SQL Server's limit of 2100 parameters per request.
            foreach (var batch in Batch(ids, 400))
            {
                using (var command = connection.CreateCommand())
                {
                    command.Transaction = transaction;
                    var paramNames = AddGuidParameters(command, batch);
                    command.CommandText = "SELECT DISTINCT [" + Escape(targetColumn) + "] FROM dbo.[" + Escape(table) + "] WHERE [" + Escape(keyColumn) + "] IN (" + string.Join(",", paramNames) + ") AND [" + Escape(targetColumn) + "] IS NOT NULL;";
                    using (var reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            Guid value;
                            if (Guid.TryParse(Convert.ToString(reader[0]), out value) && value != Guid.Empty) output.Add(value);
                        }
                    }
                }
            }
            return output;
        }

        private static int DeleteRowsByAnyGuidColumn(SqlConnection connection, SqlTransaction transaction, string table, IList<string> columns, IList<Guid> ids)
        {
            var total = 0;
            foreach (var batch in Batch(ids, 250))
            {
                using (var command = connection.CreateCommand())
                {
                    command.Transaction = transaction;
                    command.CommandTimeout = 120;
                    var paramNames = AddGuidParameters(command, batch);
                    var inSql = "(" + string.Join(",", paramNames) + ")";
                    command.CommandText = "DELETE FROM dbo.[" + Escape(table) + "] WHERE " + string.Join(" OR ", columns.Select(x => "[" + Escape(x) + "] IN " + inSql)) + ";";
                    total += command.ExecuteNonQuery();
                }
            }
            return total;
        }

        /// <summary>
        /// Returns the sum of rows deleted across batches. An empty id list runs no command and
        /// returns 0.
        /// </summary>
        private static int DeleteRowsByGuid(SqlConnection connection, SqlTransaction transaction, string table, string column, IList<Guid> ids)
        {
            var total = 0;
            foreach (var batch in Batch(ids, 400))
            {
                using (var command = connection.CreateCommand())
                {
                    command.Transaction = transaction;
                    command.CommandTimeout = 120;
                    var paramNames = AddGuidParameters(command, batch);
                    command.CommandText = "DELETE FROM dbo.[" + Escape(table) + "] WHERE [" + Escape(column) + "] IN (" + string.Join(",", paramNames) + ");";
                    total += command.ExecuteNonQuery();
                }
            }
            return total;
        }

        /// <summary>
        /// Adds up the per-batch counts as an int.
        /// </summary>
        private static int CountRowsByGuid(SqlConnection connection, SqlTransaction transaction, string table, string column, IList<Guid> ids)
        {
            var total = 0;
            foreach (var batch in Batch(ids, 400))
            {
                using (var command = connection.CreateCommand())
                {
                    command.Transaction = transaction;
                    var paramNames = AddGuidParameters(command, batch);
                    command.CommandText = "SELECT COUNT(*) FROM dbo.[" + Escape(table) + "] WHERE [" + Escape(column) + "] IN (" + string.Join(",", paramNames) + ");";
                    total += Convert.ToInt32(command.ExecuteScalar(), CultureInfo.InvariantCulture);
                }
            }
            return total;
        }

        /// <summary>
        /// Lists dbo tables that have a uniqueidentifier column with this name; the name comparison
        /// follows the database collation.
        /// </summary>
        private static List<string> FindTablesContainingColumn(SqlConnection connection, SqlTransaction transaction, string columnName)
        {
            var output = new List<string>();
            using (var command = connection.CreateCommand())
            {
                command.Transaction = transaction;
                command.CommandText = @"
SELECT DISTINCT t.name
FROM sys.tables t
JOIN sys.schemas s ON s.schema_id=t.schema_id
JOIN sys.columns c ON c.object_id=t.object_id
JOIN sys.types ty ON ty.user_type_id=c.user_type_id
WHERE s.name='dbo' AND c.name=@ColumnName AND ty.name='uniqueidentifier';";
                command.Parameters.AddWithValue("@ColumnName", columnName);
                using (var reader = command.ExecuteReader()) while (reader.Read()) output.Add(Convert.ToString(reader[0]));
            }
            return output;
        }

        private sealed class ColumnInfo
        {
            public string Name { get; set; }
            public string TypeName { get; set; }
        }

        /// <summary>
        /// Type names come from user_type_id, so an alias type reports its own name rather than
        /// uniqueidentifier. A missing table yields an empty list.
        /// </summary>
        private static List<ColumnInfo> ReadColumns(SqlConnection connection, SqlTransaction transaction, string table)
        {
            var output = new List<ColumnInfo>();
            using (var command = connection.CreateCommand())
            {
                command.Transaction = transaction;
                command.CommandText = @"
SELECT c.name, ty.name AS TypeName
FROM sys.columns c
JOIN sys.types ty ON ty.user_type_id=c.user_type_id
WHERE c.object_id=OBJECT_ID(@ObjectName);";
                command.Parameters.AddWithValue("@ObjectName", "dbo." + table);
                using (var reader = command.ExecuteReader()) while (reader.Read()) output.Add(new ColumnInfo { Name = Convert.ToString(reader["name"]), TypeName = Convert.ToString(reader["TypeName"]) });
            }
            return output;
        }

        /// <summary>
        /// The 'U' type filter means only user tables count, so a view with the name returns false.
        /// The name is always looked up under dbo.
        /// </summary>
        private static bool TableExists(SqlConnection connection, SqlTransaction transaction, string table)
        {
            using (var command = connection.CreateCommand())
            {
                command.Transaction = transaction;
                command.CommandText = "SELECT CASE WHEN OBJECT_ID(@ObjectName,'U') IS NULL THEN 0 ELSE 1 END;";
                command.Parameters.AddWithValue("@ObjectName", "dbo." + table);
                return Convert.ToInt32(command.ExecuteScalar(), CultureInfo.InvariantCulture) == 1;
            }
        }

        /// <summary>
        /// Checks any dbo object with that name; a missing object simply returns false.
        /// </summary>
        private static bool ColumnExists(SqlConnection connection, SqlTransaction transaction, string table, string column)
        {
            using (var command = connection.CreateCommand())
            {
                command.Transaction = transaction;
                command.CommandText = "SELECT CASE WHEN EXISTS(SELECT 1 FROM sys.columns WHERE object_id=OBJECT_ID(@ObjectName) AND name=@ColumnName) THEN 1 ELSE 0 END;";
                command.Parameters.AddWithValue("@ObjectName", "dbo." + table);
                command.Parameters.AddWithValue("@ColumnName", column);
                return Convert.ToInt32(command.ExecuteScalar(), CultureInfo.InvariantCulture) == 1;
            }
        }

        /// <summary>
        /// Throws with the table message first, so a missing table is never reported as a missing
        /// column.
        /// </summary>
        private static void EnsureTableAndColumn(SqlConnection connection, SqlTransaction transaction, string table, string column)
        {
            if (!TableExists(connection, transaction, table)) throw new InvalidOperationException("جدول dbo." + table + " در دیتابیس مقصد پیدا نشد.");
            if (!ColumnExists(connection, transaction, table, column)) throw new InvalidOperationException("ستون " + column + " در جدول dbo." + table + " مقصد پیدا نشد.");
        }

        private static List<string> AddGuidParameters(SqlCommand command, IList<Guid> ids)
        {
            var names = new List<string>();
            for (int i = 0; i < ids.Count; i++)
            {
                var name = "@p" + i.ToString(CultureInfo.InvariantCulture);
                command.Parameters.Add(name, SqlDbType.UniqueIdentifier).Value = ids[i];
                names.Add(name);
            }
            return names;
        }

        /// <summary>
        /// Splits the ids into consecutive chunks. For example, 900 ids at size 400 give chunks of
        /// 400, 400 and 100; an empty list gives none.
        /// </summary>
        private static IEnumerable<IList<Guid>> Batch(IList<Guid> ids, int size)
        {
            for (int i = 0; i < ids.Count; i += size) yield return ids.Skip(i).Take(Math.Min(size, ids.Count - i)).ToList();
        }

        /// <summary>
        /// The key depends on the mode, checked in the order bundle, year/month, document, normal.
        /// Bundle tables are sorted so that a different listing order still collapses, and the
        /// year/month key includes the root table. GUIDs use the "D" format.
        /// </summary>
        private static string BuildTargetKey(DestinationCleanupTarget target)
        {
            if (target.DeleteWholeTableBundle) return "BUNDLE|" + string.Join("|", (target.BundleTables ?? new List<string>()).OrderBy(x => x, StringComparer.OrdinalIgnoreCase));
            if (target.DeleteByYearMonth) return "YEARMONTH|" + target.FinancialYear.ToString(CultureInfo.InvariantCulture) + "|" + target.Month.ToString(CultureInfo.InvariantCulture) + "|" + (target.RootTable ?? string.Empty);
            if (target.DeleteAccountingDocumentOnly) return "DOCUMENT|" + target.AccountingDocumentId.ToString("D");
            return (target.RootTable ?? string.Empty) + "|" + (target.RootIdColumn ?? string.Empty) + "|" + target.RootId.ToString("D");
        }

        /// <summary>
        /// Returns the trimmed name, or throws the given message for a null or blank name.
        /// </summary>
        private static string RequireName(string value, string message)
        {
            if (string.IsNullOrWhiteSpace(value)) throw new InvalidOperationException(message);
            return value.Trim();
        }

        /// <summary>
        /// Doubles each ] so that the name can sit between [ and ] as one delimited identifier; for
        /// example "a]b" is written as [a]]b].
        /// </summary>
        private static string Escape(string value)
        {
            return (value ?? string.Empty).Replace("]", "]]" );
        }
    }
}
