/*
 * Copies chosen stock receipts from a source SQL Server database into a destination database for a
 * given financial year, together with their item lines, side tables, serial rows and linked
 * accounting documents. LoadComparison reads the receipts on both sides and marks each source
 * receipt by whether its GReceiptStockID already exists anywhere in the destination.
 * TransferSelected runs in a fixed order. It first reads all affected source rows over one
 * connection, then calls the coding, sub-detail, warehouse and item master services to bring
 * referenced master data across, then checks destination lookups and column compatibility, and
 * finally inserts everything in one serializable destination transaction with fresh receipt and
 * document numbers. Rows are copied generically: destination column metadata decides which columns
 * are written, and each value comes from an override, the destination company ids or the
 * same-named source column.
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
    /// Holds no per-call state of its own beyond the helper services, and every public call opens
    /// and disposes its own connections. The checks in this class report failures as
    /// InvalidOperationException, with the message in the user's language.
    /// </summary>
    public sealed class InventoryReceiptTransferService
    {
        /// <summary>
        /// OperKind value that marks receipt rows in SanadKala, KalaSerial and Serial. It filters
        /// those tables when reading and is written back into OperKind on insert. The SQL text in
        /// ReadReceipts repeats the same literal, so the two must be changed together.
        /// </summary>
        private const int ReceiptOperKind = 133;

        /// <summary>
        /// Turns a ConnectionProfile into a connection string; each method here opens its own
        /// SqlConnection from that string.
        /// </summary>
        private readonly SqlServerConnectionService connectionService = new SqlServerConnectionService();
        /// <summary>
        /// Compares and copies warehouse and item master rows before any receipt that references
        /// them is inserted.
        /// </summary>
        private readonly InventoryMasterDataService inventoryMasterDataService = new InventoryMasterDataService();
        /// <summary>
        /// Plans and copies the coding rows named by the account GUIDs collected from receipts and
        /// their related rows.
        /// </summary>
        private readonly AccountingCodingTransferService codingTransferService = new AccountingCodingTransferService();
        /// <summary>
        /// Copies detail groups and their sub-details that the selected receipts and warehouses
        /// reference.
        /// </summary>
        private readonly AccountingMasterDataService accountingMasterDataService = new AccountingMasterDataService();

        /// <summary>
        /// Reads one financial year's receipts from each side and returns two sorted lists for
        /// display. No data is written. Every destination receipt is marked as existing, because it
        /// is already in the destination by definition.
        /// </summary>
        public InventoryReceiptComparisonResult LoadComparison(
            ConnectionProfile sourceProfile,
            ConnectionProfile destinationProfile,
            int sourceFinancialYear,
            int destinationFinancialYear)
        {
            ValidateProfiles(sourceProfile, destinationProfile);
            ValidateFinancialYear(sourceFinancialYear, "مبدأ");
            ValidateFinancialYear(destinationFinancialYear, "مقصد");

            List<InventoryReceiptItem> source = ReadReceipts(sourceProfile, sourceFinancialYear);
            List<InventoryReceiptItem> destination = ReadReceipts(destinationProfile, destinationFinancialYear);
            // The id set covers every destination receipt in every year, not only
            // destinationFinancialYear. A source receipt already copied into another destination
            // year therefore still shows as existing, and TransferSelected would skip it too.
            HashSet<Guid> destinationIds = new HashSet<Guid>(ReadAllReceiptIds(destinationProfile));
            foreach (InventoryReceiptItem item in source)
            {
                item.ComparisonStatus = destinationIds.Contains(item.GReceiptStockId)
                    ? InventoryReceiptComparisonStatus.ExistsInDestination
                    : InventoryReceiptComparisonStatus.ReadyToTransfer;
            }

            foreach (InventoryReceiptItem item in destination)
            {
                item.ComparisonStatus = InventoryReceiptComparisonStatus.ExistsInDestination;
            }

            InventoryReceiptComparisonResult result = new InventoryReceiptComparisonResult();
            // Receipts are ordered by date text, then by numeric receipt number, then by number
            // text as a tiebreak. For example, numbers "9" and "10" on one date sort 9 before 10,
            // which a text sort would reverse. Dates are compared as text, not as parsed dates.
            result.SourceItems.AddRange(source.OrderBy(x => x.ReceiptStockDate, StringComparer.CurrentCultureIgnoreCase)
                                              .ThenBy(x => ParseLong(x.ReceiptStockNo))
                                              .ThenBy(x => x.ReceiptStockNo, StringComparer.CurrentCultureIgnoreCase));
            result.DestinationItems.AddRange(destination.OrderBy(x => x.ReceiptStockDate, StringComparer.CurrentCultureIgnoreCase)
                                                        .ThenBy(x => ParseLong(x.ReceiptStockNo))
                                                        .ThenBy(x => x.ReceiptStockNo, StringComparer.CurrentCultureIgnoreCase));
            return result;
        }

        /// <summary>
        /// Receipts that already exist in the destination are counted and skipped, so repeating a
        /// call with the same selection inserts nothing new. destinationCompanyId is written into
        /// CompanyID on every inserted row that has that column. destinationGlobalCompanyId is
        /// written into GCompanyID only when it has a value. Per-table insert counts and the new
        /// receipt numbers are returned in the result.
        /// </summary>
        public InventoryReceiptTransferResult TransferSelected(
            ConnectionProfile sourceProfile,
            ConnectionProfile destinationProfile,
            IEnumerable<Guid> selectedReceiptIds,
            int sourceFinancialYear,
            int destinationFinancialYear,
            int destinationCompanyId,
            Guid? destinationGlobalCompanyId)
        {
            ValidateProfiles(sourceProfile, destinationProfile);
            ValidateFinancialYear(sourceFinancialYear, "مبدأ");
            ValidateFinancialYear(destinationFinancialYear, "مقصد");
            // Empty GUIDs and duplicates are dropped before the count check below. For example, a
            // selection of A, A, B becomes two ids, so exactly two header rows are expected back.
            // An empty selection throws here.
            List<Guid> ids = NormalizeIds(selectedReceiptIds);
            string sourceConnectionString = connectionService.BuildConnectionString(sourceProfile);
            DataTable selectedMasters;
            DataTable selectedItems;
            DataTable selectedOtherCosts;
            DataTable selectedTakmil;
            DataTable selectedSanadKala;
            DataTable selectedKalaSerials;
            DataTable selectedSerials;
            DataTable selectedSanads;
            DataTable selectedSanadRows;

            // All source reads happen on this single connection, which is closed before any
            // destination write. From here on the DataTables carry the copied data.
            using (SqlConnection source = new SqlConnection(sourceConnectionString))
            {
                source.Open();
                EnsureTable(source, "tblReceiptStock");
                EnsureTable(source, "tblReceiptStockItem");
                // The year filter means a selected receipt from another year is not returned. That
                // makes the count check below fail instead of letting the receipt be left out
                // silently.
                selectedMasters = ReadSelectedRows(source, "tblReceiptStock", "GReceiptStockID", ids, "FinancialYear", sourceFinancialYear, null, null);
                // A mismatch means some selected id no longer exists in the source or belongs to
                // another year. The transfer stops before anything is written and asks for a
                // reload.
                if (selectedMasters.Rows.Count != ids.Count)
                {
                    throw new InvalidOperationException("یک یا چند رسید انتخاب‌شده دیگر در مبدأ وجود ندارد یا مربوط به سال مالی انتخاب‌شده نیست. اطلاعات را بازخوانی کنید.");
                }

                selectedItems = ReadSelectedRows(source, "tblReceiptStockItem", "GReceiptStockID", ids, null, null, null, null);
                // Optional side tables. When a table is missing in the source, an empty DataTable
                // with no columns comes back and contributes no rows later. OtherCostStock links
                // to the receipt through the column spelled GRecieptStockId, which is used exactly
                // as it stands.
                selectedOtherCosts = ReadOptionalSelectedRows(source, "OtherCostStock", "GRecieptStockId", ids, null, null);
                selectedTakmil = ReadOptionalSelectedRows(source, "TakmilDetail", "GOperID", ids, null, null);
                // Only rows whose OperKind equals ReceiptOperKind belong to receipts. Their
                // GOperID holds the receipt's GReceiptStockID.
                selectedSanadKala = ReadOptionalSelectedRows(source, "SanadKala", "GOperID", ids, "OperKind", ReceiptOperKind);
                selectedKalaSerials = ReadOptionalSelectedRows(source, "KalaSerial", "GOperID", ids, "OperKind", ReceiptOperKind);
                selectedSerials = ReadOptionalSelectedRows(source, "Serial", "GOperID", ids, "OperKind", ReceiptOperKind);
                // Linked accounting documents are found through the header's GSanadID. Receipts
                // without one add nothing, because CollectGuids skips empty values.
                HashSet<Guid> sanadIds = CollectGuids(selectedMasters, "GSanadID");
                // With no linked documents, tblSanad is never queried and an empty table is used,
                // so a source without accounting tables can still transfer receipts that have no
                // document.
                selectedSanads = sanadIds.Count == 0
                    ? new DataTable("tblSanad")
                    : ReadSelectedRows(source, "tblSanad", "GSanadID", sanadIds.ToList(), null, null, null, null);
                // Every distinct GSanadID must resolve to a source document. For example, three
                // receipts sharing two documents need exactly two rows back; otherwise the
                // transfer stops before any write.
                if (sanadIds.Count > 0 && selectedSanads.Rows.Count != sanadIds.Count)
                {
                    throw new InvalidOperationException("حداقل یک رسید دارای GSanadID است ولی سند مربوط در tblSanad مبدأ پیدا نشد. برای جلوگیری از ثبت ناقص، انتقال متوقف شد.");
                }

                // Document lines are read by the same document ids. A document with no lines is
                // accepted, because the line count is not checked.
                selectedSanadRows = sanadIds.Count == 0
                    ? new DataTable("tblSanadrad")
                    : ReadSelectedRows(source, "tblSanadrad", "GSanadID", sanadIds.ToList(), null, null, null, null);
            }

            // RequestedCount is the distinct id count after NormalizeIds, not the raw selection
            // size.
            InventoryReceiptTransferResult result = new InventoryReceiptTransferResult { RequestedCount = ids.Count };
            // Master data is brought across before the receipt transaction opens and through the
            // other services' own connections. Whatever those services do is therefore not part of
            // the transaction opened below. Any missing source master row or coding conflict
            // throws here, before the destination is touched by this method.
            EnsureBaseDependencies(sourceProfile, destinationProfile, selectedMasters, selectedItems, selectedOtherCosts, selectedSanadRows, destinationCompanyId, destinationGlobalCompanyId, result);

            string destinationConnectionString = connectionService.BuildConnectionString(destinationProfile);
            using (SqlConnection destination = new SqlConnection(destinationConnectionString))
            {
                destination.Open();
                // These checks run before BeginTransaction, which is why they and EnsureTable use
                // no transaction. Once a transaction is open, every command on this connection
                // must carry it, so the calls inside the block pass it explicitly.
                EnsureTable(destination, "tblReceiptStock");
                EnsureTable(destination, "tblReceiptStockItem");
                ValidateReferenceLookups(destination, selectedMasters, selectedItems, selectedOtherCosts);
                // Serializable isolation keeps the ranges read through this transaction, such as
                // the numbering queries and existence checks, locked until commit or rollback.
                using (SqlTransaction transaction = destination.BeginTransaction(IsolationLevel.Serializable))
                {
                    try
                    {
                        // First new receipt number for the destination year. It is incremented
                        // only when a receipt is actually inserted, so skipped receipts consume no
                        // numbers.
                        long nextReceipt = GetNextOperationNumber(destination, transaction, "tblReceiptStock", "ReceiptStockNo", destinationFinancialYear);
                        string sourceSerialColumn = null;
                        string destinationSerialColumn = null;
                        long nextAccountingSerial = 0;
                        // Both accounting tables must exist together in the destination. This
                        // matters only when a selected receipt links to a document.
                        bool destinationHasAccounting = TableExists(destination, transaction, "tblSanad") && TableExists(destination, transaction, "tblSanadrad");
                        if (selectedSanads.Rows.Count > 0)
                        {
                            if (!destinationHasAccounting)
                            {
                                throw new InvalidOperationException("رسید انتخاب‌شده سند حسابداری دارد ولی tblSanad/tblSanadrad در مقصد پیدا نشد.");
                            }

                            // The serial column may be named SanadMosalsal or MosalsalNo, and the
                            // source and destination may use different names. The source value is
                            // copied into whichever name the destination has.
                            destinationSerialColumn = FindFirstColumn(ReadTableColumns(destination, transaction, "tblSanad").Select(x => x.Name), "SanadMosalsal", "MosalsalNo");
                            if (string.IsNullOrWhiteSpace(destinationSerialColumn))
                            {
                                throw new InvalidOperationException("ستون SanadMosalsal/MosalsalNo در tblSanad مقصد پیدا نشد.");
                            }

                            sourceSerialColumn = FindFirstColumn(selectedSanads.Columns.Cast<DataColumn>().Select(x => x.ColumnName), "SanadMosalsal", "MosalsalNo");
                            if (string.IsNullOrWhiteSpace(sourceSerialColumn))
                            {
                                throw new InvalidOperationException("ستون SanadMosalsal/MosalsalNo در tblSanad مبدأ پیدا نشد.");
                            }

                            // Document numbers come from tblSanad.SanadNo for the destination
                            // year. Like receipt numbers, they advance only when a document is
                            // actually inserted.
                            nextAccountingSerial = GetNextOperationNumber(destination, transaction, "tblSanad", "SanadNo", destinationFinancialYear);
                        }

                        // Column metadata is read once per table before the loop. A null list
                        // means the destination lacks that optional table, and InsertChildren
                        // treats a null list as nothing to write.
                        List<TableColumn> receiptHeaderColumns = ReadTableColumns(destination, transaction, "tblReceiptStock");
                        List<TableColumn> receiptItemColumns = ReadTableColumns(destination, transaction, "tblReceiptStockItem");
                        List<TableColumn> otherCostColumns = TableExists(destination, transaction, "OtherCostStock") ? ReadTableColumns(destination, transaction, "OtherCostStock") : null;
                        List<TableColumn> takmilColumns = TableExists(destination, transaction, "TakmilDetail") ? ReadTableColumns(destination, transaction, "TakmilDetail") : null;
                        List<TableColumn> sanadKalaColumns = TableExists(destination, transaction, "SanadKala") ? ReadTableColumns(destination, transaction, "SanadKala") : null;
                        List<TableColumn> kalaSerialColumns = TableExists(destination, transaction, "KalaSerial") ? ReadTableColumns(destination, transaction, "KalaSerial") : null;
                        List<TableColumn> serialColumns = TableExists(destination, transaction, "Serial") ? ReadTableColumns(destination, transaction, "Serial") : null;
                        // Accounting column lists are read only when there are rows to copy.
                        // Otherwise they stay null and are never reached, because no document or
                        // line is inserted.
                        List<TableColumn> sanadColumns = selectedSanads.Rows.Count > 0 ? ReadTableColumns(destination, transaction, "tblSanad") : null;
                        List<TableColumn> sanadRowColumns = selectedSanadRows.Rows.Count > 0 ? ReadTableColumns(destination, transaction, "tblSanadrad") : null;
                        // Fails before any insert when a required destination column has no value
                        // to receive. The override names passed here match the keys the insert
                        // code sets itself further down, so those columns count as supplied even
                        // if the source lacks them. If an override is added to an insert, it must
                        // be added to the matching list here as well.
                        ValidateDestinationColumns("tblReceiptStock", receiptHeaderColumns, selectedMasters.Columns, destinationGlobalCompanyId, new[] { "ReceiptStockNo", "FinancialYear", "SentStatusCode" });
                        ValidateDestinationColumns("tblReceiptStockItem", receiptItemColumns, selectedItems.Columns, destinationGlobalCompanyId, new string[0]);
                        ValidateOptionalDestinationColumns("OtherCostStock", otherCostColumns, selectedOtherCosts, destinationGlobalCompanyId, new string[0]);
                        ValidateOptionalDestinationColumns("TakmilDetail", takmilColumns, selectedTakmil, destinationGlobalCompanyId, new string[0]);
                        ValidateOptionalDestinationColumns("SanadKala", sanadKalaColumns, selectedSanadKala, destinationGlobalCompanyId, new[] { "FinancialYear", "OperKind" });
                        ValidateOptionalDestinationColumns("KalaSerial", kalaSerialColumns, selectedKalaSerials, destinationGlobalCompanyId, new[] { "OperKind" });
                        ValidateOptionalDestinationColumns("Serial", serialColumns, selectedSerials, destinationGlobalCompanyId, new[] { "FinancialYear", "OperKind" });

                        // Documents are keyed by GSanadID, keeping the first row if a key repeats.
                        // Document lines are grouped the same way, so each document's lines are
                        // inserted right after it.
                        Dictionary<Guid, DataRow> accountingById = selectedSanads.Rows.Cast<DataRow>().Where(x => GetGuid(x, "GSanadID") != Guid.Empty).GroupBy(x => GetGuid(x, "GSanadID")).ToDictionary(x => x.Key, x => x.First());
                        Dictionary<Guid, List<DataRow>> accountingRows = GroupRows(selectedSanadRows, "GSanadID");
                        // Receipts are inserted in date order, then numeric-number order, so the
                        // new numbers follow that order. For example, two receipts on one date
                        // numbered 15 and 7 in the source receive the next two destination numbers
                        // in the order 7, then 15.
                        foreach (DataRow receipt in selectedMasters.Rows.Cast<DataRow>().OrderBy(x => GetString(x, "ReceiptStockDate"), StringComparer.CurrentCultureIgnoreCase).ThenBy(x => ParseLong(GetString(x, "ReceiptStockNo"))))
                        {
                            Guid receiptId = GetGuid(receipt, "GReceiptStockID");
                            // This check runs inside the transaction and before a number is taken,
                            // so an existing receipt is only counted.
                            if (RecordExists(destination, transaction, "tblReceiptStock", "GReceiptStockID", receiptId))
                            {
                                result.AlreadyExistingCount++;
                                continue;
                            }

                            string newReceiptNo = FormatSixDigit(nextReceipt++);
                            Guid oldSanadId = GetGuid(receipt, "GSanadID");
                            // A document is inserted at most once. When two receipts share a
                            // GSanadID, the first inserts the document and the second finds it
                            // through RecordExists in the same transaction. A document already in
                            // the destination is neither copied again nor given extra lines, and
                            // the receipt still points to it through its copied GSanadID.
                            if (oldSanadId != Guid.Empty && accountingById.ContainsKey(oldSanadId) && !RecordExists(destination, transaction, "tblSanad", "GSanadID", oldSanadId))
                            {
                                DataRow sanad = accountingById[oldSanadId];
                                // SanadNo gets a fresh six-digit number, the serial keeps its
                                // source value under the destination's column name, and
                                // FinancialYear moves to the destination year. The three keys
                                // never collide, because the serial column is always one of the
                                // two candidate names.
                                Dictionary<string, object> sanadOverrides = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase)
                                {
                                    { "SanadNo", FormatSixDigit(nextAccountingSerial++) },
                                    { destinationSerialColumn, sanad[sourceSerialColumn] },
                                    { "FinancialYear", destinationFinancialYear }
                                };
                                InsertGenericRow(
                                    destination,
                                    transaction,
                                    "tblSanad",
                                    sanad,
                                    BuildWriteColumns(sanadColumns, selectedSanads.Columns, destinationGlobalCompanyId, sanadOverrides.Keys),
                                    destinationCompanyId,
                                    destinationGlobalCompanyId,
                                    sanadOverrides);
                                result.InsertedAccountingDocumentCount++;
                                List<DataRow> rows;
                                // Lines keep their source values, including GSanadID, so they stay
                                // attached to the document just inserted. Only CompanyID and
                                // GCompanyID are replaced.
                                if (accountingRows.TryGetValue(oldSanadId, out rows))
                                {
                                    foreach (DataRow rowLine in rows)
                                    {
                                        InsertGenericRow(
                                            destination,
                                            transaction,
                                            "tblSanadrad",
                                            rowLine,
                                            BuildWriteColumns(sanadRowColumns, selectedSanadRows.Columns, destinationGlobalCompanyId, new string[0]),
                                            destinationCompanyId,
                                            destinationGlobalCompanyId,
                                            null);
                                        result.InsertedAccountingDetailRowCount++;
                                    }
                                }
                            }

                            // The header keeps its source GReceiptStockID and GSanadID, takes the
                            // new number and the destination year, and has SentStatusCode written
                            // as NULL.
                            Dictionary<string, object> receiptOverrides = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase)
                            {
                                { "ReceiptStockNo", newReceiptNo },
                                { "FinancialYear", destinationFinancialYear },
                                { "SentStatusCode", DBNull.Value }
                            };
                            InsertGenericRow(
                                destination,
                                transaction,
                                "tblReceiptStock",
                                receipt,
                                BuildWriteColumns(receiptHeaderColumns, selectedMasters.Columns, destinationGlobalCompanyId, receiptOverrides.Keys),
                                destinationCompanyId,
                                destinationGlobalCompanyId,
                                receiptOverrides);

                            // Child rows are matched to this receipt by its GUID in each source
                            // table. Each call adds the number of rows it inserted, which is zero
                            // when the destination lacks the table or no rows match.
                            result.InsertedItemRowCount += InsertChildren(destination, transaction, "tblReceiptStockItem", receiptItemColumns, RowsFor(selectedItems, "GReceiptStockID", receiptId), destinationCompanyId, destinationGlobalCompanyId, null);
                            result.InsertedOtherCostRowCount += InsertChildren(destination, transaction, "OtherCostStock", otherCostColumns, RowsFor(selectedOtherCosts, "GRecieptStockId", receiptId), destinationCompanyId, destinationGlobalCompanyId, null);
                            result.InsertedTakmilRowCount += InsertChildren(destination, transaction, "TakmilDetail", takmilColumns, RowsFor(selectedTakmil, "GOperID", receiptId), destinationCompanyId, destinationGlobalCompanyId, null);
                            // Receipt-linked side rows are written with ReceiptOperKind, and
                            // SanadKala and Serial also get the destination year; KalaSerial gets
                            // only OperKind.
                            result.InsertedSanadKalaRowCount += InsertChildren(destination, transaction, "SanadKala", sanadKalaColumns, RowsFor(selectedSanadKala, "GOperID", receiptId), destinationCompanyId, destinationGlobalCompanyId, new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase) { { "FinancialYear", destinationFinancialYear }, { "OperKind", ReceiptOperKind } });
                            result.InsertedKalaSerialRowCount += InsertChildren(destination, transaction, "KalaSerial", kalaSerialColumns, RowsFor(selectedKalaSerials, "GOperID", receiptId), destinationCompanyId, destinationGlobalCompanyId, new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase) { { "OperKind", ReceiptOperKind } });
                            result.InsertedSerialRowCount += InsertChildren(destination, transaction, "Serial", serialColumns, RowsFor(selectedSerials, "GOperID", receiptId), destinationCompanyId, destinationGlobalCompanyId, new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase) { { "FinancialYear", destinationFinancialYear }, { "OperKind", ReceiptOperKind } });

                            result.InsertedCount++;
                            result.NewReceiptNumbers.Add(newReceiptNo);
                        }

                        // There is one commit after all receipts, so a failure at any point rolls
                        // back every receipt, document and child row inserted in this call.
                        transaction.Commit();
                    }
                    catch
                    {
                        // A failing rollback is swallowed so that the original exception is
                        // rethrown unchanged.
                        try { transaction.Rollback(); } catch { }
                        throw;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Collects every GUID the selected rows point to and makes sure the matching master rows
        /// reach the destination, in this order: accounting coding, then detail groups and
        /// sub-details, then warehouses, then items. Columns missing from a table are ignored by
        /// AddGuids, so optional reference columns need no special handling. Each stage adds its
        /// inserted plus updated count to the matching dependency counter on result. Missing source
        /// rows or coding conflicts throw.
        /// </summary>
        private void EnsureBaseDependencies(
            ConnectionProfile sourceProfile,
            ConnectionProfile destinationProfile,
            DataTable masters,
            DataTable items,
            DataTable otherCosts,
            DataTable accountingDetails,
            int destinationCompanyId,
            Guid? destinationGlobalCompanyId,
            InventoryReceiptTransferResult result)
        {
            // Warehouse ids come from both the headers (GInvID) and the item lines (GInvId),
            // merged into one set.
            HashSet<Guid> warehouseIds = CollectGuids(masters, "GInvID");
            AddGuids(warehouseIds, items, "GInvId");
            HashSet<Guid> kalaIds = CollectGuids(items, "GKalaID");
            // Warehouse rows are read so that their own account, sub-detail and customer
            // references can be collected. Customer rows are read only to pick up their
            // GSubDetailID.
            DataTable warehouses = ReadRowsForDependencies(sourceProfile, "tblInv", "GInvID", warehouseIds);
            HashSet<Guid> customerIds = CollectGuids(warehouses, "GCustomerID");
            DataTable customers = ReadRowsForDependencies(sourceProfile, "tblCustomer", "GCustomerID", customerIds);
            // Account GUIDs from headers, item lines, side costs, document lines and warehouses go
            // into one set, so a shared account is planned and copied once.
            HashSet<Guid> moinIds = new HashSet<Guid>();
            AddGuids(moinIds, masters, "GMoinId");
            AddGuids(moinIds, masters, "GAccId");
            AddGuids(moinIds, masters, "GPishPardakhtAccId");
            AddGuids(moinIds, items, "GAccID");
            AddGuids(moinIds, otherCosts, "GMoinId");
            AddGuids(moinIds, accountingDetails, "GAccID");
            AddGuids(moinIds, warehouses, "GAccID");
            AddGuids(moinIds, warehouses, "GKasrAccID");
            if (moinIds.Count > 0)
            {
                CodingTransferPlan plan = codingTransferService.PrepareTransfer(sourceProfile, destinationProfile, moinIds);
                // Any conflict stops the whole transfer before any coding is written. The message
                // lists at most the first 12 conflicts.
                if (plan.HasConflicts)
                {
                    throw new InvalidOperationException("تعارض در کدینگ موردنیاز رسید:" + Environment.NewLine + "- " + string.Join(Environment.NewLine + "- ", plan.ConflictMessages.Take(12)));
                }

                CodingTransferResult codingResult = codingTransferService.TransferMissingOnly(sourceProfile, destinationProfile, moinIds, destinationCompanyId, destinationGlobalCompanyId);
                // Both inserted and updated coding rows are counted as dependency work.
                result.DependencyCodingCount += codingResult.InsertedCount + codingResult.UpdatedCount;
            }

            // Sub-detail GUIDs are gathered from every tafzil and sub-detail column on headers,
            // lines, side costs, document lines, warehouses and customers.
            HashSet<Guid> subDetailIds = new HashSet<Guid>();
            AddGuids(subDetailIds, masters, "GCustID");
            AddGuids(subDetailIds, masters, "GTafzil5Id");
            AddGuids(subDetailIds, masters, "GTafzil6Id");
            AddGuids(subDetailIds, masters, "GInvTafzilId");
            AddGuids(subDetailIds, masters, "GInvTafzilId5");
            AddGuids(subDetailIds, masters, "GInvTafzilId6");
            AddGuids(subDetailIds, masters, "GPishPardakhtTafzilId");
            AddGuids(subDetailIds, masters, "GPishPardakhtTafzilId5");
            AddGuids(subDetailIds, masters, "GPishPardakhtTafzilId6");
            AddGuids(subDetailIds, items, "GSubDetailID");
            AddGuids(subDetailIds, items, "GSubDetailID5");
            AddGuids(subDetailIds, items, "GSubDetailID6");
            AddGuids(subDetailIds, otherCosts, "GTafzilId");
            AddGuids(subDetailIds, otherCosts, "GTafzil5Id");
            AddGuids(subDetailIds, otherCosts, "GTafzil6Id");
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
                // Each collected sub-detail must appear in the source tblSubDetailGroup. The
                // collected sets never contain Guid.Empty, so a FirstOrDefault result of
                // Guid.Empty means nothing is missing; the same reasoning applies to the warehouse
                // and item checks below.
                Dictionary<Guid, List<Guid>> groups = ReadSubDetailGroups(sourceProfile, subDetailIds);
                HashSet<Guid> found = new HashSet<Guid>(groups.SelectMany(x => x.Value));
                Guid missing = subDetailIds.FirstOrDefault(x => !found.Contains(x));
                if (missing != Guid.Empty)
                {
                    throw new InvalidOperationException("تفصیلی مورد استفاده در رسید/انبار با GUID «" + missing + "» در tblSubDetailGroup مبدأ پیدا نشد.");
                }

                // Parent detail groups are transferred before their sub-details are sent group by
                // group. A sub-detail whose group id reads as Guid.Empty counts as found but is
                // not sent under any group.
                List<Guid> detailIds = groups.Keys.Where(x => x != Guid.Empty).ToList();
                if (detailIds.Count > 0)
                {
                    accountingMasterDataService.TransferDetailGroups(sourceProfile, destinationProfile, detailIds, destinationCompanyId, destinationGlobalCompanyId);
                }

                foreach (KeyValuePair<Guid, List<Guid>> pair in groups)
                {
                    if (pair.Key == Guid.Empty || pair.Value.Count == 0)
                    {
                        continue;
                    }

                    AccountingMasterTransferResult detailResult = accountingMasterDataService.TransferSubDetails(
                        sourceProfile,
                        destinationProfile,
                        pair.Key,
                        pair.Value,
                        destinationCompanyId,
                        destinationGlobalCompanyId);
                    result.DependencySubDetailCount += detailResult.InsertedCount + detailResult.UpdatedCount;
                }
            }

            // The warehouse comparison lists all source warehouses. A referenced GUID absent from
            // that list stops the transfer, and only warehouses not already identical in the
            // destination are sent.
            InventoryMasterComparisonResult warehouseComparison = inventoryMasterDataService.LoadComparison(sourceProfile, destinationProfile, InventoryMasterKind.Warehouse);
            HashSet<Guid> availableSourceWarehouses = new HashSet<Guid>(warehouseComparison.SourceItems.Select(x => x.GlobalId));
            Guid missingWarehouse = warehouseIds.FirstOrDefault(x => !availableSourceWarehouses.Contains(x));
            if (missingWarehouse != Guid.Empty)
            {
                throw new InvalidOperationException("انبار مورد استفاده در رسید با GUID «" + missingWarehouse + "» در tblInv مبدأ پیدا نشد.");
            }

            List<Guid> warehousesToTransfer = warehouseComparison.SourceItems
                .Where(x => warehouseIds.Contains(x.GlobalId) && x.ComparisonStatus != MasterDataComparisonStatus.ExistsSame)
                .Select(x => x.GlobalId).Distinct().ToList();
            if (warehousesToTransfer.Count > 0)
            {
                InventoryMasterTransferResult warehouseResult = inventoryMasterDataService.TransferSelected(sourceProfile, destinationProfile, InventoryMasterKind.Warehouse, warehousesToTransfer, destinationCompanyId, destinationGlobalCompanyId);
                result.DependencyWarehouseCount += warehouseResult.InsertedCount + warehouseResult.UpdatedCount;
            }

            // Items follow the same rule as warehouses: every referenced GKalaID must exist in the
            // source, and only items that differ from or are missing in the destination are sent.
            InventoryMasterComparisonResult kalaComparison = inventoryMasterDataService.LoadComparison(sourceProfile, destinationProfile, InventoryMasterKind.Kala);
            List<Guid> kalaToTransfer = kalaComparison.SourceItems
                .Where(x => kalaIds.Contains(x.GlobalId) && x.ComparisonStatus != MasterDataComparisonStatus.ExistsSame)
                .Select(x => x.GlobalId).Distinct().ToList();
            HashSet<Guid> availableSourceKala = new HashSet<Guid>(kalaComparison.SourceItems.Select(x => x.GlobalId));
            Guid missingKala = kalaIds.FirstOrDefault(x => !availableSourceKala.Contains(x));
            if (missingKala != Guid.Empty)
            {
                throw new InvalidOperationException("کالای مورد استفاده در رسید با GUID «" + missingKala + "» در tblKala مبدأ پیدا نشد.");
            }

            if (kalaToTransfer.Count > 0)
            {
                InventoryMasterTransferResult kalaResult = inventoryMasterDataService.TransferSelected(sourceProfile, destinationProfile, InventoryMasterKind.Kala, kalaToTransfer, destinationCompanyId, destinationGlobalCompanyId);
                result.DependencyKalaCount += kalaResult.InsertedCount + kalaResult.UpdatedCount;
            }
        }

        /// <summary>
        /// Opens a separate source connection for each call. An empty id set yields an empty table
        /// with no columns, and later AddGuids calls on that table add nothing.
        /// </summary>
        private DataTable ReadRowsForDependencies(ConnectionProfile sourceProfile, string table, string idColumn, HashSet<Guid> ids)
        {
            if (ids == null || ids.Count == 0)
            {
                return new DataTable(table);
            }

            string sourceConnectionString = connectionService.BuildConnectionString(sourceProfile);
            using (SqlConnection source = new SqlConnection(sourceConnectionString))
            {
                source.Open();
                return ReadSelectedRows(source, table, idColumn, ids.ToList(), null, null, null, null);
            }
        }

        /// <summary>
        /// Maps each GDetailID to the distinct sub-detail GUIDs under it, querying in batches of
        /// 700 parameters. A row whose GDetailID is null or not a GUID is filed under Guid.Empty. A
        /// row with an empty sub-detail id still creates its group's key but adds no member, which
        /// is why callers skip groups with no members.
        /// </summary>
        private Dictionary<Guid, List<Guid>> ReadSubDetailGroups(ConnectionProfile sourceProfile, IEnumerable<Guid> ids)
        {
            Dictionary<Guid, List<Guid>> result = new Dictionary<Guid, List<Guid>>();
            string sourceConnectionString = connectionService.BuildConnectionString(sourceProfile);
            using (SqlConnection source = new SqlConnection(sourceConnectionString))
            {
                source.Open();
                EnsureTable(source, "tblSubDetailGroup");
                foreach (List<Guid> batch in Batch(ids.ToList(), 700))
                {
                    using (SqlCommand command = source.CreateCommand())
                    {
                        List<string> parameters = AddGuidParameters(command, batch, "@s");
                        command.CommandText = "SELECT GSubDetailID, GDetailID FROM dbo.tblSubDetailGroup WHERE GSubDetailID IN (" + string.Join(",", parameters) + ")";
                        using (SqlDataReader reader = command.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                Guid subDetailId = GetGuid(reader["GSubDetailID"]);
                                Guid detailId = GetGuid(reader["GDetailID"]);
                                List<Guid> list;
                                if (!result.TryGetValue(detailId, out list))
                                {
                                    list = new List<Guid>();
                                    result[detailId] = list;
                                }

                                if (subDetailId != Guid.Empty && !list.Contains(subDetailId))
                                {
                                    list.Add(subDetailId);
                                }
                            }
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// References that this class does not copy (currency type, bill, order, payment, secondary
        /// unit and side-cost type) must already exist in the destination. The first missing GUID
        /// throws. These checks run without a transaction, before the receipt transaction opens.
        /// </summary>
        private static void ValidateReferenceLookups(SqlConnection destination, DataTable masters, DataTable items, DataTable otherCosts)
        {
            ValidateGuidReferences(destination, masters, "GCurrencyTypeID", "CurrencyType", "GCurrencyTypeID", "نوع ارز رسید");
            ValidateGuidReferences(destination, masters, "GBillStockID", "BillStock", "GBillStockID", "صورت‌حساب/فاکتور خرید مرتبط");
            ValidateGuidReferences(destination, masters, "GOrderStockID", "tblOrderStock", "GOrderStockID", "حواله مرتبط");
            ValidateGuidReferences(destination, masters, "GPardakhtID", "tblPardakht", "GPardakhtID", "پرداخت مرتبط");
            ValidateGuidReferences(destination, items, "GKalaSecUnitID", "tblSecondaryUnits", "GSecUnitID", "واحد فرعی کالا");
            ValidateGuidReferences(destination, otherCosts, "GOtherCostStockTypeID", "OtherCostStockType", "GOtherCostStockTypeID", "نوع هزینه جانبی رسید");
        }

        /// <summary>
        /// A check is skipped when the source rows lack the column or the destination lacks the
        /// target table; for example, a destination without BillStock accepts any GBillStockID.
        /// Otherwise the method issues one query for each distinct non-empty GUID.
        /// </summary>
        private static void ValidateGuidReferences(SqlConnection destination, DataTable rows, string sourceColumn, string table, string keyColumn, string title)
        {
            if (rows == null || !rows.Columns.Contains(sourceColumn) || !TableExists(destination, null, table))
            {
                return;
            }

            foreach (Guid id in CollectGuids(rows, sourceColumn))
            {
                if (!RecordExists(destination, null, table, keyColumn, id))
                {
                    throw new InvalidOperationException(title + " با GUID «" + id + "» در مقصد وجود ندارد. ابتدا اطلاعات/عملیات پایه مرتبط را منتقل کنید.");
                }
            }
        }

        /// <summary>
        /// Reads one financial year's receipt list, with display fields and per-receipt totals, in
        /// a single query. Rows that have no match in a joined table yield empty strings rather
        /// than nulls.
        /// </summary>
        private List<InventoryReceiptItem> ReadReceipts(ConnectionProfile profile, int financialYear)
        {
            string connectionString = connectionService.BuildConnectionString(profile);
            using (SqlConnection connection = new SqlConnection(connectionString))
            {
                connection.Open();
                EnsureTable(connection, "tblReceiptStock");
                EnsureTable(connection, "tblReceiptStockItem");
                // When both Serial and KalaSerial exist, HasSerial is computed with EXISTS
                // subqueries on the receipt OperKind. Otherwise the same text is used with that
                // expression replaced by a constant 0, so a database without those tables can
                // still be listed. The Replace pattern must match the CASE text exactly,
                // indentation included, for the replacement to take effect.
                string serialCheck = TableExists(connection, null, "Serial") && TableExists(connection, null, "KalaSerial")
                    ? @"
SELECT r.GReceiptStockID,
       CONVERT(nvarchar(50),r.ReceiptStockNo) AS ReceiptStockNo,
       CONVERT(nvarchar(20),r.ReceiptStockDate) AS ReceiptStockDate,
       ISNULL(CONVERT(nvarchar(20),r.ReceiptStockTime),'') AS ReceiptStockTime,
       ISNULL(CONVERT(nvarchar(500),r.ReceiptStockDesc),'') AS ReceiptStockDesc,
       ISNULL(i.InvCode,'') AS InvCode,
       ISNULL(i.InvName,'') AS InvName,
       ISNULL(s.SubDetailCode,'') AS CustomerCode,
       ISNULL(s.SubDetailName,'') AS CustomerName,
       ISNULL(k.ReciveKindName,'') AS ReciveKindName,
       ISNULL(x.ItemCount,0) AS ItemCount,
       ISNULL(x.TotalQuantity,0) AS TotalQuantity,
       ISNULL(x.TotalAmount,0) AS TotalAmount,
       CASE WHEN ISNULL(r.GSanadID,'00000000-0000-0000-0000-000000000000')='00000000-0000-0000-0000-000000000000' THEN 0 ELSE 1 END AS HasAccountingDocument,
       CASE WHEN EXISTS(SELECT TOP 1 1 FROM dbo.Serial sr WHERE sr.GOperID=r.GReceiptStockID AND sr.OperKind=133)
                 OR EXISTS(SELECT TOP 1 1 FROM dbo.KalaSerial ks WHERE ks.GOperID=r.GReceiptStockID AND ks.OperKind=133)
            THEN 1 ELSE 0 END AS HasSerial
FROM dbo.tblReceiptStock r
LEFT JOIN dbo.tblInv i ON i.GInvID=r.GInvID
LEFT JOIN dbo.tblSubDetailGroup s ON s.GSubDetailID=r.GCustID
LEFT JOIN dbo.StockReciveKind k ON k.ReciveKindCode=r.ReciveKindCode
OUTER APPLY (
    SELECT COUNT_BIG(*) AS ItemCount,
           SUM(ISNULL(d.Quantityv1,0)) AS TotalQuantity,
           SUM(ISNULL(d.Quantityv1,0)*ISNULL(d.UnitPrice,0)+ISNULL(d.OtherCost,0)-ISNULL(d.DiscountPrice,0)+ISNULL(d.VATPrice,0)) AS TotalAmount
    FROM dbo.tblReceiptStockItem d WHERE d.GReceiptStockID=r.GReceiptStockID
) x
WHERE r.FinancialYear=@FinancialYear;"
                    : @"
SELECT r.GReceiptStockID,
       CONVERT(nvarchar(50),r.ReceiptStockNo) AS ReceiptStockNo,
       CONVERT(nvarchar(20),r.ReceiptStockDate) AS ReceiptStockDate,
       ISNULL(CONVERT(nvarchar(20),r.ReceiptStockTime),'') AS ReceiptStockTime,
       ISNULL(CONVERT(nvarchar(500),r.ReceiptStockDesc),'') AS ReceiptStockDesc,
       ISNULL(i.InvCode,'') AS InvCode,
       ISNULL(i.InvName,'') AS InvName,
       ISNULL(s.SubDetailCode,'') AS CustomerCode,
       ISNULL(s.SubDetailName,'') AS CustomerName,
       ISNULL(k.ReciveKindName,'') AS ReciveKindName,
       ISNULL(x.ItemCount,0) AS ItemCount,
       ISNULL(x.TotalQuantity,0) AS TotalQuantity,
       ISNULL(x.TotalAmount,0) AS TotalAmount,
       CASE WHEN ISNULL(r.GSanadID,'00000000-0000-0000-0000-000000000000')='00000000-0000-0000-0000-000000000000' THEN 0 ELSE 1 END AS HasAccountingDocument,
       CASE WHEN EXISTS(SELECT TOP 1 1 FROM dbo.Serial sr WHERE sr.GOperID=r.GReceiptStockID AND sr.OperKind=133)
                 OR EXISTS(SELECT TOP 1 1 FROM dbo.KalaSerial ks WHERE ks.GOperID=r.GReceiptStockID AND ks.OperKind=133)
            THEN 1 ELSE 0 END AS HasSerial
FROM dbo.tblReceiptStock r
LEFT JOIN dbo.tblInv i ON i.GInvID=r.GInvID
LEFT JOIN dbo.tblSubDetailGroup s ON s.GSubDetailID=r.GCustID
LEFT JOIN dbo.StockReciveKind k ON k.ReciveKindCode=r.ReciveKindCode
OUTER APPLY (
    SELECT COUNT_BIG(*) AS ItemCount,
           SUM(ISNULL(d.Quantityv1,0)) AS TotalQuantity,
           SUM(ISNULL(d.Quantityv1,0)*ISNULL(d.UnitPrice,0)+ISNULL(d.OtherCost,0)-ISNULL(d.DiscountPrice,0)+ISNULL(d.VATPrice,0)) AS TotalAmount
    FROM dbo.tblReceiptStockItem d WHERE d.GReceiptStockID=r.GReceiptStockID
) x
WHERE r.FinancialYear=@FinancialYear;".Replace(@"CASE WHEN EXISTS(SELECT TOP 1 1 FROM dbo.Serial sr WHERE sr.GOperID=r.GReceiptStockID AND sr.OperKind=133)
                 OR EXISTS(SELECT TOP 1 1 FROM dbo.KalaSerial ks WHERE ks.GOperID=r.GReceiptStockID AND ks.OperKind=133)
            THEN 1 ELSE 0 END AS HasSerial", "CAST(0 AS bit) AS HasSerial");
                // TotalAmount sums, for each item line, quantity times unit price plus other cost
                // minus discount plus VAT, treating nulls as zero. For example, quantity 2 at 100
                // with other cost 10, discount 5 and VAT 9 gives 214.
                List<InventoryReceiptItem> result = new List<InventoryReceiptItem>();
                using (SqlCommand command = new SqlCommand(serialCheck, connection))
                {
                    command.CommandTimeout = 120;
                    // The year is passed as a parameter, and the command may run for up to 120
                    // seconds.
                    command.Parameters.Add("@FinancialYear", SqlDbType.Int).Value = financialYear;
                    using (SqlDataReader reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // Rows whose id is null or not a GUID are left out of the list.
                            Guid id = GetGuid(reader["GReceiptStockID"]);
                            if (id == Guid.Empty)
                            {
                                continue;
                            }

                            // ItemCount arrives as bigint from COUNT_BIG and is narrowed to int.
                            // The DBNull checks turn missing aggregates into zero.
                            result.Add(new InventoryReceiptItem
                            {
                                GReceiptStockId = id,
                                ReceiptStockNo = Convert.ToString(reader["ReceiptStockNo"]),
                                ReceiptStockDate = Convert.ToString(reader["ReceiptStockDate"]),
                                ReceiptStockTime = Convert.ToString(reader["ReceiptStockTime"]),
                                ReceiptStockDesc = Convert.ToString(reader["ReceiptStockDesc"]),
                                WarehouseCode = Convert.ToString(reader["InvCode"]),
                                WarehouseName = Convert.ToString(reader["InvName"]),
                                CustomerCode = Convert.ToString(reader["CustomerCode"]),
                                CustomerName = Convert.ToString(reader["CustomerName"]),
                                ReceiveKindName = Convert.ToString(reader["ReciveKindName"]),
                                ItemCount = Convert.ToInt32(reader["ItemCount"] == DBNull.Value ? 0L : reader["ItemCount"], CultureInfo.InvariantCulture),
                                TotalQuantity = Convert.ToDecimal(reader["TotalQuantity"] == DBNull.Value ? decimal.Zero : reader["TotalQuantity"], CultureInfo.InvariantCulture),
                                TotalAmount = Convert.ToDecimal(reader["TotalAmount"] == DBNull.Value ? decimal.Zero : reader["TotalAmount"], CultureInfo.InvariantCulture),
                                HasAccountingDocument = Convert.ToBoolean(reader["HasAccountingDocument"]),
                                HasSerial = Convert.ToBoolean(reader["HasSerial"])
                            });
                        }
                    }
                }

                return result;
            }
        }

        /// <summary>
        /// Returns every receipt id in the database across all financial years, dropping ids that
        /// are null or not GUIDs.
        /// </summary>
        private List<Guid> ReadAllReceiptIds(ConnectionProfile profile)
        {
            string connectionString = connectionService.BuildConnectionString(profile);
            List<Guid> result = new List<Guid>();
            using (SqlConnection connection = new SqlConnection(connectionString))
            {
                connection.Open();
                EnsureTable(connection, "tblReceiptStock");
                using (SqlCommand command = new SqlCommand("SELECT GReceiptStockID FROM dbo.tblReceiptStock", connection))
                using (SqlDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        Guid id = GetGuid(reader[0]);
                        if (id != Guid.Empty)
                        {
                            result.Add(id);
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Runs SELECT * for the given ids batch by batch and fills one DataTable, so rows
        /// accumulate across batches and the schema comes from the first fill. Optional integer
        /// filters are ANDed on as parameters, while table and column names are bracket-quoted
        /// through EscapeIdentifier. An empty id list runs no query and returns a table with no
        /// columns.
        /// </summary>
        private static DataTable ReadSelectedRows(SqlConnection connection, string tableName, string idColumn, IList<Guid> ids, string filterColumn, int? filterValue, string secondFilterColumn, int? secondFilterValue)
        {
            EnsureTable(connection, tableName);
            DataTable table = new DataTable(tableName);
            // With 700 id parameters plus at most two filter parameters, each command stays well
            // under SQL Server's limit of 2100 parameters per request. For example, 1500 ids run
            // as three queries.
            foreach (List<Guid> batch in Batch(ids, 700))
            {
                using (SqlCommand command = connection.CreateCommand())
                {
                    List<string> parameters = AddGuidParameters(command, batch, "@id");
                    string sql = "SELECT * FROM dbo.[" + EscapeIdentifier(tableName) + "] WHERE [" + EscapeIdentifier(idColumn) + "] IN (" + string.Join(",", parameters) + ")";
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
                    using (SqlDataAdapter adapter = new SqlDataAdapter(command))
                    {
                        adapter.Fill(table);
                    }
                }
            }

            return table;
        }

        /// <summary>
        /// A missing table gives an empty DataTable named after it instead of an error. An existing
        /// table is read exactly like a required one, with at most one filter.
        /// </summary>
        private static DataTable ReadOptionalSelectedRows(SqlConnection connection, string tableName, string idColumn, IList<Guid> ids, string filterColumn, int? filterValue)
        {
            if (!TableExists(connection, null, tableName))
            {
                return new DataTable(tableName);
            }

            return ReadSelectedRows(connection, tableName, idColumn, ids, filterColumn, filterValue, null, null);
        }

        /// <summary>
        /// Returns 0 without writing when the destination table is absent (a null column list) or
        /// no rows match. Write columns are built once from the first row's table, which all rows
        /// share because they come from one DataTable. Each row is then inserted with the same
        /// overrides, and the method returns the count.
        /// </summary>
        private static int InsertChildren(SqlConnection destination, SqlTransaction transaction, string tableName, IList<TableColumn> destinationColumns, IEnumerable<DataRow> rows, int destinationCompanyId, Guid? destinationGlobalCompanyId, IDictionary<string, object> overrides)
        {
            if (destinationColumns == null)
            {
                return 0;
            }

            List<DataRow> materialized = (rows ?? Enumerable.Empty<DataRow>()).ToList();
            if (materialized.Count == 0)
            {
                return 0;
            }

            List<TableColumn> writeColumns = BuildWriteColumns(destinationColumns, materialized[0].Table.Columns, destinationGlobalCompanyId, overrides != null ? (IEnumerable<string>)overrides.Keys : new string[0]);
            int count = 0;
            foreach (DataRow row in materialized)
            {
                InsertGenericRow(destination, transaction, tableName, row, writeColumns, destinationCompanyId, destinationGlobalCompanyId, overrides);
                count++;
            }

            return count;
        }

        /// <summary>
        /// Lazily filters the rows whose column holds the given GUID; the scan runs when
        /// InsertChildren materializes the result. A table without the column, such as the
        /// column-less tables returned for missing source tables, yields nothing.
        /// </summary>
        private static IEnumerable<DataRow> RowsFor(DataTable table, string column, Guid id)
        {
            if (table == null || table.Rows.Count == 0 || !table.Columns.Contains(column))
            {
                return Enumerable.Empty<DataRow>();
            }

            return table.Rows.Cast<DataRow>().Where(x => GetGuid(x, column) == id);
        }

        /// <summary>
        /// Groups rows by a GUID column, skipping rows where it is empty or unparsable. A null
        /// table, an empty table or a missing column yields an empty dictionary.
        /// </summary>
        private static Dictionary<Guid, List<DataRow>> GroupRows(DataTable table, string column)
        {
            Dictionary<Guid, List<DataRow>> result = new Dictionary<Guid, List<DataRow>>();
            if (table == null || table.Rows.Count == 0 || !table.Columns.Contains(column))
            {
                return result;
            }

            foreach (DataRow row in table.Rows)
            {
                Guid id = GetGuid(row, column);
                if (id == Guid.Empty)
                {
                    continue;
                }

                List<DataRow> list;
                if (!result.TryGetValue(id, out list))
                {
                    list = new List<DataRow>();
                    result[id] = list;
                }

                list.Add(row);
            }

            return result;
        }

        /// <summary>
        /// Delegates to SqlServer2008Compatibility.GetNextInt64 for the given column, restricted to
        /// rows of the given financial year and run on the caller's transaction. The caller uses
        /// the result as the first new number and increments from there.
        /// </summary>
        private static long GetNextOperationNumber(SqlConnection connection, SqlTransaction transaction, string table, string column, int financialYear)
        {
            return SqlServer2008Compatibility.GetNextInt64(
                connection, transaction, table, column, "FinancialYear=@FinancialYear",
                new SqlParameter("@FinancialYear", SqlDbType.Int) { Value = financialYear });
        }

        /// <summary>
        /// Pads 0 to 999999 to six digits; for example, 42 becomes "000042". Values outside that
        /// range are written plainly, so 1234567 stays "1234567" and -1 stays "-1".
        /// </summary>
        private static string FormatSixDigit(long number)
        {
            return number >= 0 && number <= 999999 ? number.ToString("D6", CultureInfo.InvariantCulture) : number.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Builds one parameterized INSERT for the given write columns. Each value is chosen in
        /// this order: an override, then destinationCompanyId for CompanyID, then
        /// destinationGlobalCompanyId for GCompanyID when it has a value, then the same-named
        /// source column matched case-insensitively, or NULL when the source has no such column.
        /// Parameter types come from MapSqlType applied to the destination type name.
        /// </summary>
        private static void InsertGenericRow(SqlConnection connection, SqlTransaction transaction, string tableName, DataRow sourceRow, IList<TableColumn> writeColumns, int destinationCompanyId, Guid? destinationGlobalCompanyId, IDictionary<string, object> overrides)
        {
            using (SqlCommand command = connection.CreateCommand())
            {
                command.Transaction = transaction;
                List<string> columnNames = new List<string>();
                List<string> parameterNames = new List<string>();
                int parameterIndex = 0;
                foreach (TableColumn column in writeColumns)
                {
                    string parameterName = "@p" + parameterIndex++;
                    columnNames.Add("[" + EscapeIdentifier(column.Name) + "]");
                    parameterNames.Add(parameterName);
                    object value;
                    // TryGetValue has already placed the override in value, so this branch needs
                    // no body.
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
                        DataColumn sourceColumn = FindColumn(sourceRow.Table.Columns, column.Name);
                        value = sourceColumn == null ? DBNull.Value : sourceRow[sourceColumn];
                    }

                    SqlParameter parameter = command.Parameters.Add(parameterName, MapSqlType(column.TypeName));
                    // A null value, such as a null override, is sent as DBNull.
                    parameter.Value = value ?? DBNull.Value;
                }

                command.CommandText = "INSERT INTO dbo.[" + EscapeIdentifier(tableName) + "] (" + string.Join(",", columnNames) + ") VALUES (" + string.Join(",", parameterNames) + ")";
                command.CommandTimeout = 120;
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Chooses the destination columns an insert may write. Identity, computed, generated and
        /// timestamp or rowversion columns are left to the server. Of the rest, only columns that
        /// InsertGenericRow can fill are kept: those present in the source, overridden, named
        /// CompanyID, or named GCompanyID when a global company id is given. Destination columns
        /// outside that set are omitted from the INSERT and so take their defaults or NULL.
        /// </summary>
        private static List<TableColumn> BuildWriteColumns(IList<TableColumn> destinationColumns, DataColumnCollection sourceColumns, Guid? destinationGlobalCompanyId, IEnumerable<string> overrideColumns)
        {
            HashSet<string> overrides = new HashSet<string>(overrideColumns ?? new string[0], StringComparer.OrdinalIgnoreCase);
            List<TableColumn> result = new List<TableColumn>();
            foreach (TableColumn column in destinationColumns ?? new List<TableColumn>())
            {
                if (column.IsIdentity || column.IsComputed || column.IsGenerated)
                {
                    continue;
                }

                if (string.Equals(column.TypeName, "timestamp", StringComparison.OrdinalIgnoreCase) ||
                    string.Equals(column.TypeName, "rowversion", StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }

                if (FindColumn(sourceColumns, column.Name) != null ||
                    overrides.Contains(column.Name) ||
                    string.Equals(column.Name, "CompanyID", StringComparison.OrdinalIgnoreCase) ||
                    (string.Equals(column.Name, "GCompanyID", StringComparison.OrdinalIgnoreCase) && destinationGlobalCompanyId.HasValue))
                {
                    result.Add(column);
                }
            }

            return result;
        }

        /// <summary>
        /// Tables with no source rows pass even when the destination lacks them. A destination
        /// without a table that does have source rows throws.
        /// </summary>
        private static void ValidateOptionalDestinationColumns(string tableName, IList<TableColumn> destinationColumns, DataTable sourceRows, Guid? destinationGlobalCompanyId, IEnumerable<string> overrideColumns)
        {
            if (sourceRows == null || sourceRows.Rows.Count == 0)
            {
                return;
            }

            if (destinationColumns == null)
            {
                throw new InvalidOperationException("جدول " + tableName + " در مبدأ داده وابسته به رسید دارد ولی همین جدول در مقصد وجود ندارد.");
            }

            ValidateDestinationColumns(tableName, destinationColumns, sourceRows.Columns, destinationGlobalCompanyId, overrideColumns);
        }

        /// <summary>
        /// Only required columns matter; nullable, defaulted, identity, computed, generated and
        /// timestamp columns are skipped. A required column passes when the source has it, an
        /// override names it, it is CompanyID, or it is GCompanyID with a global id given. The
        /// first column that fails throws. Only column presence is checked, not whether source
        /// values fit the destination types.
        /// </summary>
        private static void ValidateDestinationColumns(string tableName, IList<TableColumn> destinationColumns, DataColumnCollection sourceColumns, Guid? destinationGlobalCompanyId, IEnumerable<string> overrideColumns)
        {
            HashSet<string> overrides = new HashSet<string>(overrideColumns ?? new string[0], StringComparer.OrdinalIgnoreCase);
            foreach (TableColumn column in destinationColumns)
            {
                if (column.IsIdentity || column.IsComputed || column.IsGenerated || column.IsNullable || column.HasDefault)
                {
                    continue;
                }

                if (string.Equals(column.TypeName, "timestamp", StringComparison.OrdinalIgnoreCase) ||
                    string.Equals(column.TypeName, "rowversion", StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }

                if (FindColumn(sourceColumns, column.Name) != null || overrides.Contains(column.Name))
                {
                    continue;
                }

                if (string.Equals(column.Name, "CompanyID", StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }

                if (string.Equals(column.Name, "GCompanyID", StringComparison.OrdinalIgnoreCase) && destinationGlobalCompanyId.HasValue)
                {
                    continue;
                }

                throw new InvalidOperationException("ستون اجباری «" + column.Name + "» در " + tableName + " مقصد از مبدأ قابل تأمین نیست. انتقال برای جلوگیری از ثبت ناقص متوقف شد.");
            }
        }

        /// <summary>
        /// Reads column metadata for a dbo table in column order from sys.columns, with TypeName
        /// taken from sys.types by user_type_id. The IsGenerated expression comes from
        /// SqlServerMetadataCompatibility for the alias C. A missing table yields an empty list,
        /// because OBJECT_ID returns NULL.
        /// </summary>
        private static List<TableColumn> ReadTableColumns(SqlConnection connection, SqlTransaction transaction, string tableName)
        {
            string generatedAlwaysSql = SqlServerMetadataCompatibility.GetIsGeneratedSql(connection, transaction, "C");
            string sql = @"
SELECT C.name AS ColumnName,T.name AS TypeName,C.is_nullable,C.is_identity,C.is_computed,
       CASE WHEN C.default_object_id=0 THEN 0 ELSE 1 END AS HasDefault,
       " + generatedAlwaysSql + @" AS IsGenerated
FROM sys.columns C INNER JOIN sys.types T ON C.user_type_id=T.user_type_id
WHERE C.object_id=OBJECT_ID(@TableName) ORDER BY C.column_id;";
            List<TableColumn> result = new List<TableColumn>();
            using (SqlCommand command = new SqlCommand(sql, connection))
            {
                command.Transaction = transaction;
                command.Parameters.Add("@TableName", SqlDbType.NVarChar, 300).Value = "dbo." + tableName;
                using (SqlDataReader reader = command.ExecuteReader())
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
        /// Guid.Empty is reported as absent without querying, so receipts without a document skip
        /// the lookup. ExecuteScalar returns null when no row matches.
        /// </summary>
        private static bool RecordExists(SqlConnection connection, SqlTransaction transaction, string table, string column, Guid id)
        {
            if (id == Guid.Empty)
            {
                return false;
            }

            using (SqlCommand command = connection.CreateCommand())
            {
                command.Transaction = transaction;
                command.CommandText = "SELECT TOP 1 1 FROM dbo.[" + EscapeIdentifier(table) + "] WHERE [" + EscapeIdentifier(column) + "]=@id";
                command.Parameters.Add("@id", SqlDbType.UniqueIdentifier).Value = id;
                return command.ExecuteScalar() != null;
            }
        }

        /// <summary>
        /// OBJECT_ID with type 'U' finds user tables in schema dbo only, so a view with the same
        /// name counts as missing.
        /// </summary>
        private static bool TableExists(SqlConnection connection, SqlTransaction transaction, string table)
        {
            using (SqlCommand command = connection.CreateCommand())
            {
                command.Transaction = transaction;
                command.CommandText = "SELECT CASE WHEN OBJECT_ID(@t,'U') IS NULL THEN 0 ELSE 1 END";
                command.Parameters.Add("@t", SqlDbType.NVarChar, 300).Value = "dbo." + table;
                return Convert.ToInt32(command.ExecuteScalar(), CultureInfo.InvariantCulture) == 1;
            }
        }

        /// <summary>
        /// Runs without a transaction, so it is called only before the receipt transaction starts.
        /// </summary>
        private static void EnsureTable(SqlConnection connection, string table)
        {
            if (!TableExists(connection, null, table))
            {
                throw new InvalidOperationException("جدول dbo." + table + " در دیتابیس پیدا نشد.");
            }
        }

        /// <summary>
        /// Case-insensitive linear search that returns null when no column has the name.
        /// </summary>
        private static DataColumn FindColumn(DataColumnCollection columns, string name)
        {
            foreach (DataColumn column in columns)
            {
                if (string.Equals(column.ColumnName, name, StringComparison.OrdinalIgnoreCase))
                {
                    return column;
                }
            }

            return null;
        }

        /// <summary>
        /// Candidate order sets priority, so SanadMosalsal wins over MosalsalNo when both exist.
        /// The column's own spelling is returned, so later lookups use the exact name.
        /// </summary>
        private static string FindFirstColumn(IEnumerable<string> columns, params string[] candidates)
        {
            foreach (string candidate in candidates)
            {
                foreach (string column in columns)
                {
                    if (string.Equals(column, candidate, StringComparison.OrdinalIgnoreCase))
                    {
                        return column;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Type names are matched case-insensitively. Any name not listed, including nvarchar
        /// itself, maps to NVarChar.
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

        /// <summary>
        /// Returns the distinct non-empty GUIDs found in one column, or an empty set when the table
        /// or column is missing.
        /// </summary>
        private static HashSet<Guid> CollectGuids(DataTable table, string column)
        {
            HashSet<Guid> result = new HashSet<Guid>();
            AddGuids(result, table, column);
            return result;
        }

        /// <summary>
        /// Adds to an existing set, so several tables and columns can be merged into one distinct
        /// id set. Empty and unparsable values are skipped.
        /// </summary>
        private static void AddGuids(HashSet<Guid> result, DataTable table, string column)
        {
            if (table == null || !table.Columns.Contains(column))
            {
                return;
            }

            foreach (DataRow row in table.Rows)
            {
                Guid id = GetGuid(row[column]);
                if (id != Guid.Empty)
                {
                    result.Add(id);
                }
            }
        }

        /// <summary>
        /// A row without the column reads as Guid.Empty rather than throwing.
        /// </summary>
        private static Guid GetGuid(DataRow row, string column)
        {
            if (row == null || !row.Table.Columns.Contains(column)) return Guid.Empty;
            return GetGuid(row[column]);
        }

        /// <summary>
        /// Guid values pass through unchanged, and anything else is parsed from its invariant
        /// string form. For example, a string holding a GUID parses, while 42 or DBNull gives
        /// Guid.Empty.
        /// </summary>
        private static Guid GetGuid(object value)
        {
            if (value == null || value == DBNull.Value) return Guid.Empty;
            if (value is Guid) return (Guid)value;
            Guid parsed;
            return Guid.TryParse(Convert.ToString(value, CultureInfo.InvariantCulture), out parsed) ? parsed : Guid.Empty;
        }

        /// <summary>
        /// Null rows, missing columns and DBNull all read as an empty string; other values use
        /// current-culture formatting.
        /// </summary>
        private static string GetString(DataRow row, string column)
        {
            if (row == null || !row.Table.Columns.Contains(column) || row[column] == DBNull.Value) return string.Empty;
            return Convert.ToString(row[column], CultureInfo.CurrentCulture) ?? string.Empty;
        }

        /// <summary>
        /// The text is trimmed and parsed as an invariant integer. Anything unparsable, such as
        /// "A12" or null, becomes long.MaxValue, so it sorts after every numeric receipt number.
        /// </summary>
        private static long ParseLong(string value)
        {
            long result;
            return long.TryParse((value ?? string.Empty).Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out result) ? result : long.MaxValue;
        }

        /// <summary>
        /// The result never contains Guid.Empty or duplicates, and it must have at least one id,
        /// otherwise an exception is thrown.
        /// </summary>
        private static List<Guid> NormalizeIds(IEnumerable<Guid> ids)
        {
            List<Guid> result = (ids ?? Enumerable.Empty<Guid>()).Where(x => x != Guid.Empty).Distinct().ToList();
            if (result.Count == 0) throw new InvalidOperationException("حداقل یک رسید انبار را انتخاب کنید.");
            return result;
        }

        private static List<string> AddGuidParameters(SqlCommand command, IList<Guid> ids, string prefix)
        {
            List<string> parameters = new List<string>();
            for (int i = 0; i < ids.Count; i++)
            {
                string name = prefix + i;
                command.Parameters.Add(name, SqlDbType.UniqueIdentifier).Value = ids[i];
                parameters.Add(name);
            }

            return parameters;
        }

        /// <summary>
        /// Yields consecutive slices of at most the given size; for example, 1500 ids with size 700
        /// give slices of 700, 700 and 100.
        /// </summary>
        private static IEnumerable<List<Guid>> Batch(IList<Guid> ids, int size)
        {
            for (int i = 0; i < ids.Count; i += size) yield return ids.Skip(i).Take(Math.Min(size, ids.Count - i)).ToList();
        }

        /// <summary>
        /// Doubles each closing bracket so the name can sit inside [...]; for example, a]b becomes
        /// a]]b.
        /// </summary>
        private static string EscapeIdentifier(string value) => (value ?? string.Empty).Replace("]", "]]");

        /// <summary>
        /// Both profiles need a server and a database name. The call is rejected when
        /// PointsToSameDatabase reports that source and destination match.
        /// </summary>
        private static void ValidateProfiles(ConnectionProfile source, ConnectionProfile destination)
        {
            if (source == null || string.IsNullOrWhiteSpace(source.ServerName) || string.IsNullOrWhiteSpace(source.DatabaseName)) throw new InvalidOperationException("اتصال مبدأ کامل نیست.");
            if (destination == null || string.IsNullOrWhiteSpace(destination.ServerName) || string.IsNullOrWhiteSpace(destination.DatabaseName)) throw new InvalidOperationException("اتصال مقصد کامل نیست.");
            if (source.PointsToSameDatabase(destination)) throw new InvalidOperationException("مبدأ و مقصد نباید یک دیتابیس باشند.");
        }

        /// <summary>
        /// Years of zero or less are rejected, and the side label goes into the message.
        /// </summary>
        private static void ValidateFinancialYear(int year, string side)
        {
            if (year <= 0) throw new InvalidOperationException("سال مالی " + side + " معتبر نیست.");
        }

        /// <summary>
        /// One destination column as read by ReadTableColumns. BuildWriteColumns and
        /// ValidateDestinationColumns use its flags to decide which columns to write and which must
        /// be supplied.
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
