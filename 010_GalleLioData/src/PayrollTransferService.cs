/*
 * Compares and copies payroll data between two SQL Server databases described by connection
 * profiles. It handles master records of several kinds, plus operations that are either monthly
 * batches of rows or documents with detail rows. Each Load*Comparison method reads both sides for
 * a financial year and sets a status on the source items. Each Transfer* method runs that
 * comparison again, checks the selection against it, and then writes through a destination
 * transaction. Before the main rows, shared lookup tables and annual tax tables are synced. Every
 * row write goes through TreasurySqlGraph with override values that rewrite years, months, numbers
 * and company columns, and with one guard set shared within each transaction.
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
    /// Holds no per-call state apart from the connection service. Each public method opens its own
    /// source and destination connections and disposes them before it returns.
    /// </summary>
    public sealed class PayrollTransferService
    {
        /// <summary>
        /// Used only by Open, which builds a new SqlConnection from this service's connection
        /// string for a profile on every call.
        /// </summary>
        private readonly SqlServerConnectionService connectionService = new SqlServerConnectionService();

        /// <summary>
        /// Describes how one master kind is stored. GetMasterConfig builds a new instance on every
        /// call, so instances are never shared or mutated.
        /// </summary>
        private sealed class MasterConfig
        {
            public string Table;
            public string IdColumn;
            /// <summary>
            /// Tried in order by ReadFirst. The first non-blank value becomes the item's Code,
            /// which ApplyMasterComparison also uses to detect conflicts.
            /// </summary>
            public string[] CodeColumns;
            /// <summary>
            /// Every non-blank value is joined with single spaces by BuildName. For example, two
            /// name columns holding "B" and "A" give "B A".
            /// </summary>
            public string[] NameColumns;
            public MasterConfig(string table, string id, string[] code, string[] name) { Table = table; IdColumn = id; CodeColumns = code; NameColumns = name; }
        }

        /// <summary>
        /// Table layout for a document-style operation kind. An empty string means the feature is
        /// absent; for example, the Loan entry has no month column and no detail table.
        /// </summary>
        private sealed class OperationConfig
        {
            public string Table;
            public string IdColumn;
            public string NumberColumn;
            public string DateColumn;
            /// <summary>
            /// Filters rows in ReadOperations, is rewritten to the destination year in
            /// BuildOperationOverrides, and scopes the next-number search in GetNextNumeric.
            /// </summary>
            public string YearColumn;
            public string MonthColumn;
            /// <summary>
            /// Detail rows belong to a master when their DetailFkColumn value equals the master's
            /// IdColumn GUID. Both names are blank when the kind has no details.
            /// </summary>
            public string DetailTable;
            public string DetailFkColumn;
            public string[] DescriptionColumns;
            public OperationConfig(string table, string id, string no, string date, string year, string month, string detail, string detailFk, string[] desc)
            { Table = table; IdColumn = id; NumberColumn = no; DateColumn = date; YearColumn = year; MonthColumn = month; DetailTable = detail; DetailFkColumn = detailFk; DescriptionColumns = desc; }
        }

        /// <summary>
        /// ReadMasterItems opens and closes its own connection for each side, so the two reads are
        /// not in one snapshot. Only the source list gets statuses. Destination items keep
        /// ReadyToTransfer. Both lists are sorted by Code and then Name with a culture-aware,
        /// case-insensitive compare.
        /// </summary>
        public PayrollMasterComparisonResult LoadMasterComparison(ConnectionProfile sourceProfile, ConnectionProfile destinationProfile, PayrollMasterKind kind, int sourceYear, int destinationYear)
        {
            ValidateProfiles(sourceProfile, destinationProfile);
            List<PayrollMasterItem> source = ReadMasterItems(sourceProfile, kind, sourceYear);
            List<PayrollMasterItem> dest = ReadMasterItems(destinationProfile, kind, destinationYear);
            ApplyMasterComparison(source, dest);
            PayrollMasterComparisonResult result = new PayrollMasterComparisonResult();
            result.SourceItems.AddRange(source.OrderBy(x => x.Code, StringComparer.CurrentCultureIgnoreCase).ThenBy(x => x.Name, StringComparer.CurrentCultureIgnoreCase));
            result.DestinationItems.AddRange(dest.OrderBy(x => x.Code, StringComparer.CurrentCultureIgnoreCase).ThenBy(x => x.Name, StringComparer.CurrentCultureIgnoreCase));
            return result;
        }

        public PayrollMasterTransferResult TransferMasters(ConnectionProfile sourceProfile, ConnectionProfile destinationProfile, PayrollMasterKind kind, IEnumerable<Guid> selectedIds, int sourceYear, int destinationYear, int destinationCompanyId, Guid? destinationGlobalCompanyId)
        {
            ValidateProfiles(sourceProfile, destinationProfile);
            // Empty GUIDs are dropped and duplicates collapse into one set entry, so selecting the
            // same id twice requests a single transfer.
            HashSet<Guid> ids = new HashSet<Guid>((selectedIds ?? Enumerable.Empty<Guid>()).Where(x => x != Guid.Empty));
            if (ids.Count == 0) throw new InvalidOperationException("هیچ رکورد حقوق و دستمزدی برای انتقال انتخاب نشده است.");

            // The comparison is rebuilt from both databases here, so statuses reflect the current
            // data rather than whatever the caller last displayed.
            PayrollMasterComparisonResult compare = LoadMasterComparison(sourceProfile, destinationProfile, kind, sourceYear, destinationYear);
            List<PayrollMasterItem> selected = compare.SourceItems.Where(x => ids.Contains(x.GlobalId)).ToList();
            // Catches ids that are not among the source items for sourceYear. For example, three
            // selected ids with only two found throws before any connection for writing is opened.
            if (selected.Count != ids.Count) throw new InvalidOperationException("بعضی رکوردهای انتخاب‌شده در مبدأ پیدا نشدند. اطلاعات را Refresh کنید.");
            // Conflict blocks the whole request before any write. ExistsSame and ExistsDifferent
            // items pass and are upserted again.
            PayrollMasterItem conflict = selected.FirstOrDefault(x => x.ComparisonStatus == MasterDataComparisonStatus.Conflict);
            if (conflict != null) throw new InvalidOperationException(string.IsNullOrWhiteSpace(conflict.ConflictMessage) ? "یکی از رکوردهای حقوق تعارض دارد." : conflict.ConflictMessage);

            PayrollMasterTransferResult result = new PayrollMasterTransferResult { RequestedCount = selected.Count };
            // Counts items already identical in the destination. They are still passed to
            // UpsertRow below, so this figure overlaps InsertedCount and UpdatedCount.
            result.ExistingSameCount = selected.Count(x => x.ComparisonStatus == MasterDataComparisonStatus.ExistsSame);
            // The source connection is only read from. The transaction belongs to the destination
            // connection alone, which is why source reads below pass a null transaction.
            using (SqlConnection source = Open(sourceProfile))
            using (SqlConnection destination = Open(destinationProfile))
            using (SqlTransaction tx = destination.BeginTransaction(IsolationLevel.ReadCommitted))
            {
                try
                {
                    // One guard set is shared by the lookup sync and by every selected item, for
                    // the whole transaction.
                    HashSet<string> guard = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                    // Lookups are written inside the same transaction as the masters, so a later
                    // failure also rolls them back.
                    result.DependencyInsertedCount += SyncPayrollSupportLookups(source, destination, tx, sourceYear, destinationYear, destinationCompanyId, destinationGlobalCompanyId, guard);
                    // Only items whose CanSelectForTransfer is true are written. That rule is
                    // defined on PayrollMasterItem, not here.
                    foreach (PayrollMasterItem item in selected.Where(x => x.CanSelectForTransfer))
                    {
                        // The row is read again from the source by GUID, so the values written are
                        // current ones, not those captured during the comparison.
                        DataRow row = TreasurySqlGraph.ReadSingle(source, null, item.TableName, item.IdColumn, item.GlobalId);
                        if (row == null) throw new InvalidOperationException("رکورد " + item.TableName + " با GUID=" + item.GlobalId + " در مبدأ پیدا نشد.");
                        Dictionary<string, object> overrides = BuildMasterOverrides(kind, row, sourceYear, destinationYear);
                        // allowUpdate is true here, so an existing master row may be
                        // updated. Operation rows below pass false. A return of 1 means inserted
                        // and 2 means updated. Any other value is counted nowhere.
                        int r = TreasurySqlGraph.UpsertRow(source, destination, tx, item.TableName, row, destinationCompanyId, destinationGlobalCompanyId, overrides, guard, allowUpdate: true);
                        if (r == 1) result.InsertedCount++;
                        else if (r == 2) result.UpdatedCount++;
                        // Children are copied right after their master row, still inside the
                        // shared transaction.
                        result.ChildInsertedCount += CopyMasterChildren(source, destination, tx, kind, item, sourceYear, destinationYear, destinationCompanyId, destinationGlobalCompanyId, guard);
                    }
                    // A single commit covers the lookups, every master and every child. Any
                    // exception before this point leaves the destination unchanged.
                    tx.Commit();
                }
                catch { try { tx.Rollback(); } catch { } throw; }
            }
            return result;
        }

        /// <summary>
        /// Both connections stay open for the whole comparison, because monthly-batch checks query
        /// both databases for each item.
        /// </summary>
        public PayrollOperationComparisonResult LoadOperationComparison(ConnectionProfile sourceProfile, ConnectionProfile destinationProfile, PayrollOperationKind kind, int sourceYear, int destinationYear)
        {
            ValidateProfiles(sourceProfile, destinationProfile);
            PayrollOperationComparisonResult result = new PayrollOperationComparisonResult();
            using (SqlConnection source = Open(sourceProfile))
            using (SqlConnection destination = Open(destinationProfile))
            {
                result.SourceItems.AddRange(ReadOperations(source, kind, sourceYear));
                result.DestinationItems.AddRange(ReadOperations(destination, kind, destinationYear));
                foreach (var item in result.SourceItems)
                {
                    // Monthly batch ids are synthetic and are not stored in any table, so those
                    // items are checked row by row. Other items match by OperationId against
                    // destination items read for destinationYear only, so a copy stored under a
                    // different year is not treated as existing.
                    bool exists = item.IsMonthlyBatch ? MonthlyBatchFullyExists(source, destination, null, item.Kind, sourceYear, destinationYear, item.Month) : result.DestinationItems.Any(x => x.OperationId == item.OperationId);
                    // Only ExistsInDestination is ever set here. Non-matching items keep
                    // ReadyToTransfer, and destination items are left untouched.
                    if (exists) item.ComparisonStatus = PayrollOperationComparisonStatus.ExistsInDestination;
                }
            }
            return result;
        }

        public PayrollOperationTransferResult TransferOperations(ConnectionProfile sourceProfile, ConnectionProfile destinationProfile, PayrollOperationKind kind, IEnumerable<Guid> selectedIds, int sourceYear, int destinationYear, int destinationCompanyId, Guid? destinationGlobalCompanyId)
        {
            ValidateProfiles(sourceProfile, destinationProfile);
            // Same selection normalisation as for masters: empty GUIDs are removed and duplicates
            // are merged.
            HashSet<Guid> ids = new HashSet<Guid>((selectedIds ?? Enumerable.Empty<Guid>()).Where(x => x != Guid.Empty));
            if (ids.Count == 0) throw new InvalidOperationException("هیچ عملیات حقوق و دستمزدی برای انتقال انتخاب نشده است.");
            PayrollOperationComparisonResult compare = LoadOperationComparison(sourceProfile, destinationProfile, kind, sourceYear, destinationYear);
            // Monthly batch items are selected by their computed batch ids, which MakeBatchId
            // reproduces for the same kind, year and month.
            List<PayrollOperationItem> selected = compare.SourceItems.Where(x => ids.Contains(x.OperationId)).ToList();
            if (selected.Count != ids.Count) throw new InvalidOperationException("بعضی عملیات انتخاب‌شده در مبدأ/سال مالی انتخاب‌شده پیدا نشدند. اطلاعات را Refresh کنید.");
            PayrollOperationTransferResult result = new PayrollOperationTransferResult { Kind = kind, RequestedCount = selected.Count };
            using (SqlConnection source = Open(sourceProfile))
            using (SqlConnection destination = Open(destinationProfile))
            {
                // Fails before any write if a required table is missing on either side.
                ValidateOperationSchema(source, destination, kind);
                foreach (PayrollOperationItem item in selected)
                {
                    // Each item gets its own transaction. A failure rolls back only the current
                    // item and rethrows, so items already processed stay committed and later items
                    // are not attempted.
                    using (SqlTransaction tx = destination.BeginTransaction(IsolationLevel.ReadCommitted))
                    {
                        try
                        {
                            // Existence is checked again inside the transaction, because an
                            // earlier item in this loop may already have written the same rows.
                            bool already = item.IsMonthlyBatch ? MonthlyBatchFullyExists(source, destination, tx, kind, sourceYear, destinationYear, item.Month) : OperationExists(destination, tx, item);
                            // The empty transaction is committed just so that it ends cleanly.
                            // Nothing for this item is written or counted as inserted.
                            if (already) { result.AlreadyExistingCount++; tx.Commit(); continue; }
                            // A new guard set is created for each item, so nothing recorded in it
                            // carries over between items.
                            HashSet<string> guard = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                            // Lookups are synced again for every item that is not already present,
                            // each time inside that item's transaction.
                            result.DependencyInsertedCount += SyncPayrollSupportLookups(source, destination, tx, sourceYear, destinationYear, destinationCompanyId, destinationGlobalCompanyId, guard);
                            if (kind == PayrollOperationKind.MonthlyFunction) TransferMonthlyFunction(source, destination, tx, item.Month, sourceYear, destinationYear, destinationCompanyId, destinationGlobalCompanyId, guard, result);
                            else if (kind == PayrollOperationKind.SalaryCalculation) TransferSalaryBatch(source, destination, tx, item.Month, sourceYear, destinationYear, destinationCompanyId, destinationGlobalCompanyId, guard, result);
                            else TransferMasterOperation(source, destination, tx, item, sourceYear, destinationYear, destinationCompanyId, destinationGlobalCompanyId, guard, result);
                            // Counts whole operations. Row-level counts are added to the result by
                            // the transfer helpers.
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
        /// Opens and disposes its own connection, so LoadMasterComparison's two calls run on
        /// separate connections.
        /// </summary>
        private List<PayrollMasterItem> ReadMasterItems(ConnectionProfile profile, PayrollMasterKind kind, int year)
        {
            using (SqlConnection c = Open(profile))
            {
                MasterConfig cfg = GetMasterConfig(kind);
                // Throws when the kind's table is missing, rather than returning an empty list.
                RequireTable(c, cfg.Table);
                DataTable dt;
                // Formula rows are filtered by FYear compared as text, matching the requested year
                // or either of two fixed literal values. Tables without FYear, and every other
                // kind, read all rows with no year filter.
                if (kind == PayrollMasterKind.Formula && TreasurySqlGraph.ColumnExists(c, null, cfg.Table, "FYear"))
                    dt = TreasurySqlGraph.ReadRows(c, null, cfg.Table, "CONVERT(nvarchar(20),[FYear]) IN (@Y,N'1111',N'0')", TreasurySqlGraph.MakeParameter("@Y", year.ToString(CultureInfo.InvariantCulture)));
                else dt = TreasurySqlGraph.ReadRows(c, null, cfg.Table, string.Empty, null);
                var list = new List<PayrollMasterItem>();
                foreach (DataRow row in dt.Rows)
                {
                    // Rows without a usable GUID in the id column cannot be matched across
                    // databases, so they are skipped.
                    Guid id = TreasurySqlGraph.GetGuid(row, cfg.IdColumn); if (id == Guid.Empty) continue;
                    // Every item starts as ReadyToTransfer. ApplyMasterComparison refines the
                    // status afterwards.
                    list.Add(new PayrollMasterItem { Kind = kind, TableName = cfg.Table, IdColumn = cfg.IdColumn, GlobalId = id, Code = ReadFirst(row, cfg.CodeColumns), Name = BuildName(row, cfg.NameColumns), RelatedInfo = BuildMasterRelatedInfo(row, kind), DataSignature = BuildSignature(row), ComparisonStatus = MasterDataComparisonStatus.ReadyToTransfer });
                }
                return list;
            }
        }

        /// <summary>
        /// Sets statuses on source items only. A GUID match compares signatures, and a GUID miss
        /// looks for a code clash. Items with neither keep ReadyToTransfer.
        /// </summary>
        private static void ApplyMasterComparison(List<PayrollMasterItem> source, List<PayrollMasterItem> destination)
        {
            // If the destination holds the same GUID more than once, only the first occurrence is
            // compared.
            var destById = destination.GroupBy(x => x.GlobalId).ToDictionary(x => x.Key, x => x.First());
            foreach (PayrollMasterItem item in source)
            {
                PayrollMasterItem dest;
                // Signature equality is ordinal over all column values except most Date columns. A
                // value change in any other column marks the item as ExistsDifferent.
                if (destById.TryGetValue(item.GlobalId, out dest)) item.ComparisonStatus = string.Equals(item.DataSignature, dest.DataSignature, StringComparison.Ordinal) ? MasterDataComparisonStatus.ExistsSame : MasterDataComparisonStatus.ExistsDifferent;
                else
                {
                    // Runs only when the GUID is absent from the destination. Blank codes never
                    // conflict. For example, source code "A10" and destination code "a10" under a
                    // different GUID compare equal under the case-insensitive rule, which gives
                    // Conflict.
                    PayrollMasterItem codeConflict = destination.FirstOrDefault(x => !string.IsNullOrWhiteSpace(item.Code) && string.Equals(x.Code, item.Code, StringComparison.CurrentCultureIgnoreCase) && x.GlobalId != item.GlobalId);
                    if (codeConflict != null) { item.ComparisonStatus = MasterDataComparisonStatus.Conflict; item.ConflictMessage = "در مقصد رکوردی با کد «" + item.Code + "» و GUID متفاوت وجود دارد. انتقال خودکار Block شد."; }
                }
            }
        }

        private int CopyMasterChildren(SqlConnection source, SqlConnection destination, SqlTransaction tx, PayrollMasterKind kind, PayrollMasterItem item, int sourceYear, int destinationYear, int companyId, Guid? globalCompanyId, HashSet<string> guard)
        {
            // Child tables are copied per selected master. For Parameter these are whole tables,
            // not rows tied to this item. For the other two kinds, only rows keyed by the item's
            // GUID are copied.
            int n = 0;
            if (kind == PayrollMasterKind.Parameter)
            {
                // allowUpdate is true, and only rows that UpsertRow reports as inserted add to the
                // count.
                n += CopyAllGuidRows(source, destination, tx, "tblChangeParam", companyId, globalCompanyId, guard);
                // Uses the GUID path when either listed GUID column exists on both sides.
                // Otherwise the first natural key column present on both sides is used.
                n += SyncNaturalKeyTable(source, destination, tx, "tblConstant", new[] { "GcID", "gcID" }, new[] { "workno", "genno" }, companyId, globalCompanyId, guard);
            }
            else if (kind == PayrollMasterKind.Coding)
            {
                // Both child tables are filtered by the same GCodingSalaryID column and may be
                // updated as well as inserted.
                n += CopyByGuid(source, destination, tx, "CodingSalaryToCenterBace", "GCodingSalaryID", item.GlobalId, companyId, globalCompanyId, guard, true);
                n += CopyByGuid(source, destination, tx, "CodingSalarySaveToCenterBace", "GCodingSalaryID", item.GlobalId, companyId, globalCompanyId, guard, true);
            }
            else if (kind == PayrollMasterKind.PayrollItems) n += CopyByGuid(source, destination, tx, "PayrollItemsDetail", "PayrollItemsId", item.GlobalId, companyId, globalCompanyId, guard, true);
            // Formula and any other kind copy no children and return 0.
            return n;
        }

        /// <summary>
        /// The two monthly kinds are read as groups of rows per month. Every other kind is read as
        /// one item per master row through its OperationConfig.
        /// </summary>
        private List<PayrollOperationItem> ReadOperations(SqlConnection c, PayrollOperationKind kind, int year)
        {
            if (kind == PayrollOperationKind.MonthlyFunction) return ReadMonthlyBatches(c, kind, "tblChange", "cYear", "cMonth", year);
            if (kind == PayrollOperationKind.SalaryCalculation) return ReadMonthlyBatches(c, kind, "tblSalary", "sYear", "sMonth", year);
            OperationConfig cfg = GetOperationConfig(kind); RequireTable(c, cfg.Table);
            string filter = string.Empty; List<SqlParameter> ps = new List<SqlParameter>();
            // A year filter is applied only when the config names a year column and the table has
            // it. Otherwise every year is read. The column is compared as trimmed text, so integer
            // and padded text columns both match the invariant year string.
            if (!string.IsNullOrWhiteSpace(cfg.YearColumn) && TreasurySqlGraph.ColumnExists(c, null, cfg.Table, cfg.YearColumn)) { filter = "LTRIM(RTRIM(CONVERT(nvarchar(20),[" + TreasurySqlGraph.Escape(cfg.YearColumn) + "])))=@Y"; ps.Add(TreasurySqlGraph.MakeParameter("@Y", year.ToString(CultureInfo.InvariantCulture))); }
            DataTable dt = TreasurySqlGraph.ReadRows(c, null, cfg.Table, filter, ps);
            var list = new List<PayrollOperationItem>();
            foreach (DataRow row in dt.Rows)
            {
                Guid id = TreasurySqlGraph.GetGuid(row, cfg.IdColumn); if (id == Guid.Empty) continue;
                // The document GUID comes from the row when present. Otherwise it is looked up in
                // tblSanad by GOperID.
                Guid sanadId = TreasurySqlGraph.GetGuid(row, "GSanadID", "GSanadId"); if (sanadId == Guid.Empty) sanadId = FindAccountingDocumentId(c, id);
                // Kinds with a blank month column, such as Loan, get month 0 because ReadInt
                // returns 0 for a blank column name.
                int month = ReadInt(row, cfg.MonthColumn);
                int detailCount = string.IsNullOrWhiteSpace(cfg.DetailTable) ? 0 : CountByValue(c, cfg.DetailTable, cfg.DetailFkColumn, id);
                int employeeCount = CountDistinctEmployees(c, cfg.DetailTable, cfg.DetailFkColumn, id);
                if (employeeCount == 0 && TreasurySqlGraph.GetGuid(row, "GEmpID", "GEmpId") != Guid.Empty) employeeCount = 1;
                list.Add(new PayrollOperationItem { Kind = kind, OperationId = id, MasterTable = cfg.Table, MasterIdColumn = cfg.IdColumn, OperationNo = TreasurySqlGraph.GetString(row, cfg.NumberColumn), OperationDate = TreasurySqlGraph.GetString(row, cfg.DateColumn), Description = ReadFirst(row, cfg.DescriptionColumns), RelatedInfo = BuildOperationRelatedInfo(row, kind), FinancialYear = year, Month = month, DetailCount = detailCount, EmployeeCount = employeeCount, HasAccountingDocument = sanadId != Guid.Empty, AccountingDocumentId = sanadId, ComparisonStatus = PayrollOperationComparisonStatus.ReadyToTransfer });
            }
            // OperationDate is compared as a plain string with the default comparer, and ties are
            // broken by OperationNo, ignoring case.
            return list.OrderBy(x => x.OperationDate).ThenBy(x => x.OperationNo, StringComparer.CurrentCultureIgnoreCase).ToList();
        }

        /// <summary>
        /// Builds one synthetic item per month present in the year's rows, instead of one item per
        /// row.
        /// </summary>
        private List<PayrollOperationItem> ReadMonthlyBatches(SqlConnection c, PayrollOperationKind kind, string table, string yearColumn, string monthColumn, int year)
        {
            // Unlike ReadYearRows, which would return an empty table, a missing year or month
            // column is reported as an error.
            RequireTable(c, table); if (!TreasurySqlGraph.ColumnExists(c, null, table, yearColumn) || !TreasurySqlGraph.ColumnExists(c, null, table, monthColumn)) throw new InvalidOperationException("ستون سال/ماه در dbo." + table + " پیدا نشد.");
            DataTable dt = ReadYearRows(c, null, table, yearColumn, year); var list = new List<PayrollOperationItem>();
            // Rows whose month is missing, zero or not numeric get key 0 and are dropped. The
            // remaining months are listed in ascending order.
            foreach (var g in dt.Rows.Cast<DataRow>().GroupBy(x => ReadInt(x, monthColumn)).Where(x => x.Key > 0).OrderBy(x => x.Key))
            {
                // Only salary batches look up a document, taking it from the first SalarySanadNo
                // row for that year and month.
                int month = g.Key; List<DataRow> rows = g.ToList(); Guid doc = kind == PayrollOperationKind.SalaryCalculation ? FindSalaryBatchDocument(c, year, month) : Guid.Empty;
                // OperationNo is the year and a two-digit month, for example month 3 gives "Y/03".
                // DetailCount counts rows. EmployeeCount counts distinct non-empty employee GUIDs.
                list.Add(new PayrollOperationItem { Kind = kind, OperationId = MakeBatchId(kind, year, month), MasterTable = table, MasterIdColumn = string.Empty, OperationNo = year.ToString(CultureInfo.InvariantCulture) + "/" + month.ToString("00", CultureInfo.InvariantCulture), OperationDate = string.Empty, Description = kind == PayrollOperationKind.MonthlyFunction ? "کارکرد ماهانه" : "محاسبه حقوق ماهانه", RelatedInfo = string.Format(CultureInfo.InvariantCulture, "{0:N0} ردیف", rows.Count), FinancialYear = year, Month = month, DetailCount = rows.Count, EmployeeCount = rows.Select(x => TreasurySqlGraph.GetGuid(x, "GEmpID", "GEmpId")).Where(x => x != Guid.Empty).Distinct().Count(), HasAccountingDocument = doc != Guid.Empty, AccountingDocumentId = doc, ComparisonStatus = PayrollOperationComparisonStatus.ReadyToTransfer, IsMonthlyBatch = true });
            }
            return list;
        }

        /// <summary>
        /// Copies every tblChange row of the source month. The year becomes destinationYear while
        /// the month keeps its number and text width.
        /// </summary>
        private void TransferMonthlyFunction(SqlConnection source, SqlConnection destination, SqlTransaction tx, int month, int sourceYear, int destinationYear, int companyId, Guid? globalCompanyId, HashSet<string> guard, PayrollOperationTransferResult result)
        {
            DataTable rows = ReadYearMonthRows(source, null, "tblChange", "cYear", "cMonth", sourceYear, month);
            foreach (DataRow r in rows.Rows)
            {
                Dictionary<string, object> ov = BuildYearMonthOverrides(r, "cYear", "cMonth", destinationYear, month);
                // allowUpdate is false. Only a return of 1 counts as an inserted row.
                int s = TreasurySqlGraph.UpsertRow(source, destination, tx, "tblChange", r, companyId, globalCompanyId, ov, guard, false);
                // Adds one employee row for each inserted row that carries an employee GUID.
                // Repeated employees are counted again, not de-duplicated.
                if (s == 1) { result.InsertedDetailRowCount++; result.InsertedEmployeeRowCount += EnsureEmployeeCount(r); }
            }
        }

        /// <summary>
        /// Change rows are copied first, then tblSalary and tblTotal for the same month, then the
        /// optional SalarySanadNo and SalaryTax rows with their documents.
        /// </summary>
        private void TransferSalaryBatch(SqlConnection source, SqlConnection destination, SqlTransaction tx, int month, int sourceYear, int destinationYear, int companyId, Guid? globalCompanyId, HashSet<string> guard, PayrollOperationTransferResult result)
        {
            TransferMonthlyFunction(source, destination, tx, month, sourceYear, destinationYear, companyId, globalCompanyId, guard, result);
            // CopyMonthlyTable returns 0 when the table is missing on either side, so tblTotal is
            // optional even though tblSalary was required earlier.
            result.InsertedDetailRowCount += CopyMonthlyTable(source, destination, tx, "tblSalary", "sYear", "sMonth", sourceYear, month, destinationYear, companyId, globalCompanyId, guard, false);
            result.InsertedDetailRowCount += CopyMonthlyTable(source, destination, tx, "tblTotal", "tYear", "tMonth", sourceYear, month, destinationYear, companyId, globalCompanyId, guard, false);
            // Both tables must exist on both sides, or this whole step is skipped without error.
            if (TreasurySqlGraph.TableExists(source, null, "SalarySanadNo") && TreasurySqlGraph.TableExists(destination, tx, "SalarySanadNo"))
            {
                DataTable rows = ReadYearMonthRows(source, null, "SalarySanadNo", "AccYear", "AccMonth", sourceYear, month);
                foreach (DataRow r in rows.Rows)
                {
                    // The document is copied before the row that refers to it.
                    // CopyAccountingDocument returns early when the GUID is empty or the document
                    // already exists.
                    Guid doc = TreasurySqlGraph.GetGuid(r, "GSanadID", "GSanadId"); CopyAccountingDocument(source, destination, tx, doc, destinationYear, companyId, globalCompanyId, guard, result);
                    Dictionary<string, object> ov = BuildYearMonthOverrides(r, "AccYear", "AccMonth", destinationYear, month);
                    int s = TreasurySqlGraph.UpsertRow(source, destination, tx, "SalarySanadNo", r, companyId, globalCompanyId, ov, guard, false); if (s == 1) result.InsertedDetailRowCount++;
                }
            }
            if (TreasurySqlGraph.TableExists(source, null, "SalaryTax") && TreasurySqlGraph.TableExists(destination, tx, "SalaryTax"))
            {
                DataTable rows = ReadYearMonthRows(source, null, "SalaryTax", "SalaryTaxYear", "SalaryTaxMonth", sourceYear, month);
                foreach (DataRow r in rows.Rows)
                {
                    Guid doc = TreasurySqlGraph.GetGuid(r, "GSanadID", "GSanadId"); CopyAccountingDocument(source, destination, tx, doc, destinationYear, companyId, globalCompanyId, guard, result);
                    Dictionary<string, object> ov = BuildYearMonthOverrides(r, "SalaryTaxYear", "SalaryTaxMonth", destinationYear, month);
                    // The number is taken again from the destination on each row, through the same
                    // transaction, so earlier inserts are seen. For example, if the destination
                    // year's highest number is 7 and the source number is "0003", the row gets
                    // "0008".
                    if (TreasurySqlGraph.ColumnExists(destination, tx, "SalaryTax", "SalaryTaxNo")) ov["SalaryTaxNo"] = FormatNumberLike(TreasurySqlGraph.GetString(r, "SalaryTaxNo"), GetNextNumeric(destination, tx, "SalaryTax", "SalaryTaxNo", "SalaryTaxYear", destinationYear));
                    int s = TreasurySqlGraph.UpsertRow(source, destination, tx, "SalaryTax", r, companyId, globalCompanyId, ov, guard, false); if (s == 1) result.InsertedDetailRowCount++;
                }
            }
        }

        /// <summary>
        /// Copies one document-style operation: its accounting document, then its master row with a
        /// new year and number, then its detail rows.
        /// </summary>
        private void TransferMasterOperation(SqlConnection source, SqlConnection destination, SqlTransaction tx, PayrollOperationItem item, int sourceYear, int destinationYear, int companyId, Guid? globalCompanyId, HashSet<string> guard, PayrollOperationTransferResult result)
        {
            OperationConfig cfg = GetOperationConfig(item.Kind); DataRow row = TreasurySqlGraph.ReadSingle(source, null, cfg.Table, cfg.IdColumn, item.OperationId);
            if (row == null) throw new InvalidOperationException("Master عملیات حقوق در مبدأ پیدا نشد: " + item.OperationId);
            // Same lookup order as ReadOperations: first the row's own document column, then
            // tblSanad by GOperID.
            Guid doc = TreasurySqlGraph.GetGuid(row, "GSanadID", "GSanadId"); if (doc == Guid.Empty) doc = FindAccountingDocumentId(source, item.OperationId);
            CopyAccountingDocument(source, destination, tx, doc, destinationYear, companyId, globalCompanyId, guard, result);
            // Built before the upsert so that the number the destination will hold is known and
            // can be reported.
            Dictionary<string, object> ov = BuildOperationOverrides(destination, tx, cfg, row, sourceYear, destinationYear);
            TreasurySqlGraph.UpsertRow(source, destination, tx, cfg.Table, row, companyId, globalCompanyId, ov, guard, false);
            // Reports the renumbered value when one was set. Otherwise it reports the source
            // number unchanged, for example when the destination has no number column.
            object no; if (ov.TryGetValue(cfg.NumberColumn ?? string.Empty, out no) && no != null) result.NewOperationNumbers.Add(Convert.ToString(no, CultureInfo.InvariantCulture)); else result.NewOperationNumbers.Add(TreasurySqlGraph.GetString(row, cfg.NumberColumn));
            if (!string.IsNullOrWhiteSpace(cfg.DetailTable))
            {
                DataTable details = TreasurySqlGraph.ReadRows(source, null, cfg.DetailTable, "[" + TreasurySqlGraph.Escape(cfg.DetailFkColumn) + "]=@Id", TreasurySqlGraph.MakeParameter("@Id", item.OperationId));
                foreach (DataRow d in details.Rows)
                {
                    // A Payment detail may point to a salary row. If the destination lacks that
                    // row, it is copied first, together with its change row.
                    if (item.Kind == PayrollOperationKind.Payment)
                    {
                        Guid salaryId = TreasurySqlGraph.GetGuid(d, "GSalaryID", "GSalaryId");
                        if (salaryId != Guid.Empty && !TreasurySqlGraph.Exists(destination, tx, "tblSalary", "GSalaryID", salaryId)) TransferSalaryForEmployee(source, destination, tx, salaryId, sourceYear, destinationYear, companyId, globalCompanyId, guard, result);
                    }
                    // Detail rows are written with no overrides, so their year or number columns
                    // keep their source values.
                    int s = TreasurySqlGraph.UpsertRow(source, destination, tx, cfg.DetailTable, d, companyId, globalCompanyId, null, guard, false); if (s == 1) result.InsertedDetailRowCount++;
                }
            }
        }

        /// <summary>
        /// Copies one tblSalary row by GUID and, when needed, the tblChange row it refers to. Both
        /// are moved to destinationYear.
        /// </summary>
        private void TransferSalaryForEmployee(SqlConnection source, SqlConnection destination, SqlTransaction tx, Guid salaryId, int sourceYear, int destinationYear, int companyId, Guid? globalCompanyId, HashSet<string> guard, PayrollOperationTransferResult result)
        {
            DataRow salary = TreasurySqlGraph.ReadSingle(source, null, "tblSalary", "GSalaryID", salaryId);
            if (salary == null) throw new InvalidOperationException("رکورد حقوق مرتبط با پرداخت در مبدأ پیدا نشد: " + salaryId);
            // The salary row's own month is reused for the change row below, so both land in the
            // same destination month.
            int month = ReadInt(salary, "sMonth");
            Guid changeId = TreasurySqlGraph.GetGuid(salary, "GChangeID");
            // The change row is copied only when it is referenced, the source has tblChange, and
            // the destination does not already hold that GUID.
            if (changeId != Guid.Empty && TreasurySqlGraph.TableExists(source, null, "tblChange") && !TreasurySqlGraph.Exists(destination, tx, "tblChange", "GChangeID", changeId))
            {
                DataRow ch = TreasurySqlGraph.ReadSingle(source, null, "tblChange", "GChangeID", changeId);
                // A change row missing from the source is skipped without an error, but a missing
                // salary row throws above.
                if (ch != null) TreasurySqlGraph.UpsertRow(source, destination, tx, "tblChange", ch, companyId, globalCompanyId, BuildYearMonthOverrides(ch, "cYear", "cMonth", destinationYear, month), guard, false);
            }
            int r = TreasurySqlGraph.UpsertRow(source, destination, tx, "tblSalary", salary, companyId, globalCompanyId, BuildYearMonthOverrides(salary, "sYear", "sMonth", destinationYear, month), guard, false); if (r == 1) result.InsertedDetailRowCount++;
        }

        /// <summary>
        /// Each helper returns 0 when its table is absent on either side, so missing lookup tables
        /// are skipped rather than reported. The return value is the sum of the helpers' counts.
        /// </summary>
        private int SyncPayrollSupportLookups(SqlConnection source, SqlConnection destination, SqlTransaction tx, int sourceYear, int destinationYear, int companyId, Guid? globalCompanyId, HashSet<string> guard)
        {
            int n = 0;
            n += CopyAllGuidRows(source, destination, tx, "tblHokmParam", companyId, globalCompanyId, guard);
            n += CopyAllGuidRows(source, destination, tx, "tblChangeParam", companyId, globalCompanyId, guard);
            n += CopyAllGuidRows(source, destination, tx, "tblKasrParam", companyId, globalCompanyId, guard);
            n += CopyAllGuidRows(source, destination, tx, "LoansType", companyId, globalCompanyId, guard);
            n += CopyAllGuidRows(source, destination, tx, "tblLoansType", companyId, globalCompanyId, guard);
            // The empty GUID list sends SalaryOption straight to the natural key path, keyed by
            // SalaryOptionCode.
            n += SyncNaturalKeyTable(source, destination, tx, "SalaryOption", new string[0], new[] { "SalaryOptionCode" }, companyId, globalCompanyId, guard);
            n += SyncNaturalKeyTable(source, destination, tx, "tblConstant", new[] { "GcID", "gcID" }, new[] { "workno", "genno" }, companyId, globalCompanyId, guard);
            n += SyncAnnualPayrollTax(source, destination, tx, sourceYear, destinationYear, companyId, globalCompanyId, guard);
            return n;
        }

        /// <summary>
        /// Returns 0 without writing if either side lacks tblTaxMaster, or the source lacks its
        /// year or GUID column.
        /// </summary>
        private static int SyncAnnualPayrollTax(SqlConnection source, SqlConnection destination, SqlTransaction tx, int sourceYear, int destinationYear, int companyId, Guid? globalCompanyId, HashSet<string> guard)
        {
            if (!TreasurySqlGraph.TableExists(source, null, "tblTaxMaster") || !TreasurySqlGraph.TableExists(destination, tx, "tblTaxMaster") || !TreasurySqlGraph.ColumnExists(source, null, "tblTaxMaster", "AccYear") || !TreasurySqlGraph.ColumnExists(source, null, "tblTaxMaster", "GTaxMasterID")) return 0;
            DataTable masters = ReadYearRows(source, null, "tblTaxMaster", "AccYear", sourceYear); int copied = 0;
            foreach (DataRow master in masters.Rows)
            {
                Guid taxMasterId = TreasurySqlGraph.GetGuid(master, "GTaxMasterID"); if (taxMasterId == Guid.Empty) continue;
                Dictionary<string, object> ov = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
                // Keeps the source text width. For example, a string year column stays the same
                // length after padding.
                ov["AccYear"] = PreserveNumericString(master, "AccYear", destinationYear);
                // Tax masters may be updated (allowUpdate true), but only inserts add to the
                // count.
                int r = TreasurySqlGraph.UpsertRow(source, destination, tx, "tblTaxMaster", master, companyId, globalCompanyId, ov, guard, true); if (r == 1) copied++;
                // The rows in tblTax are optional. When that table is missing, the master is still
                // copied and only its rows are skipped.
                if (!TreasurySqlGraph.TableExists(source, null, "tblTax") || !TreasurySqlGraph.TableExists(destination, tx, "tblTax") || !TreasurySqlGraph.ColumnExists(source, null, "tblTax", "GTaxMasterID")) continue;
                DataTable tax = TreasurySqlGraph.ReadRows(source, null, "tblTax", "[GTaxMasterID]=@Id", TreasurySqlGraph.MakeParameter("@Id", taxMasterId));
                // The master's GUID is passed in explicitly so that each inserted row points to
                // the same master id in the destination.
                foreach (DataRow trow in tax.Rows) if (InsertPayrollTaxRowIfMissing(destination, tx, trow, taxMasterId, destinationYear, companyId, globalCompanyId)) copied++;
            }
            return copied;
        }

        /// <summary>
        /// Inserts one tblTax row unless an equal row already exists for the destination year.
        /// Returns true only when an insert ran.
        /// </summary>
        private static bool InsertPayrollTaxRowIfMissing(SqlConnection destination, SqlTransaction tx, DataRow sourceRow, Guid taxMasterId, int destinationYear, int companyId, Guid? globalCompanyId)
        {
            // Any of these four columns that is missing in the source row or the destination table
            // is left out of the match.
            string[] keyNames = new[] { "GTaxMasterID", "tMashmol", "tAmount", "tPercent" };
            using (SqlCommand cmd = destination.CreateCommand()) { cmd.Transaction = tx; List<string> pred = new List<string>(); int i = 0;
                // Both sides are converted to nvarchar(200) and NULL becomes an empty string, so a
                // NULL and an empty value count as equal. GTaxMasterID is matched against the
                // passed master GUID, not the source row's value.
                foreach (string k in keyNames) { DataColumn sc = TreasurySqlGraph.FindColumn(sourceRow.Table.Columns, k); if (sc == null || !TreasurySqlGraph.ColumnExists(destination, tx, "tblTax", k)) continue; string p = "@k" + (i++).ToString(); pred.Add("ISNULL(CONVERT(nvarchar(200),[" + TreasurySqlGraph.Escape(k) + "]),N'')=ISNULL(CONVERT(nvarchar(200)," + p + "),N'')"); cmd.Parameters.Add(TreasurySqlGraph.MakeParameter(p, string.Equals(k, "GTaxMasterID", StringComparison.OrdinalIgnoreCase) ? (object)taxMasterId : sourceRow[sc])); }
                // The year is matched as trimmed text against the plain destination year, without
                // the padding applied on insert.
                if (TreasurySqlGraph.ColumnExists(destination, tx, "tblTax", "tYear")) { pred.Add("LTRIM(RTRIM(CONVERT(nvarchar(20),[tYear])))=@Y"); cmd.Parameters.Add(TreasurySqlGraph.MakeParameter("@Y", destinationYear.ToString(CultureInfo.InvariantCulture))); }
                // With no usable key column at all, nothing is checked or inserted.
                if (pred.Count == 0) return false; cmd.CommandText = "SELECT CASE WHEN EXISTS(SELECT 1 FROM dbo.[tblTax] WHERE " + string.Join(" AND ", pred) + ") THEN 1 ELSE 0 END"; if (Convert.ToInt32(cmd.ExecuteScalar(), CultureInfo.InvariantCulture) == 1) return false; }
            // Only destination columns that can be written (not identity, computed, generated or
            // timestamp) and that also exist in the source row are inserted.
            var destCols = TreasurySqlGraph.ReadColumns(destination, tx, "tblTax").Where(x => !x.IsIdentity && !x.IsComputed && !x.IsGenerated && !x.IsTimestamp && TreasurySqlGraph.FindColumn(sourceRow.Table.Columns, x.Name) != null).ToList();
            using (SqlCommand cmd = destination.CreateCommand()) { cmd.Transaction = tx; List<string> names = new List<string>(); List<string> pars = new List<string>(); int i = 0;
                // GTaxMasterID is forced to the master GUID, tYear is set to destinationYear with
                // the source padding kept, and company columns go through ResolveCompany. All
                // other values are copied as they are.
                foreach (TreasurySqlGraph.ColumnInfo col in destCols) { DataColumn sc = TreasurySqlGraph.FindColumn(sourceRow.Table.Columns, col.Name); if (sc == null) continue; object v = sourceRow[sc]; if (string.Equals(col.Name, "GTaxMasterID", StringComparison.OrdinalIgnoreCase)) v = taxMasterId; else if (string.Equals(col.Name, "tYear", StringComparison.OrdinalIgnoreCase)) v = PreserveNumericString(sourceRow, col.Name, destinationYear); else v = ResolveCompany(v, col.Name, companyId, globalCompanyId); string p = "@p" + (i++).ToString(); names.Add("[" + TreasurySqlGraph.Escape(col.Name) + "]"); pars.Add(p); cmd.Parameters.Add(TreasurySqlGraph.MakeParameter(p, v)); }
                if (names.Count == 0) return false; cmd.CommandText = "INSERT INTO dbo.[tblTax] (" + string.Join(",", names) + ") VALUES (" + string.Join(",", pars) + ")"; cmd.ExecuteNonQuery(); return true; }
        }

        /// <summary>
        /// Copies every source row of a table that has a GUID identity column, allowing updates,
        /// and counts inserts only. It returns 0 when either table is missing or no such column is
        /// found.
        /// </summary>
        private static int CopyAllGuidRows(SqlConnection source, SqlConnection destination, SqlTransaction tx, string table, int companyId, Guid? globalCompanyId, HashSet<string> guard)
        {
            if (!TreasurySqlGraph.TableExists(source, null, table) || !TreasurySqlGraph.TableExists(destination, tx, table)) return 0;
            string guidCol = TreasurySqlGraph.FindGuidIdentityColumn(source, null, table); if (string.IsNullOrWhiteSpace(guidCol)) return 0;
            DataTable rows = TreasurySqlGraph.ReadRows(source, null, table, string.Empty, null); int copied = 0;
            foreach (DataRow r in rows.Rows) if (TreasurySqlGraph.UpsertRow(source, destination, tx, table, r, companyId, globalCompanyId, null, guard, allowUpdate: true) == 1) copied++;
            return copied;
        }

        /// <summary>
        /// Works in two paths. If a GUID candidate column exists on both sides, every row is
        /// upserted by GUID. Otherwise rows are matched on the first key candidate present on both
        /// sides, using hand-built UPDATE or INSERT statements.
        /// </summary>
        private static int SyncNaturalKeyTable(SqlConnection source, SqlConnection destination, SqlTransaction tx, string table, string[] guidCandidates, string[] keyCandidates, int companyId, Guid? globalCompanyId, HashSet<string> guard)
        {
            if (!TreasurySqlGraph.TableExists(source, null, table) || !TreasurySqlGraph.TableExists(destination, tx, table)) return 0;
            foreach (string g in guidCandidates ?? new string[0])
                if (TreasurySqlGraph.ColumnExists(source, null, table, g) && TreasurySqlGraph.ColumnExists(destination, tx, table, g))
                { DataTable r = TreasurySqlGraph.ReadRows(source, null, table, string.Empty, null); int c = 0; foreach (DataRow x in r.Rows) if (TreasurySqlGraph.UpsertRow(source, destination, tx, table, x, companyId, globalCompanyId, null, guard, true) == 1) c++; return c; }
            string key = keyCandidates.FirstOrDefault(x => TreasurySqlGraph.ColumnExists(source, null, table, x) && TreasurySqlGraph.ColumnExists(destination, tx, table, x));
            if (string.IsNullOrWhiteSpace(key)) return 0;
            // Writable destination columns. Columns the source row lacks are skipped again per row
            // below.
            var destCols = TreasurySqlGraph.ReadColumns(destination, tx, table).Where(x => !x.IsIdentity && !x.IsComputed && !x.IsGenerated && !x.IsTimestamp).ToList();
            DataTable rows = TreasurySqlGraph.ReadRows(source, null, table, string.Empty, null); int copied = 0;
            foreach (DataRow r in rows.Rows)
            {
                // Rows whose key is NULL cannot be matched, so they are skipped and not counted.
                DataColumn kc = TreasurySqlGraph.FindColumn(r.Table.Columns, key); if (kc == null || r[kc] == DBNull.Value) continue; object keyValue = r[kc];
                // The existence check runs in the destination transaction, so a key inserted
                // earlier in this loop is found. A repeated source key therefore updates the row
                // inserted moments before.
                bool exists; using (SqlCommand cmd = destination.CreateCommand()) { cmd.Transaction = tx; cmd.CommandText = "SELECT CASE WHEN EXISTS(SELECT 1 FROM dbo.[" + TreasurySqlGraph.Escape(table) + "] WHERE [" + TreasurySqlGraph.Escape(key) + "]=@K) THEN 1 ELSE 0 END"; cmd.Parameters.Add(TreasurySqlGraph.MakeParameter("@K", keyValue)); exists = Convert.ToInt32(cmd.ExecuteScalar(), CultureInfo.InvariantCulture) == 1; }
                using (SqlCommand cmd = destination.CreateCommand()) { cmd.Transaction = tx; int i = 0;
                    if (exists)
                    {
                        List<string> sets = new List<string>();
                        // The key column is excluded from SET because it is the match condition,
                        // for example WHERE [workno]=@K.
                        foreach (TreasurySqlGraph.ColumnInfo col in destCols.Where(x => !string.Equals(x.Name, key, StringComparison.OrdinalIgnoreCase)))
                        { DataColumn sc = TreasurySqlGraph.FindColumn(r.Table.Columns, col.Name); if (sc == null) continue; string p = "@p" + (i++).ToString(); sets.Add("[" + TreasurySqlGraph.Escape(col.Name) + "]=" + p); cmd.Parameters.Add(TreasurySqlGraph.MakeParameter(p, ResolveCompany(r[sc], col.Name, companyId, globalCompanyId))); }
                        // A row with nothing to update is skipped by continue, so it is not
                        // counted.
                        if (sets.Count == 0) continue; cmd.CommandText = "UPDATE dbo.[" + TreasurySqlGraph.Escape(table) + "] SET " + string.Join(",", sets) + " WHERE [" + TreasurySqlGraph.Escape(key) + "]=@K"; cmd.Parameters.Add(TreasurySqlGraph.MakeParameter("@K", keyValue)); cmd.ExecuteNonQuery();
                    }
                    else
                    {
                        List<string> names = new List<string>(); List<string> pars = new List<string>();
                        foreach (TreasurySqlGraph.ColumnInfo col in destCols) { DataColumn sc = TreasurySqlGraph.FindColumn(r.Table.Columns, col.Name); if (sc == null) continue; string p = "@p" + (i++).ToString(); names.Add("[" + TreasurySqlGraph.Escape(col.Name) + "]"); pars.Add(p); cmd.Parameters.Add(TreasurySqlGraph.MakeParameter(p, ResolveCompany(r[sc], col.Name, companyId, globalCompanyId))); }
                        if (names.Count == 0) continue; cmd.CommandText = "INSERT INTO dbo.[" + TreasurySqlGraph.Escape(table) + "] (" + string.Join(",", names) + ") VALUES (" + string.Join(",", pars) + ")"; cmd.ExecuteNonQuery();
                    }
                }
                // Both updates and inserts are counted on this path, unlike the GUID path, which
                // counts inserts only.
                copied++;
            }
            return copied;
        }

        /// <summary>
        /// Column names are compared ignoring case. CompanyID is always replaced with companyId.
        /// GCompanyID is replaced only when a global id is supplied. A null value becomes DBNull so
        /// it can be used as a parameter.
        /// </summary>
        private static object ResolveCompany(object value, string column, int companyId, Guid? globalCompanyId)
        {
            if (string.Equals(column, "CompanyID", StringComparison.OrdinalIgnoreCase)) return companyId;
            if (string.Equals(column, "GCompanyID", StringComparison.OrdinalIgnoreCase) && globalCompanyId.HasValue) return globalCompanyId.Value;
            return value == null ? DBNull.Value : value;
        }

        /// <summary>
        /// Copies one month of a table from sourceYear to destinationYear, keeping the month. Only
        /// rows reported as inserted are counted, and missing tables give 0.
        /// </summary>
        private static int CopyMonthlyTable(SqlConnection source, SqlConnection destination, SqlTransaction tx, string table, string yearCol, string monthCol, int sourceYear, int month, int destinationYear, int companyId, Guid? globalCompanyId, HashSet<string> guard, bool allowUpdate)
        {
            if (!TreasurySqlGraph.TableExists(source, null, table) || !TreasurySqlGraph.TableExists(destination, tx, table)) return 0;
            DataTable rows = ReadYearMonthRows(source, null, table, yearCol, monthCol, sourceYear, month); int c = 0;
            foreach (DataRow r in rows.Rows) if (TreasurySqlGraph.UpsertRow(source, destination, tx, table, r, companyId, globalCompanyId, BuildYearMonthOverrides(r, yearCol, monthCol, destinationYear, month), guard, allowUpdate) == 1) c++;
            return c;
        }

        /// <summary>
        /// Picks the first year and month column names present on both sides. It returns 0 when
        /// either table or either column is missing, and it always copies without updates.
        /// </summary>
        private static int CopyMonthlyTableIfExists(SqlConnection source, SqlConnection destination, SqlTransaction tx, string table, string[] yearCandidates, string[] monthCandidates, int sourceYear, int month, int destinationYear, int companyId, Guid? globalCompanyId, HashSet<string> guard)
        {
            if (!TreasurySqlGraph.TableExists(source, null, table) || !TreasurySqlGraph.TableExists(destination, tx, table)) return 0;
            string yearCol = yearCandidates.FirstOrDefault(x => TreasurySqlGraph.ColumnExists(source, null, table, x) && TreasurySqlGraph.ColumnExists(destination, tx, table, x));
            string monthCol = monthCandidates.FirstOrDefault(x => TreasurySqlGraph.ColumnExists(source, null, table, x) && TreasurySqlGraph.ColumnExists(destination, tx, table, x));
            if (string.IsNullOrWhiteSpace(yearCol) || string.IsNullOrWhiteSpace(monthCol)) return 0;
            return CopyMonthlyTable(source, destination, tx, table, yearCol, monthCol, sourceYear, month, destinationYear, companyId, globalCompanyId, guard, false);
        }

        /// <summary>
        /// Changes only Formula rows, and only when the years differ. Rows stored under other FYear
        /// values keep them.
        /// </summary>
        private static Dictionary<string, object> BuildMasterOverrides(PayrollMasterKind kind, DataRow row, int sourceYear, int destinationYear)
        {
            Dictionary<string, object> ov = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            if (kind == PayrollMasterKind.Formula && sourceYear != destinationYear)
            {
                // For example, FYear equal to sourceYear becomes destinationYear, while an FYear
                // of either fixed literal used in ReadMasterItems stays the same. The value is
                // written as an int, without text padding.
                int f = ReadInt(row, "FYear"); if (f == sourceYear) ov["FYear"] = destinationYear;
            }
            return ov;
        }

        /// <summary>
        /// Adds an entry only for columns present in the row, so UpsertRow never receives an
        /// override for a column the source lacks.
        /// </summary>
        private static Dictionary<string, object> BuildYearMonthOverrides(DataRow row, string yearCol, string monthCol, int destinationYear, int month)
        {
            Dictionary<string, object> ov = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            if (row != null && TreasurySqlGraph.FindColumn(row.Table.Columns, yearCol) != null) ov[yearCol] = PreserveNumericString(row, yearCol, destinationYear);
            // The month number stays the same but goes through PreserveNumericString, so a text
            // "03" stays two characters wide.
            if (row != null && TreasurySqlGraph.FindColumn(row.Table.Columns, monthCol) != null) ov[monthCol] = PreserveNumericString(row, monthCol, month);
            return ov;
        }

        /// <summary>
        /// For string columns, the number is zero-padded to the trimmed length of the old value
        /// when that value is longer. For example, old "03" with 4 gives "04", old "3" with 4 gives
        /// "4", and old "7" with 12 gives "12". Non-string and missing columns receive the plain
        /// int.
        /// </summary>
        private static object PreserveNumericString(DataRow row, string column, int number)
        {
            DataColumn c = TreasurySqlGraph.FindColumn(row.Table.Columns, column); if (c == null) return number;
            if (c.DataType == typeof(string)) { string old = row[c] == DBNull.Value ? string.Empty : Convert.ToString(row[c], CultureInfo.InvariantCulture); string t = number.ToString(CultureInfo.InvariantCulture); return old != null && old.Trim().Length > t.Length ? t.PadLeft(old.Trim().Length, '0') : t; }
            return number;
        }

        /// <summary>
        /// The year and number are overridden only when the destination table has those columns.
        /// The number is the next free one within destinationYear.
        /// </summary>
        private static Dictionary<string, object> BuildOperationOverrides(SqlConnection destination, SqlTransaction tx, OperationConfig cfg, DataRow master, int sourceYear, int destinationYear)
        {
            Dictionary<string, object> ov = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            if (!string.IsNullOrWhiteSpace(cfg.YearColumn) && TreasurySqlGraph.ColumnExists(destination, tx, cfg.Table, cfg.YearColumn)) ov[cfg.YearColumn] = PreserveNumericString(master, cfg.YearColumn, destinationYear);
            // The number column is read by name in the destination, but the source value only
            // supplies the text width. For example, source "005" with a destination maximum of 11
            // gives "012".
            if (!string.IsNullOrWhiteSpace(cfg.NumberColumn) && TreasurySqlGraph.ColumnExists(destination, tx, cfg.Table, cfg.NumberColumn)) ov[cfg.NumberColumn] = FormatNumberLike(TreasurySqlGraph.GetString(master, cfg.NumberColumn), GetNextNumeric(destination, tx, cfg.Table, cfg.NumberColumn, cfg.YearColumn, destinationYear));
            return ov;
        }

        /// <summary>
        /// Returns an empty table named after the requested table when the table or year column is
        /// missing, so callers loop over zero rows instead of failing.
        /// </summary>
        private static DataTable ReadYearRows(SqlConnection c, SqlTransaction tx, string table, string yearCol, int year)
        { if (!TreasurySqlGraph.TableExists(c, tx, table) || !TreasurySqlGraph.ColumnExists(c, tx, table, yearCol)) return new DataTable(table); return TreasurySqlGraph.ReadRows(c, tx, table, "LTRIM(RTRIM(CONVERT(nvarchar(20),[" + TreasurySqlGraph.Escape(yearCol) + "])))=@Y", TreasurySqlGraph.MakeParameter("@Y", year.ToString(CultureInfo.InvariantCulture))); }
        /// <summary>
        /// The year is compared as trimmed text and the month as an int, so month values "3" and
        /// "03" both match 3.
        /// </summary>
        private static DataTable ReadYearMonthRows(SqlConnection c, SqlTransaction tx, string table, string yearCol, string monthCol, int year, int month)
        { if (!TreasurySqlGraph.TableExists(c, tx, table) || !TreasurySqlGraph.ColumnExists(c, tx, table, yearCol) || !TreasurySqlGraph.ColumnExists(c, tx, table, monthCol)) return new DataTable(table); return TreasurySqlGraph.ReadRows(c, tx, table, "LTRIM(RTRIM(CONVERT(nvarchar(20),[" + TreasurySqlGraph.Escape(yearCol) + "])))=@Y AND CONVERT(int,[" + TreasurySqlGraph.Escape(monthCol) + "])=@M", TreasurySqlGraph.MakeParameter("@Y", year.ToString(CultureInfo.InvariantCulture)), TreasurySqlGraph.MakeParameter("@M", month)); }
        /// <summary>
        /// Returns true only when the source month has rows, every source key GUID exists in the
        /// destination table, and the destination holds at least as many rows for destinationYear
        /// and that month. An empty source month is never reported as existing.
        /// </summary>
        private static bool MonthlyBatchFullyExists(SqlConnection source, SqlConnection destination, SqlTransaction tx, PayrollOperationKind kind, int sourceYear, int destinationYear, int month)
        {
            string table, yearCol, monthCol, key;
            if (kind == PayrollOperationKind.MonthlyFunction) { table = "tblChange"; yearCol = "cYear"; monthCol = "cMonth"; key = "GChangeID"; }
            else if (kind == PayrollOperationKind.SalaryCalculation) { table = "tblSalary"; yearCol = "sYear"; monthCol = "sMonth"; key = "GSalaryID"; }
            else return false;
            DataTable src = ReadYearMonthRows(source, null, table, yearCol, monthCol, sourceYear, month); if (src.Rows.Count == 0) return false;
            if (!TreasurySqlGraph.TableExists(destination, tx, table) || !TreasurySqlGraph.ColumnExists(destination, tx, table, key)) return false;
            foreach (DataRow r in src.Rows) { Guid id = TreasurySqlGraph.GetGuid(r, key); if (id == Guid.Empty || !TreasurySqlGraph.Exists(destination, tx, table, key, id)) return false; }
            // Guards against key rows that exist in the destination under another year or month.
            // For example, ten source GUIDs that are all present, but only eight of them under the
            // destination month, give false.
            return CountYearMonth(destination, tx, table, yearCol, monthCol, destinationYear, month) >= src.Rows.Count;
        }
        /// <summary>
        /// Monthly batch items have an empty MasterIdColumn, so for them this always returns false.
        /// </summary>
        private static bool OperationExists(SqlConnection c, SqlTransaction tx, PayrollOperationItem item)
        { if (string.IsNullOrWhiteSpace(item.MasterTable) || string.IsNullOrWhiteSpace(item.MasterIdColumn)) return false; return TreasurySqlGraph.Exists(c, tx, item.MasterTable, item.MasterIdColumn, item.OperationId); }
        private static int CountYearMonth(SqlConnection c, SqlTransaction tx, string table, string yearCol, string monthCol, int year, int month)
        { if (!TreasurySqlGraph.TableExists(c, tx, table) || !TreasurySqlGraph.ColumnExists(c, tx, table, yearCol) || !TreasurySqlGraph.ColumnExists(c, tx, table, monthCol)) return 0; return TreasurySqlGraph.Count(c, tx, table, "LTRIM(RTRIM(CONVERT(nvarchar(20),[" + TreasurySqlGraph.Escape(yearCol) + "])))=@Y AND CONVERT(int,[" + TreasurySqlGraph.Escape(monthCol) + "])=@M", TreasurySqlGraph.MakeParameter("@Y", year.ToString(CultureInfo.InvariantCulture)), TreasurySqlGraph.MakeParameter("@M", month)); }

        /// <summary>
        /// Returns 0 for an empty id, blank names, or a missing table or column, instead of
        /// querying.
        /// </summary>
        private static int CountByValue(SqlConnection c, string table, string column, Guid id)
        { if (id == Guid.Empty || string.IsNullOrWhiteSpace(table) || string.IsNullOrWhiteSpace(column) || !TreasurySqlGraph.TableExists(c, null, table) || !TreasurySqlGraph.ColumnExists(c, null, table, column)) return 0; return TreasurySqlGraph.Count(c, null, table, "[" + TreasurySqlGraph.Escape(column) + "]=@Id", TreasurySqlGraph.MakeParameter("@Id", id)); }
        /// <summary>
        /// Accepts either spelling of the employee column. COUNT(DISTINCT) ignores NULL employee
        /// values.
        /// </summary>
        private static int CountDistinctEmployees(SqlConnection c, string table, string parentColumn, Guid id)
        { if (id == Guid.Empty || string.IsNullOrWhiteSpace(table) || !TreasurySqlGraph.TableExists(c, null, table) || !TreasurySqlGraph.ColumnExists(c, null, table, parentColumn)) return 0; string emp = TreasurySqlGraph.FindFirstExistingColumn(c, null, table, "GEmpID", "GEmpId"); if (string.IsNullOrWhiteSpace(emp)) return 0; using (SqlCommand cmd = c.CreateCommand()) { cmd.CommandText = "SELECT COUNT(DISTINCT [" + TreasurySqlGraph.Escape(emp) + "]) FROM dbo.[" + TreasurySqlGraph.Escape(table) + "] WHERE [" + TreasurySqlGraph.Escape(parentColumn) + "]=@Id"; cmd.Parameters.Add("@Id", SqlDbType.UniqueIdentifier).Value = id; return Convert.ToInt32(cmd.ExecuteScalar(), CultureInfo.InvariantCulture); } }
        /// <summary>
        /// Counts one per row with an employee GUID, without de-duplicating across rows.
        /// </summary>
        private static int EnsureEmployeeCount(DataRow row) { return TreasurySqlGraph.GetGuid(row, "GEmpID", "GEmpId") == Guid.Empty ? 0 : 1; }

        /// <summary>
        /// Filters the source table by one GUID column and copies the matching rows through
        /// CopyRows. An empty id or a missing table or column returns 0 without a query.
        /// </summary>
        private static int CopyByGuid(SqlConnection source, SqlConnection destination, SqlTransaction tx, string table, string column, Guid id, int companyId, Guid? globalCompanyId, HashSet<string> guard, bool allowUpdate)
        { if (id == Guid.Empty || !TreasurySqlGraph.TableExists(source, null, table) || !TreasurySqlGraph.TableExists(destination, tx, table) || !TreasurySqlGraph.ColumnExists(source, null, table, column)) return 0; return TreasurySqlGraph.CopyRows(source, destination, tx, table, "[" + TreasurySqlGraph.Escape(column) + "]=@Id", TreasurySqlGraph.MakeParameter("@Id", id), companyId, globalCompanyId, null, guard, allowUpdate); }
        /// <summary>
        /// Copies one accounting document and its tblSanadrad rows at most once. If the destination
        /// already has the GUID, it returns without counting, so a document shared by several rows
        /// is copied a single time.
        /// </summary>
        private static void CopyAccountingDocument(SqlConnection source, SqlConnection destination, SqlTransaction tx, Guid sanadId, int destinationYear, int companyId, Guid? globalCompanyId, HashSet<string> guard, PayrollOperationTransferResult result)
        {
            if (sanadId == Guid.Empty || !TreasurySqlGraph.TableExists(source, null, "tblSanad") || !TreasurySqlGraph.TableExists(destination, tx, "tblSanad")) return;
            if (TreasurySqlGraph.Exists(destination, tx, "tblSanad", "GSanadID", sanadId)) return;
            DataRow sanad = TreasurySqlGraph.ReadSingle(source, null, "tblSanad", "GSanadID", sanadId); if (sanad == null) return;
            Dictionary<string, object> ov = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            if (TreasurySqlGraph.ColumnExists(destination, tx, "tblSanad", "FinancialYear")) ov["FinancialYear"] = destinationYear;
            // The first name is checked for the number, and the two alternative names are checked
            // for the serial-style column, in the order given.
            string noCol = TreasurySqlGraph.FindFirstExistingColumn(destination, tx, "tblSanad", "SanadNo"); string mosCol = TreasurySqlGraph.FindFirstExistingColumn(destination, tx, "tblSanad", "SanadMosalsal", "MosalsalNo");
            // The document number is renumbered from the destination's highest value in that
            // FinancialYear, keeping the source text width.
            if (!string.IsNullOrWhiteSpace(noCol)) ov[noCol] = FormatNumberLike(TreasurySqlGraph.GetString(sanad, noCol), GetNextNumeric(destination, tx, "tblSanad", noCol, "FinancialYear", destinationYear));
            // The serial value is copied from the source as it is, taking SanadMosalsal first and
            // then MosalsalNo. If the destination has either column but the source has neither,
            // this throws.
            if (!string.IsNullOrWhiteSpace(mosCol)) { DataColumn sc = TreasurySqlGraph.FindColumn(sanad.Table.Columns, "SanadMosalsal") ?? TreasurySqlGraph.FindColumn(sanad.Table.Columns, "MosalsalNo"); if (sc == null) throw new InvalidOperationException("ستون SanadMosalsal/MosalsalNo در tblSanad مبدأ پیدا نشد."); ov[mosCol] = sanad[sc]; }
            // The document count is incremented after the upsert whatever value it returns.
            TreasurySqlGraph.UpsertRow(source, destination, tx, "tblSanad", sanad, companyId, globalCompanyId, ov, guard, false); result.InsertedAccountingDocumentCount++;
            result.InsertedAccountingDetailRowCount += CopyByGuid(source, destination, tx, "tblSanadrad", "GSanadID", sanadId, companyId, globalCompanyId, guard, false);
        }
        /// <summary>
        /// Takes the document from the first SalarySanadNo row returned for that year and month.
        /// With no rows, or no table, it returns an empty GUID.
        /// </summary>
        private static Guid FindSalaryBatchDocument(SqlConnection c, int year, int month)
        { if (!TreasurySqlGraph.TableExists(c, null, "SalarySanadNo")) return Guid.Empty; DataTable rows = ReadYearMonthRows(c, null, "SalarySanadNo", "AccYear", "AccMonth", year, month); return rows.Rows.Count == 0 ? Guid.Empty : TreasurySqlGraph.GetGuid(rows.Rows[0], "GSanadID", "GSanadId"); }
        /// <summary>
        /// When several documents share a GOperID, the one with the lowest SanadID is returned. The
        /// value is parsed as text, so NULL or unparsable values give an empty GUID.
        /// </summary>
        private static Guid FindAccountingDocumentId(SqlConnection c, Guid operationId)
        { if (operationId == Guid.Empty || !TreasurySqlGraph.TableExists(c, null, "tblSanad") || !TreasurySqlGraph.ColumnExists(c, null, "tblSanad", "GOperID")) return Guid.Empty; using (SqlCommand cmd = c.CreateCommand()) { cmd.CommandText = "SELECT TOP 1 GSanadID FROM dbo.tblSanad WHERE GOperID=@Id ORDER BY SanadID"; cmd.Parameters.Add("@Id", SqlDbType.UniqueIdentifier).Value = operationId; object o = cmd.ExecuteScalar(); Guid id; return o != null && o != DBNull.Value && Guid.TryParse(Convert.ToString(o, CultureInfo.InvariantCulture), out id) ? id : Guid.Empty; } }
        /// <summary>
        /// Reads every value of the column, scoped to the year when the year column exists. Values
        /// are trimmed and parsed as integers, and non-numeric ones are ignored. The result is the
        /// maximum plus one. For example, "0012", "A7" and NULL give 13, and an empty set gives 1.
        /// </summary>
        private static long GetNextNumeric(SqlConnection c, SqlTransaction tx, string table, string column, string yearColumn, int year)
        { long max = 0L; using (SqlCommand cmd = c.CreateCommand()) { cmd.Transaction = tx; bool wy = !string.IsNullOrWhiteSpace(yearColumn) && TreasurySqlGraph.ColumnExists(c, tx, table, yearColumn); cmd.CommandText = "SELECT [" + TreasurySqlGraph.Escape(column) + "] FROM dbo.[" + TreasurySqlGraph.Escape(table) + "]" + (wy ? " WHERE LTRIM(RTRIM(CONVERT(nvarchar(20),[" + TreasurySqlGraph.Escape(yearColumn) + "])))=@Y" : string.Empty); if (wy) cmd.Parameters.Add(TreasurySqlGraph.MakeParameter("@Y", year.ToString(CultureInfo.InvariantCulture))); using (SqlDataReader r = cmd.ExecuteReader()) while (r.Read()) { long v; if (!r.IsDBNull(0) && long.TryParse(Convert.ToString(r.GetValue(0), CultureInfo.InvariantCulture).Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out v) && v > max) max = v; } } return max + 1L; }
        /// <summary>
        /// Pads only when the old value is all digits and longer than the new number. For example,
        /// "0012" with 13 gives "0013", "A-12" with 13 gives "13", and "12" with 100 gives "100".
        /// The result is always a string.
        /// </summary>
        private static object FormatNumberLike(string source, long number)
        { string old = (source ?? string.Empty).Trim(); string n = number.ToString(CultureInfo.InvariantCulture); return old.Length > n.Length && old.All(char.IsDigit) ? n.PadLeft(old.Length, '0') : n; }
        /// <summary>
        /// Places kind, year and month as 4-byte integers in the first twelve bytes, with four
        /// constant bytes after them. The same inputs always give the same GUID, and different
        /// combinations give different GUIDs.
        /// </summary>
        private static Guid MakeBatchId(PayrollOperationKind kind, int year, int month)
        { byte[] b = new byte[16]; byte[] k = BitConverter.GetBytes((int)kind); byte[] y = BitConverter.GetBytes(year); byte[] m = BitConverter.GetBytes(month); Array.Copy(k, 0, b, 0, 4); Array.Copy(y, 0, b, 4, 4); Array.Copy(m, 0, b, 8, 4); b[12] = 0x50; b[13] = 0x41; b[14] = 0x59; b[15] = 0x19; return new Guid(b); }
        /// <summary>
        /// Returns 0 for a null row, a blank or missing column, DBNull, or text that does not parse
        /// as an int after trimming.
        /// </summary>
        private static int ReadInt(DataRow row, string column)
        { if (row == null || string.IsNullOrWhiteSpace(column)) return 0; DataColumn c = TreasurySqlGraph.FindColumn(row.Table.Columns, column); int v; return c != null && row[c] != DBNull.Value && int.TryParse(Convert.ToString(row[c], CultureInfo.InvariantCulture).Trim(), out v) ? v : 0; }
        /// <summary>
        /// Returns the first non-blank value, trimmed, or an empty string when every column is
        /// blank or missing.
        /// </summary>
        private static string ReadFirst(DataRow row, IEnumerable<string> columns) { foreach (string c in columns ?? Enumerable.Empty<string>()) { string v = TreasurySqlGraph.GetString(row, c); if (!string.IsNullOrWhiteSpace(v)) return v.Trim(); } return string.Empty; }
        private static string BuildName(DataRow row, IEnumerable<string> columns) { return string.Join(" ", (columns ?? Enumerable.Empty<string>()).Select(x => TreasurySqlGraph.GetString(row, x).Trim()).Where(x => x.Length > 0).ToArray()); }
        /// <summary>
        /// Concatenates name=value pairs in column order, for example "Code=A|Name=B|". Columns
        /// whose names contain "Date" are skipped unless they also contain "Birth". Two rows with
        /// the same values in a different column order give different signatures.
        /// </summary>
        private static string BuildSignature(DataRow row) { if (row == null) return string.Empty; StringBuilder sb = new StringBuilder(); foreach (DataColumn c in row.Table.Columns) { if (c.ColumnName.IndexOf("Date", StringComparison.OrdinalIgnoreCase) >= 0 && c.ColumnName.IndexOf("Birth", StringComparison.OrdinalIgnoreCase) < 0) continue; object v = row[c]; sb.Append(c.ColumnName).Append('=').Append(v == null || v == DBNull.Value ? "" : Convert.ToString(v, CultureInfo.InvariantCulture)).Append('|'); } return sb.ToString(); }
        /// <summary>
        /// Builds display text only. Kinds without their own branch, such as Parameter and
        /// PayrollItems, use the last branch.
        /// </summary>
        private static string BuildMasterRelatedInfo(DataRow row, PayrollMasterKind kind) { if (kind == PayrollMasterKind.Employee) return JoinInfo(TreasurySqlGraph.GetString(row, "empMeli"), TreasurySqlGraph.GetString(row, "empAccount"), TreasurySqlGraph.GetString(row, "empBimeNo")); if (kind == PayrollMasterKind.Formula) return JoinInfo(TreasurySqlGraph.GetString(row, "FYear"), TreasurySqlGraph.GetString(row, "FMonth"), TreasurySqlGraph.GetString(row, "GEmpParamID")); if (kind == PayrollMasterKind.Coding) return JoinInfo(TreasurySqlGraph.GetString(row, "AccLevelTypeCode"), TreasurySqlGraph.GetString(row, "GAccID"), TreasurySqlGraph.GetString(row, "GTafzilID")); return JoinInfo(TreasurySqlGraph.GetString(row, "code"), TreasurySqlGraph.GetString(row, "PayrollDesc")); }
        /// <summary>
        /// Display text only. Kinds without their own branch, such as Eid and Sanavat, use the
        /// FinancialYear and ThisYear branch.
        /// </summary>
        private static string BuildOperationRelatedInfo(DataRow row, PayrollOperationKind kind) { if (kind == PayrollOperationKind.Payment) return JoinInfo(TreasurySqlGraph.GetString(row, "PardakhtTypeTitle"), TreasurySqlGraph.GetString(row, "PaidPercent"), TreasurySqlGraph.GetString(row, "PMonth")); if (kind == PayrollOperationKind.Advance) return JoinInfo(TreasurySqlGraph.GetString(row, "KpCode"), TreasurySqlGraph.GetString(row, "PayPlace"), TreasurySqlGraph.GetString(row, "PayMosaedePrice")); if (kind == PayrollOperationKind.Loan) return JoinInfo(TreasurySqlGraph.GetString(row, "lSharh"), TreasurySqlGraph.GetString(row, "lAmount"), TreasurySqlGraph.GetString(row, "PaidMonth")); return JoinInfo(TreasurySqlGraph.GetString(row, "FinancialYear"), TreasurySqlGraph.GetString(row, "ThisYear")); }
        /// <summary>
        /// Blank values are dropped and the rest are trimmed and joined with " | ". For example,
        /// "a", "" and " b " give "a | b".
        /// </summary>
        private static string JoinInfo(params string[] values) { return string.Join(" | ", (values ?? new string[0]).Where(x => !string.IsNullOrWhiteSpace(x)).Select(x => x.Trim()).ToArray()); }

        /// <summary>
        /// Returns an opened connection that the caller owns and must dispose.
        /// </summary>
        private SqlConnection Open(ConnectionProfile profile) { SqlConnection c = new SqlConnection(connectionService.BuildConnectionString(profile)); c.Open(); return c; }
        /// <summary>
        /// Both profiles must exist and name a database. The profiles are not compared, so source
        /// and destination may be the same database.
        /// </summary>
        private static void ValidateProfiles(ConnectionProfile sourceProfile, ConnectionProfile destinationProfile) { if (sourceProfile == null || destinationProfile == null) throw new ArgumentNullException("profile"); if (string.IsNullOrWhiteSpace(sourceProfile.DatabaseName) || string.IsNullOrWhiteSpace(destinationProfile.DatabaseName)) throw new InvalidOperationException("دیتابیس مبدأ و مقصد باید مشخص باشند."); }
        private static void RequireTable(SqlConnection c, string table) { if (!TreasurySqlGraph.TableExists(c, null, table)) throw new InvalidOperationException("جدول الزامی dbo." + table + " پیدا نشد. نسخه دیتابیس باتیز را بررسی کنید."); }
        /// <summary>
        /// Salary batches also require tblChange on both sides, because TransferSalaryBatch copies
        /// change rows first. Optional tables such as tblTotal, SalarySanadNo and SalaryTax are not
        /// required here.
        /// </summary>
        private static void ValidateOperationSchema(SqlConnection source, SqlConnection destination, PayrollOperationKind kind)
        { if (kind == PayrollOperationKind.MonthlyFunction) { RequireTable(source, "tblChange"); RequireTable(destination, "tblChange"); } else if (kind == PayrollOperationKind.SalaryCalculation) { RequireTable(source, "tblSalary"); RequireTable(destination, "tblSalary"); RequireTable(source, "tblChange"); RequireTable(destination, "tblChange"); } else { OperationConfig cfg = GetOperationConfig(kind); RequireTable(source, cfg.Table); RequireTable(destination, cfg.Table); if (!string.IsNullOrWhiteSpace(cfg.DetailTable)) { RequireTable(source, cfg.DetailTable); RequireTable(destination, cfg.DetailTable); } } }

        /// <summary>
        /// Any kind without its own case, including Employee, maps to the tblEmploy layout through
        /// the default branch.
        /// </summary>
        private static MasterConfig GetMasterConfig(PayrollMasterKind kind)
        { switch (kind) { case PayrollMasterKind.Parameter: return new MasterConfig("tblEmpParam", "GEmpParamID", new[] { "code", "Name" }, new[] { "Name" }); case PayrollMasterKind.Formula: return new MasterConfig("tblFormula", "GFormulaID", new[] { "fCode" }, new[] { "fName" }); case PayrollMasterKind.Coding: return new MasterConfig("CodingSalary", "GCodingSalaryID", new[] { "fCode" }, new[] { "fName" }); case PayrollMasterKind.PayrollItems: return new MasterConfig("PayrollItems", "PayrollItemsId", new[] { "PayrollTitle" }, new[] { "PayrollTitle" }); default: return new MasterConfig("tblEmploy", "GempID", new[] { "empCode" }, new[] { "empFamily", "empName" }); } }
        /// <summary>
        /// Throws for any kind without a case. The monthly kinds are routed away by their callers
        /// before this method is reached.
        /// </summary>
        private static OperationConfig GetOperationConfig(PayrollOperationKind kind)
        { switch (kind) { case PayrollOperationKind.Eid: return new OperationConfig("PayrolEid", "PayrolEidId", "PayrolEidNo", "PayrolEidDate", "FinancialYear", string.Empty, "PayrolEidDetail", "PayrolEidId", new[] { "PayrolEidDesc" }); case PayrollOperationKind.Sanavat: return new OperationConfig("PayrolSanavat", "PayrolSanavatId", "PayrolSanavatNo", "PayrolSanavatDate", "FinancialYear", string.Empty, "PayrolSanavatDetail", "PayrolSanavatId", new[] { "PayrolSanavatDesc" }); case PayrollOperationKind.Payment: return new OperationConfig("PayrollPardakht", "PayrollPardakhtId", "PayrollPardakhtNo", "PayrollPardakhtDate", "PYear", "PMonth", "PayrollPardakhtDetail", "PayrollPardakhtId", new[] { "PardakhtTypeTitle", "AtfNo" }); case PayrollOperationKind.Advance: return new OperationConfig("PayMosaede", "PayMosaedeId", "PayMosaedeNo", "PayMosaedeDate", "PYear", "pMonth", "PayMosaedeDetail", "PayMosaedeId", new[] { "PDesc", "PayMosaedeAtfNo" }); case PayrollOperationKind.Loan: return new OperationConfig("tblLoans", "GLoansID", "LoanNumber", "lDate", "PaidYear", "PaidMonth", string.Empty, string.Empty, new[] { "lSharh" }); default: throw new InvalidOperationException("نوع عملیات حقوق پشتیبانی نشده است."); } }
    }
}
