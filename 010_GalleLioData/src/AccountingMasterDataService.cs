/*
 * Compares accounting master data (detail groups in tblDetailGroup and their sub-details in
 * tblSubDetailGroup) between a source and a destination SQL Server database, and copies selected
 * source rows into the destination. Items are matched by GUID, then checked for a clash on trimmed
 * name or code, then compared by a text signature built from every comparable column. That gives
 * each source item a MasterDataComparisonStatus. The transfer methods rebuild that comparison from
 * the live databases and refuse the whole batch if any selected item is in conflict or lacks its
 * parent. They then insert or update rows column by column inside one destination transaction. For
 * some group types the rows of a related table keyed by GSubDetailID are compared and copied too,
 * and for type 1 so are customer groups and customer-to-group links.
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
    /// <summary>
    /// Stateless apart from the connection-string builder, so one instance can serve repeated load
    /// and transfer calls. Every public method opens its own short-lived connections and reads the
    /// schema again, which means column sets may differ between source and destination.
    /// </summary>
    public sealed class AccountingMasterDataService
    {
        /// <summary>
        /// Shared by every read and write path to turn a ConnectionProfile into a connection
        /// string; it is the only instance field.
        /// </summary>
        private readonly SqlServerConnectionService connectionService = new SqlServerConnectionService();

        /// <summary>
        /// Reads both sides' detail groups, marks each source item with a status, and returns both
        /// lists sorted by group type code and then by name using current-culture, case-insensitive
        /// ordering. Profiles must be non-null, valid and point to different databases.
        /// </summary>
        public DetailGroupComparisonResult LoadDetailGroups(ConnectionProfile sourceProfile, ConnectionProfile destinationProfile)
        {
            ValidateProfiles(sourceProfile, destinationProfile);

            // Both lists must be fully loaded before comparison, because
            // ApplyDetailGroupComparison indexes the destination list by GUID and by name.
            List<DetailGroupItem> source = ReadDetailGroups(sourceProfile);
            List<DetailGroupItem> destination = ReadDetailGroups(destinationProfile);
            ApplyDetailGroupComparison(source, destination);

            DetailGroupComparisonResult result = new DetailGroupComparisonResult();
            // Sorting happens after comparison, so the statuses are already set on the objects
            // being added.
            result.SourceItems.AddRange(source.OrderBy(x => x.GroupTypeCode).ThenBy(x => x.DetailName, StringComparer.CurrentCultureIgnoreCase));
            result.DestinationItems.AddRange(destination.OrderBy(x => x.GroupTypeCode).ThenBy(x => x.DetailName, StringComparer.CurrentCultureIgnoreCase));

            return result;
        }

        /// <summary>
        /// Source-only variant for pickers: no destination is read and no ComparisonStatus is
        /// assigned, so items keep whatever default the type gives them.
        /// </summary>
        public IList<DetailGroupItem> LoadSourceDetailGroups(ConnectionProfile sourceProfile)
        {
            if (sourceProfile == null)
                throw new ArgumentNullException("sourceProfile");

            sourceProfile.Validate();

            return ReadDetailGroups(sourceProfile)
                .OrderBy(x => x.GroupTypeCode)
                .ThenBy(x => x.DetailName, StringComparer.CurrentCultureIgnoreCase)
                .ToList();
        }

        /// <summary>
        /// Builds the sub-detail comparison for one source group. The destination group is located
        /// by the same GUID, not by name. If it is missing, the destination list stays empty and
        /// every source item becomes ParentMissingInDestination.
        /// </summary>
        public SubDetailComparisonResult LoadSubDetails(ConnectionProfile sourceProfile, ConnectionProfile destinationProfile, Guid sourceGroupId)
        {
            ValidateProfiles(sourceProfile, destinationProfile);

            // Guid.Empty is rejected up front; it would otherwise fail later with the less
            // specific "group not found" error.
            if (sourceGroupId == Guid.Empty)
                throw new InvalidOperationException("گروه تفصیلی انتخاب نشده است.");

            List<DetailGroupItem> sourceGroups = ReadDetailGroups(sourceProfile);
            List<DetailGroupItem> destinationGroups = ReadDetailGroups(destinationProfile);

            DetailGroupItem sourceGroup = sourceGroups.FirstOrDefault(x => x.GDetailId == sourceGroupId);
            if (sourceGroup == null)
                throw new InvalidOperationException("گروه تفصیلی انتخاب‌شده در دیتابیس مبدأ پیدا نشد.");

            // Matches the destination group on GDetailId, so a destination group with the same
            // name but a different GUID counts as absent here.
            DetailGroupItem destinationGroup = destinationGroups.FirstOrDefault(x => x.GDetailId == sourceGroup.GDetailId);
            List<SubDetailItem> sourceItems = ReadSubDetails(sourceProfile, sourceGroup.GDetailId, sourceGroup.GroupTypeCode);
            List<SubDetailItem> destinationItems = destinationGroup == null
                ? new List<SubDetailItem>()
                : ReadSubDetails(destinationProfile, destinationGroup.GDetailId, destinationGroup.GroupTypeCode);

            // Related-table details are merged into each item's DataSignature before comparison,
            // so differences in the related rows make an otherwise identical sub-detail
            // ExistsDifferent.
            LoadRelatedInformation(sourceProfile, sourceItems, sourceGroup.GroupTypeCode);
            if (destinationGroup != null)
                LoadRelatedInformation(destinationProfile, destinationItems, destinationGroup.GroupTypeCode);

            // The third argument tells the comparer whether a parent exists; when it is false,
            // each source item is short-circuited to ParentMissingInDestination.
            ApplySubDetailComparison(sourceItems, destinationItems, destinationGroup != null);

            // If the group type code differs between the two sides, the related tables may differ
            // as well. Every source item is therefore forced to Conflict, overriding the status
            // just computed. ThrowIfProblems will then block any transfer from this group.
            if (destinationGroup != null && destinationGroup.GroupTypeCode != sourceGroup.GroupTypeCode)
            {
                foreach (SubDetailItem item in sourceItems)
                {
                    item.ComparisonStatus = MasterDataComparisonStatus.Conflict;
                    item.ConflictMessage = "نوع گروه تفصیلی در مبدأ و مقصد یکسان نیست. ابتدا خود گروه تفصیلی را همگام‌سازی کنید و سپس اطلاعات را بازخوانی کنید.";
                }
            }

            SubDetailComparisonResult result = new SubDetailComparisonResult
            {
                SourceGroup = sourceGroup,
                DestinationGroup = destinationGroup
            };

            // Source and destination lists are sorted the same way so the two grids line up by
            // code.
            result.SourceItems.AddRange(sourceItems.OrderBy(x => x.SubDetailCode, StringComparer.CurrentCultureIgnoreCase));
            result.DestinationItems.AddRange(destinationItems.OrderBy(x => x.SubDetailCode, StringComparer.CurrentCultureIgnoreCase));
            return result;
        }

        /// <summary>
        /// Copies the selected detail groups into the destination. Selection is re-resolved against
        /// a fresh comparison, conflicts abort before any write, ReadyToTransfer rows are inserted,
        /// and ExistsDifferent rows are updated by GDetailID. CompanyID is forced to
        /// destinationCompanyId and GCompanyID to destinationGlobalCompanyId when one is given.
        /// </summary>
        public AccountingMasterTransferResult TransferDetailGroups(
            ConnectionProfile sourceProfile,
            ConnectionProfile destinationProfile,
            IEnumerable<Guid> selectedIds,
            int destinationCompanyId,
            Guid? destinationGlobalCompanyId)
        {
            // Drops Guid.Empty and duplicates; an empty result throws with the supplied message,
            // so RequestedCount counts distinct real ids.
            List<Guid> requested = NormalizeSelectedIds(selectedIds, "حداقل یک گروه تفصیلی را برای انتقال انتخاب کنید.");
            // The comparison is rebuilt here instead of taken from the caller, so statuses reflect
            // both databases at transfer time.
            DetailGroupComparisonResult loaded = LoadDetailGroups(sourceProfile, destinationProfile);
            // ToDictionary needs GDetailID to be unique among the loaded source items; a repeated
            // GUID makes it throw ArgumentException.
            Dictionary<Guid, DetailGroupItem> sourceById = loaded.SourceItems.ToDictionary(x => x.GDetailId, x => x);
            // Any selected id no longer in the source aborts the whole transfer rather than
            // silently skipping it.
            List<DetailGroupItem> selected = ResolveSelected(requested, sourceById,
                "یکی از گروه‌های انتخاب‌شده دیگر در مبدأ وجود ندارد. اطلاعات را بازخوانی کنید.");

            // Every selected item is checked before any write. Titles fall back to the group name
            // when an item carries no message.
            ThrowIfProblems(selected.Select(x => new TransferProblem(x.ComparisonStatus, x.ConflictMessage, x.DetailName)));

            AccountingMasterTransferResult result = new AccountingMasterTransferResult { RequestedCount = requested.Count };
            // Only these two statuses cause writes; ExistsSame items are counted below but left
            // untouched.
            List<DetailGroupItem> operations = selected
                .Where(x => x.ComparisonStatus == MasterDataComparisonStatus.ReadyToTransfer ||
                            x.ComparisonStatus == MasterDataComparisonStatus.ExistsDifferent)
                .ToList();

            // Example: selecting 5 groups where 2 are ExistsSame, 2 ReadyToTransfer and 1
            // ExistsDifferent gives RequestedCount 5, ExistingSameCount 2, and later InsertedCount
            // 2 and UpdatedCount 1.
            result.ExistingSameCount = selected.Count(x => x.ComparisonStatus == MasterDataComparisonStatus.ExistsSame);

            // Nothing to write, so no destination connection is opened.
            if (operations.Count == 0)
                return result;

            // Full source rows (SELECT *) are fetched only for the items being written; the
            // comparison lists hold just a few projected columns.
            DataTable sourceRows = ReadRowsByGuid(sourceProfile, "tblDetailGroup", "GDetailID", operations.Select(x => x.GDetailId).ToList());
            // Keyed by GUID so each operation can find its row. A source row whose GUID does not
            // parse throws here, before the destination is touched.
            Dictionary<Guid, DataRow> sourceRowById = BuildRowMap(sourceRows, "GDetailID", "tblDetailGroup");

            string destinationConnection = connectionService.BuildConnectionString(destinationProfile);
            using (SqlConnection connection = new SqlConnection(destinationConnection))
            {
                connection.Open();
                EnsureTable(connection, "tblDetailGroup");
                // Destination metadata decides which columns are written. Source columns the
                // destination lacks are ignored, and identity, computed, generated and rowversion
                // columns are excluded.
                List<TableColumn> metadata = ReadTableColumns(connection, "tblDetailGroup");
                // Runs before the transaction opens, so a missing required column or a missing
                // destination company GUID stops the transfer with no partial writes.
                ValidateDestinationColumns("tblDetailGroup", metadata, sourceRows.Columns, destinationGlobalCompanyId);
                List<TableColumn> writeColumns = BuildWriteColumns(metadata, sourceRows.Columns, destinationGlobalCompanyId);

                // All inserts and updates share one transaction, so the batch lands entirely or
                // not at all.
                using (SqlTransaction transaction = connection.BeginTransaction(IsolationLevel.ReadCommitted))
                {
                    try
                    {
                        foreach (DetailGroupItem item in operations)
                        {
                            DataRow row = sourceRowById[item.GDetailId];
                            // ReadyToTransfer means no destination row has this GUID, so an insert
                            // is used; otherwise the row exists and is overwritten by GUID.
                            if (item.ComparisonStatus == MasterDataComparisonStatus.ReadyToTransfer)
                            {
                                InsertGenericRow(connection, transaction, "tblDetailGroup", row, writeColumns,
                                    destinationCompanyId, destinationGlobalCompanyId);
                                result.InsertedCount++;
                            }
                            else
                            {
                                UpdateGenericRow(connection, transaction, "tblDetailGroup", "GDetailID", item.GDetailId,
                                    row, writeColumns, destinationCompanyId, destinationGlobalCompanyId);
                                result.UpdatedCount++;
                            }
                        }

                        transaction.Commit();
                    }
                    catch
                    {
                        // Rollback errors are swallowed so the original exception is the one
                        // rethrown.
                        try { transaction.Rollback(); } catch { }
                        throw;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Copies selected sub-details of one group into the destination, together with their
        /// related-table rows. For group type 1 it also copies customer groups and
        /// customer-to-group links. The destination must already hold the parent group under the
        /// same GUID. Writes run in one transaction in this order: customer groups, sub-details,
        /// related rows, then links.
        /// </summary>
        public AccountingMasterTransferResult TransferSubDetails(
            ConnectionProfile sourceProfile,
            ConnectionProfile destinationProfile,
            Guid sourceGroupId,
            IEnumerable<Guid> selectedIds,
            int destinationCompanyId,
            Guid? destinationGlobalCompanyId)
        {
            List<Guid> requested = NormalizeSelectedIds(selectedIds, "حداقل یک تفصیلی را برای انتقال انتخاب کنید.");
            // Re-runs the full sub-detail comparison, including related-table signatures, so
            // statuses are current at transfer time.
            SubDetailComparisonResult loaded = LoadSubDetails(sourceProfile, destinationProfile, sourceGroupId);
            // Checked explicitly, although the items would also be ParentMissingInDestination, so
            // that the caller gets one clear message instead of a per-item list.
            if (loaded.DestinationGroup == null)
                throw new InvalidOperationException("گروه تفصیلی انتخاب‌شده با همان GUID در مقصد وجود ندارد. ابتدا خود گروه تفصیلی را منتقل کنید.");

            // The dictionary key is GSubDetailId; duplicate GUIDs in the source group make
            // ToDictionary throw.
            Dictionary<Guid, SubDetailItem> sourceById = loaded.SourceItems.ToDictionary(x => x.GSubDetailId, x => x);
            List<SubDetailItem> selected = ResolveSelected(requested, sourceById,
                "یکی از تفصیلی‌های انتخاب‌شده دیگر در مبدأ وجود ندارد. اطلاعات را بازخوانی کنید.");

            // Titles use "code - name" so that messages without text still identify the offending
            // sub-detail.
            ThrowIfProblems(selected.Select(x => new TransferProblem(x.ComparisonStatus, x.ConflictMessage, x.SubDetailCode + " - " + x.SubDetailName)));

            AccountingMasterTransferResult result = new AccountingMasterTransferResult { RequestedCount = requested.Count };
            List<SubDetailItem> operations = selected
                .Where(x => x.ComparisonStatus == MasterDataComparisonStatus.ReadyToTransfer ||
                            x.ComparisonStatus == MasterDataComparisonStatus.ExistsDifferent)
                .ToList();

            result.ExistingSameCount = selected.Count(x => x.ComparisonStatus == MasterDataComparisonStatus.ExistsSame);

            // Type 1 maps to tblCustomer in GetRelatedDefinition. For that type, related and
            // customer-group data are pushed even for selected sub-details that are ExistsSame.
            bool needsRelatedTransfer = loaded.SourceGroup.GroupTypeCode == 1;
            // Example: type 3 with every selection ExistsSame returns right away; type 1 with the
            // same selection goes on to sync the tblCustomer rows and groupings.
            if (operations.Count == 0 && !needsRelatedTransfer)
                return result;

            List<Guid> operationIds = operations.Select(x => x.GSubDetailId).ToList();
            // With no operations, ReadRowsByGuid returns an empty DataTable without touching the
            // source.
            DataTable sourceRows = ReadRowsByGuid(sourceProfile, "tblSubDetailGroup", "GSubDetailID", operationIds);
            Dictionary<Guid, DataRow> sourceRowById = BuildRowMap(sourceRows, "GSubDetailID", "tblSubDetailGroup");

            RelatedDefinition relatedDefinition = GetRelatedDefinition(loaded.SourceGroup.GroupTypeCode);
            DataTable relatedRows = null;
            string relatedPrimaryGuid = null;
            string relatedForeignKey = null;
            if (relatedDefinition != null)
            {
                // Type 1 reads customers for every requested sub-detail; other types only for
                // those being inserted or updated.
                IList<Guid> relatedSelectedIds = needsRelatedTransfer ? requested : operationIds;
                // Also reports which columns act as the related table's GUID key and as its
                // GSubDetailID link, for the destination checks below.
                relatedRows = ReadRelatedRows(sourceProfile, relatedDefinition.TableName, relatedSelectedIds,
                    out relatedPrimaryGuid, out relatedForeignKey);
                result.RelatedTableName = relatedDefinition.TableName;
            }

            DataTable customerGroupRows = null;
            DataTable customerGroupLinkRows = null;
            // Customer groupings are loaded only when customer rows were actually found, which
            // avoids a needless trip to the source.
            if (loaded.SourceGroup.GroupTypeCode == 1 &&
                relatedDefinition != null &&
                string.Equals(relatedDefinition.TableName, "tblCustomer", StringComparison.OrdinalIgnoreCase) &&
                relatedRows != null && relatedRows.Rows.Count > 0)
            {
                LoadCustomerGroupingRows(sourceProfile, relatedRows, out customerGroupRows, out customerGroupLinkRows);
            }

            string destinationConnection = connectionService.BuildConnectionString(destinationProfile);
            using (SqlConnection connection = new SqlConnection(destinationConnection))
            {
                connection.Open();
                // The sub-detail table must exist even when only related rows will be written.
                EnsureTable(connection, "tblSubDetailGroup");

                List<TableColumn> subMetadata = null;
                // Write columns for tblSubDetailGroup are needed only when there are operations;
                // subMetadata stays null otherwise, and the loop that uses it does not run.
                if (operations.Count > 0)
                {
                    List<TableColumn> destinationSubColumns = ReadTableColumns(connection, "tblSubDetailGroup");
                    ValidateDestinationColumns("tblSubDetailGroup", destinationSubColumns, sourceRows.Columns, destinationGlobalCompanyId);
                    subMetadata = BuildWriteColumns(destinationSubColumns, sourceRows.Columns, destinationGlobalCompanyId);
                }

                List<TableColumn> relatedMetadata = null;
                if (relatedDefinition != null && relatedRows != null && relatedRows.Rows.Count > 0)
                {
                    EnsureTable(connection, relatedDefinition.TableName);
                    // The destination's GUID key column must have the same name as the source's,
                    // because rows are matched by that column. A mismatch or a missing key aborts
                    // the transfer.
                    string relatedTablePrimaryGuid = FindPrimaryGuidColumn(connection, relatedDefinition.TableName);
                    if (string.IsNullOrWhiteSpace(relatedTablePrimaryGuid) || !string.Equals(relatedTablePrimaryGuid, relatedPrimaryGuid, StringComparison.OrdinalIgnoreCase))
                        throw new InvalidOperationException("کلید GUID جدول مرتبط " + relatedDefinition.TableName + " بین مبدأ و مقصد همسان نیست. انتقال برای جلوگیری از خرابی ارتباط‌ها متوقف شد.");
                    // The GSubDetailID link column found in the source must also exist in the
                    // destination table.
                    if (!ColumnExists(connection, relatedDefinition.TableName, relatedForeignKey))
                        throw new InvalidOperationException("ستون ارتباطی " + relatedForeignKey + " در جدول " + relatedDefinition.TableName + " مقصد پیدا نشد.");

                    List<TableColumn> destinationRelatedColumns = ReadTableColumns(connection, relatedDefinition.TableName);
                    ValidateDestinationColumns(relatedDefinition.TableName, destinationRelatedColumns, relatedRows.Columns, destinationGlobalCompanyId);
                    relatedMetadata = BuildWriteColumns(destinationRelatedColumns, relatedRows.Columns, destinationGlobalCompanyId);
                }

                List<TableColumn> customerGroupMetadata = null;
                List<TableColumn> customerGroupLinkMetadata = null;
                // Link rows drive the customer-group step; groups are read only for groups those
                // links refer to.
                if (customerGroupLinkRows != null && customerGroupLinkRows.Rows.Count > 0)
                {
                    EnsureTable(connection, "CustomerGroup");
                    EnsureTable(connection, "Customer2Group");
                    RequireColumn(connection, "CustomerGroup", "GCustomerGroupID");
                    // GroupName is required in the destination only if the source table carries
                    // it, since TransferCustomerGroupMasters matches on it.
                    if (ContainsColumn(customerGroupRows.Columns, "GroupName")) RequireColumn(connection, "CustomerGroup", "GroupName");
                    RequireColumn(connection, "Customer2Group", "GCustomer2GroupID");
                    RequireColumn(connection, "Customer2Group", "GCustomerGroupID");
                    RequireColumn(connection, "Customer2Group", "GCustomerID");

                    customerGroupMetadata = ReadTableColumns(connection, "CustomerGroup");
                    customerGroupLinkMetadata = ReadTableColumns(connection, "Customer2Group");
                    ValidateDestinationColumns("CustomerGroup", customerGroupMetadata, customerGroupRows.Columns, destinationGlobalCompanyId);
                    ValidateDestinationColumns("Customer2Group", customerGroupLinkMetadata, customerGroupLinkRows.Columns, destinationGlobalCompanyId);
                    customerGroupMetadata = BuildWriteColumns(customerGroupMetadata, customerGroupRows.Columns, destinationGlobalCompanyId);
                    customerGroupLinkMetadata = BuildWriteColumns(customerGroupLinkMetadata, customerGroupLinkRows.Columns, destinationGlobalCompanyId);
                }

                using (SqlTransaction transaction = connection.BeginTransaction(IsolationLevel.ReadCommitted))
                {
                    try
                    {
                        // Customer groups are written first, sub-details and customers next, and
                        // links last, so that each link's group and customer already exist in the
                        // destination within this transaction.
                        if (customerGroupLinkRows != null && customerGroupLinkRows.Rows.Count > 0)
                        {
                            TransferCustomerGroupMasters(connection, transaction, customerGroupRows, customerGroupMetadata,
                                destinationCompanyId, destinationGlobalCompanyId, result);
                        }

                        foreach (SubDetailItem item in operations)
                        {
                            // The row always comes from the map built above, because operations
                            // and operationIds come from the same list.
                            DataRow row = sourceRowById[item.GSubDetailId];
                            if (item.ComparisonStatus == MasterDataComparisonStatus.ReadyToTransfer)
                            {
                                InsertGenericRow(connection, transaction, "tblSubDetailGroup", row, subMetadata,
                                    destinationCompanyId, destinationGlobalCompanyId);
                                result.InsertedCount++;
                            }
                            else
                            {
                                UpdateGenericRow(connection, transaction, "tblSubDetailGroup", "GSubDetailID", item.GSubDetailId,
                                    row, subMetadata, destinationCompanyId, destinationGlobalCompanyId);
                                result.UpdatedCount++;
                            }
                        }

                        // Related rows are upserted by their own GUID key, independent of their
                        // sub-detail's status. Existence is checked inside the transaction, so
                        // rows added earlier in this batch are seen.
                        if (relatedDefinition != null && relatedRows != null && relatedRows.Rows.Count > 0)
                        {
                            foreach (DataRow row in relatedRows.Rows)
                            {
                                // A related row with an unparsable GUID key throws and rolls back
                                // everything written so far.
                                Guid rowId = GetGuid(row[relatedPrimaryGuid], relatedDefinition.TableName + "." + relatedPrimaryGuid);
                                bool exists = RecordExists(connection, transaction, relatedDefinition.TableName, relatedPrimaryGuid, rowId);
                                if (exists)
                                {
                                    UpdateGenericRow(connection, transaction, relatedDefinition.TableName,
                                        relatedPrimaryGuid, rowId, row, relatedMetadata, destinationCompanyId, destinationGlobalCompanyId);
                                    result.RelatedUpdatedCount++;
                                }
                                else
                                {
                                    InsertGenericRow(connection, transaction, relatedDefinition.TableName,
                                        row, relatedMetadata, destinationCompanyId, destinationGlobalCompanyId);
                                    result.RelatedInsertedCount++;
                                }
                            }
                        }

                        // Links are written after customers and groups; their checks against
                        // existing destination links happen row by row inside
                        // TransferCustomerGroupLinks.
                        if (customerGroupLinkRows != null && customerGroupLinkRows.Rows.Count > 0)
                        {
                            TransferCustomerGroupLinks(connection, transaction, customerGroupLinkRows,
                                customerGroupLinkMetadata, destinationCompanyId, destinationGlobalCompanyId, result);
                        }

                        transaction.Commit();
                    }
                    catch
                    {
                        try { transaction.Rollback(); } catch { }
                        throw;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Reads the source Customer2Group rows for the given customers and the CustomerGroup rows
        /// they point to. Both out tables start empty, so callers can rely on non-null tables even
        /// when there is nothing to copy. Each customer may belong to at most one group, and every
        /// referenced group must exist.
        /// </summary>
        private void LoadCustomerGroupingRows(ConnectionProfile sourceProfile, DataTable customerRows, out DataTable groupRows, out DataTable linkRows)
        {
            groupRows = new DataTable("CustomerGroup");
            linkRows = new DataTable("Customer2Group");
            // Returns empty tables when there are no customers or no GCustomerID column, which
            // leaves the caller's link step skipped.
            if (customerRows == null || customerRows.Rows.Count == 0 || !ContainsColumn(customerRows.Columns, "GCustomerID"))
                return;

            // Customer ids come from the already-read tblCustomer rows; an unparsable GUID throws,
            // and Guid.Empty is dropped.
            List<Guid> customerIds = customerRows.Rows.Cast<DataRow>()
                .Select(x => GetGuid(GetDataRowValue(x, "GCustomerID"), "tblCustomer.GCustomerID"))
                .Where(x => x != Guid.Empty)
                .Distinct()
                .ToList();
            if (customerIds.Count == 0)
                return;

            string sourceConnection = connectionService.BuildConnectionString(sourceProfile);
            using (SqlConnection sourceDatabase = new SqlConnection(sourceConnection))
            {
                sourceDatabase.Open();
                // A source without Customer2Group simply has no groupings to copy. Once it exists,
                // CustomerGroup and the key columns become mandatory.
                if (!TableExists(sourceDatabase, "Customer2Group"))
                    return;

                EnsureTable(sourceDatabase, "CustomerGroup");
                RequireColumn(sourceDatabase, "Customer2Group", "GCustomer2GroupID");
                RequireColumn(sourceDatabase, "Customer2Group", "GCustomerGroupID");
                RequireColumn(sourceDatabase, "Customer2Group", "GCustomerID");
                RequireColumn(sourceDatabase, "CustomerGroup", "GCustomerGroupID");

                linkRows = ReadRelatedRows(sourceDatabase, "Customer2Group", "GCustomerID", customerIds);
                // Example: two link rows for the same customer GUID produce a group with Count()
                // 2, and the transfer aborts naming that GUID.
                var duplicateCustomers = linkRows.Rows.Cast<DataRow>()
                    .GroupBy(x => GetGuid(GetDataRowValue(x, "GCustomerID"), "Customer2Group.GCustomerID"))
                    .Where(x => x.Key != Guid.Empty && x.Count() > 1)
                    .ToList();
                if (duplicateCustomers.Count > 0)
                    throw new InvalidOperationException("مشتری با GUID " + duplicateCustomers[0].Key + " در مبدأ بیش از یک گروه مشتری دارد. ابتدا داده مبدأ را در باتیز اصلاح کنید.");

                // Distinct group ids, so one group shared by many customers is read and written
                // once.
                List<Guid> groupIds = linkRows.Rows.Cast<DataRow>()
                    .Select(x => GetGuid(GetDataRowValue(x, "GCustomerGroupID"), "Customer2Group.GCustomerGroupID"))
                    .Where(x => x != Guid.Empty)
                    .Distinct()
                    .ToList();
                // With no group ids, groupRows stays the empty table created above, and the count
                // check below compares 0 with 0.
                if (groupIds.Count > 0)
                    groupRows = ReadRelatedRows(sourceDatabase, "CustomerGroup", "GCustomerGroupID", groupIds);

                // Row count must equal the distinct id count. Example: links to 3 groups and only
                // 2 CustomerGroup rows found means a dangling reference, so the transfer aborts.
                if (groupRows.Rows.Count != groupIds.Count)
                    throw new InvalidOperationException("یکی از گروه‌های مشتری وابسته در CustomerGroup مبدأ پیدا نشد.");
            }
        }

        /// <summary>
        /// Upserts each source customer group into the destination inside the caller's transaction
        /// and counts each write in the related counters. Before writing, it checks that no other
        /// destination group already uses the same trimmed name under a different GUID.
        /// </summary>
        private static void TransferCustomerGroupMasters(SqlConnection destination, SqlTransaction transaction, DataTable groupRows,
            IList<TableColumn> groupWriteColumns, int destinationCompanyId, Guid? destinationGlobalCompanyId,
            AccountingMasterTransferResult result)
        {
            if (groupRows == null)
                return;

            foreach (DataRow row in groupRows.Rows)
            {
                Guid groupId = GetGuid(GetDataRowValue(row, "GCustomerGroupID"), "CustomerGroup.GCustomerGroupID");
                // A missing GroupName column yields DBNull, which Convert.ToString turns into an
                // empty string; FindGuidByText then returns Guid.Empty and skips the name check.
                string name = Convert.ToString(GetDataRowValue(row, "GroupName"), CultureInfo.CurrentCulture) ?? string.Empty;
                Guid existingByName = FindGuidByText(destination, transaction, "CustomerGroup", "GCustomerGroupID",
                    "GroupName", name);
                // Example: the source group is "Retail" with GUID A, and the destination has
                // "Retail " with GUID B. The trimmed names match and B differs from A, so the
                // transfer aborts.
                if (existingByName != Guid.Empty && existingByName != groupId)
                    throw new InvalidOperationException("گروه مشتری «" + name.Trim() + "» در مقصد با GUID دیگری وجود دارد. ابتدا تعارض را در باتیز مقصد اصلاح کنید.");

                // Existence is keyed on GCustomerGroupID, so a group renamed at source updates the
                // destination row that has the same GUID.
                if (RecordExists(destination, transaction, "CustomerGroup", "GCustomerGroupID", groupId))
                {
                    UpdateGenericRow(destination, transaction, "CustomerGroup", "GCustomerGroupID", groupId, row,
                        groupWriteColumns, destinationCompanyId, destinationGlobalCompanyId);
                    result.RelatedUpdatedCount++;
                }
                else
                {
                    InsertGenericRow(destination, transaction, "CustomerGroup", row, groupWriteColumns,
                        destinationCompanyId, destinationGlobalCompanyId);
                    result.RelatedInsertedCount++;
                }
            }
        }

        /// <summary>
        /// Upserts customer-to-group links in the destination. A destination customer may already
        /// have a link only if it has the same link GUID; any other existing link aborts the
        /// transfer, with a message that depends on whether it points to another group.
        /// </summary>
        private static void TransferCustomerGroupLinks(SqlConnection destination, SqlTransaction transaction, DataTable linkRows,
            IList<TableColumn> linkWriteColumns, int destinationCompanyId, Guid? destinationGlobalCompanyId,
            AccountingMasterTransferResult result)
        {
            if (linkRows == null)
                return;

            foreach (DataRow row in linkRows.Rows)
            {
                Guid linkId = GetGuid(GetDataRowValue(row, "GCustomer2GroupID"), "Customer2Group.GCustomer2GroupID");
                Guid customerId = GetGuid(GetDataRowValue(row, "GCustomerID"), "Customer2Group.GCustomerID");
                Guid groupId = GetGuid(GetDataRowValue(row, "GCustomerGroupID"), "Customer2Group.GCustomerGroupID");
                Guid existingLinkId;
                Guid existingGroupId;
                // Also throws if the destination customer already has two or more links.
                ReadCustomerGroupLink(destination, transaction, customerId, out existingLinkId, out existingGroupId);
                // An empty existingLinkId means the customer has no destination link yet, so the
                // row can be inserted.
                if (existingLinkId != Guid.Empty && existingLinkId != linkId)
                {
                    if (existingGroupId != groupId)
                        throw new InvalidOperationException("مشتری با GUID " + customerId + " در مقصد عضو گروه مشتری دیگری است. ابتدا عضویت مقصد را در باتیز اصلاح کنید.");
                    throw new InvalidOperationException("عضویت گروه مشتری برای GUID مشتری " + customerId + " در مقصد با GUID رابطه متفاوت وجود دارد. ابتدا داده مقصد را اصلاح کنید.");
                }

                // Matched on the link's own GUID; the customer and group columns are overwritten
                // from the source row on update.
                if (RecordExists(destination, transaction, "Customer2Group", "GCustomer2GroupID", linkId))
                {
                    UpdateGenericRow(destination, transaction, "Customer2Group", "GCustomer2GroupID", linkId, row,
                        linkWriteColumns, destinationCompanyId, destinationGlobalCompanyId);
                    result.RelatedUpdatedCount++;
                }
                else
                {
                    InsertGenericRow(destination, transaction, "Customer2Group", row, linkWriteColumns,
                        destinationCompanyId, destinationGlobalCompanyId);
                    result.RelatedInsertedCount++;
                }
            }
        }

        /// <summary>
        /// Returns the GUID of a row whose trimmed text column equals the trimmed text, or
        /// Guid.Empty for blank text, no match or an unparsable value. Case sensitivity follows the
        /// column's collation. TOP 1 means only one of several matches is seen.
        /// </summary>
        private static Guid FindGuidByText(SqlConnection connection, SqlTransaction transaction, string tableName,
            string guidColumn, string textColumn, string text)
        {
            if (string.IsNullOrWhiteSpace(text))
                return Guid.Empty;

            // Identifiers are bracket-quoted through EscapeIdentifier; the compared value travels
            // as a parameter.
            string sql = "SELECT TOP 1 [" + EscapeIdentifier(guidColumn) + "] FROM dbo.[" + EscapeIdentifier(tableName) +
                         "] WHERE LTRIM(RTRIM([" + EscapeIdentifier(textColumn) + "]))=@value;";
            using (SqlCommand command = new SqlCommand(sql, connection, transaction))
            {
                // Parameter length is fixed at 500 characters of NVarChar.
                command.Parameters.Add("@value", SqlDbType.NVarChar, 500).Value = text.Trim();
                object value = command.ExecuteScalar();
                Guid id;
                return value != null && value != DBNull.Value && Guid.TryParse(Convert.ToString(value), out id) ? id : Guid.Empty;
            }
        }

        /// <summary>
        /// Reads a customer's destination link and group ids, leaving both as Guid.Empty when none
        /// exists. Throws if the customer has more than one link.
        /// </summary>
        private static void ReadCustomerGroupLink(SqlConnection connection, SqlTransaction transaction, Guid customerId, out Guid linkId, out Guid groupId)
        {
            linkId = Guid.Empty;
            groupId = Guid.Empty;
            // TOP 2 is enough to tell "one" from "more than one" without reading every link.
            const string sql = "SELECT TOP 2 GCustomer2GroupID,GCustomerGroupID FROM dbo.Customer2Group WHERE GCustomerID=@customerId;";
            using (SqlCommand command = new SqlCommand(sql, connection, transaction))
            {
                command.Parameters.Add("@customerId", SqlDbType.UniqueIdentifier).Value = customerId;
                using (SqlDataReader reader = command.ExecuteReader())
                {
                    int count = 0;
                    while (reader.Read())
                    {
                        count++;
                        if (count == 1)
                        {
                            // Only the first row fills the outputs; a value that does not parse
                            // leaves Guid.Empty.
                            Guid.TryParse(Convert.ToString(reader[0]), out linkId);
                            Guid.TryParse(Convert.ToString(reader[1]), out groupId);
                        }
                    }
                    if (count > 1)
                        throw new InvalidOperationException("مشتری با GUID " + customerId + " در مقصد بیش از یک گروه مشتری دارد. ابتدا داده مقصد را اصلاح کنید.");
                }
            }
        }

        /// <summary>
        /// Shared guard for two-database operations: null profiles throw ArgumentNullException,
        /// each profile validates itself, and comparing a database with itself is refused.
        /// </summary>
        private static void ValidateProfiles(ConnectionProfile sourceProfile, ConnectionProfile destinationProfile)
        {
            if (sourceProfile == null) throw new ArgumentNullException("sourceProfile");
            if (destinationProfile == null) throw new ArgumentNullException("destinationProfile");

            sourceProfile.Validate();
            destinationProfile.Validate();

            if (sourceProfile.PointsToSameDatabase(destinationProfile))
                throw new InvalidOperationException("دیتابیس مبدأ و مقصد یکسان هستند.");
        }

        /// <summary>
        /// Loads all detail groups from one database into DetailGroupItem objects with signatures
        /// attached. Only GDetailID and DetailName are required; optional columns fall back to
        /// NULL, empty text or type code 0 in the SQL.
        /// </summary>
        private List<DetailGroupItem> ReadDetailGroups(ConnectionProfile profile)
        {
            string connectionString = connectionService.BuildConnectionString(profile);
            using (SqlConnection connection = new SqlConnection(connectionString))
            {
                connection.Open();
                EnsureTable(connection, "tblDetailGroup");
                RequireColumn(connection, "tblDetailGroup", "GDetailID");
                RequireColumn(connection, "tblDetailGroup", "DetailName");

                // Both spellings are probed because ColumnExists compares names exactly. The
                // column name chosen below is used only when hasDetailId is true.
                bool hasDetailId = ColumnExists(connection, "tblDetailGroup", "DetailID") || ColumnExists(connection, "tblDetailGroup", "DetailId");
                string detailIdColumn = ColumnExists(connection, "tblDetailGroup", "DetailID") ? "DetailID" : "DetailId";
                bool hasDescription = ColumnExists(connection, "tblDetailGroup", "Description");
                bool hasStatus = ColumnExists(connection, "tblDetailGroup", "Status");
                bool hasGroupTypeCode = ColumnExists(connection, "tblDetailGroup", "GroupTypeCode");
                // Signatures cover every comparable column, not just the ones selected below, so
                // changes to any column show as ExistsDifferent.
                Dictionary<Guid, string> signatures = ReadSignatureMap(connection, "tblDetailGroup", "GDetailID", null, null);

                // The SELECT is built with fixed aliases, so the reader below can read the same
                // names whichever optional columns exist.
                string sql = @"SELECT
    " + (hasDetailId ? "CONVERT(int, [" + detailIdColumn + "])" : "CAST(NULL AS int)") + @" AS DetailID,
    GDetailID,
    CONVERT(nvarchar(500), DetailName) AS DetailName,
    " + (hasDescription ? "CONVERT(nvarchar(1000), Description)" : "CAST(N'' AS nvarchar(1000))") + @" AS Description,
    " + (hasStatus ? "CONVERT(nvarchar(50), Status)" : "CAST(N'' AS nvarchar(50))") + @" AS Status,
    " + (hasGroupTypeCode ? "CONVERT(int, GroupTypeCode)" : "CAST(0 AS int)") + @" AS GroupTypeCode
FROM dbo.tblDetailGroup
ORDER BY DetailName;";

                List<DetailGroupItem> list = new List<DetailGroupItem>();
                using (SqlCommand command = new SqlCommand(sql, connection))
                using (SqlDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        Guid id;
                        // Rows whose GDetailID does not parse as a GUID are skipped, so they never
                        // appear in comparisons or transfers.
                        if (!Guid.TryParse(Convert.ToString(reader["GDetailID"]), out id))
                            continue;

                        // NULL GroupTypeCode becomes 0. GetRelatedDefinition returns null for 0,
                        // so such a group has no related table.
                        int groupTypeCode = reader["GroupTypeCode"] == DBNull.Value ? 0 : Convert.ToInt32(reader["GroupTypeCode"]);
                        string signature;
                        // A group missing from the signature map gets an empty signature through
                        // the null fallback below.
                        signatures.TryGetValue(id, out signature);
                        list.Add(new DetailGroupItem
                        {
                            DetailId = reader["DetailID"] == DBNull.Value ? (int?)null : Convert.ToInt32(reader["DetailID"]),
                            GDetailId = id,
                            DetailName = GetString(reader, "DetailName"),
                            Description = GetString(reader, "Description"),
                            Status = GetString(reader, "Status"),
                            GroupTypeCode = groupTypeCode,
                            SystemTypeCode = AccountingGroupTypeCatalog.GetSystemTypeCode(groupTypeCode),
                            DataSignature = signature ?? string.Empty
                        });
                    }
                }

                return list;
            }
        }

        /// <summary>
        /// Loads the sub-details of one group, filtered by GDetailID, with signatures restricted to
        /// the same group. groupTypeCode is stamped on each item from the caller, not read from the
        /// table.
        /// </summary>
        private List<SubDetailItem> ReadSubDetails(ConnectionProfile profile, Guid detailGroupId, int groupTypeCode)
        {
            string connectionString = connectionService.BuildConnectionString(profile);
            using (SqlConnection connection = new SqlConnection(connectionString))
            {
                connection.Open();
                EnsureTable(connection, "tblSubDetailGroup");
                RequireColumn(connection, "tblSubDetailGroup", "GSubDetailID");
                RequireColumn(connection, "tblSubDetailGroup", "GDetailID");
                RequireColumn(connection, "tblSubDetailGroup", "SubDetailCode");
                RequireColumn(connection, "tblSubDetailGroup", "SubDetailName");

                bool hasSubDetailId = ColumnExists(connection, "tblSubDetailGroup", "SubDetailID") || ColumnExists(connection, "tblSubDetailGroup", "SubDetailId");
                string subDetailIdColumn = ColumnExists(connection, "tblSubDetailGroup", "SubDetailID") ? "SubDetailID" : "SubDetailId";
                bool hasDescription = ColumnExists(connection, "tblSubDetailGroup", "Description");
                bool hasStatus = ColumnExists(connection, "tblSubDetailGroup", "Status");
                bool hasCostKindId = ColumnExists(connection, "tblSubDetailGroup", "CostKindID");
                // Filtering the signature query by GDetailID keeps it to this group's rows instead
                // of the whole table.
                Dictionary<Guid, string> signatures = ReadSignatureMap(connection, "tblSubDetailGroup", "GSubDetailID", "GDetailID", detailGroupId);

                string sql = @"SELECT
    " + (hasSubDetailId ? "CONVERT(int, [" + subDetailIdColumn + "])" : "CAST(NULL AS int)") + @" AS SubDetailID,
    GSubDetailID,
    GDetailID,
    CONVERT(nvarchar(100), SubDetailCode) AS SubDetailCode,
    CONVERT(nvarchar(500), SubDetailName) AS SubDetailName,
    " + (hasDescription ? "CONVERT(nvarchar(1000), Description)" : "CAST(N'' AS nvarchar(1000))") + @" AS Description,
    " + (hasStatus ? "CONVERT(nvarchar(50), Status)" : "CAST(N'' AS nvarchar(50))") + @" AS Status,
    " + (hasCostKindId ? "CONVERT(nvarchar(50), CostKindID)" : "CAST(N'' AS nvarchar(50))") + @" AS CostKindID
FROM dbo.tblSubDetailGroup
WHERE GDetailID = @GDetailID
ORDER BY SubDetailCode;";

                List<SubDetailItem> list = new List<SubDetailItem>();
                using (SqlCommand command = new SqlCommand(sql, connection))
                {
                    command.Parameters.Add("@GDetailID", SqlDbType.UniqueIdentifier).Value = detailGroupId;
                    using (SqlDataReader reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            Guid id;
                            if (!Guid.TryParse(Convert.ToString(reader["GSubDetailID"]), out id))
                                continue;

                            Guid groupGuid;
                            // GDetailID was already filtered on, so an unparsable value falls back
                            // to the requested group id.
                            if (!Guid.TryParse(Convert.ToString(reader["GDetailID"]), out groupGuid))
                                groupGuid = detailGroupId;

                            string signature;
                            signatures.TryGetValue(id, out signature);
                            list.Add(new SubDetailItem
                            {
                                SubDetailId = reader["SubDetailID"] == DBNull.Value ? (int?)null : Convert.ToInt32(reader["SubDetailID"]),
                                GSubDetailId = id,
                                GDetailId = groupGuid,
                                SubDetailCode = GetString(reader, "SubDetailCode"),
                                SubDetailName = GetString(reader, "SubDetailName"),
                                Description = GetString(reader, "Description"),
                                Status = GetString(reader, "Status"),
                                CostKindId = GetString(reader, "CostKindID"),
                                GroupTypeCode = groupTypeCode,
                                DataSignature = signature ?? string.Empty
                            });
                        }
                    }
                }

                return list;
            }
        }

        /// <summary>
        /// Adds related-table information to each sub-detail: display text, row count, a sorted
        /// list of related GUIDs, and a suffix on DataSignature covering every comparable related
        /// column. An empty list returns at once. The suffixes make a related-row difference show
        /// up as a signature difference in ApplySubDetailComparison.
        /// </summary>
        private void LoadRelatedInformation(ConnectionProfile profile, IList<SubDetailItem> items, int groupTypeCode)
        {
            if (items == null || items.Count == 0)
                return;

            RelatedDefinition definition = GetRelatedDefinition(groupTypeCode);
            // Types without a related table get neutral values, and their DataSignature is left
            // unchanged.
            if (definition == null)
            {
                foreach (SubDetailItem item in items)
                {
                    item.RelatedTables = string.Empty;
                    item.RelatedInfo = "جدول مرتبط ندارد";
                    item.RelatedRowCount = 0;
                    item.RelatedIdentitySignature = string.Empty;
                }

                return;
            }

            string connectionString = connectionService.BuildConnectionString(profile);
            using (SqlConnection connection = new SqlConnection(connectionString))
            {
                connection.Open();
                if (!TableExists(connection, definition.TableName))
                {
                    foreach (SubDetailItem item in items)
                    {
                        item.RelatedTables = definition.TableName;
                        item.RelatedInfo = "جدول مرتبط در این دیتابیس پیدا نشد";
                        item.RelatedRowCount = 0;
                        item.RelatedIdentitySignature = string.Empty;
                        // The marker makes a missing table on one side differ from a present table
                        // on the other, so the item cannot compare as ExistsSame.
                        item.DataSignature = (item.DataSignature ?? string.Empty) + "|RELATED_TABLE_MISSING:" + definition.TableName;
                    }

                    return;
                }

                // Both spellings are probed; the first that exists is used as the link column for
                // grouping rows below.
                string foreignKey = FindFirstColumn(connection, definition.TableName, new string[] { "GSubDetailID", "GSubDetailId" });
                if (string.IsNullOrWhiteSpace(foreignKey))
                    throw new InvalidOperationException("ستون ارتباط با تفصیلی در جدول " + definition.TableName + " پیدا نشد.");
                string primaryGuid = FindPrimaryGuidColumn(connection, definition.TableName);
                if (string.IsNullOrWhiteSpace(primaryGuid))
                    throw new InvalidOperationException("کلید GUID اصلی جدول مرتبط " + definition.TableName + " قابل تشخیص نیست.");

                List<Guid> ids = items.Select(x => x.GSubDetailId).ToList();
                DataTable rows = ReadRelatedRows(connection, definition.TableName, foreignKey, ids);
                List<TableColumn> metadata = ReadTableColumns(connection, definition.TableName);

                // Up to three of the preferred display columns that actually exist, in the
                // preferred order, are used for the summary text.
                List<string> preferred = definition.PreferredDisplayColumns.Where(x => metadata.Any(c => string.Equals(c.Name, x, StringComparison.OrdinalIgnoreCase))).Take(3).ToList();
                var grouped = new Dictionary<Guid, List<DataRow>>();
                // Groups related rows by parsed GSubDetailID; rows whose link value does not parse
                // are ignored.
                foreach (DataRow row in rows.Rows)
                {
                    Guid rowId;
                    if (!Guid.TryParse(Convert.ToString(row[foreignKey]), out rowId))
                        continue;
                    List<DataRow> rowsForId;
                    if (!grouped.TryGetValue(rowId, out rowsForId))
                    {
                        rowsForId = new List<DataRow>();
                        grouped[rowId] = rowsForId;
                    }
                    rowsForId.Add(row);
                }

                foreach (SubDetailItem item in items)
                {
                    item.RelatedTables = definition.TableName;
                    List<DataRow> matched;
                    if (!grouped.TryGetValue(item.GSubDetailId, out matched) || matched.Count == 0)
                    {
                        item.RelatedInfo = "رکورد مرتبط ندارد";
                        item.RelatedRowCount = 0;
                        item.RelatedIdentitySignature = string.Empty;
                        // "<NONE>" marks the absence of related rows, so a sub-detail with none
                        // differs from one that has some.
                        item.DataSignature = (item.DataSignature ?? string.Empty) + "|RELATED:" + definition.TableName + ":<NONE>";
                    }
                    else
                    {
                        List<string> samples = new List<string>();
                        List<string> signatures = new List<string>();
                        foreach (DataRow row in matched)
                        {
                            // Every matched row must have a parsable primary GUID; otherwise the
                            // whole load throws.
                            Guid relatedId = GetGuid(row[primaryGuid], definition.TableName + "." + primaryGuid);
                            // The row signature leaves out the primary GUID, so it is prefixed
                            // separately as "guid:signature".
                            string signature = BuildRowSignature(row, metadata, primaryGuid);
                            signatures.Add(relatedId.ToString("D") + ":" + signature);
                            // Signatures are built for every matched row, but at most three rows
                            // contribute display samples.
                            if (samples.Count >= 3)
                                continue;
                            List<string> values = new List<string>();
                            foreach (string preferredColumn in preferred)
                            {
                                object value = GetDataRowValue(row, preferredColumn);
                                string text = value == null || value == DBNull.Value ? string.Empty : Convert.ToString(value).Trim();
                                if (!string.IsNullOrWhiteSpace(text))
                                    values.Add(text);
                            }
                            if (values.Count > 0)
                                samples.Add(definition.DisplayTitle + ": " + string.Join(" - ", values));
                        }

                        // Ordinal sorting makes the combined signature independent of the order
                        // rows came back in.
                        signatures.Sort(StringComparer.Ordinal);
                        item.RelatedRowCount = matched.Count;
                        // Example: related GUIDs B then A become "a…|b…" once sorted.
                        // ApplySubDetailComparison compares this only when both sides have exactly
                        // one related row.
                        item.RelatedIdentitySignature = string.Join("|", matched.Select(r => GetGuid(r[primaryGuid], definition.TableName + "." + primaryGuid).ToString("D")).OrderBy(x => x, StringComparer.Ordinal));
                        // Falls back to a formatted count, such as "1,234" under the current
                        // culture, when no preferred column had a value.
                        item.RelatedInfo = samples.Count == 0 ? matched.Count.ToString("N0") + " رکورد مرتبط" : string.Join(" | ", samples);
                        item.DataSignature = (item.DataSignature ?? string.Empty) + "|RELATED:" + definition.TableName + ":" + string.Join("||", signatures);
                    }
                }
            }
        }

        /// <summary>
        /// Sets the status of each source group against the destination list. A missing GUID means
        /// ReadyToTransfer, unless a destination group with another GUID has the same trimmed name,
        /// which is a Conflict. A matching GUID whose name is taken by another destination group is
        /// also a Conflict. Otherwise the signatures decide between ExistsSame and ExistsDifferent.
        /// </summary>
        private static void ApplyDetailGroupComparison(IList<DetailGroupItem> source, IList<DetailGroupItem> destination)
        {
            // GroupBy then First keeps the first destination row for a repeated GUID instead of
            // letting ToDictionary throw.
            Dictionary<Guid, DetailGroupItem> destinationById = destination.GroupBy(x => x.GDetailId)
                .ToDictionary(x => x.Key, x => x.First());
            // Blank names are left out, so two unnamed groups never clash. Keys are trimmed and
            // compared case-insensitively with ordinal rules, so "Sales" and " SALES" collide.
            Dictionary<string, DetailGroupItem> destinationByName = destination
                .Where(x => !string.IsNullOrWhiteSpace(x.DetailName))
                .GroupBy(x => Normalize(x.DetailName), StringComparer.OrdinalIgnoreCase)
                .ToDictionary(x => x.Key, x => x.First(), StringComparer.OrdinalIgnoreCase);

            foreach (DetailGroupItem item in source)
            {
                DetailGroupItem destinationItem;
                destinationById.TryGetValue(item.GDetailId, out destinationItem);
                DetailGroupItem sameNameItem;
                destinationByName.TryGetValue(Normalize(item.DetailName), out sameNameItem);

                if (destinationItem == null)
                {
                    if (sameNameItem != null)
                    {
                        item.ComparisonStatus = MasterDataComparisonStatus.Conflict;
                        item.ConflictMessage = "نام گروه «" + item.DetailName + "» در مقصد برای GUID دیگری استفاده شده است. برای انتقال، ابتدا نام گروه متعارض را در باتیز مقصد تغییر دهید و سپس «بازخوانی اطلاعات» را بزنید.";
                    }
                    else
                    {
                        item.ComparisonStatus = MasterDataComparisonStatus.ReadyToTransfer;
                    }
                }
                else if (sameNameItem != null && sameNameItem.GDetailId != item.GDetailId)
                {
                    // Example: source GUID A named "Cash" exists as A in the destination under the
                    // name "Bank", while destination GUID B is named "Cash". Syncing A would
                    // duplicate the name, so it is blocked.
                    item.ComparisonStatus = MasterDataComparisonStatus.Conflict;
                    item.ConflictMessage = "این گروه با GUID یکسان در مقصد وجود دارد، اما نام مبدأ توسط گروه دیگری در مقصد استفاده شده است. ابتدا نام گروه متعارض مقصد را تغییر دهید.";
                }
                else if (SameSignature(item.DataSignature, destinationItem.DataSignature))
                {
                    // Signatures are compared ordinally, so even a difference in letter case
                    // counts as a change.
                    item.ComparisonStatus = MasterDataComparisonStatus.ExistsSame;
                }
                else
                {
                    item.ComparisonStatus = MasterDataComparisonStatus.ExistsDifferent;
                    item.ConflictMessage = "GUID گروه در مبدأ و مقصد یکسان است، اما اطلاعات گروه متفاوت است. با انتخاب این ردیف، مقصد با مبدأ همگام می‌شود.";
                }
            }

            // Destination items are only displayed; each one is given ExistsSame regardless of its
            // source counterpart.
            foreach (DetailGroupItem item in destination)
                item.ComparisonStatus = MasterDataComparisonStatus.ExistsSame;
        }

        /// <summary>
        /// Same rules as ApplyDetailGroupComparison, keyed on GSubDetailId and trimmed
        /// SubDetailCode, with two additions: a missing parent group marks every source item
        /// ParentMissingInDestination, and a one-to-one related-row GUID mismatch is a Conflict.
        /// Internal rather than private, so it can be called from outside this class within the
        /// assembly.
        /// </summary>
        internal static void ApplySubDetailComparison(IList<SubDetailItem> source, IList<SubDetailItem> destination, bool destinationGroupExists)
        {
            Dictionary<Guid, SubDetailItem> destinationById = destination.GroupBy(x => x.GSubDetailId)
                .ToDictionary(x => x.Key, x => x.First());
            Dictionary<string, SubDetailItem> destinationByCode = destination
                .Where(x => !string.IsNullOrWhiteSpace(x.SubDetailCode))
                .GroupBy(x => Normalize(x.SubDetailCode), StringComparer.OrdinalIgnoreCase)
                .ToDictionary(x => x.Key, x => x.First(), StringComparer.OrdinalIgnoreCase);

            foreach (SubDetailItem item in source)
            {
                // Without a parent, no destination lookup is done; each source item is flagged and
                // skipped.
                if (!destinationGroupExists)
                {
                    item.ComparisonStatus = MasterDataComparisonStatus.ParentMissingInDestination;
                    item.ConflictMessage = "ابتدا گروه تفصیلی مربوطه را با همان GUID به مقصد منتقل کنید.";
                    continue;
                }

                SubDetailItem destinationItem;
                destinationById.TryGetValue(item.GSubDetailId, out destinationItem);
                SubDetailItem sameCodeItem;
                destinationByCode.TryGetValue(Normalize(item.SubDetailCode), out sameCodeItem);

                if (destinationItem == null)
                {
                    if (sameCodeItem != null)
                    {
                        item.ComparisonStatus = MasterDataComparisonStatus.Conflict;
                        item.ConflictMessage = "کد تفصیلی «" + item.SubDetailCode + "» در مقصد برای GUID دیگری استفاده شده است. برای انتقال، ابتدا کد رکورد متعارض را در باتیز مقصد تغییر دهید و سپس «بازخوانی اطلاعات» را بزنید.";
                    }
                    else
                    {
                        item.ComparisonStatus = MasterDataComparisonStatus.ReadyToTransfer;
                    }
                }
                else if (sameCodeItem != null && sameCodeItem.GSubDetailId != item.GSubDetailId)
                {
                    item.ComparisonStatus = MasterDataComparisonStatus.Conflict;
                    item.ConflictMessage = "این تفصیلی با GUID یکسان در مقصد وجود دارد، اما کد مبدأ توسط رکورد دیگری در مقصد استفاده شده است. ابتدا کد رکورد متعارض مقصد را تغییر دهید.";
                }
                else if (item.RelatedRowCount == 1 && destinationItem.RelatedRowCount == 1 &&
                         !string.Equals(item.RelatedIdentitySignature ?? string.Empty, destinationItem.RelatedIdentitySignature ?? string.Empty, StringComparison.OrdinalIgnoreCase))
                {
                    // Example: both sides link the sub-detail to a single tblCustomer row, but
                    // with GUIDs C1 and C2. An upsert by GUID would insert C2's twin as a second
                    // customer, so the item is blocked. Counts other than one on both sides fall
                    // through to the signature check.
                    item.ComparisonStatus = MasterDataComparisonStatus.Conflict;
                    item.ConflictMessage = "تفصیلی با همان GUID در مقصد وجود دارد، اما رکورد جدول مرتبط «" + (item.RelatedTables ?? string.Empty) + "» GUID متفاوت دارد. برای جلوگیری از ایجاد رکورد مرتبط تکراری، انتقال خودکار انجام نمی‌شود؛ ابتدا اطلاعات مرتبط مقصد را بررسی و اصلاح کنید و سپس بازخوانی کنید.";
                }
                else if (SameSignature(item.DataSignature, destinationItem.DataSignature))
                {
                    item.ComparisonStatus = MasterDataComparisonStatus.ExistsSame;
                }
                else
                {
                    item.ComparisonStatus = MasterDataComparisonStatus.ExistsDifferent;
                    item.ConflictMessage = "GUID تفصیلی در مبدأ و مقصد یکسان است، اما اطلاعات tblSubDetailGroup یا جدول مرتبط متفاوت است. با انتخاب این ردیف، اطلاعات مقصد با مبدأ همگام می‌شود.";
                }
            }

            // As for groups, destination items are given ExistsSame for display.
            foreach (SubDetailItem item in destination)
                item.ComparisonStatus = MasterDataComparisonStatus.ExistsSame;
        }

        /// <summary>
        /// Reads full rows whose GUID column is in ids, appending every batch into one DataTable.
        /// An empty or null list returns an empty table without connecting.
        /// </summary>
        private DataTable ReadRowsByGuid(ConnectionProfile profile, string tableName, string guidColumn, IList<Guid> ids)
        {
            DataTable table = new DataTable();
            if (ids == null || ids.Count == 0)
                return table;

            string connectionString = connectionService.BuildConnectionString(profile);
            using (SqlConnection connection = new SqlConnection(connectionString))
            {
                connection.Open();
                EnsureTable(connection, tableName);
                RequireColumn(connection, tableName, guidColumn);

                // Batches of 900 keep each IN list well below SQL Server's 2100-parameter limit.
                // Example: 2000 ids run as batches of 900, 900 and 200.
                for (int start = 0; start < ids.Count; start += 900)
                {
                    List<Guid> group = ids.Skip(start).Take(900).ToList();
                    using (SqlCommand command = connection.CreateCommand())
                    {
                        List<string> names = AddGuidParameters(command, group, "@id");
                        command.CommandText = "SELECT * FROM dbo.[" + EscapeIdentifier(tableName) + "] WHERE [" + EscapeIdentifier(guidColumn) + "] IN (" + string.Join(",", names) + ")";
                        command.CommandTimeout = 60;
                        using (SqlDataAdapter adapter = new SqlDataAdapter(command))
                            adapter.Fill(table);
                    }
                }
            }

            return table;
        }

        /// <summary>
        /// Connection-owning wrapper that finds a related table's GSubDetailID link column and GUID
        /// primary key, returns both through out parameters, and reads the linked rows. Either
        /// column being undetectable throws.
        /// </summary>
        private DataTable ReadRelatedRows(ConnectionProfile profile, string tableName, IList<Guid> subDetailIds,
            out string primaryGuid, out string foreignKey)
        {
            string connectionString = connectionService.BuildConnectionString(profile);
            using (SqlConnection connection = new SqlConnection(connectionString))
            {
                connection.Open();
                EnsureTable(connection, tableName);
                foreignKey = FindFirstColumn(connection, tableName, new string[] { "GSubDetailID", "GSubDetailId" });
                if (string.IsNullOrWhiteSpace(foreignKey))
                    throw new InvalidOperationException("ستون GSubDetailID در جدول مرتبط " + tableName + " پیدا نشد.");
                primaryGuid = FindPrimaryGuidColumn(connection, tableName);
                if (string.IsNullOrWhiteSpace(primaryGuid))
                    throw new InvalidOperationException("کلید GUID اصلی جدول مرتبط " + tableName + " پیدا نشد.");
                return ReadRelatedRows(connection, tableName, foreignKey, subDetailIds);
            }
        }

        /// <summary>
        /// Reads every row of tableName whose foreignKey column is in ids, batched like
        /// ReadRowsByGuid. The caller owns the connection.
        /// </summary>
        private static DataTable ReadRelatedRows(SqlConnection connection, string tableName, string foreignKey, IList<Guid> ids)
        {
            DataTable table = new DataTable();
            if (ids == null || ids.Count == 0)
                return table;

            for (int start = 0; start < ids.Count; start += 900)
            {
                List<Guid> group = ids.Skip(start).Take(900).ToList();
                using (SqlCommand command = connection.CreateCommand())
                {
                    List<string> names = AddGuidParameters(command, group, "@sd");
                    command.CommandText = "SELECT * FROM dbo.[" + EscapeIdentifier(tableName) + "] WHERE [" + EscapeIdentifier(foreignKey) + "] IN (" + string.Join(",", names) + ")";
                    command.CommandTimeout = 60;
                    using (SqlDataAdapter adapter = new SqlDataAdapter(command))
                        adapter.Fill(table);
                }
            }

            return table;
        }

        /// <summary>
        /// Maps each row by its parsed GUID column. A repeated GUID keeps the last row, and an
        /// unparsable one throws with tableName.guidColumn in the message.
        /// </summary>
        private static Dictionary<Guid, DataRow> BuildRowMap(DataTable table, string guidColumn, string tableName)
        {
            Dictionary<Guid, DataRow> map = new Dictionary<Guid, DataRow>();
            foreach (DataRow row in table.Rows)
            {
                Guid id = GetGuid(row[guidColumn], tableName + "." + guidColumn);
                map[id] = row;
            }

            return map;
        }

        /// <summary>
        /// Example: {A, Empty, A, B} becomes [A, B]. A null or all-empty input throws with
        /// emptyMessage.
        /// </summary>
        private static List<Guid> NormalizeSelectedIds(IEnumerable<Guid> selectedIds, string emptyMessage)
        {
            List<Guid> ids = selectedIds == null ? new List<Guid>() : selectedIds.Where(x => x != Guid.Empty).Distinct().ToList();
            if (ids.Count == 0)
                throw new InvalidOperationException(emptyMessage);
            return ids;
        }

        /// <summary>
        /// Keeps the requested order and fails on the first id missing from sourceById.
        /// </summary>
        private static List<T> ResolveSelected<T>(IList<Guid> requested, IDictionary<Guid, T> sourceById, string missingMessage)
        {
            List<T> result = new List<T>();
            foreach (Guid id in requested)
            {
                T item;
                if (!sourceById.TryGetValue(id, out item))
                    throw new InvalidOperationException(missingMessage);
                result.Add(item);
            }

            return result;
        }

        /// <summary>
        /// Collects at most 12 messages from Conflict or ParentMissingInDestination items, using
        /// Title when Message is blank, and throws one exception listing them as bullet lines.
        /// Other statuses never block.
        /// </summary>
        private static void ThrowIfProblems(IEnumerable<TransferProblem> problems)
        {
            List<string> messages = problems
                .Where(x => x.Status == MasterDataComparisonStatus.Conflict || x.Status == MasterDataComparisonStatus.ParentMissingInDestination)
                .Select(x => string.IsNullOrWhiteSpace(x.Message) ? x.Title : x.Message)
                .Where(x => !string.IsNullOrWhiteSpace(x))
                .Take(12)
                .ToList();

            if (messages.Count > 0)
                throw new InvalidOperationException("انتقال به دلیل تعارض یا وابستگی انجام نشد:\r\n- " + string.Join("\r\n- ", messages));
        }

        /// <summary>
        /// True when at least one row has the GUID. Runs on the caller's transaction so rows
        /// written earlier in the batch are visible.
        /// </summary>
        private static bool RecordExists(SqlConnection connection, SqlTransaction transaction, string tableName, string guidColumn, Guid id)
        {
            string sql = "SELECT COUNT(1) FROM dbo.[" + EscapeIdentifier(tableName) + "] WHERE [" + EscapeIdentifier(guidColumn) + "]=@id;";
            using (SqlCommand command = new SqlCommand(sql, connection, transaction))
            {
                command.Parameters.Add("@id", SqlDbType.UniqueIdentifier).Value = id;
                return Convert.ToInt32(command.ExecuteScalar()) > 0;
            }
        }

        private static void InsertGenericRow(SqlConnection connection, SqlTransaction transaction, string tableName, DataRow sourceRow,
            IList<TableColumn> columns, int destinationCompanyId, Guid? destinationGlobalCompanyId)
        {
            string columnNames = string.Join(",", columns.Select(x => "[" + EscapeIdentifier(x.Name) + "]"));
            // The parameter index i matches the column's position, so @p2 is the third column
            // listed.
            string parameters = string.Join(",", columns.Select((x, i) => "@p" + i));
            string sql = "INSERT INTO dbo.[" + EscapeIdentifier(tableName) + "] (" + columnNames + ") VALUES (" + parameters + ");";

            using (SqlCommand command = new SqlCommand(sql, connection, transaction))
            {
                command.CommandTimeout = 90;
                AddWriteParameters(command, sourceRow, columns, destinationCompanyId, destinationGlobalCompanyId);
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Overwrites the destination row with GUID id using every write column except the key.
        /// With nothing left to set it does nothing. Any affected-row count other than one throws,
        /// which rolls back the caller's transaction.
        /// </summary>
        private static void UpdateGenericRow(SqlConnection connection, SqlTransaction transaction, string tableName, string guidColumn, Guid id,
            DataRow sourceRow, IList<TableColumn> columns, int destinationCompanyId, Guid? destinationGlobalCompanyId)
        {
            // The key column is removed so the WHERE value and the SET list never collide. The @p
            // indexes below then count from the filtered list.
            List<TableColumn> updateColumns = columns.Where(x => !string.Equals(x.Name, guidColumn, StringComparison.OrdinalIgnoreCase)).ToList();
            if (updateColumns.Count == 0)
                return;

            string assignments = string.Join(",", updateColumns.Select((x, i) => "[" + EscapeIdentifier(x.Name) + "]=@p" + i));
            string sql = "UPDATE dbo.[" + EscapeIdentifier(tableName) + "] SET " + assignments + " WHERE [" + EscapeIdentifier(guidColumn) + "]=@rowId;";
            using (SqlCommand command = new SqlCommand(sql, connection, transaction))
            {
                command.CommandTimeout = 90;
                AddWriteParameters(command, sourceRow, updateColumns, destinationCompanyId, destinationGlobalCompanyId);
                command.Parameters.Add("@rowId", SqlDbType.UniqueIdentifier).Value = id;
                // Zero rows means the row vanished since the comparison; more than one means the
                // GUID is not unique in the destination. Both abort.
                if (command.ExecuteNonQuery() != 1)
                    throw new InvalidOperationException("رکورد مقصد برای همگام‌سازی در جدول " + tableName + " پیدا نشد.");
            }
        }

        private static void AddWriteParameters(SqlCommand command, DataRow sourceRow, IList<TableColumn> columns,
            int destinationCompanyId, Guid? destinationGlobalCompanyId)
        {
            for (int i = 0; i < columns.Count; i++)
            {
                TableColumn column = columns[i];
                object value;
                if (string.Equals(column.Name, "CompanyID", StringComparison.OrdinalIgnoreCase))
                    value = destinationCompanyId;
                else if (string.Equals(column.Name, "GCompanyID", StringComparison.OrdinalIgnoreCase) && destinationGlobalCompanyId.HasValue)
                    value = destinationGlobalCompanyId.Value;
                else
                    value = GetDataRowValue(sourceRow, column.Name);

                // AddWithValue infers the SQL type from the value; the destination column type
                // name is handed to SqlServerMetadataCompatibility.TypeNullForColumn alongside the
                // new parameter.
                SqlServerMetadataCompatibility.TypeNullForColumn(command.Parameters.AddWithValue("@p" + i, value == null ? (object)DBNull.Value : value), column.TypeName);
            }
        }

        /// <summary>
        /// Write columns are the writable destination columns that either exist in the source rows
        /// or are overridden company columns. Destination-only columns are left out, so they
        /// receive their defaults on insert and keep their values on update.
        /// </summary>
        private static List<TableColumn> BuildWriteColumns(IList<TableColumn> destinationColumns, DataColumnCollection sourceColumns, Guid? destinationGlobalCompanyId)
        {
            return destinationColumns.Where(IsWritable)
                .Where(x => ContainsColumn(sourceColumns, x.Name) ||
                            (string.Equals(x.Name, "CompanyID", StringComparison.OrdinalIgnoreCase)) ||
                            (string.Equals(x.Name, "GCompanyID", StringComparison.OrdinalIgnoreCase) && destinationGlobalCompanyId.HasValue))
                .ToList();
        }

        /// <summary>
        /// Fails before writing when a writable GCompanyID exists and no destination company GUID
        /// was given, or when a NOT NULL column without a default would be left unset because the
        /// source lacks it and no override fills it.
        /// </summary>
        private static void ValidateDestinationColumns(string tableName, IList<TableColumn> destinationColumns, DataColumnCollection sourceColumns, Guid? destinationGlobalCompanyId)
        {
            if (destinationColumns.Any(x => IsWritable(x) && string.Equals(x.Name, "GCompanyID", StringComparison.OrdinalIgnoreCase)) && !destinationGlobalCompanyId.HasValue)
                throw new InvalidOperationException("جدول " + tableName + " مقصد دارای GCompanyID است، اما GUID شرکت مقصد قابل تشخیص نیست. انتقال متوقف شد.");

            foreach (TableColumn destinationColumn in destinationColumns.Where(IsWritable))
            {
                bool overridden = string.Equals(destinationColumn.Name, "CompanyID", StringComparison.OrdinalIgnoreCase) ||
                                  (string.Equals(destinationColumn.Name, "GCompanyID", StringComparison.OrdinalIgnoreCase) && destinationGlobalCompanyId.HasValue);
                bool exists = ContainsColumn(sourceColumns, destinationColumn.Name);
                // Example: the destination adds a NOT NULL column Region with no default and the
                // source has no Region, so the transfer stops; giving Region a default lets it
                // through.
                if (!overridden && !exists && !destinationColumn.IsNullable && !destinationColumn.HasDefault)
                    throw new InvalidOperationException("ستون اجباری " + destinationColumn.Name + " در جدول " + tableName + " مقصد در مبدأ وجود ندارد و مقدار پیش‌فرض هم ندارد. انتقال متوقف شد.");
            }
        }

        /// <summary>
        /// Builds a signature for each row, keyed by the parsed GUID column, from every comparable
        /// column of the table. It can optionally filter to one parent GUID. Rows with unparsable
        /// GUIDs are skipped.
        /// </summary>
        private static Dictionary<Guid, string> ReadSignatureMap(SqlConnection connection, string tableName, string guidColumn, string filterGuidColumn, Guid? filterGuid)
        {
            List<TableColumn> metadata = ReadTableColumns(connection, tableName);
            List<TableColumn> comparableColumns = metadata.Where(x => IsComparable(x, guidColumn)).ToList();
            Dictionary<Guid, string> result = new Dictionary<Guid, string>();

            string columnList = "[" + EscapeIdentifier(guidColumn) + "]";
            if (comparableColumns.Count > 0)
                columnList += "," + string.Join(",", comparableColumns.Select(x => "[" + EscapeIdentifier(x.Name) + "]"));

            string sql = "SELECT " + columnList + " FROM dbo.[" + EscapeIdentifier(tableName) + "]";
            // The filter is applied only when both a column and a value are given;
            // ReadDetailGroups passes nulls and reads the whole table.
            if (!string.IsNullOrWhiteSpace(filterGuidColumn) && filterGuid.HasValue)
                sql += " WHERE [" + EscapeIdentifier(filterGuidColumn) + "]=@filter";
            sql += ";";

            using (SqlCommand command = new SqlCommand(sql, connection))
            {
                if (!string.IsNullOrWhiteSpace(filterGuidColumn) && filterGuid.HasValue)
                    command.Parameters.Add("@filter", SqlDbType.UniqueIdentifier).Value = filterGuid.Value;

                using (SqlDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        Guid id;
                        if (!Guid.TryParse(Convert.ToString(reader[guidColumn]), out id))
                            continue;
                        // Columns follow sys.columns order, so two databases with the same columns
                        // in a different order produce different signatures.
                        result[id] = BuildRecordSignature(reader, comparableColumns);
                    }
                }
            }

            return result;
        }

        private static string BuildRecordSignature(IDataRecord record, IList<TableColumn> columns)
        {
            StringBuilder builder = new StringBuilder();
            foreach (TableColumn column in columns)
            {
                builder.Append(column.Name).Append('=').Append(CanonicalValue(record[column.Name])).Append('\u001F');
            }

            return builder.ToString();
        }

        /// <summary>
        /// Same format as BuildRecordSignature but for a DataRow. Columns the row lacks are skipped
        /// instead of failing.
        /// </summary>
        private static string BuildRowSignature(DataRow row, IList<TableColumn> metadata, string guidColumn)
        {
            StringBuilder builder = new StringBuilder();
            foreach (TableColumn column in metadata.Where(x => IsComparable(x, guidColumn)))
            {
                if (!ContainsColumn(row.Table.Columns, column.Name))
                    continue;
                builder.Append(column.Name).Append('=').Append(CanonicalValue(GetDataRowValue(row, column.Name))).Append('\u001F');
            }

            return builder.ToString();
        }

        /// <summary>
        /// Comparable columns are the writable ones other than the row's own GUID key and the two
        /// company columns, because those are always rewritten for the destination and would
        /// otherwise always differ.
        /// </summary>
        private static bool IsComparable(TableColumn column, string guidColumn)
        {
            if (!IsWritable(column))
                return false;
            if (string.Equals(column.Name, guidColumn, StringComparison.OrdinalIgnoreCase) ||
                string.Equals(column.Name, "CompanyID", StringComparison.OrdinalIgnoreCase) ||
                string.Equals(column.Name, "GCompanyID", StringComparison.OrdinalIgnoreCase))
                return false;
            return true;
        }

        /// <summary>
        /// Identity, computed and generated columns and timestamp/rowversion types are set by the
        /// server, so they are never written or compared.
        /// </summary>
        private static bool IsWritable(TableColumn column)
        {
            if (column.IsIdentity || column.IsComputed || column.IsGenerated)
                return false;
            return !string.Equals(column.TypeName, "timestamp", StringComparison.OrdinalIgnoreCase) &&
                   !string.Equals(column.TypeName, "rowversion", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Reads column metadata for dbo.tableName from the catalog views, in column order. A table
        /// with no columns, or one OBJECT_ID cannot resolve, throws. The generated-column
        /// expression is supplied by SqlServerMetadataCompatibility and aliased as IsGenerated.
        /// </summary>
        private static List<TableColumn> ReadTableColumns(SqlConnection connection, string tableName)
        {
            string generatedAlwaysSql = SqlServerMetadataCompatibility.GetIsGeneratedSql(connection, null, "C");
            string sql = @"SELECT C.name AS ColumnName, T.name AS TypeName, C.is_nullable, C.is_identity, C.is_computed, C.default_object_id, " + generatedAlwaysSql + @" AS IsGenerated
FROM sys.columns C
INNER JOIN sys.types T ON C.user_type_id=T.user_type_id
WHERE C.object_id=OBJECT_ID(@ObjectName, N'U')
ORDER BY C.column_id;";

            List<TableColumn> columns = new List<TableColumn>();
            using (SqlCommand command = new SqlCommand(sql, connection))
            {
                // The name is passed as a parameter to OBJECT_ID, and N'U' restricts the lookup to
                // user tables.
                command.Parameters.AddWithValue("@ObjectName", "dbo." + tableName);
                using (SqlDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        columns.Add(new TableColumn
                        {
                            Name = Convert.ToString(reader["ColumnName"]),
                            TypeName = Convert.ToString(reader["TypeName"]),
                            IsNullable = Convert.ToBoolean(reader["is_nullable"]),
                            IsIdentity = Convert.ToBoolean(reader["is_identity"]),
                            IsComputed = Convert.ToBoolean(reader["is_computed"]),
                            HasDefault = Convert.ToInt32(reader["default_object_id"]) != 0,
                            IsGenerated = Convert.ToInt32(reader["IsGenerated"]) != 0
                        });
                    }
                }
            }

            if (columns.Count == 0)
                throw new InvalidOperationException("ساختار جدول dbo." + tableName + " قابل خواندن نیست.");

            return columns;
        }

        /// <summary>
        /// Returns the first uniqueidentifier column of the primary key by key order, else the
        /// first ROWGUIDCOL uniqueidentifier column, else an empty string, which callers treat as
        /// "no GUID key".
        /// </summary>
        private static string FindPrimaryGuidColumn(SqlConnection connection, string tableName)
        {
            const string primarySql = @"SELECT TOP 1 C.name
FROM sys.indexes I
INNER JOIN sys.index_columns IC ON I.object_id=IC.object_id AND I.index_id=IC.index_id
INNER JOIN sys.columns C ON IC.object_id=C.object_id AND IC.column_id=C.column_id
INNER JOIN sys.types T ON C.user_type_id=T.user_type_id
WHERE I.object_id=OBJECT_ID(@ObjectName, N'U') AND I.is_primary_key=1 AND T.name=N'uniqueidentifier'
ORDER BY IC.key_ordinal;";
            using (SqlCommand command = new SqlCommand(primarySql, connection))
            {
                command.Parameters.AddWithValue("@ObjectName", "dbo." + tableName);
                object value = command.ExecuteScalar();
                if (value != null && value != DBNull.Value)
                    return Convert.ToString(value);
            }

            // Fallback for tables whose primary key is not a GUID but that carry a ROWGUIDCOL.
            const string rowGuidSql = @"SELECT TOP 1 C.name
FROM sys.columns C
INNER JOIN sys.types T ON C.user_type_id=T.user_type_id
WHERE C.object_id=OBJECT_ID(@ObjectName, N'U') AND C.is_rowguidcol=1 AND T.name=N'uniqueidentifier'
ORDER BY C.column_id;";
            using (SqlCommand command = new SqlCommand(rowGuidSql, connection))
            {
                command.Parameters.AddWithValue("@ObjectName", "dbo." + tableName);
                object value = command.ExecuteScalar();
                return value == null || value == DBNull.Value ? string.Empty : Convert.ToString(value);
            }
        }

        /// <summary>
        /// Maps group type codes to the related table, a display title and candidate display
        /// columns. Only codes 1, 2, 3, 6 and 7 have a related table; any other code returns null
        /// and gets no related handling.
        /// </summary>
        private static RelatedDefinition GetRelatedDefinition(int groupTypeCode)
        {
            switch (groupTypeCode)
            {
                case 1:
                    return new RelatedDefinition("tblCustomer", "شخص", new[] { "CustNo", "CustName", "Mobile", "Tel", "Phone" });
                case 2:
                    return new RelatedDefinition("tblEmploy", "پرسنل", new[] { "empCode", "empName", "empFamily", "empMeli" });
                case 3:
                    return new RelatedDefinition("tblCenterBase", "مرکز هزینه", new[] { "cbCode", "cbName", "CenterBaseCode", "CenterBaseName" });
                case 6:
                    return new RelatedDefinition("ProjectInfo", "پروژه", new[] { "ProjectCode", "ProjectName", "ProjCode", "ProjName", "Code", "Name" });
                case 7:
                    return new RelatedDefinition("Vizitor", "بازاریاب", new[] { "VizitorCode", "VizitorName", "VisitorCode", "VisitorName", "vCode", "vName", "Name" });
                default:
                    return null;
            }
        }

        /// <summary>
        /// Returns the first candidate present in the table, matched case-insensitively, or an
        /// empty string.
        /// </summary>
        private static string FindFirstColumn(SqlConnection connection, string tableName, params string[] candidates)
        {
            HashSet<string> columns = new HashSet<string>(GetColumns(connection, tableName), StringComparer.OrdinalIgnoreCase);
            return candidates.FirstOrDefault(columns.Contains) ?? string.Empty;
        }

        /// <summary>
        /// Throws when dbo.tableName is missing; used where a table is mandatory.
        /// </summary>
        private static void EnsureTable(SqlConnection connection, string tableName)
        {
            if (!TableExists(connection, tableName))
                throw new InvalidOperationException("جدول dbo." + tableName + " در دیتابیس پیدا نشد.");
        }

        /// <summary>
        /// Checks only the dbo schema, matching the dbo. prefix used in every query here.
        /// </summary>
        private static bool TableExists(SqlConnection connection, string tableName)
        {
            using (SqlCommand command = new SqlCommand("SELECT COUNT(1) FROM sys.tables t INNER JOIN sys.schemas s ON t.schema_id=s.schema_id WHERE s.name=N'dbo' AND t.name=@TableName", connection))
            {
                command.Parameters.AddWithValue("@TableName", tableName);
                return Convert.ToInt32(command.ExecuteScalar()) > 0;
            }
        }

        /// <summary>
        /// Throws when the column is missing; used before queries that name it directly.
        /// </summary>
        private static void RequireColumn(SqlConnection connection, string tableName, string columnName)
        {
            if (!ColumnExists(connection, tableName, columnName))
                throw new InvalidOperationException("ستون " + columnName + " در dbo." + tableName + " پیدا نشد.");
        }

        /// <summary>
        /// The name comparison uses the database collation, which is why the callers above probe
        /// both spellings.
        /// </summary>
        private static bool ColumnExists(SqlConnection connection, string tableName, string columnName)
        {
            using (SqlCommand command = new SqlCommand("SELECT COUNT(1) FROM sys.columns c INNER JOIN sys.tables t ON c.object_id=t.object_id INNER JOIN sys.schemas s ON t.schema_id=s.schema_id WHERE s.name=N'dbo' AND t.name=@TableName AND c.name=@ColumnName", connection))
            {
                command.Parameters.AddWithValue("@TableName", tableName);
                command.Parameters.AddWithValue("@ColumnName", columnName);
                return Convert.ToInt32(command.ExecuteScalar()) > 0;
            }
        }

        /// <summary>
        /// Column names of dbo.tableName in column order; an empty list when the table is missing.
        /// </summary>
        private static IEnumerable<string> GetColumns(SqlConnection connection, string tableName)
        {
            List<string> columns = new List<string>();
            using (SqlCommand command = new SqlCommand("SELECT c.name FROM sys.columns c INNER JOIN sys.tables t ON c.object_id=t.object_id INNER JOIN sys.schemas s ON t.schema_id=s.schema_id WHERE s.name=N'dbo' AND t.name=@TableName ORDER BY c.column_id", connection))
            {
                command.Parameters.AddWithValue("@TableName", tableName);
                using (SqlDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                        columns.Add(Convert.ToString(reader[0]));
                }
            }
            return columns;
        }

        /// <summary>
        /// NULL becomes an empty string and text is trimmed, so padded char columns compare equal
        /// to their trimmed values.
        /// </summary>
        private static string GetString(IDataRecord record, string columnName)
        {
            object value = record[columnName];
            return value == null || value == DBNull.Value ? string.Empty : Convert.ToString(value).Trim();
        }

        /// <summary>
        /// Null-safe trim used for the name and code keys.
        /// </summary>
        private static string Normalize(string value)
        {
            return (value ?? string.Empty).Trim();
        }

        /// <summary>
        /// Null and empty signatures count as equal; otherwise the comparison is exact and
        /// case-sensitive.
        /// </summary>
        private static bool SameSignature(string a, string b)
        {
            return string.Equals(a ?? string.Empty, b ?? string.Empty, StringComparison.Ordinal);
        }

        /// <summary>
        /// Turns a value into culture-independent text for signatures. NULL becomes "&lt;NULL&gt;",
        /// binary becomes Base64, strings are trimmed, DateTime uses the round-trip "O" format, and
        /// numbers use the invariant culture. Example: decimal 1.50 gives "1.50" and a DateTime
        /// gives "2000-01-02T03:04:05.0000000".
        /// </summary>
        private static string CanonicalValue(object value)
        {
            if (value == null || value == DBNull.Value) return "<NULL>";
            byte[] bytes = value as byte[];
            if (bytes != null) return Convert.ToBase64String(bytes);
            string text = value as string;
            if (text != null) return text.Trim();
            if (value is DateTime) return ((DateTime)value).ToString("O", CultureInfo.InvariantCulture);
            IFormattable formattable = value as IFormattable;
            if (formattable != null) return formattable.ToString(null, CultureInfo.InvariantCulture);
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Case-insensitive lookup, because DataTable column names from the source may differ in
        /// case from destination metadata.
        /// </summary>
        private static bool ContainsColumn(DataColumnCollection columns, string name)
        {
            foreach (DataColumn column in columns)
                if (string.Equals(column.ColumnName, name, StringComparison.OrdinalIgnoreCase))
                    return true;
            return false;
        }

        /// <summary>
        /// Returns DBNull instead of throwing when the column is absent, which AddWriteParameters
        /// relies on when source and destination columns differ.
        /// </summary>
        private static object GetDataRowValue(DataRow row, string columnName)
        {
            foreach (DataColumn column in row.Table.Columns)
                if (string.Equals(column.ColumnName, columnName, StringComparison.OrdinalIgnoreCase))
                    return row[column];
            return DBNull.Value;
        }

        /// <summary>
        /// Parses any value through its string form; a failure throws with the title naming the
        /// table and column.
        /// </summary>
        private static Guid GetGuid(object value, string title)
        {
            Guid id;
            if (!Guid.TryParse(Convert.ToString(value), out id))
                throw new InvalidOperationException("مقدار GUID نامعتبر در " + title + " مشاهده شد.");
            return id;
        }

        private static List<string> AddGuidParameters(SqlCommand command, IList<Guid> ids, string prefix)
        {
            List<string> names = new List<string>();
            for (int i = 0; i < ids.Count; i++)
            {
                string name = prefix + i;
                names.Add(name);
                command.Parameters.Add(name, SqlDbType.UniqueIdentifier).Value = ids[i];
            }
            return names;
        }

        /// <summary>
        /// Doubles closing brackets so a name can sit inside [ ] quoting; "a]b" becomes "a]]b".
        /// </summary>
        private static string EscapeIdentifier(string value) { return (value ?? string.Empty).Replace("]", "]]"); }

        /// <summary>
        /// Immutable description of one group type's related table; the display columns are copied
        /// into a list, and null becomes an empty list.
        /// </summary>
        private sealed class RelatedDefinition
        {
            public string TableName { get; private set; }
            public string DisplayTitle { get; private set; }
            public IList<string> PreferredDisplayColumns { get; private set; }

            public RelatedDefinition(string tableName, string displayTitle, IEnumerable<string> preferredDisplayColumns)
            {
                TableName = tableName;
                DisplayTitle = displayTitle;
                PreferredDisplayColumns = preferredDisplayColumns == null ? new List<string>() : preferredDisplayColumns.ToList();
            }
        }

        /// <summary>
        /// Per-column metadata from ReadTableColumns that drives the writable, comparable and
        /// required-column rules.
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
        }

        /// <summary>
        /// Status, message and fallback title of one selected item, as consumed by ThrowIfProblems.
        /// </summary>
        private sealed class TransferProblem
        {
            public MasterDataComparisonStatus Status { get; private set; }
            public string Message { get; private set; }
            public string Title { get; private set; }

            public TransferProblem(MasterDataComparisonStatus status, string message, string title)
            {
                Status = status;
                Message = message;
                Title = title;
            }
        }
    }
}
