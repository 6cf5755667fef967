/*
 * Compares and copies three kinds of master records (KalaGroup, tblKala, tblInv) between two SQL
 * Server databases, each described by a ConnectionProfile. LoadComparison reads every row with a
 * usable GUID from both sides and builds text signatures of each row and of its related rows. From
 * these it marks each source item as ExistsSame, ExistsDifferent, Conflict or ReadyToTransfer.
 * TransferSelected reruns that comparison and rejects missing or conflicting selections. It then
 * walks each chosen item inside one ReadCommitted transaction on the destination, and the Ensure
 * methods first pull in parents, referenced masters and child rows, then upsert them by GUID
 * column by column from schema read out of sys.columns. One guard set per transfer stops repeat
 * visits, and source reads run outside any transaction.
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
    /// Keeps no per-call state besides the connection service; each public call builds its own
    /// connection strings and opens and disposes its own connections.
    /// </summary>
    public sealed class InventoryMasterDataService
    {
        /// <summary>
        /// Used only to turn a ConnectionProfile into a connection string; no connection is cached
        /// on the instance.
        /// </summary>
        private readonly SqlServerConnectionService connectionService = new SqlServerConnectionService();

        /// <summary>
        /// Reads both databases one after the other, each on its own short-lived connection, then
        /// marks the source items in place and returns both lists sorted. Only source items get a
        /// status set; destination items are returned as read. Sorting is by code, then name, using
        /// current-culture ignore-case string order, not numeric order.
        /// </summary>
        public InventoryMasterComparisonResult LoadComparison(
            ConnectionProfile sourceProfile,
            ConnectionProfile destinationProfile,
            InventoryMasterKind kind)
        {
            // Runs before any connection is opened, so null or identical profiles fail fast
            // without touching either database.
            ValidateProfiles(sourceProfile, destinationProfile);

            var source = ReadItems(sourceProfile, kind);
            var destination = ReadItems(destinationProfile, kind);
            // Mutates ComparisonStatus and ConflictMessage on the source items; it must run before
            // sorting copies them into the result, which holds the same objects.
            ApplyComparison(source, destination);

            var result = new InventoryMasterComparisonResult();
            // Codes compare as text: "a10" sorts before "A2" because case is ignored and '1' is
            // less than '2'.
            result.SourceItems.AddRange(source
                .OrderBy(x => x.Code, StringComparer.CurrentCultureIgnoreCase)
                .ThenBy(x => x.Name, StringComparer.CurrentCultureIgnoreCase));
            result.DestinationItems.AddRange(destination
                .OrderBy(x => x.Code, StringComparer.CurrentCultureIgnoreCase)
                .ThenBy(x => x.Name, StringComparer.CurrentCultureIgnoreCase));
            return result;
        }

        /// <summary>
        /// Copies the chosen source records and everything they depend on into the destination as
        /// one unit. Either all selected items and their dependencies are written and committed, or
        /// an exception rolls everything back. The returned counts split the primary items (same,
        /// updated, inserted) from the dependency rows written along the way.
        /// </summary>
        public InventoryMasterTransferResult TransferSelected(
            ConnectionProfile sourceProfile,
            ConnectionProfile destinationProfile,
            InventoryMasterKind kind,
            IEnumerable<Guid> selectedIds,
            int destinationCompanyId,
            Guid? destinationGlobalCompanyId)
        {
            ValidateProfiles(sourceProfile, destinationProfile);
            // Nulls, Guid.Empty and duplicates are dropped: a selection of {g1, g1, Guid.Empty}
            // becomes one id. A null or all-empty selection ends up empty and throws on the next
            // line.
            var ids = new HashSet<Guid>((selectedIds ?? Enumerable.Empty<Guid>()).Where(x => x != Guid.Empty));
            if (ids.Count == 0) throw new InvalidOperationException("هیچ رکوردی برای انتقال انتخاب نشده است.");

            // The comparison is rebuilt from live data instead of trusting what the caller saw, so
            // statuses and conflicts reflect the databases at transfer time.
            var comparison = LoadComparison(sourceProfile, destinationProfile, kind);
            var source = comparison.SourceItems.Where(x => ids.Contains(x.GlobalId)).ToList();
            // Any selected id missing from the source makes the counts differ. So does a source
            // table holding more than one row with a selected GUID, since the source list is not
            // deduplicated.
            if (source.Count != ids.Count)
                throw new InvalidOperationException("بعضی از رکوردهای انتخاب‌شده در مبدأ پیدا نشدند. اطلاعات را Refresh کنید.");

            // A single conflicting item aborts the whole transfer before any connection for
            // writing is opened; the item's own message is used when it has one.
            var conflict = source.FirstOrDefault(x => x.ComparisonStatus == MasterDataComparisonStatus.Conflict);
            if (conflict != null)
                throw new InvalidOperationException(string.IsNullOrWhiteSpace(conflict.ConflictMessage) ? "یکی از رکوردهای انتخاب‌شده تعارض دارد." : conflict.ConflictMessage);

            // Each selected item later raises exactly one of ExistingSameCount, UpdatedCount or
            // InsertedCount, so these three always add up to RequestedCount on success.
            var result = new InventoryMasterTransferResult { RequestedCount = source.Count };
            string sourceConnection = connectionService.BuildConnectionString(sourceProfile);
            string destinationConnection = connectionService.BuildConnectionString(destinationProfile);

            // Both connections stay open for the whole loop. Source reads pass a null transaction
            // and see committed source data; every destination command is enlisted in tx.
            using (var src = new SqlConnection(sourceConnection))
            using (var dst = new SqlConnection(destinationConnection))
            {
                src.Open();
                dst.Open();
                // Every destination read and write below uses this transaction, so existence
                // checks see rows inserted earlier in the same transfer.
                using (var tx = dst.BeginTransaction(IsolationLevel.ReadCommitted))
                {
                    try
                    {
                        // Shared across all selected items in this call. Keys are "table|guid", so
                        // a group that is the parent of two selected items is upserted once. It
                        // also ends recursion when KalaGroup or tblKala parents form a cycle.
                        var guard = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                        foreach (var item in source)
                        {
                            // Items already identical in the destination get no writes at all, not
                            // even their dependencies.
                            if (item.ComparisonStatus == MasterDataComparisonStatus.ExistsSame)
                            {
                                result.ExistingSameCount++;
                                continue;
                            }

                            // Checked before the upsert so it reports the state before this item.
                            // If an earlier selected item already pulled this record in as a
                            // dependency, the check finds it and the guard makes Ensure return at
                            // once, so it is counted as updated.
                            bool existed = false;
                            if (kind == InventoryMasterKind.KalaGroup)
                            {
                                existed = RecordExists(dst, tx, "KalaGroup", "GGroupID", item.GlobalId);
                                // primary is true so the main row is not also counted as a
                                // dependency; only its parents and attribute rows are.
                                EnsureKalaGroup(src, dst, tx, item.GlobalId, destinationCompanyId, destinationGlobalCompanyId, result, guard, true);
                            }
                            else if (kind == InventoryMasterKind.Kala)
                            {
                                existed = RecordExists(dst, tx, "tblKala", "GKalaID", item.GlobalId);
                                EnsureKala(src, dst, tx, item.GlobalId, destinationCompanyId, destinationGlobalCompanyId, result, guard, true);
                            }
                            else
                            {
                                // This branch handles Warehouse and any other kind value, matching
                                // GetMainTable, which maps every other kind to tblInv.
                                existed = RecordExists(dst, tx, "tblInv", "GInvID", item.GlobalId);
                                EnsureWarehouse(src, dst, tx, item.GlobalId, destinationCompanyId, destinationGlobalCompanyId, result, guard, true);
                            }

                            if (existed) result.UpdatedCount++; else result.InsertedCount++;
                        }
                        // Reached only when every item succeeded; the first exception from any
                        // Ensure call skips it.
                        tx.Commit();
                    }
                    catch
                    {
                        // A failing rollback (for example on a broken connection) is swallowed so
                        // that the bare throw rethrows the original error with its stack.
                        try { tx.Rollback(); } catch { }
                        throw;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Requires the main table and its GUID, code and name columns, and throws a message naming
        /// the missing one. The whole table is loaded with SELECT *. Rows whose GUID is null or
        /// unparseable are skipped. Each kept row gets a DataSignature that leaves out company and
        /// server-generated columns, so the same data under a different CompanyID or identity value
        /// still compares equal.
        /// </summary>
        private List<InventoryMasterItem> ReadItems(ConnectionProfile profile, InventoryMasterKind kind)
        {
            string connectionString = connectionService.BuildConnectionString(profile);
            using (var connection = new SqlConnection(connectionString))
            {
                connection.Open();
                string table = GetMainTable(kind);
                string guidColumn = GetGuidColumn(kind);
                string codeColumn = GetCodeColumn(kind);
                string nameColumn = GetNameColumn(kind);
                EnsureTable(connection, table);
                RequireColumn(connection, table, guidColumn);
                RequireColumn(connection, table, codeColumn);
                RequireColumn(connection, table, nameColumn);

                // Null filter column means no WHERE clause, so every row of the table is read into
                // memory.
                var rows = ReadRows(connection, null, table, null, null);
                // Read once per table and reused for every row, since the ignored set depends only
                // on the schema.
                var ignored = ReadIgnoredSignatureColumns(connection, null, table);
                var items = new List<InventoryMasterItem>();
                foreach (DataRow row in rows.Rows)
                {
                    // Parsed through its string form, so both uniqueidentifier and text GUID
                    // columns work.
                    Guid id = GetGuid(row[guidColumn]);
                    if (id == Guid.Empty) continue;
                    var item = new InventoryMasterItem
                    {
                        Kind = kind,
                        GlobalId = id,
                        Code = Convert.ToString(row[codeColumn], CultureInfo.InvariantCulture) ?? string.Empty,
                        Name = Convert.ToString(row[nameColumn], CultureInfo.CurrentCulture) ?? string.Empty,
                        DataSignature = BuildRowSignature(row, ignored)
                    };
                    // Issues further queries per row (parent lookup and related tables), so load
                    // time grows with the row count.
                    FillDisplayAndRelatedSignature(connection, kind, row, item);
                    items.Add(item);
                }
                return items;
            }
        }

        /// <summary>
        /// Fills the display fields (ParentCode, ParentName, RelatedInfo) and RelatedSignature,
        /// which joins the signatures of related rows with "||". A change in any included related
        /// row then makes the item ExistsDifferent even when its own row matches. The pieces are
        /// added in a fixed order per kind, so both databases build comparable strings.
        /// </summary>
        private void FillDisplayAndRelatedSignature(SqlConnection connection, InventoryMasterKind kind, DataRow row, InventoryMasterItem item)
        {
            var signatures = new List<string>();
            if (kind == InventoryMasterKind.KalaGroup)
            {
                // For groups the parent is read only for display; unlike the Kala branch, the
                // parent's own data is not added to the signature.
                Guid parentId = GetGuidValue(row, "GParentGroupID");
                if (parentId != Guid.Empty)
                {
                    var parent = ReadSingleRow(connection, null, "KalaGroup", "GGroupID", parentId);
                    if (parent != null)
                    {
                        item.ParentCode = GetString(parent, "GroupCode");
                        item.ParentName = GetString(parent, "GroupName");
                    }
                }
                // A null result means the mapping table is missing: no signature is added and the
                // count shows 0. An existing but empty table still adds an empty signature piece.
                var attrs = ReadRowsIfTableExists(connection, null, "Attribute2KalaGroup", "GGroupID", item.GlobalId);
                if (attrs != null)
                {
                    signatures.Add(BuildTableSignature(connection, null, "Attribute2KalaGroup", attrs));
                    var attrIds = GetGuidSet(attrs, "GAttributeID");
                    // Adds the full rows of every Attribute referenced by the mappings, so editing
                    // an attribute's own columns also changes the group's status.
                    signatures.Add(BuildGuidReferencedSignature(connection, "Attribute", "GAttributeID", attrIds));
                    item.RelatedInfo = "خصوصیات گروه: " + attrs.Rows.Count.ToString("N0");
                }
                else item.RelatedInfo = "خصوصیات گروه: 0";
            }
            else if (kind == InventoryMasterKind.Kala)
            {
                Guid groupId = GetGuidValue(row, "GGroupID");
                if (groupId != Guid.Empty)
                {
                    var group = ReadSingleRow(connection, null, "KalaGroup", "GGroupID", groupId);
                    if (group != null)
                    {
                        item.ParentCode = GetString(group, "GroupCode");
                        item.ParentName = GetString(group, "GroupName");
                        // The group row's data is part of the kala's signature, so a kala differs
                        // when its group's columns differ between databases.
                        signatures.Add(BuildRowSignature(group, ReadIgnoredSignatureColumns(connection, null, "KalaGroup")));
                    }
                }
                // Each call adds a piece only when the table exists and returns its row count, or
                // 0 otherwise. With no group, all four tables present but empty, and no referenced
                // masters, the signature list holds four empty strings and joins to "||||||".
                int secUnit = AppendRelatedSignature(connection, signatures, "tblSecondaryUnits", "GKalaID", item.GlobalId);
                int barcodes = AppendRelatedSignature(connection, signatures, "KalaBarcode", "GKalaID", item.GlobalId);
                int attrs = AppendRelatedSignature(connection, signatures, "Attribute2TblKala", "GKalaID", item.GlobalId);
                int labels = AppendRelatedSignature(connection, signatures, "KalaLabel", "GKalaID", item.GlobalId);
                // Each referenced master adds a piece only when the column exists, the GUID is
                // non-empty and the row is found; otherwise nothing is added.
                AppendReferencedMasterSignature(connection, signatures, row, "GBrandId", "Brand", "GBrandId");
                AppendReferencedMasterSignature(connection, signatures, row, "GVarietyId", "Variety", "GVarietyId");
                AppendReferencedMasterSignature(connection, signatures, row, "GModelKalaId", "ModelKala", "GModelKalaId");
                AppendReferencedMasterSignature(connection, signatures, row, "GCountryId", "Country", "GCountryId");
                item.RelatedInfo = "واحد فرعی " + secUnit.ToString("N0") + " | بارکد " + barcodes.ToString("N0") + " | خصوصیت " + attrs.ToString("N0") + " | برچسب " + labels.ToString("N0");
            }
            else
            {
                Guid groupId = GetGuidValue(row, "GInvGroupID");
                if (groupId != Guid.Empty && TableExists(connection, null, "InvGroup"))
                {
                    var group = ReadSingleRow(connection, null, "InvGroup", "GInvGroupID", groupId);
                    if (group != null)
                    {
                        item.ParentCode = GetString(group, "InvGroupCode");
                        item.ParentName = GetString(group, "InvGroupName");
                        signatures.Add(BuildRowSignature(group, ReadIgnoredSignatureColumns(connection, null, "InvGroup")));
                    }
                }
                // The account, sub-detail and customer references of the row are part of
                // DataSignature as plain column values but are not followed here; they are checked
                // only during transfer by ValidateWarehouseReferences.
                item.RelatedInfo = "گروه انبار و حساب/تفصیل‌های مرتبط کنترل می‌شوند";
            }
            // Pieces are joined in the order added; a missing table shifts nothing else but drops
            // its piece, which also changes the string.
            item.RelatedSignature = string.Join("||", signatures.ToArray());
        }

        /// <summary>
        /// Marks each source item by looking it up first by GUID, then by code, among the
        /// destination items. When the destination holds duplicate GUIDs or codes, only the first
        /// row of each group is used. Blank codes are left out of the code map, and codes are
        /// trimmed and compared ordinal ignore-case, so " A1 " and "a1" share a key.
        /// </summary>
        private static void ApplyComparison(List<InventoryMasterItem> source, List<InventoryMasterItem> destination)
        {
            var destinationById = destination
                .GroupBy(x => x.GlobalId)
                .ToDictionary(x => x.Key, x => x.First());
            var destinationByCode = destination
                .Where(x => !string.IsNullOrWhiteSpace(x.Code))
                .GroupBy(x => NormalizeKey(x.Code), StringComparer.OrdinalIgnoreCase)
                .ToDictionary(x => x.Key, x => x.First(), StringComparer.OrdinalIgnoreCase);

            foreach (var item in source)
            {
                InventoryMasterItem dest;
                // A GUID match decides the status outright; a matching GUID is never a Conflict,
                // even when the codes differ.
                if (destinationById.TryGetValue(item.GlobalId, out dest))
                {
                    // A record is ExistsSame only when both the row signature and the related
                    // signature match exactly (ordinal). A null related signature is treated as
                    // empty.
                    bool same = string.Equals(item.DataSignature, dest.DataSignature, StringComparison.Ordinal)
                        && string.Equals(item.RelatedSignature ?? string.Empty, dest.RelatedSignature ?? string.Empty, StringComparison.Ordinal);
                    item.ComparisonStatus = same ? MasterDataComparisonStatus.ExistsSame : MasterDataComparisonStatus.ExistsDifferent;
                    continue;
                }

                InventoryMasterItem codeDest;
                // Same code under a different GUID means inserting this row would duplicate the
                // destination's code; the message names that destination GUID.
                if (!string.IsNullOrWhiteSpace(item.Code) && destinationByCode.TryGetValue(NormalizeKey(item.Code), out codeDest) && codeDest.GlobalId != item.GlobalId)
                {
                    item.ComparisonStatus = MasterDataComparisonStatus.Conflict;
                    item.ConflictMessage = "کد «" + item.Code + "» در مقصد با GUID دیگری (" + codeDest.GlobalId + ") وجود دارد. ابتدا کد رکورد مقصد را در باتیز اصلاح کنید و سپس Refresh بزنید.";
                    continue;
                }

                // Neither the GUID nor the code exists in the destination.
                item.ComparisonStatus = MasterDataComparisonStatus.ReadyToTransfer;
            }
        }

        /// <summary>
        /// Copies one group after everything it needs. The order is: guard, source read (throws
        /// when missing), parent group first so it exists before the child row, code conflict
        /// check, upsert, then the group's attribute rows. Self-parenting is skipped here; longer
        /// parent cycles stop at the guard.
        /// </summary>
        private void EnsureKalaGroup(SqlConnection source, SqlConnection destination, SqlTransaction tx, Guid id, int companyId, Guid? globalCompanyId, InventoryMasterTransferResult result, HashSet<string> guard, bool primary)
        {
            if (id == Guid.Empty) return;
            string guardKey = "KalaGroup|" + id;
            // guard.Add returns false when this group was already handled in this transfer, so it
            // is neither written nor counted again.
            if (!guard.Add(guardKey)) return;

            var row = ReadSingleRow(source, null, "KalaGroup", "GGroupID", id);
            if (row == null) throw new InvalidOperationException("گروه کالای موردنیاز در مبدأ پیدا نشد: " + id);

            Guid parentId = GetGuidValue(row, "GParentGroupID");
            // The parent is ensured with primary false, so it always counts as a dependency even
            // if it was also selected but comes later in the loop.
            if (parentId != Guid.Empty && parentId != id)
                EnsureKalaGroup(source, destination, tx, parentId, companyId, globalCompanyId, result, guard, false);

            // Runs before the upsert, so a code taken by another GUID in the destination throws
            // and rolls back the whole transfer.
            EnsureNoBusinessKeyConflict(destination, tx, "KalaGroup", "GGroupID", id, "GroupCode", GetString(row, "GroupCode"), "گروه کالا");
            bool existed = UpsertGuidRow(source, destination, tx, "KalaGroup", "GGroupID", id, companyId, globalCompanyId);
            // Primary rows are counted by TransferSelected instead, using its own earlier
            // existence check.
            if (!primary) CountDependency(result, existed);

            // No mapping table in the source means the group is copied without attribute data.
            var attrs = ReadRowsIfTableExists(source, null, "Attribute2KalaGroup", "GGroupID", id);
            if (attrs == null) return;
            foreach (DataRow a in attrs.Rows)
            {
                Guid attributeId = GetGuidValue(a, "GAttributeID");
                if (attributeId != Guid.Empty)
                {
                    // Each attribute is upserted before its mapping row so the mapping's reference
                    // resolves. An attribute named by two mapping rows is upserted and counted
                    // twice.
                    bool attrExisted = UpsertGuidRowIfExists(source, destination, tx, "Attribute", "GAttributeID", attributeId, companyId, globalCompanyId);
                    CountDependency(result, attrExisted);
                }
                Guid map = GetGuidValue(a, "GAttribute2KalaGroupID");
                if (map != Guid.Empty)
                {
                    // Re-reads the mapping row by its own GUID and throws when it cannot be found
                    // that way.
                    bool mapExisted = UpsertGuidRow(source, destination, tx, "Attribute2KalaGroup", "GAttribute2KalaGroupID", map, companyId, globalCompanyId);
                    CountDependency(result, mapExisted);
                }
            }
        }

        /// <summary>
        /// Copies one kala after its dependencies, in this order: guard, source read, group, parent
        /// kala, the four referenced masters, code conflict check, kala row, secondary units,
        /// attributes and attribute details used by mappings and labels, then the mapping, label
        /// and barcode rows. Referenced rows are written before the rows that point at them.
        /// </summary>
        private void EnsureKala(SqlConnection source, SqlConnection destination, SqlTransaction tx, Guid id, int companyId, Guid? globalCompanyId, InventoryMasterTransferResult result, HashSet<string> guard, bool primary)
        {
            if (id == Guid.Empty) return;
            string guardKey = "tblKala|" + id;
            if (!guard.Add(guardKey)) return;

            var row = ReadSingleRow(source, null, "tblKala", "GKalaID", id);
            if (row == null) throw new InvalidOperationException("کالای موردنیاز در مبدأ پیدا نشد: " + id);

            Guid groupId = GetGuidValue(row, "GGroupID");
            if (groupId != Guid.Empty)
                EnsureKalaGroup(source, destination, tx, groupId, companyId, globalCompanyId, result, guard, false);

            Guid parentId = GetGuidValue(row, "GParentID");
            // A parent missing from the source is skipped without error, unlike a missing group,
            // which makes EnsureKalaGroup throw.
            if (parentId != Guid.Empty && parentId != id && RecordExists(source, null, "tblKala", "GKalaID", parentId))
                EnsureKala(source, destination, tx, parentId, companyId, globalCompanyId, result, guard, false);

            // Each master is skipped when the column is absent, the GUID is empty, or the table is
            // missing on either side.
            EnsureReferenceMaster(source, destination, tx, row, "GBrandId", "Brand", "GBrandId", companyId, globalCompanyId, result);
            EnsureReferenceMaster(source, destination, tx, row, "GVarietyId", "Variety", "GVarietyId", companyId, globalCompanyId, result);
            EnsureReferenceMaster(source, destination, tx, row, "GModelKalaId", "ModelKala", "GModelKalaId", companyId, globalCompanyId, result);
            EnsureReferenceMaster(source, destination, tx, row, "GCountryId", "Country", "GCountryId", companyId, globalCompanyId, result);

            EnsureNoBusinessKeyConflict(destination, tx, "tblKala", "GKalaID", id, "KalaNo", GetString(row, "KalaNo"), "کالا");
            bool existed = UpsertGuidRow(source, destination, tx, "tblKala", "GKalaID", id, companyId, globalCompanyId);
            if (!primary) CountDependency(result, existed);

            // Runs after the kala row is written so child rows follow the parent they reference.
            SyncRowsByForeignGuid(source, destination, tx, "tblSecondaryUnits", "GKalaID", id, "GSecUnitID", companyId, globalCompanyId, result);

            var attrs = ReadRowsIfTableExists(source, null, "Attribute2TblKala", "GKalaID", id);
            if (attrs != null)
            {
                // GetGuidSet removes duplicates within this kala's rows, so each attribute is
                // upserted once per kala.
                foreach (var attr in GetGuidSet(attrs, "GAttributeID"))
                {
                    bool ok = UpsertGuidRowIfExists(source, destination, tx, "Attribute", "GAttributeID", attr, companyId, globalCompanyId);
                    CountDependency(result, ok);
                }
                foreach (var detail in GetGuidSet(attrs, "GAttributeDetailID"))
                {
                    bool ok = UpsertGuidRowIfExists(source, destination, tx, "AttributeDetail", "GAttributeDetailID", detail, companyId, globalCompanyId);
                    CountDependency(result, ok);
                }
            }

            // Label rows can reference attributes and details of their own, so those are ensured
            // too before the labels are copied below.
            var labels = ReadRowsIfTableExists(source, null, "KalaLabel", "GKalaID", id);
            if (labels != null)
            {
                foreach (var attr in GetGuidSet(labels, "GAttributeID")) CountDependency(result, UpsertGuidRowIfExists(source, destination, tx, "Attribute", "GAttributeID", attr, companyId, globalCompanyId));
                foreach (var detail in GetGuidSet(labels, "GAttributeDetailID")) CountDependency(result, UpsertGuidRowIfExists(source, destination, tx, "AttributeDetail", "GAttributeDetailID", detail, companyId, globalCompanyId));
            }
            // Mapping and label rows are copied only after all attributes and details they
            // reference have been ensured above.
            SyncRowsByForeignGuid(source, destination, tx, "Attribute2TblKala", "GKalaID", id, "GAttribute2TblKalaID", companyId, globalCompanyId, result);
            SyncRowsByForeignGuid(source, destination, tx, "KalaLabel", "GKalaID", id, "GKalaLabelId", companyId, globalCompanyId, result);
            SyncKalaBarcodes(source, destination, tx, id, companyId, globalCompanyId, result);
        }

        /// <summary>
        /// Copies one warehouse: its group first through EnsureReferenceByGuid, which throws when
        /// the group is missing in the source and checks its code, then the accounting references,
        /// then the code conflict check and the upsert. It does not use the guard or check for an
        /// empty GUID; a missing source row throws.
        /// </summary>
        private void EnsureWarehouse(SqlConnection source, SqlConnection destination, SqlTransaction tx, Guid id, int companyId, Guid? globalCompanyId, InventoryMasterTransferResult result, HashSet<string> guard, bool primary)
        {
            var row = ReadSingleRow(source, null, "tblInv", "GInvID", id);
            if (row == null) throw new InvalidOperationException("انبار انتخاب‌شده در مبدأ پیدا نشد: " + id);

            Guid groupId = GetGuidValue(row, "GInvGroupID");
            if (groupId != Guid.Empty && TableExists(source, null, "InvGroup"))
            {
                // Skipped when the source has no InvGroup table; otherwise the group is upserted
                // and counted as a dependency.
                EnsureReferenceByGuid(source, destination, tx, "InvGroup", "GInvGroupID", groupId, "InvGroupCode", companyId, globalCompanyId, result, "گروه انبار");
            }

            // Account, sub-detail and customer rows are not copied; they must already exist in the
            // destination, or the transfer throws and rolls back.
            ValidateWarehouseReferences(destination, tx, row);
            EnsureNoBusinessKeyConflict(destination, tx, "tblInv", "GInvID", id, "InvCode", GetString(row, "InvCode"), "انبار");
            bool existed = UpsertGuidRow(source, destination, tx, "tblInv", "GInvID", id, companyId, globalCompanyId);
            if (!primary) CountDependency(result, existed);
        }

        /// <summary>
        /// Checks nine optional references of the warehouse row against the destination; two point
        /// to tblCoding, six to tblSubDetailGroup and one to tblCustomer.
        /// </summary>
        private static void ValidateWarehouseReferences(SqlConnection destination, SqlTransaction tx, DataRow row)
        {
            ValidateOptionalReference(destination, tx, row, "GAccID", "tblCoding", "GAccID", "حساب موجودی انبار");
            ValidateOptionalReference(destination, tx, row, "GKasrAccID", "tblCoding", "GAccID", "حساب کسری انبار");
            ValidateOptionalReference(destination, tx, row, "GTafzilID", "tblSubDetailGroup", "GSubDetailID", "تفصیل سطح 4 انبار");
            ValidateOptionalReference(destination, tx, row, "GTafzilID5", "tblSubDetailGroup", "GSubDetailID", "تفصیل سطح 5 انبار");
            ValidateOptionalReference(destination, tx, row, "GTafzilID6", "tblSubDetailGroup", "GSubDetailID", "تفصیل سطح 6 انبار");
            ValidateOptionalReference(destination, tx, row, "GKasrTafzilID", "tblSubDetailGroup", "GSubDetailID", "تفصیل کسری سطح 4");
            ValidateOptionalReference(destination, tx, row, "GKasrTafzilID5", "tblSubDetailGroup", "GSubDetailID", "تفصیل کسری سطح 5");
            ValidateOptionalReference(destination, tx, row, "GKasrTafzilID6", "tblSubDetailGroup", "GSubDetailID", "تفصیل کسری سطح 6");
            ValidateOptionalReference(destination, tx, row, "GCustomerID", "tblCustomer", "GCustomerID", "پیمانکار/مشتری مرتبط با انبار");
        }

        /// <summary>
        /// Skips the check when the source row lacks the column, the value is empty or unparseable,
        /// or the destination lacks the table. Throws only when the table exists and holds no row
        /// with that GUID.
        /// </summary>
        private static void ValidateOptionalReference(SqlConnection destination, SqlTransaction tx, DataRow row, string sourceColumn, string table, string keyColumn, string title)
        {
            if (!row.Table.Columns.Contains(sourceColumn)) return;
            Guid id = GetGuid(row[sourceColumn]);
            if (id == Guid.Empty) return;
            if (!TableExists(destination, tx, table)) return;
            if (!RecordExists(destination, tx, table, keyColumn, id))
                throw new InvalidOperationException(title + " با GUID " + id + " در مقصد وجود ندارد. ابتدا اطلاعات پایه حسابداری/مشتری مربوط را منتقل کنید.");
        }

        /// <summary>
        /// Upserts one optional referenced master row and counts it. Nothing is written when the
        /// column, value or either table is missing, or when the row is not found in the source.
        /// </summary>
        private void EnsureReferenceMaster(SqlConnection source, SqlConnection destination, SqlTransaction tx, DataRow row, string sourceColumn, string table, string guidColumn, int companyId, Guid? globalCompanyId, InventoryMasterTransferResult result)
        {
            if (!row.Table.Columns.Contains(sourceColumn)) return;
            Guid id = GetGuid(row[sourceColumn]);
            if (id == Guid.Empty || !TableExists(source, null, table) || !TableExists(destination, tx, table)) return;
            bool existed = UpsertGuidRowIfExists(source, destination, tx, table, guidColumn, id, companyId, globalCompanyId);
            CountDependency(result, existed);
        }

        /// <summary>
        /// Unlike EnsureReferenceMaster, a row missing from the source is an error here. The code
        /// conflict check runs only when the source row has the businessKey column.
        /// </summary>
        private void EnsureReferenceByGuid(SqlConnection source, SqlConnection destination, SqlTransaction tx, string table, string guidColumn, Guid id, string businessKey, int companyId, Guid? globalCompanyId, InventoryMasterTransferResult result, string title)
        {
            var row = ReadSingleRow(source, null, table, guidColumn, id);
            if (row == null) throw new InvalidOperationException(title + " موردنیاز در مبدأ پیدا نشد.");
            if (row.Table.Columns.Contains(businessKey)) EnsureNoBusinessKeyConflict(destination, tx, table, guidColumn, id, businessKey, GetString(row, businessKey), title);
            bool existed = UpsertGuidRow(source, destination, tx, table, guidColumn, id, companyId, globalCompanyId);
            CountDependency(result, existed);
        }

        /// <summary>
        /// Copies every source row whose foreignColumn equals foreignId, upserting each by its own
        /// GUID column. Rows with an empty row GUID are skipped. Destination rows that no longer
        /// exist in the source are left as they are. Nothing happens unless both tables exist, the
        /// source has both columns, and the destination has the row GUID column.
        /// </summary>
        private void SyncRowsByForeignGuid(SqlConnection source, SqlConnection destination, SqlTransaction tx, string table, string foreignColumn, Guid foreignId, string rowGuidColumn, int companyId, Guid? globalCompanyId, InventoryMasterTransferResult result)
        {
            if (!TableExists(source, null, table) || !TableExists(destination, tx, table)) return;
            if (!ColumnExists(source, null, table, foreignColumn) || !ColumnExists(source, null, table, rowGuidColumn) || !ColumnExists(destination, tx, table, rowGuidColumn)) return;
            var rows = ReadRows(source, null, table, foreignColumn, foreignId);
            foreach (DataRow row in rows.Rows)
            {
                Guid id = GetGuid(row[rowGuidColumn]);
                if (id == Guid.Empty) continue;
                // Uses the row already read instead of re-reading it by GUID, so child tables need
                // no single-row lookup.
                bool existed = UpsertRow(destination, tx, table, rowGuidColumn, id, row, companyId, globalCompanyId);
                CountDependency(result, existed);
            }
        }

        /// <summary>
        /// Barcodes are matched by kala GUID plus trimmed barcode text, not by a row GUID. Missing
        /// ones are inserted; existing ones are never updated. A source " 123 " matches a
        /// destination "123", so it is not inserted again.
        /// </summary>
        private void SyncKalaBarcodes(SqlConnection source, SqlConnection destination, SqlTransaction tx, Guid kalaId, int companyId, Guid? globalCompanyId, InventoryMasterTransferResult result)
        {
            if (!TableExists(source, null, "KalaBarcode") || !TableExists(destination, tx, "KalaBarcode")) return;
            if (!ColumnExists(source, null, "KalaBarcode", "GKalaId") || !ColumnExists(source, null, "KalaBarcode", "Barcode")) return;
            var rows = ReadRows(source, null, "KalaBarcode", "GKalaId", kalaId);
            foreach (DataRow row in rows.Rows)
            {
                string barcode = GetString(row, "Barcode");
                if (string.IsNullOrWhiteSpace(barcode)) continue;
                bool exists;
                using (var cmd = new SqlCommand("SELECT TOP 1 1 FROM dbo.[KalaBarcode] WHERE [GKalaId]=@id AND LTRIM(RTRIM([Barcode]))=LTRIM(RTRIM(@barcode));", destination, tx))
                {
                    cmd.Parameters.Add("@id", SqlDbType.UniqueIdentifier).Value = kalaId;
                    // The barcode is sent as nvarchar of length 200.
                    cmd.Parameters.Add("@barcode", SqlDbType.NVarChar, 200).Value = barcode;
                    exists = cmd.ExecuteScalar() != null;
                }
                if (!exists)
                {
                    InsertGenericRow(destination, tx, "KalaBarcode", row, companyId, globalCompanyId);
                    result.DependencyInsertedCount++;
                }
            }
        }

        /// <summary>
        /// Throws when another destination row (a different GUID) already has the same business
        /// key. The key is converted to nvarchar and trimmed on both sides, so a numeric KalaNo
        /// 1001 matches the text "1001"; case rules follow the database collation. A blank value or
        /// a missing column skips the check.
        /// </summary>
        private static void EnsureNoBusinessKeyConflict(SqlConnection destination, SqlTransaction tx, string table, string guidColumn, Guid id, string businessKey, string value, string title)
        {
            if (string.IsNullOrWhiteSpace(value)) return;
            if (!ColumnExists(destination, tx, table, businessKey)) return;
            string sql = "SELECT TOP 1 CONVERT(nvarchar(50),[" + guidColumn + "]) FROM dbo.[" + table + "] WHERE LTRIM(RTRIM(CONVERT(nvarchar(4000),[" + businessKey + "])))=LTRIM(RTRIM(@v)) AND [" + guidColumn + "]<>@id;";
            using (var cmd = new SqlCommand(sql, destination, tx))
            {
                cmd.Parameters.Add("@v", SqlDbType.NVarChar, 4000).Value = value;
                cmd.Parameters.Add("@id", SqlDbType.UniqueIdentifier).Value = id;
                object other = cmd.ExecuteScalar();
                if (other != null && other != DBNull.Value)
                    throw new InvalidOperationException(title + " با کد «" + value + "» در مقصد با GUID دیگری وجود دارد. ابتدا کد رکورد مقصد را در خود باتیز اصلاح کنید.");
            }
        }

        /// <summary>
        /// Returns true only when an existing destination row was updated. It returns false both
        /// when nothing was written (empty GUID, missing table, row not in source) and when a row
        /// was inserted.
        /// </summary>
        private bool UpsertGuidRowIfExists(SqlConnection source, SqlConnection destination, SqlTransaction tx, string table, string guidColumn, Guid id, int companyId, Guid? globalCompanyId)
        {
            if (id == Guid.Empty || !TableExists(source, null, table) || !TableExists(destination, tx, table)) return false;
            var row = ReadSingleRow(source, null, table, guidColumn, id);
            if (row == null) return false;
            return UpsertRow(destination, tx, table, guidColumn, id, row, companyId, globalCompanyId);
        }

        /// <summary>
        /// Same as UpsertGuidRowIfExists, but a missing source row is an error rather than a skip.
        /// </summary>
        private bool UpsertGuidRow(SqlConnection source, SqlConnection destination, SqlTransaction tx, string table, string guidColumn, Guid id, int companyId, Guid? globalCompanyId)
        {
            var row = ReadSingleRow(source, null, table, guidColumn, id);
            if (row == null) throw new InvalidOperationException("رکورد " + table + " با GUID " + id + " در مبدأ پیدا نشد.");
            return UpsertRow(destination, tx, table, guidColumn, id, row, companyId, globalCompanyId);
        }

        /// <summary>
        /// Existence is checked inside the transaction, so rows inserted earlier in this transfer
        /// count as existing. Returns whether the row existed before the write.
        /// </summary>
        private static bool UpsertRow(SqlConnection destination, SqlTransaction tx, string table, string guidColumn, Guid id, DataRow row, int companyId, Guid? globalCompanyId)
        {
            bool existed = RecordExists(destination, tx, table, guidColumn, id);
            if (existed) UpdateGenericRow(destination, tx, table, guidColumn, id, row, companyId, globalCompanyId);
            else InsertGenericRow(destination, tx, table, row, companyId, globalCompanyId);
            return existed;
        }

        /// <summary>
        /// The column list comes from the destination schema: writable columns that the source row
        /// also has, plus CompanyID and GCompanyID. Destination-only columns fall back to their
        /// defaults or NULL, and source-only columns are dropped. Server-generated columns are
        /// never written, so identity values are assigned anew.
        /// </summary>
        private static void InsertGenericRow(SqlConnection connection, SqlTransaction tx, string table, DataRow sourceRow, int companyId, Guid? globalCompanyId)
        {
            var targetColumns = ReadTableColumns(connection, tx, table)
                .Where(x => IsWritable(x) && (sourceRow.Table.Columns.Contains(x.Name) || IsCompanyColumn(x.Name)))
                .ToList();
            // Throws rather than run an INSERT with an empty column list.
            if (targetColumns.Count == 0) throw new InvalidOperationException("ستون قابل انتقالی برای جدول " + table + " پیدا نشد.");
            string columns = string.Join(",", targetColumns.Select(x => "[" + x.Name + "]"));
            // Parameters are named by position (@p0, @p1, …), matching the column order
            // AddWriteParameters walks.
            string values = string.Join(",", targetColumns.Select((x, i) => "@p" + i));
            string sql = "INSERT INTO dbo.[" + table + "] (" + columns + ") VALUES (" + values + ");";
            using (var cmd = new SqlCommand(sql, connection, tx))
            {
                AddWriteParameters(cmd, sourceRow, targetColumns, companyId, globalCompanyId);
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// The GUID key column is excluded from SET and used in WHERE. When no columns are left,
        /// the update is silently skipped.
        /// </summary>
        private static void UpdateGenericRow(SqlConnection connection, SqlTransaction tx, string table, string guidColumn, Guid id, DataRow sourceRow, int companyId, Guid? globalCompanyId)
        {
            var targetColumns = ReadTableColumns(connection, tx, table)
                .Where(x => IsWritable(x) && !string.Equals(x.Name, guidColumn, StringComparison.OrdinalIgnoreCase) && (sourceRow.Table.Columns.Contains(x.Name) || IsCompanyColumn(x.Name)))
                .ToList();
            if (targetColumns.Count == 0) return;
            string assignments = string.Join(",", targetColumns.Select((x, i) => "[" + x.Name + "]=@p" + i));
            string sql = "UPDATE dbo.[" + table + "] SET " + assignments + " WHERE [" + guidColumn + "]=@id;";
            using (var cmd = new SqlCommand(sql, connection, tx))
            {
                AddWriteParameters(cmd, sourceRow, targetColumns, companyId, globalCompanyId);
                cmd.Parameters.Add("@id", SqlDbType.UniqueIdentifier).Value = id;
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// CompanyID always takes the destination company id. GCompanyID takes globalCompanyId when
        /// it has a value and the source value otherwise. Any other column takes the source value,
        /// or DBNull when the source lacks it. For example, with globalCompanyId null and no
        /// GCompanyID column in the source, that column is written as NULL.
        /// </summary>
        private static void AddWriteParameters(SqlCommand cmd, DataRow sourceRow, IList<TableColumn> columns, int companyId, Guid? globalCompanyId)
        {
            for (int i = 0; i < columns.Count; i++)
            {
                var c = columns[i];
                object value;
                if (string.Equals(c.Name, "CompanyID", StringComparison.OrdinalIgnoreCase)) value = companyId;
                else if (string.Equals(c.Name, "GCompanyID", StringComparison.OrdinalIgnoreCase) && globalCompanyId.HasValue) value = globalCompanyId.Value;
                else value = sourceRow.Table.Columns.Contains(c.Name) ? sourceRow[c.Name] : DBNull.Value;
                // AddWithValue infers the SQL type from the CLR value; a DBNull from a binary
                // source column is typed as varbinary so it converts to binary or image columns.
                var p = cmd.Parameters.AddWithValue("@p" + i, value ?? DBNull.Value);
                if ((value == null || value == DBNull.Value) && sourceRow.Table.Columns.Contains(c.Name) && sourceRow.Table.Columns[c.Name].DataType == typeof(byte[]))
                    p.SqlDbType = SqlDbType.VarBinary;
            }
        }

        private static bool IsCompanyColumn(string name)
        {
            return string.Equals(name, "CompanyID", StringComparison.OrdinalIgnoreCase)
                || string.Equals(name, "GCompanyID", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Identity, computed and timestamp or rowversion columns are generated by the server and
        /// cannot be written directly.
        /// </summary>
        private static bool IsWritable(TableColumn c)
        {
            return !c.IsIdentity && !c.IsComputed && !c.IsTimestamp;
        }

        /// <summary>
        /// Schema facts for one destination column, enough to decide whether it may be written and
        /// whether it belongs in a signature.
        /// </summary>
        private sealed class TableColumn
        {
            public string Name { get; set; }
            public bool IsIdentity { get; set; }
            public bool IsComputed { get; set; }
            public bool IsTimestamp { get; set; }
        }

        /// <summary>
        /// Returns the columns of dbo.table in column_id order. An unknown table makes OBJECT_ID
        /// null, so the list is empty. Timestamp is detected by the user type name, so an alias
        /// type built on rowversion is not recognised.
        /// </summary>
        private static List<TableColumn> ReadTableColumns(SqlConnection connection, SqlTransaction tx, string table)
        {
            var result = new List<TableColumn>();
            using (var cmd = new SqlCommand(
                "SELECT c.name, c.is_identity, c.is_computed, t.name AS TypeName\n" +
                "FROM sys.columns c INNER JOIN sys.types t ON c.user_type_id=t.user_type_id\n" +
                "WHERE c.object_id=OBJECT_ID(@table) ORDER BY c.column_id;", connection, tx))
            {
                cmd.Parameters.Add("@table", SqlDbType.NVarChar, 300).Value = "dbo." + table;
                using (var r = cmd.ExecuteReader())
                {
                    while (r.Read())
                    {
                        result.Add(new TableColumn
                        {
                            Name = Convert.ToString(r["name"]),
                            IsIdentity = Convert.ToBoolean(r["is_identity"]),
                            IsComputed = Convert.ToBoolean(r["is_computed"]),
                            IsTimestamp = string.Equals(Convert.ToString(r["TypeName"]), "timestamp", StringComparison.OrdinalIgnoreCase)
                                || string.Equals(Convert.ToString(r["TypeName"]), "rowversion", StringComparison.OrdinalIgnoreCase)
                        });
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Returns a disconnected DataTable filled by SqlDataAdapter. The table and column names
        /// are placed into the SQL text in brackets, and only the filter value is a parameter. With
        /// no filter column, every row is returned.
        /// </summary>
        private static DataTable ReadRows(SqlConnection connection, SqlTransaction tx, string table, string filterColumn, object filterValue)
        {
            string sql = "SELECT * FROM dbo.[" + table + "]";
            if (!string.IsNullOrWhiteSpace(filterColumn)) sql += " WHERE [" + filterColumn + "]=@v";
            sql += ";";
            using (var cmd = new SqlCommand(sql, connection, tx))
            {
                if (!string.IsNullOrWhiteSpace(filterColumn)) cmd.Parameters.AddWithValue("@v", filterValue ?? DBNull.Value);
                using (var adapter = new SqlDataAdapter(cmd))
                {
                    var table2 = new DataTable();
                    adapter.Fill(table2);
                    return table2;
                }
            }
        }

        /// <summary>
        /// Returns null, not an empty table, when the table is missing, so callers can tell "no
        /// table" apart from "no rows".
        /// </summary>
        private static DataTable ReadRowsIfTableExists(SqlConnection connection, SqlTransaction tx, string table, string filterColumn, object filterValue)
        {
            return TableExists(connection, tx, table) ? ReadRows(connection, tx, table, filterColumn, filterValue) : null;
        }

        /// <summary>
        /// Returns null when the table or key column is missing or no row matches; when several
        /// rows share the GUID, only the first one returned is used.
        /// </summary>
        private static DataRow ReadSingleRow(SqlConnection connection, SqlTransaction tx, string table, string guidColumn, Guid id)
        {
            if (!TableExists(connection, tx, table) || !ColumnExists(connection, tx, table, guidColumn)) return null;
            var t = ReadRows(connection, tx, table, guidColumn, id);
            return t.Rows.Count == 0 ? null : t.Rows[0];
        }

        /// <summary>
        /// The 'U' type restricts the check to user tables, so a view of that name counts as
        /// missing.
        /// </summary>
        private static bool TableExists(SqlConnection connection, SqlTransaction tx, string table)
        {
            using (var cmd = new SqlCommand("SELECT CASE WHEN OBJECT_ID(@n,'U') IS NULL THEN 0 ELSE 1 END;", connection, tx))
            {
                cmd.Parameters.Add("@n", SqlDbType.NVarChar, 300).Value = "dbo." + table;
                return Convert.ToInt32(cmd.ExecuteScalar()) == 1;
            }
        }

        /// <summary>
        /// COL_LENGTH returns NULL when either the table or the column does not exist, so both
        /// cases give false.
        /// </summary>
        private static bool ColumnExists(SqlConnection connection, SqlTransaction tx, string table, string column)
        {
            using (var cmd = new SqlCommand("SELECT CASE WHEN COL_LENGTH(@t,@c) IS NULL THEN 0 ELSE 1 END;", connection, tx))
            {
                cmd.Parameters.Add("@t", SqlDbType.NVarChar, 300).Value = "dbo." + table;
                cmd.Parameters.Add("@c", SqlDbType.NVarChar, 300).Value = column;
                return Convert.ToInt32(cmd.ExecuteScalar()) == 1;
            }
        }

        /// <summary>
        /// Returns false without querying for an empty GUID or when the table or key column is
        /// missing.
        /// </summary>
        private static bool RecordExists(SqlConnection connection, SqlTransaction tx, string table, string keyColumn, Guid id)
        {
            if (id == Guid.Empty || !TableExists(connection, tx, table) || !ColumnExists(connection, tx, table, keyColumn)) return false;
            using (var cmd = new SqlCommand("SELECT TOP 1 1 FROM dbo.[" + table + "] WHERE [" + keyColumn + "]=@id;", connection, tx))
            {
                cmd.Parameters.Add("@id", SqlDbType.UniqueIdentifier).Value = id;
                return cmd.ExecuteScalar() != null;
            }
        }

        /// <summary>
        /// Company columns plus server-generated ones are left out, so the same record in two
        /// databases with different company ids or identity values gets equal signatures.
        /// </summary>
        private static HashSet<string> ReadIgnoredSignatureColumns(SqlConnection connection, SqlTransaction tx, string table)
        {
            var result = new HashSet<string>(StringComparer.OrdinalIgnoreCase) { "CompanyID", "GCompanyID" };
            foreach (var c in ReadTableColumns(connection, tx, table))
                if (c.IsIdentity || c.IsComputed || c.IsTimestamp) result.Add(c.Name);
            return result;
        }

        /// <summary>
        /// Columns are sorted by name ignoring case and written as uppercase "NAME=value|", so
        /// column order does not matter. A row {Name="X", Code=5, CompanyID=1} with CompanyID
        /// ignored gives "CODE=5|NAME=X|".
        /// </summary>
        internal static string BuildRowSignature(DataRow row, HashSet<string> ignored)
        {
            var sb = new System.Text.StringBuilder();
            foreach (DataColumn c in row.Table.Columns.Cast<DataColumn>().OrderBy(x => x.ColumnName, StringComparer.OrdinalIgnoreCase))
            {
                if (ignored != null && ignored.Contains(c.ColumnName)) continue;
                sb.Append(c.ColumnName.ToUpperInvariant()).Append('=').Append(NormalizeValue(row[c])).Append('|');
            }
            return sb.ToString();
        }

        /// <summary>
        /// Row signatures are sorted ordinally before joining with "#", so the row order returned
        /// by the server does not change the result. No rows gives an empty string.
        /// </summary>
        private static string BuildTableSignature(SqlConnection connection, SqlTransaction tx, string table, DataTable rows)
        {
            if (rows == null || rows.Rows.Count == 0) return string.Empty;
            var ignored = ReadIgnoredSignatureColumns(connection, tx, table);
            var rowSignatures = rows.Rows.Cast<DataRow>().Select(x => BuildRowSignature(x, ignored)).OrderBy(x => x, StringComparer.Ordinal).ToList();
            return string.Join("#", rowSignatures.ToArray());
        }

        /// <summary>
        /// Builds one table signature per distinct id, then sorts them, so the order of the ids
        /// passed in does not matter. A missing table or filter column gives an empty string.
        /// </summary>
        private static string BuildGuidReferencedSignature(SqlConnection connection, string table, string filterColumn, IEnumerable<Guid> ids)
        {
            if (!TableExists(connection, null, table) || !ColumnExists(connection, null, table, filterColumn)) return string.Empty;
            var signatures = new List<string>();
            foreach (var id in ids.Distinct())
            {
                var rows = ReadRows(connection, null, table, filterColumn, id);
                signatures.Add(BuildTableSignature(connection, null, table, rows));
            }
            signatures.Sort(StringComparer.Ordinal);
            return string.Join("#", signatures.ToArray());
        }

        /// <summary>
        /// Returns the row count for display. Nothing is appended when the table is missing, but an
        /// empty string is appended when the table exists with no matching rows.
        /// </summary>
        private static int AppendRelatedSignature(SqlConnection connection, List<string> signatures, string table, string foreignColumn, Guid id)
        {
            var rows = ReadRowsIfTableExists(connection, null, table, foreignColumn, id);
            if (rows == null) return 0;
            signatures.Add(BuildTableSignature(connection, null, table, rows));
            return rows.Rows.Count;
        }

        /// <summary>
        /// Adds the full signature of one referenced master row; nothing is added when the column
        /// is absent, the GUID is empty, or the row cannot be found.
        /// </summary>
        private static void AppendReferencedMasterSignature(SqlConnection connection, List<string> signatures, DataRow sourceRow, string sourceColumn, string table, string keyColumn)
        {
            if (!sourceRow.Table.Columns.Contains(sourceColumn)) return;
            Guid id = GetGuid(sourceRow[sourceColumn]);
            if (id == Guid.Empty) return;
            var row = ReadSingleRow(connection, null, table, keyColumn, id);
            if (row != null) signatures.Add(BuildRowSignature(row, ReadIgnoredSignatureColumns(connection, null, table)));
        }

        /// <summary>
        /// Collects the distinct non-empty GUIDs of one column; a null table or a missing column
        /// gives an empty set.
        /// </summary>
        private static HashSet<Guid> GetGuidSet(DataTable table, string column)
        {
            var set = new HashSet<Guid>();
            if (table == null || !table.Columns.Contains(column)) return set;
            foreach (DataRow row in table.Rows)
            {
                Guid id = GetGuid(row[column]);
                if (id != Guid.Empty) set.Add(id);
            }
            return set;
        }

        /// <summary>
        /// Turns a cell into stable text for comparison. Null and DBNull become "&lt;NULL&gt;", so
        /// they differ from an empty string. Byte arrays become Base64, DateTime uses the
        /// round-trip "O" format with fractional seconds, and other values use invariant culture,
        /// so 1.5m is "1.5" whatever the machine's culture.
        /// </summary>
        private static string NormalizeValue(object value)
        {
            if (value == null || value == DBNull.Value) return "<NULL>";
            byte[] bytes = value as byte[];
            if (bytes != null) return Convert.ToBase64String(bytes);
            if (value is DateTime) return ((DateTime)value).ToString("O", CultureInfo.InvariantCulture);
            return Convert.ToString(value, CultureInfo.InvariantCulture) ?? string.Empty;
        }

        /// <summary>
        /// Only trims; case is handled by the dictionary's ignore-case comparer.
        /// </summary>
        private static string NormalizeKey(string value)
        {
            return (value ?? string.Empty).Trim();
        }

        /// <summary>
        /// Anything null, DBNull or not parseable as a GUID yields Guid.Empty, which callers treat
        /// as "no reference".
        /// </summary>
        private static Guid GetGuid(object value)
        {
            Guid id;
            return value == null || value == DBNull.Value || !Guid.TryParse(Convert.ToString(value), out id) ? Guid.Empty : id;
        }

        private static Guid GetGuidValue(DataRow row, string column)
        {
            return row.Table.Columns.Contains(column) ? GetGuid(row[column]) : Guid.Empty;
        }

        /// <summary>
        /// Null row, missing column or DBNull give an empty string; other values are formatted with
        /// the current culture.
        /// </summary>
        private static string GetString(DataRow row, string column)
        {
            return row == null || !row.Table.Columns.Contains(column) || row[column] == DBNull.Value ? string.Empty : Convert.ToString(row[column], CultureInfo.CurrentCulture) ?? string.Empty;
        }

        /// <summary>
        /// A false result counts as an insert; callers pass the flag returned by the upsert
        /// methods.
        /// </summary>
        private static void CountDependency(InventoryMasterTransferResult result, bool existed)
        {
            if (existed) result.DependencyUpdatedCount++; else result.DependencyInsertedCount++;
        }

        /// <summary>
        /// Any kind other than KalaGroup and Kala maps to tblInv, and the three methods below
        /// follow the same rule.
        /// </summary>
        private static string GetMainTable(InventoryMasterKind kind)
        {
            return kind == InventoryMasterKind.KalaGroup ? "KalaGroup" : (kind == InventoryMasterKind.Kala ? "tblKala" : "tblInv");
        }

        private static string GetGuidColumn(InventoryMasterKind kind)
        {
            return kind == InventoryMasterKind.KalaGroup ? "GGroupID" : (kind == InventoryMasterKind.Kala ? "GKalaID" : "GInvID");
        }

        private static string GetCodeColumn(InventoryMasterKind kind)
        {
            return kind == InventoryMasterKind.KalaGroup ? "GroupCode" : (kind == InventoryMasterKind.Kala ? "KalaNo" : "InvCode");
        }

        private static string GetNameColumn(InventoryMasterKind kind)
        {
            return kind == InventoryMasterKind.KalaGroup ? "GroupName" : (kind == InventoryMasterKind.Kala ? "KalaName" : "InvName");
        }

        /// <summary>
        /// Throws with the dbo-qualified table name when the table is missing.
        /// </summary>
        private static void EnsureTable(SqlConnection connection, string table)
        {
            if (!TableExists(connection, null, table)) throw new InvalidOperationException("جدول dbo." + table + " در دیتابیس پیدا نشد.");
        }

        private static void RequireColumn(SqlConnection connection, string table, string column)
        {
            if (!ColumnExists(connection, null, table, column)) throw new InvalidOperationException("ستون " + table + "." + column + " در دیتابیس پیدا نشد.");
        }

        /// <summary>
        /// Nulls raise ArgumentNullException with the public parameter names. Each profile's own
        /// Validate runs next, and the call throws when PointsToSameDatabase reports that both
        /// profiles target the same database.
        /// </summary>
        private static void ValidateProfiles(ConnectionProfile source, ConnectionProfile destination)
        {
            if (source == null) throw new ArgumentNullException("sourceProfile");
            if (destination == null) throw new ArgumentNullException("destinationProfile");
            source.Validate();
            destination.Validate();
            if (source.PointsToSameDatabase(destination)) throw new InvalidOperationException("دیتابیس مبدأ و مقصد یکسان هستند.");
        }
    }
}
