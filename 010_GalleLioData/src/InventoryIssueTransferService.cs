/*
 * Copies selected inventory issue documents from a source SQL Server database into a destination
 * database under new numbers. Each copied document includes its tblOrderStock header, item rows,
 * TakmilDetail, SanadKala, Serial and KalaSerial rows, and any linked tblSanad/tblSanadrad
 * accounting document. LoadComparison reads issue summaries from both sides and marks which source
 * issues already exist in the destination by GUID. TransferSelected reads every needed source row
 * on one connection, copies referenced master data through other services, checks destination
 * lookups and columns, and then writes all documents inside one serializable transaction. Rows are
 * copied generically: destination column metadata from sys.columns decides which columns are
 * written, and per-table override dictionaries replace numbering, year and company values.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using System.Linq;
using GalleLio.Core;

namespace GalleLio.Data
{
    /// <summary>
    /// Copies stock issue/transfer documents, with or without accounting documents, as independent documents.
    /// It never decrements, deletes or rewrites source stock/accounting documents.
    /// </summary>
    public sealed class InventoryIssueTransferService
    {
        /// <summary>
        /// OperKind value used both to pick the SanadKala and Serial rows that belong to an issue
        /// and to stamp their copies; ReadIssues repeats the same literal inside its SQL for the
        /// HasSerial flag.
        /// </summary>
        private const int IssueOperKind = 134;
        /// <summary>
        /// OrderKindCode that this service refuses: ReadIssues filters it out of the listings and
        /// TransferSelected throws if a selected header carries it.
        /// </summary>
        private const int SaleIssueKindCode = 1;
        /// <summary>
        /// Helper services are created per instance. connectionService turns each ConnectionProfile
        /// into a connection string, and the other three are used only by EnsureBaseDependencies to
        /// copy accounts, detail groups, sub-details, warehouses and Kala before any document is
        /// written.
        /// </summary>
        private readonly SqlServerConnectionService connectionService = new SqlServerConnectionService();
        private readonly InventoryMasterDataService inventoryMasterDataService = new InventoryMasterDataService();
        private readonly AccountingCodingTransferService codingTransferService = new AccountingCodingTransferService();
        private readonly AccountingMasterDataService accountingMasterDataService = new AccountingMasterDataService();

        /// <summary>
        /// Builds the lists shown before a transfer. A source row is marked ExistsInDestination
        /// when its GOrderStockID appears anywhere in the destination tblOrderStock, in any
        /// financial year, because ReadAllIssueIds does not filter by year. All other source rows
        /// are ReadyToTransfer, and every destination row is ExistsInDestination.
        /// </summary>
        public InventoryIssueComparisonResult LoadComparison(ConnectionProfile sourceProfile, ConnectionProfile destinationProfile, int sourceFinancialYear, int destinationFinancialYear)
        {
            ValidateProfiles(sourceProfile, destinationProfile);
            ValidateFinancialYear(sourceFinancialYear, "مبدأ");
            ValidateFinancialYear(destinationFinancialYear, "مقصد");
            var source = ReadIssues(sourceProfile, sourceFinancialYear);
            var destination = ReadIssues(destinationProfile, destinationFinancialYear);
            var destinationIds = new HashSet<Guid>(ReadAllIssueIds(destinationProfile));
            foreach (var row in source) row.ComparisonStatus = destinationIds.Contains(row.GOrderStockId) ? InventoryIssueComparisonStatus.ExistsInDestination : InventoryIssueComparisonStatus.ReadyToTransfer;
            foreach (var row in destination) row.ComparisonStatus = InventoryIssueComparisonStatus.ExistsInDestination;
            var r = new InventoryIssueComparisonResult();
            // Sorts by the date string, then by the numeric value of the issue number, then by the
            // raw number text. ParseLong maps non-numeric numbers to long.MaxValue, so on one date
            // '9' precedes '10' and a value like 'A1' comes after all numeric ones.
            r.SourceItems.AddRange(source.OrderBy(x => x.OrderStockDate, StringComparer.CurrentCultureIgnoreCase).ThenBy(x => ParseLong(x.OrderStockNo)).ThenBy(x => x.OrderStockNo, StringComparer.CurrentCultureIgnoreCase));
            r.DestinationItems.AddRange(destination.OrderBy(x => x.OrderStockDate, StringComparer.CurrentCultureIgnoreCase).ThenBy(x => ParseLong(x.OrderStockNo)).ThenBy(x => x.OrderStockNo, StringComparer.CurrentCultureIgnoreCase));
            return r;
        }

        /// <summary>
        /// Copies the chosen issues into the destination year in a fixed order: validate inputs,
        /// read and check every source row, copy master-data dependencies, validate destination
        /// lookups, then insert all documents in one serializable transaction. Issues whose GUID
        /// already exists in the destination are counted in AlreadyExistingCount and skipped, not
        /// updated.
        /// </summary>
        public InventoryIssueTransferResult TransferSelected(ConnectionProfile sourceProfile, ConnectionProfile destinationProfile, IEnumerable<Guid> selectedIssueIds, int sourceFinancialYear, int destinationFinancialYear, int destinationCompanyId, Guid? destinationGlobalCompanyId)
        {
            ValidateProfiles(sourceProfile, destinationProfile);
            ValidateFinancialYear(sourceFinancialYear, "مبدأ");
            ValidateFinancialYear(destinationFinancialYear, "مقصد");
            // Empty GUIDs and duplicates are removed here, so the row-count checks below can
            // compare against ids.Count exactly.
            var ids = NormalizeIds(selectedIssueIds);

            // Source extraction is limited to the exact stock order headers selected by the user.
            DataTable masters, items, takmilHeaders, takmilItems, sanadKala, serials, kalaSerials, sanads, accountingRows;
            // All source reads happen on this one connection, which is closed before anything is
            // written; the DataTables filled inside it are the only source data used afterwards.
            string sourceConn = connectionService.BuildConnectionString(sourceProfile);
            using (var source = new SqlConnection(sourceConn))
            {
                source.Open();
                EnsureTable(source, "tblOrderStock");
                EnsureTable(source, "tblOrderStockItems");

                // Headers must match both the selected GUID and the source financial year. A
                // single missing or out-of-year id makes the count differ and aborts before
                // anything is copied; for example, three selected ids with one from another year
                // yield two rows and throw.
                masters = ReadSelectedRows(source, "tblOrderStock", "GOrderStockID", ids, "FinancialYear", sourceFinancialYear);
                if (masters.Rows.Count != ids.Count) throw new InvalidOperationException("یک یا چند حواله انتخاب‌شده در مبدأ وجود ندارد یا مربوط به سال مالی انتخاب‌شده نیست. اطلاعات را بازخوانی کنید.");
                // Each header needs a non-null OrderKindCode, and the sale kind is refused. Both
                // checks throw rather than skip, so one bad selection stops the whole batch.
                foreach (DataRow header in masters.Rows)
                {
                    if (!header.Table.Columns.Contains("OrderKindCode") || header["OrderKindCode"] == DBNull.Value)
                        throw new InvalidOperationException("نوع حواله (OrderKindCode) برای یکی از حواله‌های انتخاب‌شده مشخص نیست. انتقال متوقف شد.");
                    int orderKindCode = GetInt(header, "OrderKindCode");
                    if (orderKindCode == SaleIssueKindCode)
                        throw new InvalidOperationException("حواله فروش (OrderKindCode = 1) از مسیر حواله انبار قابل انتقال نیست و باید همراه فاکتور فروش منتقل شود.");
                }
                items = ReadSelectedRows(source, "tblOrderStockItems", "GOrderStockID", ids);
                // TakmilDetail rows link through GOperID at two levels: to the issue header id
                // here, and to each item's GOrderStockItemsID on the lines below. Both sets come
                // from the same optional table, which yields an empty DataTable when the source
                // does not have it.
                takmilHeaders = ReadOptionalSelectedRows(source, "TakmilDetail", "GOperID", ids);
                var itemIds = CollectGuids(items, "GOrderStockItemsID");
                takmilItems = itemIds.Count == 0 ? new DataTable("TakmilDetail") : ReadOptionalSelectedRows(source, "TakmilDetail", "GOperID", itemIds.ToList());
                // SanadKala and Serial rows are restricted to OperKind = IssueOperKind, so rows of
                // other operation kinds that share the same GOperID are not read.
                sanadKala = ReadOptionalSelectedRows(source, "SanadKala", "GOperID", ids, "OperKind", IssueOperKind);
                serials = ReadOptionalSelectedRows(source, "Serial", "GOperID", ids, "OperKind", IssueOperKind);
                var kalaSerialIds = CollectGuids(serials, "GKalaSerialID");
                // KalaSerial is required rather than optional once any serial references it. The
                // count check below passes only when each referenced GKalaSerialID yields exactly
                // one source row.
                kalaSerials = kalaSerialIds.Count == 0 ? new DataTable("KalaSerial") : ReadSelectedRows(source, "KalaSerial", "GKalaSerialID", kalaSerialIds.ToList());
                // Every non-empty serial link must resolve in the source KalaSerial table.
                if (kalaSerialIds.Count > 0 && kalaSerials.Rows.Count != kalaSerialIds.Count)
                    throw new InvalidOperationException("حداقل یک سریال حواله به GKalaSerialID اشاره می‌کند که در KalaSerial مبدأ پیدا نشد.");

                // Accounting documents come only from the GSanadID values on the selected headers.
                // When no header has one, empty tables stand in so the later code paths stay
                // uniform.
                var accountingIds = CollectGuids(masters, "GSanadID");
                sanads = accountingIds.Count == 0 ? new DataTable("tblSanad") : ReadSelectedRows(source, "tblSanad", "GSanadID", accountingIds.ToList());
                if (accountingIds.Count > 0 && sanads.Rows.Count != accountingIds.Count)
                    throw new InvalidOperationException("حداقل یک حواله دارای GSanadID است ولی سند مربوط در tblSanad مبدأ پیدا نشد. انتقال متوقف شد.");
                accountingRows = accountingIds.Count == 0 ? new DataTable("tblSanadrad") : ReadSelectedRows(source, "tblSanadrad", "GSanadID", accountingIds.ToList());
            }

            // RequestedCount reflects the distinct non-empty ids, not the raw selection size.
            var result = new InventoryIssueTransferResult { RequestedCount = ids.Count };

            // Dependencies are copied before any destination document is inserted.
            EnsureBaseDependencies(sourceProfile, destinationProfile, masters, items, accountingRows, destinationCompanyId, destinationGlobalCompanyId, result);

            // EnsureBaseDependencies runs before this connection and its transaction exist, so
            // whatever it writes to the destination stays even if the document transaction below
            // rolls back.
            string destinationConn = connectionService.BuildConnectionString(destinationProfile);
            using (var destination = new SqlConnection(destinationConn))
            {
                destination.Open();
                EnsureTable(destination, "tblOrderStock");
                EnsureTable(destination, "tblOrderStockItems");
                // These lookup checks only read, and they run on the open connection before
                // BeginTransaction. They stop the transfer if an order kind, secondary unit,
                // attribute detail or serial Kala is missing from the destination.
                ValidateReferenceLookups(destination, masters, items, kalaSerials);

                // Serializable isolation holds the range locks taken by the number reads and
                // existence probes until commit, so concurrent inserts into the same ranges wait
                // for this transaction.
                using (var tx = destination.BeginTransaction(IsolationLevel.Serializable))
                {
                    try
                    {
                        // The next issue number is read once and then incremented locally for each
                        // inserted issue, and skipped issues do not consume a number. For example,
                        // if 57 is returned and the second of three issues already exists, the two
                        // inserted issues get 000057 and 000058.
                        long nextIssue = GetNextOperationNumber(destination, tx, "tblOrderStock", "OrderStockNo", destinationFinancialYear);
                        string destinationAccountDocumentColumn = null;
                        string sourceAccountDocumentColumn = null;
                        long nextAccountingDocument = 0;
                        // Accounting setup is done only when at least one linked tblSanad row was
                        // read. The document-serial column may be named SanadMosalsal or
                        // MosalsalNo on either side, and the two sides are resolved separately, so
                        // a value can move between differently named columns.
                        if (sanads.Rows.Count > 0)
                        {
                            EnsureTable(destination, "tblSanad", tx);
                            EnsureTable(destination, "tblSanadrad", tx);
                            destinationAccountDocumentColumn = FindFirstColumn(ReadTableColumns(destination, tx, "tblSanad").Select(x => x.Name), "SanadMosalsal", "MosalsalNo");
                            if (string.IsNullOrWhiteSpace(destinationAccountDocumentColumn)) throw new InvalidOperationException("ستون SanadMosalsal/MosalsalNo در tblSanad مقصد پیدا نشد.");
                            sourceAccountDocumentColumn = FindFirstColumn(sanads.Columns.Cast<DataColumn>().Select(x => x.ColumnName), "SanadMosalsal", "MosalsalNo");
                            if (string.IsNullOrWhiteSpace(sourceAccountDocumentColumn)) throw new InvalidOperationException("ستون SanadMosalsal/MosalsalNo در tblSanad مبدأ پیدا نشد.");
                            // SanadNo is numbered per destination financial year, like the issue
                            // numbers, and is incremented locally per inserted document.
                            nextAccountingDocument = GetNextOperationNumber(destination, tx, "tblSanad", "SanadNo", destinationFinancialYear);
                        }

                        var stockColumns = ReadTableColumns(destination, tx, "tblOrderStock");
                        var itemColumns = ReadTableColumns(destination, tx, "tblOrderStockItems");
                        // Optional tables are looked up only when the source actually has rows for
                        // them. Otherwise the column list stays null, which InsertChildren treats
                        // as nothing to insert and the optional validation skips; when rows exist
                        // but the table is missing, RequireOptionalTableColumns throws.
                        var takmilColumns = takmilHeaders.Rows.Count + takmilItems.Rows.Count > 0 ? RequireOptionalTableColumns(destination, tx, "TakmilDetail") : null;
                        var sanadKalaColumns = sanadKala.Rows.Count > 0 ? RequireOptionalTableColumns(destination, tx, "SanadKala") : null;
                        var serialColumns = serials.Rows.Count > 0 ? RequireOptionalTableColumns(destination, tx, "Serial") : null;
                        var kalaSerialColumns = kalaSerials.Rows.Count > 0 ? RequireOptionalTableColumns(destination, tx, "KalaSerial") : null;
                        var accountingColumns = sanads.Rows.Count > 0 ? ReadTableColumns(destination, tx, "tblSanad") : null;
                        var accountingDetailColumns = accountingRows.Rows.Count > 0 ? ReadTableColumns(destination, tx, "tblSanadrad") : null;
                        // Every NOT NULL, non-defaulted, non-generated destination column must be
                        // fed by a same-named source column, an override or a company column. The
                        // names listed here are the overrides applied at insert time, and the
                        // checks run before the first insert so a schema mismatch fails early.
                        ValidateDestinationColumns("tblOrderStock", stockColumns, masters.Columns, destinationGlobalCompanyId, "OrderStockNo", "FinancialYear", "SentStatusCode");
                        ValidateDestinationColumns("tblOrderStockItems", itemColumns, items.Columns, destinationGlobalCompanyId);
                        ValidateOptionalDestinationColumns("TakmilDetail", takmilColumns, takmilHeaders, destinationGlobalCompanyId);
                        ValidateOptionalDestinationColumns("TakmilDetail", takmilColumns, takmilItems, destinationGlobalCompanyId);
                        ValidateOptionalDestinationColumns("SanadKala", sanadKalaColumns, sanadKala, destinationGlobalCompanyId, "FinancialYear", "OperKind");
                        ValidateOptionalDestinationColumns("Serial", serialColumns, serials, destinationGlobalCompanyId, "FinancialYear", "OperKind");
                        ValidateOptionalDestinationColumns("KalaSerial", kalaSerialColumns, kalaSerials, destinationGlobalCompanyId);
                        // Missing KalaSerial rows are inserted inside the same transaction, before
                        // any Serial row that points to them.
                        EnsureKalaSerialDependencies(destination, tx, kalaSerials, kalaSerialColumns, destinationCompanyId, destinationGlobalCompanyId, result);

                        // Indexes source accounting headers by GSanadID, keeping the first row
                        // when a GUID occurs twice, and groups detail rows by their parent
                        // document.
                        var sanadById = sanads.Rows.Cast<DataRow>().Where(x => GetGuid(x, "GSanadID") != Guid.Empty).GroupBy(x => GetGuid(x, "GSanadID")).ToDictionary(x => x.Key, x => x.First());
                        var accountingRowsBySanad = GroupRows(accountingRows, "GSanadID");

                        // Issues are inserted in date then numeric-number order, so the new
                        // sequential numbers follow the source order.
                        foreach (var header in masters.Rows.Cast<DataRow>().OrderBy(x => GetString(x, "OrderStockDate"), StringComparer.CurrentCultureIgnoreCase).ThenBy(x => ParseLong(GetString(x, "OrderStockNo"))))
                        {
                            var sourceId = GetGuid(header, "GOrderStockID");
                            // Existence is checked by GUID inside the transaction. An existing
                            // issue is left as is and counted, and its child rows are not written.
                            if (RecordExists(destination, tx, "tblOrderStock", "GOrderStockID", sourceId)) { result.AlreadyExistingCount++; continue; }

                            var newIssueNo = FormatSixDigit(nextIssue++);
                            var sourceAccountId = GetGuid(header, "GSanadID");
                            // The linked accounting document is copied only if the header has a
                            // GSanadID, the document was read from the source, and the destination
                            // does not already have it. When two selected issues share one
                            // GSanadID, the first inserts it and the second finds it through
                            // RecordExists in the same transaction, so it is written once.
                            if (sourceAccountId != Guid.Empty && sanadById.ContainsKey(sourceAccountId) && !RecordExists(destination, tx, "tblSanad", "GSanadID", sourceAccountId))
                            {
                                var sourceSanad = sanadById[sourceAccountId];
                                // The copy gets a new SanadNo, keeps the source document-serial
                                // value under the destination's column name, and moves to the
                                // destination year. Every other column, including GSanadID, comes
                                // from the source row.
                                var sanadOverrides = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase)
                                {
                                    { "SanadNo", FormatSixDigit(nextAccountingDocument++) },
                                    { destinationAccountDocumentColumn, sourceSanad[sourceAccountDocumentColumn] },
                                    { "FinancialYear", destinationFinancialYear }
                                };
                                InsertGenericRow(destination, tx, "tblSanad", sourceSanad, BuildWriteColumns(accountingColumns, sanads.Columns, destinationGlobalCompanyId, sanadOverrides.Keys), destinationCompanyId, destinationGlobalCompanyId, sanadOverrides);
                                result.InsertedAccountingDocumentCount += 1;
                                if (accountingRowsBySanad.TryGetValue(sourceAccountId, out var detailRows))
                                {
                                    foreach (var detail in detailRows)
                                    {
                                        // Detail rows are copied without overrides, so they keep
                                        // their source GSanadID and link to the document just
                                        // inserted.
                                        InsertGenericRow(destination, tx, "tblSanadrad", detail, BuildWriteColumns(accountingDetailColumns, accountingRows.Columns, destinationGlobalCompanyId, new string[0]), destinationCompanyId, destinationGlobalCompanyId, null);
                                        result.InsertedAccountingDetailRowCount += 1;
                                    }
                                }
                            }

                            // The header keeps its GOrderStockID and gets the new number and year,
                            // while SentStatusCode is cleared to NULL on the copy.
                            var orderOverrides = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase) { { "OrderStockNo", newIssueNo }, { "FinancialYear", destinationFinancialYear }, { "SentStatusCode", DBNull.Value } };
                            // GOrderKindCode is replaced by the destination's own GUID for the
                            // same integer OrderKindCode when StockOrderKind provides one and the
                            // destination header has that column. Otherwise the source value is
                            // written unchanged.
                            var destinationOrderKindGuid = GetDestinationOrderKindGuid(destination, tx, GetInt(header, "OrderKindCode"));
                            if (destinationOrderKindGuid != Guid.Empty && stockColumns.Any(c => string.Equals(c.Name, "GOrderKindCode", StringComparison.OrdinalIgnoreCase))) orderOverrides["GOrderKindCode"] = destinationOrderKindGuid;
                            InsertGenericRow(destination, tx, "tblOrderStock", header, BuildWriteColumns(stockColumns, masters.Columns, destinationGlobalCompanyId, orderOverrides.Keys), destinationCompanyId, destinationGlobalCompanyId, orderOverrides);
                            // Items are materialised once because they are both inserted and then
                            // walked to find their item-level TakmilDetail rows.
                            var itemParents = RowsFor(items, "GOrderStockID", sourceId).ToList();
                            result.InsertedItemRowCount += InsertChildren(destination, tx, "tblOrderStockItems", itemColumns, itemParents, destinationCompanyId, destinationGlobalCompanyId, null);
                            result.InsertedTakmilHeaderRowCount += InsertChildren(destination, tx, "TakmilDetail", takmilColumns, RowsFor(takmilHeaders, "GOperID", sourceId), destinationCompanyId, destinationGlobalCompanyId, null);
                            foreach (var item in itemParents)
                            {
                                var sourceItemId = GetGuid(item, "GOrderStockItemsID");
                                result.InsertedTakmilDetailRowCount += InsertChildren(destination, tx, "TakmilDetail", takmilColumns, RowsFor(takmilItems, "GOperID", sourceItemId), destinationCompanyId, destinationGlobalCompanyId, null);
                            }
                            // SanadKala copies are stamped with the destination year,
                            // IssueOperKind and the new issue number as OperNo. Serial copies get
                            // the year and OperKind but keep their source OperNo column, if any.
                            result.InsertedSanadKalaRowCount += InsertChildren(destination, tx, "SanadKala", sanadKalaColumns, RowsFor(sanadKala, "GOperID", sourceId), destinationCompanyId, destinationGlobalCompanyId, new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase) { { "FinancialYear", destinationFinancialYear }, { "OperKind", IssueOperKind }, { "OperNo", newIssueNo } });
                            result.InsertedSerialRowCount += InsertChildren(destination, tx, "Serial", serialColumns, RowsFor(serials, "GOperID", sourceId), destinationCompanyId, destinationGlobalCompanyId, new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase) { { "FinancialYear", destinationFinancialYear }, { "OperKind", IssueOperKind } });

                            result.InsertedCount++;
                            // NewOrderNumbers lists only the numbers actually used, in insertion
                            // order.
                            result.NewOrderNumbers.Add(newIssueNo);
                        }
                        // Commit happens once, after all issues. Any exception, including a
                        // validation throw inside the loop, reaches the catch, which attempts a
                        // rollback, ignores a failing rollback and rethrows the original
                        // exception.
                        tx.Commit();
                    }
                    catch { try { tx.Rollback(); } catch {} throw; }
                }
            }

            return result;
        }

        /// <summary>
        /// Copies the master data that the selected documents reference into the destination
        /// through other services, in this order: accounts, detail groups with sub-details,
        /// warehouses, then Kala. The account and sub-detail sets also include IDs taken from the
        /// source warehouse and customer rows read here, so those references are handled before the
        /// warehouses themselves are copied. Any referenced ID missing in the source throws.
        /// </summary>
        private void EnsureBaseDependencies(ConnectionProfile sourceProfile, ConnectionProfile destinationProfile, DataTable masters, DataTable items, DataTable accountingDetails, int destinationCompanyId, Guid? destinationGlobalCompanyId, InventoryIssueTransferResult result)
        {
            // Warehouse IDs are gathered from both the headers and the item rows into one set.
            var warehouseIds = CollectGuids(masters, "GInvID");
            AddGuids(warehouseIds, items, "GInvId");
            var kalaIds = CollectGuids(items, "GKalaID");
            // Warehouse rows are read from the source only to harvest their customer, account and
            // sub-detail IDs; customer rows are read only for their GSubDetailID.
            var warehouses = ReadRowsForDependencies(sourceProfile, "tblInv", "GInvID", warehouseIds);
            var customerIds = CollectGuids(warehouses, "GCustomerID");
            var customers = ReadRowsForDependencies(sourceProfile, "tblCustomer", "GCustomerID", customerIds);

            var accountIds = new HashSet<Guid>();
            AddGuids(accountIds, masters, "GInvAccId");
            AddGuids(accountIds, masters, "GReturnBuyAccID");
            AddGuids(accountIds, items, "GAccID");
            AddGuids(accountIds, accountingDetails, "GAccID");
            AddGuids(accountIds, warehouses, "GAccID");
            AddGuids(accountIds, warehouses, "GKasrAccID");
            if (accountIds.Count > 0)
            {
                var plan = codingTransferService.PrepareTransfer(sourceProfile, destinationProfile, accountIds);
                // A conflict in the coding plan aborts the transfer, showing at most 12 conflict
                // messages, one per line.
                if (plan.HasConflicts) throw new InvalidOperationException("تعارض در کدینگ موردنیاز حواله:\r\n- " + string.Join("\r\n- ", plan.ConflictMessages.Take(12)));
                // Only missing accounts are transferred; inserted and updated counts both add to
                // DependencyCodingCount.
                var coding = codingTransferService.TransferMissingOnly(sourceProfile, destinationProfile, accountIds, destinationCompanyId, destinationGlobalCompanyId);
                result.DependencyCodingCount += coding.InsertedCount + coding.UpdatedCount;
            }

            var subDetailIds = new HashSet<Guid>();
            AddGuids(subDetailIds, masters, "GTafzilID");
            AddGuids(subDetailIds, masters, "GTafzilID5");
            AddGuids(subDetailIds, masters, "GTafzilID6");
            AddGuids(subDetailIds, masters, "GInvTafzil4ID");
            AddGuids(subDetailIds, masters, "GInvTafzil5ID");
            AddGuids(subDetailIds, masters, "GInvTafzil6ID");
            AddGuids(subDetailIds, items, "GSubDetailID");
            AddGuids(subDetailIds, items, "GSubDetailID5");
            AddGuids(subDetailIds, items, "GSubDetailID6");
            AddGuids(subDetailIds, accountingDetails, "GSubDetailID");
            AddGuids(subDetailIds, accountingDetails, "GSubDetailID5");
            AddGuids(subDetailIds, accountingDetails, "GSubDetailID6");
            AddGuids(subDetailIds, warehouses, "GTafzilID");
            AddGuids(subDetailIds, warehouses, "GTafzilID5");
            AddGuids(subDetailIds, warehouses, "GTafzilID6");
            AddGuids(subDetailIds, warehouses, "GKasrTafzilID");
            AddGuids(subDetailIds, warehouses, "GKasrTafzilID5");
            AddGuids(subDetailIds, warehouses, "GKasrTafzilID6");
            AddGuids(subDetailIds, customers, "GSubDetailID");
            if (subDetailIds.Count > 0)
            {
                // Each sub-detail is looked up to find its group (GDetailID), and any ID absent
                // from tblSubDetailGroup throws. FirstOrDefault returns Guid.Empty when all are
                // found, which cannot clash with a real entry because AddGuids never adds
                // Guid.Empty.
                var groups = ReadSubDetailGroups(sourceProfile, subDetailIds);
                var found = new HashSet<Guid>(groups.SelectMany(x => x.Value));
                var missingSubDetail = subDetailIds.FirstOrDefault(x => !found.Contains(x));
                if (missingSubDetail != Guid.Empty)
                    throw new InvalidOperationException("تفصیلی مورد استفاده در حواله/انبار با GUID «" + missingSubDetail + "» در tblSubDetailGroup مبدأ پیدا نشد.");
                // Groups are transferred before their sub-details. A sub-detail whose GDetailID is
                // NULL lands under Guid.Empty, counts as found above, but is skipped by both
                // transfers.
                var groupIds = groups.Keys.Where(x => x != Guid.Empty).ToList();
                if (groupIds.Count > 0) accountingMasterDataService.TransferDetailGroups(sourceProfile, destinationProfile, groupIds, destinationCompanyId, destinationGlobalCompanyId);
                foreach (var group in groups)
                {
                    if (group.Key == Guid.Empty || group.Value.Count == 0) continue;
                    var subDetails = accountingMasterDataService.TransferSubDetails(sourceProfile, destinationProfile, group.Key, group.Value, destinationCompanyId, destinationGlobalCompanyId);
                    result.DependencySubDetailCount += subDetails.InsertedCount + subDetails.UpdatedCount;
                }
            }

            // Warehouses are checked against the service's source list: an ID not among
            // SourceItems throws. Only warehouses whose status is not ExistsSame are copied, so
            // identical destination rows are left alone.
            var warehouseComparison = inventoryMasterDataService.LoadComparison(sourceProfile, destinationProfile, InventoryMasterKind.Warehouse);
            var availableWarehouse = new HashSet<Guid>(warehouseComparison.SourceItems.Select(x => x.GlobalId));
            var missingWarehouse = warehouseIds.FirstOrDefault(x => !availableWarehouse.Contains(x));
            if (missingWarehouse != Guid.Empty)
                throw new InvalidOperationException("انبار مورد استفاده در حواله با GUID «" + missingWarehouse + "» در tblInv مبدأ پیدا نشد.");
            var warehousesToCopy = warehouseComparison.SourceItems.Where(x => warehouseIds.Contains(x.GlobalId) && x.ComparisonStatus != MasterDataComparisonStatus.ExistsSame).Select(x => x.GlobalId).Distinct().ToList();
            if (warehousesToCopy.Count > 0)
            {
                var warehouseResult = inventoryMasterDataService.TransferSelected(sourceProfile, destinationProfile, InventoryMasterKind.Warehouse, warehousesToCopy, destinationCompanyId, destinationGlobalCompanyId);
                result.DependencyWarehouseCount += warehouseResult.InsertedCount + warehouseResult.UpdatedCount;
            }

            // Kala IDs come only from the item rows and follow the same check-then-copy rule as
            // warehouses.
            var kalaComparison = inventoryMasterDataService.LoadComparison(sourceProfile, destinationProfile, InventoryMasterKind.Kala);
            var availableKala = new HashSet<Guid>(kalaComparison.SourceItems.Select(x => x.GlobalId));
            var missingKala = kalaIds.FirstOrDefault(x => !availableKala.Contains(x));
            if (missingKala != Guid.Empty)
                throw new InvalidOperationException("کالای مورد استفاده در حواله با GUID «" + missingKala + "» در tblKala مبدأ پیدا نشد.");
            var kalaToCopy = kalaComparison.SourceItems.Where(x => kalaIds.Contains(x.GlobalId) && x.ComparisonStatus != MasterDataComparisonStatus.ExistsSame).Select(x => x.GlobalId).Distinct().ToList();
            if (kalaToCopy.Count > 0)
            {
                var kalaResult = inventoryMasterDataService.TransferSelected(sourceProfile, destinationProfile, InventoryMasterKind.Kala, kalaToCopy, destinationCompanyId, destinationGlobalCompanyId);
                result.DependencyKalaCount += kalaResult.InsertedCount + kalaResult.UpdatedCount;
            }
        }

        /// <summary>
        /// Returns Guid.Empty when the code is not positive, when the destination has no
        /// StockOrderKind table, when neither GOrderKindCode nor GOrderKindID exists there, or when
        /// no row matches. The caller treats Guid.Empty as keeping the source value.
        /// </summary>
        private static Guid GetDestinationOrderKindGuid(SqlConnection destination, SqlTransaction transaction, int orderKindCode)
        {
            if (orderKindCode <= 0 || !TableExists(destination, transaction, "StockOrderKind")) return Guid.Empty;
            var cols = ReadTableColumns(destination, transaction, "StockOrderKind");
            var valueCol = FindFirstColumn(cols.Select(x => x.Name), "GOrderKindCode", "GOrderKindID");
            if (string.IsNullOrWhiteSpace(valueCol)) return Guid.Empty;
            using (var c = destination.CreateCommand())
            {
                c.Transaction = transaction;
                c.CommandText = "SELECT TOP 1 [" + EscapeIdentifier(valueCol) + "] FROM dbo.StockOrderKind WHERE OrderKindCode=@code";
                c.Parameters.Add("@code", SqlDbType.Int).Value = orderKindCode;
                // GetGuid maps a null scalar (no row) or DBNull to Guid.Empty.
                return GetGuid(c.ExecuteScalar());
            }
        }

        /// <summary>
        /// Each check is skipped when the source column or the destination table is absent, so only
        /// lookups that both sides carry are enforced.
        /// </summary>
        private static void ValidateReferenceLookups(SqlConnection destination, DataTable masters, DataTable items, DataTable kalaSerialDependencies)
        {
            ValidateIntReference(destination, masters, "OrderKindCode", "StockOrderKind", "OrderKindCode", "نوع حواله");
            ValidateGuidReferences(destination, items, "GKalaSecUnitID", "tblSecondaryUnits", "GSecUnitID", "واحد فرعی کالا");
            ValidateGuidReferences(destination, items, "GAttributeDetailID", "AttributeDetail", "GAttributeDetailID", "مقدار خصوصیت کالا");
            ValidateGuidReferences(destination, kalaSerialDependencies, "GKalaID", "tblKala", "GKalaID", "کالای سریال");
        }

        /// <summary>
        /// Checks every distinct non-null integer in sourceColumn against keyColumn, with one query
        /// per value, and throws on the first value the destination lacks.
        /// </summary>
        private static void ValidateIntReference(SqlConnection destination, DataTable rows, string sourceColumn, string table, string keyColumn, string title)
        {
            if (rows == null || !rows.Columns.Contains(sourceColumn) || !TableExists(destination, null, table)) return;
            var values = rows.Rows.Cast<DataRow>().Where(r => r[sourceColumn] != DBNull.Value).Select(r => Convert.ToInt32(r[sourceColumn], CultureInfo.InvariantCulture)).Distinct();
            foreach (var value in values)
            {
                using (var cmd = destination.CreateCommand())
                {
                    cmd.CommandText = $"SELECT TOP 1 1 FROM dbo.[{EscapeIdentifier(table)}] WHERE [{EscapeIdentifier(keyColumn)}]=@v";
                    cmd.Parameters.Add("@v", SqlDbType.Int).Value = value;
                    if (cmd.ExecuteScalar() == null)
                        throw new InvalidOperationException(title + " با کد «" + value + "» در مقصد وجود ندارد.");
                }
            }
        }

        /// <summary>
        /// GUID counterpart of ValidateIntReference. CollectGuids already drops NULL, empty and
        /// duplicate values, so each distinct reference is probed once.
        /// </summary>
        private static void ValidateGuidReferences(SqlConnection destination, DataTable rows, string sourceColumn, string table, string keyColumn, string title)
        {
            if (rows == null || !rows.Columns.Contains(sourceColumn) || !TableExists(destination, null, table)) return;
            foreach (var value in CollectGuids(rows, sourceColumn))
                if (!RecordExists(destination, null, table, keyColumn, value))
                    throw new InvalidOperationException(title + " با GUID «" + value + "» در مقصد وجود ندارد.");
        }

        /// <summary>
        /// Used for tables that are optional in the source but must exist in the destination once
        /// the source has rows for them.
        /// </summary>
        private static List<TableColumn> RequireOptionalTableColumns(SqlConnection connection, SqlTransaction transaction, string table)
        {
            if (!TableExists(connection, transaction, table))
                throw new InvalidOperationException("جدول dbo." + table + " برای وابستگی حواله در مبدأ داده دارد ولی در مقصد وجود ندارد.");
            return ReadTableColumns(connection, transaction, table);
        }

        /// <summary>
        /// Inserts the source KalaSerial rows that the destination lacks by GUID; rows with an
        /// empty or already present GUID are skipped. Before an insert, a non-blank SerialNo is
        /// compared against existing destination rows, and the same serial under a different GUID
        /// throws, so one serial number does not end up under two GUIDs.
        /// </summary>
        private static void EnsureKalaSerialDependencies(SqlConnection destination, SqlTransaction transaction, DataTable sourceRows, IList<TableColumn> destinationColumns, int destinationCompanyId, Guid? destinationGlobalCompanyId, InventoryIssueTransferResult result)
        {
            if (sourceRows == null || sourceRows.Rows.Count == 0) return;
            foreach (DataRow row in sourceRows.Rows)
            {
                var id = GetGuid(row, "GKalaSerialID");
                if (id == Guid.Empty) continue;
                if (RecordExists(destination, transaction, "KalaSerial", "GKalaSerialID", id)) continue;
                // SerialNo is trimmed on both sides of the comparison. A blank serial skips the
                // conflict check and is inserted directly.
                var serialNo = GetString(row, "SerialNo").Trim();
                if (serialNo.Length > 0)
                {
                    using (var check = destination.CreateCommand())
                    {
                        check.Transaction = transaction;
                        check.CommandText = "SELECT TOP 1 GKalaSerialID FROM dbo.KalaSerial WHERE LTRIM(RTRIM(SerialNo))=@s";
                        check.Parameters.Add("@s", SqlDbType.NVarChar, 50).Value = serialNo;
                        var existing = check.ExecuteScalar();
                        if (existing != null && existing != DBNull.Value && GetGuid(existing) != id)
                            throw new InvalidOperationException("تعارض سریال «" + serialNo + "»: در مقصد با GUID دیگری ثبت شده است.");
                    }
                }
                // The copy keeps its source GKalaSerialID, so the Serial rows inserted later still
                // point at it.
                InsertGenericRow(destination, transaction, "KalaSerial", row, BuildWriteColumns(destinationColumns, sourceRows.Columns, destinationGlobalCompanyId, new string[0]), destinationCompanyId, destinationGlobalCompanyId, null);
                result.InsertedKalaSerialDependencyCount++;
            }
        }

        /// <summary>
        /// Reads one summary row per issue of the given year, excluding rows with a NULL
        /// OrderKindCode and the sale kind. Joins supply warehouse, sub-detail and kind names, and
        /// OUTER APPLY sums the item count, total Quantityv1 and total Quantityv1 × UnitPrice, so
        /// an issue without items shows zeros.
        /// </summary>
        private List<InventoryIssueItem> ReadIssues(ConnectionProfile profile, int financialYear)
        {
            string conn = connectionService.BuildConnectionString(profile);
            using (var connection = new SqlConnection(conn))
            {
                connection.Open();
                EnsureTable(connection, "tblOrderStock");
                EnsureTable(connection, "tblOrderStockItems");
                // HasSerial uses an EXISTS test only when a Serial table exists; otherwise the
                // column is a constant 0, so the query still runs on databases without that table.
                string hasSerial = TableExists(connection, null, "Serial")
                    ? "CASE WHEN EXISTS(SELECT TOP 1 1 FROM dbo.Serial sr WHERE sr.GOperID=o.GOrderStockID AND sr.OperKind=134) THEN 1 ELSE 0 END"
                    : "CAST(0 AS bit)";
                string sql = @"
SELECT o.GOrderStockID,
       CONVERT(nvarchar(50),o.OrderStockNo) AS OrderStockNo,
       CONVERT(nvarchar(20),o.OrderStockDate) AS OrderStockDate,
       ISNULL(CONVERT(nvarchar(20),o.OrderStockTime),'') AS OrderStockTime,
       ISNULL(CONVERT(nvarchar(500),o.OrderStockDesc),'') AS OrderStockDesc,
       ISNULL(o.OrderKindCode,0) AS OrderKindCode,
       ISNULL(k.OrderKindName,'') AS OrderKindName,
       ISNULL(i.InvCode,'') AS InvCode,
       ISNULL(i.InvName,'') AS InvName,
       ISNULL(s.SubDetailCode,'') AS SubDetailCode,
       ISNULL(s.SubDetailName,'') AS SubDetailName,
       ISNULL(x.ItemCount,0) AS ItemCount,
       ISNULL(x.TotalQuantity,0) AS TotalQuantity,
       ISNULL(x.TotalAmount,0) AS TotalAmount,
       CASE WHEN ISNULL(o.GSanadID,'00000000-0000-0000-0000-000000000000')='00000000-0000-0000-0000-000000000000' THEN 0 ELSE 1 END AS HasAccountingDocument,
       " + hasSerial + @" AS HasSerial
FROM dbo.tblOrderStock o
LEFT JOIN dbo.tblInv i ON i.GInvID=o.GInvID
LEFT JOIN dbo.tblSubDetailGroup s ON s.GSubDetailID=o.GTafzilID
LEFT JOIN dbo.StockOrderKind k ON k.OrderKindCode=o.OrderKindCode
OUTER APPLY (
    SELECT COUNT_BIG(*) AS ItemCount,
           SUM(ISNULL(d.Quantityv1,0)) AS TotalQuantity,
           SUM(ISNULL(d.Quantityv1,0)*ISNULL(d.UnitPrice,0)) AS TotalAmount
    FROM dbo.tblOrderStockItems d WHERE d.GOrderStockID=o.GOrderStockID
) x
WHERE o.FinancialYear=@FinancialYear AND o.OrderKindCode IS NOT NULL AND o.OrderKindCode<>@SaleKind;";
                var rows = new List<InventoryIssueItem>();
                using (var command = new SqlCommand(sql, connection))
                {
                    command.CommandTimeout = 120;
                    command.Parameters.Add("@FinancialYear", SqlDbType.Int).Value = financialYear;
                    command.Parameters.Add("@SaleKind", SqlDbType.Int).Value = SaleIssueKindCode;
                    using (var r = command.ExecuteReader())
                        while (r.Read())
                        {
                            // Rows whose GOrderStockID is NULL or unparsable are dropped.
                            var id = GetGuid(r["GOrderStockID"]);
                            if (id == Guid.Empty) continue;
                            rows.Add(new InventoryIssueItem
                            {
                                GOrderStockId = id,
                                OrderStockNo = Convert.ToString(r["OrderStockNo"]),
                                OrderStockDate = Convert.ToString(r["OrderStockDate"]),
                                OrderStockTime = Convert.ToString(r["OrderStockTime"]),
                                OrderStockDesc = Convert.ToString(r["OrderStockDesc"]),
                                OrderKindCode = Convert.ToInt32(r["OrderKindCode"], CultureInfo.InvariantCulture),
                                OrderKindName = Convert.ToString(r["OrderKindName"]),
                                WarehouseCode = Convert.ToString(r["InvCode"]),
                                WarehouseName = Convert.ToString(r["InvName"]),
                                SubDetailCode = Convert.ToString(r["SubDetailCode"]),
                                SubDetailName = Convert.ToString(r["SubDetailName"]),
                                ItemCount = Convert.ToInt32(r["ItemCount"] == DBNull.Value ? 0L : r["ItemCount"], CultureInfo.InvariantCulture),
                                TotalQuantity = Convert.ToDecimal(r["TotalQuantity"] == DBNull.Value ? 0M : r["TotalQuantity"], CultureInfo.InvariantCulture),
                                TotalAmount = Convert.ToDecimal(r["TotalAmount"] == DBNull.Value ? 0M : r["TotalAmount"], CultureInfo.InvariantCulture),
                                HasAccountingDocument = Convert.ToBoolean(r["HasAccountingDocument"]),
                                HasSerial = Convert.ToBoolean(r["HasSerial"])
                            });
                        }
                }
                return rows;
            }
        }

        /// <summary>
        /// Returns every non-empty GOrderStockID in the table regardless of financial year;
        /// LoadComparison uses it to flag source issues already present.
        /// </summary>
        private List<Guid> ReadAllIssueIds(ConnectionProfile profile)
        {
            string conn = connectionService.BuildConnectionString(profile);
            var result = new List<Guid>();
            using (var connection = new SqlConnection(conn))
            {
                connection.Open();
                EnsureTable(connection, "tblOrderStock");
                using (var cmd = new SqlCommand("SELECT GOrderStockID FROM dbo.tblOrderStock", connection))
                using (var r = cmd.ExecuteReader())
                    while (r.Read())
                    {
                        var id = GetGuid(r[0]);
                        if (id != Guid.Empty) result.Add(id);
                    }
            }
            return result;
        }

        /// <summary>
        /// A missing column, a null row and DBNull all read as 0; for OrderKindCode that 0 makes
        /// GetDestinationOrderKindGuid return Guid.Empty.
        /// </summary>
        private static int GetInt(DataRow row, string column)
        {
            if (row == null || !row.Table.Columns.Contains(column) || row[column] == DBNull.Value) return 0;
            return Convert.ToInt32(row[column], CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Opens a short-lived source connection per call. A null or empty id set returns an empty,
        /// column-less DataTable, which AddGuids and CollectGuids treat as contributing nothing.
        /// </summary>
        private DataTable ReadRowsForDependencies(ConnectionProfile sourceProfile, string table, string idColumn, HashSet<Guid> ids)
        {
            if (ids == null || ids.Count == 0) return new DataTable(table);
            string conn = connectionService.BuildConnectionString(sourceProfile);
            using (var source = new SqlConnection(conn))
            {
                source.Open();
                return ReadSelectedRows(source, table, idColumn, ids.ToList());
            }
        }

        /// <summary>
        /// Maps each group GUID (GDetailID) to its distinct sub-detail GUIDs, querying in batches
        /// of 700 parameters. IDs not present in tblSubDetailGroup do not appear in the result,
        /// which the caller uses to detect missing ones.
        /// </summary>
        private Dictionary<Guid, List<Guid>> ReadSubDetailGroups(ConnectionProfile sourceProfile, IEnumerable<Guid> ids)
        {
            var result = new Dictionary<Guid, List<Guid>>();
            string conn = connectionService.BuildConnectionString(sourceProfile);
            using (var source = new SqlConnection(conn))
            {
                source.Open();
                EnsureTable(source, "tblSubDetailGroup");
                foreach (var batch in Batch(ids.ToList(), 700))
                {
                    using (var cmd = source.CreateCommand())
                    {
                        var names = AddGuidParameters(cmd, batch, "@s");
                        cmd.CommandText = "SELECT GSubDetailID, GDetailID FROM dbo.tblSubDetailGroup WHERE GSubDetailID IN (" + string.Join(",", names) + ")";
                        using (var r = cmd.ExecuteReader())
                            while (r.Read())
                            {
                                var id = GetGuid(r["GSubDetailID"]); var group = GetGuid(r["GDetailID"]);
                                if (!result.TryGetValue(group, out var list)) { list = new List<Guid>(); result[group] = list; }
                                if (id != Guid.Empty && !list.Contains(id)) list.Add(id);
                            }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Fills one DataTable with SELECT * rows whose idColumn is in ids. It issues one command
        /// per batch of 700 GUIDs and appends each batch to the same table, and optional integer
        /// filters add AND conditions. An empty id list runs no query and returns an empty table
        /// with no columns. Identifiers are bracket-escaped, and all values are passed as
        /// parameters.
        /// </summary>
        private static DataTable ReadSelectedRows(SqlConnection connection, string tableName, string idColumn, IList<Guid> ids, string filterColumn = null, int? filterValue = null, string secondFilterColumn = null, int? secondFilterValue = null)
        {
            EnsureTable(connection, tableName);
            var table = new DataTable(tableName);
            // Batches of 700 keep each command's parameter count, filters included, well below SQL
            // Server's limit of 2100 parameters per request.
            foreach (var batch in Batch(ids, 700))
                using (var command = connection.CreateCommand())
                {
                    var names = AddGuidParameters(command, batch, "@id");
                    var sql = "SELECT * FROM dbo.[" + EscapeIdentifier(tableName) + "] WHERE [" + EscapeIdentifier(idColumn) + "] IN (" + string.Join(",", names) + ")";
                    if (!string.IsNullOrWhiteSpace(filterColumn) && filterValue.HasValue)
                    {
                        sql += " AND [" + EscapeIdentifier(filterColumn) + "]= @filter";
                        command.Parameters.Add("@filter", SqlDbType.Int).Value = filterValue.Value;
                    }
                    if (!string.IsNullOrWhiteSpace(secondFilterColumn) && secondFilterValue.HasValue)
                    {
                        sql += " AND [" + EscapeIdentifier(secondFilterColumn) + "]= @filter2";
                        command.Parameters.Add("@filter2", SqlDbType.Int).Value = secondFilterValue.Value;
                    }
                    command.CommandText = sql;
                    command.CommandTimeout = 120;
                    using (var adapter = new SqlDataAdapter(command)) adapter.Fill(table);
                }
            return table;
        }

        /// <summary>
        /// A missing table yields an empty DataTable named after the table instead of throwing;
        /// only the first filter pair is passed on.
        /// </summary>
        private static DataTable ReadOptionalSelectedRows(SqlConnection connection, string tableName, string idColumn, IList<Guid> ids, string filterColumn = null, int? filterValue = null)
        {
            return TableExists(connection, null, tableName) ? ReadSelectedRows(connection, tableName, idColumn, ids, filterColumn, filterValue) : new DataTable(tableName);
        }

        /// <summary>
        /// Inserts every row with one write-column list, built from the first row's table. Returns
        /// 0 without writing when destinationColumns is null, which TransferSelected produces only
        /// when the source had no rows for that optional table.
        /// </summary>
        private static int InsertChildren(SqlConnection destination, SqlTransaction transaction, string tableName, IList<TableColumn> destinationColumns, IEnumerable<DataRow> rows, int destinationCompanyId, Guid? destinationGlobalCompanyId, IDictionary<string, object> overrides)
        {
            if (destinationColumns == null) return 0;
            var sourceRows = (rows ?? Enumerable.Empty<DataRow>()).ToList();
            if (sourceRows.Count == 0) return 0;
            var writeColumns = BuildWriteColumns(destinationColumns, sourceRows[0].Table.Columns, destinationGlobalCompanyId, overrides == null ? Enumerable.Empty<string>() : overrides.Keys);
            int count = 0;
            foreach (var row in sourceRows)
            {
                InsertGenericRow(destination, transaction, tableName, row, writeColumns, destinationCompanyId, destinationGlobalCompanyId, overrides);
                count++;
            }
            return count;
        }

        /// <summary>
        /// Filters by GUID each time the result is enumerated; a missing column or an empty table
        /// yields nothing.
        /// </summary>
        private static IEnumerable<DataRow> RowsFor(DataTable table, string column, Guid id)
        {
            if (table == null || table.Rows.Count == 0 || !table.Columns.Contains(column)) return Enumerable.Empty<DataRow>();
            return table.Rows.Cast<DataRow>().Where(x => GetGuid(x, column) == id);
        }

        /// <summary>
        /// Rows with an empty or missing key are left out of the grouping.
        /// </summary>
        private static Dictionary<Guid, List<DataRow>> GroupRows(DataTable table, string column)
        {
            var result = new Dictionary<Guid, List<DataRow>>();
            if (table == null || table.Rows.Count == 0 || !table.Columns.Contains(column)) return result;
            foreach (DataRow row in table.Rows)
            {
                var id = GetGuid(row, column);
                if (id == Guid.Empty) continue;
                if (!result.TryGetValue(id, out var list)) { list = new List<DataRow>(); result[id] = list; }
                list.Add(row);
            }
            return result;
        }

        /// <summary>
        /// Delegates to SqlServer2008Compatibility.GetNextInt64 with a FinancialYear filter and the
        /// caller's transaction, so the number is scoped to one year.
        /// </summary>
        private static long GetNextOperationNumber(SqlConnection connection, SqlTransaction transaction, string table, string column, int financialYear)
        {
            return SqlServer2008Compatibility.GetNextInt64(connection, transaction, table, column, "FinancialYear=@FinancialYear", new SqlParameter("@FinancialYear", SqlDbType.Int) { Value = financialYear });
        }

        private static long GetNextNumericColumn(SqlConnection connection, SqlTransaction transaction, string table, string column, int financialYear)
        {
            return SqlServer2008Compatibility.GetNextInt64(connection, transaction, table, column, "FinancialYear=@FinancialYear", new SqlParameter("@FinancialYear", SqlDbType.Int) { Value = financialYear });
        }

        /// <summary>
        /// Pads to six digits within 0..999999, so 57 becomes 000057. Larger or negative numbers
        /// are written unpadded, so 1234567 stays 1234567 and -3 stays -3.
        /// </summary>
        private static string FormatSixDigit(long number)
        {
            return number >= 0 && number <= 999999 ? number.ToString("D6", CultureInfo.InvariantCulture) : number.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Builds one parameterised INSERT. For each write column, the value comes first from
        /// overrides, then from destinationCompanyId for CompanyID, then from
        /// destinationGlobalCompanyId for GCompanyID when set, then from the same-named source
        /// column matched case-insensitively, and otherwise DBNull. A null override is also written
        /// as DBNull.
        /// </summary>
        private static void InsertGenericRow(SqlConnection connection, SqlTransaction transaction, string tableName, DataRow sourceRow, IList<TableColumn> writeColumns, int destinationCompanyId, Guid? destinationGlobalCompanyId, IDictionary<string, object> overrides)
        {
            using (var command = connection.CreateCommand())
            {
                command.Transaction = transaction;
                var columns = new List<string>(); var params_ = new List<string>();
                int i = 0;
                foreach (var c in writeColumns)
                {
                    // Parameter names are positional (@p0, @p1, ...) and pair with the column list
                    // in the same order.
                    var p = "@p" + (i++).ToString();
                    columns.Add("[" + EscapeIdentifier(c.Name) + "]"); params_.Add(p);
                    object value;
                    if (overrides != null && overrides.TryGetValue(c.Name, out value)) { }
                    else if (string.Equals(c.Name, "CompanyID", StringComparison.OrdinalIgnoreCase)) value = destinationCompanyId;
                    else if (string.Equals(c.Name, "GCompanyID", StringComparison.OrdinalIgnoreCase) && destinationGlobalCompanyId.HasValue) value = destinationGlobalCompanyId.Value;
                    else { var src = FindColumn(sourceRow.Table.Columns, c.Name); value = src == null ? DBNull.Value : sourceRow[src]; }
                    // The SqlDbType comes from the destination column type; types not listed in
                    // MapSqlType are sent as NVarChar.
                    var param = command.Parameters.Add(p, MapSqlType(c.TypeName)); param.Value = value ?? DBNull.Value;
                }
                command.CommandText = "INSERT INTO dbo.[" + EscapeIdentifier(tableName) + "] (" + string.Join(",", columns) + ") VALUES (" + string.Join(",", params_) + ")";
                command.CommandTimeout = 120;
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Chooses which destination columns to write. Identity, computed, generated, timestamp and
        /// rowversion columns are never written. The rest are written only when the source has a
        /// same-named column, an override names it, or it is a company column that can be filled;
        /// any other destination column takes its database default or NULL.
        /// </summary>
        private static List<TableColumn> BuildWriteColumns(IList<TableColumn> destinationColumns, DataColumnCollection sourceColumns, Guid? destinationGlobalCompanyId, IEnumerable<string> overrideColumns)
        {
            var overrides = new HashSet<string>(overrideColumns ?? Enumerable.Empty<string>(), StringComparer.OrdinalIgnoreCase);
            var list = new List<TableColumn>();
            foreach (var c in destinationColumns ?? new List<TableColumn>())
            {
                if (c.IsIdentity || c.IsComputed || c.IsGenerated) continue;
                if (string.Equals(c.TypeName, "timestamp", StringComparison.OrdinalIgnoreCase) || string.Equals(c.TypeName, "rowversion", StringComparison.OrdinalIgnoreCase)) continue;
                if (FindColumn(sourceColumns, c.Name) != null || overrides.Contains(c.Name) || string.Equals(c.Name, "CompanyID", StringComparison.OrdinalIgnoreCase) || (string.Equals(c.Name, "GCompanyID", StringComparison.OrdinalIgnoreCase) && destinationGlobalCompanyId.HasValue)) list.Add(c);
            }
            return list;
        }

        /// <summary>
        /// Skips tables for which the source has no rows. If rows exist but destinationColumns is
        /// null, the table is treated as missing in the destination and the transfer stops.
        /// </summary>
        private static void ValidateOptionalDestinationColumns(string tableName, IList<TableColumn> destinationColumns, DataTable sourceRows, Guid? destinationGlobalCompanyId, params string[] overrideColumns)
        {
            if (sourceRows == null || sourceRows.Rows.Count == 0) return;
            if (destinationColumns == null) throw new InvalidOperationException("جدول " + tableName + " در مبدأ داده وابسته به حواله دارد ولی همین جدول در مقصد وجود ندارد.");
            ValidateDestinationColumns(tableName, destinationColumns, sourceRows.Columns, destinationGlobalCompanyId, overrideColumns);
        }

        /// <summary>
        /// Throws on the first required destination column that nothing can fill; nullable,
        /// defaulted, identity, computed, generated and timestamp columns are exempt. CompanyID is
        /// always accepted because InsertGenericRow fills it, while GCompanyID is accepted only
        /// when a global company id is given.
        /// </summary>
        private static void ValidateDestinationColumns(string tableName, IList<TableColumn> destinationColumns, DataColumnCollection sourceColumns, Guid? destinationGlobalCompanyId, params string[] overrideColumns)
        {
            var overrides = new HashSet<string>(overrideColumns ?? Enumerable.Empty<string>(), StringComparer.OrdinalIgnoreCase);
            foreach (var c in destinationColumns)
            {
                if (c.IsIdentity || c.IsComputed || c.IsGenerated || c.IsNullable || c.HasDefault) continue;
                if (string.Equals(c.TypeName, "timestamp", StringComparison.OrdinalIgnoreCase) || string.Equals(c.TypeName, "rowversion", StringComparison.OrdinalIgnoreCase)) continue;
                if (FindColumn(sourceColumns, c.Name) != null || overrides.Contains(c.Name)) continue;
                if (string.Equals(c.Name, "CompanyID", StringComparison.OrdinalIgnoreCase)) continue;
                if (string.Equals(c.Name, "GCompanyID", StringComparison.OrdinalIgnoreCase) && destinationGlobalCompanyId.HasValue) continue;
                throw new InvalidOperationException("ستون اجباری «" + c.Name + "» در " + tableName + " مقصد از مبدأ قابل تأمین نیست. انتقال برای جلوگیری از ثبت ناقص متوقف شد.");
            }
        }

        /// <summary>
        /// Reads column metadata for dbo.tableName in column order; an unknown table yields an
        /// empty list because OBJECT_ID returns NULL.
        /// </summary>
        private static List<TableColumn> ReadTableColumns(SqlConnection connection, SqlTransaction transaction, string tableName)
        {
            // Do not reference sys.columns.is_generated directly. SQL Server 2008 does not have that
            // sys.columns column.
            string isGeneratedSql = SqlServerMetadataCompatibility.GetIsGeneratedSql(connection, transaction, "C");
            // HasDefault is derived from a non-zero default_object_id, and type names are resolved
            // through user_type_id.
            string sql = @"
SELECT C.name AS ColumnName,T.name AS TypeName,C.is_nullable,C.is_identity,C.is_computed,
       CASE WHEN C.default_object_id=0 THEN 0 ELSE 1 END AS HasDefault,
       " + isGeneratedSql + @" AS IsGenerated
FROM sys.columns C INNER JOIN sys.types T ON C.user_type_id=T.user_type_id
WHERE C.object_id=OBJECT_ID(@TableName) ORDER BY C.column_id;";
            var columns = new List<TableColumn>();
            using (var command = new SqlCommand(sql, connection))
            {
                command.Transaction = transaction;
                command.Parameters.Add("@TableName", SqlDbType.NVarChar, 300).Value = "dbo." + tableName;
                using (var r = command.ExecuteReader())
                    while (r.Read()) columns.Add(new TableColumn { Name = Convert.ToString(r["ColumnName"]), TypeName = Convert.ToString(r["TypeName"]), IsNullable = Convert.ToBoolean(r["is_nullable"]), IsIdentity = Convert.ToBoolean(r["is_identity"]), IsComputed = Convert.ToBoolean(r["is_computed"]), HasDefault = Convert.ToInt32(r["HasDefault"], CultureInfo.InvariantCulture) != 0, IsGenerated = Convert.ToInt32(r["IsGenerated"], CultureInfo.InvariantCulture) != 0 });
            }
            return columns;
        }

        /// <summary>
        /// Guid.Empty counts as not existing without a query. Any other id gets a TOP 1 probe on
        /// the given column, run inside the transaction when one is supplied.
        /// </summary>
        private static bool RecordExists(SqlConnection connection, SqlTransaction transaction, string table, string column, Guid id)
        {
            if (id == Guid.Empty) return false;
            using (var command = connection.CreateCommand())
            {
                command.Transaction = transaction;
                command.CommandText = "SELECT TOP 1 1 FROM dbo.[" + EscapeIdentifier(table) + "] WHERE [" + EscapeIdentifier(column) + "]=@id";
                command.Parameters.Add("@id", SqlDbType.UniqueIdentifier).Value = id;
                return command.ExecuteScalar() != null;
            }
        }

        /// <summary>
        /// Checks only user tables in the dbo schema, through OBJECT_ID with type 'U'.
        /// </summary>
        private static bool TableExists(SqlConnection connection, SqlTransaction transaction, string table)
        {
            using (var c = connection.CreateCommand()) { c.Transaction = transaction; c.CommandText = "SELECT CASE WHEN OBJECT_ID(@t,'U') IS NULL THEN 0 ELSE 1 END"; c.Parameters.Add("@t", SqlDbType.NVarChar, 300).Value = "dbo." + table; return Convert.ToInt32(c.ExecuteScalar(), CultureInfo.InvariantCulture) == 1; }
        }
        /// <summary>
        /// Turns a missing table into an InvalidOperationException for tables the operation cannot
        /// proceed without.
        /// </summary>
        private static void EnsureTable(SqlConnection connection, string table, SqlTransaction transaction = null) { if (!TableExists(connection, transaction, table)) throw new InvalidOperationException("جدول dbo." + table + " در دیتابیس پیدا نشد."); }
        /// <summary>
        /// Case-insensitive column lookup shared by the write-column, validation and insert code.
        /// </summary>
        private static DataColumn FindColumn(DataColumnCollection columns, string name) { foreach (DataColumn c in columns) if (string.Equals(c.ColumnName, name, StringComparison.OrdinalIgnoreCase)) return c; return null; }
        /// <summary>
        /// Candidates are tried in the given order, so SanadMosalsal wins over MosalsalNo when both
        /// exist. The returned name keeps the table's own casing.
        /// </summary>
        private static string FindFirstColumn(IEnumerable<string> columns, params string[] candidates) { foreach (var item in candidates) foreach (var c in columns) if (string.Equals(c, item, StringComparison.OrdinalIgnoreCase)) return c; return null; }
        private static SqlDbType MapSqlType(string typeName) { switch ((typeName ?? String.Empty).ToLowerInvariant()) { case "uniqueidentifier": return SqlDbType.UniqueIdentifier; case "bigint": return SqlDbType.BigInt; case "int": return SqlDbType.Int; case "smallint": return SqlDbType.SmallInt; case "tinyint": return SqlDbType.TinyInt; case "bit": return SqlDbType.Bit; case "decimal": case "numeric": return SqlDbType.Decimal; case "money": return SqlDbType.Money; case "smallmoney": return SqlDbType.SmallMoney; case "float": return SqlDbType.Float; case "real": return SqlDbType.Real; case "date": return SqlDbType.Date; case "datetime": return SqlDbType.DateTime; case "datetime2": return SqlDbType.DateTime2; case "smalldatetime": return SqlDbType.SmallDateTime; case "time": return SqlDbType.Time; case "binary": return SqlDbType.Binary; case "varbinary": return SqlDbType.VarBinary; case "char": return SqlDbType.Char; case "varchar": return SqlDbType.VarChar; case "nchar": return SqlDbType.NChar; case "text": return SqlDbType.Text; case "ntext": return SqlDbType.NText; case "xml": return SqlDbType.Xml; default: return SqlDbType.NVarChar; } }
        private static HashSet<Guid> CollectGuids(DataTable table, string column) { var r = new HashSet<Guid>(); AddGuids(r, table, column); return r; }
        private static void AddGuids(HashSet<Guid> result, DataTable table, string column) { if (table == null || !table.Columns.Contains(column)) return; foreach (DataRow r in table.Rows) { var id = GetGuid(r[column]); if (id != Guid.Empty) result.Add(id); } }
        private static Guid GetGuid(DataRow row, string column) { return row != null && row.Table.Columns.Contains(column) ? GetGuid(row[column]) : Guid.Empty; }
        /// <summary>
        /// Accepts a Guid or anything whose invariant string parses as one. NULL, DBNull and
        /// unparsable values become Guid.Empty, which the rest of the class treats as no reference.
        /// </summary>
        private static Guid GetGuid(object value) { if (value == null || value == DBNull.Value) return Guid.Empty; if (value is Guid) return (Guid)value; Guid g; return Guid.TryParse(Convert.ToString(value, CultureInfo.InvariantCulture), out g) ? g : Guid.Empty; }
        private static string GetString(DataRow row, string column) { return row == null || !row.Table.Columns.Contains(column) || row[column] == DBNull.Value ? string.Empty : (Convert.ToString(row[column], CultureInfo.CurrentCulture) ?? string.Empty); }
        /// <summary>
        /// Non-numeric or empty values become long.MaxValue, so they sort after every numeric issue
        /// number.
        /// </summary>
        private static long ParseLong(string value) { long n; return long.TryParse((value ?? String.Empty).Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out n) ? n : long.MaxValue; }
        /// <summary>
        /// Keeps the order of first occurrence; an empty result after dropping Guid.Empty throws.
        /// </summary>
        private static List<Guid> NormalizeIds(IEnumerable<Guid> ids) { var result = (ids ?? Enumerable.Empty<Guid>()).Where(x => x != Guid.Empty).Distinct().ToList(); if (result.Count == 0) throw new InvalidOperationException("حداقل یک حواله انبار را انتخاب کنید."); return result; }
        private static List<string> AddGuidParameters(SqlCommand command, IList<Guid> ids, string prefix) { var names = new List<string>(); for (int i=0;i<ids.Count;i++){ var m=prefix+i; command.Parameters.Add(m,SqlDbType.UniqueIdentifier).Value=ids[i]; names.Add(m);} return names; }
        /// <summary>
        /// Yields consecutive slices of at most size ids; for example, 1500 ids with size 700 give
        /// slices of 700, 700 and 100.
        /// </summary>
        private static IEnumerable<List<Guid>> Batch(IList<Guid> ids, int size) { for(int i=0;i<ids.Count;i+=size) yield return ids.Skip(i).Take(Math.Min(size, ids.Count-i)).ToList(); }
        /// <summary>
        /// Doubles closing brackets so a name can sit inside [ ]; for example, a]b becomes a]]b.
        /// </summary>
        private static string EscapeIdentifier(string value) { return (value ?? String.Empty).Replace("]", "]]"); }
        /// <summary>
        /// Both profiles need a server and a database name, and PointsToSameDatabase must not
        /// report them as the same database.
        /// </summary>
        private static void ValidateProfiles(ConnectionProfile source, ConnectionProfile destination) { if (source == null || string.IsNullOrWhiteSpace(source.ServerName) || string.IsNullOrWhiteSpace(source.DatabaseName)) throw new InvalidOperationException("اتصال مبدأ کامل نیست."); if (destination == null || string.IsNullOrWhiteSpace(destination.ServerName) || string.IsNullOrWhiteSpace(destination.DatabaseName)) throw new InvalidOperationException("اتصال مقصد کامل نیست."); if (source.PointsToSameDatabase(destination)) throw new InvalidOperationException("مبدأ و مقصد نباید یک دیتابیس باشند."); }
        /// <summary>
        /// Only positive years pass; side is inserted into the error message.
        /// </summary>
        private static void ValidateFinancialYear(int year, string side) { if (year <= 0) throw new InvalidOperationException("سال مالی " + side + " معتبر نیست."); }

        /// <summary>
        /// Holds destination column metadata from ReadTableColumns, used to decide which columns
        /// are written and which must be supplied.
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
    }
}
