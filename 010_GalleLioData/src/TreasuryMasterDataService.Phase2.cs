/*
 * Compares one kind of treasury master record between a source and a destination SQL Server
 * database, and copies chosen records from source to destination. LoadComparison reads every row
 * of the table resolved for that kind on each side and turns each row into an item with a code, a
 * name, a short summary and a signature of its column values. It then marks each source item
 * against the destination by GUID and by business key. TransferSelected reruns that comparison,
 * rejects missing or conflicting selections, and upserts new or changed rows plus their child rows
 * into the destination inside one transaction.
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
    public sealed class TreasuryMasterDataService
    {
        /// <summary>
        /// Builds the connection strings for both profiles in every public call; it is the only
        /// instance state.
        /// </summary>
        private readonly SqlServerConnectionService connectionService = new SqlServerConnectionService();

        /// <summary>
        /// Only source items receive a comparison status; destination items keep the
        /// ReadyToTransfer value set in ReadItems. Both lists are sorted by Code, then by Name,
        /// ignoring case under the current culture.
        /// </summary>
        public TreasuryMasterComparisonResult LoadComparison(ConnectionProfile sourceProfile, ConnectionProfile destinationProfile, TreasuryMasterKind kind)
        {
            ValidateProfiles(sourceProfile, destinationProfile);
            var source = ReadItems(sourceProfile, kind);
            var destination = ReadItems(destinationProfile, kind);
            // Sets ComparisonStatus and ConflictMessage on the source items in place, so it must
            // run before they are copied into the result.
            ApplyComparison(source, destination);

            var result = new TreasuryMasterComparisonResult();
            result.SourceItems.AddRange(source.OrderBy(x => x.Code, StringComparer.CurrentCultureIgnoreCase).ThenBy(x => x.Name, StringComparer.CurrentCultureIgnoreCase));
            result.DestinationItems.AddRange(destination.OrderBy(x => x.Code, StringComparer.CurrentCultureIgnoreCase).ThenBy(x => x.Name, StringComparer.CurrentCultureIgnoreCase));
            return result;
        }

        public TreasuryMasterTransferResult TransferSelected(ConnectionProfile sourceProfile, ConnectionProfile destinationProfile, TreasuryMasterKind kind, IEnumerable<Guid> selectedIds, int destinationCompanyId, Guid? destinationGlobalCompanyId)
        {
            ValidateProfiles(sourceProfile, destinationProfile);
            // Drops Guid.Empty and collapses duplicates, so selecting {A, A, Empty} yields {A},
            // and the count check below compares against distinct ids.
            var ids = new HashSet<Guid>((selectedIds ?? Enumerable.Empty<Guid>()).Where(x => x != Guid.Empty));
            if (ids.Count == 0) throw new InvalidOperationException("هیچ رکوردی برای انتقال انتخاب نشده است.");

            // The comparison is rebuilt from the current data of both databases, so the statuses
            // used below reflect the state at transfer time rather than an earlier load.
            var comparison = LoadComparison(sourceProfile, destinationProfile, kind);
            var selected = comparison.SourceItems.Where(x => ids.Contains(x.GlobalId)).ToList();
            // A mismatch in either direction throws. Fewer matches means a selected GUID is gone
            // from the source; more means a GUID occurs on more than one source row.
            if (selected.Count != ids.Count) throw new InvalidOperationException("بعضی رکوردهای انتخاب‌شده در مبدأ پیدا نشدند. اطلاعات را Refresh کنید.");
            var conflict = selected.FirstOrDefault(x => x.ComparisonStatus == MasterDataComparisonStatus.Conflict);
            // A single conflicting item aborts the whole transfer before any connection is opened.
            // Its own message is used when present.
            if (conflict != null) throw new InvalidOperationException(string.IsNullOrWhiteSpace(conflict.ConflictMessage) ? "یکی از رکوردها تعارض دارد." : conflict.ConflictMessage);

            var result = new TreasuryMasterTransferResult { RequestedCount = selected.Count };
            // ExistsSame items are counted here but never written, because the loop below only
            // visits ReadyToTransfer and ExistsDifferent items.
            result.ExistingSameCount = selected.Count(x => x.ComparisonStatus == MasterDataComparisonStatus.ExistsSame);
            var sourceConnectionString = connectionService.BuildConnectionString(sourceProfile);
            var destinationConnectionString = connectionService.BuildConnectionString(destinationProfile);

            using (var source = new SqlConnection(sourceConnectionString))
            using (var destination = new SqlConnection(destinationConnectionString))
            {
                source.Open();
                destination.Open();
                // Only destination writes are enlisted in the transaction; source reads pass a
                // null transaction.
                using (var tx = destination.BeginTransaction(IsolationLevel.ReadCommitted))
                {
                    try
                    {
                        // One set is shared by every UpsertRow and child-copy call in this
                        // transfer, so all of them see what earlier items added to it.
                        var guard = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                        foreach (var item in selected.Where(x => x.ComparisonStatus == MasterDataComparisonStatus.ReadyToTransfer || x.ComparisonStatus == MasterDataComparisonStatus.ExistsDifferent))
                        {
                            // The full row is re-read from the source by GUID, because the item
                            // holds only summary fields and the upsert needs every column.
                            var row = TreasurySqlGraph.ReadSingle(source, null, item.TableName, item.IdColumn, item.GlobalId);
                            if (row == null) throw new InvalidOperationException("رکورد " + item.Name + " در جدول " + item.TableName + " پیدا نشد.");
                            var op = TreasurySqlGraph.UpsertRow(source, destination, tx, item.TableName, row, destinationCompanyId, destinationGlobalCompanyId, null, guard, true);
                            // A result of 1 counts as an insert and 2 as an update; any other
                            // value is counted in neither.
                            if (op == 1) result.InsertedCount++; else if (op == 2) result.UpdatedCount++;
                            // Child rows are copied only for CheckBook and CurrentAccount; other
                            // kinds add nothing to ChildInsertedCount.
                            if (kind == TreasuryMasterKind.CheckBook) result.ChildInsertedCount += CopyCheckBookDetails(source, destination, tx, row, destinationCompanyId, destinationGlobalCompanyId, guard);
                            else if (kind == TreasuryMasterKind.CurrentAccount) result.ChildInsertedCount += CopyAccountChildren(source, destination, tx, row, destinationCompanyId, destinationGlobalCompanyId, guard);
                        }
                        tx.Commit();
                    }
                    catch
                    {
                        // A failing rollback is swallowed so that the original exception is the
                        // one rethrown.
                        try { tx.Rollback(); } catch { }
                        throw;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Reads all rows of the resolved table, because the filter is empty. Every item starts as
        /// ReadyToTransfer until ApplyComparison updates it.
        /// </summary>
        private List<TreasuryMasterItem> ReadItems(ConnectionProfile profile, TreasuryMasterKind kind)
        {
            string connectionString = connectionService.BuildConnectionString(profile);
            using (var c = new SqlConnection(connectionString))
            {
                c.Open();
                var config = ResolveConfig(c, kind);
                var dt = TreasurySqlGraph.ReadRows(c, null, config.Table, string.Empty, null);
                var list = new List<TreasuryMasterItem>();
                foreach (DataRow row in dt.Rows)
                {
                    var id = TreasurySqlGraph.GetGuid(row, config.IdColumn);
                    // Rows whose id column reads as Guid.Empty cannot be matched or transferred,
                    // so they are left out.
                    if (id == Guid.Empty) continue;
                    var item = new TreasuryMasterItem
                    {
                        Kind = kind,
                        TableName = config.Table,
                        IdColumn = config.IdColumn,
                        GlobalId = id,
                        Code = ReadFirst(row, config.CodeColumns),
                        Name = ReadFirst(row, config.NameColumns),
                        RelatedInfo = BuildRelatedInfo(row, kind),
                        DataSignature = BuildSignature(row),
                        ComparisonStatus = MasterDataComparisonStatus.ReadyToTransfer
                    };
                    list.Add(item);
                }
                return list;
            }
        }

        /// <summary>
        /// Matching by GUID comes first: an equal signature under ordinal comparison gives
        /// ExistsSame, otherwise ExistsDifferent. Only when no GUID matches is the business key
        /// tried, and a hit there gives Conflict. Duplicate GUIDs or keys in the destination keep
        /// the first row met.
        /// </summary>
        private static void ApplyComparison(List<TreasuryMasterItem> source, List<TreasuryMasterItem> destination)
        {
            var destById = destination.GroupBy(x => x.GlobalId).ToDictionary(x => x.Key, x => x.First());
            var destByKey = destination
                .Where(x => !string.IsNullOrWhiteSpace(BusinessKey(x)))
                .GroupBy(BusinessKey, StringComparer.OrdinalIgnoreCase)
                .ToDictionary(x => x.Key, x => x.First(), StringComparer.OrdinalIgnoreCase);
            foreach (var item in source)
            {
                TreasuryMasterItem existing;
                if (destById.TryGetValue(item.GlobalId, out existing))
                {
                    item.ComparisonStatus = string.Equals(item.DataSignature, existing.DataSignature, StringComparison.Ordinal)
                        ? MasterDataComparisonStatus.ExistsSame
                        : MasterDataComparisonStatus.ExistsDifferent;
                    continue;
                }
                var key = BusinessKey(item);
                if (!string.IsNullOrWhiteSpace(key) && destByKey.TryGetValue(key, out existing) && existing.GlobalId != item.GlobalId)
                {
                    item.ComparisonStatus = MasterDataComparisonStatus.Conflict;
                    item.ConflictMessage = "در مقصد رکوردی با همان کد/کلید تجاری ولی GUID متفاوت وجود دارد: " + key + ". ابتدا تعارض را در باتیز مقصد اصلاح کنید.";
                }
                else
                {
                    item.ComparisonStatus = MasterDataComparisonStatus.ReadyToTransfer;
                }
            }
        }

        /// <summary>
        /// The code is preferred. The name is used only when the code is blank and gets a NAME
        /// marker, so a name can never equal a code key. For kind value k, Code "101" gives
        /// "k|101". Code " " with Name "Main" gives "k|NAME|Main". When both are blank the result
        /// is empty, and the item takes no part in key matching.
        /// </summary>
        private static string BusinessKey(TreasuryMasterItem item)
        {
            if (item == null) return string.Empty;
            var code = (item.Code ?? string.Empty).Trim();
            if (code.Length > 0) return ((int)item.Kind).ToString(CultureInfo.InvariantCulture) + "|" + code;
            var name = (item.Name ?? string.Empty).Trim();
            return name.Length == 0 ? string.Empty : ((int)item.Kind).ToString(CultureInfo.InvariantCulture) + "|NAME|" + name;
        }

        /// <summary>
        /// Holds the table and id column chosen for one database, plus the candidate code and name
        /// columns that ReadFirst tries in order.
        /// </summary>
        private sealed class MasterConfig
        {
            public string Table;
            public string IdColumn;
            public string[] CodeColumns;
            public string[] NameColumns;
        }

        /// <summary>
        /// Any kind other than the four tested here falls through to the DefineKartKhan layout.
        /// </summary>
        private static MasterConfig ResolveConfig(SqlConnection c, TreasuryMasterKind kind)
        {
            if (kind == TreasuryMasterKind.Cash)
                return Resolve(c, new[] { "Cash" }, new[] { "GCashID" }, new[] { "CashCode" }, new[] { "CashName" });
            if (kind == TreasuryMasterKind.CurrentAccount)
                return Resolve(c, new[] { "tblAccount", "tblAccountNo" }, new[] { "GAccountID", "GAccountId", "GBankID" }, new[] { "AccountNo", "AccountCode", "AccNo" }, new[] { "AccountName", "BankName", "AccName" });
            if (kind == TreasuryMasterKind.CheckBook)
                return Resolve(c, new[] { "dastehcheck", "tblDastehCheck", "DastehCheck" }, new[] { "GDastehCheckID", "GDastehcheckID", "GCheckBookID" }, new[] { "DastehCheckNo", "DastehNo", "CheckBookNo" }, new[] { "DastehCheckName", "CheckBookName", "Description" });
            if (kind == TreasuryMasterKind.Tankhah)
                return Resolve(c, new[] { "Tankhah", "TanKhah" }, new[] { "GTankhahID" }, new[] { "TankhahCode" }, new[] { "TankhahName" });
            return Resolve(c, new[] { "DefineKartKhan" }, new[] { "GKartKhanID" }, new[] { "TerminalNo" }, new[] { "KartKhanName" });
        }

        /// <summary>
        /// Picks the first candidate table that exists. It then picks the first candidate id column
        /// in that table, or falls back to FindGuidIdentityColumn, and throws if either is not
        /// found. The code and name candidates are not checked here.
        /// </summary>
        private static MasterConfig Resolve(SqlConnection c, string[] tables, string[] ids, string[] codes, string[] names)
        {
            var table = tables.FirstOrDefault(x => TreasurySqlGraph.TableExists(c, null, x));
            if (string.IsNullOrWhiteSpace(table)) throw new InvalidOperationException("هیچ‌یک از جداول مورد انتظار پیدا نشد: " + string.Join(" / ", tables));
            var idCol = ids.FirstOrDefault(x => TreasurySqlGraph.ColumnExists(c, null, table, x));
            if (string.IsNullOrWhiteSpace(idCol)) idCol = TreasurySqlGraph.FindGuidIdentityColumn(c, null, table, ids);
            if (string.IsNullOrWhiteSpace(idCol)) throw new InvalidOperationException("ستون GUID هویتی در dbo." + table + " پیدا نشد.");
            return new MasterConfig { Table = table, IdColumn = idCol, CodeColumns = codes, NameColumns = names };
        }

        /// <summary>
        /// Returns 0 when tblCheckDetail is missing on either side. When the source table has no
        /// known check-book key column, it hands off to the generic CopyDirectChildren. Otherwise
        /// it copies the detail rows whose key equals the check book's GUID, with the column name
        /// escaped and the value passed as a parameter.
        /// </summary>
        private static int CopyCheckBookDetails(SqlConnection source, SqlConnection destination, SqlTransaction tx, DataRow checkBook, int companyId, Guid? globalCompanyId, HashSet<string> guard)
        {
            if (!TreasurySqlGraph.TableExists(source, null, "tblCheckDetail") || !TreasurySqlGraph.TableExists(destination, tx, "tblCheckDetail")) return 0;
            var fkCandidates = new[] { "GDastehCheckID", "GDastehcheckID", "GCheckBookID" };
            string fk = fkCandidates.FirstOrDefault(x => TreasurySqlGraph.ColumnExists(source, null, "tblCheckDetail", x));
            if (string.IsNullOrWhiteSpace(fk)) return TreasurySqlGraph.CopyDirectChildren(source, destination, tx, checkBook.Table.TableName, checkBook, companyId, globalCompanyId, guard, 8);
            var id = TreasurySqlGraph.GetGuid(checkBook, "GDastehCheckID", "GDastehcheckID", "GCheckBookID");
            // A check book without a readable GUID cannot be matched to detail rows, so nothing is
            // copied for it.
            if (id == Guid.Empty) return 0;
            return TreasurySqlGraph.CopyRows(source, destination, tx, "tblCheckDetail", "[" + TreasurySqlGraph.Escape(fk) + "]=@Id", new[] { TreasurySqlGraph.MakeParameter("@Id", id) }, companyId, globalCompanyId, null, guard, false);
        }

        /// <summary>
        /// Hands the account row to the generic child copier and returns the number of child rows
        /// it reports.
        /// </summary>
        private static int CopyAccountChildren(SqlConnection source, SqlConnection destination, SqlTransaction tx, DataRow account, int companyId, Guid? globalCompanyId, HashSet<string> guard)
        {
            return TreasurySqlGraph.CopyDirectChildren(source, destination, tx, account.Table.TableName, account, companyId, globalCompanyId, guard, 12);
        }

        /// <summary>
        /// Returns the first non-blank value among the candidate columns, in order, or an empty
        /// string when none has a value or names is null.
        /// </summary>
        private static string ReadFirst(DataRow row, IEnumerable<string> names)
        {
            foreach (var n in names ?? Enumerable.Empty<string>())
            {
                var v = TreasurySqlGraph.GetString(row, n);
                if (!string.IsNullOrWhiteSpace(v)) return v;
            }
            return string.Empty;
        }

        /// <summary>
        /// Blank parts are dropped before joining, so BankName "X", an empty BranchName and ShebaNo
        /// "Y" give "X | Y".
        /// </summary>
        private static string BuildRelatedInfo(DataRow row, TreasuryMasterKind kind)
        {
            if (kind == TreasuryMasterKind.CardReader) return string.Join(" | ", new[] { TreasurySqlGraph.GetString(row, "CommunicationType"), TreasurySqlGraph.GetString(row, "TCPPosIP"), TreasurySqlGraph.GetString(row, "SerialPortName") }.Where(x => !string.IsNullOrWhiteSpace(x)));
            if (kind == TreasuryMasterKind.CurrentAccount) return string.Join(" | ", new[] { TreasurySqlGraph.GetString(row, "BankName"), TreasurySqlGraph.GetString(row, "BranchName"), TreasurySqlGraph.GetString(row, "ShebaNo", "IBAN") }.Where(x => !string.IsNullOrWhiteSpace(x)));
            return string.Join(" | ", new[] { TreasurySqlGraph.GetString(row, "Description"), TreasurySqlGraph.GetString(row, "IsActive") }.Where(x => !string.IsNullOrWhiteSpace(x)));
        }

        /// <summary>
        /// Columns are sorted by name, ignoring case, so column order does not change the
        /// signature. Values are formatted with the invariant culture. A row might produce
        /// "Code=101;Name=&lt;NULL&gt;;". Audit and company columns, and integer columns ending in
        /// ID, are skipped, so differences only in those columns still compare as ExistsSame.
        /// </summary>
        private static string BuildSignature(DataRow row)
        {
            var sb = new StringBuilder();
            foreach (DataColumn col in row.Table.Columns.Cast<DataColumn>().OrderBy(x => x.ColumnName, StringComparer.OrdinalIgnoreCase))
            {
                var n = col.ColumnName;
                if (n.Equals("CreatedDate", StringComparison.OrdinalIgnoreCase) || n.Equals("LastUpdatedDate", StringComparison.OrdinalIgnoreCase) ||
                    n.Equals("CreatedBy", StringComparison.OrdinalIgnoreCase) || n.Equals("LastUpdatedBy", StringComparison.OrdinalIgnoreCase) ||
                    n.Equals("CompanyID", StringComparison.OrdinalIgnoreCase) || n.Equals("GCompanyID", StringComparison.OrdinalIgnoreCase) ||
                    (n.EndsWith("ID", StringComparison.OrdinalIgnoreCase) && col.DataType == typeof(int))) continue;
                sb.Append(n).Append('=').Append(row[col] == DBNull.Value ? "<NULL>" : Convert.ToString(row[col], CultureInfo.InvariantCulture)).Append(';');
            }
            return sb.ToString();
        }

        /// <summary>
        /// Runs before any connection is opened. It throws for a null profile, lets each profile
        /// validate itself, and rejects a source and destination that point to the same database.
        /// </summary>
        private static void ValidateProfiles(ConnectionProfile source, ConnectionProfile destination)
        {
            if (source == null) throw new ArgumentNullException("sourceProfile");
            if (destination == null) throw new ArgumentNullException("destinationProfile");
            source.Validate(); destination.Validate();
            if (source.PointsToSameDatabase(destination)) throw new InvalidOperationException("دیتابیس مبدأ و مقصد یکسان هستند.");
        }
    }
}
