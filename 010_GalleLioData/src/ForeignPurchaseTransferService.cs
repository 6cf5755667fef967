/*
 * Copies foreign-purchase data from one SQL Server database to another: three fixed bundles of
 * lookup tables, and three kinds of operations (proforma, order, payment) together with their
 * child rows. The Load methods read both databases and mark each source item as same, different,
 * ready or already present in the destination. The Transfer methods rerun that comparison, then
 * write to the destination inside ReadCommitted transactions: one transaction for a bundle, and
 * one per selected operation. Before a row is written, its Guid columns are scanned and the lookup
 * rows they point to are copied first. A fresh guard set is passed to every upsert within one
 * transaction, and a result object gathers the counters. For payments, missing inventory receipts
 * are transferred through InventoryReceiptTransferService before any payment transaction starts.
 */
using System.Data.SqlClient;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Data;
using System.Text;
using GalleLio.Core;

namespace GalleLio.Data
{
    /// <summary>
    /// Keeps no per-call state beyond its two service fields, so every public call opens and
    /// disposes its own connections. A transfer call also opens extra connections through the
    /// comparison it reruns.
    /// </summary>
    public sealed class ForeignPurchaseTransferService
    {
        /// <summary>
        /// Fixed ids, one per master bundle. ReadMasterBundle puts the matching id on its single
        /// item as GlobalId, and TransferMasters only proceeds when the caller's selection contains
        /// the id for the requested kind.
        /// </summary>
        private static readonly Guid CostBundleId = new Guid("A26EC99E-3DF8-4D51-97AF-7D472AFE2101");
        private static readonly Guid PaymentMethodBundleId = new Guid("A26EC99E-3DF8-4D51-97AF-7D472AFE2102");
        private static readonly Guid TransportBundleId = new Guid("A26EC99E-3DF8-4D51-97AF-7D472AFE2103");

        /// <summary>
        /// connectionService supplies the connection string for every SqlConnection built in Open.
        /// inventoryReceiptTransferService is used only for the receipt pre-step of payment
        /// transfers.
        /// </summary>
        private readonly SqlServerConnectionService connectionService = new SqlServerConnectionService();
        private readonly InventoryReceiptTransferService inventoryReceiptTransferService = new InventoryReceiptTransferService();

        /// <summary>
        /// Builds a one-item comparison for a master bundle. It reads the bundle from each
        /// database, fingerprints the rows with BuildBundleSignature, and decides the source item's
        /// status by comparing the two fingerprints.
        /// </summary>
        public ForeignPurchaseMasterComparisonResult LoadMasterComparison(
            ConnectionProfile sourceProfile,
            ConnectionProfile destinationProfile,
            ForeignPurchaseMasterKind kind,
            int sourceYear,
            int destinationYear)
        {
            ValidateProfiles(sourceProfile, destinationProfile);
            ForeignPurchaseMasterItem sourceItem;
            ForeignPurchaseMasterItem destinationItem;
            // The source connection is disposed before the destination is opened, so only one
            // connection is held at a time. ReadMasterBundle throws if any bundle table is missing
            // on either side.
            using (SqlConnection source = Open(sourceProfile)) sourceItem = ReadMasterBundle(source, kind);
            using (SqlConnection destination = Open(destinationProfile)) destinationItem = ReadMasterBundle(destination, kind);
            // The comparison is ordinal, so any difference in a non-excluded column value, or in
            // column order, gives ExistsDifferent.
            sourceItem.ComparisonStatus = string.Equals(sourceItem.DataSignature, destinationItem.DataSignature, StringComparison.Ordinal)
                ? MasterDataComparisonStatus.ExistsSame
                : MasterDataComparisonStatus.ExistsDifferent;
            if (string.IsNullOrWhiteSpace(destinationItem.DataSignature)) sourceItem.ComparisonStatus = MasterDataComparisonStatus.ReadyToTransfer;
            var result = new ForeignPurchaseMasterComparisonResult();
            result.SourceItems.Add(sourceItem);
            result.DestinationItems.Add(destinationItem);
            return result;
        }

        /// <summary>
        /// Transfers one whole master bundle (every row of each table in the bundle), not
        /// individual rows. The selection only acts as a confirmation that the bundle's fixed id
        /// was chosen.
        /// </summary>
        public ForeignPurchaseMasterTransferResult TransferMasters(
            ConnectionProfile sourceProfile,
            ConnectionProfile destinationProfile,
            ForeignPurchaseMasterKind kind,
            IEnumerable<Guid> selectedIds,
            int sourceYear,
            int destinationYear,
            int destinationCompanyId,
            Guid? destinationGlobalCompanyId)
        {
            ValidateProfiles(sourceProfile, destinationProfile);
            // A null selection is treated as empty, Guid.Empty entries are dropped, and duplicates
            // collapse into the set.
            var ids = new HashSet<Guid>((selectedIds ?? Enumerable.Empty<Guid>()).Where(x => x != Guid.Empty));
            Guid bundleId = GetBundleId(kind);
            // For example, passing only the Cost bundle id while kind is Transport throws, because
            // the Transport id is not in the set.
            if (ids.Count == 0 || !ids.Contains(bundleId))
                throw new InvalidOperationException("بسته اطلاعات پایه خرید خارجی برای انتقال انتخاب نشده است.");

            // The comparison is rerun here so the decision below reflects the databases as they
            // are now, not as the caller last saw them.
            ForeignPurchaseMasterComparisonResult comparison = LoadMasterComparison(sourceProfile, destinationProfile, kind, sourceYear, destinationYear);
            ForeignPurchaseMasterItem source = comparison.SourceItems.First();
            var result = new ForeignPurchaseMasterTransferResult { RequestedCount = 1 };
            // Identical fingerprints mean there is nothing to write: the method reports the bundle
            // as already present and opens no transaction.
            if (source.ComparisonStatus == MasterDataComparisonStatus.ExistsSame)
            {
                result.ExistingSameCount = 1;
                return result;
            }

            // The source is read without a transaction. All destination writes share tx, so a
            // failure on any row undoes the whole bundle.
            using (SqlConnection sourceConnection = Open(sourceProfile))
            using (SqlConnection destinationConnection = Open(destinationProfile))
            using (SqlTransaction tx = destinationConnection.BeginTransaction(IsolationLevel.ReadCommitted))
            {
                try
                {
                    // A new guard per transaction. It is passed unchanged to every upsert made
                    // under this tx.
                    var guard = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                    // The value returned is the sum of UpsertAnyKeyRow return codes, not a plain
                    // row count. In its non-Guid path an insert adds 1 and an update adds 2, so 3
                    // inserts and 2 updates add 7.
                    int rows = SyncBundle(sourceConnection, destinationConnection, tx, kind, destinationCompanyId, destinationGlobalCompanyId, guard, result);
                    result.RowTransferredCount += rows;
                    // Only one bundle is ever processed, so exactly one of InsertedCount or
                    // UpdatedCount becomes 1. The choice depends on whether the comparison marked
                    // the bundle ReadyToTransfer.
                    if (source.ComparisonStatus == MasterDataComparisonStatus.ReadyToTransfer) result.InsertedCount = 1; else result.UpdatedCount = 1;
                    tx.Commit();
                }
                catch
                {
                    // A failure during rollback is swallowed so that the bare throw rethrows the
                    // original exception.
                    try { tx.Rollback(); } catch { }
                    throw;
                }
            }
            return result;
        }

        /// <summary>
        /// Lists the operations of one kind found in each database, each filtered by its own
        /// financial year. A source item is then flagged when its id already exists in the
        /// destination master table.
        /// </summary>
        public ForeignPurchaseOperationComparisonResult LoadOperationComparison(
            ConnectionProfile sourceProfile,
            ConnectionProfile destinationProfile,
            ForeignPurchaseOperationKind kind,
            int sourceYear,
            int destinationYear)
        {
            ValidateProfiles(sourceProfile, destinationProfile);
            List<ForeignPurchaseOperationItem> source;
            List<ForeignPurchaseOperationItem> destination;
            // Source rows are filtered by sourceYear. ReadOperations throws if the master table or
            // its id column is missing.
            using (SqlConnection sourceConnection = Open(sourceProfile)) source = ReadOperations(sourceConnection, kind, sourceYear);
            using (SqlConnection destinationConnection = Open(destinationProfile))
            {
                // The destination list is filtered by destinationYear, but the existence check
                // below looks at the whole destination table. So a source operation is flagged
                // even if the destination copy falls in another year.
                destination = ReadOperations(destinationConnection, kind, destinationYear);
                OperationConfig cfg = GetOperationConfig(kind);
                foreach (ForeignPurchaseOperationItem item in source)
                    if (TreasurySqlGraph.Exists(destinationConnection, null, cfg.Table, cfg.IdColumn, item.OperationId))
                        item.ComparisonStatus = ForeignPurchaseOperationComparisonStatus.ExistsInDestination;
            }
            // Items not flagged keep the ReadyToTransfer status that ReadOperations gave them.
            var result = new ForeignPurchaseOperationComparisonResult();
            result.SourceItems.AddRange(source);
            result.DestinationItems.AddRange(destination);
            return result;
        }

        /// <summary>
        /// Transfers the selected operations one by one, each in its own destination transaction.
        /// Operations committed before a failure stay committed; the failing one is rolled back and
        /// its exception is rethrown.
        /// </summary>
        public ForeignPurchaseOperationTransferResult TransferOperations(
            ConnectionProfile sourceProfile,
            ConnectionProfile destinationProfile,
            ForeignPurchaseOperationKind kind,
            IEnumerable<Guid> selectedIds,
            int sourceYear,
            int destinationYear,
            int destinationCompanyId,
            Guid? destinationGlobalCompanyId)
        {
            ValidateProfiles(sourceProfile, destinationProfile);
            var ids = new HashSet<Guid>((selectedIds ?? Enumerable.Empty<Guid>()).Where(x => x != Guid.Empty));
            // An empty or all-Guid.Empty selection is rejected before any database is opened.
            if (ids.Count == 0) throw new InvalidOperationException("هیچ عملیات خرید خارجی برای انتقال انتخاب نشده است.");
            ForeignPurchaseOperationComparisonResult comparison = LoadOperationComparison(sourceProfile, destinationProfile, kind, sourceYear, destinationYear);
            // The selection is matched only against source operations of sourceYear, so an id from
            // another year counts as not found.
            List<ForeignPurchaseOperationItem> selected = comparison.SourceItems.Where(x => ids.Contains(x.OperationId)).ToList();
            // Ids are already de-duplicated, so the counts can be compared directly. For example,
            // 3 selected ids with only 2 found in the source throws, and nothing is written.
            if (selected.Count != ids.Count) throw new InvalidOperationException("بعضی عملیات انتخاب‌شده در مبدأ پیدا نشدند. اطلاعات را Refresh کنید.");
            // RequiresSameFinancialYear is set only by the Payment config. Proformas and orders
            // may move between different years; payments may not.
            if (sourceYear != destinationYear && selected.Any(x => x.RequiresSameFinancialYear))
                throw new InvalidOperationException("پرداخت خرید خارجی به سند حسابداری سال مالی وابسته است و فقط بین سال مالی یکسان منتقل می‌شود. سال مبدأ و مقصد را یکسان انتخاب کنید.");

            var result = new ForeignPurchaseOperationTransferResult { Kind = kind, RequestedCount = selected.Count };

            // Pre-step for payments: dependent inventory receipts are a different module and are reused through the existing service.
            if (kind == ForeignPurchaseOperationKind.Payment)
                result.ReceiptDependencyCount += EnsureReceiptDependencies(sourceProfile, destinationProfile, selected, sourceYear, destinationYear, destinationCompanyId, destinationGlobalCompanyId);

            // These two connections are opened only after the receipt pre-step, which uses
            // connections of its own.
            using (SqlConnection sourceConnection = Open(sourceProfile))
            using (SqlConnection destinationConnection = Open(destinationProfile))
            {
                // Operations are processed in the order of the comparison's source list (date,
                // then number), not in the order the ids were selected.
                foreach (ForeignPurchaseOperationItem item in selected)
                {
                    using (SqlTransaction tx = destinationConnection.BeginTransaction(IsolationLevel.ReadCommitted))
                    {
                        try
                        {
                            // Checked again inside the transaction, because an earlier operation
                            // in this loop may already have pulled this one in as a parent. That
                            // happens, for example, when an order transfer creates its proforma.
                            // The empty transaction is then committed and the loop moves on.
                            if (TreasurySqlGraph.Exists(destinationConnection, tx, item.MasterTable, item.MasterIdColumn, item.OperationId))
                            {
                                result.AlreadyExistingCount++;
                                tx.Commit();
                                continue;
                            }
                            var guard = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                            // Every bundle table, plus MojavezType, is synced in each operation's
                            // transaction before the operation itself. Lookups referenced by the
                            // operation rows therefore exist, and each sync runs again for every
                            // selected operation.
                            SyncAllBaseLookups(sourceConnection, destinationConnection, tx, destinationCompanyId, destinationGlobalCompanyId, guard, result);
                            TransferOneOperation(sourceConnection, destinationConnection, tx, item, sourceYear, destinationYear, destinationCompanyId, destinationGlobalCompanyId, guard, result);
                            // Counted only after TransferOneOperation returns without throwing;
                            // the commit follows.
                            result.InsertedCount++;
                            tx.Commit();
                        }
                        catch { try { tx.Rollback(); } catch { } throw; }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Requires every bundle table to exist. It then builds the fingerprint and totals the row
        /// count across the tables for the display text.
        /// </summary>
        private ForeignPurchaseMasterItem ReadMasterBundle(SqlConnection c, ForeignPurchaseMasterKind kind)
        {
            string[] tables = GetBundleTables(kind);
            foreach (string table in tables) RequireTable(c, table);
            string signature = BuildBundleSignature(c, tables);
            int rows = tables.Sum(x => TreasurySqlGraph.Count(c, null, x, string.Empty, null));
            // The status set here is only a starting value; LoadMasterComparison overwrites it.
            return new ForeignPurchaseMasterItem
            {
                Kind = kind,
                GlobalId = GetBundleId(kind),
                Code = kind == ForeignPurchaseMasterKind.Cost ? "FOREIGN-COST" : kind == ForeignPurchaseMasterKind.PaymentMethod ? "FOREIGN-PAYMETHOD" : "FOREIGN-TRANSPORT",
                Name = GetMasterTitle(kind),
                RelatedInfo = string.Join(" + ", tables) + " | " + rows.ToString("N0", CultureInfo.CurrentCulture) + " ردیف",
                DataSignature = signature,
                ComparisonStatus = MasterDataComparisonStatus.ReadyToTransfer
            };
        }

        /// <summary>
        /// Copies every row of every bundle table. Unlike SyncAllBaseLookups, it throws when a
        /// table is missing on either side instead of skipping it.
        /// </summary>
        private int SyncBundle(SqlConnection source, SqlConnection destination, SqlTransaction tx, ForeignPurchaseMasterKind kind, int companyId, Guid? globalCompanyId, HashSet<string> guard, ForeignPurchaseMasterTransferResult result)
        {
            int count = 0;
            foreach (string table in GetBundleTables(kind))
            {
                RequireTable(source, table);
                RequireTable(destination, table);
                DataTable rows = TreasurySqlGraph.ReadRows(source, null, table, string.Empty, null);
                foreach (DataRow row in rows.Rows)
                {
                    // Referenced lookup rows are ensured before the row itself is upserted, so its
                    // references can be satisfied in the destination.
                    result.DependencyInsertedCount += EnsureForeignDependencies(source, destination, tx, row, companyId, globalCompanyId, guard);
                    count += UpsertAnyKeyRow(source, destination, tx, table, row, companyId, globalCompanyId, guard);
                }
            }
            return count;
        }

        /// <summary>
        /// Syncs all three bundles and MojavezType into the destination under the operation's
        /// transaction. Tables missing on either side are skipped silently.
        /// </summary>
        private void SyncAllBaseLookups(SqlConnection source, SqlConnection destination, SqlTransaction tx, int companyId, Guid? globalCompanyId, HashSet<string> guard, ForeignPurchaseOperationTransferResult result)
        {
            foreach (ForeignPurchaseMasterKind bundle in new[] { ForeignPurchaseMasterKind.Cost, ForeignPurchaseMasterKind.PaymentMethod, ForeignPurchaseMasterKind.Transport })
            {
                foreach (string table in GetBundleTables(bundle))
                {
                    if (!TreasurySqlGraph.TableExists(source, null, table) || !TreasurySqlGraph.TableExists(destination, tx, table)) continue;
                    DataTable rows = TreasurySqlGraph.ReadRows(source, null, table, string.Empty, null);
                    foreach (DataRow row in rows.Rows)
                    {
                        result.DependencyInsertedCount += EnsureForeignDependencies(source, destination, tx, row, companyId, globalCompanyId, guard);
                        // Any positive upsert result is counted, so updated rows are added to
                        // DependencyInsertedCount along with inserted ones.
                        if (UpsertAnyKeyRow(source, destination, tx, table, row, companyId, globalCompanyId, guard) > 0) result.DependencyInsertedCount++;
                    }
                }
            }
            SyncOptionalStaticTable(source, destination, tx, "MojavezType", companyId, globalCompanyId, guard, result);
        }

        /// <summary>
        /// Reads one kind's master rows for a year and turns each into a display item. It looks up
        /// the accounting number for payments, then sorts the items by date text and number.
        /// </summary>
        private List<ForeignPurchaseOperationItem> ReadOperations(SqlConnection c, ForeignPurchaseOperationKind kind, int year)
        {
            OperationConfig cfg = GetOperationConfig(kind);
            RequireTable(c, cfg.Table);
            RequireColumn(c, cfg.Table, cfg.IdColumn);
            DataTable rows = ReadOperationRows(c, cfg, year);
            var result = new List<ForeignPurchaseOperationItem>();
            foreach (DataRow row in rows.Rows)
            {
                Guid id = TreasurySqlGraph.GetGuid(row, cfg.IdColumn);
                // Rows with an empty or unreadable id are left out of the list entirely.
                if (id == Guid.Empty) continue;
                // Two spellings of the document column are tried; an empty Guid means the row has
                // no accounting document.
                Guid doc = TreasurySqlGraph.GetGuid(row, "GSanadID", "GSanadId");
                string number = !string.IsNullOrWhiteSpace(cfg.NumberColumn) ? TreasurySqlGraph.GetString(row, cfg.NumberColumn) : string.Empty;
                // The Payment config has no number column, so a payment takes its number from the
                // linked tblSanad row's SanadNo when that value is not blank.
                if (kind == ForeignPurchaseOperationKind.Payment && doc != Guid.Empty)
                {
                    DataRow sanad = TreasurySqlGraph.ReadSingle(c, null, "tblSanad", "GSanadID", doc);
                    string sanadNo = TreasurySqlGraph.GetString(sanad, "SanadNo");
                    if (!string.IsNullOrWhiteSpace(sanadNo)) number = sanadNo;
                }
                // Fallback when no number is found: the first 8 hex digits of the id's 32-digit
                // "N" form.
                if (string.IsNullOrWhiteSpace(number)) number = id.ToString("N").Substring(0, 8);
                result.Add(new ForeignPurchaseOperationItem
                {
                    Kind = kind,
                    OperationId = id,
                    MasterTable = cfg.Table,
                    MasterIdColumn = cfg.IdColumn,
                    OperationNo = number,
                    OperationDate = ReadOperationDate(row, cfg),
                    Description = ReadFirst(row, cfg.DescriptionColumns),
                    RelatedInfo = BuildOperationRelatedInfo(row, kind),
                    FinancialYear = year,
                    DetailCount = CountOperationDetails(c, kind, id, row),
                    ShipmentCount = CountShipments(c, kind, id, row),
                    HasAccountingDocument = doc != Guid.Empty,
                    AccountingDocumentId = doc,
                    RequiresSameFinancialYear = cfg.RequiresSameYear,
                    ComparisonStatus = ForeignPurchaseOperationComparisonStatus.ReadyToTransfer
                });
            }
            // Dates are compared as text. The "yyyy/MM/dd" strings from ReadOperationDate sort in
            // date order, and any other stored format sorts purely as text.
            return result.OrderBy(x => x.OperationDate, StringComparer.OrdinalIgnoreCase).ThenBy(x => x.OperationNo, StringComparer.OrdinalIgnoreCase).ToList();
        }

        /// <summary>
        /// Returns the master rows whose date falls in the given year. With a Persian date column
        /// it compares the first four characters of the trimmed text; with a Gregorian date column
        /// it first converts the date through a database function.
        /// </summary>
        private static DataTable ReadOperationRows(SqlConnection c, OperationConfig cfg, int year)
        {
            // With no date column configured, or none present in the table, every row is returned
            // and the year is not applied.
            if (string.IsNullOrWhiteSpace(cfg.DateColumn) || !TreasurySqlGraph.ColumnExists(c, null, cfg.Table, cfg.DateColumn)) return TreasurySqlGraph.ReadRows(c, null, cfg.Table, string.Empty, null);
            // For example, a date stored as "1402/05/10" matches when year is 1402, because its
            // first four characters are compared with the year's invariant text.
            if (cfg.PersianDate) return TreasurySqlGraph.ReadRows(c, null, cfg.Table, "SUBSTRING(LTRIM(RTRIM(CONVERT(nvarchar(30),[" + TreasurySqlGraph.Escape(cfg.DateColumn) + "]))),1,4)=@Y", TreasurySqlGraph.MakeParameter("@Y", year.ToString(CultureInfo.InvariantCulture)));
            if (cfg.GregorianDate)
            {
                string functionName = null;
                // Looks for the first of two dbo conversion functions, in a fixed order. An empty
                // result means neither exists.
                using (SqlCommand fn = c.CreateCommand()) { fn.CommandText = "SELECT CASE WHEN OBJECT_ID(N'dbo.DateMDToSHD2') IS NOT NULL THEN N'DateMDToSHD2' WHEN OBJECT_ID(N'dbo.MiladiTOShamsi') IS NOT NULL THEN N'MiladiTOShamsi' ELSE N'' END"; functionName = Convert.ToString(fn.ExecuteScalar(), CultureInfo.InvariantCulture) ?? string.Empty; }
                // Throws rather than returning unfiltered rows, so a year-filtered list is never
                // silently widened.
                if (string.IsNullOrWhiteSpace(functionName)) throw new InvalidOperationException("تابع تبدیل تاریخ میلادی به شمسی برای فیلتر سال پروفرما در دیتابیس باتیز پیدا نشد.");
                // The function name is bracket-escaped and the first four characters of its output
                // are compared with the year. This is the path the Proforma config takes.
                return TreasurySqlGraph.ReadRows(c, null, cfg.Table, "SUBSTRING(dbo.[" + TreasurySqlGraph.Escape(functionName) + "]([" + TreasurySqlGraph.Escape(cfg.DateColumn) + "]),1,4)=@Y", TreasurySqlGraph.MakeParameter("@Y", year.ToString(CultureInfo.InvariantCulture)));
            }
            return TreasurySqlGraph.ReadRows(c, null, cfg.Table, string.Empty, null);
        }

        /// <summary>
        /// Routes an operation to its kind-specific copier. Proforma and order numbers are reported
        /// as they end up in the destination, which may differ from the source after renumbering.
        /// </summary>
        private void TransferOneOperation(SqlConnection source, SqlConnection destination, SqlTransaction tx, ForeignPurchaseOperationItem item, int sourceYear, int destinationYear, int companyId, Guid? globalCompanyId, HashSet<string> guard, ForeignPurchaseOperationTransferResult result)
        {
            if (item.Kind == ForeignPurchaseOperationKind.Proforma)
            {
                // countDetails is true only for the selected operation, so the detail rows of
                // parents pulled in indirectly are not counted in InsertedDetailRowCount.
                string number = EnsureProformaGraph(source, destination, tx, item.OperationId, companyId, globalCompanyId, guard, result, countDetails: true);
                if (!string.IsNullOrWhiteSpace(number)) result.NewOperationNumbers.Add(number);
            }
            else if (item.Kind == ForeignPurchaseOperationKind.Order)
            {
                string number = EnsureOrderGraph(source, destination, tx, item.OperationId, companyId, globalCompanyId, guard, result, countDetails: true);
                if (!string.IsNullOrWhiteSpace(number)) result.NewOperationNumbers.Add(number);
            }
            else
            {
                TransferPayment(source, destination, tx, item, destinationYear, companyId, globalCompanyId, guard, result);
            }
        }

        /// <summary>
        /// Copies a proforma and its child tables if the destination lacks it, and returns its
        /// destination number. If the proforma already exists, it returns the stored number and
        /// copies no children.
        /// </summary>
        private string EnsureProformaGraph(SqlConnection source, SqlConnection destination, SqlTransaction tx, Guid proformaId, int companyId, Guid? globalCompanyId, HashSet<string> guard, ForeignPurchaseOperationTransferResult result, bool countDetails)
        {
            if (proformaId == Guid.Empty) return string.Empty;
            if (TreasurySqlGraph.Exists(destination, tx, "Proferma", "GProfermaID", proformaId)) return ReadDestinationString(destination, tx, "Proferma", "GProfermaID", proformaId, "ProfermaNo");
            DataRow row = TreasurySqlGraph.ReadSingle(source, null, "Proferma", "GProfermaID", proformaId);
            // An id that is not found in the source stops the whole operation transaction.
            if (row == null) throw new InvalidOperationException("پروفرما با GUID=" + proformaId + " در مبدأ پیدا نشد.");
            result.DependencyInsertedCount += EnsureForeignDependencies(source, destination, tx, row, companyId, globalCompanyId, guard);
            // If another destination proforma already uses this number, the override carries a new
            // number. An empty dictionary keeps the source value.
            Dictionary<string, object> over = BuildNumberOverride(destination, tx, "Proferma", "GProfermaID", proformaId, "ProfermaNo", TreasurySqlGraph.GetString(row, "ProfermaNo"));
            TreasurySqlGraph.UpsertRow(source, destination, tx, "Proferma", row, companyId, globalCompanyId, over, guard, false);
            // For example, a source ProfermaNo of "12" that clashes in the destination might be
            // written and reported as "41"; otherwise the source value is reported.
            string number = over.ContainsKey("ProfermaNo") ? Convert.ToString(over["ProfermaNo"], CultureInfo.InvariantCulture) : TreasurySqlGraph.GetString(row, "ProfermaNo");

            // Direct children linked by GProfermaID. Each is copied only when the table and column
            // exist in the source; CopyChildren also requires the table in the destination.
            string[] directTables = { "KalaToProferma", "HamlKalaToProferma", "Bime", "GoshayeshEtebar", "MojavezTypeRegister" };
            foreach (string table in directTables) if (TreasurySqlGraph.TableExists(source, null, table) && TreasurySqlGraph.ColumnExists(source, null, table, "GProfermaID")) CopyChildren(source, destination, tx, table, "GProfermaID", proformaId, companyId, globalCompanyId, guard, result, countDetails);
            // Weekly rows are handled separately because each one has its own HamlDakheli
            // children, keyed by the weekly row's id.
            if (TreasurySqlGraph.TableExists(source, null, "WeeklyMahmoleToProferma") && TreasurySqlGraph.ColumnExists(source, null, "WeeklyMahmoleToProferma", "GProfermaID"))
            {
                DataTable weekly = TreasurySqlGraph.ReadRows(source, null, "WeeklyMahmoleToProferma", "GProfermaID=@Id", TreasurySqlGraph.MakeParameter("@Id", proformaId));
                foreach (DataRow w in weekly.Rows)
                {
                    result.DependencyInsertedCount += EnsureForeignDependencies(source, destination, tx, w, companyId, globalCompanyId, guard);
                    // Callers treat an UpsertRow result of 1 as an inserted row; that is the only
                    // result counted as a detail row.
                    if (TreasurySqlGraph.UpsertRow(source, destination, tx, "WeeklyMahmoleToProferma", w, companyId, globalCompanyId, null, guard, false) == 1 && countDetails) result.InsertedDetailRowCount++;
                    Guid wid = TreasurySqlGraph.GetGuid(w, "GWeeklyMahmoleToProfermaID");
                    // Grandchildren are copied only for weekly rows with a non-empty id and when
                    // HamlDakheli and its link column exist in the source.
                    if (wid != Guid.Empty && TreasurySqlGraph.TableExists(source, null, "HamlDakheli") && TreasurySqlGraph.ColumnExists(source, null, "HamlDakheli", "GWeeklyMahmoleToProfermaID"))
                        CopyChildren(source, destination, tx, "HamlDakheli", "GWeeklyMahmoleToProfermaID", wid, companyId, globalCompanyId, guard, result, countDetails);
                }
            }
            return number;
        }

        /// <summary>
        /// Copies an order and its FOKalaToKalaOrder lines, ensuring its proforma first. If the
        /// order already exists in the destination, it returns the stored OrderNo and writes
        /// nothing.
        /// </summary>
        private string EnsureOrderGraph(SqlConnection source, SqlConnection destination, SqlTransaction tx, Guid orderId, int companyId, Guid? globalCompanyId, HashSet<string> guard, ForeignPurchaseOperationTransferResult result, bool countDetails)
        {
            if (orderId == Guid.Empty) return string.Empty;
            if (TreasurySqlGraph.Exists(destination, tx, "FOKalaOrder", "GKalaOrderID", orderId)) return ReadDestinationString(destination, tx, "FOKalaOrder", "GKalaOrderID", orderId, "OrderNo");
            DataRow row = TreasurySqlGraph.ReadSingle(source, null, "FOKalaOrder", "GKalaOrderID", orderId);
            if (row == null) throw new InvalidOperationException("سفارش خرید خارجی با GUID=" + orderId + " در مبدأ پیدا نشد.");
            Guid proforma = TreasurySqlGraph.GetGuid(row, "GProfermaID");
            // The parent proforma is ensured with countDetails false, so its lines do not add to
            // InsertedDetailRowCount.
            if (proforma != Guid.Empty) EnsureProformaGraph(source, destination, tx, proforma, companyId, globalCompanyId, guard, result, countDetails: false);
            result.DependencyInsertedCount += EnsureForeignDependencies(source, destination, tx, row, companyId, globalCompanyId, guard);
            // Renumbers only when another destination order already holds the same trimmed
            // OrderNo.
            Dictionary<string, object> over = BuildNumberOverride(destination, tx, "FOKalaOrder", "GKalaOrderID", orderId, "OrderNo", TreasurySqlGraph.GetString(row, "OrderNo"));
            TreasurySqlGraph.UpsertRow(source, destination, tx, "FOKalaOrder", row, companyId, globalCompanyId, over, guard, false);
            CopyChildren(source, destination, tx, "FOKalaToKalaOrder", "GKalaOrderID", orderId, companyId, globalCompanyId, guard, result, countDetails);
            return over.ContainsKey("OrderNo") ? Convert.ToString(over["OrderNo"], CultureInfo.InvariantCulture) : TreasurySqlGraph.GetString(row, "OrderNo");
        }

        /// <summary>
        /// Copies a payment in dependency order: shipment (which pulls in order and proforma), cost
        /// info, other referenced lookups, and the accounting document. After those come the FOPay
        /// row and its FOPayToKala lines, and finally the destination SanadNo is reported.
        /// </summary>
        private void TransferPayment(SqlConnection source, SqlConnection destination, SqlTransaction tx, ForeignPurchaseOperationItem item, int destinationYear, int companyId, Guid? globalCompanyId, HashSet<string> guard, ForeignPurchaseOperationTransferResult result)
        {
            DataRow row = TreasurySqlGraph.ReadSingle(source, null, "FOPay", "GFOPayID", item.OperationId);
            if (row == null) throw new InvalidOperationException("پرداخت خرید خارجی در مبدأ پیدا نشد: " + item.OperationId);
            // Two column spellings are tried for the shipment link; an empty Guid skips the
            // shipment graph.
            Guid shipment = TreasurySqlGraph.GetGuid(row, "FOPayMahmolehID", "GFOPayMahmolehID");
            if (shipment != Guid.Empty) EnsureShipmentGraph(source, destination, tx, shipment, companyId, globalCompanyId, guard, result);
            Guid cost = TreasurySqlGraph.GetGuid(row, "GFOCostInfoID");
            if (cost != Guid.Empty) EnsureKnownGuid(source, destination, tx, "FOCostInfo", "GFOCostInfoID", cost, companyId, globalCompanyId, guard, result);
            result.DependencyInsertedCount += EnsureForeignDependencies(source, destination, tx, row, companyId, globalCompanyId, guard);
            Guid doc = TreasurySqlGraph.GetGuid(row, "GSanadID", "GSanadId");
            // The document is copied before the payment row, so the payment's document reference
            // exists when FOPay is upserted.
            if (doc != Guid.Empty) CopyAccountingDocument(source, destination, tx, doc, destinationYear, companyId, globalCompanyId, guard, result);
            TreasurySqlGraph.UpsertRow(source, destination, tx, "FOPay", row, companyId, globalCompanyId, null, guard, false);
            CopyChildren(source, destination, tx, "FOPayToKala", "GFOPayID", item.OperationId, companyId, globalCompanyId, guard, result, countDetails: true);
            if (doc != Guid.Empty)
            {
                // The number is read back from the destination because CopyAccountingDocument may
                // have renumbered it. When the document already existed, the destination's
                // existing number is reported.
                string no = ReadDestinationString(destination, tx, "tblSanad", "GSanadID", doc, "SanadNo");
                if (!string.IsNullOrWhiteSpace(no)) result.NewOperationNumbers.Add(no);
            }
        }

        /// <summary>
        /// Copies a payment shipment and its FOPayKala rows if the destination lacks the shipment.
        /// Its order is ensured first with countDetails false.
        /// </summary>
        private void EnsureShipmentGraph(SqlConnection source, SqlConnection destination, SqlTransaction tx, Guid shipmentId, int companyId, Guid? globalCompanyId, HashSet<string> guard, ForeignPurchaseOperationTransferResult result)
        {
            // An existing shipment returns at once, so its FOPayKala rows are not revisited
            // either.
            if (TreasurySqlGraph.Exists(destination, tx, "FOPayMahmoleh", "FOPayMahmolehID", shipmentId)) return;
            DataRow row = TreasurySqlGraph.ReadSingle(source, null, "FOPayMahmoleh", "FOPayMahmolehID", shipmentId);
            if (row == null) throw new InvalidOperationException("محموله پرداخت خرید خارجی در مبدأ پیدا نشد: " + shipmentId);
            Guid order = TreasurySqlGraph.GetGuid(row, "GKalaOrderID");
            if (order != Guid.Empty) EnsureOrderGraph(source, destination, tx, order, companyId, globalCompanyId, guard, result, countDetails: false);
            result.DependencyInsertedCount += EnsureForeignDependencies(source, destination, tx, row, companyId, globalCompanyId, guard);
            // InsertedShipmentRowCount grows only when UpsertRow returns 1.
            if (TreasurySqlGraph.UpsertRow(source, destination, tx, "FOPayMahmoleh", row, companyId, globalCompanyId, null, guard, false) == 1) result.InsertedShipmentRowCount++;
            if (TreasurySqlGraph.TableExists(source, null, "FOPayKala") && TreasurySqlGraph.ColumnExists(source, null, "FOPayKala", "GFOPayMahmolehID"))
            {
                // Detail rows are selected by the shipment id, and each one has its referenced
                // lookups ensured before it is upserted.
                DataTable details = TreasurySqlGraph.ReadRows(source, null, "FOPayKala", "GFOPayMahmolehID=@Id", TreasurySqlGraph.MakeParameter("@Id", shipmentId));
                foreach (DataRow d in details.Rows)
                {
                    result.DependencyInsertedCount += EnsureForeignDependencies(source, destination, tx, d, companyId, globalCompanyId, guard);
                    if (TreasurySqlGraph.UpsertRow(source, destination, tx, "FOPayKala", d, companyId, globalCompanyId, null, guard, false) == 1) result.InsertedDetailRowCount++;
                }
            }
        }

        /// <summary>
        /// Copies every source row whose parent column equals parentId. It returns 0 without
        /// reading when the table is missing on either side or the parent column is missing in the
        /// source; otherwise it returns the number of rows whose upsert returned 1.
        /// </summary>
        private int CopyChildren(SqlConnection source, SqlConnection destination, SqlTransaction tx, string table, string parentColumn, Guid parentId, int companyId, Guid? globalCompanyId, HashSet<string> guard, ForeignPurchaseOperationTransferResult result, bool countDetails)
        {
            if (!TreasurySqlGraph.TableExists(source, null, table) || !TreasurySqlGraph.TableExists(destination, tx, table) || !TreasurySqlGraph.ColumnExists(source, null, table, parentColumn)) return 0;
            DataTable rows = TreasurySqlGraph.ReadRows(source, null, table, "[" + TreasurySqlGraph.Escape(parentColumn) + "]=@Id", TreasurySqlGraph.MakeParameter("@Id", parentId));
            int inserted = 0;
            foreach (DataRow row in rows.Rows)
            {
                result.DependencyInsertedCount += EnsureForeignDependencies(source, destination, tx, row, companyId, globalCompanyId, guard);
                int op = TreasurySqlGraph.UpsertRow(source, destination, tx, table, row, companyId, globalCompanyId, null, guard, false);
                // Detail counting depends on countDetails, but the local inserted tally does not.
                if (op == 1) { inserted++; if (countDetails) result.InsertedDetailRowCount++; }
            }
            return inserted;
        }

        /// <summary>
        /// Scans a row's Guid columns and ensures each referenced lookup row exists in the
        /// destination, choosing the target table by column name, case-insensitively. It returns
        /// how many lookup rows were inserted. Only one level is handled: the lookup rows copied
        /// here do not have their own references scanned.
        /// </summary>
        private int EnsureForeignDependencies(SqlConnection source, SqlConnection destination, SqlTransaction tx, DataRow row, int companyId, Guid? globalCompanyId, HashSet<string> guard)
        {
            int count = 0;
            // A null row contributes nothing.
            if (row == null) return 0;
            foreach (DataColumn column in row.Table.Columns)
            {
                // Only columns typed as Guid in the DataTable are considered; Guid values held in
                // text columns are ignored.
                if (column.DataType != typeof(Guid) || row[column] == DBNull.Value) continue;
                // Values are parsed from their invariant text form; Guid.Empty is treated as no
                // reference.
                Guid id; if (!Guid.TryParse(Convert.ToString(row[column], CultureInfo.InvariantCulture), out id) || id == Guid.Empty) continue;
                string name = column.ColumnName;
                if (Eq(name, "GKalaID")) count += EnsureKnownGuidRaw(source, destination, tx, "tblKala", "GKalaID", id, companyId, globalCompanyId, guard);
                else if (Eq(name, "GSecUnitID")) count += EnsureKnownGuidRaw(source, destination, tx, "tblSecondaryUnits", "GSecUnitID", id, companyId, globalCompanyId, guard);
                else if (Eq(name, "GCurrencyTypeID")) count += EnsureKnownGuidRaw(source, destination, tx, "CurrencyType", "GCurrencyTypeID", id, companyId, globalCompanyId, guard);
                else if (Eq(name, "GSaleRequestID")) count += EnsureKnownGuidRaw(source, destination, tx, "SaleRequestMaster", "GSaleRequestMasterID", id, companyId, globalCompanyId, guard);
                else if (Eq(name, "CenterProjectId1") || Eq(name, "CenterProjectId2")) count += EnsureKnownGuidRaw(source, destination, tx, "tblSubDetailGroup", "GSubDetailID", id, companyId, globalCompanyId, guard);
                else if (Eq(name, "MasrafUnitId")) count += EnsureKnownGuidRaw(source, destination, tx, "MasrafUnit", "MasrafUnitId", id, companyId, globalCompanyId, guard);
                else if (Eq(name, "GMabdaID") || Eq(name, "GMaghsadID")) count += EnsureKnownGuidRaw(source, destination, tx, "EnterAndExitKala", "GEnterAndExitKalaID", id, companyId, globalCompanyId, guard);
                else if (Eq(name, "GHamlTypeID")) count += EnsureKnownGuidRaw(source, destination, tx, "HamlType", "GHamlTypeID", id, companyId, globalCompanyId, guard);
                else if (Eq(name, "GBranchId")) count += EnsureKnownGuidRaw(source, destination, tx, "Branches", "GBranchId", id, companyId, globalCompanyId, guard);
                else if (Eq(name, "GMoeinID")) count += EnsureKnownGuidRaw(source, destination, tx, "tblCoding", "GAccID", id, companyId, globalCompanyId, guard);
                else if (Eq(name, "GMojavezTypeID")) count += EnsureKnownGuidRaw(source, destination, tx, "MojavezType", "GMojavezTypeID", id, companyId, globalCompanyId, guard);
                else if (name.IndexOf("SubDetail", StringComparison.OrdinalIgnoreCase) >= 0 || Eq(name, "GHamlKonandeID") || Eq(name, "GBazresiID")) count += EnsureKnownGuidRaw(source, destination, tx, "tblSubDetailGroup", "GSubDetailID", id, companyId, globalCompanyId, guard);
            }
            return count;
        }

        /// <summary>
        /// Same as EnsureKnownGuidRaw, but adds the inserted count straight into the result.
        /// </summary>
        private void EnsureKnownGuid(SqlConnection source, SqlConnection destination, SqlTransaction tx, string table, string key, Guid id, int companyId, Guid? globalCompanyId, HashSet<string> guard, ForeignPurchaseOperationTransferResult result)
        {
            int before = EnsureKnownGuidRaw(source, destination, tx, table, key, id, companyId, globalCompanyId, guard);
            result.DependencyInsertedCount += before;
        }
        /// <summary>
        /// Inserts one referenced row if it is absent. It returns 0 for an empty id, for a table or
        /// key column missing on either side, when the row already exists, or when the source has
        /// no such row. It returns 1 only when UpsertRow returns 1. Existing destination rows are
        /// never updated.
        /// </summary>
        private static int EnsureKnownGuidRaw(SqlConnection source, SqlConnection destination, SqlTransaction tx, string table, string key, Guid id, int companyId, Guid? globalCompanyId, HashSet<string> guard)
        {
            if (id == Guid.Empty || !TreasurySqlGraph.TableExists(source, null, table) || !TreasurySqlGraph.TableExists(destination, tx, table) || !TreasurySqlGraph.ColumnExists(source, null, table, key) || !TreasurySqlGraph.ColumnExists(destination, tx, table, key)) return 0;
            if (TreasurySqlGraph.Exists(destination, tx, table, key, id)) return 0;
            DataRow row = TreasurySqlGraph.ReadSingle(source, null, table, key, id);
            if (row == null) return 0;
            return TreasurySqlGraph.UpsertRow(source, destination, tx, table, row, companyId, globalCompanyId, null, guard, false) == 1 ? 1 : 0;
        }

        /// <summary>
        /// Finds inventory receipts referenced by the FOPayKala rows of each selected payment's
        /// shipment that are missing from the destination, and transfers them through the receipt
        /// service. That transfer commits independently, before and outside the payment
        /// transactions.
        /// </summary>
        private int EnsureReceiptDependencies(ConnectionProfile sourceProfile, ConnectionProfile destinationProfile, IEnumerable<ForeignPurchaseOperationItem> payments, int sourceYear, int destinationYear, int companyId, Guid? globalCompanyId)
        {
            var missing = new HashSet<Guid>();
            using (SqlConnection source = Open(sourceProfile))
            using (SqlConnection destination = Open(destinationProfile))
            {
                foreach (ForeignPurchaseOperationItem item in payments)
                {
                    DataRow pay = TreasurySqlGraph.ReadSingle(source, null, "FOPay", "GFOPayID", item.OperationId);
                    // Payments missing from the source are skipped here; TransferPayment reports
                    // them later.
                    if (pay == null) continue;
                    Guid shipment = TreasurySqlGraph.GetGuid(pay, "FOPayMahmolehID", "GFOPayMahmolehID");
                    if (shipment == Guid.Empty || !TreasurySqlGraph.TableExists(source, null, "FOPayKala") || !TreasurySqlGraph.ColumnExists(source, null, "FOPayKala", "GFOPayMahmolehID")) continue;
                    DataTable items = TreasurySqlGraph.ReadRows(source, null, "FOPayKala", "GFOPayMahmolehID=@Id", TreasurySqlGraph.MakeParameter("@Id", shipment));
                    foreach (DataRow detail in items.Rows)
                    {
                        Guid receipt = TreasurySqlGraph.GetGuid(detail, "GReceiptStockID");
                        // The destination check runs without a transaction. A receipt shared by
                        // several payments enters the set only once.
                        if (receipt != Guid.Empty && !TreasurySqlGraph.Exists(destination, null, "tblReceiptStock", "GReceiptStockID", receipt)) missing.Add(receipt);
                    }
                }
            }
            // Returns 0 without calling the receipt service when nothing is missing.
            if (missing.Count == 0) return 0;
            InventoryReceiptTransferResult receiptResult = inventoryReceiptTransferService.TransferSelected(sourceProfile, destinationProfile, missing, sourceYear, destinationYear, companyId, globalCompanyId);
            // Only the receipt service's InsertedCount is returned, and it is added to
            // ReceiptDependencyCount.
            return receiptResult.InsertedCount;
        }

        /// <summary>
        /// Copies an accounting document and its tblSanadrad lines if the destination lacks it.
        /// FinancialYear is set to destinationYear, SanadNo gets the next number within that year,
        /// and the serial column keeps the source value.
        /// </summary>
        private static void CopyAccountingDocument(SqlConnection source, SqlConnection destination, SqlTransaction tx, Guid sanadId, int destinationYear, int companyId, Guid? globalCompanyId, HashSet<string> guard, ForeignPurchaseOperationTransferResult result)
        {
            // Returns silently when the id is empty or tblSanad is missing on either side, as well
            // as below when the document already exists or is absent from the source.
            if (sanadId == Guid.Empty || !TreasurySqlGraph.TableExists(source, null, "tblSanad") || !TreasurySqlGraph.TableExists(destination, tx, "tblSanad")) return;
            if (TreasurySqlGraph.Exists(destination, tx, "tblSanad", "GSanadID", sanadId)) return;
            DataRow row = TreasurySqlGraph.ReadSingle(source, null, "tblSanad", "GSanadID", sanadId);
            if (row == null) return;
            var over = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            if (TreasurySqlGraph.ColumnExists(destination, tx, "tblSanad", "FinancialYear")) over["FinancialYear"] = destinationYear;
            string sanadNo = TreasurySqlGraph.FindFirstExistingColumn(destination, tx, "tblSanad", "SanadNo");
            string mosalsal = TreasurySqlGraph.FindFirstExistingColumn(destination, tx, "tblSanad", "SanadMosalsal", "MosalsalNo");
            // The next number is computed within destinationYear when the destination has a
            // FinancialYear column. For example, a source "0045" with a destination maximum of 150
            // for that year becomes "0151".
            if (!string.IsNullOrWhiteSpace(sanadNo)) over[sanadNo] = FormatNumberLike(TreasurySqlGraph.GetString(row, sanadNo), GetNextNumeric(destination, tx, "tblSanad", sanadNo, "FinancialYear", destinationYear));
            // Throws if the destination has a serial column but the source row has neither
            // spelling of it.
            if (!string.IsNullOrWhiteSpace(mosalsal)) { DataColumn c = TreasurySqlGraph.FindColumn(row.Table.Columns, "SanadMosalsal") ?? TreasurySqlGraph.FindColumn(row.Table.Columns, "MosalsalNo"); if (c == null) throw new InvalidOperationException("ستون SanadMosalsal/MosalsalNo در tblSanad مبدأ پیدا نشد."); over[mosalsal] = row[c]; }
            TreasurySqlGraph.UpsertRow(source, destination, tx, "tblSanad", row, companyId, globalCompanyId, over, guard, false);
            // Counted after the upsert whatever its result, since it is reached only when the
            // document was absent.
            result.InsertedAccountingDocumentCount++;
            if (TreasurySqlGraph.TableExists(source, null, "tblSanadrad") && TreasurySqlGraph.TableExists(destination, tx, "tblSanadrad"))
            {
                DataTable lines = TreasurySqlGraph.ReadRows(source, null, "tblSanadrad", "GSanadID=@Id", TreasurySqlGraph.MakeParameter("@Id", sanadId));
                // Document lines are upserted without a dependency scan; only results of 1 are
                // counted.
                foreach (DataRow line in lines.Rows) if (TreasurySqlGraph.UpsertRow(source, destination, tx, "tblSanadrad", line, companyId, globalCompanyId, null, guard, false) == 1) result.InsertedAccountingDetailRowCount++;
            }
        }

        /// <summary>
        /// Returns the column overrides needed to avoid a number clash in the destination. If
        /// another row with a different id already uses the same trimmed number, the number column
        /// is replaced with the table-wide next number, padded like the source. Otherwise the
        /// dictionary is empty.
        /// </summary>
        private static Dictionary<string, object> BuildNumberOverride(SqlConnection destination, SqlTransaction tx, string table, string idColumn, Guid id, string numberColumn, string sourceNumber)
        {
            var over = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            // A blank source number, or a destination without the number column, needs no
            // override.
            if (string.IsNullOrWhiteSpace(sourceNumber) || !TreasurySqlGraph.ColumnExists(destination, tx, table, numberColumn)) return over;
            using (SqlCommand c = destination.CreateCommand())
            {
                c.Transaction = tx;
                c.CommandText = "SELECT TOP 1 [" + TreasurySqlGraph.Escape(idColumn) + "] FROM dbo.[" + TreasurySqlGraph.Escape(table) + "] WHERE LTRIM(RTRIM(CONVERT(nvarchar(100),[" + TreasurySqlGraph.Escape(numberColumn) + "])))=@N";
                c.Parameters.Add(TreasurySqlGraph.MakeParameter("@N", sourceNumber.Trim()));
                object o = c.ExecuteScalar();
                Guid existing;
                // If the matching row is this same id, or its id does not parse as a Guid, the
                // source number is kept. Renumbering here ignores the financial year, because an
                // empty year column is passed.
                if (o != null && o != DBNull.Value && Guid.TryParse(Convert.ToString(o, CultureInfo.InvariantCulture), out existing) && existing != id) over[numberColumn] = FormatNumberLike(sourceNumber, GetNextNumeric(destination, tx, table, numberColumn, string.Empty, 0));
            }
            return over;
        }

        /// <summary>
        /// Upserts one lookup row by the destination's primary key. Tables with a uniqueidentifier
        /// key go to UpsertRow. Any other key is matched by value, updating the row (returns 2) or
        /// inserting it (returns 1), with identity keys preserved through IDENTITY_INSERT.
        /// </summary>
        private static int UpsertAnyKeyRow(SqlConnection source, SqlConnection destination, SqlTransaction tx, string table, DataRow sourceRow, int companyId, Guid? globalCompanyId, HashSet<string> guard)
        {
            List<TreasurySqlGraph.ColumnInfo> cols = TreasurySqlGraph.ReadColumns(destination, tx, table);
            // Only the first primary-key column found is used as the match key.
            TreasurySqlGraph.ColumnInfo pk = cols.FirstOrDefault(x => x.IsPrimaryKey);
            if (pk != null && string.Equals(pk.TypeName, "uniqueidentifier", StringComparison.OrdinalIgnoreCase))
                return TreasurySqlGraph.UpsertRow(source, destination, tx, table, sourceRow, companyId, globalCompanyId, null, guard, true);
            // Tables without a primary key cannot be matched, so syncing them throws.
            if (pk == null) throw new InvalidOperationException("کلید اصلی جدول dbo." + table + " برای همگام‌سازی اطلاعات پایه پیدا نشد.");
            DataColumn pkColumn = TreasurySqlGraph.FindColumn(sourceRow.Table.Columns, pk.Name);
            // The key value must be present in the source row, otherwise the row is rejected.
            if (pkColumn == null || sourceRow[pkColumn] == DBNull.Value) throw new InvalidOperationException("مقدار کلید اصلی dbo." + table + "." + pk.Name + " در مبدأ موجود نیست.");
            object keyValue = sourceRow[pkColumn];
            bool exists = TreasurySqlGraph.Exists(destination, tx, table, pk.Name, keyValue);
            // Writable columns exclude computed, generated and timestamp columns, and any
            // destination column absent from the source row, so those keep their destination
            // defaults.
            var writable = cols.Where(x => !x.IsComputed && !x.IsGenerated && !x.IsTimestamp && TreasurySqlGraph.FindColumn(sourceRow.Table.Columns, x.Name) != null).ToList();
            if (exists)
            {
                using (SqlCommand c = destination.CreateCommand())
                {
                    c.Transaction = tx;
                    var sets = new List<string>(); int i = 0;
                    // The key and identity columns are never set in an UPDATE.
                    foreach (TreasurySqlGraph.ColumnInfo col in writable.Where(x => !x.IsPrimaryKey && !x.IsIdentity))
                    {
                        string p = "@p" + i++; sets.Add("[" + TreasurySqlGraph.Escape(col.Name) + "]=" + p); c.Parameters.Add(TreasurySqlGraph.MakeParameter(p, ResolveStaticValue(sourceRow, col.Name, companyId, globalCompanyId)));
                    }
                    // If no column is left to set, no UPDATE runs, yet the method still returns 2.
                    if (sets.Count > 0) { c.CommandText = "UPDATE dbo.[" + TreasurySqlGraph.Escape(table) + "] SET " + string.Join(",", sets) + " WHERE [" + TreasurySqlGraph.Escape(pk.Name) + "]=@Id"; c.Parameters.Add(TreasurySqlGraph.MakeParameter("@Id", keyValue)); c.ExecuteNonQuery(); }
                }
                return 2;
            }
            bool identity = pk.IsIdentity;
            // Turned on only for identity keys, so the source key value is inserted unchanged. The
            // finally block turns it off again even when the insert fails.
            if (identity) ExecuteNonQuery(destination, tx, "SET IDENTITY_INSERT dbo.[" + TreasurySqlGraph.Escape(table) + "] ON");
            try
            {
                using (SqlCommand c = destination.CreateCommand())
                {
                    c.Transaction = tx;
                    var names = new List<string>(); var pars = new List<string>(); int i = 0;
                    foreach (TreasurySqlGraph.ColumnInfo col in writable)
                    {
                        // Every value passes through ResolveStaticValue, so company columns take
                        // the destination's company.
                        string p = "@p" + i++; names.Add("[" + TreasurySqlGraph.Escape(col.Name) + "]"); pars.Add(p); c.Parameters.Add(TreasurySqlGraph.MakeParameter(p, ResolveStaticValue(sourceRow, col.Name, companyId, globalCompanyId)));
                    }
                    c.CommandText = "INSERT INTO dbo.[" + TreasurySqlGraph.Escape(table) + "] (" + string.Join(",", names) + ") VALUES (" + string.Join(",", pars) + ")";
                    c.ExecuteNonQuery();
                }
            }
            finally { if (identity) ExecuteNonQuery(destination, tx, "SET IDENTITY_INSERT dbo.[" + TreasurySqlGraph.Escape(table) + "] OFF"); }
            return 1;
        }

        /// <summary>
        /// Supplies the value written for a column. CompanyID is always replaced by companyId;
        /// GCompanyID is replaced only when globalCompanyId has a value, otherwise the source value
        /// is kept. A column missing from the row yields DBNull.
        /// </summary>
        private static object ResolveStaticValue(DataRow row, string column, int companyId, Guid? globalCompanyId)
        {
            if (Eq(column, "CompanyID")) return companyId;
            if (Eq(column, "GCompanyID") && globalCompanyId.HasValue) return globalCompanyId.Value;
            DataColumn c = TreasurySqlGraph.FindColumn(row.Table.Columns, column);
            return c == null ? DBNull.Value : row[c];
        }

        /// <summary>
        /// Copies every row of one table by its key, but only if the table exists on both sides.
        /// Rows are not scanned for dependencies, and each insert or update adds one to
        /// DependencyInsertedCount.
        /// </summary>
        private static void SyncOptionalStaticTable(SqlConnection source, SqlConnection destination, SqlTransaction tx, string table, int companyId, Guid? globalCompanyId, HashSet<string> guard, ForeignPurchaseOperationTransferResult result)
        {
            if (!TreasurySqlGraph.TableExists(source, null, table) || !TreasurySqlGraph.TableExists(destination, tx, table)) return;
            DataTable rows = TreasurySqlGraph.ReadRows(source, null, table, string.Empty, null);
            foreach (DataRow row in rows.Rows) if (UpsertAnyKeyRow(source, destination, tx, table, row, companyId, globalCompanyId, guard) > 0) result.DependencyInsertedCount++;
        }

        /// <summary>
        /// Builds a text fingerprint of all rows in the given tables so two databases can be
        /// compared by string equality. Company columns and any column whose name contains Created,
        /// Updated or Deleted are left out, and rows are sorted so their read order does not
        /// matter.
        /// </summary>
        private static string BuildBundleSignature(SqlConnection c, IEnumerable<string> tables)
        {
            var sb = new StringBuilder();
            foreach (string table in tables)
            {
                sb.Append("#").Append(table).Append("#");
                DataTable rows = TreasurySqlGraph.ReadRows(c, null, table, string.Empty, null);
                var lines = new List<string>();
                foreach (DataRow row in rows.Rows)
                {
                    var line = new StringBuilder();
                    foreach (DataColumn col in row.Table.Columns)
                    {
                        string name = col.ColumnName;
                        if (Eq(name, "CompanyID") || Eq(name, "GCompanyID") || name.IndexOf("Created", StringComparison.OrdinalIgnoreCase) >= 0 || name.IndexOf("Updated", StringComparison.OrdinalIgnoreCase) >= 0 || name.IndexOf("Deleted", StringComparison.OrdinalIgnoreCase) >= 0) continue;
                        // Each row becomes "name=value|" pairs in the DataTable's column order;
                        // for example, a row with Code 7 and Title X gives "Code=7|Title=X|".
                        // DBNull is written as empty text, so null and empty strings look the
                        // same.
                        line.Append(name).Append('=').Append(row[col] == DBNull.Value ? "" : Convert.ToString(row[col], CultureInfo.InvariantCulture)).Append('|');
                    }
                    lines.Add(line.ToString());
                }
                // Ordinal sorting makes the fingerprint independent of row order, though a change
                // in column order still changes it.
                foreach (string line in lines.OrderBy(x => x, StringComparer.Ordinal)) sb.Append(line).Append(";");
            }
            return sb.ToString();
        }

        /// <summary>
        /// Counts an operation's detail rows for display. For a proforma it sums its six direct
        /// child tables (when present), for an order its FOKalaToKalaOrder lines. For a payment it
        /// adds the FOPayKala rows of its shipment to its FOPayToKala lines.
        /// </summary>
        private static int CountOperationDetails(SqlConnection c, ForeignPurchaseOperationKind kind, Guid id, DataRow row)
        {
            if (kind == ForeignPurchaseOperationKind.Proforma)
            {
                string[] tables = { "KalaToProferma", "HamlKalaToProferma", "Bime", "GoshayeshEtebar", "MojavezTypeRegister", "WeeklyMahmoleToProferma" };
                return tables.Where(t => TreasurySqlGraph.TableExists(c, null, t) && TreasurySqlGraph.ColumnExists(c, null, t, "GProfermaID")).Sum(t => TreasurySqlGraph.Count(c, null, t, "GProfermaID=@Id", TreasurySqlGraph.MakeParameter("@Id", id)));
            }
            if (kind == ForeignPurchaseOperationKind.Order) return TreasurySqlGraph.Count(c, null, "FOKalaToKalaOrder", "GKalaOrderID=@Id", TreasurySqlGraph.MakeParameter("@Id", id));
            Guid shipment = TreasurySqlGraph.GetGuid(row, "FOPayMahmolehID", "GFOPayMahmolehID");
            int count = shipment == Guid.Empty ? 0 : TreasurySqlGraph.Count(c, null, "FOPayKala", "GFOPayMahmolehID=@Id", TreasurySqlGraph.MakeParameter("@Id", shipment));
            count += TreasurySqlGraph.Count(c, null, "FOPayToKala", "GFOPayID=@Id", TreasurySqlGraph.MakeParameter("@Id", id));
            return count;
        }

        private static int CountShipments(SqlConnection c, ForeignPurchaseOperationKind kind, Guid id, DataRow row)
        {
            // A payment has at most one shipment link, so the count is 0 or 1; other kinds always
            // report 0.
            if (kind == ForeignPurchaseOperationKind.Payment) return TreasurySqlGraph.GetGuid(row, "FOPayMahmolehID", "GFOPayMahmolehID") == Guid.Empty ? 0 : 1;
            return 0;
        }

        /// <summary>
        /// Joins up to three raw column values for display. Blank values are dropped by JoinInfo,
        /// and Guid values appear unresolved.
        /// </summary>
        private static string BuildOperationRelatedInfo(DataRow row, ForeignPurchaseOperationKind kind)
        {
            if (kind == ForeignPurchaseOperationKind.Proforma) return JoinInfo(TreasurySqlGraph.GetString(row, "GSubDetailID"), TreasurySqlGraph.GetString(row, "BuyTypeForProfermaID"), TreasurySqlGraph.GetString(row, "NahvehPardakhtForProfermaID"));
            if (kind == ForeignPurchaseOperationKind.Order) return JoinInfo(TreasurySqlGraph.GetString(row, "GProfermaID"), TreasurySqlGraph.GetString(row, "GSubDetailID"), TreasurySqlGraph.GetString(row, "AtfNo"));
            return JoinInfo(TreasurySqlGraph.GetString(row, "GFOCostInfoID"), TreasurySqlGraph.GetString(row, "PayPrice"), TreasurySqlGraph.GetString(row, "GCurrencyTypeID"));
        }

        /// <summary>
        /// DateTime values are formatted as "yyyy/MM/dd" with the invariant culture. Other types
        /// use current-culture text, and a missing column or null value gives an empty string.
        /// </summary>
        private static string ReadOperationDate(DataRow row, OperationConfig cfg)
        {
            DataColumn c = TreasurySqlGraph.FindColumn(row.Table.Columns, cfg.DateColumn);
            if (c == null || row[c] == DBNull.Value) return string.Empty;
            if (row[c] is DateTime) return ((DateTime)row[c]).ToString("yyyy/MM/dd", CultureInfo.InvariantCulture);
            return Convert.ToString(row[c], CultureInfo.CurrentCulture) ?? string.Empty;
        }

        /// <summary>
        /// Returns the first non-blank, trimmed value among the columns in order, or an empty
        /// string.
        /// </summary>
        private static string ReadFirst(DataRow row, IEnumerable<string> columns)
        {
            foreach (string col in columns ?? Enumerable.Empty<string>()) { string v = TreasurySqlGraph.GetString(row, col); if (!string.IsNullOrWhiteSpace(v)) return v.Trim(); }
            return string.Empty;
        }

        /// <summary>
        /// Reads one value from the destination by Guid id within the transaction. It returns an
        /// empty string when the table or either column is missing, no row matches, or the value is
        /// null.
        /// </summary>
        private static string ReadDestinationString(SqlConnection c, SqlTransaction tx, string table, string idColumn, Guid id, string valueColumn)
        {
            if (!TreasurySqlGraph.TableExists(c, tx, table) || !TreasurySqlGraph.ColumnExists(c, tx, table, idColumn) || !TreasurySqlGraph.ColumnExists(c, tx, table, valueColumn)) return string.Empty;
            using (SqlCommand cmd = c.CreateCommand())
            {
                cmd.Transaction = tx;
                cmd.CommandText = "SELECT TOP 1 [" + TreasurySqlGraph.Escape(valueColumn) + "] FROM dbo.[" + TreasurySqlGraph.Escape(table) + "] WHERE [" + TreasurySqlGraph.Escape(idColumn) + "]=@Id";
                cmd.Parameters.Add(TreasurySqlGraph.MakeParameter("@Id", id));
                object v = cmd.ExecuteScalar(); return v == null || v == DBNull.Value ? string.Empty : Convert.ToString(v, CultureInfo.CurrentCulture);
            }
        }

        /// <summary>
        /// Returns one more than the largest integer found in the column, optionally limited to one
        /// year. Values are read client-side, and any text that is not a plain integer is skipped.
        /// For example, "0009", "A12" and "15" give 16, and an empty table gives 1.
        /// </summary>
        private static long GetNextNumeric(SqlConnection c, SqlTransaction tx, string table, string column, string yearColumn, int year)
        {
            long max = 0;
            using (SqlCommand cmd = c.CreateCommand())
            {
                cmd.Transaction = tx;
                // The year filter applies only when a year column is named and exists; it compares
                // the trimmed text of that column with the year.
                bool useYear = !string.IsNullOrWhiteSpace(yearColumn) && TreasurySqlGraph.ColumnExists(c, tx, table, yearColumn);
                cmd.CommandText = "SELECT [" + TreasurySqlGraph.Escape(column) + "] FROM dbo.[" + TreasurySqlGraph.Escape(table) + "]" + (useYear ? " WHERE LTRIM(RTRIM(CONVERT(nvarchar(20),[" + TreasurySqlGraph.Escape(yearColumn) + "])))=@Y" : string.Empty);
                if (useYear) cmd.Parameters.Add(TreasurySqlGraph.MakeParameter("@Y", year.ToString(CultureInfo.InvariantCulture)));
                using (SqlDataReader r = cmd.ExecuteReader()) { while (r.Read()) { long n; if (!r.IsDBNull(0) && long.TryParse(Convert.ToString(r.GetValue(0), CultureInfo.InvariantCulture).Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out n) && n > max) max = n; } }
            }
            return max + 1;
        }

        /// <summary>
        /// Keeps leading-zero padding from an all-digit source number. For example, source "00045"
        /// with number 46 gives "00046". Source "A-45", or a source no longer than the new digits,
        /// gives plain "46".
        /// </summary>
        private static object FormatNumberLike(string source, long number)
        {
            string s = (source ?? string.Empty).Trim();
            string r = number.ToString(CultureInfo.InvariantCulture);
            return s.Length > r.Length && s.All(char.IsDigit) ? r.PadLeft(s.Length, '0') : r;
        }

        /// <summary>
        /// Runs a statement on the destination inside the given transaction.
        /// </summary>
        private static void ExecuteNonQuery(SqlConnection c, SqlTransaction tx, string sql)
        {
            using (SqlCommand cmd = c.CreateCommand()) { cmd.Transaction = tx; cmd.CommandText = sql; cmd.ExecuteNonQuery(); }
        }

        /// <summary>
        /// Lists each bundle's tables in copy order. Any kind other than Cost or PaymentMethod
        /// falls through to the Transport tables.
        /// </summary>
        private static string[] GetBundleTables(ForeignPurchaseMasterKind kind)
        {
            if (kind == ForeignPurchaseMasterKind.Cost) return new[] { "FOCostKind", "FOCostInfo" };
            if (kind == ForeignPurchaseMasterKind.PaymentMethod) return new[] { "NahvehPardakhtForProferma", "BuyTypeForProferma" };
            return new[] { "EnterAndExitKala", "HamlType" };
        }
        /// <summary>
        /// Any kind other than Cost or PaymentMethod maps to the Transport id, matching
        /// GetBundleTables.
        /// </summary>
        private static Guid GetBundleId(ForeignPurchaseMasterKind kind)
        {
            return kind == ForeignPurchaseMasterKind.Cost ? CostBundleId : kind == ForeignPurchaseMasterKind.PaymentMethod ? PaymentMethodBundleId : TransportBundleId;
        }
        private static string GetMasterTitle(ForeignPurchaseMasterKind kind)
        {
            return kind == ForeignPurchaseMasterKind.Cost ? "انواع و اطلاعات هزینه‌های خرید خارجی" : kind == ForeignPurchaseMasterKind.PaymentMethod ? "نحوه و نوع پرداخت پروفرما" : "مبدأ/مقصد و نوع حمل";
        }

        /// <summary>
        /// Per-kind settings. Proforma filters its year through the Gregorian conversion function,
        /// Order and Payment filter by the leading four characters of their date text, and only
        /// Payment requires equal years and has no number column.
        /// </summary>
        private static OperationConfig GetOperationConfig(ForeignPurchaseOperationKind kind)
        {
            if (kind == ForeignPurchaseOperationKind.Proforma) return new OperationConfig("Proferma", "GProfermaID", "ProfermaNo", "RegisterDate", false, true, false, new[] { "AtfNo" });
            if (kind == ForeignPurchaseOperationKind.Order) return new OperationConfig("FOKalaOrder", "GKalaOrderID", "OrderNo", "RegisterDate", true, false, false, new[] { "Description", "AtfNo" });
            return new OperationConfig("FOPay", "GFOPayID", string.Empty, "PayDate", true, false, true, new[] { "Descript" });
        }

        /// <summary>
        /// Holds a master table's id, number, date and description column names with its
        /// date-filter flags. A null description list becomes an empty array.
        /// </summary>
        private sealed class OperationConfig
        {
            public string Table, IdColumn, NumberColumn, DateColumn; public bool PersianDate, GregorianDate, RequiresSameYear; public string[] DescriptionColumns;
            public OperationConfig(string table, string id, string number, string date, bool persian, bool gregorian, bool sameYear, string[] descriptions) { Table = table; IdColumn = id; NumberColumn = number; DateColumn = date; PersianDate = persian; GregorianDate = gregorian; RequiresSameYear = sameYear; DescriptionColumns = descriptions ?? new string[0]; }
        }

        /// <summary>
        /// Returns an open connection; the caller owns it and must dispose it.
        /// </summary>
        private SqlConnection Open(ConnectionProfile profile)
        {
            var c = new SqlConnection(connectionService.BuildConnectionString(profile)); c.Open(); return c;
        }
        /// <summary>
        /// Both profiles must be non-null and name a database.
        /// </summary>
        private static void ValidateProfiles(ConnectionProfile sourceProfile, ConnectionProfile destinationProfile)
        {
            if (sourceProfile == null || destinationProfile == null) throw new ArgumentNullException("profile");
            if (string.IsNullOrWhiteSpace(sourceProfile.DatabaseName) || string.IsNullOrWhiteSpace(destinationProfile.DatabaseName)) throw new InvalidOperationException("دیتابیس مبدأ و مقصد باید مشخص باشند.");
        }
        /// <summary>
        /// Throws a schema error when a required table is missing.
        /// </summary>
        private static void RequireTable(SqlConnection c, string table) { if (!TreasurySqlGraph.TableExists(c, null, table)) throw new InvalidOperationException("جدول الزامی dbo." + table + " پیدا نشد. نسخه دیتابیس باتیز را بررسی کنید."); }
        private static void RequireColumn(SqlConnection c, string table, string column) { if (!TreasurySqlGraph.ColumnExists(c, null, table, column)) throw new InvalidOperationException("ستون الزامی dbo." + table + "." + column + " پیدا نشد."); }
        private static bool Eq(string a, string b) { return string.Equals(a, b, StringComparison.OrdinalIgnoreCase); }
        /// <summary>
        /// Trims each value and joins the non-blank ones with " | "; with no values, or only blank
        /// ones, it returns an empty string.
        /// </summary>
        private static string JoinInfo(params string[] values) { return string.Join(" | ", (values ?? new string[0]).Where(x => !string.IsNullOrWhiteSpace(x)).Select(x => x.Trim()).ToArray()); }
    }
}
