/*
 * Compares and copies sales master records (services, sale elements or branches) from a source SQL
 * Server database to a destination one, matching rows by a GUID column. LoadComparison reads every
 * row of the kind's table on both sides, builds a signature string per row, and classifies each
 * source item against the destination by GUID and by trimmed code. TransferSelected reruns that
 * comparison, rejects conflicts, and first pushes accounting dependencies through the coding and
 * accounting services in their own calls. It then upserts service groups (parents first) and the
 * chosen rows inside one destination transaction. Columns are copied by name, with company columns
 * replaced by destination values, and inserted, updated and dependency counts are gathered in the
 * result.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using System.Linq;
using System.Text;
using GalleLio.Core;

namespace GalleLio.Data
{
    public sealed class SalesMasterDataService
    {
        /// <summary>
        /// Builds connection strings from profiles; the two services below carry out the coding and
        /// sub-detail transfers that run before the sales rows are written.
        /// </summary>
        private readonly SqlServerConnectionService connectionService = new SqlServerConnectionService();
        private readonly AccountingCodingTransferService codingService = new AccountingCodingTransferService();
        private readonly AccountingMasterDataService accountingMasterService = new AccountingMasterDataService();
        /// <summary>
        /// Both sides are read fully and classified before sorting, so each source item's status
        /// already reflects the destination when the lists are ordered by code, then name, ignoring
        /// case under the current culture.
        /// </summary>
        public SalesMasterComparisonResult LoadComparison(ConnectionProfile sourceProfile, ConnectionProfile destinationProfile, SalesMasterKind kind)
        {
            // Throws before any connection is opened if either profile is null, invalid, or both
            // point at the same database.
            ValidateProfiles(sourceProfile, destinationProfile);
            var source = ReadItems(sourceProfile, kind);
            var destination = ReadItems(destinationProfile, kind);
            ApplyComparison(source, destination);

            var result = new SalesMasterComparisonResult();
            result.SourceItems.AddRange(source.OrderBy(x => x.Code, StringComparer.CurrentCultureIgnoreCase).ThenBy(x => x.Name, StringComparer.CurrentCultureIgnoreCase));
            result.DestinationItems.AddRange(destination.OrderBy(x => x.Code, StringComparer.CurrentCultureIgnoreCase).ThenBy(x => x.Name, StringComparer.CurrentCultureIgnoreCase));
            return result;
        }
        public SalesMasterTransferResult TransferSelected(ConnectionProfile sourceProfile, ConnectionProfile destinationProfile, SalesMasterKind kind,
            IEnumerable<Guid> selectedIds, int destinationCompanyId, Guid? destinationGlobalCompanyId)
        {
            ValidateProfiles(sourceProfile, destinationProfile);
            // Duplicate ids collapse and Guid.Empty is dropped, so a selection of only empty GUIDs
            // counts as nothing selected.
            var requestedIds = new HashSet<Guid>((selectedIds ?? Enumerable.Empty<Guid>()).Where(x => x != Guid.Empty));
            if (requestedIds.Count == 0) throw new InvalidOperationException("هیچ رکوردی برای انتقال انتخاب نشده است.");

            // The comparison is recomputed here rather than trusted from the caller, so statuses
            // reflect the databases at the moment of transfer.
            var comparison = LoadComparison(sourceProfile, destinationProfile, kind);
            var selected = comparison.SourceItems.Where(x => requestedIds.Contains(x.GlobalId)).ToList();
            // Any difference between found and requested counts aborts the whole transfer; an id
            // absent from the source is one case that produces it.
            if (selected.Count != requestedIds.Count) throw new InvalidOperationException("بعضی از رکوردهای انتخاب‌شده در مبدأ پیدا نشدند. اطلاعات را Refresh کنید.");
            var conflict = selected.FirstOrDefault(x => x.ComparisonStatus == MasterDataComparisonStatus.Conflict);
            // A single conflicting item stops the transfer before anything is written, and its own
            // message is used when it has one.
            if (conflict != null) throw new InvalidOperationException(string.IsNullOrWhiteSpace(conflict.ConflictMessage) ? "یکی از رکوردهای انتخاب‌شده تعارض دارد." : conflict.ConflictMessage);

            var result = new SalesMasterTransferResult { RequestedCount = selected.Count };
            // Items that already match are counted here but never rewritten; only new and
            // differing items go on to be written.
            result.ExistingSameCount = selected.Count(x => x.ComparisonStatus == MasterDataComparisonStatus.ExistsSame);
            var toWrite = selected.Where(x => x.ComparisonStatus == MasterDataComparisonStatus.ReadyToTransfer || x.ComparisonStatus == MasterDataComparisonStatus.ExistsDifferent).ToList();
            // When every selected item already matches, no dependency transfer and no connection
            // is opened.
            if (toWrite.Count == 0) return result;

            // These dependency transfers run through separate calls that take profiles, not the
            // transaction below, so a rollback there does not cover them.
            EnsureAccountingDependencies(sourceProfile, destinationProfile, kind, toWrite.Select(x => x.GlobalId), destinationCompanyId, destinationGlobalCompanyId, result);

            var sourceConnectionString = connectionService.BuildConnectionString(sourceProfile);
            var destinationConnectionString = connectionService.BuildConnectionString(destinationProfile);
            using (var sourceConnection = new SqlConnection(sourceConnectionString))
            using (var destinationConnection = new SqlConnection(destinationConnectionString))
            {
                sourceConnection.Open();
                destinationConnection.Open();
                // Only the destination writes are transactional; source reads pass a null
                // transaction because the source connection never starts one.
                using (var tx = destinationConnection.BeginTransaction(IsolationLevel.ReadCommitted))
                {
                    try
                    {
                        // Shared across all items so a service group reached by several services
                        // is upserted once per transfer.
                        var processedGroups = new HashSet<Guid>();
                        foreach (var item in toWrite)
                        {
                            if (kind == SalesMasterKind.Service)
                            {
                                var service = ReadSingleRow(sourceConnection, null, "ServiceInfo", "GServiceID", item.GlobalId);
                                if (service == null) throw new InvalidOperationException("خدمت انتخاب‌شده در مبدأ پیدا نشد.");
                                var groupId = GetGuid(service, "SGroupID");
                                // The group chain is written before the service so the service's
                                // group reference already exists in the destination.
                                if (groupId != Guid.Empty) EnsureServiceGroup(sourceConnection, destinationConnection, tx, groupId, destinationCompanyId, destinationGlobalCompanyId, result, processedGroups);
                                UpsertByGuid(sourceConnection, destinationConnection, tx, "ServiceInfo", "GServiceID", item.GlobalId, destinationCompanyId, destinationGlobalCompanyId,
                                    new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase), result, item.ComparisonStatus);
                            }
                            else if (kind == SalesMasterKind.SaleElement)
                            {
                                UpsertByGuid(sourceConnection, destinationConnection, tx, "SaleElement", "GSaleElementsID", item.GlobalId, destinationCompanyId, destinationGlobalCompanyId,
                                    new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase), result, item.ComparisonStatus);
                            }
                            else
                            {
                                // Overrides win over source values in both insert and update; the
                                // SubDetailID entry is added only when the destination table has
                                // that column.
                                var overrides = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
                                if (ColumnExists(destinationConnection, tx, "Branches", "SubDetailID")) overrides["SubDetailID"] = DBNull.Value;
                                UpsertByGuid(sourceConnection, destinationConnection, tx, "Branches", "GBranchId", item.GlobalId, destinationCompanyId, destinationGlobalCompanyId,
                                    overrides, result, item.ComparisonStatus);
                            }
                        }
                        // Commit happens only after every item succeeded; any exception in the
                        // loop reaches the catch below.
                        tx.Commit();
                    }
                    catch
                    {
                        // A failure during rollback is swallowed so that the original exception,
                        // not the rollback error, is the one rethrown.
                        try { tx.Rollback(); } catch { }
                        throw;
                    }
                }
            }
            return result;
        }
        /// <summary>
        /// Collects the GUIDs of accounts and sub-details that the selected rows depend on, then
        /// transfers them through the accounting services. For services the account columns come
        /// from the whole service group chain, while sub-details come from both the service rows
        /// and the chain; sale elements and branches read their own columns. Counts from both
        /// transfers are added to the dependency totals of the result.
        /// </summary>
        private void EnsureAccountingDependencies(ConnectionProfile sourceProfile, ConnectionProfile destinationProfile, SalesMasterKind kind,
            IEnumerable<Guid> selectedIds, int destinationCompanyId, Guid? destinationGlobalCompanyId, SalesMasterTransferResult result)
        {
            var codingIds = new HashSet<Guid>();
            var subDetailIds = new HashSet<Guid>();
            var sourceConnectionString = connectionService.BuildConnectionString(sourceProfile);
            using (var sourceConnection = new SqlConnection(sourceConnectionString))
            {
                sourceConnection.Open();
                if (kind == SalesMasterKind.Service)
                {
                    // ReadRowsByIds loads the whole table and filters in memory, so this reads all
                    // ServiceInfo rows regardless of how many were selected.
                    var services = ReadRowsByIds(sourceConnection, null, "ServiceInfo", "GServiceID", selectedIds);
                    AddGuids(subDetailIds, services, "GSubDetailID");
                    var groupIds = GetGuids(services, "SGroupID");
                    // The chain holds the selected groups plus every ancestor, so account and
                    // sub-detail references on parent groups are transferred too.
                    var chain = ReadServiceGroupChain(sourceConnection, groupIds);
                    foreach (var column in new[] { "RecivableAccID", "ForoshAccID", "DiscountAccID", "EzafatAccID", "BForoshAccID", "BTAccID", "TaxAccID", "VatAccID" })
                        AddGuids(codingIds, chain, column);
                    // Only columns whose data type is Guid and whose name contains this text are
                    // taken; a matching column stored as text is skipped.
                    AddGuidColumnsContaining(subDetailIds, chain, "Tafzil");
                }
                else if (kind == SalesMasterKind.SaleElement)
                {
                    var costs = ReadRowsByIds(sourceConnection, null, "SaleElement", "GSaleElementsID", selectedIds);
                    AddGuids(codingIds, costs, "GAccID");
                    AddGuids(subDetailIds, costs, "GSubDetailID4");
                    AddGuids(subDetailIds, costs, "GSubDetailID5");
                    AddGuids(subDetailIds, costs, "GSubDetailID6");
                }
                else
                {
                    var branches = ReadRowsByIds(sourceConnection, null, "Branches", "GBranchId", selectedIds);
                    AddGuids(subDetailIds, branches, "GSubDetailID");
                }
            }

            // The coding transfer is skipped entirely when no account GUID was found, rather than
            // called with an empty set.
            if (codingIds.Count > 0)
            {
                var codingResult = codingService.TransferSelected(sourceProfile, destinationProfile, codingIds, destinationCompanyId, destinationGlobalCompanyId);
                result.DependencyInsertedCount += codingResult.InsertedCount;
                result.DependencyUpdatedCount += codingResult.UpdatedCount;
            }
            if (subDetailIds.Count > 0)
            {
                var depResult = EnsureSubDetails(sourceProfile, destinationProfile, subDetailIds, destinationCompanyId, destinationGlobalCompanyId);
                // Related counts from the sub-detail transfer are folded into the same inserted
                // and updated totals as the main sub-detail counts.
                result.DependencyInsertedCount += depResult.InsertedCount + depResult.RelatedInsertedCount;
                result.DependencyUpdatedCount += depResult.UpdatedCount + depResult.RelatedUpdatedCount;
            }
        }
        /// <summary>
        /// Transfers sub-details by first finding each one's detail group in tblSubDetailGroup of
        /// the source, transferring those detail groups, then transferring the sub-details group by
        /// group. Empty GUIDs are removed first and an empty set returns a zero result without
        /// opening a connection. Results from every call are summed into one result.
        /// </summary>
        internal AccountingMasterTransferResult EnsureSubDetails(ConnectionProfile sourceProfile, ConnectionProfile destinationProfile,
            IEnumerable<Guid> subDetailIds, int destinationCompanyId, Guid? destinationGlobalCompanyId)
        {
            var ids = new HashSet<Guid>((subDetailIds ?? Enumerable.Empty<Guid>()).Where(x => x != Guid.Empty));
            var result = new AccountingMasterTransferResult();
            if (ids.Count == 0) return result;

            var sourceConnectionString = connectionService.BuildConnectionString(sourceProfile);
            var groupBySubDetail = new Dictionary<Guid, List<Guid>>();
            using (var sourceConnection = new SqlConnection(sourceConnectionString))
            {
                sourceConnection.Open();
                var sdg = ReadRowsByIds(sourceConnection, null, "tblSubDetailGroup", "GSubDetailID", ids);
                foreach (DataRow row in sdg.Rows)
                {
                    var detailId = GetGuid(row, "GDetailID");
                    var subDetailId = GetGuid(row, "GSubDetailID");
                    if (detailId == Guid.Empty || subDetailId == Guid.Empty) continue;
                    List<Guid> list;
                    // Groups are keyed by detail id, so sub-details sharing a detail row are sent
                    // in one TransferSubDetails call.
                    if (!groupBySubDetail.TryGetValue(detailId, out list)) { list = new List<Guid>(); groupBySubDetail[detailId] = list; }
                    list.Add(subDetailId);
                }
            }
            // The grouped total must equal the requested count exactly; for example 3 requested
            // ids with only 2 matching rows gives 2 and throws before any transfer starts.
            if (groupBySubDetail.Sum(x => x.Value.Count) != ids.Count) throw new InvalidOperationException("یکی از تفصیل‌های وابسته در tblSubDetailGroup مبدأ پیدا نشد.");

            // Detail groups are transferred before their sub-details so each sub-detail's group is
            // present in the destination first.
            var groupResult = accountingMasterService.TransferDetailGroups(sourceProfile, destinationProfile, groupBySubDetail.Keys, destinationCompanyId, destinationGlobalCompanyId);
            Accumulate(result, groupResult);
            foreach (var pair in groupBySubDetail)
            {
                var itemResult = accountingMasterService.TransferSubDetails(sourceProfile, destinationProfile, pair.Key, pair.Value, destinationCompanyId, destinationGlobalCompanyId);
                Accumulate(result, itemResult);
            }
            return result;
        }
        /// <summary>
        /// Adds every counter of source into target; a null source leaves target unchanged.
        /// </summary>
        private static void Accumulate(AccountingMasterTransferResult target, AccountingMasterTransferResult source)
        {
            if (source == null) return;
            target.RequestedCount += source.RequestedCount;
            target.InsertedCount += source.InsertedCount;
            target.UpdatedCount += source.UpdatedCount;
            target.ExistingSameCount += source.ExistingSameCount;
            target.RelatedInsertedCount += source.RelatedInsertedCount;
            target.RelatedUpdatedCount += source.RelatedUpdatedCount;
        }
        /// <summary>
        /// Loads every row of the kind's table and turns each row with a non-empty GUID into an
        /// item carrying code, name, a signature for comparison, and two display fields. Throws if
        /// the table is missing. Rows whose GUID column is null, absent or unparsable are skipped,
        /// so they never appear in the comparison.
        /// </summary>
        private List<SalesMasterItem> ReadItems(ConnectionProfile profile, SalesMasterKind kind)
        {
            var tableName = GetTable(kind);
            var idColumn = GetIdColumn(kind);
            var codeColumn = GetCodeColumn(kind);
            var nameColumn = GetNameColumn(kind);
            var connectionString = connectionService.BuildConnectionString(profile);
            using (var connection = new SqlConnection(connectionString))
            {
                connection.Open();
                EnsureTable(connection, null, tableName);
                var table = ReadAllRows(connection, null, tableName);
                // The identity column and both company columns differ between databases by design,
                // so they are kept out of the signature; otherwise every row would compare as
                // different.
                var ignored = new HashSet<string>(StringComparer.OrdinalIgnoreCase) { GetIdentityColumn(kind), "CompanyID", "GCompanyID" };
                // A branch's local SubDetailID is cleared on transfer, so it is left out as well.
                if (string.Equals(tableName, "Branches", StringComparison.OrdinalIgnoreCase)) ignored.Add("SubDetailID");
                var result = new List<SalesMasterItem>();
                foreach (DataRow row in table.Rows)
                {
                    var id = GetGuid(row, idColumn);
                    if (id == Guid.Empty) continue;
                    var item = new SalesMasterItem
                    {
                        Kind = kind,
                        GlobalId = id,
                        Code = GetString(row, codeColumn),
                        Name = GetString(row, nameColumn),
                        DataSignature = BuildSignature(row, ignored)
                    };
                    if (kind == SalesMasterKind.Service)
                    {
                        var groupId = GetGuid(row, "SGroupID");
                        // Runs one lookup query per service row on the same open connection to
                        // show the group's code and name.
                        item.ParentInfo = LookupDisplay(connection, "ServiceGroup", "SGroupID", groupId, "SGroupCode", "SGroupName");
                        item.RelatedInfo = GetGuid(row, "GSubDetailID") == Guid.Empty ? string.Empty : "تفصیل متصل";
                    }
                    else if (kind == SalesMasterKind.SaleElement)
                    {
                        item.ParentInfo = GetString(row, "CalcKindCode");
                        item.RelatedInfo = GetGuid(row, "GAccID") == Guid.Empty ? string.Empty : "حساب/تفصیل حسابداری";
                    }
                    else
                    {
                        item.ParentInfo = GetGuid(row, "GSubDetailID") == Guid.Empty ? string.Empty : "تفصیل متصل";
                        item.RelatedInfo = GetString(row, "CloseFactorDate");
                    }
                    result.Add(item);
                }
                return result;
            }
        }
        /// <summary>
        /// Sets the status of each source item against the destination. A GUID missing from the
        /// destination is ready to transfer unless its trimmed code is already used there, which is
        /// a conflict. A GUID present but whose code belongs to a different destination GUID is
        /// also a conflict. Otherwise the signatures decide between same and different. When
        /// destination GUIDs or codes repeat, the first item of each group is used.
        /// </summary>
        internal static void ApplyComparison(List<SalesMasterItem> source, List<SalesMasterItem> destination)
        {
            var sourceById = destination.GroupBy(x => x.GlobalId).ToDictionary(x => x.Key, x => x.First());
            // Blank codes are left out of the code index, so a source item with a blank code never
            // conflicts by code.
            var sourceByCode = destination.Where(x => !string.IsNullOrWhiteSpace(x.Code)).GroupBy(x => NormalizeKey(x.Code), StringComparer.OrdinalIgnoreCase)
                .ToDictionary(x => x.Key, x => x.First(), StringComparer.OrdinalIgnoreCase);
            foreach (var item in source)
            {
                SalesMasterItem existing;
                sourceById.TryGetValue(item.GlobalId, out existing);
                SalesMasterItem codeOwner;
                // Codes are trimmed and matched ignoring case, so " A1" in the source finds "a1"
                // in the destination.
                sourceByCode.TryGetValue(NormalizeKey(item.Code), out codeOwner);
                if (existing == null)
                {
                    if (codeOwner != null)
                    {
                        item.ComparisonStatus = MasterDataComparisonStatus.Conflict;
                        item.ConflictMessage = "کد «" + item.Code + "» در مقصد متعلق به GUID دیگری است. ابتدا تعارض را در باتیز مقصد اصلاح کنید.";
                    }
                    else item.ComparisonStatus = MasterDataComparisonStatus.ReadyToTransfer;
                }
                else if (codeOwner != null && codeOwner.GlobalId != item.GlobalId)
                {
                    item.ComparisonStatus = MasterDataComparisonStatus.Conflict;
                    item.ConflictMessage = "GUID رکورد در مقصد موجود است اما کد «" + item.Code + "» به رکورد دیگری تعلق دارد.";
                }
                else item.ComparisonStatus = string.Equals(item.DataSignature, existing.DataSignature, StringComparison.Ordinal)
                    ? MasterDataComparisonStatus.ExistsSame : MasterDataComparisonStatus.ExistsDifferent;
            }
        }
        /// <summary>
        /// Upserts one service group after first upserting its parent chain recursively, so
        /// ancestors always land before descendants. The guard set stops repeat work and ends
        /// recursion if parent links loop back. Throws when the group is missing from the source or
        /// its code is held by another GUID in the destination.
        /// </summary>
        private void EnsureServiceGroup(SqlConnection source, SqlConnection destination, SqlTransaction transaction, Guid groupId,
            int destinationCompanyId, Guid? destinationGlobalCompanyId, SalesMasterTransferResult result, HashSet<Guid> guard)
        {
            if (groupId == Guid.Empty || guard.Contains(groupId)) return;
            guard.Add(groupId);
            var row = ReadSingleRow(source, null, "ServiceGroup", "SGroupID", groupId);
            if (row == null) throw new InvalidOperationException("گروه خدمت وابسته با GUID " + groupId + " در مبدأ پیدا نشد.");
            var parentId = GetGuid(row, "GParentGroupID");
            if (parentId != Guid.Empty) EnsureServiceGroup(source, destination, transaction, parentId, destinationCompanyId, destinationGlobalCompanyId, result, guard);
            var code = GetString(row, "SGroupCode");
            var existingByCode = FindGuidByBusinessKey(destination, transaction, "ServiceGroup", "SGroupID", "SGroupCode", code);
            if (existingByCode != Guid.Empty && existingByCode != groupId) throw new InvalidOperationException("کد گروه خدمت «" + code + "» در مقصد متعلق به GUID دیگری است.");
            // Existence is checked before the upsert so the counter can tell insert from update;
            // checking after would always see the row.
            bool update = RecordExists(destination, transaction, "ServiceGroup", "SGroupID", groupId);
            UpsertGenericRow(destination, transaction, "ServiceGroup", "SGroupID", groupId, row, destinationCompanyId, destinationGlobalCompanyId, null);
            if (update) result.DependencyUpdatedCount++; else result.DependencyInsertedCount++;
        }
        /// <summary>
        /// Copies one source row into the destination by GUID. The insert or update counter is
        /// chosen from the comparison status passed in, not from a fresh existence check.
        /// </summary>
        private void UpsertByGuid(SqlConnection source, SqlConnection destination, SqlTransaction transaction, string table, string idColumn, Guid id,
            int destinationCompanyId, Guid? destinationGlobalCompanyId, IDictionary<string, object> overrides, SalesMasterTransferResult result, MasterDataComparisonStatus status)
        {
            var row = ReadSingleRow(source, null, table, idColumn, id);
            if (row == null) throw new InvalidOperationException("رکورد " + table + " با GUID موردنظر در مبدأ پیدا نشد.");
            UpsertGenericRow(destination, transaction, table, idColumn, id, row, destinationCompanyId, destinationGlobalCompanyId, overrides);
            if (status == MasterDataComparisonStatus.ReadyToTransfer) result.InsertedCount++; else result.UpdatedCount++;
        }
        /// <summary>
        /// Writes a source row into the destination, choosing insert or update by whether the GUID
        /// already exists there. The destination's column metadata is read on each call and
        /// filtered by BuildWriteColumns, so only columns both sides can accept are written. Throws
        /// if the destination table has no columns, which is also what a missing table returns.
        /// </summary>
        private static void UpsertGenericRow(SqlConnection destination, SqlTransaction transaction, string table, string idColumn, Guid id,
            DataRow sourceRow, int destinationCompanyId, Guid? destinationGlobalCompanyId, IDictionary<string, object> overrides)
        {
            var destinationColumns = ReadTableColumns(destination, transaction, table);
            if (destinationColumns.Count == 0) throw new InvalidOperationException("ساختار جدول " + table + " در مقصد پیدا نشد.");
            var writeColumns = BuildWriteColumns(destinationColumns, sourceRow.Table.Columns, overrides == null ? null : overrides.Keys);
            bool exists = RecordExists(destination, transaction, table, idColumn, id);
            if (exists) UpdateGenericRow(destination, transaction, table, idColumn, id, sourceRow, writeColumns, destinationCompanyId, destinationGlobalCompanyId, overrides);
            else InsertGenericRow(destination, transaction, table, sourceRow, writeColumns, destinationCompanyId, destinationGlobalCompanyId, overrides);
        }
        /// <summary>
        /// Expands a set of group ids to include all ancestors by repeating a pass over every
        /// ServiceGroup row until no new parent is added. For example with C under B under A and C
        /// selected, passes continue until both B and A are in the set. The loop ends because ids
        /// only grow and HashSet.Add returns false for ids already present.
        /// </summary>
        private static DataTable ReadServiceGroupChain(SqlConnection connection, IEnumerable<Guid> initialIds)
        {
            var allRows = ReadAllRows(connection, null, "ServiceGroup");
            var ids = new HashSet<Guid>((initialIds ?? Enumerable.Empty<Guid>()).Where(x => x != Guid.Empty));
            bool changed;
            do
            {
                changed = false;
                foreach (DataRow row in allRows.Rows)
                {
                    var id = GetGuid(row, "SGroupID");
                    if (!ids.Contains(id)) continue;
                    var parentId = GetGuid(row, "GParentGroupID");
                    if (parentId != Guid.Empty && ids.Add(parentId)) changed = true;
                }
            } while (changed);
            // Clone copies only the schema, so the result has the same columns with just the rows
            // in the expanded set.
            var result = allRows.Clone();
            foreach (DataRow row in allRows.Rows) if (ids.Contains(GetGuid(row, "SGroupID"))) result.ImportRow(row);
            return result;
        }
        private static void AddGuidColumnsContaining(HashSet<Guid> target, DataTable table, string text)
        {
            if (table == null) return;
            foreach (DataColumn column in table.Columns)
                if (column.DataType == typeof(Guid) && column.ColumnName.IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0)
                    AddGuids(target, table, column.ColumnName);
        }
        private static HashSet<Guid> GetGuids(DataTable table, string column)
        {
            var result = new HashSet<Guid>();
            AddGuids(result, table, column);
            return result;
        }
        /// <summary>
        /// Missing table, missing column, null or empty GUID values are all ignored rather than
        /// reported.
        /// </summary>
        private static void AddGuids(HashSet<Guid> target, DataTable table, string column)
        {
            if (target == null || table == null || !table.Columns.Contains(column)) return;
            foreach (DataRow row in table.Rows)
            {
                var id = GetGuid(row, column);
                if (id != Guid.Empty) target.Add(id);
            }
        }
        /// <summary>
        /// Loads the whole table and filters in memory by the GUID column, returning an empty table
        /// of the same shape when nothing matches.
        /// </summary>
        private static DataTable ReadRowsByIds(SqlConnection connection, SqlTransaction transaction, string table, string idColumn, IEnumerable<Guid> ids)
        {
            var wanted = new HashSet<Guid>((ids ?? Enumerable.Empty<Guid>()).Where(x => x != Guid.Empty));
            var all = ReadAllRows(connection, transaction, table);
            var result = all.Clone();
            foreach (DataRow row in all.Rows) if (wanted.Contains(GetGuid(row, idColumn))) result.ImportRow(row);
            return result;
        }
        private static DataRow ReadSingleRow(SqlConnection connection, SqlTransaction transaction, string table, string idColumn, Guid id)
        {
            using (var command = connection.CreateCommand())
            {
                command.Transaction = transaction;
                // Table and column names are bracketed and escaped while the GUID goes in as a
                // typed parameter; TOP 1 means a duplicated GUID returns only one row.
                command.CommandText = "SELECT TOP 1 * FROM dbo.[" + EscapeIdentifier(table) + "] WHERE [" + EscapeIdentifier(idColumn) + "]=@Id";
                command.Parameters.Add("@Id", SqlDbType.UniqueIdentifier).Value = id;
                using (var adapter = new SqlDataAdapter(command))
                {
                    var table2 = new DataTable();
                    adapter.Fill(table2);
                    return table2.Rows.Count == 0 ? null : table2.Rows[0];
                }
            }
        }
        private static DataTable ReadAllRows(SqlConnection connection, SqlTransaction transaction, string table)
        {
            using (var command = connection.CreateCommand())
            {
                command.Transaction = transaction;
                command.CommandText = "SELECT * FROM dbo.[" + EscapeIdentifier(table) + "]";
                using (var adapter = new SqlDataAdapter(command)) { var dt = new DataTable(); adapter.Fill(dt); return dt; }
            }
        }
        /// <summary>
        /// Returns "code - name" for the row with this id, for example "10" and "Repairs" give "10
        /// - Repairs"; when one part is blank only the other is returned, and an empty id, missing
        /// table or missing row gives an empty string.
        /// </summary>
        private static string LookupDisplay(SqlConnection connection, string table, string idColumn, Guid id, string codeColumn, string nameColumn)
        {
            if (id == Guid.Empty || !TableExists(connection, null, table)) return string.Empty;
            using (var command = connection.CreateCommand())
            {
                command.CommandText = "SELECT TOP 1 [" + EscapeIdentifier(codeColumn) + "],[" + EscapeIdentifier(nameColumn) + "] FROM dbo.[" + EscapeIdentifier(table) + "] WHERE [" + EscapeIdentifier(idColumn) + "]=@Id";
                command.Parameters.Add("@Id", SqlDbType.UniqueIdentifier).Value = id;
                using (var reader = command.ExecuteReader())
                {
                    if (!reader.Read()) return string.Empty;
                    var code = reader.IsDBNull(0) ? string.Empty : Convert.ToString(reader.GetValue(0), CultureInfo.CurrentCulture);
                    var name = reader.IsDBNull(1) ? string.Empty : Convert.ToString(reader.GetValue(1), CultureInfo.CurrentCulture);
                    return string.IsNullOrWhiteSpace(code) ? name : string.IsNullOrWhiteSpace(name) ? code : code + " - " + name;
                }
            }
        }
        /// <summary>
        /// Concatenates uppercased column names and normalised values in column order, skipping
        /// ignored columns. For a row with ServiceID 5, ServiceCode "A1" and CompanyID 2, where
        /// ServiceID and CompanyID are ignored, the result is "SERVICECODE=A1|". Two rows compare
        /// equal only when their tables list columns in the same order with equal values.
        /// </summary>
        private static string BuildSignature(DataRow row, HashSet<string> ignored)
        {
            var sb = new StringBuilder();
            foreach (DataColumn column in row.Table.Columns)
            {
                if (ignored != null && ignored.Contains(column.ColumnName)) continue;
                sb.Append(column.ColumnName.ToUpperInvariant()).Append('=').Append(NormalizeValue(row[column])).Append('|');
            }
            return sb.ToString();
        }
        /// <summary>
        /// Values are turned into culture-independent text so signatures from two databases compare
        /// equally: null becomes a marker, byte arrays become Base64 and DateTime uses the
        /// round-trip "O" format.
        /// </summary>
        private static string NormalizeValue(object value)
        {
            if (value == null || value == DBNull.Value) return "<NULL>";
            var bytes = value as byte[];
            if (bytes != null) return Convert.ToBase64String(bytes);
            if (value is DateTime) return ((DateTime)value).ToString("O", CultureInfo.InvariantCulture);
            return Convert.ToString(value, CultureInfo.InvariantCulture) ?? string.Empty;
        }
        private static string GetTable(SalesMasterKind kind) { return kind == SalesMasterKind.Service ? "ServiceInfo" : kind == SalesMasterKind.SaleElement ? "SaleElement" : "Branches"; }
        private static string GetIdColumn(SalesMasterKind kind) { return kind == SalesMasterKind.Service ? "GServiceID" : kind == SalesMasterKind.SaleElement ? "GSaleElementsID" : "GBranchId"; }
        private static string GetCodeColumn(SalesMasterKind kind) { return kind == SalesMasterKind.Service ? "ServiceCode" : kind == SalesMasterKind.SaleElement ? "ElementCode" : "BranchCode"; }
        private static string GetNameColumn(SalesMasterKind kind) { return kind == SalesMasterKind.Service ? "ServiceName" : kind == SalesMasterKind.SaleElement ? "ElementName" : "BranchName"; }
        private static string GetIdentityColumn(SalesMasterKind kind) { return kind == SalesMasterKind.Service ? "ServiceID" : kind == SalesMasterKind.SaleElement ? "SaleElementsID" : "BranchId"; }
        private static string NormalizeKey(string value) { return (value ?? string.Empty).Trim(); }
        private static string GetString(DataRow row, string column) { return row == null || !row.Table.Columns.Contains(column) || row[column] == DBNull.Value ? string.Empty : Convert.ToString(row[column], CultureInfo.CurrentCulture) ?? string.Empty; }
        /// <summary>
        /// Parses the value's string form, so the column may hold a Guid or text; a missing column,
        /// null or unparsable text gives Guid.Empty.
        /// </summary>
        private static Guid GetGuid(DataRow row, string column)
        {
            if (row == null || !row.Table.Columns.Contains(column) || row[column] == DBNull.Value) return Guid.Empty;
            Guid id;
            return Guid.TryParse(Convert.ToString(row[column], CultureInfo.InvariantCulture), out id) ? id : Guid.Empty;
        }
        /// <summary>
        /// Returns the GUID of the first destination row whose trimmed key column equals the
        /// trimmed key, or Guid.Empty when the key is blank, the table or key column is missing, or
        /// no row matches.
        /// </summary>
        private static Guid FindGuidByBusinessKey(SqlConnection connection, SqlTransaction transaction, string table, string idColumn, string keyColumn, string key)
        {
            if (string.IsNullOrWhiteSpace(key) || !TableExists(connection, transaction, table) || !ColumnExists(connection, transaction, table, keyColumn)) return Guid.Empty;
            using (var command = connection.CreateCommand())
            {
                command.Transaction = transaction;
                command.CommandText = "SELECT TOP 1 [" + EscapeIdentifier(idColumn) + "] FROM dbo.[" + EscapeIdentifier(table) + "] WHERE LTRIM(RTRIM([" + EscapeIdentifier(keyColumn) + "]))=@Key";
                command.Parameters.Add("@Key", SqlDbType.NVarChar, 500).Value = key.Trim();
                var value = command.ExecuteScalar();
                Guid id;
                return value != null && value != DBNull.Value && Guid.TryParse(Convert.ToString(value), out id) ? id : Guid.Empty;
            }
        }
        /// <summary>
        /// Uses EXISTS so the query yields exactly 1 or 0, which is then compared to 1.
        /// </summary>
        private static bool RecordExists(SqlConnection connection, SqlTransaction transaction, string table, string idColumn, Guid id)
        {
            using (var command = connection.CreateCommand())
            {
                command.Transaction = transaction;
                command.CommandText = "SELECT CASE WHEN EXISTS(SELECT 1 FROM dbo.[" + EscapeIdentifier(table) + "] WHERE [" + EscapeIdentifier(idColumn) + "]=@Id) THEN 1 ELSE 0 END";
                command.Parameters.Add("@Id", SqlDbType.UniqueIdentifier).Value = id;
                return Convert.ToInt32(command.ExecuteScalar(), CultureInfo.InvariantCulture) == 1;
            }
        }
        /// <summary>
        /// Inserts one row with a numbered parameter per write column. Each value comes from the
        /// overrides first, then the destination company id for CompanyID, then the destination
        /// global company id for GCompanyID when one is given, and otherwise from the source column
        /// of the same name, matched ignoring case, or null when absent.
        /// </summary>
        private static void InsertGenericRow(SqlConnection connection, SqlTransaction transaction, string table, DataRow sourceRow, IList<TableColumn> columns,
            int destinationCompanyId, Guid? destinationGlobalCompanyId, IDictionary<string, object> overrides)
        {
            using (var command = connection.CreateCommand())
            {
                command.Transaction = transaction;
                var names = new List<string>();
                var parameters = new List<string>();
                int index = 0;
                foreach (var column in columns)
                {
                    var parameterName = "@p" + index++;
                    names.Add("[" + EscapeIdentifier(column.Name) + "]");
                    parameters.Add(parameterName);
                    object value;
                    if (overrides != null && overrides.TryGetValue(column.Name, out value)) { }
                    else if (string.Equals(column.Name, "CompanyID", StringComparison.OrdinalIgnoreCase)) value = destinationCompanyId;
                    else if (string.Equals(column.Name, "GCompanyID", StringComparison.OrdinalIgnoreCase) && destinationGlobalCompanyId.HasValue) value = destinationGlobalCompanyId.Value;
                    else
                    {
                        var sourceColumn = FindColumn(sourceRow.Table.Columns, column.Name);
                        value = sourceColumn == null ? DBNull.Value : sourceRow[sourceColumn];
                    }
                    // A null value is turned into DBNull before the parameter is added, and the
                    // column's type name is passed along with it.
                    SqlServerMetadataCompatibility.TypeNullForColumn(command.Parameters.AddWithValue(parameterName, value ?? DBNull.Value), column.TypeName);
                }
                command.CommandText = "INSERT INTO dbo.[" + EscapeIdentifier(table) + "] (" + string.Join(",", names) + ") VALUES (" + string.Join(",", parameters) + ")";
                command.CommandTimeout = 120;
                command.ExecuteNonQuery();
            }
        }
        /// <summary>
        /// Updates one row by GUID using the same value order as InsertGenericRow, but never
        /// assigns the id column itself.
        /// </summary>
        private static void UpdateGenericRow(SqlConnection connection, SqlTransaction transaction, string table, string idColumn, Guid id, DataRow sourceRow,
            IList<TableColumn> columns, int destinationCompanyId, Guid? destinationGlobalCompanyId, IDictionary<string, object> overrides)
        {
            using (var command = connection.CreateCommand())
            {
                command.Transaction = transaction;
                var assignments = new List<string>();
                int index = 0;
                foreach (var column in columns)
                {
                    if (string.Equals(column.Name, idColumn, StringComparison.OrdinalIgnoreCase)) continue;
                    var parameterName = "@p" + index++;
                    assignments.Add("[" + EscapeIdentifier(column.Name) + "]=" + parameterName);
                    object value;
                    if (overrides != null && overrides.TryGetValue(column.Name, out value)) { }
                    else if (string.Equals(column.Name, "CompanyID", StringComparison.OrdinalIgnoreCase)) value = destinationCompanyId;
                    else if (string.Equals(column.Name, "GCompanyID", StringComparison.OrdinalIgnoreCase) && destinationGlobalCompanyId.HasValue) value = destinationGlobalCompanyId.Value;
                    else
                    {
                        var sourceColumn = FindColumn(sourceRow.Table.Columns, column.Name);
                        value = sourceColumn == null ? DBNull.Value : sourceRow[sourceColumn];
                    }
                    SqlServerMetadataCompatibility.TypeNullForColumn(command.Parameters.AddWithValue(parameterName, value ?? DBNull.Value), column.TypeName);
                }
                // When no column except the id remains there is nothing to set, so no statement is
                // run.
                if (assignments.Count == 0) return;
                command.Parameters.Add("@Id", SqlDbType.UniqueIdentifier).Value = id;
                command.CommandText = "UPDATE dbo.[" + EscapeIdentifier(table) + "] SET " + string.Join(",", assignments) + " WHERE [" + EscapeIdentifier(idColumn) + "]=@Id";
                command.CommandTimeout = 120;
                command.ExecuteNonQuery();
            }
        }
        /// <summary>
        /// Keeps destination columns that can be written (not identity, computed, generated or
        /// timestamp) and that have a value to supply: a source column of the same name, an
        /// override, or a company column. A destination column absent from the source is therefore
        /// left untouched on update.
        /// </summary>
        private static List<TableColumn> BuildWriteColumns(IList<TableColumn> destinationColumns, DataColumnCollection sourceColumns, IEnumerable<string> overrideColumns)
        {
            var overrides = new HashSet<string>(overrideColumns ?? new string[0], StringComparer.OrdinalIgnoreCase);
            return destinationColumns.Where(c =>
                !c.IsIdentity && !c.IsComputed && !c.IsGenerated && !c.IsTimestamp &&
                (FindColumn(sourceColumns, c.Name) != null || overrides.Contains(c.Name) ||
                 string.Equals(c.Name, "CompanyID", StringComparison.OrdinalIgnoreCase) ||
                 string.Equals(c.Name, "GCompanyID", StringComparison.OrdinalIgnoreCase))).ToList();
        }
        /// <summary>
        /// Column metadata read from sys.columns; IsTimestamp is derived from the type name rather
        /// than read.
        /// </summary>
        private sealed class TableColumn
        {
            public string Name { get; set; }
            public string TypeName { get; set; }
            public bool IsNullable { get; set; }
            public bool IsIdentity { get; set; }
            public bool IsComputed { get; set; }
            public bool HasDefault { get; set; }
            public bool IsGenerated { get; set; }
            public bool IsTimestamp { get { return string.Equals(TypeName, "timestamp", StringComparison.OrdinalIgnoreCase) || string.Equals(TypeName, "rowversion", StringComparison.OrdinalIgnoreCase); } }
        }
        private static List<TableColumn> ReadTableColumns(SqlConnection connection, SqlTransaction transaction, string table)
        {
            var isGeneratedSql = SqlServerMetadataCompatibility.GetIsGeneratedSql(connection, transaction, "C");
            // The generated-column expression is built by a helper for this connection and aliased
            // to table C, and columns come back in declaration order.
            var sql = "SELECT C.name,T.name,C.is_nullable,C.is_identity,C.is_computed,CASE WHEN C.default_object_id=0 THEN 0 ELSE 1 END," + isGeneratedSql + "\nFROM sys.columns C INNER JOIN sys.types T ON C.user_type_id=T.user_type_id WHERE C.object_id=OBJECT_ID(@T) ORDER BY C.column_id";
            var result = new List<TableColumn>();
            using (var command = new SqlCommand(sql, connection, transaction))
            {
                // The table is resolved as dbo.<name>, so a missing table yields an empty list
                // rather than an error.
                command.Parameters.Add("@T", SqlDbType.NVarChar, 300).Value = "dbo." + table;
                using (var reader = command.ExecuteReader()) while (reader.Read()) result.Add(new TableColumn
                {
                    Name = reader.GetString(0), TypeName = reader.GetString(1), IsNullable = reader.GetBoolean(2),
                    IsIdentity = reader.GetBoolean(3), IsComputed = reader.GetBoolean(4), HasDefault = reader.GetInt32(5) != 0,
                    IsGenerated = reader.GetInt32(6) != 0
                });
            }
            return result;
        }
        /// <summary>
        /// Matches column names ignoring case, returning null when no column fits.
        /// </summary>
        private static DataColumn FindColumn(DataColumnCollection columns, string name) { return columns.Cast<DataColumn>().FirstOrDefault(c => string.Equals(c.ColumnName, name, StringComparison.OrdinalIgnoreCase)); }
        private static bool TableExists(SqlConnection connection, SqlTransaction transaction, string table)
        {
            using (var command = connection.CreateCommand()) { command.Transaction = transaction; command.CommandText = "SELECT CASE WHEN OBJECT_ID(@T,'U') IS NULL THEN 0 ELSE 1 END"; command.Parameters.Add("@T", SqlDbType.NVarChar, 300).Value = "dbo." + table; return Convert.ToInt32(command.ExecuteScalar()) == 1; }
        }
        private static bool ColumnExists(SqlConnection connection, SqlTransaction transaction, string table, string column)
        {
            using (var command = connection.CreateCommand()) { command.Transaction = transaction; command.CommandText = "SELECT CASE WHEN COL_LENGTH(@T,@C) IS NULL THEN 0 ELSE 1 END"; command.Parameters.Add("@T", SqlDbType.NVarChar, 300).Value = "dbo." + table; command.Parameters.Add("@C", SqlDbType.NVarChar, 128).Value = column; return Convert.ToInt32(command.ExecuteScalar()) == 1; }
        }
        private static void EnsureTable(SqlConnection connection, SqlTransaction transaction, string table) { if (!TableExists(connection, transaction, table)) throw new InvalidOperationException("جدول dbo." + table + " در دیتابیس پیدا نشد."); }
        /// <summary>
        /// Doubling "]" keeps a name intact inside square brackets.
        /// </summary>
        private static string EscapeIdentifier(string value) { return (value ?? string.Empty).Replace("]", "]]"); }
        /// <summary>
        /// Both profiles must be non-null and valid, and must not point at the same database; each
        /// failure throws before any read.
        /// </summary>
        private static void ValidateProfiles(ConnectionProfile source, ConnectionProfile destination)
        {
            if (source == null) throw new ArgumentNullException("sourceProfile"); if (destination == null) throw new ArgumentNullException("destinationProfile");
            source.Validate(); destination.Validate(); if (source.PointsToSameDatabase(destination)) throw new InvalidOperationException("دیتابیس مبدأ و مقصد یکسان هستند.");
        }
    }
}
