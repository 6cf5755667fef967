/*
 * Lists and copies treasury operations from a source SQL Server database into a destination one,
 * one operation at a time. LoadComparison and TransferSelected both build their lists through
 * ReadItems. ReadItems uses the fixed table map in GetConfig, reads tblChkd for opening checks, or
 * finds each operation's table by starting from tblSanad rows. TransferSelected uses one source
 * and one destination connection, and each chosen operation gets its own destination transaction.
 * Inside it the linked tblSanad document is copied, then the renumbered master row, then the rows
 * that belong to that operation's kind, all through TreasurySqlGraph. Source lookups pass a null
 * transaction, while destination calls inside the loop pass the item's transaction, so renumbering
 * sees rows already written for that item.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using System.Linq;
using System.Linq.Expressions;
using GalleLio.Core;

namespace GalleLio.Data
{
    /// <summary>
    /// Holds no state apart from its connection service. Each call to LoadComparison or
    /// TransferSelected reads the source again, so TransferSelected checks the chosen ids against a
    /// fresh read rather than against whatever list the caller last showed.
    /// </summary>
    public sealed class TreasuryOperationTransferService
    {
        /// <summary>
        /// Describes one operation kind with a fixed mapping: the master table and its GUID key,
        /// the columns used for number, date and year, the OperKind code, and the child tables
        /// counted as details. GetConfig builds a new instance on every call.
        /// </summary>
        private sealed class OperationConfig
        {
            public TreasuryOperationKind Kind;
            public string MasterTable;
            /// <summary>
            /// GUID column that identifies a master row. ReadStaticItems skips rows where it is
            /// empty, and TransferSelected reads the source master by it.
            /// </summary>
            public string MasterIdColumn;
            /// <summary>
            /// Column renumbered in the destination by BuildMasterOverrides and reported through
            /// NewOperationNumbers. When it is empty, the first column whose name ends in No or
            /// Number is used instead.
            /// </summary>
            public string NumberColumn;
            public string DateColumn;
            /// <summary>
            /// Year column that BuildYearWhere tries first. An empty value, or a column the table
            /// lacks, falls back to FindYearColumn.
            /// </summary>
            public string YearColumn;
            /// <summary>
            /// Code compared with OperKind columns. FindAccountingDocumentId also uses it to narrow
            /// its tblSanad lookup when it is above zero.
            /// </summary>
            public int OperKindCode;
            /// <summary>
            /// True only for the received-check kinds, which all share TransChkdMaster. When
            /// listing, the OperKind filter is what keeps those kinds apart.
            /// </summary>
            public bool FilterByOperKind;
            /// <summary>
            /// Child tables and their foreign key columns. CountDetails uses them to work out the
            /// detail count shown for each item.
            /// </summary>
            public List<ChildLink> Children = new List<ChildLink>();
        }

        /// <summary>
        /// Pairs a child table with the column in it that holds the parent operation's GUID.
        /// </summary>
        private sealed class ChildLink
        {
            public string Table;
            public string ForeignKey;
            public ChildLink(string t, string f) { Table = t; ForeignKey = f; }
        }

        /// <summary>
        /// Table and GUID column that DiscoverOperationMaster finds as the home of an operation id
        /// taken from tblSanad.GOperID.
        /// </summary>
        private sealed class DynamicMaster
        {
            public string Table;
            public string IdColumn;
        }

        /// <summary>
        /// Builds the two lists for one kind: source rows for sourceFinancialYear and destination
        /// rows for destinationFinancialYear. Each list is read over its own short-lived
        /// connection, and both are sorted by date text and then by number.
        /// </summary>
        public TreasuryOperationComparisonResult LoadComparison(
            ConnectionProfile sourceProfile,
            ConnectionProfile destinationProfile,
            TreasuryOperationKind kind,
            int sourceFinancialYear,
            int destinationFinancialYear)
        {
            ValidateProfiles(sourceProfile, destinationProfile);
            var src = ReadItems(sourceProfile, kind, sourceFinancialYear);
            var dst = ReadItems(destinationProfile, kind, destinationFinancialYear);
            // Matching uses OperationId alone, checked against the destination rows of the
            // destination year. An operation stored in the destination under a different year
            // still shows as ReadyToTransfer here. TransferSelected's OperationExists check looks
            // up the GUID without any year condition.
            var destinationIds = new HashSet<Guid>(dst.Select(x => x.OperationId));
            foreach (var item in src)
            {
                item.ComparisonStatus = destinationIds.Contains(item.OperationId)
                    ? TreasuryOperationComparisonStatus.ExistsInDestination
                    : TreasuryOperationComparisonStatus.ReadyToTransfer;
            }

            var result = new TreasuryOperationComparisonResult();
            // Dates are compared as text in the current culture, then ParseLong orders numbers by
            // value, so "9" sorts before "10" on the same date. A number that does not parse
            // becomes long.MaxValue and sorts last within its date.
            result.SourceItems.AddRange(src.OrderBy(x => x.OperationDate, StringComparer.CurrentCultureIgnoreCase).ThenBy(x => ParseLong(x.OperationNo)));
            result.DestinationItems.AddRange(dst.OrderBy(x => x.OperationDate, StringComparer.CurrentCultureIgnoreCase).ThenBy(x => ParseLong(x.OperationNo)));
            // FundsTransfer items come only from tblSanad rows with OperKind 210 and a GOperID
            // that is set. An empty list for that kind therefore comes with a diagnostic message
            // rather than nothing at all.
            if (src.Count == 0 && kind == TreasuryOperationKind.FundsTransfer)
                result.Diagnostic = "برای این عملیات، جدول/رکورد عملیاتی از روی سند حسابداری و متادیتای دیتابیس کشف می‌شود. اگر در سال انتخاب‌شده رکوردی وجود دارد ولی این لیست خالی است، گزارش تشخیصی برنامه را بررسی کنید.";
            return result;
        }

        /// <summary>
        /// Copies the chosen operations from source to destination and returns counters. Each
        /// operation has its own destination transaction. On failure that operation is rolled back
        /// and an InvalidOperationException wrapping the cause is thrown, which ends the loop.
        /// Operations committed before the failure stay in the destination, and the counters
        /// gathered so far are not returned.
        /// </summary>
        public TreasuryOperationTransferResult TransferSelected(
            ConnectionProfile sourceProfile,
            ConnectionProfile destinationProfile,
            TreasuryOperationKind kind,
            IEnumerable<Guid> selectedIds,
            int sourceFinancialYear,
            int destinationFinancialYear,
            int destinationCompanyId,
            Guid? destinationGlobalCompanyId)
        {
            ValidateProfiles(sourceProfile, destinationProfile);
            // Null input and Guid.Empty entries are dropped and duplicates merge, so passing the
            // same id twice transfers it once.
            var ids = new HashSet<Guid>((selectedIds ?? Enumerable.Empty<Guid>()).Where(x => x != Guid.Empty));
            if (ids.Count == 0) throw new InvalidOperationException("هیچ عملیات خزانه‌داری برای انتقال انتخاب نشده است.");

            var sourceItems = ReadItems(sourceProfile, kind, sourceFinancialYear);
            var selected = sourceItems.Where(x => ids.Contains(x.OperationId)).ToList();
            // The ids are checked against a fresh source read for sourceFinancialYear. If any
            // chosen id is missing from that read, for example because the row was deleted or
            // belongs to another year, nothing is copied at all.
            if (selected.Count != ids.Count) throw new InvalidOperationException("بعضی عملیات‌های انتخاب‌شده در مبدأ پیدا نشدند. اطلاعات را Refresh کنید.");

            var result = new TreasuryOperationTransferResult { Kind = kind, RequestedCount = selected.Count };
            string sourceConnection = connectionService.BuildConnectionString(sourceProfile);
            string destinationConnection = connectionService.BuildConnectionString(destinationProfile);

            // One source connection and one destination connection serve every item. Only the
            // destination side runs in transactions.
            using (var source = new SqlConnection(sourceConnection))
            using (var destination = new SqlConnection(destinationConnection))
            {
                source.Open();
                destination.Open();
                // Items go in the same date-then-number order as the comparison list, so
                // destination numbers handed out by GetNextNumeric rise in that order.
                foreach (var item in selected.OrderBy(x => x.OperationDate, StringComparer.CurrentCultureIgnoreCase).ThenBy(x => ParseLong(x.OperationNo)))
                using (var tx = destination.BeginTransaction(IsolationLevel.ReadCommitted))
                {
                    try
                    {
                        // Passed to every copy call for this one item and created new for the next
                        // item, so whatever it records does not carry over between operations.
                        var guard = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                        // An operation already in the destination is counted, and its transaction,
                        // which has only read, is committed.
                        if (OperationExists(destination, tx, item, destinationFinancialYear))
                        {
                            result.AlreadyExistingCount++;
                            tx.Commit();
                            continue;
                        }
                        // An opening check is a single tblChkd row with no master, document or
                        // children. InsertedCount rises whatever UpsertRow returns, while
                        // InsertedCheckRowCount rises only on a return of 1.
                        if (kind == TreasuryOperationKind.OpeningReceivedCheck)
                        {
                            var checkRow = TreasurySqlGraph.ReadSingle(source, null, "tblChkd", "GChkdID", item.OperationId);
                            if (checkRow == null) throw new InvalidOperationException("چک اول دوره انتخاب‌شده در tblChkd پیدا نشد.");
                            int affectedOpening = TreasurySqlGraph.UpsertRow(source, destination, tx, "tblChkd", checkRow, destinationCompanyId, destinationGlobalCompanyId, null, guard, false);
                            if (affectedOpening == 1) result.InsertedCheckRowCount++;
                            result.InsertedCount++;
                            result.NewOperationNumbers.Add(item.OperationNo);
                            tx.Commit();
                            continue;
                        }

                        // A FundsTransfer whose operation table was not found as a single match is
                        // moved as its tblSanad document alone. It uses the GSanadID captured when
                        // the list was read.
                        if (kind == TreasuryOperationKind.FundsTransfer && string.IsNullOrWhiteSpace(item.MasterTable))
                        {
                            Guid accountingId = item.AccountingDocumentId;
                            // An item listed with no master table and no GSanadID cannot be moved,
                            // so its transaction fails here.
                            if (accountingId == Guid.Empty) throw new InvalidOperationException("برای انتقال وجوه، نه جدول عملیاتی و نه سند حسابداری معتبر پیدا نشد.");
                            CopyAccountingDocument(source, destination, tx, accountingId, destinationFinancialYear, destinationCompanyId, destinationGlobalCompanyId, guard, result);
                            result.InsertedCount++;
                            result.NewOperationNumbers.Add(item.OperationNo);
                            tx.Commit();
                            continue;
                        }

                        // The master is read from the source again inside the loop instead of
                        // being taken from the listing, so the copied values are the current ones.
                        var master = TreasurySqlGraph.ReadSingle(source, null, item.MasterTable, item.MasterIdColumn, item.OperationId);
                        if (master == null) throw new InvalidOperationException("رکورد عملیاتی در " + item.MasterTable + " با GUID انتخاب‌شده پیدا نشد.");

                        // The document id comes from the master's own GSanadID column when it is
                        // set. Otherwise it is the first tblSanad row that points back through
                        // GOperID. The document is copied before the master row, in the same
                        // transaction, and a document already in the destination is left as it is.
                        var accountingDocId = FindAccountingDocumentId(source, item, master);
                        if (accountingDocId != Guid.Empty)
                            CopyAccountingDocument(source, destination, tx, accountingDocId, destinationFinancialYear, destinationCompanyId, destinationGlobalCompanyId, guard, result);

                        // The overrides replace the master's number with the next free one in the
                        // destination year and set its year column to destinationYear.
                        var overrides = BuildMasterOverrides(destination, tx, item, master, destinationFinancialYear);
                        int masterAffected = TreasurySqlGraph.UpsertRow(source, destination, tx, item.MasterTable, master, destinationCompanyId, destinationGlobalCompanyId, overrides, guard, false);
                        // A return of 0 is treated as the row already existing. The commit below
                        // also keeps any tblSanad rows written above for this item.
                        if (masterAffected == 0)
                        {
                            result.AlreadyExistingCount++;
                            tx.Commit();
                            continue;
                        }

                        // Children are copied only after the master row has been written in this
                        // transaction.
                        CopyOperationChildren(source, destination, tx, item, master, destinationFinancialYear, destinationCompanyId, destinationGlobalCompanyId, guard, result);

                        result.InsertedCount++;
                        // Reports the renumbered value when BuildMasterOverrides set one, using
                        // the same column choice that method made. Otherwise the source number is
                        // reported. For example, source "000012" renumbered to the next free 37 is
                        // reported as "000037".
                        string no = GetConfig(kind) == null || string.IsNullOrWhiteSpace(GetConfig(kind).NumberColumn) ? FindOperationNumberColumn(destination, tx, item.MasterTable) : GetConfig(kind).NumberColumn;
                        result.NewOperationNumbers.Add(!string.IsNullOrWhiteSpace(no) && overrides.TryGetValue(no, out object tempNo) ? Convert.ToString(tempNo, CultureInfo.CurrentCulture) : item.OperationNo);
                        tx.Commit();
                    }
                    catch (Exception ex)
                    {
                        // A failure during rollback is swallowed so that the original exception is
                        // the one surfaced. It is wrapped with the operation number, or with the
                        // GUID when the number is blank.
                        try { tx.Rollback(); } catch { }
                        throw new InvalidOperationException("انتقال عملیات " + (string.IsNullOrWhiteSpace(item.OperationNo) ? item.OperationId.ToString() : item.OperationNo) + " به‌طور کامل Rollback شد. " + ex.Message, ex);
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Chooses the listing path by kind: FundsTransfer through tblSanad with OperKind 210,
        /// opening checks from tblChkd, and every other kind through GetConfig. A kind with no
        /// config, or whose master table is missing from this database, gives an empty list rather
        /// than an error.
        /// </summary>
        private List<TreasuryOperationItem> ReadItems(ConnectionProfile profile, TreasuryOperationKind kind, int financialYear)
        {
            string cs = connectionService.BuildConnectionString(profile);
            using (var c = new SqlConnection(cs))
            {
                c.Open();
                if (kind == TreasuryOperationKind.FundsTransfer) return ReadDynamicFromSanad(c, kind, financialYear, new[] { 210 });
                if (kind == TreasuryOperationKind.OpeningReceivedCheck)
                {
                    return ReadOpeningChecks(c, financialYear);
                }
                var cfg = GetConfig(kind);
                if (cfg == null || !TreasurySqlGraph.TableExists(c, null, cfg.MasterTable)) return new List<TreasuryOperationItem>();
                return ReadStaticItems(c, kind, cfg, financialYear);
            }
        }

        /// <summary>
        /// Reads the year's master rows and turns each one into an item with counts and a document
        /// id. Building each item costs several extra queries per row.
        /// </summary>
        private static List<TreasuryOperationItem> ReadStaticItems(SqlConnection c, TreasuryOperationKind kind, OperationConfig cfg, int financialYear)
        {
            string yearWhere = BuildYearWhere(c, cfg.MasterTable, cfg.YearColumn, cfg.DateColumn, financialYear, cfg.OperKindCode, cfg.FilterByOperKind);
            // Date columns are matched by text prefix. For year 1401 the pattern is "1401/%",
            // which matches dates stored as text beginning with "1401/".
            string yearText = financialYear.ToString(CultureInfo.InvariantCulture) + "/%";
            var ps = new List<SqlParameter>
            {
                TreasurySqlGraph.MakeParameter("@Year", financialYear),
                TreasurySqlGraph.MakeParameter("@YearText", yearText)
            };
            // @OperKind is added only when filtering is on, which is the same condition under
            // which BuildYearWhere adds its OperKind clause.
            if (cfg.FilterByOperKind) ps.Add(TreasurySqlGraph.MakeParameter("@OperKind", cfg.OperKindCode));
            var table = TreasurySqlGraph.ReadRows(c, null, cfg.MasterTable, yearWhere, ps);
            var items = new List<TreasuryOperationItem>();
            foreach (DataRow row in table.Rows)
            {
                var id = TreasurySqlGraph.GetGuid(row, cfg.MasterIdColumn);
                // Rows with no usable GUID cannot be matched or transferred, so they are left out
                // of the list.
                if (id == Guid.Empty) continue;
                var item = BuildItem(c, kind, cfg, row, id);
                items.Add(item);
            }
            return items;
        }

        /// <summary>
        /// Lists opening checks directly from tblChkd. Each item's OperationId is the check's own
        /// GChkdID, and MasterTable is fixed to tblChkd, so TransferSelected and OperationExists
        /// take the check-only path.
        /// </summary>
        private static List<TreasuryOperationItem> ReadOpeningChecks(SqlConnection c, int year)
        {
            if (!TreasurySqlGraph.TableExists(c, null, "tblChkd") || !TreasurySqlGraph.ColumnExists(c, null, "tblChkd", "GChkdID"))
                return new List<TreasuryOperationItem>();
            string dateCol = TreasurySqlGraph.FindFirstExistingColumn(c, null, "tblChkd", "DaryaftDate", "RegDate", "SarDate");
            string where;
            // When the OperKind column exists, a check qualifies if its OperKind is 110, or if
            // OperKind is null or zero and GOperID is null or the empty GUID literal. Without that
            // column, only the GOperID test applies.
            if (TreasurySqlGraph.ColumnExists(c, null, "tblChkd", "OperKind"))
                where = "(OperKind=110 OR ((OperKind IS NULL OR OperKind=0) AND (GOperID IS NULL OR GOperID='00000000-0000-0000-0000-000000000000')))";
            else where = "(GOperID IS NULL OR GOperID='00000000-0000-0000-0000-000000000000')";
            // If none of DaryaftDate, RegDate or SarDate exists, no year filter is added and
            // checks from every year are listed.
            if (!string.IsNullOrWhiteSpace(dateCol)) where += " AND [" + TreasurySqlGraph.Escape(dateCol) + "] LIKE @YearText";
            var table = TreasurySqlGraph.ReadRows(c, null, "tblChkd", where, new[] { TreasurySqlGraph.MakeParameter("@YearText", year.ToString(CultureInfo.InvariantCulture) + "/%") });
            var items = new List<TreasuryOperationItem>();
            foreach (DataRow row in table.Rows)
            {
                Guid id = TreasurySqlGraph.GetGuid(row, "GChkdID"); if (id == Guid.Empty) continue;
                // OperKindCode keeps only positive values and otherwise falls back to 0.
                // DetailCount and RelatedCheckCount are fixed at 1 because the check row is the
                // whole operation.
                items.Add(new TreasuryOperationItem { Kind = TreasuryOperationKind.OpeningReceivedCheck, OperationId = id, OperKindCode = TreasurySqlGraph.GetDecimal(row, "OperKind") > 0 ? Convert.ToInt32(TreasurySqlGraph.GetDecimal(row, "OperKind")) : 0, MasterTable = "tblChkd", MasterIdColumn = "GChkdID", OperationNo = TreasurySqlGraph.GetString(row, "CheckNo"), OperationDate = TreasurySqlGraph.GetString(row, dateCol), PartyInfo = TreasurySqlGraph.GetString(row, "CheckFor", "OwnerName"), AccountInfo = TreasurySqlGraph.GetString(row, "HesabNo", "BranchName"), DetailCount = 1, RelatedCheckCount = 1, HasAccountingDocument = false, ComparisonStatus = TreasuryOperationComparisonStatus.ReadyToTransfer, Diagnostic = "چک اول دوره بر اساس OperKind=110 (یا رکورد قدیمی بدون GOperID) و سال تاریخ دریافت تشخیص داده شده است." });
            }
            return items;
        }

        /// <summary>
        /// Builds one listing item from a master row. The document lookup receives a temporary item
        /// holding only the id, OperKind code and table, which are the fields
        /// FindAccountingDocumentId reads. PartyInfo and AccountInfo each join the first two
        /// non-blank values of three columns with " | ". For example, Description blank, CheckFor
        /// "A" and TarafHesabName "B" give "A | B".
        /// </summary>
        private static TreasuryOperationItem BuildItem(SqlConnection c, TreasuryOperationKind kind, OperationConfig cfg, DataRow row, Guid id)
        {
            var accId = FindAccountingDocumentId(c, new TreasuryOperationItem { OperationId = id, OperKindCode = cfg.OperKindCode, MasterTable = cfg.MasterTable }, row);
            int detailCount = CountDetails(c, cfg, id);
            int checkCount = CountChecks(c, kind, cfg, id);
            string party = string.Join(" | ", new[] { TreasurySqlGraph.GetString(row, "Description"), TreasurySqlGraph.GetString(row, "CheckFor"), TreasurySqlGraph.GetString(row, "TarafHesabName") }.Where(x => !string.IsNullOrWhiteSpace(x)).Take(2));
            string account = string.Join(" | ", new[] { TreasurySqlGraph.GetString(row, "FishNo"), TreasurySqlGraph.GetString(row, "AtfNo"), TreasurySqlGraph.GetString(row, "CheckStatus") }.Where(x => !string.IsNullOrWhiteSpace(x)).Take(2));
            return new TreasuryOperationItem
            {
                Kind = kind,
                OperationId = id,
                OperKindCode = cfg.OperKindCode,
                MasterTable = cfg.MasterTable,
                MasterIdColumn = cfg.MasterIdColumn,
                OperationNo = TreasurySqlGraph.GetString(row, cfg.NumberColumn),
                OperationDate = TreasurySqlGraph.GetString(row, cfg.DateColumn),
                PartyInfo = party,
                AccountInfo = account,
                DetailCount = detailCount,
                RelatedCheckCount = checkCount,
                HasAccountingDocument = accId != Guid.Empty,
                AccountingDocumentId = accId,
                ComparisonStatus = TreasuryOperationComparisonStatus.ReadyToTransfer
            };
        }

        /// <summary>
        /// Lists operations that have no fixed table. It starts from the year's tblSanad rows whose
        /// OperKind is in the given list and whose GOperID is set, then finds each GOperID's table
        /// through DiscoverOperationMaster. Each qualifying tblSanad row gives one item. Number and
        /// date come from the found table when possible and from the tblSanad row otherwise.
        /// </summary>
        private static List<TreasuryOperationItem> ReadDynamicFromSanad(SqlConnection c, TreasuryOperationKind kind, int year, IEnumerable<int> operKinds)
        {
            if (!TreasurySqlGraph.TableExists(c, null, "tblSanad"))
                return new List<TreasuryOperationItem>();
            // Duplicate kinds are removed so that each kind gets one @K parameter. An empty list
            // returns early because "IN ()" is not valid SQL.
            var kindList = (operKinds ?? Enumerable.Empty<int>()).Distinct().ToList();
            if (kindList.Count == 0) return new List<TreasuryOperationItem>();
            using (var cmd = c.CreateCommand())
            {
                var parameterNames = new List<string>();
                // Each kind becomes its own typed parameter (@K0, @K1 and so on), so the IN list
                // is built only from parameter names.
                for (int i = 0; i < kindList.Count; i++)
                {
                    string p = "@K" + i;
                    parameterNames.Add(p);
                    cmd.Parameters.Add(p, SqlDbType.Int).Value = kindList[i];
                }
                cmd.Parameters.Add("@Y", SqlDbType.Int).Value = year;
                cmd.CommandText = "SELECT * FROM dbo.tblSanad WHERE FinancialYear=@Y AND OperKind IN (" + string.Join(",", parameterNames) + ") AND GOperID IS NOT NULL AND GOperID<>'00000000-0000-0000-0000-000000000000'";
                var sanads = new DataTable();
                using (var da = new SqlDataAdapter(cmd)) da.Fill(sanads);
                var items = new List<TreasuryOperationItem>();
                foreach (DataRow s in sanads.Rows)
                {
                    Guid opId = TreasurySqlGraph.GetGuid(s, "GOperID"); if (opId == Guid.Empty) continue;
                    int opKind = Convert.ToInt32(TreasurySqlGraph.GetDecimal(s, "OperKind"));
                    // Discovery reads the catalogue and checks candidate tables for every tblSanad
                    // row, so the cost of listing grows with both the row count and the size of
                    // the schema.
                    var master = DiscoverOperationMaster(c, opId);
                    // Even without a single master match, the item keeps the tblSanad GSanadID,
                    // which TransferSelected uses to move the document on its own.
                    if (master == null)
                    {
                        items.Add(new TreasuryOperationItem { Kind = kind, OperationId = opId, OperKindCode = opKind, MasterTable = string.Empty, MasterIdColumn = string.Empty, OperationNo = TreasurySqlGraph.GetString(s, "SanadNo"), OperationDate = TreasurySqlGraph.GetString(s, "SanadDate"), PartyInfo = TreasurySqlGraph.GetString(s, "SanadDesc"), AccountInfo = "سند حسابداری", DetailCount = 0, HasAccountingDocument = true, AccountingDocumentId = TreasurySqlGraph.GetGuid(s, "GSanadID"), Diagnostic = "جدول عملیاتی برای GOperID به‌صورت یکتا کشف نشد.", ComparisonStatus = TreasuryOperationComparisonStatus.ReadyToTransfer });
                        continue;
                    }
                    var row = TreasurySqlGraph.ReadSingle(c, null, master.Table, master.IdColumn, opId);
                    // Number and date columns are chosen by name suffix. When none is found, the
                    // tblSanad SanadNo or SanadDate is used instead.
                    string no = FindOperationNumberColumn(c, null, master.Table);
                    string date = FindOperationDateColumn(c, master.Table);
                    items.Add(new TreasuryOperationItem { Kind = kind, OperationId = opId, OperKindCode = opKind, MasterTable = master.Table, MasterIdColumn = master.IdColumn, OperationNo = string.IsNullOrWhiteSpace(no) ? TreasurySqlGraph.GetString(s, "SanadNo") : TreasurySqlGraph.GetString(row, no), OperationDate = string.IsNullOrWhiteSpace(date) ? TreasurySqlGraph.GetString(s, "SanadDate") : TreasurySqlGraph.GetString(row, date), PartyInfo = TreasurySqlGraph.GetString(s, "SanadDesc"), AccountInfo = master.Table, DetailCount = CountDirectChildren(c, master.Table, row), HasAccountingDocument = true, AccountingDocumentId = TreasurySqlGraph.GetGuid(s, "GSanadID"), Diagnostic = "جدول عملیاتی کشف‌شده: " + master.Table, ComparisonStatus = TreasuryOperationComparisonStatus.ReadyToTransfer });
                }
                return items;
            }
        }

        /// <summary>
        /// Finds the single dbo table whose GUID key holds operationId. Candidates are
        /// uniqueidentifier columns that are ROWGUIDCOL or belong to a primary key or unique index,
        /// apart from a fixed exclusion list. Each candidate is checked for the id, and a single
        /// match is returned. With several matches, only tables whose names contain one of the
        /// preferred fragments are kept, and a single survivor is returned. Zero or several results
        /// give null.
        /// </summary>
        private static DynamicMaster DiscoverOperationMaster(SqlConnection c, Guid operationId)
        {
            var candidates = new List<DynamicMaster>();
            const string sql = @"
SELECT T.name,C.name
FROM sys.tables T
INNER JOIN sys.columns C ON C.object_id=T.object_id
INNER JOIN sys.types TY ON TY.user_type_id=C.user_type_id
LEFT JOIN sys.index_columns IC ON IC.object_id=T.object_id AND IC.column_id=C.column_id
LEFT JOIN sys.indexes I ON I.object_id=IC.object_id AND I.index_id=IC.index_id
WHERE SCHEMA_NAME(T.schema_id)='dbo' AND TY.name='uniqueidentifier'
  AND (C.is_rowguidcol=1 OR I.is_primary_key=1 OR I.is_unique=1)
  AND T.name NOT IN ('tblSanad','tblSanadrad','tblCoding','tblSubDetailGroup','tblDetailGroup','TUA_User')";
            using (var cmd = new SqlCommand(sql, c))
            using (var r = cmd.ExecuteReader())
                while (r.Read()) candidates.Add(new DynamicMaster { Table = r.GetString(0), IdColumn = r.GetString(1) });
            var matched = new List<DynamicMaster>();
            // A column that belongs to more than one index appears once per index in the join.
            // Rows are therefore merged per table and column, ignoring case, before each candidate
            // is checked.
            foreach (var m in candidates
                .GroupBy(z => z.Table + "|" + z.IdColumn, StringComparer.OrdinalIgnoreCase)
                .Select(g => g.First()))
            {
                // A check that throws only drops that candidate, so one table that cannot be read
                // does not stop the search.
                try
                {
                    if (TreasurySqlGraph.Exists(c, null, m.Table, m.IdColumn, operationId)) matched.Add(m);
                }
                catch { }
            }
            if (matched.Count == 1) return matched[0];
            // For example, matches in tblFooTransfer and tblBar leave only tblFooTransfer, which
            // is returned. Matches in two tables whose names both contain "Trans" still give null.
            var preferred = new[] { "Treasury", "Tasv", "Transfer", "Pardakht", "Daryaft", "Trans" };
            var better = matched.Where(x => preferred.Any(p => x.Table.IndexOf(p, StringComparison.OrdinalIgnoreCase) >= 0)).ToList();
            return better.Count == 1 ? better[0] : null;
        }

        /// <summary>
        /// Decides whether TransferSelected should skip an item. Opening checks are looked up by
        /// GChkdID. Other items are looked up by master GUID when the master table and column exist
        /// in the destination. Only otherwise, for example for a FundsTransfer with no table found,
        /// is tblSanad.GOperID used.
        /// </summary>
        private static bool OperationExists(SqlConnection destination, SqlTransaction tx, TreasuryOperationItem item, int destinationYear)
        {
            if (item.Kind == TreasuryOperationKind.OpeningReceivedCheck)
                return TreasurySqlGraph.Exists(destination, tx, "tblChkd", "GChkdID", item.OperationId);
            // For financial operations, master GUID is identity too. Do not accept a remote tblSanad.GOperID match
            // to block copying a missing local master row.
            if (!string.IsNullOrWhiteSpace(item.MasterTable) &&
                !string.IsNullOrWhiteSpace(item.MasterIdColumn) &&
                TreasurySqlGraph.TableExists(destination, tx, item.MasterTable) &&
                TreasurySqlGraph.ColumnExists(destination, tx, item.MasterTable, item.MasterIdColumn))
                return TreasurySqlGraph.Exists(destination, tx, item.MasterTable, item.MasterIdColumn, item.OperationId);
            if (TreasurySqlGraph.TableExists(destination, tx, "tblSanad") && TreasurySqlGraph.ColumnExists(destination, tx, "tblSanad", "GOperID"))
                return TreasurySqlGraph.Exists(destination, tx, "tblSanad", "GOperID", item.OperationId);
            return false;
        }

        /// <summary>
        /// Returns column overrides for the master row, keyed without regard to case. The number
        /// column is renumbered only if it exists in the destination and is not an identity,
        /// computed or generated column, because the database supplies values for those.
        /// </summary>
        private static Dictionary<string, object> BuildMasterOverrides(SqlConnection destination, SqlTransaction tx, TreasuryOperationItem item, DataRow master, int destinationYear)
        {
            var result = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            var cfg = GetConfig(item.Kind);
            string numberColumn = cfg != null && !string.IsNullOrWhiteSpace(cfg.NumberColumn) ? cfg.NumberColumn : FindOperationNumberColumn(destination, tx, item.MasterTable);
            if (!string.IsNullOrWhiteSpace(numberColumn) && TreasurySqlGraph.ColumnExists(destination, tx, item.MasterTable, numberColumn))
            {
                var col = TreasurySqlGraph.ReadColumns(destination, tx, item.MasterTable).FirstOrDefault(x => string.Equals(x.Name, numberColumn, StringComparison.OrdinalIgnoreCase));
                if (col != null && !col.IsIdentity && !col.IsComputed && !col.IsGenerated)
                {
                    // When a config with a master table exists, its YearColumn is used even if it
                    // is empty. In that case GetNextNumeric counts over the whole table rather
                    // than over one year.
                    string yearCol = cfg == null || string.IsNullOrWhiteSpace(cfg.MasterTable) ? FindYearColumn(destination, tx, item.MasterTable) : cfg.YearColumn;
                    // For example, if the year's destination rows hold 12, "15" and "X", the next
                    // number is 16. A source value of "000008" then makes it "000016".
                    long next = GetNextNumeric(destination, tx, item.MasterTable, numberColumn, yearCol, destinationYear);
                    result[numberColumn] = FormatNumberLike(TreasurySqlGraph.GetString(master, numberColumn), next);
                }
            }
            // The same year-column choice is made again for the year override, so the copied
            // master is stored under destinationYear whenever that column exists.
            string yCol = cfg == null || string.IsNullOrWhiteSpace(cfg.MasterTable) ? FindYearColumn(destination, tx, item.MasterTable) : cfg.YearColumn;
            if (!string.IsNullOrWhiteSpace(yCol) && TreasurySqlGraph.ColumnExists(destination, tx, item.MasterTable, yCol))
                result[yCol] = destinationYear;
            return result;
        }

        /// <summary>
        /// Copies one tblSanad row and its tblSanadrad rows into the destination inside tx. It does
        /// nothing when the id is empty, either side lacks tblSanad, the document is already in the
        /// destination, or the source row is gone. Calling it twice for one document within an
        /// item's transaction therefore writes the document once.
        /// </summary>
        private static void CopyAccountingDocument(SqlConnection source, SqlConnection destination, SqlTransaction tx, Guid sanadId, int destinationYear, int companyId, Guid? globalCompanyId, HashSet<string> guard, TreasuryOperationTransferResult result)
        {
            if (sanadId == Guid.Empty || !TreasurySqlGraph.TableExists(source, null, "tblSanad") || !TreasurySqlGraph.TableExists(destination, tx, "tblSanad")) return;
            if (TreasurySqlGraph.Exists(destination, tx, "tblSanad", "GSanadID", sanadId)) return;
            var sanad = TreasurySqlGraph.ReadSingle(source, null, "tblSanad", "GSanadID", sanadId);
            if (sanad == null) return;
            var overrides = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            string numCol = TreasurySqlGraph.FindFirstExistingColumn(destination, tx, "tblSanad", "SanadNo");
            string mosCol = TreasurySqlGraph.FindFirstExistingColumn(destination, tx, "tblSanad", "SanadMosalsal", "MosalsalNo");
            // SanadNo becomes the next number among destination documents of destinationYear,
            // zero-padded to the width of the source value.
            if (!string.IsNullOrWhiteSpace(numCol)) overrides[numCol] = FormatNumberLike(TreasurySqlGraph.GetString(sanad, numCol), GetNextNumeric(destination, tx, "tblSanad", numCol, "FinancialYear", destinationYear));
            // The SanadMosalsal or MosalsalNo value is carried over unchanged. If the destination
            // has one of these columns but the source row has neither, the whole item fails.
            if (!string.IsNullOrWhiteSpace(mosCol))
            {
                var col = TreasurySqlGraph.FindColumn(sanad.Table.Columns, "SanadMosalsal") ?? TreasurySqlGraph.FindColumn(sanad.Table.Columns, "MosalsalNo");
                if (col == null) throw new InvalidOperationException("ستون SanadMosalsal/MosalsalNo در tblSanad مبدأ پیدا نشد.");
                overrides[mosCol] = sanad[col];
            }
            if (TreasurySqlGraph.ColumnExists(destination, tx, "tblSanad", "FinancialYear")) overrides["FinancialYear"] = destinationYear;
            TreasurySqlGraph.UpsertRow(source, destination, tx, "tblSanad", sanad, companyId, globalCompanyId, overrides, guard, false);
            // Counted once per document written here, whatever UpsertRow returns.
            result.InsertedAccountingDocumentCount++;
            // Detail rows are copied by GSanadID with no overrides, and the count adds whatever
            // CopyRows returns.
            if (TreasurySqlGraph.TableExists(source, null, "tblSanadrad") && TreasurySqlGraph.ColumnExists(source, null, "tblSanadrad", "GSanadID"))
            {
                int rows = TreasurySqlGraph.CopyRows(source, destination, tx, "tblSanadrad", "GSanadID=@Id", new[] { TreasurySqlGraph.MakeParameter("@Id", sanadId) }, companyId, globalCompanyId, null, guard, false);
                result.InsertedAccountingDetailRowCount += rows;
            }
        }

        /// <summary>
        /// Copies the rows that belong to one operation, choosing the tables by kind. Kinds not
        /// named here, such as BankToCash or a FundsTransfer with a table found, go to the generic
        /// foreign-key walk in the last branch. Each copy adds the rows it reports to the matching
        /// counter in result.
        /// </summary>
        private static void CopyOperationChildren(SqlConnection source, SqlConnection destination, SqlTransaction tx, TreasuryOperationItem item, DataRow master, int destinationYear, int companyId, Guid? globalCompanyId, HashSet<string> guard, TreasuryOperationTransferResult result)
        {
            Guid opId = item.OperationId;
            if (item.Kind == TreasuryOperationKind.Receipt)
            {
                // Receipts and payments both use KasrDetail through GPardakhtDaryaftID, which is
                // why the same lookup also appears in the Payment branch.
                result.InsertedDetailRowCount += CopyByGuid(source, destination, tx, "DaryaftDetail", "GDaryaftID", opId, companyId, globalCompanyId, guard);
                result.InsertedDetailRowCount += CopyByGuid(source, destination, tx, "KasrDetail", "GPardakhtDaryaftID", opId, companyId, globalCompanyId, guard);
                result.InsertedDetailRowCount += CopyByGuid(source, destination, tx, "DaryaftKartKhan", "GDaryaftId", opId, companyId, globalCompanyId, guard);
                // Checks received with the operation are tblChkd rows whose GOperID equals the
                // operation's GUID.
                result.InsertedCheckRowCount += CopyChecksByOperation(source, destination, tx, opId, companyId, globalCompanyId, guard);
            }
            else if (item.Kind == TreasuryOperationKind.Payment)
            {
                result.InsertedDetailRowCount += CopyByGuid(source, destination, tx, "PardakhtDetail", "GPardakhtID", opId, companyId, globalCompanyId, guard);
                result.InsertedDetailRowCount += CopyByGuid(source, destination, tx, "KasrDetail", "GPardakhtDaryaftID", opId, companyId, globalCompanyId, guard);
                result.InsertedCheckRowCount += CopyPaymentChecks(source, destination, tx, opId, companyId, globalCompanyId, guard);
            }
            else if (item.Kind == TreasuryOperationKind.TankhahCost)
            {
                result.InsertedDetailRowCount += CopyByGuid(source, destination, tx, "TankhahCostDetail", "GTankhahCostID", opId, companyId, globalCompanyId, guard);
                // Tankhah cost details may point to tblReceiptStock rows, and those rows are
                // copied after the details.
                CopyLinkedReceiptStocks(source, destination, tx, opId, destinationYear, companyId, globalCompanyId, guard, result);
            }
            else if (item.Kind == TreasuryOperationKind.CardReaderSettlement)
            {
                result.InsertedDetailRowCount += CopyByGuid(source, destination, tx, "TasvKartkhanDetail", "TasvKartkhanID", opId, companyId, globalCompanyId, guard);
            }
            else if (item.Kind == TreasuryOperationKind.PaidCheckPass)
                result.InsertedCheckRowCount += CopyPaidCheckLinks(source, destination, tx, master, opId, pass: true, companyId, globalCompanyId, guard);
            else if (item.Kind == TreasuryOperationKind.PaidCheckCancel)
                result.InsertedCheckRowCount += CopyPaidCheckLinks(source, destination, tx, master, opId, pass: false, companyId, globalCompanyId, guard);
            else if (IsReceivedCheckMovement(item.Kind))
                CopyReceivedCheckMovement(source, destination, tx, item, destinationYear, companyId, globalCompanyId, guard, result);
            else
            {
                // The 30 passed here is the same number CountDirectChildren uses in Take(30) when
                // it counts rows.
                result.InsertedDetailRowCount += TreasurySqlGraph.CopyDirectChildren(source, destination, tx, item.MasterTable, master, companyId, globalCompanyId, guard, 30);
            }
        }

        private static int CopyChecksByOperation(SqlConnection source, SqlConnection destination, SqlTransaction tx, Guid opId, int companyId, Guid? globalCompanyId, HashSet<string> guard)
        {
            return CopyByGuid(source, destination, tx, "tblChkd", "GOperID", opId, companyId, globalCompanyId, guard);
        }

        /// <summary>
        /// Collects a payment's checks from tblCheckDetail by each of GPardakhtID, GOperID and
        /// GOperationID that the source has, so a row matching several of these columns is looked
        /// up several times. Then, for each tblTransChkd row with this GOperId, the referenced
        /// tblChkd check is copied first and the history row second. The total adds every copied
        /// detail and check row, plus each history row whose upsert returned 1.
        /// </summary>
        private static int CopyPaymentChecks(SqlConnection source, SqlConnection destination, SqlTransaction tx, Guid opId, int companyId, Guid? globalCompanyId, HashSet<string> guard)
        {
            int total = 0;
            foreach (var col in new[] { "GPardakhtID", "GOperID", "GOperationID" })
                if (TreasurySqlGraph.ColumnExists(source, null, "tblCheckDetail", col)) total += CopyByGuid(source, destination, tx, "tblCheckDetail", col, opId, companyId, globalCompanyId, guard);
            if (TreasurySqlGraph.TableExists(source, null, "tblTransChkd") && TreasurySqlGraph.ColumnExists(source, null, "tblTransChkd", "GOperId"))
            {
                var rows = TreasurySqlGraph.ReadRows(source, null, "tblTransChkd", "GOperId=@Id", new[] { TreasurySqlGraph.MakeParameter("@Id", opId) });
                foreach (DataRow r in rows.Rows)
                {
                    Guid chk = TreasurySqlGraph.GetGuid(r, "GChkdID");
                    if (chk != Guid.Empty) total += CopyByGuid(source, destination, tx, "tblChkd", "GChkdID", chk, companyId, globalCompanyId, guard);
                    int n = TreasurySqlGraph.UpsertRow(source, destination, tx, "tblTransChkd", r, companyId, globalCompanyId, null, guard, false);
                    if (n == 1) total++;
                }
            }
            return total;
        }

        /// <summary>
        /// Copies tblCheckDetail rows tied to a paid-check pass (GPassID) or cancel (GEbtalID)
        /// operation, plus rows keyed by GOperID, plus rows whose GSerialId equals the master's
        /// GSanadID. Returns 0 when the source has no tblCheckDetail.
        /// </summary>
        private static int CopyPaidCheckLinks(SqlConnection source, SqlConnection destination, SqlTransaction tx, DataRow master, Guid opId, bool pass, int companyId, Guid? globalCompanyId, HashSet<string> guard)
        {
            if (!TreasurySqlGraph.TableExists(source, null, "tblCheckDetail")) return 0;
            int total = 0;
            foreach (var col in pass ? new[] { "GPassID", "GOperID" } : new[] { "GEbtalID", "GOperID" })
                if (TreasurySqlGraph.ColumnExists(source, null, "tblCheckDetail", col))
                    total += CopyByGuid(source, destination, tx, "tblCheckDetail", col, opId, companyId, globalCompanyId, guard);
            Guid sanadId = TreasurySqlGraph.GetGuid(master, "GSanadID");
            if (sanadId != Guid.Empty && TreasurySqlGraph.ColumnExists(source, null, "tblCheckDetail", "GSerialId"))
                total += CopyByGuid(source, destination, tx, "tblCheckDetail", "GSerialId", sanadId, companyId, globalCompanyId, guard);
            return total;
        }

        /// <summary>
        /// Copies a received-check movement: its tblTransChkd history rows, the distinct tblChkd
        /// checks they reference, PassChkd rows for the cash kind, and finally the master's direct
        /// children. A missing table or column, an empty history, or a history row without a check
        /// raises an exception, which rolls back the whole item.
        /// </summary>
        private static void CopyReceivedCheckMovement(SqlConnection source, SqlConnection destination, SqlTransaction tx, TreasuryOperationItem item, int destinationYear, int companyId, Guid? globalCompanyId, HashSet<string> guard, TreasuryOperationTransferResult result)
        {
            if (!TreasurySqlGraph.TableExists(source, null, "tblTransChkd")) throw new InvalidOperationException("جدول الزامی dbo.tblTransChkd در دیتابیس مبدأ پیدا نشد.");
            if (!TreasurySqlGraph.TableExists(destination, tx, "tblTransChkd")) throw new InvalidOperationException("جدول الزامی dbo.tblTransChkd در دیتابیس مقصد پیدا نشد.");
            if (!TreasurySqlGraph.ColumnExists(source, null, "tblTransChkd", "GTransChkdMasterId") || !TreasurySqlGraph.ColumnExists(destination, tx, "tblTransChkd", "GTransChkdMasterId"))
                throw new InvalidOperationException("ستون الزامی GTransChkdMasterId در dbo.tblTransChkd پیدا نشد.");
            var history = TreasurySqlGraph.ReadRows(source, null, "tblTransChkd", "GTransChkdMasterId=@Id", new[] { TreasurySqlGraph.MakeParameter("@Id", item.OperationId) });
            if (history.Rows.Count == 0) throw new InvalidOperationException("برای عملیات انتخاب‌شده هیچ ردیف تاریخچه‌ای در dbo.tblTransChkd مبدأ پیدا نشد.");
            // Records checks already written for this operation, so that several history rows on
            // the same check upsert it only once.
            var copiedChecks = new HashSet<Guid>();
            foreach (DataRow parent in history.Rows)
            {
                Guid chk = TreasurySqlGraph.GetGuid(parent, "GChkdID");
                if (chk == Guid.Empty) throw new InvalidOperationException("یکی از ردیف‌های tblTransChkd فاقد GChkdID معتبر است.");
                if (copiedChecks.Add(chk))
                {
                    var checkRow = TreasurySqlGraph.ReadSingle(source, null, "tblChkd", "GChkdID", chk);
                    if (checkRow == null) throw new InvalidOperationException("چک مرجع " + chk + " در tblChkd مبدأ پیدا نشد.");
                    // Only this upsert passes true as its last argument, and only here is a return
                    // of 2 counted as an update.
                    int affected = TreasurySqlGraph.UpsertRow(source, destination, tx, "tblChkd", checkRow, companyId, globalCompanyId, null, guard, true);
                    if (affected == 1) result.InsertedCheckRowCount++;
                    else if (affected == 2) result.UpdatedCheckRowCount++;
                }
                // The first of FinancialYear, AccYear or PYear found on the source row is set to
                // destinationYear.
                var overrides = BuildYearOverride(parent, destinationYear);
                // TransNo is renumbered per OperKind inside the open transaction, so each history
                // row sees the rows written before it. For example, if the destination maximum for
                // OperKind 121 is 40, two rows become 41 and 42, each padded to its source width.
                if (TreasurySqlGraph.FindColumn(parent.Table.Columns, "TransNo") != null && TreasurySqlGraph.ColumnExists(destination, tx, "tblTransChkd", "TransNo"))
                {
                    int kind = Convert.ToInt32(TreasurySqlGraph.GetDecimal(parent, "OperKind"));
                    long next = GetNextHistoryNumber(destination, tx, kind);
                    overrides["TransNo"] = FormatNumberLike(TreasurySqlGraph.GetString(parent, "TransNo"), next);
                }
                int n = TreasurySqlGraph.UpsertRow(source, destination, tx, "tblTransChkd", parent, companyId, globalCompanyId, overrides, guard, false);
                if (n == 1) result.InsertedHistoryRowCount++;
            }
            // PassChkd rows are looked up by either spelling of the master id column. The
            // destination must have PassChkd only when the source actually has rows to copy.
            if (item.Kind == TreasuryOperationKind.ReceivedCheckCash && TreasurySqlGraph.TableExists(source, null, "PassChkd"))
            {
                var fkCol = TreasurySqlGraph.FindFirstExistingColumn(source, null, "PassChkd", "GTransChkdMasterId", "GTransChkdMasterID");
                if (!string.IsNullOrWhiteSpace(fkCol))
                {
                    var passRows = TreasurySqlGraph.ReadRows(source, null, "PassChkd", "[" + TreasurySqlGraph.Escape(fkCol) + "]=@Id", new[] { TreasurySqlGraph.MakeParameter("@Id", item.OperationId) });
                    if (passRows.Rows.Count > 0 && !TreasurySqlGraph.TableExists(destination, tx, "PassChkd")) throw new InvalidOperationException("عملیات نقد کردن چک دارای PassChkd است ولی جدول dbo.PassChkd در مقصد پیدا نشد.");
                    foreach (DataRow row in passRows.Rows)
                    {
                        int n = TreasurySqlGraph.UpsertRow(source, destination, tx, "PassChkd", row, companyId, globalCompanyId, BuildYearOverride(row, destinationYear), guard, false);
                        if (n == 1) result.InsertedDetailRowCount++;
                    }
                }
            }
            // The master is read again here because the row TransferSelected already copied is not
            // passed in. Its direct children are then walked in the same way as in the generic
            // branch.
            var parentMaster = TreasurySqlGraph.ReadSingle(source, null, item.MasterTable, item.MasterIdColumn, item.OperationId);
            result.InsertedDetailRowCount += TreasurySqlGraph.CopyDirectChildren(source, destination, tx, item.MasterTable, parentMaster, companyId, globalCompanyId, guard, 30);
        }

        /// <summary>
        /// Copies the tblReceiptStock rows referenced by this tankhah cost's details, together with
        /// their items and SanadKala rows. A receipt that is already in the destination, or missing
        /// from the source, is skipped along with its items.
        /// </summary>
        private static void CopyLinkedReceiptStocks(SqlConnection source, SqlConnection destination, SqlTransaction tx, Guid tankhahId, int destinationYear, int companyId, Guid? globalCompanyId, HashSet<string> guard, TreasuryOperationTransferResult result)
        {
            if (!TreasurySqlGraph.TableExists(source, null, "TankhahCostDetail") || !TreasurySqlGraph.ColumnExists(source, null, "TankhahCostDetail", "GReceiptStockID")) return;
            var rows = TreasurySqlGraph.ReadRows(source, null, "TankhahCostDetail", "GTankhahCostID=@Id AND GReceiptStockID IS NOT NULL", new[] { TreasurySqlGraph.MakeParameter("@Id", tankhahId) });
            foreach (DataRow detail in rows.Rows)
            {
                Guid receiptId = TreasurySqlGraph.GetGuid(detail, "GReceiptStockID");
                if (receiptId == Guid.Empty || TreasurySqlGraph.Exists(destination, tx, "tblReceiptStock", "GReceiptStockID", receiptId)) continue;
                var receipt = TreasurySqlGraph.ReadSingle(source, null, "tblReceiptStock", "GReceiptStockID", receiptId);
                if (receipt == null) continue;
                var overrides = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
                if (TreasurySqlGraph.ColumnExists(destination, tx, "tblReceiptStock", "FinancialYear")) overrides["FinancialYear"] = destinationYear;
                string col = TreasurySqlGraph.FindFirstExistingColumn(destination, tx, "tblReceiptStock", "ReceiptStockNo");
                // ReceiptStockNo is renumbered against destination receipts of destinationYear, in
                // the same way as SanadNo in CopyAccountingDocument.
                if (!string.IsNullOrWhiteSpace(col)) overrides[col] = FormatNumberLike(TreasurySqlGraph.GetString(receipt, col), GetNextNumeric(destination, tx, "tblReceiptStock", col, "FinancialYear", destinationYear));
                int n = TreasurySqlGraph.UpsertRow(source, destination, tx, "tblReceiptStock", receipt, companyId, globalCompanyId, overrides, guard, false);
                if (n == 1) result.DependencyInsertedCount++;
                // All three copies here add to DependencyInsertedCount, which is the one counter
                // for rows brought in through this link.
                result.DependencyInsertedCount += CopyByGuid(source, destination, tx, "tblReceiptStockItem", "GReceiptStockID", receiptId, companyId, globalCompanyId, guard);
                if (TreasurySqlGraph.TableExists(source, null, "SanadKala") && TreasurySqlGraph.ColumnExists(source, null, "SanadKala", "GOperID"))
                    result.DependencyInsertedCount += CopyByGuid(source, destination, tx, "SanadKala", "GOperID", receiptId, companyId, globalCompanyId, guard);
            }
        }

        /// <summary>
        /// Copies every row of table whose column equals id, with no overrides. It returns 0
        /// without reading any rows when the id is empty or when the table or column is missing on
        /// either side, so callers can name tables that may not exist.
        /// </summary>
        private static int CopyByGuid(SqlConnection source, SqlConnection destination, SqlTransaction tx, string table, string column, Guid id, int companyId, Guid? globalCompanyId, HashSet<string> guard)
        {
            if (id == Guid.Empty || !TreasurySqlGraph.TableExists(source, null, table) || !TreasurySqlGraph.TableExists(destination, tx, table) || !TreasurySqlGraph.ColumnExists(source, null, table, column) || !TreasurySqlGraph.ColumnExists(destination, tx, table, column)) return 0;
            return TreasurySqlGraph.CopyRows(source, destination, tx, table, "[" + TreasurySqlGraph.Escape(column) + "]=@Id", new[] { TreasurySqlGraph.MakeParameter("@Id", id) }, companyId, globalCompanyId, null, guard, false);
        }

        /// <summary>
        /// Finds an operation's tblSanad document. A GSanadID or GSanadId value on the master row
        /// takes priority. Otherwise it takes the row with the lowest SanadID whose GOperID
        /// matches, narrowed to the item's OperKind when that code is positive. Guid.Empty means no
        /// document was found.
        /// </summary>
        private static Guid FindAccountingDocumentId(SqlConnection c, TreasuryOperationItem item, DataRow master)
        {
            Guid id = TreasurySqlGraph.GetGuid(master, "GSanadID", "GSanadId");
            if (id != Guid.Empty) return id;
            if (!TreasurySqlGraph.TableExists(c, null, "tblSanad") || !TreasurySqlGraph.ColumnExists(c, null, "tblSanad", "GOperID")) return Guid.Empty;
            using (var cmd = c.CreateCommand())
            {
                cmd.CommandText = "SELECT TOP 1 GSanadID FROM dbo.tblSanad WHERE GOperID=@Id" + (item != null && item.OperKindCode > 0 ? " AND OperKind=@K" : string.Empty) + " ORDER BY SanadID";
                cmd.Parameters.Add("@Id", SqlDbType.UniqueIdentifier).Value = item == null ? Guid.Empty : item.OperationId;
                if (item != null && item.OperKindCode > 0) cmd.Parameters.Add("@K", SqlDbType.Int).Value = item.OperKindCode;
                object val = cmd.ExecuteScalar();
                // The scalar is parsed through its string form, so both GUID values and GUID text
                // are accepted, and anything else gives Guid.Empty.
                Guid g; return val != null && val != DBNull.Value && Guid.TryParse(Convert.ToString(val, CultureInfo.InvariantCulture), out g) ? g : Guid.Empty;
            }
        }

        /// <summary>
        /// Adds up the rows in each configured child table that point at id, skipping children
        /// whose table or key column is missing.
        /// </summary>
        private static int CountDetails(SqlConnection c, OperationConfig cfg, Guid id)
        {
            int count = 0;
            foreach (var child in cfg.Children)
                if (TreasurySqlGraph.TableExists(c, null, child.Table) && TreasurySqlGraph.ColumnExists(c, null, child.Table, child.ForeignKey))
                    count += TreasurySqlGraph.Count(c, null, child.Table, "[" + TreasurySqlGraph.Escape(child.ForeignKey) + "]=@Id", new[] { TreasurySqlGraph.MakeParameter("@Id", id) });
            return count;
        }

        /// <summary>
        /// Only receipts and received-check movements report a related check count. Receipt counts
        /// tblChkd rows by GOperID, and movements count tblTransChkd history rows by master id.
        /// </summary>
        private static int CountChecks(SqlConnection c, TreasuryOperationKind kind, OperationConfig cfg, Guid id)
        {
            if (kind == TreasuryOperationKind.Receipt && TreasurySqlGraph.TableExists(c, null, "tblChkd") && TreasurySqlGraph.ColumnExists(c, null, "tblChkd", "GOperID"))
                return TreasurySqlGraph.Count(c, null, "tblChkd", "GOperID=@Id", new[] { TreasurySqlGraph.MakeParameter("@Id", id) });
            if (IsReceivedCheckMovement(kind) && TreasurySqlGraph.TableExists(c, null, "tblTransChkd"))
                return TreasurySqlGraph.Count(c, null, "tblTransChkd", "GTransChkdMasterId=@Id", new[] { TreasurySqlGraph.MakeParameter("@Id", id) });
            return 0;
        }

        /// <summary>
        /// Counts rows that reference parent through the first 30 foreign keys targeting
        /// parentTable. Keys whose parent column is missing or null on this row add nothing.
        /// Returns 0 when the master row was not found.
        /// </summary>
        private static int CountDirectChildren(SqlConnection c, string parentTable, DataRow parent)
        {
            if (parent == null) return 0;
            int count = 0;
            foreach (var fk in TreasurySqlGraph.ReadChildForeignKeys(c, null, parentTable).Take(30))
            {
                var parentCol = TreasurySqlGraph.FindColumn(parent.Table.Columns, fk.ParentColumn);
                if (parentCol == null || parent[parentCol] == DBNull.Value) continue;
                count += TreasurySqlGraph.Count(c, null, fk.ChildTable, "[" + TreasurySqlGraph.Escape(fk.ChildColumn) + "]=@V", new[] { TreasurySqlGraph.MakeParameter("@V", parent[parentCol]) });
            }
            return count;
        }

        private static string BuildYearWhere(SqlConnection c, string table, string configuredYearColumn, string dateColumn, int year, int operKind, bool filterByOperKind)
        {
            var parts = new List<string>();
            string yCol = !string.IsNullOrWhiteSpace(configuredYearColumn) && TreasurySqlGraph.ColumnExists(c, null, table, configuredYearColumn) ? configuredYearColumn : FindYearColumn(c, null, table);
            if (!string.IsNullOrWhiteSpace(yCol)) parts.Add("[" + TreasurySqlGraph.Escape(yCol) + "]=@Year");
            else if (!string.IsNullOrWhiteSpace(dateColumn) && TreasurySqlGraph.ColumnExists(c, null, table, dateColumn)) parts.Add("[" + TreasurySqlGraph.Escape(dateColumn) + "] LIKE @YearText");
            if (filterByOperKind && TreasurySqlGraph.ColumnExists(c, null, table, "OperKind")) parts.Add("OperKind=@OperKind");
            return parts.Count == 0 ? "1=1" : string.Join(" AND ", parts);
        }

        /// <summary>
        /// Returns the first of FinancialYear, AccYear and PYear that the table has.
        /// </summary>
        private static string FindYearColumn(SqlConnection c, SqlTransaction tx, string table)
        {
            return TreasurySqlGraph.FindFirstExistingColumn(c, tx, table, "FinancialYear", "AccYear", "PYear");
        }

        /// <summary>
        /// Picks the first column, in ReadColumns order, whose name ends in No or Number, or
        /// returns an empty string. For example, columns RowId, DocNo and DocDate give DocNo.
        /// </summary>
        private static string FindOperationNumberColumn(SqlConnection c, SqlTransaction tx, string table)
        {
            var cols = TreasurySqlGraph.ReadColumns(c, tx, table);
            return cols.Select(x => x.Name).FirstOrDefault(x => x.EndsWith("No", StringComparison.OrdinalIgnoreCase) || x.EndsWith("Number", StringComparison.OrdinalIgnoreCase)) ?? string.Empty;
        }

        /// <summary>
        /// Picks the first column ending in Date that does not start with Created or LastUpdated,
        /// so those columns are not taken as the operation date.
        /// </summary>
        private static string FindOperationDateColumn(SqlConnection c, string table)
        {
            var cols = TreasurySqlGraph.ReadColumns(c, null, table);
            return cols.Select(x => x.Name).FirstOrDefault(x => x.EndsWith("Date", StringComparison.OrdinalIgnoreCase) && !x.StartsWith("Created", StringComparison.OrdinalIgnoreCase) && !x.StartsWith("LastUpdated", StringComparison.OrdinalIgnoreCase)) ?? string.Empty;
        }

        /// <summary>
        /// Returns one more than the largest value in column that parses as an integer, limited to
        /// rows of year when yearColumn exists. Values are read and parsed in the client, so text
        /// numbers with leading zeros count and non-numeric values are ignored. A missing column or
        /// an empty result gives 1.
        /// </summary>
        private static long GetNextNumeric(SqlConnection c, SqlTransaction tx, string table, string column, string yearColumn, int year)
        {
            if (string.IsNullOrWhiteSpace(column) || !TreasurySqlGraph.ColumnExists(c, tx, table, column)) return 1;
            string where = !string.IsNullOrWhiteSpace(yearColumn) && TreasurySqlGraph.ColumnExists(c, tx, table, yearColumn) ? " WHERE [" + TreasurySqlGraph.Escape(yearColumn) + "]=@Y" : string.Empty;
            using (var cmd = c.CreateCommand())
            {
                cmd.Transaction = tx;
                cmd.CommandText = "SELECT [" + TreasurySqlGraph.Escape(column) + "] FROM dbo.[" + TreasurySqlGraph.Escape(table) + "]" + where;
                if (where.Length > 0) cmd.Parameters.Add("@Y", SqlDbType.Int).Value = year;
                long max = 0;
                using (var r = cmd.ExecuteReader())
                    while (r.Read())
                    {
                        if (r.IsDBNull(0)) continue;
                        long n;
                        if (long.TryParse(Convert.ToString(r.GetValue(0), CultureInfo.InvariantCulture).Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out n) && n > max) max = n;
                    }
                return max + 1;
            }
        }

        /// <summary>
        /// Uses the same max-plus-one method as GetNextNumeric, here for tblTransChkd.TransNo. It
        /// is scoped by OperKind when that column exists, not by year.
        /// </summary>
        private static long GetNextHistoryNumber(SqlConnection c, SqlTransaction tx, int operKind)
        {
            if (!TreasurySqlGraph.TableExists(c, tx, "tblTransChkd") || !TreasurySqlGraph.ColumnExists(c, tx, "tblTransChkd", "TransNo")) return 1;
            using (var cmd = c.CreateCommand())
            {
                cmd.Transaction = tx;
                cmd.CommandText = "SELECT TransNo FROM dbo.tblTransChkd" + (TreasurySqlGraph.ColumnExists(c, tx, "tblTransChkd", "OperKind") ? " WHERE OperKind=@K" : string.Empty);
                // The parameter is added only when the query text refers to @K.
                if (cmd.CommandText.IndexOf("@K", StringComparison.Ordinal) >= 0) cmd.Parameters.Add("@K", SqlDbType.Int).Value = operKind;
                long max = 0;
                using (var r = cmd.ExecuteReader())
                    while (r.Read())
                    {
                        if (r.IsDBNull(0)) continue;
                        long n;
                        if (long.TryParse(Convert.ToString(r.GetValue(0), CultureInfo.InvariantCulture).Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out n) && n > max) max = n;
                    }
                return max + 1;
            }
        }

        /// <summary>
        /// Zero-pads number to the trimmed length of the source value. A blank source uses 6
        /// digits, and a source longer than 12 characters also uses 6. Padding never cuts digits:
        /// source "12" with 105 gives "105", and source "0007" with 8 gives "0008".
        /// </summary>
        private static string FormatNumberLike(string sourceValue, long number)
        {
            int width = string.IsNullOrWhiteSpace(sourceValue) ? 6 : Math.Max(1, sourceValue.Trim().Length);
            if (width > 12) width = 6;
            return number.ToString(new string('0', width), CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Sets only the first year column the row has, so a row with both FinancialYear and
        /// AccYear has only FinancialYear overridden.
        /// </summary>
        private static Dictionary<string, object> BuildYearOverride(DataRow row, int year)
        {
            var d = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            foreach (var name in new[] { "FinancialYear", "AccYear", "PYear" })
                if (TreasurySqlGraph.FindColumn(row.Table.Columns, name) != null)
                {
                    d[name] = year;
                    break;
                }
            return d;
        }

        /// <summary>
        /// The eight kinds stored in TransChkdMaster with tblTransChkd history rows.
        /// CopyReceivedCheckMovement handles all of them.
        /// </summary>
        private static bool IsReceivedCheckMovement(TreasuryOperationKind k)
        {
            return k == TreasuryOperationKind.ReceivedCheckMove ||
                   k == TreasuryOperationKind.ReceivedCheckCash ||
                   k == TreasuryOperationKind.ReceivedCheckToBank ||
                   k == TreasuryOperationKind.ReceivedCheckPass ||
                   k == TreasuryOperationKind.ReceivedCheckProtestBank ||
                   k == TreasuryOperationKind.ReceivedCheckProtestSpent ||
                   k == TreasuryOperationKind.ReceivedCheckReturnCustomer ||
                   k == TreasuryOperationKind.ReceivedCheckReturnSpent;
        }

        /// <summary>
        /// Blank or unparsable text maps to long.MaxValue, so those items sort after numbered ones.
        /// </summary>
        private static long ParseLong(string text)
        {
            long r; return long.TryParse((text ?? string.Empty).Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out r) ? r : long.MaxValue;
        }

        /// <summary>
        /// Fixed map from kind to tables and codes, rebuilt on every call. The received-check kinds
        /// share TransChkdMaster and differ only in OperKind code, and only ReceivedCheckCash also
        /// lists PassChkd. FundsTransfer has only its code 210 and no table. OpeningReceivedCheck
        /// and any kind not listed return null.
        /// </summary>
        private static OperationConfig GetConfig(TreasuryOperationKind kind)
        {
            if (kind == TreasuryOperationKind.Receipt) return C(kind, "tblDaryaft", "GDaryaftID", "DaryaftNo", "DaryaftDate", "FinancialYear", 100, false, new ChildLink("DaryaftDetail", "GDaryaftID"), new ChildLink("KasrDetail", "GPardakhtDaryaftID"), new ChildLink("DaryaftKartKhan", "GDaryaftId"));
            if (kind == TreasuryOperationKind.Payment) return C(kind, "tblPardakht", "GPardakhtID", "PardakhtNo", "PardakhtDate", "FinancialYear", 101, false, new ChildLink("PardakhtDetail", "GPardakhtID"), new ChildLink("KasrDetail", "GPardakhtDaryaftID"));
            if (kind == TreasuryOperationKind.TankhahCost) return C(kind, "TankhahCost", "GTankhahCostID", "TankhahCostNo", "CreateDate", "FinancialYear", 102, false, new ChildLink("TankhahCostDetail", "GTankhahCostID"));
            if (kind == TreasuryOperationKind.CardReaderSettlement) return C(kind, "TasvKartkhan", "GTasvID", "TasvNo", "TasvDate", "FinancialYear", 109, false, new ChildLink("TasvKartkhanDetail", "TasvKartkhanID"));
            // The pass, cancel and bank-to-cash configs leave YearColumn empty, so listing falls
            // back to FindYearColumn and then to the date prefix.
            if (kind == TreasuryOperationKind.PaidCheckPass) return C(kind, "tblChkpPass", "GPassID", "PassID", "PassDate", "", 103, false);
            if (kind == TreasuryOperationKind.PaidCheckCancel) return C(kind, "tblChkpEbtal", "GEbtalID", "EbtalID", "EbtalDate", "", 104, false);
            if (kind == TreasuryOperationKind.BankToCash) return C(kind, "tblBankToCashChkp", "GBankToCashID", "BankToCashID", "BankToCashDate", "", 124, false);
            if (kind == TreasuryOperationKind.ReceivedCheckMove) return C(kind, "TransChkdMaster", "GTransChkdMasterId", "TransChkdNo", "TransDate", "FinancialYear", 129, true, new ChildLink("tblTransChkd", "GTransChkdMasterId"));
            if (kind == TreasuryOperationKind.ReceivedCheckCash) return C(kind, "TransChkdMaster", "GTransChkdMasterId", "TransChkdNo", "TransDate", "FinancialYear", 121, true, new ChildLink("tblTransChkd", "GTransChkdMasterId"), new ChildLink("PassChkd", "GTransChkdMasterId"));
            if (kind == TreasuryOperationKind.ReceivedCheckToBank) return C(kind, "TransChkdMaster", "GTransChkdMasterId", "TransChkdNo", "TransDate", "FinancialYear", 120, true, new ChildLink("tblTransChkd", "GTransChkdMasterId"));
            if (kind == TreasuryOperationKind.ReceivedCheckPass) return C(kind, "TransChkdMaster", "GTransChkdMasterId", "TransChkdNo", "TransDate", "FinancialYear", 122, true, new ChildLink("tblTransChkd", "GTransChkdMasterId"));
            if (kind == TreasuryOperationKind.ReceivedCheckProtestBank) return C(kind, "TransChkdMaster", "GTransChkdMasterId", "TransChkdNo", "TransDate", "FinancialYear", 125, true, new ChildLink("tblTransChkd", "GTransChkdMasterId"));
            if (kind == TreasuryOperationKind.ReceivedCheckReturnSpent) return C(kind, "TransChkdMaster", "GTransChkdMasterId", "TransChkdNo", "TransDate", "FinancialYear", 128, true, new ChildLink("tblTransChkd", "GTransChkdMasterId"));
            if (kind == TreasuryOperationKind.ReceivedCheckProtestSpent) return C(kind, "TransChkdMaster", "GTransChkdMasterId", "TransChkdNo", "TransDate", "FinancialYear", 126, true, new ChildLink("tblTransChkd", "GTransChkdMasterId"));
            if (kind == TreasuryOperationKind.ReceivedCheckReturnCustomer) return C(kind, "TransChkdMaster", "GTransChkdMasterId", "TransChkdNo", "TransDate", "FinancialYear", 127, true, new ChildLink("tblTransChkd", "GTransChkdMasterId"));
            if (kind == TreasuryOperationKind.FundsTransfer) return new OperationConfig { Kind = kind, OperKindCode = 210 };
            return null;
        }

        /// <summary>
        /// Short factory for OperationConfig. A null children array gives an empty list.
        /// </summary>
        private static OperationConfig C(TreasuryOperationKind kind, string table, string id, string no, string date, string year, int operKind, bool filter, params ChildLink[] children)
        {
            return new OperationConfig { Kind = kind, MasterTable = table, MasterIdColumn = id, NumberColumn = no, DateColumn = date, YearColumn = year, OperKindCode = operKind, FilterByOperKind = filter, Children = new List<ChildLink>(children ?? new ChildLink[0]) };
        }

        /// <summary>
        /// Rejects null profiles with ArgumentNullException and runs each profile's own Validate.
        /// It then refuses a pair that PointsToSameDatabase reports as the same database, so a copy
        /// never writes back into its own source.
        /// </summary>
        private static void ValidateProfiles(ConnectionProfile source, ConnectionProfile destination)
        {
            if (source == null) throw new ArgumentNullException("sourceProfile");
            if (destination == null) throw new ArgumentNullException("destinationProfile");
            source.Validate(); destination.Validate();
            if (source.PointsToSameDatabase(destination)) throw new InvalidOperationException("دیتابیس مبدأ و مقصد یکسان هستند.");
        }

        /// <summary>
        /// Builds the connection strings for both profiles. ReadItems and TransferSelected each
        /// open new connections from these strings.
        /// </summary>
        private readonly SqlServerConnectionService connectionService = new SqlServerConnectionService();
    }
}
