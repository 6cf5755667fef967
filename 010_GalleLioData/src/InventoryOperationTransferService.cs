/*
 * Copies selected inventory operations of one kind (warehouse transfers, stock adjustments, or
 * assembly/cut records) from a source SQL Server database to a destination database, and compares
 * the two sides before copying. LoadComparison lists the operations of one financial year on each
 * side and marks which source ones already exist in the destination. TransferSelected reads the
 * chosen master rows and their related rows from the source, then moves missing codings,
 * sub-details, warehouses and goods through the other data services. It then checks references and
 * column coverage in the destination and inserts everything in one serializable transaction,
 * giving each new operation a fresh six-digit number. Tables and columns are discovered at run
 * time, so each insert writes only the columns both sides can supply.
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
    public sealed class InventoryOperationTransferService
    {
        /// <summary>
        /// Each of these four helper services is created with the instance and reused by every
        /// call. Connection strings come from the first; the other three move dependencies before
        /// any operation row is inserted.
        /// </summary>
        private readonly SqlServerConnectionService connectionService = new SqlServerConnectionService();
        private readonly InventoryMasterDataService inventoryMasterDataService = new InventoryMasterDataService();
        private readonly AccountingCodingTransferService codingTransferService = new AccountingCodingTransferService();
        private readonly AccountingMasterDataService accountingMasterDataService = new AccountingMasterDataService();

        /// <summary>
        /// Table layout for one operation kind, built by GetConfig. It names the master table, its
        /// id, number and date columns, up to two detail tables joined on DetailForeignKeyColumn,
        /// and the OperKind value that filters SanadKala and Serial rows.
        /// </summary>
        private sealed class OperationConfig
        {
            public InventoryOperationKind Kind { get; set; }
            public string MasterTable { get; set; }
            public string MasterIdColumn { get; set; }
            public string NumberColumn { get; set; }
            public string DateColumn { get; set; }
            /// <summary>
            /// Null or blank when the kind has no first detail table; callers test this with
            /// IsNullOrWhiteSpace before reading or writing it.
            /// </summary>
            public string DetailTable1 { get; set; }
            public string DetailTable2 { get; set; }
            public string DetailForeignKeyColumn { get; set; }
            public int OperKind { get; set; }
            /// <summary>
            /// False means the master table has no FinancialYear column: rows are then read without
            /// a year filter and numbered across the whole table.
            /// </summary>
            public bool HasFinancialYearColumn { get; set; }
        }

        /// <summary>
        /// One destination column as read from sys.columns by ReadTableColumns. The flags decide
        /// whether the column may be written (BuildWriteColumns) and whether it must be supplied
        /// (ValidateDestinationColumns).
        /// </summary>
        private sealed class TableColumn
        {
            public string Name { get; set; }
            public string TypeName { get; set; }
            public bool IsNullable { get; set; }
            public bool IsIdentity { get; set; }
            public bool IsComputed { get; set; }
            public bool HasDefault { get; set; }
            /// <summary>
            /// Comes from an expression supplied by SqlServerMetadataCompatibility; any non-zero
            /// value counts as generated.
            /// </summary>
            public bool IsGenerated { get; set; }
        }

        /// <summary>
        /// Validates both profiles and years, reads the operation summaries of each side for its
        /// own year, and sets a comparison status on each item. Both lists are sorted the same way
        /// before being returned.
        /// </summary>
        public InventoryOperationComparisonResult LoadComparison(ConnectionProfile sourceProfile, ConnectionProfile destinationProfile, InventoryOperationKind kind, int sourceFinancialYear, int destinationFinancialYear)
        {
            ValidateProfiles(sourceProfile, destinationProfile);
            ValidateFinancialYear(sourceFinancialYear, "مبدأ");
            ValidateFinancialYear(destinationFinancialYear, "مقصد");

            // Each side opens its own connection and reads only rows of its own financial year.
            List<InventoryOperationItem> sourceItems = ReadOperationItems(sourceProfile, kind, sourceFinancialYear);
            List<InventoryOperationItem> destinationItems = ReadOperationItems(destinationProfile, kind, destinationFinancialYear);

            // Existence is judged against every id in the destination table, regardless of year. A
            // source operation already stored under another year still counts as ExistsInDestination.
            HashSet<Guid> destinationIds = new HashSet<Guid>(ReadAllOperationIds(destinationProfile, kind));
            foreach (InventoryOperationItem item in sourceItems)
            {
                item.ComparisonStatus = destinationIds.Contains(item.OperationId)
                    ? InventoryOperationComparisonStatus.ExistsInDestination
                    : InventoryOperationComparisonStatus.ReadyToTransfer;
            }
            // Destination items are by definition present there, so they are all marked
            // ExistsInDestination.
            foreach (InventoryOperationItem item in destinationItems)
            {
                item.ComparisonStatus = InventoryOperationComparisonStatus.ExistsInDestination;
            }

            InventoryOperationComparisonResult result = new InventoryOperationComparisonResult();
            // Sort key: date text, then the number as an integer, then the number text. A number
            // that does not parse as an integer sorts as long.MaxValue, so on the same date "12"
            // comes before "A7".
            result.SourceItems.AddRange(sourceItems.OrderBy(x => x.OperationDate, StringComparer.CurrentCultureIgnoreCase).ThenBy(x => ParseLong(x.OperationNo)).ThenBy(x => x.OperationNo, StringComparer.CurrentCultureIgnoreCase));
            result.DestinationItems.AddRange(destinationItems.OrderBy(x => x.OperationDate, StringComparer.CurrentCultureIgnoreCase).ThenBy(x => ParseLong(x.OperationNo)).ThenBy(x => x.OperationNo, StringComparer.CurrentCultureIgnoreCase));
            return result;
        }

        /// <summary>
        /// Runs the whole transfer in three phases. First, every needed row is read from the source
        /// on one connection. Second, codings, sub-details, warehouses and goods are moved by the
        /// helper services. Third, checks and inserts run on the destination inside one
        /// serializable transaction. Any exception before the commit rolls back this method's
        /// destination inserts and reaches the caller; the returned result only counts the work
        /// that was done.
        /// </summary>
        public InventoryOperationTransferResult TransferSelected(ConnectionProfile sourceProfile, ConnectionProfile destinationProfile, InventoryOperationKind kind, IEnumerable<Guid> selectedIds, int sourceFinancialYear, int destinationFinancialYear, int destinationCompanyId, Guid? destinationGlobalCompanyId)
        {
            ValidateProfiles(sourceProfile, destinationProfile);
            ValidateFinancialYear(sourceFinancialYear, "مبدأ");
            ValidateFinancialYear(destinationFinancialYear, "مقصد");

            // Empty GUIDs are dropped and duplicates are removed. If nothing is left, an exception
            // is thrown, so ids.Count is the number of distinct operations requested.
            List<Guid> ids = NormalizeIds(selectedIds, kind);
            OperationConfig config = GetConfig(kind);

            DataTable masters, detail1, detail2, transactions, serials, kalaSerials, accountingDocuments, accountingDetails;
            string sourceConnectionString = connectionService.BuildConnectionString(sourceProfile);

            using (SqlConnection source = new SqlConnection(sourceConnectionString))
            {
                source.Open();
                // Fails fast if the kind's tables are missing from the source, before any data is
                // read.
                EnsureTable(source, config.MasterTable);
                if (!string.IsNullOrWhiteSpace(config.DetailTable1)) EnsureTable(source, config.DetailTable1);
                if (!string.IsNullOrWhiteSpace(config.DetailTable2)) EnsureTable(source, config.DetailTable2);

                // The year filter is added only for master tables that have a FinancialYear
                // column. A selected operation stored under another year is therefore not returned
                // here.
                masters = ReadSelectedRows(source, config.MasterTable, config.MasterIdColumn, ids, config.HasFinancialYearColumn ? "FinancialYear" : null, config.HasFinancialYearColumn ? (int?)sourceFinancialYear : null, null, null);
                // Any gap between the rows found and the distinct ids requested stops the transfer
                // before anything is written.
                if (masters.Rows.Count != ids.Count) throw new InvalidOperationException("یک یا چند عملیات انتخاب‌شده در مبدأ پیدا نشد یا با سال مالی انتخاب‌شده همخوانی ندارد. اطلاعات را بازخوانی کنید.");

                // A kind without a detail table gets an empty placeholder table, so the later
                // Rows.Count checks and RowsFor calls need no null handling.
                detail1 = string.IsNullOrWhiteSpace(config.DetailTable1) ? new DataTable("Detail1") : ReadSelectedRows(source, config.DetailTable1, config.DetailForeignKeyColumn, ids, null, null, null, null);
                detail2 = string.IsNullOrWhiteSpace(config.DetailTable2) ? new DataTable("Detail2") : ReadSelectedRows(source, config.DetailTable2, config.DetailForeignKeyColumn, ids, null, null, null, null);

                // SanadKala and Serial are optional: if either table is absent from the source, an
                // empty table is used. Rows are limited to this kind's OperKind as well as the
                // selected operation ids.
                transactions = ReadOptionalSelectedRows(source, "SanadKala", "GOperID", ids, "OperKind", config.OperKind);
                serials = ReadOptionalSelectedRows(source, "Serial", "GOperID", ids, "OperKind", config.OperKind);
                // KalaSerial rows are fetched through the serial-movement rows that point at them.
                // Every referenced GKalaSerialID must be found in the source, or the transfer
                // stops.
                HashSet<Guid> kalaSerialRequired = CollectGuids(serials, "GKalaSerialID");
                kalaSerials = kalaSerialRequired.Count == 0 ? new DataTable("KalaSerial") : ReadSelectedRows(source, "KalaSerial", "GKalaSerialID", kalaSerialRequired.ToList(), null, null, null, null);
                if (kalaSerialRequired.Count > 0 && kalaSerials.Rows.Count != kalaSerialRequired.Count) throw new InvalidOperationException("حداقل یک گردش سریال به GKalaSerialID اشاره می‌کند که در KalaSerial مبدأ پیدا نشد.");

                // Accounting documents are found through the GSanadID of the master rows. Each
                // distinct id must exist in the source tblSanad; detail rows are read for the same
                // ids.
                HashSet<Guid> sanedIds = CollectGuids(masters, "GSanadID");
                accountingDocuments = sanedIds.Count == 0 ? new DataTable("tblSanad") : ReadSelectedRows(source, "tblSanad", "GSanadID", sanedIds.ToList(), null, null, null, null);
                if (sanedIds.Count > 0 && accountingDocuments.Rows.Count != sanedIds.Count) throw new InvalidOperationException("حداقل یک عملیات دارای GSanadID است ولی سند حسابداری آن در tblSanad مبدأ پیدا نشد.");
                accountingDetails = sanedIds.Count == 0 ? new DataTable("tblSanadrad") : ReadSelectedRows(source, "tblSanadrad", "GSanadID", sanedIds.ToList(), null, null, null, null);
            }

            InventoryOperationTransferResult result = new InventoryOperationTransferResult { Kind = kind, RequestedCount = ids.Count };
            // Dependencies are moved before the destination connection below is opened, so they
            // are in place when references are checked and rows are inserted.
            EnsureBaseDependencies(sourceProfile, destinationProfile, kind, masters, detail1, detail2, accountingDetails, destinationCompanyId, destinationGlobalCompanyId, result);

            string destinationConnectionString = connectionService.BuildConnectionString(destinationProfile);
            using (SqlConnection destination = new SqlConnection(destinationConnectionString))
            {
                destination.Open();
                EnsureTable(destination, config.MasterTable);
                if (!string.IsNullOrWhiteSpace(config.DetailTable1)) EnsureTable(destination, config.DetailTable1);
                if (!string.IsNullOrWhiteSpace(config.DetailTable2)) EnsureTable(destination, config.DetailTable2);
                // Each GUID or code referenced by the rows about to be inserted must now exist in
                // the destination; the first missing one throws before the transaction starts.
                ValidateReferenceLookups(destination, kind, masters, detail1, detail2, kalaSerials);
                // The destination accounting tables are required only when at least one accounting
                // document was read.
                if (accountingDocuments.Rows.Count > 0)
                {
                    EnsureTable(destination, "tblSanad");
                    EnsureTable(destination, "tblSanadrad");
                }

                // Serializable isolation holds the range locks taken by the number and existence
                // reads until commit or rollback. Other writers to those ranges therefore wait,
                // and cannot take the numbers handed out below.
                using (SqlTransaction tx = destination.BeginTransaction(IsolationLevel.Serializable))
                {
                    try
                    {
                        // Read once, then incremented in memory for each inserted operation. For
                        // example, if 57 is returned, the first new operation gets "000057" and
                        // the next gets "000058". The count is per destination year only when the
                        // table has a year column.
                        long nextNumber = GetNextOperationNumber(destination, tx, config.MasterTable, config.NumberColumn, config.HasFinancialYearColumn ? (int?)destinationFinancialYear : null);
                        string accountingNumberColumn = null;
                        string accountingSourceNumberColumn = null;
                        long nextAccountingNumber = 0;

                        if (accountingDocuments.Rows.Count > 0)
                        {
                            // The destination sequence column is found by name, preferring
                            // SanadMosalsal over MosalsalNo. The source column is found the same
                            // way, since the two databases may use different names.
                            accountingNumberColumn = FindFirstColumn(ReadTableColumns(destination, tx, "tblSanad").Select(x => x.Name), "SanadMosalsal", "MosalsalNo");
                            if (string.IsNullOrWhiteSpace(accountingNumberColumn)) throw new InvalidOperationException("ستون SanadMosalsal/MosalsalNo در tblSanad مقصد پیدا نشد.");
                            accountingSourceNumberColumn = FindFirstColumn(accountingDocuments.Columns.Cast<DataColumn>().Select(x => x.ColumnName), "SanadMosalsal", "MosalsalNo");
                            if (string.IsNullOrWhiteSpace(accountingSourceNumberColumn)) throw new InvalidOperationException("ستون SanadMosalsal/MosalsalNo در tblSanad مبدأ پیدا نشد.");
                            // New accounting document numbers (SanadNo) restart from the
                            // destination year's own sequence, independent of the operation
                            // numbers.
                            nextAccountingNumber = GetNextOperationNumber(destination, tx, "tblSanad", "SanadNo", destinationFinancialYear);
                        }

                        // The destination column lists are read inside the transaction. A detail
                        // or optional table is read only when its config name is set or when it
                        // has rows to write; otherwise the list is left null.
                        List<TableColumn> masterColumns = ReadTableColumns(destination, tx, config.MasterTable);
                        List<TableColumn> detail1Columns = string.IsNullOrWhiteSpace(config.DetailTable1) ? null : ReadTableColumns(destination, tx, config.DetailTable1);
                        List<TableColumn> detail2Columns = string.IsNullOrWhiteSpace(config.DetailTable2) ? null : ReadTableColumns(destination, tx, config.DetailTable2);
                        // RequireOptionalTableColumns throws when source rows exist for a table
                        // the destination lacks, so a null list here always means there is nothing
                        // to insert.
                        List<TableColumn> transactionColumns = transactions.Rows.Count > 0 ? RequireOptionalTableColumns(destination, tx, "SanadKala") : null;
                        List<TableColumn> serialColumns = serials.Rows.Count > 0 ? RequireOptionalTableColumns(destination, tx, "Serial") : null;
                        List<TableColumn> kalaSerialColumns = kalaSerials.Rows.Count > 0 ? RequireOptionalTableColumns(destination, tx, "KalaSerial") : null;
                        List<TableColumn> tblSanadColumns = accountingDocuments.Rows.Count > 0 ? ReadTableColumns(destination, tx, "tblSanad") : null;
                        List<TableColumn> tblSanadrowColumns = accountingDetails.Rows.Count > 0 ? ReadTableColumns(destination, tx, "tblSanadrad") : null;

                        // These columns are filled by overrides rather than from the source row.
                        // Listing them stops ValidateDestinationColumns from treating them as
                        // unsupplied required columns.
                        List<string> forcedMasterColumns = new List<string> { config.NumberColumn };
                        if (config.HasFinancialYearColumn) forcedMasterColumns.Add("FinancialYear");
                        if (kind == InventoryOperationKind.WarehouseTransfer) forcedMasterColumns.Add("GTransferRequestID");
                        if (kind == InventoryOperationKind.StockAdjustment) forcedMasterColumns.Add("SentStatusCode");

                        // Detail tables are checked only when they have rows. The optional tables
                        // are checked through ValidateOptionalDestinationColumns, which returns
                        // early when there are no rows.
                        ValidateDestinationColumns(config.MasterTable, masterColumns, masters.Columns, destinationGlobalCompanyId, forcedMasterColumns);
                        if (detail1.Rows.Count > 0) ValidateDestinationColumns(config.DetailTable1, detail1Columns, detail1.Columns, destinationGlobalCompanyId, new string[0]);
                        if (detail2.Rows.Count > 0) ValidateDestinationColumns(config.DetailTable2, detail2Columns, detail2.Columns, destinationGlobalCompanyId, new string[0]);
                        ValidateOptionalDestinationColumns("SanadKala", transactionColumns, transactions, destinationGlobalCompanyId, new[] { "FinancialYear", "OperKind", "OperNo" });
                        ValidateOptionalDestinationColumns("Serial", serialColumns, serials, destinationGlobalCompanyId, new[] { "FinancialYear", "OperKind" });
                        ValidateOptionalDestinationColumns("KalaSerial", kalaSerialColumns, kalaSerials, destinationGlobalCompanyId, new string[0]);
                        // KalaSerial rows are inserted before any Serial row, because Serial rows
                        // carry the GKalaSerialID of these records.
                        EnsureKalaSerialDependencies(destination, tx, kalaSerials, kalaSerialColumns, destinationCompanyId, destinationGlobalCompanyId, result);

                        // Accounting documents are indexed by their old GSanadID, keeping the
                        // first row for each id. Their detail rows are grouped the same way, so
                        // each operation can find its document without rescanning.
                        Dictionary<Guid, DataRow> accountingByOldGuid = accountingDocuments.Rows.Cast<DataRow>().Where(x => GetGuid(x, "GSanadID") != Guid.Empty).GroupBy(x => GetGuid(x, "GSanadID")).ToDictionary(x => x.Key, x => x.First());
                        Dictionary<Guid, List<DataRow>> accountingDetailsByOldGuid = GroupRows(accountingDetails, "GSanadID");

                        // Masters are processed in date-then-number order, so the new numbers
                        // follow that order. DateTime values are formatted as yyyyMMddHHmmss, so
                        // that comparing them as text keeps chronological order.
                        foreach (DataRow sourceRow in masters.Rows.Cast<DataRow>().OrderBy(x => GetOperationDateForSort(x, config), StringComparer.CurrentCultureIgnoreCase).ThenBy(x => ParseLong(GetString(x, config.NumberColumn))))
                        {
                            Guid oldId = GetGuid(sourceRow, config.MasterIdColumn);
                            // A master id already in the destination is counted and skipped
                            // without consuming a number. Its details, movements and serials are
                            // not inserted either.
                            if (RecordExists(destination, tx, config.MasterTable, config.MasterIdColumn, oldId))
                            {
                                result.AlreadyExistingCount++;
                                continue;
                            }

                            // The number is taken only here, after the existence check, so skipped
                            // operations leave no gaps in the new sequence.
                            string operationNumber = FormatSixDigit(nextNumber++);
                            Guid accountingOldId = GetGuid(sourceRow, "GSanadID");
                            // The linked accounting document is inserted only if it was read from
                            // the source and is not yet in the destination. When several
                            // operations share one document, the first insert makes the later
                            // existence checks true inside this transaction, so the document is
                            // written once.
                            if (accountingOldId != Guid.Empty && accountingByOldGuid.ContainsKey(accountingOldId) && !RecordExists(destination, tx, "tblSanad", "GSanadID", accountingOldId))
                            {
                                DataRow account = accountingByOldGuid[accountingOldId];
                                // The document gets a new SanadNo and the destination year. Its
                                // sequence column is copied from the source's own sequence column,
                                // which may have a different name.
                                Dictionary<string, object> accountOverrides = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase)
                                {
                                    { "SanadNo", FormatSixDigit(nextAccountingNumber++) },
                                    { accountingNumberColumn, account[accountingSourceNumberColumn] },
                                    { "FinancialYear", destinationFinancialYear }
                                };
                                InsertGenericRow(destination, tx, "tblSanad", account, BuildWriteColumns(tblSanadColumns, accountingDocuments.Columns, destinationGlobalCompanyId, accountOverrides.Keys), destinationCompanyId, destinationGlobalCompanyId, accountOverrides);
                                result.InsertedAccountingDocumentCount++;
                                List<DataRow> accountDetails;
                                if (accountingDetailsByOldGuid.TryGetValue(accountingOldId, out accountDetails))
                                {
                                    foreach (DataRow row in accountDetails)
                                    {
                                        // Detail rows keep their original GSanadID, which matches
                                        // the document just inserted because document ids are
                                        // copied unchanged.
                                        InsertGenericRow(destination, tx, "tblSanadrad", row, BuildWriteColumns(tblSanadrowColumns, accountingDetails.Columns, destinationGlobalCompanyId, new string[0]), destinationCompanyId, destinationGlobalCompanyId, null);
                                        result.InsertedAccountingDetailRowCount++;
                                    }
                                }
                            }

                            // The master keeps its original id, so detail, SanadKala and Serial
                            // rows can keep pointing at it through their unchanged foreign-key
                            // values. Only the number and, where present, the year are replaced.
                            Dictionary<string, object> overrides = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase) { { config.NumberColumn, operationNumber } };
                            if (config.HasFinancialYearColumn) overrides["FinancialYear"] = destinationFinancialYear;
                            // A copied warehouse transfer is detached from its transfer request,
                            // and a copied stock adjustment starts with SentStatusCode 0. Each
                            // override is added only when the destination table has that column.
                            if (kind == InventoryOperationKind.WarehouseTransfer && masterColumns.Any(c => string.Equals(c.Name, "GTransferRequestID", StringComparison.OrdinalIgnoreCase))) overrides["GTransferRequestID"] = DBNull.Value;
                            if (kind == InventoryOperationKind.StockAdjustment && masterColumns.Any(c => string.Equals(c.Name, "SentStatusCode", StringComparison.OrdinalIgnoreCase))) overrides["SentStatusCode"] = 0;

                            InsertGenericRow(destination, tx, config.MasterTable, sourceRow, BuildWriteColumns(masterColumns, masters.Columns, destinationGlobalCompanyId, overrides.Keys), destinationCompanyId, destinationGlobalCompanyId, overrides);
                            // The detail rows for this master are selected from the in-memory
                            // tables by the old id. Each insert returns the number of rows
                            // written, which is added to the result.
                            if (detail1.Rows.Count > 0) result.InsertedDetailRowCount += InsertChildren(destination, tx, config.DetailTable1, detail1Columns, RowsFor(detail1, config.DetailForeignKeyColumn, oldId), destinationCompanyId, destinationGlobalCompanyId);
                            if (detail2.Rows.Count > 0) result.InsertedSecondDetailRowCount += InsertChildren(destination, tx, config.DetailTable2, detail2Columns, RowsFor(detail2, config.DetailForeignKeyColumn, oldId), destinationCompanyId, destinationGlobalCompanyId);
                            // SanadKala rows take the destination year, this kind's OperKind and
                            // the new operation number. Serial rows take the year and OperKind but
                            // keep their other values.
                            result.InsertedSanadKalaRowCount += InsertChildren(destination, tx, "SanadKala", transactionColumns, RowsFor(transactions, "GOperID", oldId), destinationCompanyId, destinationGlobalCompanyId, new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase) { { "FinancialYear", destinationFinancialYear }, { "OperKind", config.OperKind }, { "OperNo", operationNumber } });
                            result.InsertedSerialRowCount += InsertChildren(destination, tx, "Serial", serialColumns, RowsFor(serials, "GOperID", oldId), destinationCompanyId, destinationGlobalCompanyId, new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase) { { "FinancialYear", destinationFinancialYear }, { "OperKind", config.OperKind } });
                            result.InsertedCount++;
                            result.NewOperationNumbers.Add(operationNumber);
                        }
                        // Nothing written inside this transaction is visible to other sessions
                        // until this commit succeeds.
                        tx.Commit();
                    }
                    catch
                    {
                        // An exception thrown by the rollback itself is swallowed, so the caller
                        // sees the original failure.
                        try { tx.Rollback(); } catch { }
                        throw;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Gathers every warehouse, goods, account and detail GUID that the selected rows need. It
        /// then has the coding, accounting master and inventory master services copy what the
        /// destination lacks. The order is accounts, detail groups and sub-details, warehouses,
        /// then goods.
        /// </summary>
        private void EnsureBaseDependencies(ConnectionProfile sourceProfile, ConnectionProfile destinationProfile, InventoryOperationKind kind, DataTable masters, DataTable detail1, DataTable detail2, DataTable accountingDetails, int destinationCompanyId, Guid? destinationGlobalCompanyId, InventoryOperationTransferResult result)
        {
            // The four sets only collect non-empty GUIDs (AddGuids skips Guid.Empty), so a
            // FirstOrDefault result of Guid.Empty later means nothing is missing.
            HashSet<Guid> warehouseIds = new HashSet<Guid>();
            HashSet<Guid> kalaIds = new HashSet<Guid>();
            HashSet<Guid> accountIds = new HashSet<Guid>();
            HashSet<Guid> detailIds = new HashSet<Guid>();

            // Which columns carry references depends on the kind. Transfers reference two
            // warehouses in the master and goods in their items. Adjustments keep everything on
            // the master row. Assembly/cut keeps warehouses and goods on both detail tables.
            if (kind == InventoryOperationKind.WarehouseTransfer)
            {
                AddGuids(warehouseIds, masters, "GFromInvID");
                AddGuids(warehouseIds, masters, "GToInvID");
                AddGuids(kalaIds, detail1, "GKalaID");
                AddGuids(detailIds, masters, "GTafzilID");
                AddGuids(detailIds, masters, "GTafzilID5");
                AddGuids(detailIds, masters, "GTafzilID6");
            }
            else if (kind == InventoryOperationKind.StockAdjustment)
            {
                AddGuids(warehouseIds, masters, "GInvID");
                AddGuids(kalaIds, masters, "GKalaID");
                AddGuids(accountIds, masters, "GDebitMoinId");
                AddGuids(accountIds, masters, "GCreditMoinId");
                AddGuids(detailIds, masters, "GDebitTafzilId");
                AddGuids(detailIds, masters, "GDebitTafzil5Id");
                AddGuids(detailIds, masters, "GDebitTafzil6Id");
                AddGuids(detailIds, masters, "GCreditTafzilId");
                AddGuids(detailIds, masters, "GCreditTafzil5Id");
                AddGuids(detailIds, masters, "GCreditTafzil6Id");
            }
            else if (kind == InventoryOperationKind.AssemblyCut)
            {
                AddGuids(warehouseIds, detail1, "GInvID");
                AddGuids(warehouseIds, detail2, "GInvID");
                AddGuids(kalaIds, detail1, "GKalaID");
                AddGuids(kalaIds, detail2, "GKalaID");
            }

            // Accounting detail rows add their accounts and up to three sub-detail references,
            // whatever the operation kind.
            AddGuids(accountIds, accountingDetails, "GAccID");
            AddGuids(detailIds, accountingDetails, "GSubDetailID");
            AddGuids(detailIds, accountingDetails, "GSubDetailID5");
            AddGuids(detailIds, accountingDetails, "GSubDetailID6");

            // The source warehouse rows are read so their own accounts, sub-details and customers
            // are moved too. Each customer's GSubDetailID is added to the detail set.
            DataTable sourceInv = ReadRowsForDependencies(sourceProfile, "tblInv", "GInvID", warehouseIds);
            HashSet<Guid> customerIds = CollectGuids(sourceInv, "GCustomerID");
            DataTable sourceCustomer = ReadRowsForDependencies(sourceProfile, "tblCustomer", "GCustomerID", customerIds);
            AddGuids(accountIds, sourceInv, "GAccID");
            AddGuids(accountIds, sourceInv, "GKasrAccID");
            AddGuids(detailIds, sourceInv, "GTafzilID");
            AddGuids(detailIds, sourceInv, "GTafzilID5");
            AddGuids(detailIds, sourceInv, "GTafzilID6");
            AddGuids(detailIds, sourceInv, "GKasrTafzilID");
            AddGuids(detailIds, sourceInv, "GKasrTafzilID5");
            AddGuids(detailIds, sourceInv, "GKasrTafzilID6");
            AddGuids(detailIds, sourceCustomer, "GSubDetailID");

            if (accountIds.Count > 0)
            {
                // The coding service is asked first for a plan. If it reports conflicts, the
                // transfer stops and at most the first 12 conflict messages are joined into the
                // error; only without conflicts are the missing codings copied.
                CodingTransferPlan plan = codingTransferService.PrepareTransfer(sourceProfile, destinationProfile, accountIds);
                if (plan.HasConflicts) throw new InvalidOperationException("تعارض در کدینگ موردنیاز عملیات انبار:\r\n- " + string.Join("\r\n- ", plan.ConflictMessages.Take(12)));
                CodingTransferResult r = codingTransferService.TransferMissingOnly(sourceProfile, destinationProfile, accountIds, destinationCompanyId, destinationGlobalCompanyId);
                result.DependencyCodingCount += r.InsertedCount + r.UpdatedCount;
            }
            if (detailIds.Count > 0)
            {
                // Every sub-detail must have a row in the source tblSubDetailGroup; the first one
                // without a row aborts the transfer with its GUID.
                Dictionary<Guid, List<Guid>> groups = ReadSubDetailGroups(sourceProfile, detailIds);
                HashSet<Guid> found = new HashSet<Guid>(groups.SelectMany(x => x.Value));
                Guid missing = detailIds.FirstOrDefault(x => !found.Contains(x));
                if (missing != Guid.Empty) throw new InvalidOperationException("تفصیلی مورد استفاده در عملیات/انبار با GUID «" + missing + "» در tblSubDetailGroup مبدأ پیدا نشد.");
                // Groups are transferred before their sub-details. The Guid.Empty key, which
                // collects rows with no group id, is skipped in both steps.
                List<Guid> groupIds = groups.Keys.Where(x => x != Guid.Empty).ToList();
                if (groupIds.Count > 0) accountingMasterDataService.TransferDetailGroups(sourceProfile, destinationProfile, groupIds, destinationCompanyId, destinationGlobalCompanyId);
                foreach (KeyValuePair<Guid, List<Guid>> pair in groups)
                {
                    if (pair.Key == Guid.Empty || pair.Value.Count == 0) continue;
                    AccountingMasterTransferResult rr = accountingMasterDataService.TransferSubDetails(sourceProfile, destinationProfile, pair.Key, pair.Value, destinationCompanyId, destinationGlobalCompanyId);
                    result.DependencySubDetailCount += rr.InsertedCount + rr.UpdatedCount;
                }
            }

            // Warehouses are moved after the accounts and sub-details that their rows reference.
            // The last argument only selects which result counter and error wording apply.
            TransferInventoryMasters(sourceProfile, destinationProfile, InventoryMasterKind.Warehouse, warehouseIds, destinationCompanyId, destinationGlobalCompanyId, result, true);
            TransferInventoryMasters(sourceProfile, destinationProfile, InventoryMasterKind.Kala, kalaIds, destinationCompanyId, destinationGlobalCompanyId, result, false);
        }

        /// <summary>
        /// Uses the inventory master service's full comparison for this kind. Every required id
        /// must appear among its source items, or an exception names the first one missing. Only
        /// items whose status is not ExistsSame are sent for transfer. When requiredIds is empty,
        /// nothing is loaded at all.
        /// </summary>
        private void TransferInventoryMasters(ConnectionProfile sourceProfile, ConnectionProfile destinationProfile, InventoryMasterKind kind, HashSet<Guid> requiredIds, int destinationCompanyId, Guid? destinationGlobalCompanyId, InventoryOperationTransferResult result, bool warehouse)
        {
            if (requiredIds.Count == 0) return;
            InventoryMasterComparisonResult comparison = inventoryMasterDataService.LoadComparison(sourceProfile, destinationProfile, kind);
            HashSet<Guid> available = new HashSet<Guid>(comparison.SourceItems.Select(x => x.GlobalId));
            Guid missing = requiredIds.FirstOrDefault(x => !available.Contains(x));
            if (missing != Guid.Empty) throw new InvalidOperationException((warehouse ? "انبار" : "کالا") + " مورد استفاده با GUID «" + missing + "» در مبدأ پیدا نشد.");
            List<Guid> sourceIds = comparison.SourceItems.Where(x => requiredIds.Contains(x.GlobalId) && x.ComparisonStatus != MasterDataComparisonStatus.ExistsSame).Select(x => x.GlobalId).Distinct().ToList();
            if (sourceIds.Count == 0) return;
            InventoryMasterTransferResult rr = inventoryMasterDataService.TransferSelected(sourceProfile, destinationProfile, kind, sourceIds, destinationCompanyId, destinationGlobalCompanyId);
            if (warehouse) result.DependencyWarehouseCount += rr.InsertedCount + rr.UpdatedCount; else result.DependencyKalaCount += rr.InsertedCount + rr.UpdatedCount;
        }

        /// <summary>
        /// Checks the destination for each reference the rows about to be inserted carry. The last
        /// branch covers AssemblyCut, because GetConfig has already rejected any other kind. Goods
        /// referenced by KalaSerial rows are checked for every kind.
        /// </summary>
        private static void ValidateReferenceLookups(SqlConnection destination, InventoryOperationKind kind, DataTable masters, DataTable detail1, DataTable detail2, DataTable kalaSerialDependencies)
        {
            if (kind == InventoryOperationKind.WarehouseTransfer)
            {
                ValidateGuidReferences(destination, masters, "GFromInvID", "tblInv", "GInvID", "انبار مبدأ");
                ValidateGuidReferences(destination, masters, "GToInvID", "tblInv", "GInvID", "انبار مقصد");
                ValidateGuidReferences(destination, detail1, "GKalaID", "tblKala", "GKalaID", "کالا");
                ValidateGuidReferences(destination, detail1, "GKalaSecUnitID", "tblSecondaryUnits", "GSecUnitID", "واحد فرعی");
            }
            else if (kind == InventoryOperationKind.StockAdjustment)
            {
                ValidateGuidReferences(destination, masters, "GInvID", "tblInv", "GInvID", "انبار");
                ValidateGuidReferences(destination, masters, "GKalaID", "tblKala", "GKalaID", "کالا");
                ValidateGuidReferences(destination, masters, "GKalaSecUnitID", "tblSecondaryUnits", "GSecUnitID", "واحد فرعی");
                ValidateIntReferences(destination, masters, "InventoryBalancingTypeCode", "StockInventoryBalancingType", "StockInventoryBalancingTypeCode", "نوع تعدیل");
            }
            else
            {
                ValidateGuidReferences(destination, detail1, "GInvID", "tblInv", "GInvID", "انبار مصرف");
                ValidateGuidReferences(destination, detail2, "GInvID", "tblInv", "GInvID", "انبار محصول");
                ValidateGuidReferences(destination, detail1, "GKalaID", "tblKala", "GKalaID", "کالای مصرفی");
                ValidateGuidReferences(destination, detail2, "GKalaID", "tblKala", "GKalaID", "کالای محصول");
                ValidateGuidReferences(destination, detail1, "GKalaSecUnitID", "tblSecondaryUnits", "GSecUnitID", "واحد فرعی مصرف");
                ValidateGuidReferences(destination, detail2, "GKalaSecUnitID", "tblSecondaryUnits", "GSecUnitID", "واحد فرعی محصول");
            }
            ValidateGuidReferences(destination, kalaSerialDependencies, "GKalaID", "tblKala", "GKalaID", "کالای سریال");
        }

        /// <summary>
        /// Reads one line per operation of the given year, with display text, warehouse codes and
        /// names, item counts and totals, and flags for an accounting document and for serials.
        /// Each kind has its own query; every query exposes the same column names so one reader
        /// loop fills the items.
        /// </summary>
        private List<InventoryOperationItem> ReadOperationItems(ConnectionProfile profile, InventoryOperationKind kind, int financialYear)
        {
            string connectionString = connectionService.BuildConnectionString(profile);
            using (SqlConnection connection = new SqlConnection(connectionString))
            {
                connection.Open();
                OperationConfig config = GetConfig(kind);
                EnsureTable(connection, config.MasterTable);
                using (SqlCommand command = connection.CreateCommand())
                {
                    // The summary queries aggregate per operation, so a longer timeout than the
                    // default is set.
                    command.CommandTimeout = 120;
                    command.Parameters.Add("@y", SqlDbType.Int).Value = financialYear;
                    if (kind == InventoryOperationKind.WarehouseTransfer)
                    {
                        command.CommandText = @"
SELECT t.GTransferID OperationId, ISNULL(t.TransferNo,'') OperationNo, ISNULL(t.TransferDate,'') OperationDate,
       ISNULL(t.[Description],'') [Description], N'انتقال بین انبارها' TypeText,
       ISNULL(fi.InvCode,'') FromWarehouseCode, ISNULL(fi.InvName,'') FromWarehouseName,
       ISNULL(ti2.InvCode,'') ToWarehouseCode, ISNULL(ti2.InvName,'') ToWarehouseName,
       ISNULL(CONVERT(nvarchar(50),t.GTransferRequestID),'') ExtraText,
       ISNULL(d.ItemCount,0) ItemCount, ISNULL(d.TotalQuantity,0) TotalQuantity, ISNULL(d.TotalAmount,0) TotalAmount,
       CASE WHEN t.GSanadID IS NULL OR t.GSanadID='00000000-0000-0000-0000-000000000000' THEN 0 ELSE 1 END HasAccountingDocument,
       CASE WHEN EXISTS(SELECT TOP 1 1 FROM dbo.Serial s WHERE s.GOperID=t.GTransferID AND s.OperKind=135) THEN 1 ELSE 0 END HasSerial
FROM dbo.tblTransfer t
LEFT JOIN dbo.tblInv fi ON fi.GInvID=t.GFromInvID
LEFT JOIN dbo.tblInv ti2 ON ti2.GInvID=t.GToInvID
OUTER APPLY (SELECT COUNT(*) ItemCount, ISNULL(SUM(Quantityv1),0) TotalQuantity, ISNULL(SUM(Quantityv1*UnitPrice),0) TotalAmount
             FROM dbo.tblTransferItems d WHERE d.GTransferID=t.GTransferID) d
WHERE t.FinancialYear=@y";
                    }
                    else if (kind == InventoryOperationKind.StockAdjustment)
                    {
                        // This table has no FinancialYear column, so the year is matched against
                        // the first four characters of dbo.DateMDToSHD2(DateRegister). The
                        // displayed date comes from the same function.
                        command.CommandText = @"
SELECT s.GStockInventoryBalancingID OperationId, ISNULL(s.StockInventoryBalancingNo,'') OperationNo,
       ISNULL(dbo.DateMDToSHD2(s.DateRegister),'') OperationDate, ISNULL(s.[Description],'') [Description],
       ISNULL(bt.StockInventoryBalancingTypeTitle, CASE WHEN s.InventoryBalancingTypeCode=1 THEN N'کاهش' WHEN s.InventoryBalancingTypeCode=2 THEN N'افزایش' ELSE N'' END) TypeText,
       ISNULL(i.InvCode,'') FromWarehouseCode, ISNULL(i.InvName,'') FromWarehouseName,
       '' ToWarehouseCode, '' ToWarehouseName,
       ISNULL(k.KalaNo,'') + CASE WHEN ISNULL(k.KalaName,'')='' THEN '' ELSE N' - '+k.KalaName END ExtraText,
       1 ItemCount, ISNULL(s.Amount,0) TotalQuantity, ISNULL(s.Price,0) TotalAmount,
       CASE WHEN s.GSanadID IS NULL OR s.GSanadID='00000000-0000-0000-0000-000000000000' THEN 0 ELSE 1 END HasAccountingDocument,
       CASE WHEN EXISTS(SELECT TOP 1 1 FROM dbo.Serial sr WHERE sr.GOperID=s.GStockInventoryBalancingID AND sr.OperKind=136) THEN 1 ELSE 0 END HasSerial
FROM dbo.StockInventoryBalancing s
LEFT JOIN dbo.tblInv i ON i.GInvID=s.GInvID
LEFT JOIN dbo.tblKala k ON k.GKalaID=s.GKalaID
LEFT JOIN dbo.StockInventoryBalancingType bt ON bt.StockInventoryBalancingTypeCode=s.InventoryBalancingTypeCode
WHERE SUBSTRING(dbo.DateMDToSHD2(s.DateRegister),1,4)=CONVERT(nvarchar(4),@y)";
                    }
                    else
                    {
                        // Counts and totals add the consumption and product rows together. The
                        // from and to warehouses shown are those of the first consumption row and
                        // the first product row, ordered by their ids.
                        command.CommandText = @"
SELECT a.GKalaAssemblyID OperationId, ISNULL(a.KalaAssemblyNo,'') OperationNo, ISNULL(a.KalaAssemblyDate,'') OperationDate,
       ISNULL(a.KalaAssemblyDescription,'') [Description], CASE WHEN a.IsMontaj=1 THEN N'مونتاژ' ELSE N'برش' END TypeText,
       ISNULL(ci.InvCode,'') FromWarehouseCode, ISNULL(ci.InvName,'') FromWarehouseName,
       ISNULL(pi.InvCode,'') ToWarehouseCode, ISNULL(pi.InvName,'') ToWarehouseName,
       N'عطف: '+ISNULL(a.KalaAssemblyAtf,'') ExtraText,
       ISNULL(c.Cnt,0)+ISNULL(p.Cnt,0) ItemCount, ISNULL(c.Qty,0)+ISNULL(p.Qty,0) TotalQuantity,
       ISNULL(c.Amount,0)+ISNULL(p.Amount,0) TotalAmount,
       CASE WHEN a.GSanadID IS NULL OR a.GSanadID='00000000-0000-0000-0000-000000000000' THEN 0 ELSE 1 END HasAccountingDocument,
       CASE WHEN EXISTS(SELECT TOP 1 1 FROM dbo.Serial sr WHERE sr.GOperID=a.GKalaAssemblyID AND sr.OperKind=140) THEN 1 ELSE 0 END HasSerial
FROM dbo.KalaAssembly a
OUTER APPLY (SELECT COUNT(*) Cnt, ISNULL(SUM(Quantity),0) Qty, ISNULL(SUM(TotalPrice),0) Amount
             FROM dbo.KalaAssemblyConsum x WHERE x.GKalaAssemblyID=a.GKalaAssemblyID) c
OUTER APPLY (SELECT TOP 1 GInvID FirstInv FROM dbo.KalaAssemblyConsum x WHERE x.GKalaAssemblyID=a.GKalaAssemblyID ORDER BY x.KalaAssemblyConsumID) c0
OUTER APPLY (SELECT COUNT(*) Cnt, ISNULL(SUM(Quantity),0) Qty, ISNULL(SUM(TotalPrice),0) Amount
             FROM dbo.KalaAssemblyProduct x WHERE x.GKalaAssemblyID=a.GKalaAssemblyID) p
OUTER APPLY (SELECT TOP 1 GInvID FirstInv FROM dbo.KalaAssemblyProduct x WHERE x.GKalaAssemblyID=a.GKalaAssemblyID ORDER BY x.KalaAssemblyProductID) p0
LEFT JOIN dbo.tblInv ci ON ci.GInvID=c0.FirstInv
LEFT JOIN dbo.tblInv pi ON pi.GInvID=p0.FirstInv
WHERE a.FinancialYear=@y";
                    }
                    List<InventoryOperationItem> list = new List<InventoryOperationItem>();
                    using (SqlDataReader reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            Guid operationId = GetGuid(reader["OperationId"]);
                            // Rows whose id is null or not a GUID are skipped rather than failing
                            // the whole list.
                            if (operationId == Guid.Empty) continue;
                            list.Add(new InventoryOperationItem
                            {
                                Kind = kind,
                                OperationId = operationId,
                                OperationNo = Convert.ToString(reader["OperationNo"]),
                                OperationDate = Convert.ToString(reader["OperationDate"]),
                                Description = Convert.ToString(reader["Description"]),
                                TypeText = Convert.ToString(reader["TypeText"]),
                                FromWarehouseCode = Convert.ToString(reader["FromWarehouseCode"]),
                                FromWarehouseName = Convert.ToString(reader["FromWarehouseName"]),
                                ToWarehouseCode = Convert.ToString(reader["ToWarehouseCode"]),
                                ToWarehouseName = Convert.ToString(reader["ToWarehouseName"]),
                                ExtraText = Convert.ToString(reader["ExtraText"]),
                                ItemCount = Convert.ToInt32(reader["ItemCount"], CultureInfo.InvariantCulture),
                                TotalQuantity = Convert.ToDecimal(reader["TotalQuantity"], CultureInfo.InvariantCulture),
                                TotalAmount = Convert.ToDecimal(reader["TotalAmount"], CultureInfo.InvariantCulture),
                                HasAccountingDocument = Convert.ToBoolean(reader["HasAccountingDocument"], CultureInfo.InvariantCulture),
                                HasSerial = Convert.ToBoolean(reader["HasSerial"], CultureInfo.InvariantCulture)
                            });
                        }
                    }
                    return list;
                }
            }
        }

        /// <summary>
        /// Returns every non-empty id in the master table, with no year filter. LoadComparison uses
        /// this so that existence is judged over all years.
        /// </summary>
        private List<Guid> ReadAllOperationIds(ConnectionProfile profile, InventoryOperationKind kind)
        {
            OperationConfig config = GetConfig(kind);
            List<Guid> ids = new List<Guid>();
            using (SqlConnection connection = new SqlConnection(connectionService.BuildConnectionString(profile)))
            {
                connection.Open();
                EnsureTable(connection, config.MasterTable);
                using (SqlCommand command = connection.CreateCommand())
                {
                    command.CommandText = "SELECT [" + EscapeIdentifier(config.MasterIdColumn) + "] FROM dbo.[" + EscapeIdentifier(config.MasterTable) + "]";
                    using (SqlDataReader reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            Guid id = GetGuid(reader[0]);
                            if (id != Guid.Empty) ids.Add(id);
                        }
                    }
                }
            }
            return ids;
        }

        /// <summary>
        /// Maps each supported kind to its tables and columns. Only the stock adjustment has no
        /// detail tables and no FinancialYear column; any other kind value throws.
        /// </summary>
        private static OperationConfig GetConfig(InventoryOperationKind kind)
        {
            if (kind == InventoryOperationKind.WarehouseTransfer) return new OperationConfig { Kind = kind, MasterTable = "tblTransfer", MasterIdColumn = "GTransferID", NumberColumn = "TransferNo", DateColumn = "TransferDate", DetailTable1 = "tblTransferItems", DetailForeignKeyColumn = "GTransferID", OperKind = 135, HasFinancialYearColumn = true };
            if (kind == InventoryOperationKind.StockAdjustment) return new OperationConfig { Kind = kind, MasterTable = "StockInventoryBalancing", MasterIdColumn = "GStockInventoryBalancingID", NumberColumn = "StockInventoryBalancingNo", DateColumn = "DateRegister", OperKind = 136, HasFinancialYearColumn = false };
            if (kind == InventoryOperationKind.AssemblyCut) return new OperationConfig { Kind = kind, MasterTable = "KalaAssembly", MasterIdColumn = "GKalaAssemblyID", NumberColumn = "KalaAssemblyNo", DateColumn = "KalaAssemblyDate", DetailTable1 = "KalaAssemblyConsum", DetailTable2 = "KalaAssemblyProduct", DetailForeignKeyColumn = "GKalaAssemblyID", OperKind = 140, HasFinancialYearColumn = true };
            throw new InvalidOperationException("نوع عملیات انبار پشتیبانی نمی‌شود.");
        }

        /// <summary>
        /// Reads whole rows of a source table for the given ids on a fresh connection. No ids, or a
        /// table missing from the source, gives an empty table instead of an error.
        /// </summary>
        private DataTable ReadRowsForDependencies(ConnectionProfile sourceProfile, string table, string idColumn, HashSet<Guid> ids)
        {
            if (ids == null || ids.Count == 0) return new DataTable(table);
            string connectionString = connectionService.BuildConnectionString(sourceProfile);
            using (SqlConnection connection = new SqlConnection(connectionString))
            {
                connection.Open();
                if (!TableExists(connection, null, table)) return new DataTable(table);
                return ReadSelectedRows(connection, table, idColumn, ids.ToList(), null, null, null, null);
            }
        }

        /// <summary>
        /// Maps each group id (GDetailID) to the distinct sub-detail ids that belong to it. A
        /// sub-detail linked to several groups is listed under each of them; a row with an empty
        /// group id is filed under Guid.Empty.
        /// </summary>
        private Dictionary<Guid, List<Guid>> ReadSubDetailGroups(ConnectionProfile sourceProfile, IEnumerable<Guid> ids)
        {
            Dictionary<Guid, List<Guid>> result = new Dictionary<Guid, List<Guid>>();
            string connectionString = connectionService.BuildConnectionString(sourceProfile);
            using (SqlConnection connection = new SqlConnection(connectionString))
            {
                connection.Open();
                EnsureTable(connection, "tblSubDetailGroup");
                // Ids are sent in batches of 700 parameters, which keeps each command below SQL
                // Server's limit of 2100 parameters per request.
                foreach (List<Guid> batch in Batch(ids.ToList(), 700))
                {
                    using (SqlCommand command = connection.CreateCommand())
                    {
                        List<string> parameters = AddGuidParameters(command, batch, "@s");
                        command.CommandText = "SELECT GSubDetailID, GDetailID FROM dbo.tblSubDetailGroup WHERE GSubDetailID IN (" + string.Join(",", parameters) + ")";
                        using (SqlDataReader reader = command.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                Guid subDetailId = GetGuid(reader["GSubDetailID"]);
                                Guid groupId = GetGuid(reader["GDetailID"]);
                                List<Guid> list;
                                if (!result.TryGetValue(groupId, out list)) { list = new List<Guid>(); result[groupId] = list; }
                                if (subDetailId != Guid.Empty && !list.Contains(subDetailId)) list.Add(subDetailId);
                            }
                        }
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Runs SELECT * with an IN list for each batch of 700 ids and fills one DataTable from all
        /// batches. The columns come from the first fill, and later fills append rows.
        /// </summary>
        private static DataTable ReadSelectedRows(SqlConnection connection, string tableName, string idColumn, IList<Guid> ids, string filterColumn, int? filterValue, string secondFilterColumn, int? secondFilterValue)
        {
            EnsureTable(connection, tableName);
            DataTable table = new DataTable(tableName);
            foreach (List<Guid> batch in Batch(ids, 700))
            {
                using (SqlCommand command = connection.CreateCommand())
                {
                    List<string> parameters = AddGuidParameters(command, batch, "@id");
                    string sql = "SELECT * FROM dbo.[" + EscapeIdentifier(tableName) + "] WHERE [" + EscapeIdentifier(idColumn) + "] IN (" + string.Join(",", parameters) + ")";
                    // Each filter is added only when both its column name and value are given; an
                    // integer filter is compared for equality.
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
                    using (SqlDataAdapter adapter = new SqlDataAdapter(command)) adapter.Fill(table);
                }
            }
            return table;
        }

        /// <summary>
        /// Returns an empty table when the source has no such table, so callers can treat the table
        /// as optional.
        /// </summary>
        private static DataTable ReadOptionalSelectedRows(SqlConnection connection, string tableName, string idColumn, IList<Guid> ids, string filterColumn, int? filterValue)
        {
            if (!TableExists(connection, null, tableName)) return new DataTable(tableName);
            return ReadSelectedRows(connection, tableName, idColumn, ids, filterColumn, filterValue, null, null);
        }

        /// <summary>
        /// Inserts the rows into a destination table and returns how many were written. It returns
        /// 0 when the destination column list is null or there are no rows. The write column list
        /// is built once from the first row's table, because all rows share that schema.
        /// </summary>
        private static int InsertChildren(SqlConnection destination, SqlTransaction transaction, string tableName, IList<TableColumn> destinationColumns, IEnumerable<DataRow> rows, int destinationCompanyId, Guid? destinationGlobalCompanyId, IDictionary<string, object> overrides = null)
        {
            if (destinationColumns == null) return 0;
            List<DataRow> list = (rows ?? Enumerable.Empty<DataRow>()).ToList();
            if (list.Count == 0) return 0;
            List<TableColumn> writeColumns = BuildWriteColumns(destinationColumns, list[0].Table.Columns, destinationGlobalCompanyId, overrides == null ? new string[0] : overrides.Keys);
            int count = 0;
            foreach (DataRow row in list) { InsertGenericRow(destination, transaction, tableName, row, writeColumns, destinationCompanyId, destinationGlobalCompanyId, overrides); count++; }
            return count;
        }

        /// <summary>
        /// Filters rows by a GUID column with a linear scan. If the table is empty or lacks the
        /// column, no rows are returned.
        /// </summary>
        private static IEnumerable<DataRow> RowsFor(DataTable table, string column, Guid id)
        {
            if (table == null || table.Rows.Count == 0 || !table.Columns.Contains(column)) return Enumerable.Empty<DataRow>();
            return table.Rows.Cast<DataRow>().Where(x => GetGuid(x, column) == id);
        }

        /// <summary>
        /// Groups rows by a GUID column, dropping rows whose value is empty or unparseable, and
        /// keeps source order within each list.
        /// </summary>
        private static Dictionary<Guid, List<DataRow>> GroupRows(DataTable table, string column)
        {
            Dictionary<Guid, List<DataRow>> result = new Dictionary<Guid, List<DataRow>>();
            if (table == null || table.Rows.Count == 0 || !table.Columns.Contains(column)) return result;
            foreach (DataRow row in table.Rows)
            {
                Guid id = GetGuid(row, column);
                if (id == Guid.Empty) continue;
                List<DataRow> list;
                if (!result.TryGetValue(id, out list)) { list = new List<DataRow>(); result[id] = list; }
                list.Add(row);
            }
            return result;
        }

        /// <summary>
        /// Obtains the next number for a column through SqlServer2008Compatibility.GetNextInt64 on
        /// the caller's transaction. When a year is given, the lookup is limited to FinancialYear =
        /// that year.
        /// </summary>
        private static long GetNextOperationNumber(SqlConnection connection, SqlTransaction transaction, string table, string column, int? financialYear)
        {
            if (financialYear.HasValue)
                return SqlServer2008Compatibility.GetNextInt64(
                    connection,
                    transaction,
                    table,
                    column,
                    "FinancialYear=@FinancialYear",
                    new SqlParameter("@FinancialYear", SqlDbType.Int) { Value = financialYear.Value });

            return SqlServer2008Compatibility.GetNextInt64(
                connection,
                transaction,
                table,
                column,
                null);
        }

        private static long GetNextNumericColumn(SqlConnection connection, SqlTransaction transaction, string table, string column, int financialYear)
        {
            return SqlServer2008Compatibility.GetNextInt64(
                connection,
                transaction,
                table,
                column,
                "FinancialYear=@FinancialYear",
                new SqlParameter("@FinancialYear", SqlDbType.Int) { Value = financialYear });
        }
        /// <summary>
        /// Pads values from 0 to 999999 to six digits, so 42 becomes "000042". Negative numbers and
        /// numbers above 999999 are written without padding, so 1234567 stays "1234567".
        /// </summary>
        private static string FormatSixDigit(long number) { return number >= 0 && number <= 999999 ? number.ToString("D6", CultureInfo.InvariantCulture) : number.ToString(CultureInfo.InvariantCulture); }

        private static void InsertGenericRow(SqlConnection connection, SqlTransaction transaction, string tableName, DataRow sourceRow, IList<TableColumn> writeColumns, int destinationCompanyId, Guid? destinationGlobalCompanyId, IDictionary<string, object> overrides)
        {
            using (SqlCommand command = connection.CreateCommand())
            {
                command.Transaction = transaction;
                List<string> names = new List<string>();
                List<string> parameters = new List<string>();
                int i = 0;
                foreach (TableColumn column in writeColumns)
                {
                    string parameterName = "@p" + (i++).ToString();
                    names.Add("[" + EscapeIdentifier(column.Name) + "]");
                    parameters.Add(parameterName);
                    object value;
                    // The empty block is intentional: TryGetValue has already placed the override
                    // value in value.
                    if (overrides != null && overrides.TryGetValue(column.Name, out value)) { }
                    else if (string.Equals(column.Name, "CompanyID", StringComparison.OrdinalIgnoreCase)) value = destinationCompanyId;
                    else if (string.Equals(column.Name, "GCompanyID", StringComparison.OrdinalIgnoreCase) && destinationGlobalCompanyId.HasValue) value = destinationGlobalCompanyId.Value;
                    else { DataColumn source = FindColumn(sourceRow.Table.Columns, column.Name); value = source == null ? DBNull.Value : sourceRow[source]; }
                    // The parameter type follows the destination column's type name; any type
                    // missing from MapSqlType is sent as NVarChar.
                    SqlParameter p = command.Parameters.Add(parameterName, MapSqlType(column.TypeName));
                    p.Value = value ?? DBNull.Value;
                }
                command.CommandText = "INSERT INTO dbo.[" + EscapeIdentifier(tableName) + "] (" + string.Join(",", names) + ") VALUES (" + string.Join(",", parameters) + ")";
                command.CommandTimeout = 120;
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Chooses which destination columns to write. Identity, computed, generated, timestamp and
        /// rowversion columns are always skipped. A column is written only when the source has it,
        /// an override sets it, it is CompanyID, or it is GCompanyID and a global company id was
        /// given; any other column is left to its default or NULL.
        /// </summary>
        private static List<TableColumn> BuildWriteColumns(IList<TableColumn> destinationColumns, DataColumnCollection sourceColumns, Guid? destinationGlobalCompanyId, IEnumerable<string> overrideColumns)
        {
            HashSet<string> overrides = new HashSet<string>(overrideColumns ?? new string[0], StringComparer.OrdinalIgnoreCase);
            List<TableColumn> result = new List<TableColumn>();
            foreach (TableColumn column in destinationColumns ?? new List<TableColumn>())
            {
                if (column.IsIdentity || column.IsComputed || column.IsGenerated) continue;
                if (string.Equals(column.TypeName, "timestamp", StringComparison.OrdinalIgnoreCase) || string.Equals(column.TypeName, "rowversion", StringComparison.OrdinalIgnoreCase)) continue;
                if (FindColumn(sourceColumns, column.Name) != null || overrides.Contains(column.Name) || string.Equals(column.Name, "CompanyID", StringComparison.OrdinalIgnoreCase) || (string.Equals(column.Name, "GCompanyID", StringComparison.OrdinalIgnoreCase) && destinationGlobalCompanyId.HasValue)) result.Add(column);
            }
            return result;
        }

        /// <summary>
        /// Returns at once when there are no source rows. If there are rows but the destination
        /// table is missing, it throws before any column check.
        /// </summary>
        private static void ValidateOptionalDestinationColumns(string tableName, IList<TableColumn> destinationColumns, DataTable sourceRows, Guid? destinationGlobalCompanyId, IEnumerable<string> overrideColumns)
        {
            if (sourceRows == null || sourceRows.Rows.Count == 0) return;
            if (destinationColumns == null) throw new InvalidOperationException("جدول " + tableName + " در مبدأ داده وابسته دارد ولی همین جدول در مقصد وجود ندارد.");
            ValidateDestinationColumns(tableName, destinationColumns, sourceRows.Columns, destinationGlobalCompanyId, overrideColumns);
        }

        /// <summary>
        /// Throws on the first destination column that must be supplied but cannot be. Such a
        /// column is not nullable, has no default, and is not identity, computed, generated or
        /// rowversion. It also cannot be matched to a source column, an override, CompanyID, or
        /// GCompanyID with a global company id. The skip rules mirror BuildWriteColumns, so a table
        /// that passes here gets a value for every required column.
        /// </summary>
        private static void ValidateDestinationColumns(string tableName, IList<TableColumn> destinationColumns, DataColumnCollection sourceColumns, Guid? destinationGlobalCompanyId, IEnumerable<string> overrideColumns)
        {
            HashSet<string> overrides = new HashSet<string>(overrideColumns ?? new string[0], StringComparer.OrdinalIgnoreCase);
            foreach (TableColumn column in destinationColumns)
            {
                if (column.IsIdentity || column.IsComputed || column.IsGenerated || column.IsNullable || column.HasDefault) continue;
                if (string.Equals(column.TypeName, "timestamp", StringComparison.OrdinalIgnoreCase) || string.Equals(column.TypeName, "rowversion", StringComparison.OrdinalIgnoreCase)) continue;
                if (FindColumn(sourceColumns, column.Name) != null || overrides.Contains(column.Name)) continue;
                if (string.Equals(column.Name, "CompanyID", StringComparison.OrdinalIgnoreCase)) continue;
                if (string.Equals(column.Name, "GCompanyID", StringComparison.OrdinalIgnoreCase) && destinationGlobalCompanyId.HasValue) continue;
                throw new InvalidOperationException("ستون اجباری «" + column.Name + "» در " + tableName + " مقصد از مبدأ قابل تأمین نیست. انتقال متوقف شد.");
            }
        }

        private static List<TableColumn> ReadTableColumns(SqlConnection connection, SqlTransaction transaction, string tableName)
        {
            // The generated-column test is an SQL fragment chosen by
            // SqlServerMetadataCompatibility for the connected server and bound to the alias C.
            string isGeneratedExpression = SqlServerMetadataCompatibility.GetIsGeneratedSql(connection, transaction, "C");
            string sql = @"
SELECT C.name AS ColumnName,T.name AS TypeName,C.is_nullable,C.is_identity,C.is_computed,
       CASE WHEN C.default_object_id=0 THEN 0 ELSE 1 END AS HasDefault,
       " + isGeneratedExpression + @" AS IsGenerated
FROM sys.columns C INNER JOIN sys.types T ON C.user_type_id=T.user_type_id
WHERE C.object_id=OBJECT_ID(@TableName) ORDER BY C.column_id;";
            List<TableColumn> result = new List<TableColumn>();
            using (SqlCommand command = new SqlCommand(sql, connection))
            {
                command.Transaction = transaction;
                // OBJECT_ID receives "dbo." plus the name. If the table does not exist, the query
                // returns no rows and the list is empty.
                command.Parameters.Add("@TableName", SqlDbType.NVarChar, 300).Value = "dbo." + tableName;
                using (SqlDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read()) result.Add(new TableColumn { Name = Convert.ToString(reader["ColumnName"]), TypeName = Convert.ToString(reader["TypeName"]), IsNullable = Convert.ToBoolean(reader["is_nullable"]), IsIdentity = Convert.ToBoolean(reader["is_identity"]), IsComputed = Convert.ToBoolean(reader["is_computed"]), HasDefault = Convert.ToInt32(reader["HasDefault"], CultureInfo.InvariantCulture) != 0, IsGenerated = Convert.ToInt32(reader["IsGenerated"], CultureInfo.InvariantCulture) != 0 });
                }
            }
            return result;
        }

        /// <summary>
        /// Used for tables that exist in the source only optionally; once source rows are present,
        /// the destination must have the table too.
        /// </summary>
        private static List<TableColumn> RequireOptionalTableColumns(SqlConnection connection, SqlTransaction transaction, string table)
        {
            if (!TableExists(connection, transaction, table)) throw new InvalidOperationException("جدول dbo." + table + " برای داده وابسته در مبدأ وجود دارد ولی در مقصد پیدا نشد.");
            return ReadTableColumns(connection, transaction, table);
        }

        /// <summary>
        /// Inserts each KalaSerial row whose GKalaSerialID is not yet in the destination. If the
        /// trimmed serial number is already used there under a different GUID, it throws; a blank
        /// serial number skips that check.
        /// </summary>
        private static void EnsureKalaSerialDependencies(SqlConnection destination, SqlTransaction transaction, DataTable sourceRows, IList<TableColumn> destinationColumns, int destinationCompanyId, Guid? destinationGlobalCompanyId, InventoryOperationTransferResult result)
        {
            if (sourceRows == null || sourceRows.Rows.Count == 0) return;
            foreach (DataRow row in sourceRows.Rows)
            {
                Guid id = GetGuid(row, "GKalaSerialID");
                if (id == Guid.Empty || RecordExists(destination, transaction, "KalaSerial", "GKalaSerialID", id)) continue;
                string serial = GetString(row, "SerialNo").Trim();
                if (serial.Length > 0)
                {
                    using (SqlCommand command = destination.CreateCommand())
                    {
                        command.Transaction = transaction;
                        // The destination value is trimmed on both sides before comparing, so
                        // stored padding does not hide a duplicate serial number.
                        command.CommandText = "SELECT TOP 1 GKalaSerialID FROM dbo.KalaSerial WHERE LTRIM(RTRIM(SerialNo))=@s";
                        command.Parameters.Add("@s", SqlDbType.NVarChar, 100).Value = serial;
                        object existing = command.ExecuteScalar();
                        if (existing != null && existing != DBNull.Value && GetGuid(existing) != id) throw new InvalidOperationException("تعارض سریال «" + serial + "»: در مقصد با GUID دیگری ثبت شده است.");
                    }
                }
                InsertGenericRow(destination, transaction, "KalaSerial", row, BuildWriteColumns(destinationColumns, sourceRows.Columns, destinationGlobalCompanyId, new string[0]), destinationCompanyId, destinationGlobalCompanyId, null);
                result.InsertedKalaSerialDependencyCount++;
            }
        }

        /// <summary>
        /// Collects the distinct non-empty GUIDs of one source column and requires each to exist in
        /// the destination table. A missing column or no values skips the check, and the first
        /// missing id throws with its title.
        /// </summary>
        private static void ValidateGuidReferences(SqlConnection destination, DataTable rows, string sourceColumn, string table, string keyColumn, string title)
        {
            if (rows == null || !rows.Columns.Contains(sourceColumn)) return;
            HashSet<Guid> values = CollectGuids(rows, sourceColumn);
            if (values.Count == 0) return;
            if (!TableExists(destination, null, table)) throw new InvalidOperationException("جدول مرجع dbo." + table + " در مقصد وجود ندارد.");
            foreach (Guid id in values) if (!RecordExists(destination, null, table, keyColumn, id)) throw new InvalidOperationException(title + " با GUID «" + id + "» در مقصد وجود ندارد.");
        }

        /// <summary>
        /// Checks distinct non-null integer codes one at a time. Unlike the GUID check, the
        /// destination table must exist whenever the source column exists, even if every value is
        /// null.
        /// </summary>
        private static void ValidateIntReferences(SqlConnection destination, DataTable rows, string sourceColumn, string table, string keyColumn, string title)
        {
            if (rows == null || !rows.Columns.Contains(sourceColumn)) return;
            if (!TableExists(destination, null, table)) throw new InvalidOperationException("جدول مرجع dbo." + table + " در مقصد وجود ندارد.");
            foreach (int value in rows.Rows.Cast<DataRow>().Where(r => r[sourceColumn] != DBNull.Value).Select(r => Convert.ToInt32(r[sourceColumn], CultureInfo.InvariantCulture)).Distinct())
            {
                using (SqlCommand command = destination.CreateCommand())
                {
                    command.CommandText = "SELECT TOP 1 1 FROM dbo.[" + EscapeIdentifier(table) + "] WHERE [" + EscapeIdentifier(keyColumn) + "]=@v";
                    command.Parameters.Add("@v", SqlDbType.Int).Value = value;
                    if (command.ExecuteScalar() == null) throw new InvalidOperationException(title + " با کد «" + value.ToString() + "» در مقصد وجود ندارد.");
                }
            }
        }

        /// <summary>
        /// The empty GUID is never looked up and always counts as not existing.
        /// </summary>
        private static bool RecordExists(SqlConnection connection, SqlTransaction transaction, string table, string column, Guid id)
        {
            if (id == Guid.Empty) return false;
            using (SqlCommand command = connection.CreateCommand()) { command.Transaction = transaction; command.CommandText = "SELECT TOP 1 1 FROM dbo.[" + EscapeIdentifier(table) + "] WHERE [" + EscapeIdentifier(column) + "]=@id"; command.Parameters.Add("@id", SqlDbType.UniqueIdentifier).Value = id; return command.ExecuteScalar() != null; }
        }

        /// <summary>
        /// OBJECT_ID with type 'U' matches only user tables in the dbo schema.
        /// </summary>
        private static bool TableExists(SqlConnection connection, SqlTransaction transaction, string table)
        {
            using (SqlCommand command = connection.CreateCommand()) { command.Transaction = transaction; command.CommandText = "SELECT CASE WHEN OBJECT_ID(@t,'U') IS NULL THEN 0 ELSE 1 END"; command.Parameters.Add("@t", SqlDbType.NVarChar, 300).Value = "dbo." + table; return Convert.ToInt32(command.ExecuteScalar(), CultureInfo.InvariantCulture) == 1; }
        }

        /// <summary>
        /// Existence check run outside any transaction; a missing table throws with its dbo name.
        /// </summary>
        private static void EnsureTable(SqlConnection connection, string table) { if (!TableExists(connection, null, table)) throw new InvalidOperationException("جدول dbo." + table + " در دیتابیس پیدا نشد."); }

        /// <summary>
        /// Case-insensitive column lookup that returns null when nothing matches.
        /// </summary>
        private static DataColumn FindColumn(DataColumnCollection columns, string name) { foreach (DataColumn c in columns) if (string.Equals(c.ColumnName, name, StringComparison.OrdinalIgnoreCase)) return c; return null; }

        /// <summary>
        /// Candidates are tried in the order given, so an earlier candidate wins when several are
        /// present. The name is returned with the casing it has in the list.
        /// </summary>
        private static string FindFirstColumn(IEnumerable<string> columns, params string[] candidates)
        {
            foreach (string c in candidates) foreach (string name in columns) if (string.Equals(name, c, StringComparison.OrdinalIgnoreCase)) return name;
            return null;
        }

        /// <summary>
        /// Turns a SQL Server type name into the parameter type. Names are compared in lower case,
        /// and any unlisted name, including null, becomes NVarChar.
        /// </summary>
        private static SqlDbType MapSqlType(string typeName)
        {
            switch ((typeName ?? string.Empty).ToLowerInvariant())
            {
                case "uniqueidentifier": return SqlDbType.UniqueIdentifier;
                case "bigint": return SqlDbType.BigInt;
                case "int": return SqlDbType.Int;
                case "smallint": return SqlDbType.SmallInt;
                case "tinyint": return SqlDbType.TinyInt;
                case "bit": return SqlDbType.Bit;
                case "decimal":
                case "numeric": return SqlDbType.Decimal;
                case "money": return SqlDbType.Money;
                case "smallmoney": return SqlDbType.SmallMoney;
                case "float": return SqlDbType.Float;
                case "real": return SqlDbType.Real;
                case "date": return SqlDbType.Date;
                case "datetime": return SqlDbType.DateTime;
                case "datetime2": return SqlDbType.DateTime2;
                case "smalldatetime": return SqlDbType.SmallDateTime;
                case "time": return SqlDbType.Time;
                case "binary": return SqlDbType.Binary;
                case "varbinary": return SqlDbType.VarBinary;
                case "char": return SqlDbType.Char;
                case "varchar": return SqlDbType.VarChar;
                case "nchar": return SqlDbType.NChar;
                case "text": return SqlDbType.Text;
                case "ntext": return SqlDbType.NText;
                case "xml": return SqlDbType.Xml;
                default: return SqlDbType.NVarChar;
            }
        }

        private static HashSet<Guid> CollectGuids(DataTable table, string column)
        { HashSet<Guid> result = new HashSet<Guid>(); AddGuids(result, table, column); return result; }

        /// <summary>
        /// Adds each non-empty GUID in the column to the set. A null table or a missing column adds
        /// nothing.
        /// </summary>
        private static void AddGuids(HashSet<Guid> result, DataTable table, string column)
        {
            if (table == null || !table.Columns.Contains(column)) return;
            foreach (DataRow row in table.Rows) { Guid id = GetGuid(row[column]); if (id != Guid.Empty) result.Add(id); }
        }

        private static Guid GetGuid(DataRow row, string column) { return row == null || !row.Table.Columns.Contains(column) ? Guid.Empty : GetGuid(row[column]); }

        /// <summary>
        /// Accepts a Guid or text that parses as one. Null, DBNull and anything unparseable all
        /// become Guid.Empty, which the rest of the code treats as no reference.
        /// </summary>
        private static Guid GetGuid(object value)
        { if (value == null || value == DBNull.Value) return Guid.Empty; if (value is Guid) return (Guid)value; Guid id; return Guid.TryParse(Convert.ToString(value, CultureInfo.InvariantCulture), out id) ? id : Guid.Empty; }

        /// <summary>
        /// Returns the empty string for a missing row, a missing column or DBNull, so callers can
        /// call Trim without a null check.
        /// </summary>
        private static string GetString(DataRow row, string column) { return row == null || !row.Table.Columns.Contains(column) || row[column] == DBNull.Value ? string.Empty : Convert.ToString(row[column], CultureInfo.CurrentCulture) ?? string.Empty; }

        /// <summary>
        /// DateTime values become yyyyMMddHHmmss text so they sort chronologically. Other values
        /// are sorted as their text, and missing values sort first as the empty string.
        /// </summary>
        private static string GetOperationDateForSort(DataRow row, OperationConfig config)
        { if (row == null || !row.Table.Columns.Contains(config.DateColumn) || row[config.DateColumn] == DBNull.Value) return string.Empty; object value = row[config.DateColumn]; return value is DateTime ? ((DateTime)value).ToString("yyyyMMddHHmmss", CultureInfo.InvariantCulture) : (Convert.ToString(value, CultureInfo.CurrentCulture) ?? string.Empty); }

        /// <summary>
        /// Surrounding spaces are trimmed before parsing, so " 17 " gives 17. Text that is not an
        /// integer gives long.MaxValue, so it sorts after every real number.
        /// </summary>
        private static long ParseLong(string value) { long result; return long.TryParse((value ?? string.Empty).Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out result) ? result : long.MaxValue; }
        private static List<Guid> NormalizeIds(IEnumerable<Guid> ids, InventoryOperationKind kind) { List<Guid> result = (ids ?? Enumerable.Empty<Guid>()).Where(x => x != Guid.Empty).Distinct().ToList(); if (result.Count == 0) throw new InvalidOperationException("حداقل یک " + GetKindTitle(kind) + " را انتخاب کنید."); return result; }
        private static string GetKindTitle(InventoryOperationKind kind) { return kind == InventoryOperationKind.WarehouseTransfer ? "انتقال بین انبار" : kind == InventoryOperationKind.StockAdjustment ? "تعدیل موجودی" : "مونتاژ و برش"; }
        private static List<string> AddGuidParameters(SqlCommand command, IList<Guid> ids, string prefix) { List<string> result = new List<string>(); for (int i = 0; i < ids.Count; i++) { string name = prefix + i.ToString(); command.Parameters.Add(name, SqlDbType.UniqueIdentifier).Value = ids[i]; result.Add(name); } return result; }
        /// <summary>
        /// Splits the list into consecutive chunks, so 1500 ids with size 700 give chunks of 700,
        /// 700 and 100.
        /// </summary>
        private static IEnumerable<List<Guid>> Batch(IList<Guid> ids, int size) { for (int i = 0; i < ids.Count; i += size) yield return ids.Skip(i).Take(Math.Min(size, ids.Count - i)).ToList(); }
        /// <summary>
        /// Doubles each closing bracket so the name stays inside its [ ] quoting; for example, a]b
        /// becomes a]]b.
        /// </summary>
        private static string EscapeIdentifier(string value) { return (value ?? string.Empty).Replace("]", "]]"); }
        /// <summary>
        /// Both profiles need a server and a database name, and they must not point to the same
        /// database, as decided by ConnectionProfile.PointsToSameDatabase.
        /// </summary>
        private static void ValidateProfiles(ConnectionProfile source, ConnectionProfile destination) { if (source == null || string.IsNullOrWhiteSpace(source.ServerName) || string.IsNullOrWhiteSpace(source.DatabaseName)) throw new InvalidOperationException("اتصال مبدأ کامل نیست."); if (destination == null || string.IsNullOrWhiteSpace(destination.ServerName) || string.IsNullOrWhiteSpace(destination.DatabaseName)) throw new InvalidOperationException("اتصال مقصد کامل نیست."); if (source.PointsToSameDatabase(destination)) throw new InvalidOperationException("مبدأ و مقصد نباید یک دیتابیس باشند."); }
        /// <summary>
        /// Only positive years pass; the side text is placed in the error message.
        /// </summary>
        private static void ValidateFinancialYear(int year, string side) { if (year <= 0) throw new InvalidOperationException("سال مالی " + side + " معتبر نیست."); }
    }
}
