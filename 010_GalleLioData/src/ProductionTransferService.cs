/*
 * Copies production master data and production operations from a source SQL Server database to a
 * destination one. The comparison loaders read matching rows from both sides and give each source
 * item a status. The transfer methods re-run that comparison, reject selections that are missing
 * or in conflict, and upsert each chosen row into the destination. Before a row is upserted, every
 * row it references through GUID columns is copied first; its child tables follow after it. Master
 * transfers share one destination transaction for the whole batch, while operations get one
 * transaction each. One guard set is passed to every TreasurySqlGraph call inside a transaction,
 * and GetOperationConfigs supplies the table layout for each operation kind.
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
    /// Stateless apart from the connection service, so one instance can serve repeated loads and
    /// transfers; every public method opens and disposes its own connections.
    /// </summary>
    public sealed class ProductionTransferService
    {
        /// <summary>
        /// Per-operation counts for the Production kind, built with a few grouped queries over the
        /// whole year instead of several queries per operation row; all dictionaries are keyed by
        /// the operation GUID.
        /// </summary>
        private sealed class ProductionReadMetrics
        {
            /// <summary>
            /// Sum of rows in every configured child table plus ProductionQCDetail rows reached
            /// through ProductionQC; a missing key means zero.
            /// </summary>
            public readonly Dictionary<Guid, int> DetailCounts = new Dictionary<Guid, int>();
            /// <summary>
            /// ProductionLossProduct rows only; ReadOperations adds one for the main product to get
            /// the product count.
            /// </summary>
            public readonly Dictionary<Guid, int> LossProductCounts = new Dictionary<Guid, int>();
            /// <summary>
            /// First tblSanad GUID per operation by SanadID order; later documents of the same
            /// operation are ignored, matching the TOP 1 lookup in FindAccountingDocumentId.
            /// </summary>
            public readonly Dictionary<Guid, Guid> AccountingDocuments = new Dictionary<Guid, Guid>();
        }

        /// <summary>
        /// A child table and the column in it that holds the master row's GUID; used both for
        /// counting and for copying children.
        /// </summary>
        internal sealed class ChildSpec
        {
            public string Table; public string ParentColumn;
            public ChildSpec(string table, string parentColumn) { Table = table; ParentColumn = parentColumn; }
        }

        /// <summary>
        /// Describes one master table of an operation kind: which columns hold the id, number, date
        /// and year, how the date is filtered by year, and which child tables hang off it.
        /// </summary>
        internal sealed class OperationConfig
        {
            public ProductionOperationKind Kind; public string Table; public string IdColumn; public string NumberColumn; public string DateColumn; public string YearColumn;
            /// <summary>
            /// PersianDate filters by the first four characters of the date column as text;
            /// GregorianDate filters by the first four characters of dbo.DateMDToSHD2 applied to
            /// it; RequiresSameYear blocks transfers between different years.
            /// </summary>
            public bool PersianDate; public bool GregorianDate; public bool RequiresSameYear; public string[] DescriptionColumns; public ChildSpec[] Children;
            public OperationConfig(ProductionOperationKind kind, string table, string id, string number, string date, string year, bool persianDate, bool gregorianDate, bool sameYear, string[] desc, ChildSpec[] children)
            {
                Kind = kind; Table = table; IdColumn = id; NumberColumn = number; DateColumn = date; YearColumn = year;
                // Null description or child lists become empty arrays, so ReadFirst, the counters
                // and the copy loops can iterate without null checks.
                PersianDate = persianDate; GregorianDate = gregorianDate; RequiresSameYear = sameYear; DescriptionColumns = desc ?? new string[0]; Children = children ?? new ChildSpec[0];
            }
        }

        /// <summary>
        /// Only used by Open to turn a ConnectionProfile into a connection string.
        /// </summary>
        private readonly SqlServerConnectionService connectionService = new SqlServerConnectionService();

        /// <summary>
        /// Each side is read on its own short-lived connection, which is closed before the
        /// in-memory comparison runs, so this method holds no connection while matching.
        /// </summary>
        public ProductionMasterComparisonResult LoadMasterComparison(ConnectionProfile sourceProfile, ConnectionProfile destinationProfile, ProductionMasterKind kind, int sourceYear, int destinationYear)
        {
            ValidateProfiles(sourceProfile, destinationProfile);
            var source = ReadMasterItems(sourceProfile, kind, sourceYear);
            var destination = ReadMasterItems(destinationProfile, kind, destinationYear);
            // Mutates the source items in place (status and conflict message); destination items
            // keep their ReadyToTransfer status.
            ApplyMasterComparison(source, destination);
            var result = new ProductionMasterComparisonResult();
            // Sorted by table, then code, then name, case-insensitively in the current culture, so
            // QualityControl's two tables come out grouped rather than interleaved.
            result.SourceItems.AddRange(source.OrderBy(x => x.TableName).ThenBy(x => x.Code, StringComparer.CurrentCultureIgnoreCase).ThenBy(x => x.Name, StringComparer.CurrentCultureIgnoreCase));
            result.DestinationItems.AddRange(destination.OrderBy(x => x.TableName).ThenBy(x => x.Code, StringComparer.CurrentCultureIgnoreCase).ThenBy(x => x.Name, StringComparer.CurrentCultureIgnoreCase));
            return result;
        }

        /// <summary>
        /// The whole batch is all-or-nothing: lookups, dependencies, masters and children share one
        /// destination transaction, and any exception rolls it all back.
        /// </summary>
        public ProductionMasterTransferResult TransferMasters(ConnectionProfile sourceProfile, ConnectionProfile destinationProfile, ProductionMasterKind kind, IEnumerable<Guid> selectedIds, int sourceYear, int destinationYear, int destinationCompanyId, Guid? destinationGlobalCompanyId)
        {
            ValidateProfiles(sourceProfile, destinationProfile);
            // A null selection counts as empty; empty GUIDs and duplicates are dropped, so the
            // count below compares distinct ids.
            var ids = new HashSet<Guid>((selectedIds ?? Enumerable.Empty<Guid>()).Where(x => x != Guid.Empty));
            if (ids.Count == 0) throw new InvalidOperationException("هیچ رکورد تولید و صنعتی برای انتقال انتخاب نشده است.");
            // The comparison is reloaded rather than taken from the caller, so statuses reflect
            // the databases as they are now.
            var comparison = LoadMasterComparison(sourceProfile, destinationProfile, kind, sourceYear, destinationYear);
            var selected = comparison.SourceItems.Where(x => ids.Contains(x.GlobalId)).ToList();
            // Counts must match exactly. With 3 selected ids and only 2 source items carrying
            // them, 2 != 3 and the transfer aborts; a GUID found in two tables of the same kind
            // would also make the counts differ.
            if (selected.Count != ids.Count) throw new InvalidOperationException("بعضی رکوردهای انتخاب‌شده در مبدأ پیدا نشدند. اطلاعات را Refresh کنید.");
            // Conflict and ParentMissingInDestination both block the whole batch, and the first
            // such item's message is used when it has one.
            var conflict = selected.FirstOrDefault(x => x.ComparisonStatus == MasterDataComparisonStatus.Conflict || x.ComparisonStatus == MasterDataComparisonStatus.ParentMissingInDestination);
            if (conflict != null) throw new InvalidOperationException(string.IsNullOrWhiteSpace(conflict.ConflictMessage) ? "یکی از رکوردهای تولید تعارض دارد." : conflict.ConflictMessage);
            var result = new ProductionMasterTransferResult { RequestedCount = selected.Count };
            // ExistsSame items are counted here from the comparison; whether they are upserted
            // again depends on CanSelectForTransfer.
            result.ExistingSameCount = selected.Count(x => x.ComparisonStatus == MasterDataComparisonStatus.ExistsSame);
            using (var source = Open(sourceProfile))
            using (var destination = Open(destinationProfile))
            using (var tx = destination.BeginTransaction(IsolationLevel.ReadCommitted))
            {
                try
                {
                    // One guard for the whole batch, shared by lookups, dependencies, masters and
                    // children.
                    var guard = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                    // The static lookup tables go first so rows copied later that point into them
                    // find their targets.
                    result.DependencyInsertedCount += SyncStaticProductionLookups(source, destination, tx, destinationCompanyId, destinationGlobalCompanyId, guard);
                    // Items failing CanSelectForTransfer are skipped silently but still counted in
                    // RequestedCount.
                    foreach (var item in selected.Where(x => x.CanSelectForTransfer))
                    {
                        // The full row is read again from the source; the comparison item only
                        // holds summary fields.
                        var row = TreasurySqlGraph.ReadSingle(source, null, item.TableName, item.IdColumn, item.GlobalId);
                        if (row == null) throw new InvalidOperationException("رکورد " + item.TableName + " با GUID=" + item.GlobalId + " در مبدأ پیدا نشد.");
                        // Referenced rows are inserted before the row itself, so foreign keys in
                        // the destination can be satisfied.
                        result.DependencyInsertedCount += EnsureProductionDependencies(source, destination, tx, row, destinationCompanyId, destinationGlobalCompanyId, guard);
                        var o = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
                        // Absorption rates are rebased to the destination year when that column
                        // exists; BuildSignature ignores this column so the comparison stays
                        // year-neutral.
                        if (kind == ProductionMasterKind.AbsorptionRate && TreasurySqlGraph.ColumnExists(destination, tx, item.TableName, "FinancialYear")) o["FinancialYear"] = destinationYear;
                        int k = TreasurySqlGraph.UpsertRow(source, destination, tx, item.TableName, row, destinationCompanyId, destinationGlobalCompanyId, o, guard, true);
                        // Any other return value from UpsertRow is counted in neither total.
                        if (k == 1) result.InsertedCount++; else if (k == 2) result.UpdatedCount++;
                        // Children are copied after their master row so their parent reference
                        // already exists.
                        result.ChildInsertedCount += CopyMasterChildren(source, destination, tx, kind, item, destinationCompanyId, destinationGlobalCompanyId, guard, result);
                    }
                    tx.Commit();
                }
                catch { try { tx.Rollback(); } catch { } throw; }
            }
            return result;
        }

        /// <summary>
        /// Both connections stay open for the whole read because ReadOperations runs per-row count
        /// queries on them.
        /// </summary>
        public ProductionOperationComparisonResult LoadOperationComparison(ConnectionProfile sourceProfile, ConnectionProfile destinationProfile, ProductionOperationKind kind, int sourceYear, int destinationYear)
        {
            ValidateProfiles(sourceProfile, destinationProfile);
            var result = new ProductionOperationComparisonResult();
            using (var s = Open(sourceProfile)) using (var d = Open(destinationProfile))
            {
                result.SourceItems.AddRange(ReadOperations(s, kind, sourceYear));
                result.DestinationItems.AddRange(ReadOperations(d, kind, destinationYear));
                foreach (var item in result.SourceItems)
                {
                    // An operation is considered present when the destination has the same table
                    // and the same GUID; no data comparison is done. The nested Any is linear per
                    // source item, so large years cost source × destination checks.
                    bool exists = result.DestinationItems.Any(x => string.Equals(x.MasterTable, item.MasterTable, StringComparison.OrdinalIgnoreCase) && x.OperationId == item.OperationId);
                    if (exists) item.ComparisonStatus = ProductionOperationComparisonStatus.ExistsInDestination;
                }
            }
            return result;
        }

        /// <summary>
        /// Unlike masters, each operation commits in its own transaction, so a failure on the fifth
        /// operation leaves the first four committed and rethrows.
        /// </summary>
        public ProductionOperationTransferResult TransferOperations(ConnectionProfile sourceProfile, ConnectionProfile destinationProfile, ProductionOperationKind kind, IEnumerable<Guid> selectedIds, int sourceYear, int destinationYear, int destinationCompanyId, Guid? destinationGlobalCompanyId)
        {
            ValidateProfiles(sourceProfile, destinationProfile);
            var ids = new HashSet<Guid>((selectedIds ?? Enumerable.Empty<Guid>()).Where(x => x != Guid.Empty));
            if (ids.Count == 0) throw new InvalidOperationException("هیچ عملیات تولیدی برای انتقال انتخاب نشده است.");
            // Reloads the comparison for the chosen source year so ids from another year fail the
            // count check below.
            var comparison = LoadOperationComparison(sourceProfile, destinationProfile, kind, sourceYear, destinationYear);
            var selected = comparison.SourceItems.Where(x => ids.Contains(x.OperationId)).ToList();
            if (selected.Count != ids.Count) throw new InvalidOperationException("بعضی عملیات انتخاب‌شده در مبدأ/سال انتخاب‌شده پیدا نشدند. اطلاعات را Refresh کنید.");
            // Every config sets RequiresSameYear, so in practice any operation transfer needs
            // equal source and destination years.
            if (sourceYear != destinationYear && selected.Any(x => x.RequiresSameFinancialYear)) throw new InvalidOperationException("عملیات تاریخ‌محور تولید فقط بین سال مالی یکسان منتقل می‌شود. برای جلوگیری از تحریف تاریخ تولید، سال مبدأ و مقصد را یکسان انتخاب کنید.");
            var result = new ProductionOperationTransferResult { Kind = kind, RequestedCount = selected.Count };
            using (var source = Open(sourceProfile))
            using (var destination = Open(destinationProfile))
            {
                foreach (var item in selected)
                {
                    // A new transaction per operation keeps each operation's master, document,
                    // children and stock rows together.
                    using (var tx = destination.BeginTransaction(IsolationLevel.ReadCommitted))
                    {
                        try
                        {
                            // A recheck inside the transaction: an operation already in the
                            // destination is counted, the empty transaction is committed, and
                            // nothing is copied.
                            if (TreasurySqlGraph.Exists(destination, tx, item.MasterTable, item.MasterIdColumn, item.OperationId)) { result.AlreadyExistingCount++; tx.Commit(); continue; }
                            // A fresh guard per operation, because each transaction is separate.
                            var guard = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                            result.DependencyInsertedCount += SyncStaticProductionLookups(source, destination, tx, destinationCompanyId, destinationGlobalCompanyId, guard);
                            TransferOneOperation(source, destination, tx, item, sourceYear, destinationYear, destinationCompanyId, destinationGlobalCompanyId, guard, result);
                            // Incremented after TransferOneOperation returns, including the path
                            // where it found the row already present.
                            result.InsertedCount++; tx.Commit();
                        }
                        catch { try { tx.Rollback(); } catch { } throw; }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Opens, reads and closes a connection for one side of the master comparison.
        /// </summary>
        private List<ProductionMasterItem> ReadMasterItems(ConnectionProfile profile, ProductionMasterKind kind, int year)
        { using (var c = Open(profile)) return ReadMasterItems(c, kind, year); }

        private List<ProductionMasterItem> ReadMasterItems(SqlConnection c, ProductionMasterKind kind, int year)
        {
            var result = new List<ProductionMasterItem>();
            // QualityControl spans two tables and returns early; neither table has a year column,
            // so all rows are read.
            if (kind == ProductionMasterKind.QualityControl)
            { ReadMasterTable(c, result, kind, "TestMethod", "TestMethodID", "TestMethodCode", "TestMethodName", null, year); ReadMasterTable(c, result, kind, "QCIndex", "QCIndexID", "QCIndexCode", "QCIndexName", null, year); return result; }
            // Only AbsorptionRate passes a year column; the other kinds read every row regardless
            // of the year argument.
            if (kind == ProductionMasterKind.WorkStation) ReadMasterTable(c, result, kind, "WorkStation", "GWorkStationId", "WorkStationCode", "WorkStationName", null, year);
            else if (kind == ProductionMasterKind.Formula) ReadMasterTable(c, result, kind, "Formula", "GFormulaId", "FormulaCode", "FormulaName", null, year);
            else if (kind == ProductionMasterKind.ProductionLine) ReadMasterTable(c, result, kind, "IndProductionLine", "GIndProductionLineID", "ProductionLineCode", "ProductionLineName", null, year);
            else if (kind == ProductionMasterKind.AbsorptionRate) ReadMasterTable(c, result, kind, "NerkhJazb", "NerkhJazbId", "CalcKind", "NerkhJazbPrice", "FinancialYear", year);
            return result;
        }

        /// <summary>
        /// Throws when the table or its id column is missing, unlike ReadOperations, which skips
        /// absent tables. The year filter applies only when a year column is given and exists.
        /// </summary>
        private static void ReadMasterTable(SqlConnection c, List<ProductionMasterItem> result, ProductionMasterKind kind, string table, string idColumn, string codeColumn, string nameColumn, string yearColumn, int year)
        {
            RequireTable(c, table); RequireColumn(c, table, idColumn);
            var rows = (!string.IsNullOrWhiteSpace(yearColumn) && TreasurySqlGraph.ColumnExists(c, null, table, yearColumn))
                ? TreasurySqlGraph.ReadRows(c, null, table, "[" + TreasurySqlGraph.Escape(yearColumn) + "]=@Y", TreasurySqlGraph.MakeParameter("@Y", year))
                : TreasurySqlGraph.ReadRows(c, null, table);
            foreach (DataRow row in rows.Rows)
            {
                // Rows without a usable GUID cannot be matched or transferred and are dropped.
                var id = TreasurySqlGraph.GetGuid(row, idColumn); if (id == Guid.Empty) continue;
                var code = TreasurySqlGraph.GetString(row, codeColumn); var name = TreasurySqlGraph.GetString(row, nameColumn);
                // Absorption rates have no code column of their own; the code becomes GcbId and
                // CalcKind joined, for example "G1 | 2", and the name shows the price.
                if (kind == ProductionMasterKind.AbsorptionRate) { code = JoinInfo(TreasurySqlGraph.GetString(row, "GcbId"), TreasurySqlGraph.GetString(row, "CalcKind")); name = "نرخ جذب: " + TreasurySqlGraph.GetString(row, "NerkhJazbPrice"); }
                // Every item starts as ReadyToTransfer; ApplyMasterComparison upgrades it later.
                result.Add(new ProductionMasterItem { Kind = kind, TableName = table, IdColumn = idColumn, GlobalId = id, Code = code, Name = name, RelatedInfo = BuildMasterRelatedInfo(row, kind), DataSignature = BuildSignature(row, kind), ComparisonStatus = MasterDataComparisonStatus.ReadyToTransfer });
            }
        }

        /// <summary>
        /// Matches source items first by table and GUID, and only when that fails by business key
        /// (table and trimmed code, case-insensitive).
        /// </summary>
        internal static void ApplyMasterComparison(List<ProductionMasterItem> source, List<ProductionMasterItem> destination)
        {
            // Keys are the upper-cased table plus GUID; if the destination holds duplicates, the
            // first one wins.
            var destByGuid = destination.GroupBy(x => x.TableName.ToUpperInvariant() + ":" + x.GlobalId).ToDictionary(x => x.Key, x => x.First());
            // Items with blank codes are left out, so they can only match by GUID.
            var destByCode = destination.Where(x => !string.IsNullOrWhiteSpace(x.Code)).GroupBy(BusinessKey).ToDictionary(x => x.Key, x => x.First(), StringComparer.OrdinalIgnoreCase);
            foreach (var item in source)
            {
                ProductionMasterItem same;
                // A matching GUID with a different signature is only flagged as different data. A
                // different GUID under the same table and code is a conflict and blocks the
                // transfer. Items with neither match stay ReadyToTransfer.
                if (destByGuid.TryGetValue(item.TableName.ToUpperInvariant() + ":" + item.GlobalId, out same)) item.ComparisonStatus = string.Equals(item.DataSignature, same.DataSignature, StringComparison.Ordinal) ? MasterDataComparisonStatus.ExistsSame : MasterDataComparisonStatus.ExistsDifferent;
                else { var key = BusinessKey(item); ProductionMasterItem sameByCode; if (!string.IsNullOrWhiteSpace(key) && destByCode.TryGetValue(key, out sameByCode) && sameByCode.GlobalId != item.GlobalId) { item.ComparisonStatus = MasterDataComparisonStatus.Conflict; item.ConflictMessage = "در مقصد رکورد تولیدی با همان کلید تجاری ولی GUID متفاوت وجود دارد: " + key + ". ابتدا تعارض را در باتیز مقصد رفع کنید."; } }
            }
        }

        /// <summary>
        /// Operation tables missing from the database are skipped without error, but an existing
        /// table must have its id column.
        /// </summary>
        private List<ProductionOperationItem> ReadOperations(SqlConnection c, ProductionOperationKind kind, int year)
        {
            var result = new List<ProductionOperationItem>();
            foreach (var cfg in GetOperationConfigs(kind))
            {
                if (!TreasurySqlGraph.TableExists(c, null, cfg.Table)) continue;
                RequireColumn(c, cfg.Table, cfg.IdColumn);
                var rows = ReadOperationRows(c, cfg, year);
                // Bulk metrics only for Production; other kinds use per-row queries below.
                var productionMetrics = cfg.Kind == ProductionOperationKind.Production ? LoadProductionReadMetrics(c, cfg, year) : null;
                foreach (DataRow row in rows.Rows)
                {
                    var id = TreasurySqlGraph.GetGuid(row, cfg.IdColumn); if (id == Guid.Empty) continue;
                    // The document GUID is taken from the row itself when it has a GSanadID
                    // column; otherwise the lookups below supply it.
                    var sid = TreasurySqlGraph.GetGuid(row, "GSanadID", "GSanadId");
                    int details = 0, products = 0;
                    if (productionMetrics != null)
                    {
                        // Falls back to the first tblSanad row linked through GOperID.
                        if (sid == Guid.Empty && productionMetrics.AccountingDocuments.ContainsKey(id)) productionMetrics.AccountingDocuments.TryGetValue(id, out sid);
                        details = GetMetric(productionMetrics.DetailCounts, id);
                        // The main product counts as one: an operation with 2 loss-product rows
                        // reports 3 products.
                        products = 1 + GetMetric(productionMetrics.LossProductCounts, id);
                    }
                    else
                    {
                        // Each row here costs one query per child table plus the document and
                        // product lookups.
                        if (sid == Guid.Empty) sid = FindAccountingDocumentId(c, id);
                        details = CountOperationDetails(c, cfg, id);
                        products = CountProducts(c, cfg, id);
                    }
                    // PreProduction has no number column, so its GUID string serves as the
                    // displayed number.
                    result.Add(new ProductionOperationItem { Kind = kind, OperationId = id, MasterTable = cfg.Table, MasterIdColumn = cfg.IdColumn, OperationNo = string.IsNullOrWhiteSpace(cfg.NumberColumn) ? id.ToString() : TreasurySqlGraph.GetString(row, cfg.NumberColumn), OperationDate = ReadOperationDate(row, cfg), Description = ReadFirst(row, cfg.DescriptionColumns), RelatedInfo = BuildOperationRelatedInfo(row, cfg), FinancialYear = year, DetailCount = details, ProductCount = products, HasAccountingDocument = sid != Guid.Empty, AccountingDocumentId = sid, RequiresSameFinancialYear = cfg.RequiresSameYear, ComparisonStatus = ProductionOperationComparisonStatus.ReadyToTransfer });
                }
            }
            // Dates are sorted as ordinal strings, which orders correctly only when they share a
            // fixed-width year-first format such as the yyyy/MM/dd produced by ReadOperationDate.
            return result.OrderBy(x => x.OperationDate, StringComparer.OrdinalIgnoreCase).ThenBy(x => x.OperationNo, StringComparer.OrdinalIgnoreCase).ToList();
        }

        /// <summary>
        /// Every query joins back to the master table with the same year predicate as
        /// ReadOperationRows, so counts cover only the operations in the list.
        /// </summary>
        private static ProductionReadMetrics LoadProductionReadMetrics(SqlConnection c, OperationConfig cfg, int year)
        {
            var metrics = new ProductionReadMetrics();
            foreach (var child in cfg.Children)
            {
                // ProductionQC is itself a configured child, so QC header rows count as details,
                // and their ProductionQCDetail rows are added again below.
                var counts = ReadGroupedChildCounts(c, cfg, child.Table, child.ParentColumn, year);
                AddMetricCounts(metrics.DetailCounts, counts);
                // Loss products are counted both as details and in the separate loss tally used
                // for the product count.
                if (string.Equals(child.Table, "ProductionLossProduct", StringComparison.OrdinalIgnoreCase)) AddMetricCounts(metrics.LossProductCounts, counts);
            }

            // The QC detail count is skipped entirely unless both tables and all three join
            // columns exist.
            if (TreasurySqlGraph.TableExists(c, null, "ProductionQC") && TreasurySqlGraph.TableExists(c, null, "ProductionQCDetail") &&
                TreasurySqlGraph.ColumnExists(c, null, "ProductionQC", "GProductionID") && TreasurySqlGraph.ColumnExists(c, null, "ProductionQC", "ProductionQCID") &&
                TreasurySqlGraph.ColumnExists(c, null, "ProductionQCDetail", "ProductionQCID"))
            {
                SqlParameter p; string predicate = BuildMasterYearPredicate(c, cfg, year, "p", out p);
                using (var cmd = c.CreateCommand())
                {
                    // Groups detail rows by the production GUID on their QC header, restricted
                    // through the join to the chosen year.
                    cmd.CommandText = "SELECT q.[GProductionID], COUNT_BIG(*) FROM dbo.[ProductionQCDetail] d INNER JOIN dbo.[ProductionQC] q ON q.[ProductionQCID]=d.[ProductionQCID] INNER JOIN dbo.[" + TreasurySqlGraph.Escape(cfg.Table) + "] p ON p.[" + TreasurySqlGraph.Escape(cfg.IdColumn) + "]=q.[GProductionID] " + (string.IsNullOrWhiteSpace(predicate) ? string.Empty : "WHERE " + predicate + " ") + "GROUP BY q.[GProductionID]";
                    if (p != null) cmd.Parameters.Add(p);
                    using (var r = cmd.ExecuteReader())
                        while (r.Read()) { var id = r.IsDBNull(0) ? Guid.Empty : r.GetGuid(0); if (id == Guid.Empty) continue; int count = Convert.ToInt32(r.GetInt64(1)); AddMetric(metrics.DetailCounts, id, count); }
                }
            }

            // Needs both GOperID and GSanadID; the query also reads SanadID, which is used only
            // for ordering.
            if (TreasurySqlGraph.TableExists(c, null, "tblSanad") && TreasurySqlGraph.ColumnExists(c, null, "tblSanad", "GOperID") && TreasurySqlGraph.ColumnExists(c, null, "tblSanad", "GSanadID"))
            {
                SqlParameter p; string predicate = BuildMasterYearPredicate(c, cfg, year, "p", out p);
                using (var cmd = c.CreateCommand())
                {
                    // Ordered by SanadID so the first row per operation is the one kept below.
                    cmd.CommandText = "SELECT s.[GOperID], s.[GSanadID], s.[SanadID] FROM dbo.[tblSanad] s INNER JOIN dbo.[" + TreasurySqlGraph.Escape(cfg.Table) + "] p ON p.[" + TreasurySqlGraph.Escape(cfg.IdColumn) + "]=s.[GOperID] " + (string.IsNullOrWhiteSpace(predicate) ? string.Empty : "WHERE " + predicate + " ") + "ORDER BY s.[GOperID], s.[SanadID]";
                    if (p != null) cmd.Parameters.Add(p);
                    using (var r = cmd.ExecuteReader())
                        while (r.Read())
                        {
                            var opId = r.IsDBNull(0) ? Guid.Empty : r.GetGuid(0);
                            var sanadId = r.IsDBNull(1) ? Guid.Empty : r.GetGuid(1);
                            // Empty GUIDs are skipped, and the first document seen per operation
                            // wins.
                            if (opId == Guid.Empty || sanadId == Guid.Empty || metrics.AccountingDocuments.ContainsKey(opId)) continue;
                            metrics.AccountingDocuments.Add(opId, sanadId);
                        }
                }
            }
            return metrics;
        }

        /// <summary>
        /// A child table or parent column that is missing yields an empty map, so every count for
        /// that child is zero.
        /// </summary>
        private static Dictionary<Guid, int> ReadGroupedChildCounts(SqlConnection c, OperationConfig cfg, string childTable, string parentColumn, int year)
        {
            var result = new Dictionary<Guid, int>();
            if (!TreasurySqlGraph.TableExists(c, null, childTable) || !TreasurySqlGraph.ColumnExists(c, null, childTable, parentColumn)) return result;
            SqlParameter parameter; string predicate = BuildMasterYearPredicate(c, cfg, year, "p", out parameter);
            using (var cmd = c.CreateCommand())
            {
                cmd.CommandText = "SELECT ch.[" + TreasurySqlGraph.Escape(parentColumn) + "], COUNT_BIG(*) FROM dbo.[" + TreasurySqlGraph.Escape(childTable) + "] ch INNER JOIN dbo.[" + TreasurySqlGraph.Escape(cfg.Table) + "] p ON p.[" + TreasurySqlGraph.Escape(cfg.IdColumn) + "]=ch.[" + TreasurySqlGraph.Escape(parentColumn) + "] " + (string.IsNullOrWhiteSpace(predicate) ? string.Empty : "WHERE " + predicate + " ") + "GROUP BY ch.[" + TreasurySqlGraph.Escape(parentColumn) + "]";
                if (parameter != null) cmd.Parameters.Add(parameter);
                using (var r = cmd.ExecuteReader())
                    while (r.Read()) { var id = r.IsDBNull(0) ? Guid.Empty : r.GetGuid(0); if (id == Guid.Empty) continue; result[id] = Convert.ToInt32(r.GetInt64(1)); }
            }
            return result;
        }

        private static string BuildMasterYearPredicate(SqlConnection c, OperationConfig cfg, int year, string alias, out SqlParameter parameter)
        {
            parameter = null;
            string masterAlias = string.IsNullOrWhiteSpace(alias) ? string.Empty : alias + ".";
            if (!string.IsNullOrWhiteSpace(cfg.YearColumn) && TreasurySqlGraph.ColumnExists(c, null, cfg.Table, cfg.YearColumn))
            {
                // The year column is compared as an int.
                parameter = TreasurySqlGraph.MakeParameter("@Y", year);
                return masterAlias + "[" + TreasurySqlGraph.Escape(cfg.YearColumn) + "]=@Y";
            }
            if (string.IsNullOrWhiteSpace(cfg.DateColumn) || !TreasurySqlGraph.ColumnExists(c, null, cfg.Table, cfg.DateColumn)) return string.Empty;
            // Date columns are compared as text: the year becomes its invariant digit string and
            // is matched against the first four characters of the date expression.
            parameter = TreasurySqlGraph.MakeParameter("@Y", year.ToString(CultureInfo.InvariantCulture));
            if (cfg.PersianDate) return "SUBSTRING(CONVERT(nvarchar(30)," + masterAlias + "[" + TreasurySqlGraph.Escape(cfg.DateColumn) + "]),1,4)=@Y";
            if (cfg.GregorianDate) return "SUBSTRING(dbo.DateMDToSHD2(" + masterAlias + "[" + TreasurySqlGraph.Escape(cfg.DateColumn) + "]),1,4)=@Y";
            // A date column with neither format flag gives no filter, and the already-built
            // parameter is discarded.
            parameter = null;
            return string.Empty;
        }

        private static void AddMetricCounts(Dictionary<Guid, int> target, Dictionary<Guid, int> source)
        {
            foreach (var pair in source) AddMetric(target, pair.Key, pair.Value);
        }

        /// <summary>
        /// Empty ids and zero counts are ignored; other values accumulate, so 2 then 3 for the same
        /// id gives 5.
        /// </summary>
        private static void AddMetric(Dictionary<Guid, int> target, Guid id, int value)
        {
            if (id == Guid.Empty || value == 0) return;
            int current;
            target.TryGetValue(id, out current);
            target[id] = current + value;
        }

        /// <summary>
        /// A missing key or a null map reads as zero.
        /// </summary>
        private static int GetMetric(Dictionary<Guid, int> source, Guid id)
        {
            int value;
            return source != null && source.TryGetValue(id, out value) ? value : 0;
        }

        /// <summary>
        /// Picks the row filter for one operation table: an exact year column, else a year taken
        /// from the date column, else every row.
        /// </summary>
        private static DataTable ReadOperationRows(SqlConnection c, OperationConfig cfg, int year)
        {
            if (!string.IsNullOrWhiteSpace(cfg.YearColumn) && TreasurySqlGraph.ColumnExists(c, null, cfg.Table, cfg.YearColumn)) return TreasurySqlGraph.ReadRows(c, null, cfg.Table, "[" + TreasurySqlGraph.Escape(cfg.YearColumn) + "]=@Y", TreasurySqlGraph.MakeParameter("@Y", year));
            if (string.IsNullOrWhiteSpace(cfg.DateColumn) || !TreasurySqlGraph.ColumnExists(c, null, cfg.Table, cfg.DateColumn)) return TreasurySqlGraph.ReadRows(c, null, cfg.Table);
            if (cfg.PersianDate) return TreasurySqlGraph.ReadRows(c, null, cfg.Table, "SUBSTRING(CONVERT(nvarchar(30),[" + TreasurySqlGraph.Escape(cfg.DateColumn) + "]),1,4)=@Y", TreasurySqlGraph.MakeParameter("@Y", year.ToString(CultureInfo.InvariantCulture)));
            if (cfg.GregorianDate)
            {
                // Fails with a clear message before querying if the date function is absent,
                // instead of letting the SELECT fail on an unknown function.
                using (var cmd = c.CreateCommand()) { cmd.CommandText = "SELECT OBJECT_ID(N'dbo.DateMDToSHD2')"; var obj = cmd.ExecuteScalar(); if (obj == null || obj == DBNull.Value) throw new InvalidOperationException("تابع dbo.DateMDToSHD2 برای تشخیص سال شمسی عملیات تولید در دیتابیس پیدا نشد."); }
                return TreasurySqlGraph.ReadRows(c, null, cfg.Table, "SUBSTRING(dbo.DateMDToSHD2([" + TreasurySqlGraph.Escape(cfg.DateColumn) + "]),1,4)=@Y", TreasurySqlGraph.MakeParameter("@Y", year.ToString(CultureInfo.InvariantCulture)));
            }
            return TreasurySqlGraph.ReadRows(c, null, cfg.Table);
        }

        /// <summary>
        /// Copy order matters: dependencies, then the tblSanad document, then the master row with a
        /// new number, then children, nested rows, SanadKala rows and, for PinpProduct, its
        /// formula.
        /// </summary>
        private void TransferOneOperation(SqlConnection source, SqlConnection destination, SqlTransaction tx, ProductionOperationItem item, int sourceYear, int destinationYear, int companyId, Guid? globalCompanyId, HashSet<string> guard, ProductionOperationTransferResult result)
        {
            // Finds the config whose table matches the item; First throws
            // InvalidOperationException if none does.
            var cfg = GetOperationConfigs(item.Kind).First(x => string.Equals(x.Table, item.MasterTable, StringComparison.OrdinalIgnoreCase));
            var row = TreasurySqlGraph.ReadSingle(source, null, cfg.Table, cfg.IdColumn, item.OperationId);
            if (row == null) throw new InvalidOperationException("Master عملیات تولید در مبدأ پیدا نشد: " + cfg.Table + " / " + item.OperationId);
            result.DependencyInsertedCount += EnsureProductionDependencies(source, destination, tx, row, companyId, globalCompanyId, guard);
            // Same lookup as ReadOperations: the row's own document column first, then the first
            // tblSanad row by GOperID.
            var sid = TreasurySqlGraph.GetGuid(row, "GSanadID", "GSanadId"); if (sid == Guid.Empty) sid = FindAccountingDocumentId(source, item.OperationId);
            // The document is copied before the operation row, so a master row that references it
            // finds it.
            if (sid != Guid.Empty) CopyAccountingDocument(source, destination, tx, sid, destinationYear, companyId, globalCompanyId, guard, result);
            var o = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            // Rebases the year column to the destination year; with equal years enforced upstream,
            // the value stays the same.
            if (!string.IsNullOrWhiteSpace(cfg.YearColumn) && TreasurySqlGraph.ColumnExists(destination, tx, cfg.Table, cfg.YearColumn)) o[cfg.YearColumn] = destinationYear;
            string no = item.OperationNo;
            if (!string.IsNullOrWhiteSpace(cfg.NumberColumn) && TreasurySqlGraph.ColumnExists(destination, tx, cfg.Table, cfg.NumberColumn))
            {
                // Renumbers against the destination: the highest numeric value for the year plus
                // one, padded like the source. Source "00045" with destination max 7 gives
                // "00008".
                no = Convert.ToString(FormatNumberLike(item.OperationNo, GetNextNumeric(destination, tx, cfg.Table, cfg.NumberColumn, cfg.YearColumn, destinationYear)), CultureInfo.InvariantCulture);
                o[cfg.NumberColumn] = no;
            }
            int r = TreasurySqlGraph.UpsertRow(source, destination, tx, cfg.Table, row, companyId, globalCompanyId, o, guard, false);
            // Only when the upsert reports no change and the row already exists is the operation
            // treated as existing; its children and number are then left alone.
            if (r == 0 && TreasurySqlGraph.Exists(destination, tx, cfg.Table, cfg.IdColumn, item.OperationId))
            {
                result.AlreadyExistingCount++;
            }
            else
            {
                // Records the assigned number so the caller can report it.
                if (!string.IsNullOrWhiteSpace(no)) result.NewOperationNumbers.Add(no);
                foreach (var child in cfg.Children) result.InsertedDetailRowCount += CopyChildRows(source, destination, tx, child.Table, child.ParentColumn, item.OperationId, companyId, globalCompanyId, guard, result);
                if (item.Kind == ProductionOperationKind.Production)
                {
                    // Grandchild rows (QC detail and loss-to-operator) need their parents, which
                    // the child loop above has just copied.
                    CopyProductionNestedRows(source, destination, tx, item.OperationId, companyId, globalCompanyId, guard, result);
                    // SanadKala rows get the destination year and the new operation number.
                    result.InsertedSanadKalaRowCount += CopySanadKala(source, destination, tx, item.OperationId, destinationYear, no, companyId, globalCompanyId, guard);
                }
                else if (item.Kind == ProductionOperationKind.AggregateProduction || item.Kind == ProductionOperationKind.PinpProduct)
                    result.InsertedSanadKalaRowCount += CopySanadKala(source, destination, tx, item.OperationId, destinationYear, no, companyId, globalCompanyId, guard);
                // Runs for PinpProduct after its children, copying the formula referenced by the
                // master row.
                if (item.Kind == ProductionOperationKind.PinpProduct) CopyPinpFormulaForProduct(source, destination, tx, row, companyId, globalCompanyId, guard, result);
            }
        }

        /// <summary>
        /// Returns how many child rows were inserted; dependency inserts go to the result's own
        /// counter instead.
        /// </summary>
        private int CopyMasterChildren(SqlConnection source, SqlConnection destination, SqlTransaction tx, ProductionMasterKind kind, ProductionMasterItem item, int companyId, Guid? globalCompanyId, HashSet<string> guard, ProductionMasterTransferResult result)
        {
            int n = 0;
            if (kind == ProductionMasterKind.WorkStation)
            {
                // ReadByGuid returns an empty table when the link table or column is missing, so
                // the loop simply does nothing.
                var links = ReadByGuid(source, "WorkStationToService", "GWorkStationId", item.GlobalId);
                foreach (DataRow link in links.Rows)
                {
                    var serviceId = TreasurySqlGraph.GetGuid(link, "GServiceId");
                    if (serviceId != Guid.Empty)
                    {
                        result.DependencyInsertedCount += EnsureKnownGuid(source, destination, tx, "ServiceInfo", "GServiceId", serviceId, companyId, globalCompanyId, guard);
                        // Each linked service's standards are copied too and counted as children;
                        // a ServiceStandard table missing from the destination is not checked
                        // here.
                        if (TreasurySqlGraph.TableExists(source, null, "ServiceStandard") && TreasurySqlGraph.ColumnExists(source, null, "ServiceStandard", "GServiceId"))
                        {
                            var standards = TreasurySqlGraph.ReadRows(source, null, "ServiceStandard", "GServiceId=@Id", TreasurySqlGraph.MakeParameter("@Id", serviceId));
                            // Only upserts that return 1 count as inserted children.
                            foreach (DataRow standard in standards.Rows) { result.DependencyInsertedCount += EnsureProductionDependencies(source, destination, tx, standard, companyId, globalCompanyId, guard); if (TreasurySqlGraph.UpsertRow(source, destination, tx, "ServiceStandard", standard, companyId, globalCompanyId, null, guard, false) == 1) n++; }
                        }
                    }
                    // The link row's own GUID references are ensured before the link itself is
                    // upserted.
                    result.DependencyInsertedCount += EnsureProductionDependencies(source, destination, tx, link, companyId, globalCompanyId, guard);
                    if (TreasurySqlGraph.UpsertRow(source, destination, tx, "WorkStationToService", link, companyId, globalCompanyId, null, guard, false) == 1) n++;
                }
            }
            else if (kind == ProductionMasterKind.Formula)
            {
                // Formula child tables that are missing on either side are skipped inside
                // CopyChildRows.
                string[] tables = { "Ingredients", "Capsule", "LossProduct", "FormulaToCenterBase", "FormulaToWorkStation", "FormulaQualityControl" };
                // A null result is passed, so dependency inserts made for these rows are not
                // counted.
                foreach (var table in tables) n += CopyChildRows(source, destination, tx, table, "GFormulaId", item.GlobalId, companyId, globalCompanyId, guard, null);
            }
            else if (kind == ProductionMasterKind.AbsorptionRate) n += CopyChildRows(source, destination, tx, "NerkhJazbDetail", "NerkhJazbId", item.GlobalId, companyId, globalCompanyId, guard, null);
            return n;
        }

        /// <summary>
        /// Copies every source row whose parent column equals parentId, after ensuring each row's
        /// dependencies. The table must exist on both sides, and the parent column in the source.
        /// Returns only the number of rows inserted.
        /// </summary>
        private int CopyChildRows(SqlConnection source, SqlConnection destination, SqlTransaction tx, string table, string parentColumn, Guid parentId, int companyId, Guid? globalCompanyId, HashSet<string> guard, ProductionOperationTransferResult result)
        {
            if (!TreasurySqlGraph.TableExists(source, null, table) || !TreasurySqlGraph.TableExists(destination, tx, table) || !TreasurySqlGraph.ColumnExists(source, null, table, parentColumn)) return 0;
            var rows = TreasurySqlGraph.ReadRows(source, null, table, "[" + TreasurySqlGraph.Escape(parentColumn) + "]=@Id", TreasurySqlGraph.MakeParameter("@Id", parentId));
            int n = 0;
            // With a null result, dependencies are still ensured but not tallied.
            foreach (DataRow row in rows.Rows) { if (result != null) result.DependencyInsertedCount += EnsureProductionDependencies(source, destination, tx, row, companyId, globalCompanyId, guard); else EnsureProductionDependencies(source, destination, tx, row, companyId, globalCompanyId, guard); if (TreasurySqlGraph.UpsertRow(source, destination, tx, table, row, companyId, globalCompanyId, null, guard, false) == 1) n++; }
            return n;
        }

        /// <summary>
        /// Handles the second level under a production: QC details through each ProductionQC row,
        /// and LossToOperator rows through each ProductionLossProduct row.
        /// </summary>
        private void CopyProductionNestedRows(SqlConnection source, SqlConnection destination, SqlTransaction tx, Guid productionId, int companyId, Guid? globalCompanyId, HashSet<string> guard, ProductionOperationTransferResult result)
        {
            if (TreasurySqlGraph.TableExists(source, null, "ProductionQC") && TreasurySqlGraph.ColumnExists(source, null, "ProductionQC", "GProductionID"))
            {
                var parents = TreasurySqlGraph.ReadRows(source, null, "ProductionQC", "GProductionID=@Id", TreasurySqlGraph.MakeParameter("@Id", productionId));
                // QC headers with an empty id are skipped; their details cannot be selected by
                // parent.
                foreach (DataRow p in parents.Rows) { var qid = TreasurySqlGraph.GetGuid(p, "ProductionQCID"); if (qid != Guid.Empty) result.InsertedDetailRowCount += CopyChildRows(source, destination, tx, "ProductionQCDetail", "ProductionQCID", qid, companyId, globalCompanyId, guard, result); }
            }
            if (TreasurySqlGraph.TableExists(source, null, "ProductionLossProduct") && TreasurySqlGraph.ColumnExists(source, null, "ProductionLossProduct", "GProductionId"))
            {
                var loss = TreasurySqlGraph.ReadRows(source, null, "ProductionLossProduct", "GProductionId=@Id", TreasurySqlGraph.MakeParameter("@Id", productionId));
                // Loss-product rows without an id are skipped the same way.
                foreach (DataRow l in loss.Rows) { var lid = TreasurySqlGraph.GetGuid(l, "GProductionLossProductId"); if (lid != Guid.Empty) result.InsertedDetailRowCount += CopyChildRows(source, destination, tx, "LossToOperator", "GProductionLossProductId", lid, companyId, globalCompanyId, guard, result); }
            }
        }

        /// <summary>
        /// Does nothing when the product has no formula GUID or the PinpFormula table is absent on
        /// either side.
        /// </summary>
        private void CopyPinpFormulaForProduct(SqlConnection source, SqlConnection destination, SqlTransaction tx, DataRow product, int companyId, Guid? globalCompanyId, HashSet<string> guard, ProductionOperationTransferResult result)
        {
            var id = TreasurySqlGraph.GetGuid(product, "GPinpFormulaId"); if (id == Guid.Empty || !TreasurySqlGraph.TableExists(source, null, "PinpFormula") || !TreasurySqlGraph.TableExists(destination, tx, "PinpFormula")) return;
            var master = TreasurySqlGraph.ReadSingle(source, null, "PinpFormula", "GPinpFormulaID", id); if (master == null) return;
            result.DependencyInsertedCount += EnsureProductionDependencies(source, destination, tx, master, companyId, globalCompanyId, guard);
            // The formula counts as a dependency insert, not a detail insert.
            if (TreasurySqlGraph.UpsertRow(source, destination, tx, "PinpFormula", master, companyId, globalCompanyId, null, guard, false) == 1) result.DependencyInsertedCount++;
            // Both formula child tables are keyed by GPinpFormulaID.
            result.InsertedDetailRowCount += CopyChildRows(source, destination, tx, "PinpFormulaDetail", "GPinpFormulaID", id, companyId, globalCompanyId, guard, result);
            result.InsertedDetailRowCount += CopyChildRows(source, destination, tx, "PinpFormulaIng", "GPinpFormulaID", id, companyId, globalCompanyId, guard, result);
        }

        /// <summary>
        /// Scans only the columns typed Guid and maps each by name to the table it points at,
        /// copying the target row if the destination lacks it. Branch order matters: the first
        /// match wins, so CenterProjectId1 maps to tblSubDetailGroup by name before the
        /// Tafzil/SubDetail substring rule is tried. GUIDs stored in string columns are ignored.
        /// </summary>
        private int EnsureProductionDependencies(SqlConnection source, SqlConnection destination, SqlTransaction tx, DataRow row, int companyId, Guid? globalCompanyId, HashSet<string> guard)
        {
            int n = 0; if (row == null) return 0;
            foreach (DataColumn col in row.Table.Columns)
            {
                if (col.DataType != typeof(Guid) || row[col] == DBNull.Value) continue;
                // Null and empty GUIDs are skipped, so absent references cause no lookups.
                Guid id; if (!Guid.TryParse(Convert.ToString(row[col], CultureInfo.InvariantCulture), out id) || id == Guid.Empty) continue;
                var c = col.ColumnName;
                if (Eq(c, "GKalaId") || Eq(c, "GProductId") || Eq(c, "GLastProductId") || Eq(c, "GPinpKalaID") || Eq(c, "GLossProductID")) n += EnsureKnownGuid(source, destination, tx, "tblKala", "GKalaID", id, companyId, globalCompanyId, guard);
                else if (Eq(c, "GInvID") || Eq(c, "GTaminInvID")) n += EnsureKnownGuid(source, destination, tx, "tblInv", "GInvID", id, companyId, globalCompanyId, guard);
                else if (Eq(c, "GKalaSecUnitID") || Eq(c, "GSecUnitId")) n += EnsureKnownGuid(source, destination, tx, "tblSecondaryUnits", "GSecUnitID", id, companyId, globalCompanyId, guard);
                else if (Eq(c, "GServiceId") || Eq(c, "GServiceID")) n += EnsureKnownGuid(source, destination, tx, "ServiceInfo", "GServiceId", id, companyId, globalCompanyId, guard);
                else if (Eq(c, "GWorkStationId")) n += EnsureKnownGuid(source, destination, tx, "WorkStation", "GWorkStationId", id, companyId, globalCompanyId, guard);
                else if (Eq(c, "GMachineId")) n += EnsureKnownGuid(source, destination, tx, "Machine", "GMachineId", id, companyId, globalCompanyId, guard);
                else if (Eq(c, "GProductionUnitID")) n += EnsureKnownGuid(source, destination, tx, "ProductionUnit", "GProductionUnitID", id, companyId, globalCompanyId, guard);
                else if (Eq(c, "GWorkShiftId") || Eq(c, "GWorkShiftID")) n += EnsureKnownGuid(source, destination, tx, "WorkShift", "GWorkShiftId", id, companyId, globalCompanyId, guard);
                else if (Eq(c, "GFormulaId") || Eq(c, "GFormulaID")) n += EnsureKnownGuid(source, destination, tx, "Formula", "GFormulaId", id, companyId, globalCompanyId, guard);
                else if (Eq(c, "GPinpFormulaId")) n += EnsureKnownGuid(source, destination, tx, "PinpFormula", "GPinpFormulaID", id, companyId, globalCompanyId, guard);
                else if (Eq(c, "GProductionOrderId")) n += EnsureKnownGuid(source, destination, tx, "ProductionOrder", "GProductionOrderId", id, companyId, globalCompanyId, guard);
                else if (Eq(c, "GProductionOrderPriorityID")) n += EnsureKnownGuid(source, destination, tx, "ProductionOrderPriority", "GProductionOrderPriorityID", id, companyId, globalCompanyId, guard);
                else if (Eq(c, "GcbId") || Eq(c, "GCbId") || Eq(c, "GCenterBaseID")) n += EnsureKnownGuid(source, destination, tx, "tblCenterBase", "GcbID", id, companyId, globalCompanyId, guard);
                else if (Eq(c, "CenterProjectId1") || Eq(c, "CenterProjectId2")) n += EnsureKnownGuid(source, destination, tx, "tblSubDetailGroup", "GSubDetailID", id, companyId, globalCompanyId, guard);
                else if (Eq(c, "GEmpID") || Eq(c, "GEmpId") || Eq(c, "GEmployID")) n += EnsureKnownGuid(source, destination, tx, "tblEmploy", "GempID", id, companyId, globalCompanyId, guard);
                else if (Eq(c, "GCustomerID")) n += EnsureKnownGuid(source, destination, tx, "tblCustomer", "GCustomerID", id, companyId, globalCompanyId, guard);
                else if (Eq(c, "GAccId") || Eq(c, "GMoinId")) n += EnsureKnownGuid(source, destination, tx, "tblCoding", "GAccID", id, companyId, globalCompanyId, guard);
                else if (c.IndexOf("Tafzil", StringComparison.OrdinalIgnoreCase) >= 0 || c.IndexOf("SubDetail", StringComparison.OrdinalIgnoreCase) >= 0) n += EnsureKnownGuid(source, destination, tx, "tblSubDetailGroup", "GSubDetailID", id, companyId, globalCompanyId, guard);
                else if (Eq(c, "GSaleRequestID")) n += EnsureKnownGuid(source, destination, tx, "SaleRequestMaster", "GSaleRequestMasterID", id, companyId, globalCompanyId, guard);
                else if (Eq(c, "MasrafUnitId")) n += EnsureKnownGuid(source, destination, tx, "MasrafUnit", "MasrafUnitId", id, companyId, globalCompanyId, guard);
            }
            return n;
        }

        /// <summary>
        /// Copies one referenced row by key only when the table and key column exist on both sides
        /// and the destination lacks the row. A row missing from the source is skipped silently.
        /// Returns 1 only when the upsert reports an insert.
        /// </summary>
        private static int EnsureKnownGuid(SqlConnection source, SqlConnection destination, SqlTransaction tx, string table, string key, Guid id, int companyId, Guid? globalCompanyId, HashSet<string> guard)
        {
            if (!TreasurySqlGraph.TableExists(source, null, table) || !TreasurySqlGraph.TableExists(destination, tx, table) || !TreasurySqlGraph.ColumnExists(source, null, table, key) || !TreasurySqlGraph.ColumnExists(destination, tx, table, key)) return 0;
            if (TreasurySqlGraph.Exists(destination, tx, table, key, id)) return 0;
            var row = TreasurySqlGraph.ReadSingle(source, null, table, key, id); if (row == null) return 0;
            // The copied row's own references are not ensured here, so a chain of references is
            // followed only one level deep.
            return TreasurySqlGraph.UpsertRow(source, destination, tx, table, row, companyId, globalCompanyId, null, guard, false) == 1 ? 1 : 0;
        }

        /// <summary>
        /// Copies the rows of two fixed lookup tables that the destination lacks, matched on the
        /// destination's primary key; tables missing a primary key there are skipped.
        /// </summary>
        private static int SyncStaticProductionLookups(SqlConnection source, SqlConnection destination, SqlTransaction tx, int companyId, Guid? globalCompanyId, HashSet<string> guard)
        {
            int n = 0; string[] tables = { "ProductionLossKind", "WorkStationType" };
            foreach (var table in tables)
            {
                if (!TreasurySqlGraph.TableExists(source, null, table) || !TreasurySqlGraph.TableExists(destination, tx, table)) continue;
                var columns = TreasurySqlGraph.ReadColumns(destination, tx, table); var pk = columns.FirstOrDefault(x => x.IsPrimaryKey); if (pk == null) continue;
                var rows = TreasurySqlGraph.ReadRows(source, null, table);
                foreach (DataRow row in rows.Rows)
                {
                    // Rows whose key value already exists are skipped; source rows lacking the key
                    // column or with a null key still go to UpsertRow.
                    if (pk != null && TreasurySqlGraph.FindColumn(row.Table.Columns, pk.Name) != null && row[pk.Name] != DBNull.Value && TreasurySqlGraph.Exists(destination, tx, table, pk.Name, row[pk.Name])) continue;
                    if (TreasurySqlGraph.UpsertRow(source, destination, tx, table, row, companyId, globalCompanyId, null, guard, false) == 1) n++;
                }
            }
            return n;
        }

        /// <summary>
        /// Copies the SanadKala rows linked to an operation through GOperID, rebasing the year and
        /// the operation number where those columns exist.
        /// </summary>
        private static int CopySanadKala(SqlConnection source, SqlConnection destination, SqlTransaction tx, Guid operationId, int destinationYear, string operationNo, int companyId, Guid? globalCompanyId, HashSet<string> guard)
        {
            if (!TreasurySqlGraph.TableExists(source, null, "SanadKala") || !TreasurySqlGraph.TableExists(destination, tx, "SanadKala") || !TreasurySqlGraph.ColumnExists(source, null, "SanadKala", "GOperID")) return 0;
            var rows = TreasurySqlGraph.ReadRows(source, null, "SanadKala", "GOperID=@Id", TreasurySqlGraph.MakeParameter("@Id", operationId));
            int n = 0;
            foreach (DataRow row in rows.Rows)
            {
                var o = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
                if (TreasurySqlGraph.ColumnExists(destination, tx, "SanadKala", "FinancialYear")) o["FinancialYear"] = destinationYear;
                // A blank number leaves the source OperNo unchanged.
                if (!string.IsNullOrWhiteSpace(operationNo) && TreasurySqlGraph.ColumnExists(destination, tx, "SanadKala", "OperNo")) o["OperNo"] = operationNo;
                if (TreasurySqlGraph.UpsertRow(source, destination, tx, "SanadKala", row, companyId, globalCompanyId, o, guard, false) == 1) n++;
            }
            return n;
        }

        /// <summary>
        /// Copies one tblSanad row and its tblSanadrad lines unless the destination already has
        /// that document. SanadNo is renumbered per destination year; the serial column keeps the
        /// source value.
        /// </summary>
        private static void CopyAccountingDocument(SqlConnection source, SqlConnection destination, SqlTransaction tx, Guid sanadId, int destinationYear, int companyId, Guid? globalCompanyId, HashSet<string> guard, ProductionOperationTransferResult result)
        {
            if (sanadId == Guid.Empty || !TreasurySqlGraph.TableExists(source, null, "tblSanad") || !TreasurySqlGraph.TableExists(destination, tx, "tblSanad")) return;
            if (TreasurySqlGraph.Exists(destination, tx, "tblSanad", "GSanadID", sanadId)) return;
            var row = TreasurySqlGraph.ReadSingle(source, null, "tblSanad", "GSanadID", sanadId); if (row == null) return;
            var o = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            if (TreasurySqlGraph.ColumnExists(destination, tx, "tblSanad", "FinancialYear")) o["FinancialYear"] = destinationYear;
            var no = TreasurySqlGraph.FindFirstExistingColumn(destination, tx, "tblSanad", "SanadNo");
            var mosalsal = TreasurySqlGraph.FindFirstExistingColumn(destination, tx, "tblSanad", "SanadMosalsal", "MosalsalNo");
            // Numbering follows the same max+1 and padding rule as operations, filtered by
            // FinancialYear when that column exists.
            if (!string.IsNullOrWhiteSpace(no)) o[no] = FormatNumberLike(TreasurySqlGraph.GetString(row, no), GetNextNumeric(destination, tx, "tblSanad", no, "FinancialYear", destinationYear));
            // If the destination has a serial column but the source has neither name, the transfer
            // throws and the operation's transaction rolls back.
            if (!string.IsNullOrWhiteSpace(mosalsal)) { var src = TreasurySqlGraph.FindColumn(row.Table.Columns, "SanadMosalsal") ?? TreasurySqlGraph.FindColumn(row.Table.Columns, "MosalsalNo"); if (src == null) throw new InvalidOperationException("ستون SanadMosalsal/MosalsalNo در tblSanad مبدأ پیدا نشد."); o[mosalsal] = row[src]; }
            TreasurySqlGraph.UpsertRow(source, destination, tx, "tblSanad", row, companyId, globalCompanyId, o, guard, false);
            // Incremented after the upsert whatever it returns.
            result.InsertedAccountingDocumentCount++;
            if (TreasurySqlGraph.TableExists(source, null, "tblSanadrad") && TreasurySqlGraph.TableExists(destination, tx, "tblSanadrad"))
            {
                var details = TreasurySqlGraph.ReadRows(source, null, "tblSanadrad", "GSanadID=@Id", TreasurySqlGraph.MakeParameter("@Id", sanadId));
                // Document lines are upserted without a dependency scan, so their references must
                // already exist.
                foreach (DataRow d in details.Rows) if (TreasurySqlGraph.UpsertRow(source, destination, tx, "tblSanadrad", d, companyId, globalCompanyId, null, guard, false) == 1) result.InsertedAccountingDetailRowCount++;
            }
        }

        /// <summary>
        /// Returns the first document by SanadID whose GOperID equals the operation, or Guid.Empty
        /// when there is none or the table or column is missing.
        /// </summary>
        private static Guid FindAccountingDocumentId(SqlConnection c, Guid operationId)
        {
            if (operationId == Guid.Empty || !TreasurySqlGraph.TableExists(c, null, "tblSanad") || !TreasurySqlGraph.ColumnExists(c, null, "tblSanad", "GOperID")) return Guid.Empty;
            using (var cmd = c.CreateCommand())
            {
                cmd.CommandText = "SELECT TOP 1 GSanadID FROM dbo.tblSanad WHERE GOperID=@Id ORDER BY SanadID";
                cmd.Parameters.Add("@Id", SqlDbType.UniqueIdentifier).Value = operationId;
                var value = cmd.ExecuteScalar();
                Guid id;
                return value != null && value != DBNull.Value && Guid.TryParse(Convert.ToString(value, CultureInfo.InvariantCulture), out id) ? id : Guid.Empty;
            }
        }

        /// <summary>
        /// The per-row counterpart to LoadProductionReadMetrics: the sum of all child tables, plus
        /// QC detail rows for Production.
        /// </summary>
        private static int CountOperationDetails(SqlConnection c, OperationConfig cfg, Guid id)
        {
            int n = 0;
            foreach (var child in cfg.Children) n += CountByGuid(c, child.Table, child.ParentColumn, id);
            if (cfg.Kind == ProductionOperationKind.Production)
            {
                if (TreasurySqlGraph.TableExists(c, null, "ProductionQC")) { var qcs = TreasurySqlGraph.ReadRows(c, null, "ProductionQC", "GProductionID=@Id", TreasurySqlGraph.MakeParameter("@Id", id)); foreach (DataRow q in qcs.Rows) { var qid = TreasurySqlGraph.GetGuid(q, "ProductionQCID"); if (qid != Guid.Empty) n += CountByGuid(c, "ProductionQCDetail", "ProductionQCID", qid); } }
            }
            return n;
        }

        /// <summary>
        /// Production and PinpProduct count the main product as one plus their detail rows;
        /// AggregateProduction counts its product and loss tables without that one; other kinds
        /// report 0.
        /// </summary>
        private static int CountProducts(SqlConnection c, OperationConfig cfg, Guid id)
        {
            if (cfg.Kind == ProductionOperationKind.Production) return 1 + CountByGuid(c, "ProductionLossProduct", "GProductionId", id);
            if (cfg.Kind == ProductionOperationKind.AggregateProduction) return CountByGuid(c, "IndAggregateProduction", "GIndAggregateProductionMasterId", id) + CountByGuid(c, "IndAggregateProductionLossProduct", "GIndAggregateProductionMasterId", id);
            if (cfg.Kind == ProductionOperationKind.PinpProduct) return 1 + CountByGuid(c, "PinpProductDetail", "GPinpProductID", id);
            return 0;
        }

        /// <summary>
        /// A missing table or column counts as zero rows rather than failing.
        /// </summary>
        private static int CountByGuid(SqlConnection c, string table, string column, Guid id)
        {
            if (!TreasurySqlGraph.TableExists(c, null, table) || !TreasurySqlGraph.ColumnExists(c, null, table, column)) return 0;
            return TreasurySqlGraph.Count(c, null, table, "[" + TreasurySqlGraph.Escape(column) + "]=@Id", TreasurySqlGraph.MakeParameter("@Id", id));
        }

        /// <summary>
        /// The empty DataTable lets callers loop without separate existence checks.
        /// </summary>
        private static DataTable ReadByGuid(SqlConnection c, string table, string column, Guid id)
        {
            if (!TreasurySqlGraph.TableExists(c, null, table) || !TreasurySqlGraph.ColumnExists(c, null, table, column)) return new DataTable(table);
            return TreasurySqlGraph.ReadRows(c, null, table, "[" + TreasurySqlGraph.Escape(column) + "]=@Id", TreasurySqlGraph.MakeParameter("@Id", id));
        }

        /// <summary>
        /// Reads every value in the column (filtered by year when a year column exists), keeps
        /// those that parse as integers, and returns the largest plus one. For "12", "A7" and "009"
        /// the result is 13; an empty table gives 1.
        /// </summary>
        private static long GetNextNumeric(SqlConnection c, SqlTransaction tx, string table, string column, string yearColumn, int year)
        {
            long max = 0;
            using (var cmd = c.CreateCommand())
            {
                cmd.Transaction = tx;
                bool filtered = !string.IsNullOrWhiteSpace(yearColumn) && TreasurySqlGraph.ColumnExists(c, tx, table, yearColumn);
                // The year is compared as trimmed text, so the filter works whether the column is
                // numeric or character.
                cmd.CommandText = "SELECT [" + TreasurySqlGraph.Escape(column) + "] FROM dbo.[" + TreasurySqlGraph.Escape(table) + "]" + (filtered ? " WHERE LTRIM(RTRIM(CONVERT(nvarchar(20),[" + TreasurySqlGraph.Escape(yearColumn) + "])))=@Y" : string.Empty);
                if (filtered) cmd.Parameters.Add(TreasurySqlGraph.MakeParameter("@Y", year.ToString(CultureInfo.InvariantCulture)));
                using (var r = cmd.ExecuteReader())
                    while (r.Read()) { if (r.IsDBNull(0)) continue; long n; if (long.TryParse(Convert.ToString(r.GetValue(0), CultureInfo.InvariantCulture).Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out n) && n > max) max = n; }
            }
            return max + 1;
        }

        /// <summary>
        /// Zero-pads the new number to the source's width only when the source is all digits and
        /// longer. "0045" with 8 gives "0008"; "45" with 123 gives "123"; "A-12" with 5 gives "5".
        /// Both branches return a string.
        /// </summary>
        private static object FormatNumberLike(string source, long number)
        {
            string s = (source ?? string.Empty).Trim(); string n = number.ToString(CultureInfo.InvariantCulture);
            return s.Length > n.Length && s.All(char.IsDigit) ? n.PadLeft(s.Length, '0') : (object)n;
        }

        /// <summary>
        /// Builds "column=value|" pairs in the row's column order, leaving out company columns and
        /// any column whose name contains Created, Updated or Deleted. The same data in a different
        /// column order gives a different signature.
        /// </summary>
        private static string BuildSignature(DataRow row, ProductionMasterKind kind)
        {
            if (row == null) return string.Empty; var sb = new StringBuilder();
            foreach (DataColumn col in row.Table.Columns)
            {
                var c = col.ColumnName;
                if (Eq(c, "CompanyID") || Eq(c, "GCompanyID") || c.IndexOf("Created", StringComparison.OrdinalIgnoreCase) >= 0 || c.IndexOf("Updated", StringComparison.OrdinalIgnoreCase) >= 0 || c.IndexOf("Deleted", StringComparison.OrdinalIgnoreCase) >= 0) continue;
                // Lets the same absorption rate match across financial years.
                if (kind == ProductionMasterKind.AbsorptionRate && Eq(c, "FinancialYear")) continue;
                var v = row[col]; sb.Append(c).Append('=').Append(v == null || v == DBNull.Value ? string.Empty : Convert.ToString(v, CultureInfo.InvariantCulture)).Append('|');
            }
            return sb.ToString();
        }

        /// <summary>
        /// Display-only text joining a few identifying columns per kind; ProductionLine gets none.
        /// </summary>
        private static string BuildMasterRelatedInfo(DataRow row, ProductionMasterKind kind)
        {
            if (kind == ProductionMasterKind.WorkStation) return JoinInfo(TreasurySqlGraph.GetString(row, "WorkStationTypeCode"), TreasurySqlGraph.GetString(row, "GMachineId"), TreasurySqlGraph.GetString(row, "GProductionUnitID"));
            if (kind == ProductionMasterKind.Formula) return JoinInfo(TreasurySqlGraph.GetString(row, "GProductId"), TreasurySqlGraph.GetString(row, "GInvID"), TreasurySqlGraph.GetString(row, "Amount"));
            if (kind == ProductionMasterKind.QualityControl) return TreasurySqlGraph.GetString(row, "TestMethodDesc", "QCIndexDesc");
            if (kind == ProductionMasterKind.AbsorptionRate) return JoinInfo(TreasurySqlGraph.GetString(row, "GcbId"), TreasurySqlGraph.GetString(row, "CalcKind"), TreasurySqlGraph.GetString(row, "FinancialYear"));
            return string.Empty;
        }

        /// <summary>
        /// Display-only summary; kinds without a case return the table name.
        /// </summary>
        private static string BuildOperationRelatedInfo(DataRow row, OperationConfig cfg)
        {
            if (cfg.Kind == ProductionOperationKind.Production) return JoinInfo(TreasurySqlGraph.GetString(row, "GProductId"), TreasurySqlGraph.GetString(row, "Amount"), TreasurySqlGraph.GetString(row, "GInvID"));
            if (cfg.Kind == ProductionOperationKind.AggregateProduction) return "تولید تجمیعی";
            if (cfg.Kind == ProductionOperationKind.PinpProduct) return JoinInfo(TreasurySqlGraph.GetString(row, "GPinpKalaID"), TreasurySqlGraph.GetString(row, "Amount"), TreasurySqlGraph.GetString(row, "GPinpFormulaId"));
            if (cfg.Kind == ProductionOperationKind.PreProduction) return JoinInfo(TreasurySqlGraph.GetString(row, "GFormulaID"), TreasurySqlGraph.GetString(row, "GProductID"), TreasurySqlGraph.GetString(row, "Amount"));
            return cfg.Table;
        }

        /// <summary>
        /// Uses the column's text when it is non-blank; otherwise a DateTime value is formatted as
        /// yyyy/MM/dd.
        /// </summary>
        private static string ReadOperationDate(DataRow row, OperationConfig cfg)
        {
            var s = TreasurySqlGraph.GetString(row, cfg.DateColumn); if (!string.IsNullOrWhiteSpace(s)) return s;
            var c = TreasurySqlGraph.FindColumn(row.Table.Columns, cfg.DateColumn); if (c != null && row[c] != DBNull.Value && row[c] is DateTime) return ((DateTime)row[c]).ToString("yyyy/MM/dd", CultureInfo.InvariantCulture);
            return string.Empty;
        }

        /// <summary>
        /// Returns the first non-blank value among the description columns, trimmed; an empty list
        /// or all blanks gives an empty string.
        /// </summary>
        private static string ReadFirst(DataRow row, IEnumerable<string> columns)
        { foreach (var col in columns ?? Enumerable.Empty<string>()) { var s = TreasurySqlGraph.GetString(row, col); if (!string.IsNullOrWhiteSpace(s)) return s.Trim(); } return string.Empty; }

        /// <summary>
        /// Table and trimmed code, upper-cased: table Formula with code " f1 " gives "FORMULA|F1".
        /// </summary>
        private static string BusinessKey(ProductionMasterItem item)
        { return item == null ? string.Empty : (item.TableName + "|" + (item.Code ?? string.Empty).Trim()).ToUpperInvariant(); }

        /// <summary>
        /// Drops blank parts and trims the rest: ("A", "", " 3 ") gives "A | 3".
        /// </summary>
        private static string JoinInfo(params string[] values)
        { return string.Join(" | ", (values ?? new string[0]).Where(x => !string.IsNullOrWhiteSpace(x)).Select(x => x.Trim()).ToArray()); }

        private static bool Eq(string a, string b) { return string.Equals(a, b, StringComparison.OrdinalIgnoreCase); }

        /// <summary>
        /// Returns an open connection; the caller owns it and must dispose it.
        /// </summary>
        private SqlConnection Open(ConnectionProfile profile)
        { var c = new SqlConnection(connectionService.BuildConnectionString(profile)); c.Open(); return c; }

        /// <summary>
        /// Both profiles must be non-null and name a database before anything is opened.
        /// </summary>
        private static void ValidateProfiles(ConnectionProfile sourceProfile, ConnectionProfile destinationProfile)
        { if (sourceProfile == null || destinationProfile == null) throw new ArgumentNullException("profile"); if (string.IsNullOrWhiteSpace(sourceProfile.DatabaseName) || string.IsNullOrWhiteSpace(destinationProfile.DatabaseName)) throw new InvalidOperationException("دیتابیس مبدأ و مقصد باید مشخص باشند."); }

        private static void RequireTable(SqlConnection c, string table) { if (!TreasurySqlGraph.TableExists(c, null, table)) throw new InvalidOperationException("جدول الزامی dbo." + table + " پیدا نشد. نسخه دیتابیس باتیز را بررسی کنید."); }

        private static void RequireColumn(SqlConnection c, string table, string column) { if (!TreasurySqlGraph.ColumnExists(c, null, table, column)) throw new InvalidOperationException("ستون الزامی dbo." + table + "." + column + " پیدا نشد."); }

        /// <summary>
        /// OrderPlanning spans three master tables; Production, AggregateProduction and PinpProduct
        /// have one each, and any other kind falls through to PreProduction. Every config requires
        /// the same year.
        /// </summary>
        internal static IEnumerable<OperationConfig> GetOperationConfigs(ProductionOperationKind kind)
        {
            // All three planning tables filter by the first four characters of their date and have
            // no year column.
            if (kind == ProductionOperationKind.OrderPlanning) return new[] { new OperationConfig(kind, "ProductionOrder", "GProductionOrderId", "OrderNo", "OrderDate", null, true, false, true, new[] { "OrderDescription" }, new[] { new ChildSpec("ProductionOrderDetail", "GProductionOrderId") }), new OperationConfig(kind, "ProductionOrderPriority", "GProductionOrderPriorityID", "ProductionOrderPriorityNo", "ProductionOrderPriorityDate", null, true, false, true, new[] { "PriorityDesc" }, new[] { new ChildSpec("ProductionOrderPriorityDetail", "GProductionOrderPriorityID") }), new OperationConfig(kind, "IndEstimatePlanning", "GEstimatePlanningID", "EstimatePlanningNo", "EstimatePlanningDate", null, true, false, true, new[] { "EstimatePlanningDesc" }, new[] { new ChildSpec("IndEstimatePlanningDetail", "GEstimatePlanningID") }) };
            // Production filters by its FinancialYear column when it exists, otherwise through the
            // date function.
            if (kind == ProductionOperationKind.Production) return new[] { new OperationConfig(kind, "Production", "GProductionId", "ProductionNo", "ProductionDate", "FinancialYear", false, true, true, new[] { "pDesc", "Atf" }, new[] { new ChildSpec("ProductionIngredients", "GProductionId"), new ChildSpec("ProductionLossProduct", "GProductionId"), new ChildSpec("ProductionOtherCost", "GProductionId"), new ChildSpec("ProductionService", "GProductionId"), new ChildSpec("ProductionQC", "GProductionID"), new ChildSpec("ProductionToCenterBase", "GProductionId"), new ChildSpec("ProductionToWorkStation", "GProductionId"), new ChildSpec("ProductionToOperator", "GProductionID"), new ChildSpec("ProductionKardex", "GProductionId") }) };
            if (kind == ProductionOperationKind.AggregateProduction) return new[] { new OperationConfig(kind, "IndAggregateProductionMaster", "GIndAggregateProductionMasterId", "IndAggregateProductionNo", "IndAggregateProductionDate", null, false, true, true, new string[0], new[] { new ChildSpec("IndAggregateProduction", "GIndAggregateProductionMasterId"), new ChildSpec("IndAggregateProductionIngredients", "GIndAggregateProductionMasterId"), new ChildSpec("IndAggregateProductionLossProduct", "GIndAggregateProductionMasterId") }) };
            // PinpProduct has both a year column and text dates; the year column takes precedence.
            if (kind == ProductionOperationKind.PinpProduct) return new[] { new OperationConfig(kind, "PinpProduct", "GPinpProductID", "PinpProductNo", "PinpProductDate", "FinancialYear", true, false, true, new[] { "pDesc", "AtfNo" }, new[] { new ChildSpec("PinpProductDetail", "GPinpProductID"), new ChildSpec("PinpProductIng", "GPinpProductID") }) };
            // PreProduction has no number column, so it keeps the source number and shows its GUID
            // in lists.
            return new[] { new OperationConfig(kind, "PreProduction", "GPreProductionId", null, "PreProductionDate", null, false, true, true, new[] { "Description" }, new[] { new ChildSpec("PreProductionIngredients", "GPreProductionId"), new ChildSpec("PreProductionLoss", "GPreProductionId") }) };
        }
    }
}
