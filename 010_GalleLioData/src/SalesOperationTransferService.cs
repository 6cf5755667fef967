/*
 * Copies selected sales invoices or sales-return invoices, chosen by SalesOperationKind, from a
 * source SQL Server database to a destination database. The two sides are first compared by
 * operation GUID for the given financial years. LoadComparison reads one summary row per invoice
 * on each side and marks every source item as ReadyToTransfer or ExistsInDestination.
 * TransferSelected reruns that comparison and reads the master, detail, element, visitor and
 * SaleSerial rows of the ready items. It pushes their master data through the other transfer
 * services, then copies lookups, KalaSerial rows and the invoice rows with fresh numbers inside
 * one destination transaction. Rows are copied generically: each value comes from an override map,
 * the destination company ids or the matching source column, written to the destination columns
 * read from sys.columns.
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
    /// Stateless apart from the service instances held below, so one instance can run several
    /// comparisons and transfers in sequence.
    /// </summary>
    public sealed class SalesOperationTransferService
    {
        /// <summary>
        /// Builds connection strings from profiles, both for the comparison reads and for the two
        /// connections of a transfer.
        /// </summary>
        private readonly SqlServerConnectionService connectionService = new SqlServerConnectionService();
        /// <summary>
        /// Used only by EnsureBaseDependencies, for branches, services, sale elements and
        /// sub-details.
        /// </summary>
        private readonly SalesMasterDataService salesMasterService = new SalesMasterDataService();
        /// <summary>
        /// Used only by EnsureBaseDependencies, for warehouses and goods.
        /// </summary>
        private readonly InventoryMasterDataService inventoryMasterService = new InventoryMasterDataService();
        /// <summary>
        /// Used only by EnsureBaseDependencies, for the account GUIDs found on master rows.
        /// </summary>
        private readonly AccountingCodingTransferService codingService = new AccountingCodingTransferService();

        /// <summary>
        /// Each side is read only for its own year, so a destination invoice filed under another
        /// year is not seen here. Matching uses OperationId alone; numbers and dates play no part
        /// in the status.
        /// </summary>
        public SalesOperationComparisonResult LoadComparison(ConnectionProfile sourceProfile, ConnectionProfile destinationProfile, SalesOperationKind kind, int sourceFinancialYear, int destinationFinancialYear)
        {
            // Throws before any connection opens if either profile is null or invalid, or if both
            // point to the same database.
            ValidateProfiles(sourceProfile, destinationProfile);
            var source = ReadOperationItems(sourceProfile, kind, sourceFinancialYear);
            var destination = ReadOperationItems(destinationProfile, kind, destinationFinancialYear);
            // A hash set of destination ids gives one lookup per source item when the status is
            // set.
            var destinationIds = new HashSet<Guid>(destination.Select(x => x.OperationId));
            foreach (var item in source) item.ComparisonStatus = destinationIds.Contains(item.OperationId) ? SalesOperationComparisonStatus.ExistsInDestination : SalesOperationComparisonStatus.ReadyToTransfer;
            var result = new SalesOperationComparisonResult();
            // Sorts by date text (current culture, ignoring case), then by the number parsed as
            // long. A number that does not parse becomes long.MaxValue and sorts last within its
            // date, so "12" comes before "A3".
            result.SourceItems.AddRange(source.OrderBy(x => x.OperationDate, StringComparer.CurrentCultureIgnoreCase).ThenBy(x => ParseLong(x.OperationNo)));
            result.DestinationItems.AddRange(destination.OrderBy(x => x.OperationDate, StringComparer.CurrentCultureIgnoreCase).ThenBy(x => ParseLong(x.OperationNo)));
            return result;
        }

        /// <summary>
        /// Returns counts for the copy. Selected invoices already in the destination are counted in
        /// AlreadyExistingCount and are neither copied nor updated.
        /// </summary>
        public SalesOperationTransferResult TransferSelected(ConnectionProfile sourceProfile, ConnectionProfile destinationProfile, SalesOperationKind kind, IEnumerable<Guid> selectedIds, int sourceFinancialYear, int destinationFinancialYear, int destinationCompanyId, Guid? destinationGlobalCompanyId)
        {
            ValidateProfiles(sourceProfile, destinationProfile);
            // Null input acts as empty, and Guid.Empty entries and duplicates are dropped.
            // RequestedCount is therefore the number of distinct real ids.
            var ids = new HashSet<Guid>((selectedIds ?? Enumerable.Empty<Guid>()).Where(x => x != Guid.Empty));
            if (ids.Count == 0) throw new InvalidOperationException("هیچ فاکتوری برای انتقال انتخاب نشده است.");
            // Reads both databases again instead of trusting an earlier comparison held by the
            // caller, so the statuses match the data as it is now.
            var comparison = LoadComparison(sourceProfile, destinationProfile, kind, sourceFinancialYear, destinationFinancialYear);
            var selectedSource = comparison.SourceItems.Where(x => ids.Contains(x.OperationId)).ToList();
            // Any selected id missing from the source items of sourceFinancialYear aborts the call
            // before anything is written.
            if (selectedSource.Count != ids.Count) throw new InvalidOperationException("بعضی از فاکتورهای انتخاب‌شده در مبدأ پیدا نشدند. اطلاعات را Refresh کنید.");
            var result = new SalesOperationTransferResult { Kind = kind, RequestedCount = ids.Count };
            // For example, with 3 ids selected and 1 already in the destination,
            // AlreadyExistingCount becomes 1 and two invoices go on. With none left, the result
            // returns before any transfer connection is opened.
            var toTransfer = selectedSource.Where(x => x.ComparisonStatus == SalesOperationComparisonStatus.ReadyToTransfer).Select(x => x.OperationId).ToList();
            result.AlreadyExistingCount = selectedSource.Count - toTransfer.Count;
            if (toTransfer.Count == 0) return result;

            var sourceConnectionString = connectionService.BuildConnectionString(sourceProfile);
            var destinationConnectionString = connectionService.BuildConnectionString(destinationProfile);
            // Both connections stay open for the whole transfer. Reads on the source pass no
            // transaction.
            using (var source = new SqlConnection(sourceConnectionString))
            using (var destination = new SqlConnection(destinationConnectionString))
            {
                source.Open(); destination.Open();
                var cfg = GetConfig(kind);
                // Each table is read with a single IN query on the chosen GUIDs. Masters are
                // matched on their id, and details, factor elements and visitors on their master
                // key column.
                var masters = ReadRowsByIds(source, null, cfg.MasterTable, cfg.MasterIdColumn, toTransfer);
                var details = ReadRowsByIds(source, null, cfg.DetailTable, cfg.MasterForeignKeyColumn, toTransfer);
                var factorElements = ReadRowsByIds(source, null, cfg.FactorElementTable, cfg.FactorElementMasterColumn, toTransfer);
                var detailElements = ReadDetailElements(source, kind, toTransfer, details);
                var visitors = ReadRowsByIds(source, null, cfg.VisitorTable, cfg.VisitorMasterColumn, toTransfer);
                // SaleSerial is optional. When the table is missing, an empty DataTable stands in
                // and turns off all serial handling below.
                var saleSerial = TableExists(source, null, "SaleSerial") ? ReadRowsByIds(source, null, "SaleSerial", "GOperID", toTransfer) : new DataTable("SaleSerial");
                // Runs before the destination transaction is opened and passes profiles rather
                // than this connection, so whatever the other services write lies outside the
                // rollback below. It throws when a product, customer or visitor cannot be resolved
                // in the source.
                EnsureBaseDependencies(sourceProfile, destinationProfile, source, kind, masters, details, factorElements, detailElements, visitors, saleSerial, destinationCompanyId, destinationGlobalCompanyId, result);
                // From here on, lookups, KalaSerial rows, numbering and invoice inserts commit
                // together or roll back together.
                using (var tx = destination.BeginTransaction(IsolationLevel.ReadCommitted))
                {
                    try
                    {
                        // Lookup rows and KalaSerial rows are inserted first, in the same
                        // transaction, before any invoice row that refers to them.
                        EnsureLookupDependencies(source, destination, tx, kind, masters, details, destinationCompanyId, destinationGlobalCompanyId, result);
                        EnsureKalaSerialDependencies(source, destination, tx, saleSerial, destinationCompanyId, destinationGlobalCompanyId, result);
                        // The next free number for the destination year is read inside the
                        // transaction and then incremented locally once per inserted master. New
                        // numbers therefore run consecutively in insertion order.
                        long nextNo = GetNextNumber(destination, tx, cfg.MasterTable, cfg.NumberColumn, destinationFinancialYear);
                        // Destination column lists are read once per table and reused for every
                        // row of that table.
                        var masterColumns = ReadTableColumns(destination, tx, cfg.MasterTable);
                        var writeDetailColumns = ReadTableColumns(destination, tx, cfg.DetailTable);
                        var writeElementColumns = ReadTableColumns(destination, tx, cfg.FactorElementTable);
                        var writeDetailElementColumns = ReadTableColumns(destination, tx, cfg.DetailElementTable);
                        var writeVisitorColumns = ReadTableColumns(destination, tx, cfg.VisitorTable);
                        // Null when there are no serial rows; a null value switches off the
                        // SaleSerial loop inside each master.
                        var writeSerialColumns = saleSerial.Rows.Count == 0 ? null : ReadTableColumns(destination, tx, "SaleSerial");
                        // Masters go in date order, then number order, so the new numbers follow
                        // that order. For example, two masters on the same date numbered 7 and 3
                        // get the next free number for 3 first.
                        foreach (DataRow row in masters.Rows.Cast<DataRow>().OrderBy(x => GetString(x, cfg.DateColumn), StringComparer.CurrentCultureIgnoreCase).ThenBy(x => ParseLong(GetString(x, cfg.NumberColumn))))
                        {
                            Guid id = GetGuid(row, cfg.MasterIdColumn);
                            // Checked again per row inside the transaction. A hit only adds to
                            // AlreadyExistingCount and uses up no number.
                            if (RecordExists(destination, tx, cfg.MasterTable, cfg.MasterIdColumn, id)) { result.AlreadyExistingCount++; continue; }
                            long thisNumber = nextNo++;
                            // Pads to six digits with zeros, so 42 becomes "000042"; values above
                            // six digits keep all their digits.
                            string newNo = thisNumber.ToString("D6", CultureInfo.InvariantCulture);
                            var masterOverrides = BuildMasterOverrides(kind, destinationFinancialYear, newNo);
                            // The master keeps its source GUID. The overrides set a new number,
                            // the destination year and a status, and reset several reference and
                            // flag columns to DBNull or false. Override keys that the destination
                            // table lacks are dropped by BuildWriteColumns.
                            InsertGenericRow(destination, tx, cfg.MasterTable, row, BuildWriteColumns(masterColumns, masters.Columns, masterOverrides.Keys), destinationCompanyId, destinationGlobalCompanyId, masterOverrides);
                            // Details are matched in memory on the master foreign key. Each one is
                            // inserted with the kind-specific detail overrides.
                            foreach (DataRow d in RowsFor(details, cfg.MasterForeignKeyColumn, id))
                            {
                                var ov = BuildDetailOverrides(kind);
                                InsertGenericRow(destination, tx, cfg.DetailTable, d, BuildWriteColumns(writeDetailColumns, details.Columns, ov.Keys), destinationCompanyId, destinationGlobalCompanyId, ov);
                                result.InsertedDetailRowCount++;
                            }
                            foreach (DataRow e in RowsFor(factorElements, cfg.FactorElementMasterColumn, id))
                            {
                                var ov = BuildFactorElementOverrides(kind);
                                InsertGenericRow(destination, tx, cfg.FactorElementTable, e, BuildWriteColumns(writeElementColumns, factorElements.Columns, ov.Keys), destinationCompanyId, destinationGlobalCompanyId, ov);
                                result.InsertedFactorElementRowCount++;
                            }
                            // When the master column was read, detail elements are matched to the
                            // master directly; otherwise they are matched through each of the
                            // master's detail GUIDs. This follows the same choice as
                            // ReadDetailElements.
                            foreach (DataRow de in detailElements.Columns.Contains(cfg.DetailElementMasterColumn) ? RowsFor(detailElements, cfg.DetailElementMasterColumn, id) : RowsFor(details, cfg.MasterForeignKeyColumn, id).SelectMany(dr => RowsFor(detailElements, cfg.DetailElementDetailColumn, GetGuid(dr, cfg.DetailIdColumn))))
                            {
                                var ov = BuildDetailElementOverrides(kind);
                                InsertGenericRow(destination, tx, cfg.DetailElementTable, de, BuildWriteColumns(writeDetailElementColumns, detailElements.Columns, ov.Keys), destinationCompanyId, destinationGlobalCompanyId, ov);
                                result.InsertedDetailElementRowCount++;
                            }
                            foreach (DataRow v in RowsFor(visitors, cfg.VisitorMasterColumn, id))
                            {
                                var ov = BuildVisitorOverrides(kind);
                                InsertGenericRow(destination, tx, cfg.VisitorTable, v, BuildWriteColumns(writeVisitorColumns, visitors.Columns, ov.Keys), destinationCompanyId, destinationGlobalCompanyId, ov);
                                result.InsertedVisitorRowCount++;
                            }
                            if (writeSerialColumns != null)
                            {
                                // Serial rows are copied without overrides. Only CompanyID and
                                // GCompanyID are replaced, as for every row.
                                foreach (DataRow s in RowsFor(saleSerial, "GOperID", id))
                                {
                                    InsertGenericRow(destination, tx, "SaleSerial", s, BuildWriteColumns(writeSerialColumns, saleSerial.Columns, new string[0]), destinationCompanyId, destinationGlobalCompanyId);
                                    result.InsertedSaleSerialRowCount++;
                                }
                            }
                            // The invoice is counted and its number recorded only after all of its
                            // child rows are inserted.
                            result.InsertedCount++;
                            result.NewOperationNumbers.Add(newNo);
                        }
                        // Commits only after every master has been handled. Any exception rolls
                        // back, ignores a failure of the rollback itself, and rethrows the
                        // original error.
                        tx.Commit();
                    }
                    catch { try { tx.Rollback(); } catch { } throw; }
                }
            }
            // Also reached when every remaining invoice was found in the destination at insert
            // time; in that case only AlreadyExistingCount grew.
            return result;
        }

        /// <summary>
        /// Collects the GUIDs referenced by the read rows and hands each group to a transfer
        /// service. The order is branches, warehouses, goods, services, sale elements, sub-details,
        /// then accounts. The inserted and updated counts each service reports are added to
        /// DependencyCount. Empty groups make no call.
        /// </summary>
        private void EnsureBaseDependencies(ConnectionProfile sourceProfile, ConnectionProfile destinationProfile, SqlConnection source, SalesOperationKind kind, DataTable masters, DataTable details, DataTable factorElements, DataTable detailElements, DataTable visitors, DataTable saleSerial, int destinationCompanyId, Guid? destinationGlobalCompanyId, SalesOperationTransferResult result)
        {
            var branches = new HashSet<Guid>(); AddGuids(branches, masters, "GBranchID"); if (branches.Count > 0) { var r = salesMasterService.TransferSelected(sourceProfile, destinationProfile, SalesMasterKind.Branch, branches, destinationCompanyId, destinationGlobalCompanyId); result.DependencyCount += r.InsertedCount + r.UpdatedCount + r.DependencyInsertedCount + r.DependencyUpdatedCount; }
            // Warehouses come from the master and from both spellings of the detail column.
            // AddGuids ignores a name the table lacks, and the set absorbs duplicates.
            var inventories = new HashSet<Guid>(); AddGuids(inventories, masters, "GInvID"); AddGuids(inventories, details, "GInvID"); AddGuids(inventories, details, "GInvId"); if (inventories.Count > 0) { var r = inventoryMasterService.TransferSelected(sourceProfile, destinationProfile, InventoryMasterKind.Warehouse, inventories, destinationCompanyId, destinationGlobalCompanyId); result.DependencyCount += r.InsertedCount + r.UpdatedCount + r.DependencyInsertedCount + r.DependencyUpdatedCount; }
            // Award items are included with ordinary items, so an award product is transferred
            // like any other.
            var products = new HashSet<Guid>(); AddGuids(products, details, "GKalaID"); AddGuids(products, details, "GAwardKalaID");
            var goods = new HashSet<Guid>(); var services = new HashSet<Guid>();
            // Each product GUID is looked up first in tblKala and then in ServiceInfo. A GUID
            // found in neither throws before the destination transaction exists.
            foreach (var id in products) { if (RowExists(source, "tblKala", "GKalaID", id)) goods.Add(id); else if (RowExists(source, "ServiceInfo", "GServiceID", id)) services.Add(id); else throw new InvalidOperationException("کالا/خدمت وابسته با GUID " + id + " در مبدأ پیدا نشد."); }
            if (goods.Count > 0) { var r = inventoryMasterService.TransferSelected(sourceProfile, destinationProfile, InventoryMasterKind.Kala, goods, destinationCompanyId, destinationGlobalCompanyId); result.DependencyCount += r.InsertedCount + r.UpdatedCount + r.DependencyInsertedCount + r.DependencyUpdatedCount; }
            if (services.Count > 0) { var r = salesMasterService.TransferSelected(sourceProfile, destinationProfile, SalesMasterKind.Service, services, destinationCompanyId, destinationGlobalCompanyId); result.DependencyCount += r.InsertedCount + r.UpdatedCount + r.DependencyInsertedCount + r.DependencyUpdatedCount; }
            var elements = new HashSet<Guid>(); AddGuids(elements, factorElements, "GSaleElementID"); AddGuids(elements, detailElements, "GElementID"); if (elements.Count > 0) { var r = salesMasterService.TransferSelected(sourceProfile, destinationProfile, SalesMasterKind.SaleElement, elements, destinationCompanyId, destinationGlobalCompanyId); result.DependencyCount += r.InsertedCount + r.UpdatedCount + r.DependencyInsertedCount + r.DependencyUpdatedCount; }
            // The customer set also takes GTahvilGirandeID. Visitor GUIDs come from the master and
            // from the visitor link rows.
            var customerIds = new HashSet<Guid>(); AddGuids(customerIds, masters, "GCustomerID"); AddGuids(customerIds, masters, "GTahvilGirandeID"); var visitorIds = new HashSet<Guid>(); AddGuids(visitorIds, masters, "GVisitorID"); AddGuids(visitorIds, visitors, "GVisitorID");
            var subDetails = new HashSet<Guid>();
            // Each customer and each visitor resolves to its GSubDetailID in the source.
            // Guid.Empty, which means a missing table, row or value, throws.
            foreach (var id in customerIds) { var sub = ReadGuidByGuid(source, "tblCustomer", "GCustomerID", id, "GSubDetailID"); if (sub == Guid.Empty) throw new InvalidOperationException("مشتری وابسته با GUID " + id + " در tblCustomer پیدا نشد."); subDetails.Add(sub); }
            foreach (var id in visitorIds) { var sub = ReadGuidByGuid(source, "Vizitor", "GVisitorID", id, "GSubDetailID"); if (sub == Guid.Empty) throw new InvalidOperationException("ویزیتور وابسته با GUID " + id + " در Vizitor پیدا نشد."); subDetails.Add(sub); }
            // Also adds every Guid-typed master column whose name contains SubDetail or Tafzil,
            // except GCustomerID and GVisitorID.
            AddGuidColumnsByName(subDetails, masters, new[] { "SubDetail", "Tafzil" }, new[] { "GCustomerID", "GVisitorID" });
            if (subDetails.Count > 0) { var r = salesMasterService.EnsureSubDetails(sourceProfile, destinationProfile, subDetails, destinationCompanyId, destinationGlobalCompanyId); result.DependencyCount += r.InsertedCount + r.UpdatedCount + r.RelatedInsertedCount + r.RelatedUpdatedCount; }
            // Account GUIDs come from every Guid-typed master column whose name contains AccID,
            // AccId or AccCodeID. The token match ignores case.
            var accountIds = new HashSet<Guid>(); AddGuidColumnsByName(accountIds, masters, new[] { "AccID", "AccId", "AccCodeID" }, new string[0]); if (accountIds.Count > 0) { var r = codingService.TransferSelected(sourceProfile, destinationProfile, accountIds, destinationCompanyId, destinationGlobalCompanyId); result.DependencyCount += r.InsertedCount + r.UpdatedCount; }
        }
        /// <summary>
        /// Called once per transfer inside the destination transaction. For each master it copies
        /// the lookup rows the destination lacks, matched by code value or by GUID. For returns it
        /// also copies SaleRetReason rows by name.
        /// </summary>
        private static void EnsureLookupDependencies(SqlConnection source, SqlConnection destination, SqlTransaction tx, SalesOperationKind kind, DataTable masters, DataTable details, int destinationCompanyId, Guid? destinationGlobalCompanyId, SalesOperationTransferResult result)
        {
            foreach (DataRow row in masters.Rows)
            {
                // A return reads TypeSaleReturnCode from the master but still looks the code up in
                // the TypeSale table under TypeSaleCode.
                CopyLookupByValue(source, destination, tx, "TypeSale", "TypeSaleCode", kind == SalesOperationKind.SaleFactor ? GetValue(row, "TypeSaleCode") : GetValue(row, "TypeSaleReturnCode"), destinationCompanyId, destinationGlobalCompanyId, result);
                CopyLookupByValue(source, destination, tx, "TransferLocation", "TransferLocationCode", GetValue(row, "TransferLocationCode"), destinationCompanyId, destinationGlobalCompanyId, result);
                CopyLookupByValue(source, destination, tx, "ReceiptType", "ReceiptTypeCode", GetValue(row, "ReceiptTypeCode"), destinationCompanyId, destinationGlobalCompanyId, result);
                if (kind == SalesOperationKind.SaleFactor) CopyLookupByValue(source, destination, tx, "FactorSendWays", "SendWaysCode", GetValue(row, "SendWaysCode"), destinationCompanyId, destinationGlobalCompanyId, result);
                // The PaymentMode row is found by the GUID stored in the master's GReceiptTypeID
                // column.
                CopyLookupByGuid(source, destination, tx, "PaymentMode", "GPaymentModeID", GetGuid(row, "GReceiptTypeID"), destinationCompanyId, destinationGlobalCompanyId, result);
                CopyLookupByGuid(source, destination, tx, "CurrencyType", "GCurrencyTypeID", GetGuid(row, "GCurrencyTypeID"), destinationCompanyId, destinationGlobalCompanyId, result);
            }
            // Reason copying needs the table on both sides; otherwise it is skipped without error.
            if (kind == SalesOperationKind.SaleReturn && TableExists(source, null, "SaleRetReason") && TableExists(destination, tx, "SaleRetReason"))
            {
                // Takes the distinct non-blank reason names from the details, compared ignoring
                // case in the current culture.
                var values = new HashSet<string>(details.Rows.Cast<DataRow>().Select(x => GetString(x, "SaleRetReasonName")).Where(x => !string.IsNullOrWhiteSpace(x)), StringComparer.CurrentCultureIgnoreCase);
                foreach (string val in values)
                {
                    var row = ReadSingleRowByValue(source, null, "SaleRetReason", "SaleRetReasonName", val);
                    if (row == null) continue;
                    // A reason is skipped when its name exists in the destination, or when its
                    // GUID does. The GUID check stops a row that has the same GUID under another
                    // name from being inserted a second time.
                    if (RowExistsByValue(destination, tx, "SaleRetReason", "SaleRetReasonName", val)) continue;
                    Guid id = GetGuid(row, "GSaleRetReasonId");
                    if (id != Guid.Empty && RecordExists(destination, tx, "SaleRetReason", "GSaleRetReasonId", id)) continue;
                    // Destination columns are read again for each reason that is inserted.
                    InsertGenericRow(destination, tx, "SaleRetReason", row, BuildWriteColumns(ReadTableColumns(destination, tx, "SaleRetReason"), row.Table.Columns, new string[0]), destinationCompanyId, destinationGlobalCompanyId);
                    result.DependencyCount++;
                }
            }
        }
        /// <summary>
        /// Copies the KalaSerial rows referenced by SaleSerial that the destination lacks. With no
        /// serial rows, or no GKalaSerialID column, it returns at once.
        /// </summary>
        private static void EnsureKalaSerialDependencies(SqlConnection source, SqlConnection destination, SqlTransaction tx, DataTable saleSerial, int destinationCompanyId, Guid? destinationGlobalCompanyId, SalesOperationTransferResult result)
        {
            if (saleSerial == null || saleSerial.Rows.Count == 0 || !saleSerial.Columns.Contains("GKalaSerialID")) return;
            // Once serials are present, both databases must have KalaSerial. Otherwise the throw
            // fails the transfer and the transaction rolls back.
            if (!TableExists(source, null, "KalaSerial") || !TableExists(destination, tx, "KalaSerial")) throw new InvalidOperationException("فاکتور سریال دارد ولی جدول KalaSerial در مبدأ یا مقصد موجود نیست.");
            var ids = new HashSet<Guid>(); AddGuids(ids, saleSerial, "GKalaSerialID");
            var destinationColumns = ReadTableColumns(destination, tx, "KalaSerial");
            foreach (Guid id in ids)
            {
                if (RecordExists(destination, tx, "KalaSerial", "GKalaSerialID", id)) continue;
                var row = ReadSingleRowByGuid(source, null, "KalaSerial", "GKalaSerialID", id);
                // A referenced serial that is missing in the source also aborts the whole
                // transfer.
                if (row == null) throw new InvalidOperationException("KalaSerial وابسته با GUID " + id + " در مبدأ پیدا نشد.");
                InsertGenericRow(destination, tx, "KalaSerial", row, BuildWriteColumns(destinationColumns, row.Table.Columns, new string[0]), destinationCompanyId, destinationGlobalCompanyId);
                result.InsertedKalaSerialDependencyCount++;
            }
        }
        /// <summary>
        /// Keys ignore case, and InsertGenericRow takes these values before company ids or source
        /// values. Sale invoices get status 9 and MabnaKind 0, and a long list of reference,
        /// approval and submission columns is cleared.
        /// </summary>
        private static Dictionary<string, object> BuildMasterOverrides(SalesOperationKind kind, int destinationFinancialYear, string newNo)
        {
            var ov = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            if (kind == SalesOperationKind.SaleFactor)
            {
                ov["SaleFactorNo"] = newNo; ov["AccYear"] = destinationFinancialYear; ov["SaleFactorStatusCode"] = 9; ov["MabnaKind"] = 0;
                ov["GMabnaOperID"] = DBNull.Value; ov["GOrderStockID"] = DBNull.Value; ov["GDaryaftID"] = DBNull.Value; ov["GSanadID"] = DBNull.Value; ov["GEbtalSanadID"] = DBNull.Value;
                ov["GOkBy"] = DBNull.Value; ov["OkDate"] = DBNull.Value; ov["SentStatusCode"] = DBNull.Value; ov["NeedToEdit"] = false;
                ov["DeletedBy"] = DBNull.Value; ov["DeletedDate"] = DBNull.Value; ov["SentToCustClubDate"] = DBNull.Value; ov["SaveTrId"] = DBNull.Value; ov["DataFromSaveTR"] = DBNull.Value;
                ov["SendToMoadian"] = false; ov["MoadianRefrenceId"] = DBNull.Value; ov["MoadianUID"] = DBNull.Value; ov["SendToMoadianDateTime"] = DBNull.Value;
                ov["EbtalRefrenceId"] = DBNull.Value; ov["EbtalMoadianUID"] = DBNull.Value; ov["EbtalMoadianDateTime"] = DBNull.Value; ov["TaxId"] = DBNull.Value; ov["LegalNo"] = DBNull.Value; ov["EbtalDate"] = DBNull.Value; ov["EbtalTime"] = DBNull.Value; ov["EbtalLegalNo"] = DBNull.Value; ov["EditDate"] = DBNull.Value; ov["EditTime"] = DBNull.Value; ov["EditLegalNo"] = DBNull.Value; ov["EbtalSanadDate"] = DBNull.Value; ov["SaveSanad"] = false;
            }
            else
            {
                // Returns reset a shorter list and use GRecieptStockId where sale invoices use
                // GOrderStockID.
                ov["SaleReturnFactorNo"] = newNo; ov["AccYear"] = destinationFinancialYear; ov["SaleReturnFactorStatusCode"] = 9; ov["MabnaKind"] = 0;
                ov["GMabnaOperID"] = DBNull.Value; ov["GRecieptStockId"] = DBNull.Value; ov["GDaryaftID"] = DBNull.Value; ov["GSanadID"] = DBNull.Value; ov["GOkBy"] = DBNull.Value; ov["OkDate"] = DBNull.Value; ov["SentStatusCode"] = DBNull.Value; ov["SendToMoadian"] = false; ov["MoadianRefrenceId"] = DBNull.Value; ov["MoadianUID"] = DBNull.Value; ov["SendToMoadianDateTime"] = DBNull.Value; ov["TaxId"] = DBNull.Value; ov["LegalNo"] = DBNull.Value; ov["SaveSanad"] = false;
            }
            return ov;
        }
        /// <summary>
        /// Sale details clear the order and contract references and set the contract percent and
        /// price to 0. Return details clear three ID columns instead.
        /// </summary>
        private static Dictionary<string, object> BuildDetailOverrides(SalesOperationKind kind)
        {
            var ov = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            if (kind == SalesOperationKind.SaleFactor) { ov["GOrderStockID"] = DBNull.Value; ov["SaleContractId"] = DBNull.Value; ov["SaleContractPercent"] = 0m; ov["SaleContractPrice"] = 0m; }
            else { ov["SaleReturnFactorMasterID"] = DBNull.Value; ov["KalaID"] = DBNull.Value; ov["KalaSecUnitID"] = DBNull.Value; }
            return ov;
        }
        /// <summary>
        /// Clears the master and element ID columns of factor element rows, with the column names
        /// depending on the kind.
        /// </summary>
        private static Dictionary<string, object> BuildFactorElementOverrides(SalesOperationKind kind)
        {
            var ov = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            if (kind == SalesOperationKind.SaleFactor) { ov["SaleFactorMasterID"] = DBNull.Value; ov["SaleElementID"] = DBNull.Value; }
            else { ov["SaleReturnFactorMasterID"] = DBNull.Value; ov["SaleReturnElementID"] = DBNull.Value; }
            return ov;
        }
        /// <summary>
        /// Clears the detail, invoice and element ID columns of detail element rows.
        /// </summary>
        private static Dictionary<string, object> BuildDetailElementOverrides(SalesOperationKind kind)
        {
            var ov = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            if (kind == SalesOperationKind.SaleFactor) { ov["SaleFactorDetailID"] = DBNull.Value; ov["SaleFactorID"] = DBNull.Value; ov["ElementID"] = DBNull.Value; }
            else { ov["SaleReturnFactorDetailID"] = DBNull.Value; ov["SaleReturnFactorID"] = DBNull.Value; ov["ElementID"] = DBNull.Value; }
            return ov;
        }
        /// <summary>
        /// Returns get an empty map, so their visitor rows keep every source value apart from the
        /// company ids.
        /// </summary>
        private static Dictionary<string, object> BuildVisitorOverrides(SalesOperationKind kind)
        {
            var ov = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            if (kind == SalesOperationKind.SaleFactor) { ov["VisitorID"] = DBNull.Value; ov["SaleFactorId"] = DBNull.Value; }
            return ov;
        }
        /// <summary>
        /// Opens its own connection and throws if the master or detail table is missing. It then
        /// runs one grouped query for the kind, filtered by AccYear.
        /// </summary>
        private List<SalesOperationItem> ReadOperationItems(ConnectionProfile profile, SalesOperationKind kind, int financialYear)
        {
            string cs = connectionService.BuildConnectionString(profile);
            using (var c = new SqlConnection(cs))
            {
                c.Open(); var cfg = GetConfig(kind);
                EnsureTable(c, null, cfg.MasterTable);
                EnsureTable(c, null, cfg.DetailTable);
                // Returns one row per master with customer and branch from left joins, the detail
                // count, the sum of quantity times unit price with nulls as 0, the visitor link
                // count, and a 1/0 flag for SaleSerial rows. For example, details 2×5 and null×3
                // give ItemCount 2 and TotalAmount 10.
                string sql;
                if (kind == SalesOperationKind.SaleFactor)
                    sql = "SELECT M.GSaleFactorMasterID AS GId,M.SaleFactorNo AS OperNo,M.SaleFactorDate AS OperDate,\nC.CustNo,C.CustName,B.BranchCode,B.BranchName,\nCOUNT(D.GSaleFactorDetailID) AS ItemCount,ISNULL(SUM(ISNULL(D.Quantity,0)*ISNULL(D.UnitPrice,0)),0) AS TotalAmount,\n(SELECT COUNT(*) FROM dbo.SaleFactorToVisitor V WHERE V.GSaleFactorId=M.GSaleFactorMasterID) AS VisitorCount,\nCASE WHEN EXISTS(SELECT 1 FROM dbo.SaleSerial S WHERE S.GOperID=M.GSaleFactorMasterID) THEN 1 ELSE 0 END AS HasSerial\nFROM dbo.SaleFactorMaster M LEFT JOIN dbo.tblCustomer C ON M.GCustomerID=C.GCustomerID LEFT JOIN dbo.Branches B ON M.GBranchID=B.GBranchId\nLEFT JOIN dbo.SaleFactorDetail D ON M.GSaleFactorMasterID=D.GSaleFactorMasterID\nWHERE M.AccYear=@Year GROUP BY M.GSaleFactorMasterID,M.SaleFactorNo,M.SaleFactorDate,C.CustNo,C.CustName,B.BranchCode,B.BranchName";
                else
                    sql = "SELECT M.GSaleReturnFactorMasterID AS GId,M.SaleReturnFactorNo AS OperNo,M.SaleReturnFactorDate AS OperDate,\nC.CustNo,C.CustName,B.BranchCode,B.BranchName,\nCOUNT(D.GSaleReturnFactorDetailID) AS ItemCount,ISNULL(SUM(ISNULL(D.Quantity,0)*ISNULL(D.UnitPrice,0)),0) AS TotalAmount,\n(SELECT COUNT(*) FROM dbo.SaleReturnFactorToVisitor V WHERE V.GSaleReturnFactorId=M.GSaleReturnFactorMasterID) AS VisitorCount,\nCASE WHEN EXISTS(SELECT 1 FROM dbo.SaleSerial S WHERE S.GOperID=M.GSaleReturnFactorMasterID) THEN 1 ELSE 0 END AS HasSerial\nFROM dbo.SaleReturnFactorMaster M LEFT JOIN dbo.tblCustomer C ON M.GCustomerID=C.GCustomerID LEFT JOIN dbo.Branches B ON M.GBranchID=B.GBranchId\nLEFT JOIN dbo.SaleReturnFactorDetail D ON M.GSaleReturnFactorMasterID=D.GSaleReturnFactorMasterID\nWHERE M.AccYear=@Year GROUP BY M.GSaleReturnFactorMasterID,M.SaleReturnFactorNo,M.SaleReturnFactorDate,C.CustNo,C.CustName,B.BranchCode,B.BranchName";
                using (var cmd = new SqlCommand(sql, c))
                {
                    // The year is passed as an int parameter and is never concatenated into the
                    // SQL.
                    cmd.Parameters.Add("@Year", SqlDbType.Int).Value = financialYear;
                    // Columns are read by ordinal, so the SELECT list must keep this order: id,
                    // number, date, customer, branch, count, total, visitors, serial flag.
                    using (var r = cmd.ExecuteReader())
                    {
                        var list = new List<SalesOperationItem>();
                        while (r.Read()) list.Add(new SalesOperationItem { Kind = kind, OperationId = r.GetGuid(0), OperationNo = DbString(r,1), OperationDate = DbString(r,2), CustomerCode=DbString(r,3), CustomerName=DbString(r,4), BranchCode=DbString(r,5), BranchName=DbString(r,6), ItemCount=Convert.ToInt32(r.GetValue(7),CultureInfo.InvariantCulture), TotalAmount=Convert.ToDecimal(r.GetValue(8),CultureInfo.InvariantCulture), VisitorCount=Convert.ToInt32(r.GetValue(9),CultureInfo.InvariantCulture), HasSaleSerial=Convert.ToInt32(r.GetValue(10),CultureInfo.InvariantCulture)==1 });
                        return list;
                    }
                }
            }
        }
        /// <summary>
        /// Returns an empty table named after the table when the table is missing. It reads by
        /// master GUID when that column exists, and otherwise by the GUIDs of the details already
        /// read.
        /// </summary>
        private static DataTable ReadDetailElements(SqlConnection source, SalesOperationKind kind, IEnumerable<Guid> masterIds, DataTable details)
        {
            var cfg = GetConfig(kind);
            if (!TableExists(source, null, cfg.DetailElementTable)) return new DataTable(cfg.DetailElementTable);
            if (ColumnExists(source, null, cfg.DetailElementTable, cfg.DetailElementMasterColumn)) return ReadRowsByIds(source, null, cfg.DetailElementTable, cfg.DetailElementMasterColumn, masterIds);
            var detailIds = new HashSet<Guid>(); AddGuids(detailIds, details, cfg.DetailIdColumn); return ReadRowsByIds(source, null, cfg.DetailElementTable, cfg.DetailElementDetailColumn, detailIds);
        }
        /// <summary>
        /// Filters in memory. A null table or a missing column yields no rows, and the result is
        /// materialised into a list.
        /// </summary>
        private static IEnumerable<DataRow> RowsFor(DataTable table, string column, Guid id)
        {
            if (table == null || !table.Columns.Contains(column)) return Enumerable.Empty<DataRow>();
            return table.Rows.Cast<DataRow>().Where(x => GetGuid(x, column) == id).ToList();
        }
        /// <summary>
        /// Does nothing for Guid.Empty, a table missing on either side, a row already in the
        /// destination, or a row missing in the source. Otherwise it inserts the source row and
        /// counts one dependency.
        /// </summary>
        private static void CopyLookupByGuid(SqlConnection source, SqlConnection destination, SqlTransaction tx, string table, string idColumn, Guid id, int destinationCompanyId, Guid? destinationGlobalCompanyId, SalesOperationTransferResult result)
        {
            if (id == Guid.Empty || !TableExists(source, null, table) || !TableExists(destination, tx, table)) return; if (RecordExists(destination, tx, table, idColumn, id)) return;
            var row = ReadSingleRowByGuid(source, null, table, idColumn, id); if (row == null) return;
            InsertGenericRow(destination, tx, table, row, BuildWriteColumns(ReadTableColumns(destination, tx, table), row.Table.Columns, new string[0]), destinationCompanyId, destinationGlobalCompanyId); result.DependencyCount++;
        }
        /// <summary>
        /// Skips null or DBNull values and a table or key column missing on either side. The row is
        /// copied only when no destination row has the same key value.
        /// </summary>
        private static void CopyLookupByValue(SqlConnection source, SqlConnection destination, SqlTransaction tx, string table, string keyColumn, object value, int destinationCompanyId, Guid? destinationGlobalCompanyId, SalesOperationTransferResult result)
        {
            if (value == null || value == DBNull.Value || !TableExists(source, null, table) || !TableExists(destination, tx, table) || !ColumnExists(source, null, table, keyColumn) || !ColumnExists(destination, tx, table, keyColumn)) return;
            if (RowExistsByValue(destination, tx, table, keyColumn, value)) return;
            var row = ReadSingleRowByValue(source, null, table, keyColumn, value); if (row == null) return;
            InsertGenericRow(destination, tx, table, row, BuildWriteColumns(ReadTableColumns(destination, tx, table), row.Table.Columns, new string[0]), destinationCompanyId, destinationGlobalCompanyId); result.DependencyCount++;
        }
        private static long GetNextNumber(SqlConnection destination, SqlTransaction tx, string table, string numberColumn, int year)
        {
            return SqlServer2008Compatibility.GetNextInt64(destination, tx, table, numberColumn, "AccYear=@Year", new[] { new SqlParameter("@Year", SqlDbType.Int) { Value = year } });
        }
        private static DataTable ReadRowsByIds(SqlConnection connection, SqlTransaction transaction, string table, string idColumn, IEnumerable<Guid> ids)
        {
            var list = (ids ?? Enumerable.Empty<Guid>()).Where(x => x != Guid.Empty).Distinct().ToList(); var table2 = new DataTable(table); if (list.Count == 0) return table2;
            using (var cmd = connection.CreateCommand()) { cmd.Transaction = transaction; var names = new List<string>(); for (int i=0; i<list.Count; i++) { string p="@id"+i.ToString(CultureInfo.InvariantCulture); names.Add(p); cmd.Parameters.Add(p, SqlDbType.UniqueIdentifier).Value=list[i]; } cmd.CommandText="SELECT * FROM dbo.[" + EscapeIdentifier(table) + "] WHERE [" + EscapeIdentifier(idColumn) + "] IN (" + string.Join(",", names) + ")"; using(var da=new SqlDataAdapter(cmd)) { da.Fill(table2); return table2; } }
        }
        /// <summary>
        /// Returns the first matching row or null. TOP 1 has no ORDER BY, so when several rows
        /// match, which one comes back is not fixed.
        /// </summary>
        private static DataRow ReadSingleRowByGuid(SqlConnection connection, SqlTransaction transaction, string table, string idColumn, Guid id)
        {
            using (var cmd = connection.CreateCommand()) { cmd.Transaction=transaction; cmd.CommandText="SELECT TOP 1 * FROM dbo.[" + EscapeIdentifier(table) + "] WHERE [" + EscapeIdentifier(idColumn) + "]=@Id"; cmd.Parameters.Add("@Id",SqlDbType.UniqueIdentifier).Value=id; using(var da=new SqlDataAdapter(cmd)) { var dt=new DataTable(); da.Fill(dt); return dt.Rows.Count==0?null:dt.Rows[0]; } }
        }
        /// <summary>
        /// AddWithValue takes the SQL parameter type from the runtime type of the value.
        /// </summary>
        private static DataRow ReadSingleRowByValue(SqlConnection connection, SqlTransaction transaction, string table, string keyColumn, object value)
        {
            using (var cmd = connection.CreateCommand()) { cmd.Transaction=transaction; cmd.CommandText="SELECT TOP 1 * FROM dbo.[" + EscapeIdentifier(table) + "] WHERE [" + EscapeIdentifier(keyColumn) + "]=@V"; cmd.Parameters.AddWithValue("@V", value ?? DBNull.Value); using(var da=new SqlDataAdapter(cmd)) { var dt=new DataTable(); da.Fill(dt); return dt.Rows.Count==0?null:dt.Rows[0]; } }
        }
        /// <summary>
        /// Returns Guid.Empty for a missing table, no row, a null value or a value that does not
        /// parse. Callers treat Empty as not found. It runs without a transaction, so it is used
        /// only on the source.
        /// </summary>
        private static Guid ReadGuidByGuid(SqlConnection connection, string table, string idColumn, Guid id, string valueColumn)
        {
            if (!TableExists(connection, null, table)) return Guid.Empty;
            using (var cmd=connection.CreateCommand()) { cmd.CommandText="SELECT TOP 1 [" + EscapeIdentifier(valueColumn) + "] FROM dbo.[" + EscapeIdentifier(table) + "] WHERE [" + EscapeIdentifier(idColumn) + "]=@Id"; cmd.Parameters.Add("@Id",SqlDbType.UniqueIdentifier).Value=id; var v=cmd.ExecuteScalar(); Guid g; return v!=null&&v!=DBNull.Value&&Guid.TryParse(Convert.ToString(v),out g)?g:Guid.Empty; }
        }
        /// <summary>
        /// False when the table is missing, without querying the rows.
        /// </summary>
        private static bool RowExists(SqlConnection connection, string table, string idColumn, Guid id) { return TableExists(connection,null,table)&&RecordExists(connection,null,table,idColumn,id); }
        /// <summary>
        /// Returns true or false through a CASE WHEN EXISTS query on equality with the given value.
        /// </summary>
        private static bool RowExistsByValue(SqlConnection connection, SqlTransaction transaction, string table, string column, object value)
        {
            using (var cmd=connection.CreateCommand()) { cmd.Transaction=transaction; cmd.CommandText="SELECT CASE WHEN EXISTS(SELECT 1 FROM dbo.[" + EscapeIdentifier(table) + "] WHERE [" + EscapeIdentifier(column) + "]=@V) THEN 1 ELSE 0 END"; cmd.Parameters.AddWithValue("@V", value??DBNull.Value); return Convert.ToInt32(cmd.ExecuteScalar(),CultureInfo.InvariantCulture)==1; }
        }
        /// <summary>
        /// Same pattern as RowExistsByValue, with the parameter typed as uniqueidentifier.
        /// </summary>
        private static bool RecordExists(SqlConnection connection, SqlTransaction transaction, string table, string idColumn, Guid id)
        {
            using (var cmd=connection.CreateCommand()) { cmd.Transaction=transaction; cmd.CommandText="SELECT CASE WHEN EXISTS(SELECT 1 FROM dbo.[" + EscapeIdentifier(table) + "] WHERE [" + EscapeIdentifier(idColumn) + "]=@Id) THEN 1 ELSE 0 END"; cmd.Parameters.Add("@Id",SqlDbType.UniqueIdentifier).Value=id; return Convert.ToInt32(cmd.ExecuteScalar(),CultureInfo.InvariantCulture)==1; }
        }
        /// <summary>
        /// Adds nothing when the table or column is missing. Empty and unparseable values are
        /// skipped.
        /// </summary>
        private static void AddGuids(HashSet<Guid> target, DataTable table, string column)
        {
            if (target==null||table==null||!table.Columns.Contains(column)) return; foreach(DataRow r in table.Rows){Guid id=GetGuid(r,column); if(id!=Guid.Empty) target.Add(id);}
        }
        /// <summary>
        /// Only columns typed Guid in the DataTable count. A name matches when it contains any
        /// token, ignoring case, and is not excluded.
        /// </summary>
        private static void AddGuidColumnsByName(HashSet<Guid> target, DataTable table, string[] includeTokens, string[] excludeColumns)
        {
            if (table==null) return; var exclude=new HashSet<string>(excludeColumns??new string[0],StringComparer.OrdinalIgnoreCase);
            foreach(DataColumn column in table.Columns){ if(exclude.Contains(column.ColumnName)) continue; if(column.DataType!=typeof(Guid)) continue; bool ok=(includeTokens??new string[0]).Any(t=>column.ColumnName.IndexOf(t,StringComparison.OrdinalIgnoreCase)>=0); if(!ok) continue; AddGuids(target,table,column.ColumnName); }
        }
        private static void InsertGenericRow(SqlConnection connection, SqlTransaction transaction, string table, DataRow sourceRow, IList<TableColumn> columns, int destinationCompanyId, Guid? destinationGlobalCompanyId, IDictionary<string, object> overrides=null)
        {
            using (var cmd=connection.CreateCommand()) { cmd.Transaction=transaction; var cols=new List<string>(); var pars=new List<string>(); int ix=0; foreach(var c in columns){ string p="@p"+ix++; cols.Add("[" + EscapeIdentifier(c.Name) + "]"); pars.Add(p); object v; if(overrides!=null&&overrides.TryGetValue(c.Name,out v)) {} else if(string.Equals(c.Name,"CompanyID",StringComparison.OrdinalIgnoreCase)) v=destinationCompanyId; else if(string.Equals(c.Name,"GCompanyID",StringComparison.OrdinalIgnoreCase)&&destinationGlobalCompanyId.HasValue) v=destinationGlobalCompanyId.Value; else { var sc=FindColumn(sourceRow.Table.Columns,c.Name); v=sc==null?DBNull.Value:sourceRow[sc]; } cmd.Parameters.AddWithValue(p,v??DBNull.Value); } cmd.CommandText="INSERT INTO dbo.[" + EscapeIdentifier(table) + "] (" + string.Join(",",cols) + ") VALUES (" + string.Join(",",pars) + ")"; cmd.CommandTimeout=120; cmd.ExecuteNonQuery(); }
        }
        /// <summary>
        /// Keeps destination columns that can be written (not identity, computed, generated or
        /// timestamp) and that have a value source: a matching source column, an override, or
        /// CompanyID or GCompanyID. The destination column order is kept.
        /// </summary>
        private static List<TableColumn> BuildWriteColumns(IList<TableColumn> destinationColumns, DataColumnCollection sourceColumns, IEnumerable<string> overrideColumns)
        {
            var ov=new HashSet<string>(overrideColumns??new string[0],StringComparer.OrdinalIgnoreCase); return destinationColumns.Where(c=>!c.IsIdentity&&!c.IsComputed&&!c.IsGenerated&&!c.IsTimestamp&&((FindColumn(sourceColumns,c.Name)!=null)||ov.Contains(c.Name)||string.Equals(c.Name,"CompanyID",StringComparison.OrdinalIgnoreCase)||string.Equals(c.Name,"GCompanyID",StringComparison.OrdinalIgnoreCase))).ToList();
        }
        /// <summary>
        /// Reads name, type, nullability, identity, computed, default and generated flags for
        /// dbo.table. The generated-flag expression comes from the compatibility helper and is
        /// appended after the default column, so it is read at ordinal 6.
        /// </summary>
        private static List<TableColumn> ReadTableColumns(SqlConnection connection, SqlTransaction transaction, string table)
        {
            string generatedAlwaysSql = SqlServerMetadataCompatibility.GetIsGeneratedSql(connection, transaction, "C");
            const string s="SELECT C.name,T.name,C.is_nullable,C.is_identity,C.is_computed,CASE WHEN C.default_object_id=0 THEN 0 ELSE 1 END,";
            const string g=" FROM sys.columns C INNER JOIN sys.types T ON C.user_type_id=T.user_type_id WHERE C.object_id=OBJECT_ID(@T) ORDER BY C.column_id";
            var sql=s+generatedAlwaysSql+g; var list=new List<TableColumn>(); using(var cmd=new SqlCommand(sql,connection,transaction)) { cmd.Parameters.Add("@T",SqlDbType.NVarChar,300).Value="dbo."+table; using(var r=cmd.ExecuteReader()) while(r.Read()) list.Add(new TableColumn{Name=r.GetString(0),TypeName=r.GetString(1),IsNullable=r.GetBoolean(2),IsIdentity=r.GetBoolean(3),IsComputed=r.GetBoolean(4),HasDefault=r.GetInt32(5)!=0,IsGenerated=r.GetInt32(6)!=0}); } return list;
        }
        /// <summary>
        /// Returns the first column whose name matches ignoring case, or null.
        /// </summary>
        private static DataColumn FindColumn(DataColumnCollection columns,string name) { return columns.Cast<DataColumn>().FirstOrDefault(c=>string.Equals(c.ColumnName,name,StringComparison.OrdinalIgnoreCase)); }
        /// <summary>
        /// Always prefixes dbo., and the 'U' type limits the check to user tables.
        /// </summary>
        private static bool TableExists(SqlConnection connection,SqlTransaction transaction,string table) { using(var cmd=connection.CreateCommand()){cmd.Transaction=transaction;cmd.CommandText="SELECT CASE WHEN OBJECT_ID(@T,'U') IS NULL THEN 0 ELSE 1 END";cmd.Parameters.Add("@T",SqlDbType.NVarChar,300).Value="dbo."+table;return Convert.ToInt32(cmd.ExecuteScalar())==1;} }
        /// <summary>
        /// COL_LENGTH is null when either the table or the column is missing, so both cases give
        /// false.
        /// </summary>
        private static bool ColumnExists(SqlConnection connection,SqlTransaction transaction,string table,string column) { using(var cmd=connection.CreateCommand()){cmd.Transaction=transaction;cmd.CommandText="SELECT CASE WHEN COL_LENGTH(@T,@C) IS NULL THEN 0 ELSE 1 END";cmd.Parameters.Add("@T",SqlDbType.NVarChar,300).Value="dbo."+table;cmd.Parameters.Add("@C",SqlDbType.NVarChar,128).Value=column;return Convert.ToInt32(cmd.ExecuteScalar())==1;} }
        private static void EnsureTable(SqlConnection connection,SqlTransaction transaction,string table) { if(!TableExists(connection,transaction,table)) throw new InvalidOperationException("جدول dbo."+table+" در دیتابیس پیدا نشد."); }
        /// <summary>
        /// Returns null, not DBNull, when the column is missing. GetGuid and GetString map both
        /// null and DBNull to empty.
        /// </summary>
        private static object GetValue(DataRow row,string column){return row!=null&&row.Table.Columns.Contains(column)?row[column]:null;}
        /// <summary>
        /// Parses through the string form, so both Guid and text columns work. Anything that does
        /// not parse gives Guid.Empty.
        /// </summary>
        private static Guid GetGuid(DataRow row,string column){object v=GetValue(row,column); Guid g; return v!=null&&v!=DBNull.Value&&Guid.TryParse(Convert.ToString(v),out g)?g:Guid.Empty;}
        private static string GetString(DataRow row,string column){object v=GetValue(row,column); return v==null||v==DBNull.Value?string.Empty:Convert.ToString(v,CultureInfo.CurrentCulture)??string.Empty;}
        private static string DbString(IDataRecord r,int i){return r.IsDBNull(i)?string.Empty:Convert.ToString(r.GetValue(i),CultureInfo.CurrentCulture)??string.Empty;}
        /// <summary>
        /// For example, "  15 " gives 15, while "" or "A3" give long.MaxValue so that they sort
        /// last.
        /// </summary>
        private static long ParseLong(string text){long value; return long.TryParse((text??string.Empty).Trim(),NumberStyles.Integer,CultureInfo.InvariantCulture,out value)?value:long.MaxValue;}
        /// <summary>
        /// Doubles closing brackets so the name can sit inside [ ]; for example, "a]b" becomes
        /// "a]]b".
        /// </summary>
        private static string EscapeIdentifier(string value){return (value??string.Empty).Replace("]","]]");}
        /// <summary>
        /// Validation happens before any connection is opened, and it also rejects a source and
        /// destination that point to the same database.
        /// </summary>
        private static void ValidateProfiles(ConnectionProfile source,ConnectionProfile destination){if(source==null)throw new ArgumentNullException("sourceProfile");if(destination==null)throw new ArgumentNullException("destinationProfile");source.Validate();destination.Validate();if(source.PointsToSameDatabase(destination))throw new InvalidOperationException("دیتابیس مبدأ و مقصد یکسان هستند.");}
        /// <summary>
        /// Any kind other than SaleFactor maps to the return tables. A new object is built on every
        /// call.
        /// </summary>
        private static OperationConfig GetConfig(SalesOperationKind kind)
        {
            if (kind==SalesOperationKind.SaleFactor) return new OperationConfig{MasterTable="SaleFactorMaster",MasterIdColumn="GSaleFactorMasterID",NumberColumn="SaleFactorNo",DateColumn="SaleFactorDate",DetailTable="SaleFactorDetail",DetailIdColumn="GSaleFactorDetailID",MasterForeignKeyColumn="GSaleFactorMasterID",FactorElementTable="SaleFactorElement",FactorElementMasterColumn="GSaleFactorMasterID",DetailElementTable="SaleFactorDetailElement",DetailElementMasterColumn="GSaleFactorID",DetailElementDetailColumn="GSaleFactorDetailID",VisitorTable="SaleFactorToVisitor",VisitorMasterColumn="GSaleFactorId"};
            return new OperationConfig{MasterTable="SaleReturnFactorMaster",MasterIdColumn="GSaleReturnFactorMasterID",NumberColumn="SaleReturnFactorNo",DateColumn="SaleReturnFactorDate",DetailTable="SaleReturnFactorDetail",DetailIdColumn="GSaleReturnFactorDetailID",MasterForeignKeyColumn="GSaleReturnFactorMasterID",FactorElementTable="SaleReturnFactorElement",FactorElementMasterColumn="GSaleReturnFactorMasterID",DetailElementTable="SaleReturnFactorDetailElement",DetailElementMasterColumn="GSaleReturnFactorID",DetailElementDetailColumn="GSaleReturnFactorDetailID",VisitorTable="SaleReturnFactorToVisitor",VisitorMasterColumn="GSaleReturnFactorId"};
        }
        /// <summary>
        /// Table and column names for one kind. The detail element table has two possible link
        /// columns, master and detail, chosen by what the table holds.
        /// </summary>
        private sealed class OperationConfig { public string MasterTable; public string MasterIdColumn; public string NumberColumn; public string DateColumn; public string DetailTable; public string DetailIdColumn; public string MasterForeignKeyColumn; public string FactorElementTable; public string FactorElementMasterColumn; public string DetailElementTable; public string DetailElementMasterColumn; public string DetailElementDetailColumn; public string VisitorTable; public string VisitorMasterColumn; }
        /// <summary>
        /// Timestamp columns are recognised by the type names timestamp and rowversion, and
        /// BuildWriteColumns leaves them out.
        /// </summary>
        private sealed class TableColumn { public string Name; public string TypeName; public bool IsNullable; public bool IsIdentity; public bool IsComputed; public bool HasDefault; public bool IsGenerated; public bool IsTimestamp{get{return string.Equals(TypeName,"timestamp",StringComparison.OrdinalIgnoreCase)||string.Equals(TypeName,"rowversion",StringComparison.OrdinalIgnoreCase);}} }
    }
}
