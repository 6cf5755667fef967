/*
 * Copies documents whose OperKind is 110 (tblSanad header rows and their tblSanadrad rows) from
 * one SQL Server database to another. LoadComparison lists those documents for one financial year
 * on each side, and marks each source document by whether its GSanadID already exists anywhere in
 * destination tblSanad. PrepareDependencies writes nothing: it re-reads the selected documents,
 * gathers the account and sub-detail GUIDs their rows reference, and reports which of those are
 * missing from destination or clash there by code or group. TransferSelected re-reads the
 * selection and inserts headers and rows inside one serializable destination transaction, giving
 * each copied header a new SanadNo for the destination year. Each read opens and disposes its own
 * connection through the shared connection service, and TransferSelected does not consult a
 * dependency plan itself.
 */
using GalleLio.Core;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using System.Linq;

namespace GalleLio.Data
{
    /// <summary>
    /// Apart from the connection service the class holds no state, and each public method checks
    /// its arguments before it opens any connection.
    /// </summary>
    public sealed class ManualAccountingDocumentService
    {
        /// <summary>
        /// OperKind value used in two ways: it filters which tblSanad rows count as documents here,
        /// and it is written into every inserted header, so copied documents keep the same kind.
        /// </summary>
        private const int ManualOperKind = 110;
        /// <summary>
        /// Turns each ConnectionProfile into a connection string; each helper opens its own
        /// connection with that string.
        /// </summary>
        private readonly SqlServerConnectionService connectionService = new SqlServerConnectionService();

        /// <summary>
        /// Returns both sides' document lists for the given years, each sorted by serial number and
        /// then by SanadNo. Example: a source document whose GSanadID is in destination under
        /// another year or OperKind is still marked ExistsInDestination, because the ID set covers
        /// all of destination tblSanad and not just the listed year.
        /// </summary>
        public ManualDocumentComparisonResult LoadComparison(
            ConnectionProfile sourceProfile,
            ConnectionProfile destinationProfile,
            int sourceFinancialYear,
            int destinationFinancialYear)
        {
            // Profiles and both years are checked before any connection is opened, so a bad
            // argument fails without touching a database.
            ValidateProfiles(sourceProfile, destinationProfile);
            ValidateFinancialYear(sourceFinancialYear, "مبدأ");
            ValidateFinancialYear(destinationFinancialYear, "مقصد");

            var sourceItems = ReadManualDocuments(sourceProfile, sourceFinancialYear);
            var destinationItems = ReadManualDocuments(destinationProfile, destinationFinancialYear);
            // This set is unfiltered, so the check below matches across every year and OperKind in
            // destination.
            var destinationIds = ReadAllDocumentIds(destinationProfile);

            foreach (var item in sourceItems)
            {
                // ReadyToTransfer only means the GUID is unused in destination; referenced
                // accounts and sub-details are not checked here.
                item.ComparisonStatus = destinationIds.Contains(item.GSanadId)
                    ? ManualDocumentComparisonStatus.ExistsInDestination
                    : ManualDocumentComparisonStatus.ReadyToTransfer;
            }

            // Destination rows are listed for reference only, and by definition they are already
            // there.
            foreach (var item in destinationItems)
            {
                item.ComparisonStatus = ManualDocumentComparisonStatus.ExistsInDestination;
            }

            var result = new ManualDocumentComparisonResult();
            // Ties on SanadMosalsal are broken by a culture-aware, case-insensitive SanadNo
            // comparison done in memory, which can order rows differently from the database
            // collation used in the query.
            result.SourceItems.AddRange(sourceItems
                .OrderBy(x => x.SanadMosalsal)
                .ThenBy(x => x.SanadNo, StringComparer.CurrentCultureIgnoreCase));
            result.DestinationItems.AddRange(destinationItems
                .OrderBy(x => x.SanadMosalsal)
                .ThenBy(x => x.SanadNo, StringComparer.CurrentCultureIgnoreCase));
            return result;
        }

        /// <summary>
        /// Builds a report of the coding and sub-detail records that the selected documents
        /// reference and that destination lacks or holds under a conflicting code. It reads the
        /// selection again from source, so stale or reclassified documents stop the call instead of
        /// producing a partial plan.
        /// </summary>
        public ManualDocumentDependencyPlan PrepareDependencies(
            ConnectionProfile sourceProfile,
            ConnectionProfile destinationProfile,
            IEnumerable<Guid> selectedDocumentIds,
            int sourceFinancialYear)
        {
            ValidateProfiles(sourceProfile, destinationProfile);
            ValidateFinancialYear(sourceFinancialYear, "مبدأ");

            // Drops Guid.Empty and duplicate IDs; if nothing is left, it throws with the given
            // message.
            var ids = NormalizeIds(selectedDocumentIds, "حداقل یک سند دستی را انتخاب کنید.");
            var masters = ReadSelectedManualMasters(sourceProfile, ids, sourceFinancialYear);
            // The query returns only rows with OperKind 110 in the given year, so a count mismatch
            // means at least one selected ID was deleted, reclassified or belongs to another year.
            // Example: 5 IDs are selected and 4 rows come back, so the call throws.
            if (masters.Rows.Count != ids.Count)
            {
                throw new InvalidOperationException(
                    "یک یا چند سند انتخاب\u200Cشده دیگر در مبدأ وجود ندارد یا OperKind آن 110 نیست. اطلاعات را بازخوانی کنید.");
            }

            var details = ReadDocumentDetails(sourceProfile, ids);
            // Only GUIDs that parse and are not empty are kept; a missing column adds nothing.
            var accountIds = CollectGuids(details, "GAccID");
            // One set serves all three sub-detail columns, so a record referenced from several of
            // them is checked once.
            var subDetailIds = new HashSet<Guid>();
            AddGuids(subDetailIds, details, "GSubDetailID");
            AddGuids(subDetailIds, details, "GSubDetailID5");
            AddGuids(subDetailIds, details, "GSubDetailID6");

            var plan = new ManualDocumentDependencyPlan();
            AddCodingDependencies(sourceProfile, destinationProfile, accountIds, plan);
            AddSubDetailDependencies(sourceProfile, destinationProfile, subDetailIds, plan);
            // Sorting returns the group IDs in a fixed order, whatever order the document rows
            // first referenced them in.
            plan.RequiredDetailGroupIds.Sort();
            return plan;
        }

        /// <summary>
        /// Copies the selected documents into destination and reports counts. A document whose
        /// GSanadID already exists in destination is skipped and counted, not updated. Every write
        /// happens in one transaction, so if anything fails, nothing from this call stays in
        /// destination.
        /// </summary>
        public ManualDocumentTransferResult TransferSelected(
            ConnectionProfile sourceProfile,
            ConnectionProfile destinationProfile,
            IEnumerable<Guid> selectedDocumentIds,
            int sourceFinancialYear,
            int destinationFinancialYear,
            int destinationCompanyId,
            Guid? destinationGlobalCompanyId)
        {
            ValidateProfiles(sourceProfile, destinationProfile);
            ValidateFinancialYear(sourceFinancialYear, "مبدأ");
            ValidateFinancialYear(destinationFinancialYear, "مقصد");

            // The same selection checks as in PrepareDependencies run again here, because the
            // source may have changed since the plan was made.
            var ids = NormalizeIds(selectedDocumentIds, "حداقل یک سند دستی را انتخاب کنید.");
            var masters = ReadSelectedManualMasters(sourceProfile, ids, sourceFinancialYear);
            if (masters.Rows.Count != ids.Count)
            {
                throw new InvalidOperationException(
                    "یک یا چند سند انتخاب\u200Cشده دیگر در مبدأ وجود ندارد یا OperKind آن 110 نیست. انتقال متوقف شد.");
            }

            // All detail rows of the selection are loaded before the destination transaction
            // starts, so the source is not read while destination locks are held.
            var details = ReadDocumentDetails(sourceProfile, ids);
            // Detail rows are grouped by document so each header's rows can be inserted right
            // after it; a document with no rows gets no entry.
            var detailsByDocumentId = new Dictionary<Guid, List<DataRow>>();
            foreach (DataRow row in details.Rows)
            {
                var documentId = GetGuid(row, "GSanadID");
                List<DataRow> rows;
                if (!detailsByDocumentId.TryGetValue(documentId, out rows))
                {
                    rows = new List<DataRow>();
                    detailsByDocumentId[documentId] = rows;
                }
                rows.Add(row);
            }

            // The source serial column is chosen from the source result set and may differ from
            // the destination's choice; SanadMosalsal is preferred when both columns exist.
            var sourceMosalsalColumn = FindFirstColumn(masters.Columns, "SanadMosalsal", "MosalsalNo");
            if (string.IsNullOrWhiteSpace(sourceMosalsalColumn))
            {
                throw new InvalidOperationException("ستون SanadMosalsal/MosalsalNo در tblSanad مبدأ پیدا نشد.");
            }

            // Insertion order decides which document gets which new SanadNo, lowest serial first.
            // Example: serials 7, 3 and 5 with a next number of 12 give 000012 to serial 3, 000013
            // to serial 5 and 000014 to serial 7. Null or unparsable serials sort as 0.
            var sortedMasters = masters.Rows.Cast<DataRow>()
                .OrderBy(x => GetLong(x, sourceMosalsalColumn))
                .ThenBy(x => Convert.ToString(x["SanadNo"]), StringComparer.CurrentCultureIgnoreCase)
                .ToList();

            // One destination connection is used for the schema reads and for the whole
            // transaction.
            var result = new ManualDocumentTransferResult { RequestedCount = ids.Count };
            var connectionString = connectionService.BuildConnectionString(destinationProfile);
            using (var connection = new SqlConnection(connectionString))
            {
                connection.Open();
                EnsureTable(connection, "tblSanad");
                EnsureTable(connection, "tblSanadrad");
                // Column metadata (type, nullability, identity, computed, default, generated)
                // drives both the checks and the INSERT column lists below.
                var destinationMaster = ReadTableColumns(connection, "tblSanad");
                var destinationDetail = ReadTableColumns(connection, "tblSanadrad");
                // The destination serial column is found with the same preference as in source,
                // and its name joins the override list below.
                var destinationMosalsalColumn = FindFirstColumn(destinationMaster.Select(x => x.Name), "SanadMosalsal", "MosalsalNo");
                if (string.IsNullOrWhiteSpace(destinationMosalsalColumn))
                {
                    throw new InvalidOperationException("ستون SanadMosalsal/MosalsalNo در tblSanad مقصد پیدا نشد.");
                }

                // Throws before the transaction starts if a destination column is NOT NULL, has no
                // default, is not generated, and cannot be filled from source, an override or the
                // company IDs. The four override names count as supplied because the insert sets
                // them explicitly.
                ValidateDestinationColumns(
                    "tblSanad",
                    destinationMaster,
                    masters.Columns,
                    destinationGlobalCompanyId,
                    new[] { "SanadNo", destinationMosalsalColumn, "FinancialYear", "OperKind" });
                // Detail rows get no overrides, so every required tblSanadrad column must come
                // from a source column of the same name or from the company IDs.
                ValidateDestinationColumns(
                    "tblSanadrad",
                    destinationDetail,
                    details.Columns,
                    destinationGlobalCompanyId,
                    new string[0]);

                // The write lists hold only columns that can be given a value, so destination
                // columns with no source counterpart are left to their defaults or to NULL.
                var masterWriteColumns = BuildWriteColumns(
                    destinationMaster,
                    masters.Columns,
                    destinationGlobalCompanyId,
                    new[] { "SanadNo", destinationMosalsalColumn, "FinancialYear", "OperKind" });
                // The detail list is built once and reused for every child row of every document.
                var detailWriteColumns = BuildWriteColumns(
                    destinationDetail,
                    details.Columns,
                    destinationGlobalCompanyId,
                    new string[0]);

                // Serializable isolation holds range locks on everything this transaction reads
                // until commit or rollback, including the existence checks below.
                using (var transaction = connection.BeginTransaction(IsolationLevel.Serializable))
                {
                    try
                    {
                        // The next number is read once; each inserted document then takes the next
                        // value in memory, so skipped documents use up no number.
                        var nextNumber = GetNextSanadNo(connection, transaction, destinationFinancialYear);
                        foreach (var masterRow in sortedMasters)
                        {
                            var documentId = GetGuid(masterRow, "GSanadID");
                            // The check runs inside the transaction with UPDLOCK and HOLDLOCK. An
                            // existing document keeps its destination data, and its source rows
                            // are not copied.
                            if (DocumentExists(connection, transaction, documentId))
                            {
                                result.AlreadyExistingCount++;
                                continue;
                            }

                            // Post-increment: the first inserted document gets nextNumber itself.
                            var newSanadNo = FormatSanadNo(nextNumber++);
                            // Keys are case-insensitive because InsertGenericRow looks them up by
                            // destination column name. The serial value is copied from the source
                            // serial column into whichever serial column destination has, so a
                            // source MosalsalNo value can land in a destination SanadMosalsal.
                            var overrides = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase)
                            {
                                { "SanadNo", newSanadNo },
                                { destinationMosalsalColumn, masterRow[sourceMosalsalColumn] },
                                { "FinancialYear", destinationFinancialYear },
                                { "OperKind", ManualOperKind }
                            };

                            // Every header write column not in overrides comes from the source row
                            // or from the company IDs, so GSanadID and the other fields keep their
                            // source values.
                            InsertGenericRow(connection, transaction, "tblSanad", masterRow, masterWriteColumns,
                                destinationCompanyId, destinationGlobalCompanyId, overrides);

                            List<DataRow> childRows;
                            if (detailsByDocumentId.TryGetValue(documentId, out childRows))
                            {
                                foreach (var childRow in childRows)
                                {
                                    // Detail rows keep their source values, GSanadID included, so
                                    // they stay linked to the header that was just inserted with
                                    // that same GSanadID.
                                    InsertGenericRow(connection, transaction, "tblSanadrad", childRow, detailWriteColumns,
                                        destinationCompanyId, destinationGlobalCompanyId, null);
                                    result.InsertedDetailRowCount++;
                                }
                            }

                            // Counted after the rows are written; NewDocumentNumbers lists the new
                            // SanadNo values in insertion order.
                            result.InsertedCount++;
                            result.NewDocumentNumbers.Add(newSanadNo);
                        }

                        // Commit happens only after every selected document has been handled; the
                        // counts in result build up as rows go in.
                        transaction.Commit();
                    }
                    catch
                    {
                        // A failure during rollback is swallowed, so the exception that is
                        // rethrown is the original one.
                        try { transaction.Rollback(); } catch { }
                        throw;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Reads every non-null GSanadID in tblSanad, with no year or kind filter; values that do
        /// not parse as a GUID, or are empty, are skipped.
        /// </summary>
        private HashSet<Guid> ReadAllDocumentIds(ConnectionProfile profile)
        {
            var connectionString = connectionService.BuildConnectionString(profile);
            var result = new HashSet<Guid>();
            using (var connection = new SqlConnection(connectionString))
            {
                connection.Open();
                EnsureTable(connection, "tblSanad");
                using (var command = new SqlCommand("SELECT GSanadID FROM dbo.tblSanad WHERE GSanadID IS NOT NULL", connection))
                using (var reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        Guid id;
                        if (Guid.TryParse(Convert.ToString(reader[0]), out id) && id != Guid.Empty)
                        {
                            result.Add(id);
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Lists documents with OperKind 110 for one year, with their totals from tblSanadrad.
        /// GSanadID, SanadNo, OperKind and FinancialYear are required; SanadDate and SanadDesc are
        /// optional and read as empty strings when absent. The serial column may be named either
        /// SanadMosalsal or MosalsalNo.
        /// </summary>
        private List<ManualAccountingDocumentItem> ReadManualDocuments(ConnectionProfile profile, int financialYear)
        {
            var connectionString = connectionService.BuildConnectionString(profile);
            using (var connection = new SqlConnection(connectionString))
            {
                connection.Open();
                EnsureTable(connection, "tblSanad");
                EnsureTable(connection, "tblSanadrad");
                var masterColumns = ReadColumnNames(connection, "tblSanad");
                RequireColumn(masterColumns, "GSanadID", "tblSanad");
                RequireColumn(masterColumns, "SanadNo", "tblSanad");
                RequireColumn(masterColumns, "OperKind", "tblSanad");
                RequireColumn(masterColumns, "FinancialYear", "tblSanad");
                var mosalsalColumn = FindFirstColumn(masterColumns, "SanadMosalsal", "MosalsalNo");
                if (string.IsNullOrWhiteSpace(mosalsalColumn))
                {
                    throw new InvalidOperationException("ستون SanadMosalsal/MosalsalNo در tblSanad پیدا نشد.");
                }

                // Column presence is tested before the SQL is built, because naming a missing
                // column would make the whole query fail.
                var dateSelect = masterColumns.Contains("SanadDate") ? "CONVERT(nvarchar(50), S.[SanadDate])" : "N''";
                var descSelect = masterColumns.Contains("SanadDesc") ? "CONVERT(nvarchar(1000), S.[SanadDesc])" : "N''";
                // The serial column name goes into the SQL text, so it is bracketed and escaped,
                // while year and kind are parameters. OUTER APPLY keeps documents that have no
                // detail rows: their SUMs come back NULL and turn into 0, and COUNT_BIG gives 0.
                var sql = @"
SELECT S.[GSanadID], CONVERT(nvarchar(50), S.[SanadNo]) AS SanadNo,
       CONVERT(bigint, ISNULL(S.[" + EscapeIdentifier(mosalsalColumn) + @"], 0)) AS SanadMosalsal,
       " + dateSelect + @" AS SanadDate,
       " + descSelect + @" AS SanadDesc,
       ISNULL(R.Debit, 0) AS Debit, ISNULL(R.Credit, 0) AS Credit, ISNULL(R.DetailRowCount, 0) AS DetailRowCount
FROM dbo.tblSanad AS S
OUTER APPLY
(
    SELECT SUM(ISNULL(SR.Debit, 0)) AS Debit, SUM(ISNULL(SR.Credit, 0)) AS Credit, COUNT_BIG(*) AS DetailRowCount
    FROM dbo.tblSanadrad AS SR
    WHERE SR.GSanadID = S.GSanadID
) AS R
WHERE S.OperKind = @OperKind AND S.FinancialYear = @FinancialYear
ORDER BY S.[" + EscapeIdentifier(mosalsalColumn) + @"], S.SanadNo;";
                var result = new List<ManualAccountingDocumentItem>();
                using (var command = new SqlCommand(sql, connection))
                {
                    // Raised from the 30-second default to allow time for the per-document
                    // aggregation over tblSanadrad.
                    command.CommandTimeout = 120;
                    command.Parameters.Add("@OperKind", SqlDbType.Int).Value = ManualOperKind;
                    command.Parameters.Add("@FinancialYear", SqlDbType.Int).Value = financialYear;
                    using (var reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            Guid id;
                            // A row whose GSanadID is not a usable GUID is left out of the list
                            // rather than failing the whole read.
                            if (!Guid.TryParse(Convert.ToString(reader["GSanadID"]), out id) || id == Guid.Empty)
                            {
                                continue;
                            }
                            result.Add(new ManualAccountingDocumentItem
                            {
                                GSanadId = id,
                                SanadNo = Convert.ToString(reader["SanadNo"]),
                                SanadMosalsal = Convert.ToInt64(reader["SanadMosalsal"] == DBNull.Value ? 0L : reader["SanadMosalsal"], CultureInfo.InvariantCulture),
                                SanadDate = Convert.ToString(reader["SanadDate"]),
                                SanadDesc = Convert.ToString(reader["SanadDesc"]),
                                Debit = Convert.ToDecimal(reader["Debit"] == DBNull.Value ? decimal.Zero : reader["Debit"], CultureInfo.InvariantCulture),
                                Credit = Convert.ToDecimal(reader["Credit"] == DBNull.Value ? decimal.Zero : reader["Credit"], CultureInfo.InvariantCulture),
                                RowCount = Convert.ToInt32(reader["DetailRowCount"] == DBNull.Value ? 0L : reader["DetailRowCount"], CultureInfo.InvariantCulture)
                            });
                        }
                    }
                }
                return result;
            }
        }

        /// <summary>
        /// Adds a Coding item for each referenced account whose GAccID is absent from destination,
        /// and flags the item when its trimmed AccCode is already used there by another GUID. It
        /// also adds a message for each referenced GUID not found in source tblCoding. Example:
        /// source account A with code 1101 is missing in destination while destination account B
        /// holds 1101, which gives one item with HasConflict set and one message.
        /// </summary>
        private void AddCodingDependencies(
            ConnectionProfile sourceProfile,
            ConnectionProfile destinationProfile,
            HashSet<Guid> accountIds,
            ManualDocumentDependencyPlan plan)
        {
            if (accountIds.Count == 0)
            {
                return;
            }

            // Source is read only for the referenced IDs; destination is read in full, because
            // matching by code needs every row.
            var sourceItems = ReadCodingIdentities(sourceProfile, accountIds);
            var destinationItems = ReadCodingIdentities(destinationProfile, null);
            // GroupBy followed by First keeps the first row when an ID or code repeats, so
            // duplicates cannot make ToDictionary throw.
            var destinationById = destinationItems.GroupBy(x => x.Id).ToDictionary(x => x.Key, x => x.First());
            // Codes are trimmed and compared case-insensitively. Blank codes are left out, so a
            // source account with a blank code never clashes here.
            var destinationByCode = destinationItems
                .Where(x => !string.IsNullOrWhiteSpace(x.Code))
                .GroupBy(x => Normalize(x.Code), StringComparer.OrdinalIgnoreCase)
                .ToDictionary(x => x.Key, x => x.First(), StringComparer.OrdinalIgnoreCase);

            foreach (var sourceItem in sourceItems)
            {
                if (destinationById.ContainsKey(sourceItem.Id))
                {
                    continue;
                }

                CodingIdentity destinationByCodeItem;
                // A missing account with no code clash is still listed, with HasConflict false, so
                // the plan shows everything destination lacks.
                var conflict = destinationByCode.TryGetValue(Normalize(sourceItem.Code), out destinationByCodeItem)
                               && destinationByCodeItem.Id != sourceItem.Id;
                var item = new ManualDocumentDependencyItem
                {
                    DependencyType = ManualDocumentDependencyType.Coding,
                    EntityId = sourceItem.Id,
                    Code = sourceItem.Code,
                    Name = sourceItem.Name,
                    HasConflict = conflict
                };
                if (conflict)
                {
                    item.ConflictMessage = "کد حسابداری «" + sourceItem.Code + "» در مقصد متعلق به GUID دیگری است. ابتدا کد رکورد متعارض را در باتیز مقصد تغییر دهید و سپس بازخوانی کنید.";
                    plan.ConflictMessages.Add(item.ConflictMessage);
                }
                plan.MissingItems.Add(item);
            }

            // A referenced GUID that is absent from source tblCoding, or whose GAccID there does
            // not parse, is reported as a message only, with no item.
            var found = new HashSet<Guid>(sourceItems.Select(x => x.Id));
            foreach (var id in accountIds.Where(x => !found.Contains(x)))
            {
                plan.ConflictMessages.Add("حساب مورد استفاده در سند با GUID «" + id + "» در tblCoding مبدأ پیدا نشد.");
            }
        }

        /// <summary>
        /// Works like AddCodingDependencies, plus group checks. A missing sub-detail conflicts in
        /// three cases: destination holds its code in the same group under another GUID; its group
        /// is absent by GUID but a destination group has the same trimmed name; or its group exists
        /// but GroupTypeCode differs. A missing group with no name clash is added to
        /// RequiredDetailGroupIds once.
        /// </summary>
        private void AddSubDetailDependencies(
            ConnectionProfile sourceProfile,
            ConnectionProfile destinationProfile,
            HashSet<Guid> subDetailIds,
            ManualDocumentDependencyPlan plan)
        {
            if (subDetailIds.Count == 0)
            {
                return;
            }

            var sourceItems = ReadSubDetailIdentities(sourceProfile, subDetailIds);
            var destinationItems = ReadSubDetailIdentities(destinationProfile, null);
            var destinationById = destinationItems.GroupBy(x => x.Id).ToDictionary(x => x.Key, x => x.First());
            // The key combines group GUID and trimmed code, so the same code in different groups
            // does not clash.
            var destinationByGroupCode = destinationItems
                .Where(x => !string.IsNullOrWhiteSpace(x.Code))
                .GroupBy(x => BuildSubDetailBusinessKey(x.GroupId, x.Code), StringComparer.OrdinalIgnoreCase)
                .ToDictionary(x => x.Key, x => x.First(), StringComparer.OrdinalIgnoreCase);
            // Groups on both sides are read in full, to resolve each sub-detail's group by GUID,
            // or by name when the GUID is absent in destination.
            var sourceGroups = ReadDetailGroupIdentities(sourceProfile);
            var destinationGroups = ReadDetailGroupIdentities(destinationProfile);
            var destinationGroupsById = destinationGroups.GroupBy(x => x.Id).ToDictionary(x => x.Key, x => x.First());
            var destinationGroupsByName = destinationGroups
                .Where(x => !string.IsNullOrWhiteSpace(x.Name))
                .GroupBy(x => Normalize(x.Name), StringComparer.OrdinalIgnoreCase)
                .ToDictionary(x => x.Key, x => x.First(), StringComparer.OrdinalIgnoreCase);
            var sourceGroupsById = sourceGroups.GroupBy(x => x.Id).ToDictionary(x => x.Key, x => x.First());

            foreach (var item in sourceItems)
            {
                if (destinationById.ContainsKey(item.Id))
                {
                    continue;
                }

                var conflict = false;
                var message = string.Empty;
                SubDetailIdentity destinationByGroupCodeItem;
                if (destinationByGroupCode.TryGetValue(BuildSubDetailBusinessKey(item.GroupId, item.Code), out destinationByGroupCodeItem)
                    && destinationByGroupCodeItem.Id != item.Id)
                {
                    conflict = true;
                    message = "کد تفصیلی «" + item.Code + "» در گروه «" + item.GroupName + "» در مقصد متعلق به GUID دیگری است. ابتدا کد رکورد متعارض را در باتیز مقصد تغییر دهید و سپس بازخوانی کنید.";
                }

                DetailGroupIdentity sourceGroup;
                // When the group is missing from source, sourceGroup stays null, which skips the
                // name and type checks below.
                sourceGroupsById.TryGetValue(item.GroupId, out sourceGroup);
                DetailGroupIdentity destinationGroup;
                // The group is absent from destination by GUID: it either clashes by name with
                // another destination group or must be created there.
                if (!destinationGroupsById.TryGetValue(item.GroupId, out destinationGroup))
                {
                    DetailGroupIdentity nameMatch = null;
                    if (sourceGroup != null && !string.IsNullOrWhiteSpace(sourceGroup.Name))
                    {
                        destinationGroupsByName.TryGetValue(Normalize(sourceGroup.Name), out nameMatch);
                    }
                    // A name-clash message replaces any code-clash message set above, so each item
                    // carries at most one message.
                    if (nameMatch != null && nameMatch.Id != item.GroupId)
                    {
                        conflict = true;
                        message = "گروه تفصیلی «" + sourceGroup.Name + "» در مقصد با GUID دیگری وجود دارد. ابتدا تعارض گروه را در مقصد برطرف کنید.";
                    }
                    else if (!plan.RequiredDetailGroupIds.Contains(item.GroupId))
                    {
                        // The Contains check keeps each group ID once, even when many sub-details
                        // share the group.
                        plan.RequiredDetailGroupIds.Add(item.GroupId);
                    }
                }
                else if (sourceGroup != null && destinationGroup.GroupTypeCode != sourceGroup.GroupTypeCode)
                {
                    // The group exists on both sides by GUID: only the type code is compared, and
                    // names may differ.
                    conflict = true;
                    message = "نوع گروه تفصیلی «" + sourceGroup.Name + "» در مبدأ و مقصد متفاوت است. ابتدا گروه تفصیلی را در مقصد اصلاح/همگام کنید.";
                }

                var dependencyItem = new ManualDocumentDependencyItem
                {
                    DependencyType = ManualDocumentDependencyType.SubDetail,
                    EntityId = item.Id,
                    GroupId = item.GroupId,
                    GroupTypeCode = item.GroupTypeCode,
                    Code = item.Code,
                    Name = item.Name,
                    GroupName = item.GroupName,
                    HasConflict = conflict,
                    ConflictMessage = message
                };
                // Only non-empty messages go to the plan, but every missing sub-detail becomes an
                // item, conflicting or not.
                if (conflict && !string.IsNullOrWhiteSpace(message))
                {
                    plan.ConflictMessages.Add(message);
                }
                plan.MissingItems.Add(dependencyItem);
            }

            // A referenced sub-detail GUID not returned from source is reported as a message only.
            var found = new HashSet<Guid>(sourceItems.Select(x => x.Id));
            foreach (var id in subDetailIds.Where(x => !found.Contains(x)))
            {
                plan.ConflictMessages.Add("تفصیلی مورد استفاده در سند با GUID «" + id + "» در tblSubDetailGroup مبدأ پیدا نشد.");
            }
        }

        /// <summary>
        /// Reads GAccID, AccCode and AccName from tblCoding. A null ids argument means every row;
        /// otherwise only those IDs are read.
        /// </summary>
        private List<CodingIdentity> ReadCodingIdentities(ConnectionProfile profile, ICollection<Guid> ids)
        {
            var connectionString = connectionService.BuildConnectionString(profile);
            using (var connection = new SqlConnection(connectionString))
            {
                connection.Open();
                EnsureTable(connection, "tblCoding");
                var columns = ReadColumnNames(connection, "tblCoding");
                RequireColumn(columns, "GAccID", "tblCoding");
                RequireColumn(columns, "AccCode", "tblCoding");
                // AccName is optional; N'' keeps the same result columns when it is absent.
                var nameSelect = columns.Contains("AccName") ? "CONVERT(nvarchar(500), AccName)" : "N''";
                var sql = "SELECT GAccID, CONVERT(nvarchar(100), AccCode) AS AccCode, " + nameSelect + " AS AccName FROM dbo.tblCoding";
                return ReadCodingIdentityQuery(connection, sql, ids);
            }
        }

        /// <summary>
        /// Batches of 900 keep each IN list well under SQL Server's limit of 2,100 parameters per
        /// command. Example: 2,000 IDs run as 900, 900 and 200. The WHERE clause is appended here,
        /// so baseSql must not contain one.
        /// </summary>
        private static List<CodingIdentity> ReadCodingIdentityQuery(SqlConnection connection, string baseSql, ICollection<Guid> ids)
        {
            var result = new List<CodingIdentity>();
            if (ids == null)
            {
                using (var command = new SqlCommand(baseSql, connection))
                using (var reader = command.ExecuteReader())
                {
                    ReadCodingIdentityRows(reader, result);
                }
                return result;
            }

            foreach (var batch in Batch(ids, 900))
            {
                using (var command = connection.CreateCommand())
                {
                    // Parameters are named @a0, @a1 and so on, and the numbering restarts with
                    // each batch because each batch has its own command.
                    var names = AddGuidParameters(command, batch, "@a");
                    command.CommandText = baseSql + " WHERE GAccID IN (" + string.Join(",", names) + ")";
                    using (var reader = command.ExecuteReader())
                    {
                        ReadCodingIdentityRows(reader, result);
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Rows with an unparsable or empty GAccID are skipped; DBNull codes and names become empty
        /// strings through Convert.ToString.
        /// </summary>
        private static void ReadCodingIdentityRows(SqlDataReader reader, IList<CodingIdentity> result)
        {
            while (reader.Read())
            {
                Guid id;
                if (!Guid.TryParse(Convert.ToString(reader["GAccID"]), out id) || id == Guid.Empty)
                {
                    continue;
                }
                result.Add(new CodingIdentity
                {
                    Id = id,
                    Code = Convert.ToString(reader["AccCode"]),
                    Name = Convert.ToString(reader["AccName"])
                });
            }
        }

        /// <summary>
        /// Reads sub-details with their group's name and GroupTypeCode. The LEFT JOIN keeps
        /// sub-details whose group row is missing, and gives them an empty group name and a type
        /// code of 0.
        /// </summary>
        private List<SubDetailIdentity> ReadSubDetailIdentities(ConnectionProfile profile, ICollection<Guid> ids)
        {
            var connectionString = connectionService.BuildConnectionString(profile);
            using (var connection = new SqlConnection(connectionString))
            {
                connection.Open();
                EnsureTable(connection, "tblSubDetailGroup");
                EnsureTable(connection, "tblDetailGroup");
                var baseSql = @"
SELECT S.GSubDetailID, S.GDetailID, CONVERT(nvarchar(100), S.SubDetailCode) AS SubDetailCode,
       CONVERT(nvarchar(500), S.SubDetailName) AS SubDetailName,
       CONVERT(nvarchar(500), D.DetailName) AS DetailName,
       ISNULL(D.GroupTypeCode, 0) AS GroupTypeCode
FROM dbo.tblSubDetailGroup AS S
LEFT JOIN dbo.tblDetailGroup AS D ON D.GDetailID = S.GDetailID";
                var result = new List<SubDetailIdentity>();
                if (ids == null)
                {
                    using (var command = new SqlCommand(baseSql, connection))
                    using (var reader = command.ExecuteReader())
                    {
                        ReadSubDetailRows(reader, result);
                    }
                    return result;
                }
                // Same batching as ReadCodingIdentityQuery, with parameters named @s0, @s1 and so
                // on.
                foreach (var batch in Batch(ids, 900))
                {
                    using (var command = connection.CreateCommand())
                    {
                        var names = AddGuidParameters(command, batch, "@s");
                        command.CommandText = baseSql + " WHERE S.GSubDetailID IN (" + string.Join(",", names) + ")";
                        using (var reader = command.ExecuteReader())
                        {
                            ReadSubDetailRows(reader, result);
                        }
                    }
                }
                return result;
            }
        }

        /// <summary>
        /// A GDetailID that fails to parse leaves GroupId as Guid.Empty instead of skipping the
        /// row, so such a sub-detail is still checked under the empty group.
        /// </summary>
        private static void ReadSubDetailRows(SqlDataReader reader, IList<SubDetailIdentity> result)
        {
            while (reader.Read())
            {
                Guid id;
                if (!Guid.TryParse(Convert.ToString(reader["GSubDetailID"]), out id) || id == Guid.Empty)
                {
                    continue;
                }
                Guid groupId;
                Guid.TryParse(Convert.ToString(reader["GDetailID"]), out groupId);
                result.Add(new SubDetailIdentity
                {
                    Id = id,
                    GroupId = groupId,
                    Code = Convert.ToString(reader["SubDetailCode"]),
                    Name = Convert.ToString(reader["SubDetailName"]),
                    GroupName = Convert.ToString(reader["DetailName"]),
                    GroupTypeCode = Convert.ToInt32(reader["GroupTypeCode"] == DBNull.Value ? 0 : reader["GroupTypeCode"], CultureInfo.InvariantCulture)
                });
            }
        }

        /// <summary>
        /// Reads every detail group with its name and type code, reading a NULL type code as 0;
        /// rows with an unusable GDetailID are skipped.
        /// </summary>
        private List<DetailGroupIdentity> ReadDetailGroupIdentities(ConnectionProfile profile)
        {
            var connectionString = connectionService.BuildConnectionString(profile);
            using (var connection = new SqlConnection(connectionString))
            {
                connection.Open();
                EnsureTable(connection, "tblDetailGroup");
                var result = new List<DetailGroupIdentity>();
                using (var command = new SqlCommand("SELECT GDetailID, CONVERT(nvarchar(500), DetailName) AS DetailName, ISNULL(GroupTypeCode,0) AS GroupTypeCode FROM dbo.tblDetailGroup", connection))
                using (var reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        Guid id;
                        if (!Guid.TryParse(Convert.ToString(reader["GDetailID"]), out id) || id == Guid.Empty)
                        {
                            continue;
                        }
                        result.Add(new DetailGroupIdentity
                        {
                            Id = id,
                            Name = Convert.ToString(reader["DetailName"]),
                            GroupTypeCode = Convert.ToInt32(reader["GroupTypeCode"] == DBNull.Value ? 0 : reader["GroupTypeCode"], CultureInfo.InvariantCulture)
                        });
                    }
                }
                return result;
            }
        }
        private DataTable ReadSelectedManualMasters(ConnectionProfile profile, IList<Guid> ids, int financialYear)
        {
            var dataTable = new DataTable();
            var connectionString = connectionService.BuildConnectionString(profile);
            using (var connection = new SqlConnection(connectionString))
            {
                connection.Open();
                EnsureTable(connection, "tblSanad");
                foreach (var batch in Batch(ids, 800))
                {
                    using (var command = connection.CreateCommand())
                    {
                        var names = AddGuidParameters(command, batch, "@d");
                        command.CommandText = "SELECT * FROM dbo.tblSanad WHERE GSanadID IN (" + string.Join(",", names) + ") AND OperKind=@OperKind AND FinancialYear=@FinancialYear";
                        command.Parameters.Add("@OperKind", SqlDbType.Int).Value = ManualOperKind;
                        command.Parameters.Add("@FinancialYear", SqlDbType.Int).Value = financialYear;
                        using (var adapter = new SqlDataAdapter(command))
                        {
                            adapter.Fill(dataTable);
                        }
                    }
                }
            }
            return dataTable;
        }

        /// <summary>
        /// Loads every column of every tblSanadrad row for the given documents, so later inserts
        /// can copy any column that destination also has. A null or empty ids list returns an empty
        /// table without connecting.
        /// </summary>
        private DataTable ReadDocumentDetails(ConnectionProfile profile, IList<Guid> ids)
        {
            var dataTable = new DataTable();
            if (ids == null || ids.Count == 0) return dataTable;
            var connectionString = connectionService.BuildConnectionString(profile);
            using (var connection = new SqlConnection(connectionString))
            {
                connection.Open();
                EnsureTable(connection, "tblSanadrad");
                foreach (var batch in Batch(ids, 800))
                {
                    using (var command = connection.CreateCommand())
                    {
                        var names = AddGuidParameters(command, batch, "@r");
                        command.CommandText = "SELECT * FROM dbo.tblSanadrad WHERE GSanadID IN (" + string.Join(",", names) + ")";
                        using (var adapter = new SqlDataAdapter(command))
                        {
                            adapter.Fill(dataTable);
                        }
                    }
                }
            }
            return dataTable;
        }

        /// <summary>
        /// Asks SqlServer2008Compatibility.GetNextInt64 for the next SanadNo among tblSanad rows of
        /// the given FinancialYear; the caller formats the value and increments it for each
        /// document.
        /// </summary>
        private static long GetNextSanadNo(SqlConnection connection, SqlTransaction transaction, int financialYear)
        {
            return SqlServer2008Compatibility.GetNextInt64(
                connection,
                transaction,
                "tblSanad",
                "SanadNo",
                "FinancialYear=@FinancialYear",
                new SqlParameter("@FinancialYear", SqlDbType.Int) { Value = financialYear });
        }

        /// <summary>
        /// UPDLOCK with HOLDLOCK keeps the lock on the checked key or range until the transaction
        /// ends, so a concurrent insert of the same GSanadID has to wait.
        /// </summary>
        private static bool DocumentExists(SqlConnection connection, SqlTransaction transaction, Guid documentId)
        {
            using (var command = connection.CreateCommand())
            {
                command.Transaction = transaction;
                command.CommandText = "SELECT TOP 1 1 FROM dbo.tblSanad WITH (UPDLOCK,HOLDLOCK) WHERE GSanadID=@GSanadID";
                command.Parameters.Add("@GSanadID", SqlDbType.UniqueIdentifier).Value = documentId;
                return command.ExecuteScalar() != null;
            }
        }

        /// <summary>
        /// Pads to six digits for values from 0 to 999999, and otherwise writes the plain number.
        /// Example: 42 becomes 000042, while 1234567 and -3 stay as they are.
        /// </summary>
        private static string FormatSanadNo(long number)
        {
            return number >= 0L && number <= 999999L
                ? number.ToString("D6", CultureInfo.InvariantCulture)
                : number.ToString(CultureInfo.InvariantCulture);
        }


        /// <summary>
        /// Builds and runs one parameterized INSERT over the write columns. Each column's value
        /// comes from the first of these that applies: an override, then destinationCompanyId for
        /// CompanyID, then the global ID for GCompanyID when one is given, then the source column
        /// of the same name, else DBNull.
        /// </summary>
        private static void InsertGenericRow(
            SqlConnection connection,
            SqlTransaction transaction,
            string tableName,
            DataRow sourceRow,
            IList<TableColumn> writeColumns,
            int destinationCompanyId,
            Guid? destinationGlobalCompanyId,
            IDictionary<string, object> overrides)
        {
            using (var command = connection.CreateCommand())
            {
                command.Transaction = transaction;
                var columnSql = new List<string>();
                var valueSql = new List<string>();
                var parameterIndex = 0;
                foreach (var column in writeColumns)
                {
                    var parameterName = "@p" + parameterIndex++.ToString();
                    columnSql.Add("[" + EscapeIdentifier(column.Name) + "]");
                    valueSql.Add(parameterName);
                    object value;
                    // Nothing else happens in this branch, because TryGetValue has already put the
                    // override into value.
                    if (overrides != null && overrides.TryGetValue(column.Name, out value))
                    {
                    }
                    else if (string.Equals(column.Name, "CompanyID", StringComparison.OrdinalIgnoreCase))
                    {
                        value = destinationCompanyId;
                    }
                    else if (string.Equals(column.Name, "GCompanyID", StringComparison.OrdinalIgnoreCase) && destinationGlobalCompanyId.HasValue)
                    {
                        value = destinationGlobalCompanyId.Value;
                    }
                    else
                    {
                        // The name match is case-insensitive, so source and destination column
                        // names may differ in case only.
                        var sourceColumn = FindColumn(sourceRow.Table.Columns, column.Name);
                        value = sourceColumn == null ? DBNull.Value : sourceRow[sourceColumn];
                    }
                    // Types not listed in MapSqlType are sent as Variant, and a null value becomes
                    // DBNull.
                    var parameter = command.Parameters.Add(parameterName, MapSqlType(column.TypeName));
                    parameter.Value = value ?? DBNull.Value;
                }
                // Column and table names are bracketed and escaped; values are sent as parameters
                // only.
                command.CommandText = "INSERT INTO dbo.[" + EscapeIdentifier(tableName) + "] (" + string.Join(",", columnSql) + ") VALUES (" + string.Join(",", valueSql) + ")";
                command.CommandTimeout = 120;
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Picks the destination columns the INSERT will set. It skips identity, computed,
        /// generated, timestamp and rowversion columns, then keeps those with a source column of
        /// the same name, an override, CompanyID, or GCompanyID when a global ID is given. The
        /// result follows destination column order.
        /// </summary>
        private static List<TableColumn> BuildWriteColumns(
            IList<TableColumn> destinationColumns,
            DataColumnCollection sourceColumns,
            Guid? destinationGlobalCompanyId,
            IEnumerable<string> overrideColumns)
        {
            var overrideSet = new HashSet<string>(overrideColumns ?? new string[0], StringComparer.OrdinalIgnoreCase);
            var result = new List<TableColumn>();
            foreach (var destinationColumn in destinationColumns)
            {
                if (destinationColumn.IsIdentity || destinationColumn.IsComputed) continue;
                if (destinationColumn.IsGenerated) continue;
                if (string.Equals(destinationColumn.TypeName, "timestamp", StringComparison.OrdinalIgnoreCase)
                    || string.Equals(destinationColumn.TypeName, "rowversion", StringComparison.OrdinalIgnoreCase)) continue;
                var hasSource = FindColumn(sourceColumns, destinationColumn.Name) != null;
                if (hasSource || overrideSet.Contains(destinationColumn.Name)
                    || string.Equals(destinationColumn.Name, "CompanyID", StringComparison.OrdinalIgnoreCase)
                    || (string.Equals(destinationColumn.Name, "GCompanyID", StringComparison.OrdinalIgnoreCase) && destinationGlobalCompanyId.HasValue))
                {
                    result.Add(destinationColumn);
                }
            }
            return result;
        }

        /// <summary>
        /// Throws for the first destination column that must be written (not nullable, no default,
        /// and not identity, computed, generated or rowversion) yet has no source column, override
        /// or company value. Example: a NOT NULL column without a default that source lacks stops
        /// the transfer before any insert.
        /// </summary>
        private static void ValidateDestinationColumns(
            string tableName,
            IList<TableColumn> destinationColumns,
            DataColumnCollection sourceColumns,
            Guid? destinationGlobalCompanyId,
            IEnumerable<string> overrideColumns)
        {
            var overrideSet = new HashSet<string>(overrideColumns ?? new string[0], StringComparer.OrdinalIgnoreCase);
            foreach (var column in destinationColumns)
            {
                if (column.IsIdentity || column.IsComputed || column.IsGenerated || column.IsNullable || column.HasDefault) continue;
                if (string.Equals(column.TypeName, "timestamp", StringComparison.OrdinalIgnoreCase)
                    || string.Equals(column.TypeName, "rowversion", StringComparison.OrdinalIgnoreCase)) continue;
                if (FindColumn(sourceColumns, column.Name) != null || overrideSet.Contains(column.Name)) continue;
                if (string.Equals(column.Name, "CompanyID", StringComparison.OrdinalIgnoreCase)) continue;
                if (string.Equals(column.Name, "GCompanyID", StringComparison.OrdinalIgnoreCase) && destinationGlobalCompanyId.HasValue) continue;
                throw new InvalidOperationException("ستون اجباری «" + column.Name + "» در " + tableName + " مقصد وجود دارد ولی از مبدأ قابل تأمین نیست. انتقال برای جلوگیری از ثبت ناقص متوقف شد.");
            }
        }

        /// <summary>
        /// Reads column metadata for dbo.tableName in column_id order. The generated flag comes
        /// from an SQL expression that SqlServerMetadataCompatibility supplies for alias C. An
        /// unknown table yields an empty list, because OBJECT_ID returns NULL and no sys.columns
        /// row matches.
        /// </summary>
        private static List<TableColumn> ReadTableColumns(SqlConnection connection, string tableName)
        {
            var generatedSql = SqlServerMetadataCompatibility.GetIsGeneratedSql(connection, null, "C");
            var sql = @"
SELECT C.name AS ColumnName, T.name AS TypeName, C.is_nullable, C.is_identity, C.is_computed,
       CASE WHEN C.default_object_id = 0 THEN 0 ELSE 1 END AS HasDefault,
       " + generatedSql + @" AS IsGenerated
FROM sys.columns C
INNER JOIN sys.types T ON C.user_type_id = T.user_type_id
WHERE C.object_id = OBJECT_ID(@TableName)
ORDER BY C.column_id;";
            var result = new List<TableColumn>();
            using (var command = new SqlCommand(sql, connection))
            {
                command.Parameters.Add("@TableName", SqlDbType.NVarChar, 300).Value = "dbo." + tableName;
                using (var reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        result.Add(new TableColumn
                        {
                            Name = Convert.ToString(reader["ColumnName"]),
                            TypeName = Convert.ToString(reader["TypeName"]),
                            IsNullable = Convert.ToBoolean(reader["is_nullable"]),
                            IsIdentity = Convert.ToBoolean(reader["is_identity"]),
                            IsComputed = Convert.ToBoolean(reader["is_computed"]),
                            HasDefault = Convert.ToInt32(reader["HasDefault"], CultureInfo.InvariantCulture) != 0,
                            IsGenerated = Convert.ToInt32(reader["IsGenerated"], CultureInfo.InvariantCulture) != 0
                        });
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Returns the column names of dbo.tableName, compared case-insensitively; the set is empty
        /// when the table does not exist.
        /// </summary>
        private static HashSet<string> ReadColumnNames(SqlConnection connection, string tableName)
        {
            var result = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            using (var command = new SqlCommand("SELECT name FROM sys.columns WHERE object_id=OBJECT_ID(@t)", connection))
            {
                command.Parameters.Add("@t", SqlDbType.NVarChar, 300).Value = "dbo." + tableName;
                using (var reader = command.ExecuteReader()) while (reader.Read()) result.Add(Convert.ToString(reader[0]));
            }
            return result;
        }

        /// <summary>
        /// OBJECT_ID with type 'U' gives NULL unless a user table of that name exists in dbo, and
        /// that NULL arrives as DBNull.
        /// </summary>
        private static void EnsureTable(SqlConnection connection, string tableName)
        {
            using (var command = new SqlCommand("SELECT OBJECT_ID(@t,'U')", connection))
            {
                command.Parameters.Add("@t", SqlDbType.NVarChar, 300).Value = "dbo." + tableName;
                var value = command.ExecuteScalar();
                if (value == null || value == DBNull.Value) throw new InvalidOperationException("جدول dbo." + tableName + " در دیتابیس پیدا نشد.");
            }
        }

        private static void RequireColumn(ISet<string> columns, string columnName, string tableName)
        {
            if (!columns.Contains(columnName)) throw new InvalidOperationException("ستون " + columnName + " در " + tableName + " پیدا نشد.");
        }

        private static HashSet<Guid> CollectGuids(DataTable table, string columnName)
        {
            var result = new HashSet<Guid>();
            AddGuids(result, table, columnName);
            return result;
        }

        /// <summary>
        /// Adds every non-empty GUID found in the column; a missing column adds nothing, and values
        /// that do not parse are skipped.
        /// </summary>
        private static void AddGuids(HashSet<Guid> target, DataTable table, string columnName)
        {
            var column = FindColumn(table.Columns, columnName);
            if (column == null) return;
            foreach (DataRow row in table.Rows)
            {
                Guid value;
                if (Guid.TryParse(Convert.ToString(row[column]), out value) && value != Guid.Empty) target.Add(value);
            }
        }

        /// <summary>
        /// Unlike AddGuids, this throws for a missing column or for a null, unparsable or empty
        /// value, because a row without its document GUID cannot be grouped or checked.
        /// </summary>
        private static Guid GetGuid(DataRow row, string columnName)
        {
            var column = FindColumn(row.Table.Columns, columnName);
            Guid value;
            if (column == null || !Guid.TryParse(Convert.ToString(row[column]), out value) || value == Guid.Empty)
            {
                throw new InvalidOperationException("GUID معتبر برای ستون " + columnName + " پیدا نشد.");
            }
            return value;
        }

        /// <summary>
        /// Returns 0 for a blank column name, a missing column, DBNull or text that does not parse,
        /// so such rows sort as 0 in TransferSelected.
        /// </summary>
        private static long GetLong(DataRow row, string columnName)
        {
            if (string.IsNullOrWhiteSpace(columnName)) return 0L;
            var column = FindColumn(row.Table.Columns, columnName);
            if (column == null || row[column] == DBNull.Value) return 0L;
            long value;
            return long.TryParse(Convert.ToString(row[column], CultureInfo.InvariantCulture), NumberStyles.Any, CultureInfo.InvariantCulture, out value) ? value : 0L;
        }

        private static DataColumn FindColumn(DataColumnCollection columns, string name)
        {
            foreach (DataColumn column in columns)
                if (string.Equals(column.ColumnName, name, StringComparison.OrdinalIgnoreCase)) return column;
            return null;
        }

        /// <summary>
        /// Returns the first candidate present, compared case-insensitively, or null when none is.
        /// Callers test the result with IsNullOrWhiteSpace, so this null and the other overload's
        /// empty string both mean not found.
        /// </summary>
        private static string FindFirstColumn(IEnumerable<string> columns, params string[] candidates)
        {
            var set = new HashSet<string>(columns ?? Enumerable.Empty<string>(), StringComparer.OrdinalIgnoreCase);
            return candidates.FirstOrDefault(set.Contains);
        }

        private static string FindFirstColumn(DataColumnCollection columns, params string[] candidates)
        {
            foreach (var candidate in candidates) if (FindColumn(columns, candidate) != null) return candidate;
            return string.Empty;
        }

        /// <summary>
        /// Removes Guid.Empty and duplicate IDs, then throws with emptyMessage when nothing is
        /// left.
        /// </summary>
        private static List<Guid> NormalizeIds(IEnumerable<Guid> ids, string emptyMessage)
        {
            var result = ids == null ? new List<Guid>() : ids.Where(x => x != Guid.Empty).Distinct().ToList();
            if (result.Count == 0) throw new InvalidOperationException(emptyMessage);
            return result;
        }

        /// <summary>
        /// Splits the distinct IDs into lists of at most size items. Example: 1,700 IDs with size
        /// 800 give 800, 800 and 100. No IDs give no batches, so callers run no query.
        /// </summary>
        private static List<List<Guid>> Batch(IEnumerable<Guid> ids, int size)
        {
            var values = ids == null ? new List<Guid>() : ids.Distinct().ToList();
            var result = new List<List<Guid>>();
            for (var offset = 0; offset < values.Count; offset += size) result.Add(values.Skip(offset).Take(size).ToList());
            return result;
        }

        private static List<string> AddGuidParameters(SqlCommand command, IList<Guid> ids, string prefix)
        {
            var names = new List<string>();
            for (var i = 0; i < ids.Count; i++)
            {
                var name = prefix + i.ToString();
                command.Parameters.Add(name, SqlDbType.UniqueIdentifier).Value = ids[i];
                names.Add(name);
            }
            return names;
        }

        /// <summary>
        /// Example: group G and code ' A1 ' give G in hyphenated form, then '|', then 'A1'; the
        /// dictionary using these keys compares them case-insensitively.
        /// </summary>
        private static string BuildSubDetailBusinessKey(Guid groupId, string code)
        {
            return groupId.ToString("D") + "|" + Normalize(code);
        }

        /// <summary>
        /// Only trims; case is handled by the comparers that use these keys. Null becomes an empty
        /// string.
        /// </summary>
        private static string Normalize(string value)
        {
            return (value ?? string.Empty).Trim();
        }

        /// <summary>
        /// Doubles each closing bracket so a name stays inside its square-bracket quotes, for
        /// example a]b becomes a]]b.
        /// </summary>
        private static string EscapeIdentifier(string value) { return (value ?? string.Empty).Replace("]", "]]"); }

        /// <summary>
        /// Maps a destination type name, compared case-insensitively, to a SqlDbType; numeric
        /// shares Decimal, and any name not listed falls back to Variant.
        /// </summary>
        private static SqlDbType MapSqlType(string typeName)
        {
            switch ((typeName ?? string.Empty).ToLowerInvariant())
            {
                case "bigint": return SqlDbType.BigInt;
                case "binary": return SqlDbType.Binary;
                case "bit": return SqlDbType.Bit;
                case "char": return SqlDbType.Char;
                case "date": return SqlDbType.Date;
                case "datetime": return SqlDbType.DateTime;
                case "datetime2": return SqlDbType.DateTime2;
                case "datetimeoffset": return SqlDbType.DateTimeOffset;
                case "decimal": return SqlDbType.Decimal;
                case "float": return SqlDbType.Float;
                case "image": return SqlDbType.Image;
                case "int": return SqlDbType.Int;
                case "money": return SqlDbType.Money;
                case "nchar": return SqlDbType.NChar;
                case "ntext": return SqlDbType.NText;
                case "numeric": return SqlDbType.Decimal;
                case "nvarchar": return SqlDbType.NVarChar;
                case "real": return SqlDbType.Real;
                case "smalldatetime": return SqlDbType.SmallDateTime;
                case "smallint": return SqlDbType.SmallInt;
                case "smallmoney": return SqlDbType.SmallMoney;
                case "text": return SqlDbType.Text;
                case "time": return SqlDbType.Time;
                case "tinyint": return SqlDbType.TinyInt;
                case "uniqueidentifier": return SqlDbType.UniqueIdentifier;
                case "varbinary": return SqlDbType.VarBinary;
                case "varchar": return SqlDbType.VarChar;
                case "xml": return SqlDbType.Xml;
                default: return SqlDbType.Variant;
            }
        }

        /// <summary>
        /// Both profiles must be non-null and pass their own Validate, and a source and destination
        /// that point to the same database are refused.
        /// </summary>
        private static void ValidateProfiles(ConnectionProfile sourceProfile, ConnectionProfile destinationProfile)
        {
            if (sourceProfile == null) throw new ArgumentNullException("sourceProfile");
            if (destinationProfile == null) throw new ArgumentNullException("destinationProfile");
            sourceProfile.Validate();
            destinationProfile.Validate();
            if (sourceProfile.PointsToSameDatabase(destinationProfile)) throw new InvalidOperationException("دیتابیس مبدأ و مقصد یکسان هستند.");
        }

        /// <summary>
        /// Only positive years pass; side is a label placed into the error message.
        /// </summary>
        private static void ValidateFinancialYear(int financialYear, string side)
        {
            if (financialYear <= 0) throw new InvalidOperationException("سال مالی " + side + " معتبر نیست.");
        }

        private sealed class CodingIdentity { public Guid Id { get; set; } public string Code { get; set; } public string Name { get; set; } }
        private sealed class SubDetailIdentity { public Guid Id { get; set; } public Guid GroupId { get; set; } public string Code { get; set; } public string Name { get; set; } public string GroupName { get; set; } public int GroupTypeCode { get; set; } }
        private sealed class DetailGroupIdentity { public Guid Id { get; set; } public string Name { get; set; } public int GroupTypeCode { get; set; } }
        /// <summary>
        /// Metadata for one destination column as read by ReadTableColumns; BuildWriteColumns and
        /// ValidateDestinationColumns decide from these flags which columns to write or require.
        /// </summary>
        private sealed class TableColumn { public string Name { get; set; } public string TypeName { get; set; } public bool IsNullable { get; set; } public bool IsIdentity { get; set; } public bool IsComputed { get; set; } public bool HasDefault { get; set; } public bool IsGenerated { get; set; } }
    }
}
