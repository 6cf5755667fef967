/*
 * Compares and copies rows of dbo.tblCoding between two SQL Server databases, matching rows by
 * their GAccID GUID and using the trimmed account code only to detect collisions. LoadComparison
 * and PrepareTransfer read every coding row from each side, together with a per-row signature of
 * the comparable columns. They then classify each source row as new, identical, different or in
 * conflict. PrepareTransfer adds every ancestor of the selected rows and orders the resulting id
 * lists parent-first. Both transfer methods call PrepareTransfer, refuse to run on any conflict
 * and re-read full source rows by GUID. They then write inserts (and, in TransferSelected,
 * updates) to the destination inside one transaction, replacing the company columns with the
 * destination company's values.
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
    /// Identity-preserving transfer and comparison engine for Torrevan accounting coding.
    ///
    /// Coding rows are identified by tblCoding.GAccID (GUID). AccCode and AccName are
    /// editable business values, not the identity of a coding row. Transfers preserve GAccID
    /// exactly and automatically include the source parent chain of every selected row.
    /// </summary>
    public sealed class AccountingCodingTransferService
    {
        /// <summary>
        /// Builds connection strings from a ConnectionProfile for every read and write connection
        /// opened here; no connection is kept between calls.
        /// </summary>
        private readonly SqlServerConnectionService connectionService = new SqlServerConnectionService();

        /// <summary>
        /// Reads both sides and gives each item a ComparisonStatus through ApplyComparison; both
        /// result lists are sorted by AccCode with current-culture, case-insensitive ordering.
        /// </summary>
        public CodingComparisonResult LoadComparison(ConnectionProfile sourceProfile, ConnectionProfile destinationProfile)
        {
            ValidateProfiles(sourceProfile, destinationProfile);

            List<CodingAccountItem> sourceItems = ReadCoding(sourceProfile);
            List<CodingAccountItem> destinationItems = ReadCoding(destinationProfile);
            // Statuses are set on the item objects themselves, so the sorted lists built below
            // carry them.
            ApplyComparison(sourceItems, destinationItems);

            CodingComparisonResult result = new CodingComparisonResult();
            result.SourceItems.AddRange(sourceItems.OrderBy(x => x.AccCode, StringComparer.CurrentCultureIgnoreCase));
            result.DestinationItems.AddRange(destinationItems.OrderBy(x => x.AccCode, StringComparer.CurrentCultureIgnoreCase));
            return result;
        }

        /// <summary>
        /// Builds a plan without writing anything. Each planned GUID lands in exactly one of
        /// InsertIds, UpdateIds or ExistingSameIds, or produces a conflict message. RequestedIds
        /// and AutomaticParentIds record why the GUID was planned.
        /// </summary>
        public CodingTransferPlan PrepareTransfer(ConnectionProfile sourceProfile, ConnectionProfile destinationProfile, IEnumerable<Guid> selectedIds)
        {
            ValidateProfiles(sourceProfile, destinationProfile);
            // Null input becomes an empty list, Guid.Empty entries are dropped and duplicates are
            // collapsed, so selecting the same row twice plans it once.
            List<Guid> requestedIds = selectedIds == null
                ? new List<Guid>()
                : selectedIds.Where(x => x != Guid.Empty).Distinct().ToList();
            if (requestedIds.Count == 0) throw new InvalidOperationException("حداقل یک کد حسابداری را برای انتقال انتخاب کنید.");

            List<CodingAccountItem> sourceItems = ReadCoding(sourceProfile);
            List<CodingAccountItem> destinationItems = ReadCoding(destinationProfile);
            // ToDictionary throws if the source returned the same GAccID twice, so source GUIDs
            // must be unique; the destination maps below instead keep the first row of each
            // duplicate key.
            Dictionary<Guid, CodingAccountItem> sourceById = sourceItems.ToDictionary(x => x.GAccId, x => x);
            Dictionary<Guid, CodingAccountItem> destinationById = destinationItems
                .GroupBy(x => x.GAccId)
                .ToDictionary(x => x.Key, x => x.First());
            // Codes are keyed after trimming and compared ordinal case-insensitively, so " 1101"
            // and "1101" count as the same code; rows with blank codes never cause a code
            // collision.
            Dictionary<string, CodingAccountItem> destinationByCode = destinationItems
                .Where(x => !string.IsNullOrWhiteSpace(x.AccCode))
                .GroupBy(x => NormalizeCode(x.AccCode), StringComparer.OrdinalIgnoreCase)
                .ToDictionary(x => x.Key, x => x.First(), StringComparer.OrdinalIgnoreCase);

            // Every requested id is checked before planning, so a row deleted from the source
            // after the screen was loaded aborts the whole request instead of being skipped.
            foreach (Guid id in requestedIds)
            {
                if (!sourceById.ContainsKey(id)) throw new InvalidOperationException("یکی از کدهای انتخاب‌شده دیگر در دیتابیس مبدأ وجود ندارد. اطلاعات را بازخوانی کنید و دوباره تلاش کنید.");
            }

            CodingTransferPlan plan = new CodingTransferPlan();
            plan.RequestedIds.AddRange(requestedIds);
            HashSet<Guid> requested = new HashSet<Guid>(requestedIds);
            // Starts with the requested ids, and AddParents then adds each ancestor. For example,
            // selecting C, whose parent is B, whose parent is A, yields planned {C, B, A} and
            // AutomaticParentIds {B, A}.
            HashSet<Guid> planned = new HashSet<Guid>(requestedIds);
            // A fresh path set per requested id serves only cycle detection within one ancestor
            // walk; planned is shared, so an ancestor common to several selections is added once.
            foreach (Guid id in requestedIds) AddParents(id, sourceById, planned, new HashSet<Guid>());

            foreach (Guid id in planned)
            {
                if (!requested.Contains(id)) plan.AutomaticParentIds.Add(id);
            }

            // Ancestors are classified like requested rows, so a parent that is already identical
            // in the destination is only counted, while a conflicting parent blocks the whole
            // transfer.
            foreach (Guid id in planned)
            {
                CodingAccountItem source = sourceById[id];
                CodingAccountItem sameIdDestination, sameCodeDestination;
                destinationById.TryGetValue(source.GAccId, out sameIdDestination);
                destinationByCode.TryGetValue(NormalizeCode(source.AccCode), out sameCodeDestination);

                // The GUID is absent from the destination, so the row is inserted unless its code
                // is already taken by some destination row.
                if (sameIdDestination == null)
                {
                    if (sameCodeDestination != null)
                    {
                        // Never treat a business code as identity. If the same code belongs to another
                        // GUID in the destination, blindly copying would either corrupt the database or
                        // update the wrong row.
                        plan.ConflictMessages.Add(BuildCodingConflictMessage(source, sameCodeDestination));
                    }
                    else plan.InsertIds.Add(id);
                    continue;
                }

                // The GUID exists, but the source's current code belongs to a different
                // destination row; the update would give two destination rows the same code, so it
                // is reported. A code match on the same GUID passes through.
                if (sameCodeDestination != null && sameCodeDestination.GAccId != source.GAccId)
                {
                    plan.ConflictMessages.Add(
                        "حساب " + source.AccName + " با GUID صحیح در مقصد وجود دارد، اما کد جدید آن (" +
                        source.AccCode + ") در مقصد متعلق به رکورد دیگری است. ابتدا کد رکورد متعارض را در باتیز مقصد تغییر دهید و سپس بازخوانی کنید.");
                    continue;
                }

                // Signatures are compared as exact ordinal strings, so any difference in a
                // comparable column, including a column present on only one side, makes the row an
                // update.
                if (SameSignature(source.DataSignature, sameIdDestination.DataSignature)) plan.ExistingSameIds.Add(id);
                else plan.UpdateIds.Add(id);
            }

            // Depth ordering means inserts write each parent before its children, so a child's
            // GParentID refers to a row already written in the transaction.
            SortIdsParentFirst(plan.AutomaticParentIds, sourceById);
            SortIdsParentFirst(plan.InsertIds, sourceById);
            SortIdsParentFirst(plan.UpdateIds, sourceById);
            return plan;
        }

        /// <summary>
        /// Re-plans from fresh reads instead of reusing earlier comparison results, so the database
        /// state at transfer time decides what is written.
        /// </summary>
        public CodingTransferResult TransferSelected(
            ConnectionProfile sourceProfile,
            ConnectionProfile destinationProfile,
            IEnumerable<Guid> selectedIds,
            int destinationCompanyId,
            Guid? destinationGlobalCompanyId)
        {
            CodingTransferPlan plan = PrepareTransfer(sourceProfile, destinationProfile, selectedIds);
            // Only the first ten conflict messages go into the exception text, one per line.
            if (plan.HasConflicts)
            {
                throw new InvalidOperationException("به دلیل تعارض کدینگ، انتقال انجام نشد:" +
                    Environment.NewLine + "- " + string.Join(Environment.NewLine + "- ", plan.ConflictMessages.Take(10)));
            }

            CodingTransferResult result = new CodingTransferResult
            {
                RequestedCount = plan.RequestedIds.Count,
                AutomaticParentCount = plan.AutomaticParentIds.Count,
                ExistingSameCount = plan.ExistingSameIds.Count,
                InsertedCount = 0,
                UpdatedCount = 0
            };

            // Rows to insert and to update are read from the source in one batch; an empty list
            // returns the counts without opening a destination connection.
            List<Guid> writeIds = plan.InsertIds.Concat(plan.UpdateIds).Distinct().ToList();
            if (writeIds.Count == 0) return result;

            DataTable sourceRows = ReadFullCodingRows(sourceProfile, writeIds);
            // A count mismatch means the source changed between planning and this read, for
            // example a row was deleted, so nothing is written.
            if (sourceRows.Rows.Count != writeIds.Count)
            {
                throw new InvalidOperationException("تعداد رکوردهای کدینگ خوانده‌شده از مبدأ با برنامه انتقال یکسان نیست. انتقال متوقف شد.");
            }

            Dictionary<Guid, DataRow> sourceRowsById = new Dictionary<Guid, DataRow>();
            foreach (DataRow row in sourceRows.Rows)
            {
                Guid gid;
                // Rows are keyed by parsed GUID so the write loops can follow the plan's
                // parent-first order instead of the order the database returned.
                if (!Guid.TryParse(Convert.ToString(row["GAccID"]), out gid))
                    throw new InvalidOperationException("در tblCoding مبدأ رکوردی با GAccID نامعتبر وجود دارد.");
                sourceRowsById[gid] = row;
            }

            string destinationConnectionString = connectionService.BuildConnectionString(destinationProfile);
            using (SqlConnection connection = new SqlConnection(destinationConnectionString))
            {
                connection.Open();
                // The destination schema is read on the writing connection, and validation runs
                // before the transaction, so a schema mismatch fails before any write.
                List<DestinationColumn> destinationColumns = ReadDestinationColumns(connection);
                ValidateDestinationColumns(destinationColumns, sourceRows.Columns, destinationGlobalCompanyId);
                List<DestinationColumn> writeColumns = BuildWriteColumns(destinationColumns, sourceRows.Columns, destinationGlobalCompanyId);

                // All inserts and updates commit together or not at all; a failure on any row
                // undoes the rows already written.
                using (SqlTransaction transaction = connection.BeginTransaction(IsolationLevel.ReadCommitted))
                {
                    try
                    {
                        // Inserts run before updates, so an updated row whose new parent is a
                        // freshly inserted row finds that parent in place.
                        foreach (Guid id in plan.InsertIds)
                        {
                            DataRow row;
                            if (!sourceRowsById.TryGetValue(id, out row))
                                throw new InvalidOperationException("رکورد کدینگ برنامه‌ریزی‌شده در داده خوانده‌شده از مبدأ پیدا نشد.");
                            InsertRow(connection, transaction, row, writeColumns, destinationCompanyId, destinationGlobalCompanyId);
                            result.InsertedCount++;
                        }

                        foreach (Guid id in plan.UpdateIds)
                        {
                            DataRow row;
                            if (!sourceRowsById.TryGetValue(id, out row))
                                throw new InvalidOperationException("رکورد کدینگ قابل همگام‌سازی در داده خوانده‌شده از مبدأ پیدا نشد.");
                            UpdateRow(connection, transaction, row, writeColumns, destinationCompanyId, destinationGlobalCompanyId);
                            result.UpdatedCount++;
                        }

                        transaction.Commit();
                    }
                    catch
                    {
                        // A failing rollback is swallowed so that the original exception, not the
                        // rollback error, is rethrown.
                        try { transaction.Rollback(); } catch { }
                        throw;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Follows the same flow as TransferSelected but only inserts GUIDs missing from the
        /// destination; rows whose data differs are left untouched.
        /// </summary>
        public CodingTransferResult TransferMissingOnly(
            ConnectionProfile sourceProfile,
            ConnectionProfile destinationProfile,
            IEnumerable<Guid> selectedIds,
            int destinationCompanyId,
            Guid? destinationGlobalCompanyId)
        {
            CodingTransferPlan plan = PrepareTransfer(sourceProfile, destinationProfile, selectedIds);
            if (plan.HasConflicts)
            {
                throw new InvalidOperationException("به دلیل تعارض کدینگ، انتقال انجام نشد:" +
                    Environment.NewLine + "- " + string.Join(Environment.NewLine + "- ", plan.ConflictMessages.Take(10)));
            }

            CodingTransferResult result = new CodingTransferResult
            {
                RequestedCount = plan.RequestedIds.Count,
                AutomaticParentCount = plan.AutomaticParentIds.Count,
                ExistingSameCount = plan.ExistingSameIds.Count + plan.UpdateIds.Count,
                InsertedCount = 0,
                UpdatedCount = 0
            };

            // Safe missing-only insert mode must never overwrite a destination GUID even if the record exists with
            // different data. Update candidates are intentionally ignored here.
            List<Guid> insertIds = plan.InsertIds.Distinct().ToList();
            if (insertIds.Count == 0) return result;

            DataTable sourceRows = ReadFullCodingRows(sourceProfile, insertIds);
            if (sourceRows.Rows.Count != insertIds.Count)
            {
                throw new InvalidOperationException("تعداد رکوردهای کدینگ مفقود خوانده‌شده از مبدأ با برنامه انتقال یکسان نیست. انتقال متوقف شد.");
            }

            Dictionary<Guid, DataRow> sourceRowsById = new Dictionary<Guid, DataRow>();
            foreach (DataRow row in sourceRows.Rows)
            {
                Guid gid;
                if (!Guid.TryParse(Convert.ToString(row["GAccID"]), out gid))
                    throw new InvalidOperationException("در tblCoding مبدأ رکوردی با GAccID نامعتبر وجود دارد.");
                sourceRowsById[gid] = row;
            }

            string destinationConnectionString = connectionService.BuildConnectionString(destinationProfile);
            using (SqlConnection connection = new SqlConnection(destinationConnectionString))
            {
                connection.Open();
                List<DestinationColumn> destinationColumns = ReadDestinationColumns(connection);
                ValidateDestinationColumns(destinationColumns, sourceRows.Columns, destinationGlobalCompanyId);
                List<DestinationColumn> writeColumns = BuildWriteColumns(destinationColumns, sourceRows.Columns, destinationGlobalCompanyId);

                using (SqlTransaction transaction = connection.BeginTransaction(IsolationLevel.ReadCommitted))
                {
                    try
                    {
                        // insertIds keeps the parent-first order that PrepareTransfer gave
                        // InsertIds.
                        foreach (Guid id in insertIds)
                        {
                            DataRow row;
                            if (!sourceRowsById.TryGetValue(id, out row))
                                throw new InvalidOperationException("رکورد کدینگ مفقود در داده خوانده‌شده از مبدأ پیدا نشد.");
                            InsertRow(connection, transaction, row, writeColumns, destinationCompanyId, destinationGlobalCompanyId);
                            result.InsertedCount++;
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
        /// Both profiles must be present and valid and must not point to the same database, so one
        /// database is never both read as source and written as destination.
        /// </summary>
        private static void ValidateProfiles(ConnectionProfile sourceProfile, ConnectionProfile destinationProfile)
        {
            if (sourceProfile == null) throw new ArgumentNullException("sourceProfile");
            if (destinationProfile == null) throw new ArgumentNullException("destinationProfile");
            sourceProfile.Validate();
            destinationProfile.Validate();
            if (sourceProfile.PointsToSameDatabase(destinationProfile)) throw new InvalidOperationException("دیتابیس مبدأ و مقصد یکسان هستند.");
        }

        /// <summary>
        /// Returns one item per row of dbo.tblCoding whose GAccID parses as a GUID; rows with a
        /// null or unparsable GAccID are skipped.
        /// </summary>
        private List<CodingAccountItem> ReadCoding(ConnectionProfile profile)
        {
            string connectionString = connectionService.BuildConnectionString(profile);
            using (SqlConnection connection = new SqlConnection(connectionString))
            {
                connection.Open();
                HashSet<string> columns = ReadColumnNames(connection);
                RequireColumn(columns, "GAccID");
                RequireColumn(columns, "AccCode");
                RequireColumn(columns, "AccName");
                // GParentID and AccLevel are optional; when one is absent, the query selects an
                // empty or NULL placeholder, so the reader code below works for both schemas.
                bool hasParent = columns.Contains("GParentID");
                bool hasLevel = columns.Contains("AccLevel");
                // ReadSignatures reads to the end and disposes its reader before the main query
                // opens a reader on the same connection.
                Dictionary<Guid, string> signatures = ReadSignatures(connection);

                string sql = @"
SELECT
    C.GAccID,
    CONVERT(nvarchar(100), C.AccCode) AS AccCode,
    CONVERT(nvarchar(500), C.AccName) AS AccName," +
(hasLevel ? "CONVERT(nvarchar(50), C.AccLevel)" : "CAST(N'' AS nvarchar(50))") + @" AS AccLevel," +
(hasParent ? "C.GParentID" : "CAST(NULL AS uniqueidentifier)") + @" AS GParentID," +
(hasParent ? "CONVERT(nvarchar(100), P.AccCode)" : "CAST(N'' AS nvarchar(100))") + @" AS ParentCode," +
(hasParent ? "CONVERT(nvarchar(500), P.AccName)" : "CAST(N'' AS nvarchar(500))") + @" AS ParentName
FROM dbo.tblCoding AS C" +
(hasParent ? " LEFT OUTER JOIN dbo.tblCoding AS P ON P.GAccID = C.GParentID" : string.Empty) + @"
ORDER BY C.AccCode;";

                List<CodingAccountItem> result = new List<CodingAccountItem>();
                using (SqlCommand command = new SqlCommand(sql, connection))
                {
                    command.CommandTimeout = 60;
                    using (SqlDataReader reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            Guid gid;
                            if (!Guid.TryParse(Convert.ToString(reader["GAccID"]), out gid)) continue;
                            Guid parentId; Guid? parent = null;
                            // The parent stays null on DBNull or an unparsable value, and
                            // AddParents and GetDepth then treat the row as a root.
                            if (reader["GParentID"] != DBNull.Value && Guid.TryParse(Convert.ToString(reader["GParentID"]), out parentId)) parent = parentId;
                            string signature;
                            // A row with no signature entry gets an empty signature, which equals
                            // only another empty signature.
                            signatures.TryGetValue(gid, out signature);
                            result.Add(new CodingAccountItem
                            {
                                GAccId = gid,
                                AccCode = GetTrimmed(reader["AccCode"]),
                                AccName = GetTrimmed(reader["AccName"]),
                                AccLevel = GetTrimmed(reader["AccLevel"]),
                                GParentId = parent,
                                ParentCode = GetTrimmed(reader["ParentCode"]),
                                ParentName = GetTrimmed(reader["ParentName"]),
                                DataSignature = signature ?? string.Empty
                            });
                        }
                    }
                }
                return result;
            }
        }

        /// <summary>
        /// Mutates the items of both lists in place; the rules mirror those in PrepareTransfer, so
        /// the status shown on screen matches the plan.
        /// </summary>
        internal static void ApplyComparison(IList<CodingAccountItem> source, IList<CodingAccountItem> destination)
        {
            Dictionary<Guid, CodingAccountItem> destinationById = destination.GroupBy(x => x.GAccId).ToDictionary(x => x.Key, x => x.First());
            Dictionary<string, CodingAccountItem> destinationByCode = destination
                .Where(x => !string.IsNullOrWhiteSpace(x.AccCode))
                .GroupBy(x => NormalizeCode(x.AccCode), StringComparer.OrdinalIgnoreCase)
                .ToDictionary(x => x.Key, x => x.First(), StringComparer.OrdinalIgnoreCase);
            foreach (CodingAccountItem item in source)
            {
                CodingAccountItem sameId, sameCode;
                destinationById.TryGetValue(item.GAccId, out sameId);
                destinationByCode.TryGetValue(NormalizeCode(item.AccCode), out sameCode);

                if (sameId == null)
                {
                    if (sameCode != null)
                    {
                        item.ComparisonStatus = CodingComparisonStatus.Conflict;
                        item.ConflictMessage = BuildCodingConflictMessage(item, sameCode);
                    }
                    else
                    {
                        item.ComparisonStatus = CodingComparisonStatus.ReadyToTransfer;
                    }
                    continue;
                }

                if (sameCode != null && sameCode.GAccId != item.GAccId)
                {
                    item.ComparisonStatus = CodingComparisonStatus.Conflict;
                    item.ConflictMessage = "این رکورد با GUID یکسان در مقصد وجود دارد، اما کد مبدأ در مقصد توسط رکورد دیگری استفاده شده است. ابتدا کد رکورد متعارض را در مقصد تغییر دهید و سپس بازخوانی کنید.";
                }
                else if (SameSignature(item.DataSignature, sameId.DataSignature))
                {
                    item.ComparisonStatus = CodingComparisonStatus.ExistsSame;
                }
                else
                {
                    item.ComparisonStatus = CodingComparisonStatus.ExistsDifferent;
                    item.ConflictMessage = "GUID در مبدأ و مقصد یکسان است، اما اطلاعات رکورد متفاوت است. با انتخاب این ردیف، اطلاعات مقصد با مبدأ همگام می‌شود.";
                }
            }

            // Every destination item is marked ExistsSame, whatever the source holds.
            foreach (CodingAccountItem item in destination) item.ComparisonStatus = CodingComparisonStatus.ExistsSame;
        }

        private static string BuildCodingConflictMessage(CodingAccountItem sourceItem, CodingAccountItem destinationItem)
        {
            return "کد حساب " + sourceItem.AccCode + " در مقصد برای رکورد دیگری با GUID " + destinationItem.GAccId +
                " استفاده شده است. برای انتقال رکورد مبدأ، ابتدا کد این رکورد را در باتیز مقصد تغییر دهید و سپس «بازخوانی اطلاعات» را بزنید.";
        }

        /// <summary>
        /// Null becomes empty text, and because the code maps never hold a blank key, a missing
        /// code never finds a match.
        /// </summary>
        private static string NormalizeCode(string code)
        {
            return (code ?? string.Empty).Trim();
        }

        /// <summary>
        /// Null and empty count as equal; everything else must match exactly, character for
        /// character.
        /// </summary>
        private static bool SameSignature(string a, string b)
        {
            return string.Equals(a ?? string.Empty, b ?? string.Empty, StringComparison.Ordinal);
        }

        /// <summary>
        /// Walks up the parent chain recursively, adding each ancestor to planned. path holds the
        /// GUIDs on the current walk, so a chain that loops back, such as A→B→A, throws. A parent
        /// GUID that is set but absent from the source also throws, because the child cannot be
        /// transferred without it.
        /// </summary>
        private static void AddParents(Guid id, IDictionary<Guid, CodingAccountItem> sourceById, ISet<Guid> planned, ISet<Guid> path)
        {
            CodingAccountItem item;
            if (!sourceById.TryGetValue(id, out item)) return;
            if (!path.Add(id)) throw new InvalidOperationException("در ساختار کدینگ حسابداری یک چرخه در ارتباط والد/فرزند مشاهده شد.");
            if (item.GParentId.HasValue && item.GParentId.Value != Guid.Empty)
            {
                CodingAccountItem parent;
                if (!sourceById.TryGetValue(item.GParentId.Value, out parent))
                    throw new InvalidOperationException("حساب والد کد " + item.AccCode + " در tblCoding مبدأ پیدا نشد.");
                planned.Add(parent.GAccId);
                AddParents(parent.GAccId, sourceById, planned, path);
            }
            path.Remove(id);
        }

        /// <summary>
        /// Orders ids by depth from a root (root 0, child 1, grandchild 2) and breaks ties by
        /// AccCode, current culture, ignoring case. With A a root, B under A and C under B, the
        /// list [C, A, B] becomes [A, B, C]. The depth cache lasts only for this sort.
        /// </summary>
        private static void SortIdsParentFirst(List<Guid> ids, IDictionary<Guid, CodingAccountItem> sourceById)
        {
            Dictionary<Guid, int> depthCache = new Dictionary<Guid, int>();
            ids.Sort((a, b) =>
            {
                int cmp = GetDepth(a, sourceById, depthCache, new HashSet<Guid>()).CompareTo(GetDepth(b, sourceById, depthCache, new HashSet<Guid>()));
                if (cmp != 0) return cmp;
                string aCode = sourceById.ContainsKey(a) ? sourceById[a].AccCode : string.Empty;
                string bCode = sourceById.ContainsKey(b) ? sourceById[b].AccCode : string.Empty;
                return string.Compare(aCode, bCode, StringComparison.CurrentCultureIgnoreCase);
            });
        }

        /// <summary>
        /// Depth counts ancestors present in sourceById; a parent missing from the source ends the
        /// chain there, as if the row were a root. Depths are cached, so repeated comparisons cost
        /// one lookup, and the path set throws on a cycle as in AddParents.
        /// </summary>
        private static int GetDepth(Guid id, IDictionary<Guid, CodingAccountItem> sourceById, IDictionary<Guid, int> cache, ISet<Guid> path)
        {
            int cached;
            if (cache.TryGetValue(id, out cached)) return cached;
            if (!path.Add(id)) throw new InvalidOperationException("در ساختار کدینگ حسابداری یک چرخه در ارتباط والد/فرزند مشاهده شد.");
            CodingAccountItem item; int depth = 0;
            if (sourceById.TryGetValue(id, out item) && item.GParentId.HasValue && item.GParentId.Value != Guid.Empty && sourceById.ContainsKey(item.GParentId.Value))
                depth = 1 + GetDepth(item.GParentId.Value, sourceById, cache, path);
            path.Remove(id);
            cache[id] = depth;
            return depth;
        }

        private DataTable ReadFullCodingRows(ConnectionProfile profile, IList<Guid> ids)
        {
            return ReadRowsByGuid(profile, "tblCoding", "GAccID", ids);
        }

        /// <summary>
        /// Fetches all columns of the rows whose GUID column matches, at most 900 ids per query,
        /// which stays below SQL Server's limit of 2100 parameters per request. For example, 2000
        /// ids run three queries of 900, 900 and 200 ids, all filled into the same DataTable.
        /// </summary>
        private DataTable ReadRowsByGuid(ConnectionProfile profile, string tableName, string guidColumn, IList<Guid> ids)
        {
            DataTable result = new DataTable();
            string connectionString = connectionService.BuildConnectionString(profile);
            using (SqlConnection connection = new SqlConnection(connectionString))
            {
                connection.Open();
                for (int offset = 0; offset < ids.Count; offset += 900)
                {
                    List<Guid> chunk = ids.Skip(offset).Take(900).ToList();
                    using (SqlCommand command = connection.CreateCommand())
                    {
                        List<string> parameterNames = new List<string>();
                        for (int i = 0; i < chunk.Count; i++)
                        {
                            string name = "@id" + i.ToString();
                            parameterNames.Add(name);
                            command.Parameters.Add(name, SqlDbType.UniqueIdentifier).Value = chunk[i];
                        }
                        command.CommandText = "SELECT * FROM dbo.[" + EscapeIdentifier(tableName) + "] WHERE [" +
                            EscapeIdentifier(guidColumn) + "] IN (" + string.Join(",", parameterNames) + ")";
                        command.CommandTimeout = 60;
                        // Fill appends to result, so the first chunk defines the columns and later
                        // chunks only add rows.
                        using (SqlDataAdapter adapter = new SqlDataAdapter(command)) adapter.Fill(result);
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Holds only the name of a column that takes part in the data signature.
        /// </summary>
        private sealed class ComparableColumn
        {
            public string Name { get; set; }
        }

        /// <summary>
        /// Names are matched case-insensitively; OBJECT_ID yields NULL when the user table is
        /// missing, so an empty result is reported as a missing table.
        /// </summary>
        private static HashSet<string> ReadColumnNames(SqlConnection connection)
        {
            HashSet<string> columns = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            const string sql = @"
SELECT C.name
FROM sys.columns AS C
WHERE C.object_id = OBJECT_ID(N'dbo.tblCoding', N'U')
ORDER BY C.column_id;";
            using (SqlCommand command = new SqlCommand(sql, connection))
            using (SqlDataReader reader = command.ExecuteReader())
            {
                while (reader.Read()) columns.Add(Convert.ToString(reader["name"]));
            }
            if (columns.Count == 0) throw new InvalidOperationException("جدول dbo.tblCoding در دیتابیس انتخاب‌شده پیدا نشد.");
            return columns;
        }

        private static void RequireColumn(ISet<string> columns, string columnName)
        {
            if (!columns.Contains(columnName)) throw new InvalidOperationException("ستون " + columnName + " در dbo.tblCoding پیدا نشد.");
        }

        /// <summary>
        /// Reads destination column metadata in column_id order; the IsGenerated expression comes
        /// from SqlServerMetadataCompatibility for alias C, and HasDefault is true when a default
        /// constraint is attached.
        /// </summary>
        private static List<DestinationColumn> ReadDestinationColumns(SqlConnection connection)
        {
            string generatedSql = SqlServerMetadataCompatibility.GetIsGeneratedSql(connection, null, "C");
            string sql = @"
SELECT
    C.name AS ColumnName,
    T.name AS TypeName,
    C.is_nullable,
    C.is_identity,
    C.is_computed,
    C.default_object_id,
    " + generatedSql + @" AS IsGenerated
FROM sys.columns AS C
INNER JOIN sys.types AS T ON C.user_type_id = T.user_type_id
WHERE C.object_id = OBJECT_ID(N'dbo.tblCoding', N'U')
ORDER BY C.column_id;";
            List<DestinationColumn> result = new List<DestinationColumn>();
            using (SqlCommand command = new SqlCommand(sql, connection))
            using (SqlDataReader reader = command.ExecuteReader())
            {
                while (reader.Read())
                {
                    result.Add(new DestinationColumn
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
            if (result.Count == 0) throw new InvalidOperationException("ساختار dbo.tblCoding در مقصد قابل خواندن نیست.");
            return result;
        }

        /// <summary>
        /// Identity, computed, generated and timestamp/rowversion columns are never given explicit
        /// values, since SQL Server fills these itself and does not take ordinary values for them.
        /// </summary>
        private static bool IsWritable(DestinationColumn column)
        {
            if (column.IsIdentity || column.IsComputed || column.IsGenerated) return false;
            return !string.Equals(column.TypeName, "timestamp", StringComparison.OrdinalIgnoreCase) &&
                   !string.Equals(column.TypeName, "rowversion", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Fails before any write in two cases. One is a writable GCompanyID when no company GUID
        /// is known. The other is a NOT NULL column without a default that neither the source nor
        /// the company substitution can supply.
        /// </summary>
        private static void ValidateDestinationColumns(IList<DestinationColumn> destinationColumns, DataColumnCollection sourceColumns, Guid? destinationGlobalCompanyId)
        {
            bool hasWritableGCompanyId = destinationColumns.Any(x => IsWritable(x) && string.Equals(x.Name, "GCompanyID", StringComparison.OrdinalIgnoreCase));
            if (hasWritableGCompanyId && !destinationGlobalCompanyId.HasValue)
            {
                throw new InvalidOperationException(
                    "tblCoding مقصد دارای ستون GCompanyID است، اما شناسه یکتای شرکت مقصد از کاتالوگ Company قابل تشخیص نبود. انتقال برای جلوگیری از ثبت اطلاعات برای شرکت اشتباه متوقف شد.");
            }

            foreach (DestinationColumn column in destinationColumns.Where(IsWritable))
            {
                // CompanyID always counts as supplied; GCompanyID counts only when a destination
                // company GUID was given.
                bool handledCompany = string.Equals(column.Name, "CompanyID", StringComparison.OrdinalIgnoreCase) ||
                    (string.Equals(column.Name, "GCompanyID", StringComparison.OrdinalIgnoreCase) && destinationGlobalCompanyId.HasValue);
                bool sourceHasColumn = sourceColumns.Contains(column.Name);
                if (!handledCompany && !sourceHasColumn && !column.IsNullable && !column.HasDefault)
                {
                    throw new InvalidOperationException(
                        "ستون اجباری " + column.Name + " در tblCoding مقصد در ساختار مبدأ وجود ندارد و مقدار پیش‌فرض هم ندارد. انتقال برای جلوگیری از داده ناقص متوقف شد.");
                }
            }
        }

        /// <summary>
        /// Keeps writable destination columns that the source also has, plus CompanyID and, when a
        /// company GUID is known, GCompanyID; source-only columns are dropped. The destination
        /// column_id order fixes the parameter numbering.
        /// </summary>
        private static List<DestinationColumn> BuildWriteColumns(IList<DestinationColumn> destinationColumns, DataColumnCollection sourceColumns, Guid? destinationGlobalCompanyId)
        {
            return destinationColumns.Where(IsWritable)
                .Where(x => sourceColumns.Contains(x.Name) || string.Equals(x.Name, "CompanyID", StringComparison.OrdinalIgnoreCase) ||
                            (string.Equals(x.Name, "GCompanyID", StringComparison.OrdinalIgnoreCase) && destinationGlobalCompanyId.HasValue))
                .ToList();
        }

        private static void InsertRow(SqlConnection connection, SqlTransaction transaction, DataRow sourceRow, IList<DestinationColumn> columns, int destinationCompanyId, Guid? destinationGlobalCompanyId)
        {
            string columnList = string.Join(",", columns.Select(x => "[" + EscapeIdentifier(x.Name) + "]"));
            string parameterList = string.Join(",", columns.Select((x, i) => "@p" + i.ToString()));
            string sql = "INSERT INTO dbo.tblCoding (" + columnList + ") VALUES (" + parameterList + ");";
            using (SqlCommand command = new SqlCommand(sql, connection, transaction))
            {
                command.CommandTimeout = 60;
                AddRowParameters(command, sourceRow, columns, destinationCompanyId, destinationGlobalCompanyId);
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Sets every write column except GAccID, matching the row by GAccID; parameter numbers
        /// follow updateColumns, so they line up with the SET list.
        /// </summary>
        private static void UpdateRow(SqlConnection connection, SqlTransaction transaction, DataRow sourceRow, IList<DestinationColumn> columns, int destinationCompanyId, Guid? destinationGlobalCompanyId)
        {
            List<DestinationColumn> updateColumns = columns.Where(x => !string.Equals(x.Name, "GAccID", StringComparison.OrdinalIgnoreCase)).ToList();
            // With no column left to set, the row is left unchanged and the affected-row check
            // below is not reached.
            if (updateColumns.Count == 0) return;
            string setList = string.Join(",", updateColumns.Select((x, i) => "[" + EscapeIdentifier(x.Name) + "]=@p" + i.ToString()));
            string sql = "UPDATE dbo.tblCoding SET " + setList + " WHERE GAccID=@rowId;";
            using (SqlCommand command = new SqlCommand(sql, connection, transaction))
            {
                command.CommandTimeout = 60;
                AddRowParameters(command, sourceRow, updateColumns, destinationCompanyId, destinationGlobalCompanyId);
                command.Parameters.Add("@rowId", SqlDbType.UniqueIdentifier).Value = (Guid)sourceRow["GAccID"];
                // Any count other than exactly one affected row throws, and the caller then rolls
                // back the whole transaction.
                if (command.ExecuteNonQuery() != 1)
                    throw new InvalidOperationException("رکورد کدینگ مقصد برای همگام‌سازی با GAccID موردنظر پیدا نشد.");
            }
        }

        /// <summary>
        /// CompanyID always takes destinationCompanyId, and GCompanyID takes the destination GUID
        /// when one is given, whatever the source row holds. Other columns take the source value,
        /// or NULL when the source lacks the column. Each parameter is passed with the column's
        /// type name to SqlServerMetadataCompatibility.TypeNullForColumn.
        /// </summary>
        private static void AddRowParameters(SqlCommand command, DataRow sourceRow, IList<DestinationColumn> columns, int destinationCompanyId, Guid? destinationGlobalCompanyId)
        {
            for (int i = 0; i < columns.Count; i++)
            {
                DestinationColumn column = columns[i];
                object value;
                if (string.Equals(column.Name, "CompanyID", StringComparison.OrdinalIgnoreCase)) value = destinationCompanyId;
                else if (string.Equals(column.Name, "GCompanyID", StringComparison.OrdinalIgnoreCase) && destinationGlobalCompanyId.HasValue) value = destinationGlobalCompanyId.Value;
                else value = sourceRow.Table.Columns.Contains(column.Name) ? sourceRow[column.Name] : DBNull.Value;
                SqlServerMetadataCompatibility.TypeNullForColumn(command.Parameters.AddWithValue("@p" + i.ToString(), value == null ? DBNull.Value : value), column.TypeName);
            }
        }

        /// <summary>
        /// Maps each parsable GAccID to a signature over the comparable columns of the whole table;
        /// with no comparable columns, the map stays empty, so every item's signature is empty.
        /// </summary>
        private static Dictionary<Guid, string> ReadSignatures(SqlConnection connection)
        {
            List<ComparableColumn> columns = ReadComparableColumns(connection);
            Dictionary<Guid, string> result = new Dictionary<Guid, string>();
            if (columns.Count == 0) return result;
            string columnList = string.Join(",", columns.Select(x => "[" + EscapeIdentifier(x.Name) + "]"));
            string sql = "SELECT [GAccID]," + columnList + " FROM dbo.tblCoding;";
            using (SqlCommand command = new SqlCommand(sql, connection))
            using (SqlDataReader reader = command.ExecuteReader())
            {
                while (reader.Read())
                {
                    Guid id;
                    if (!Guid.TryParse(Convert.ToString(reader["GAccID"]), out id)) continue;
                    result[id] = BuildSignature(reader, columns);
                }
            }
            return result;
        }

        /// <summary>
        /// Skips identity, computed, generated and row-version columns, GAccID, and both company
        /// columns, so rows that differ only in these count as identical; columns come in column_id
        /// order.
        /// </summary>
        private static List<ComparableColumn> ReadComparableColumns(SqlConnection connection)
        {
            string generatedSql = SqlServerMetadataCompatibility.GetIsGeneratedSql(connection, null, "C");
            string sql = @"
SELECT C.name AS ColumnName, T.name AS TypeName, C.is_identity, C.is_computed, " + generatedSql + @" AS IsGenerated
FROM sys.columns C
INNER JOIN sys.types T ON C.user_type_id=T.user_type_id
WHERE C.object_id=OBJECT_ID(N'dbo.tblCoding', N'U')
ORDER BY C.column_id;";
            List<ComparableColumn> result = new List<ComparableColumn>();
            using (SqlCommand command = new SqlCommand(sql, connection))
            using (SqlDataReader reader = command.ExecuteReader())
            {
                while (reader.Read())
                {
                    string name = Convert.ToString(reader["ColumnName"]);
                    string type = Convert.ToString(reader["TypeName"]);
                    bool identity = Convert.ToBoolean(reader["is_identity"]);
                    bool computed = Convert.ToBoolean(reader["is_computed"]);
                    bool generated = Convert.ToInt32(reader["IsGenerated"]) != 0;
                    if (identity || computed || generated ||
                        string.Equals(name, "GAccID", StringComparison.OrdinalIgnoreCase) ||
                        string.Equals(name, "CompanyID", StringComparison.OrdinalIgnoreCase) ||
                        string.Equals(name, "GCompanyID", StringComparison.OrdinalIgnoreCase) ||
                        string.Equals(type, "timestamp", StringComparison.OrdinalIgnoreCase) ||
                        string.Equals(type, "rowversion", StringComparison.OrdinalIgnoreCase)) continue;
                    result.Add(new ComparableColumn { Name = name });
                }
            }
            return result;
        }

        /// <summary>
        /// Concatenates name=value pairs in column order, each ended by the U+001F unit separator,
        /// e.g. "AccCode=1101" then the separator. Because names are included, equal values under
        /// different column sets or orders give different signatures.
        /// </summary>
        private static string BuildSignature(IDataRecord record, IList<ComparableColumn> columns)
        {
            StringBuilder builder = new StringBuilder();
            foreach (ComparableColumn column in columns)
            {
                builder.Append(column.Name).Append('=');
                builder.Append(CanonicalValue(record[column.Name]));
                builder.Append('\u001F');
            }
            return builder.ToString();
        }

        /// <summary>
        /// Produces culture-independent text so equal data on both sides gives equal text. NULL
        /// becomes a fixed marker, binary becomes Base64 and strings are trimmed, so trailing
        /// padding is ignored. DateTime uses the round-trip "O" format, and numbers use the
        /// invariant culture, so 1.5 never appears as "1,5".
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
        /// Metadata for one destination column, used to decide which columns are written and which
        /// must be supplied.
        /// </summary>
        private sealed class DestinationColumn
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
        /// NULL and DBNull become empty text; other values are converted to text and trimmed.
        /// </summary>
        private static string GetTrimmed(object value) { return value == null || value == DBNull.Value ? string.Empty : Convert.ToString(value).Trim(); }
        /// <summary>
        /// Doubles each closing bracket so that a name placed inside [ ] stays a single identifier.
        /// </summary>
        private static string EscapeIdentifier(string value) { return (value ?? string.Empty).Replace("]", "]]"); }
    }
}
