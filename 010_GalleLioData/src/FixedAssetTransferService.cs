/*
 * Copies fixed-asset master data (asset kinds, divisions and asset records) and fixed-asset
 * operations between two SQL Server databases, each described by a connection profile. Each flow
 * has two steps. A comparison reads rows from both sides and sets a status on each source item. A
 * transfer reloads that comparison, checks the caller's selected GUIDs against it, and then writes
 * to the destination inside a transaction on the destination connection, while reads from the
 * source run outside any transaction. Before a row is written, the rows it references are looked
 * up by GUID and copied into the destination if missing, recursing through kinds, assets and
 * sub-details, with one HashSet guard passed down each chain. Table and column layouts per kind
 * come from the MasterConfig and OperationConfig factories at the end.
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
    public sealed class FixedAssetTransferService
    {
        /// <summary>
        /// Open builds a connection string from a profile through this service. Each call returns a
        /// new, already opened connection that the caller disposes.
        /// </summary>
        private readonly SqlServerConnectionService connectionService = new SqlServerConnectionService();

        /// <summary>
        /// Each side is read on its own short-lived connection inside ReadMasterItems. Only source
        /// items get a status from ApplyMasterComparison, so every destination item stays
        /// ReadyToTransfer. Both lists are sorted by Code, then Name, case-insensitively in the
        /// current culture.
        /// </summary>
        public FixedAssetMasterComparisonResult LoadMasterComparison(ConnectionProfile sourceProfile, ConnectionProfile destinationProfile, FixedAssetMasterKind kind)
        {
            ValidateProfiles(sourceProfile, destinationProfile);
            var source = ReadMasterItems(sourceProfile, kind);
            var destination = ReadMasterItems(destinationProfile, kind);
            ApplyMasterComparison(source, destination);
            var res = new FixedAssetMasterComparisonResult();
            // The status is set before sorting, so sorting only changes the order the caller sees
            // and has no effect on matching.
            res.SourceItems.AddRange(source.OrderBy(x=>x.Code,StringComparer.CurrentCultureIgnoreCase).ThenBy(x=>x.Name,StringComparer.CurrentCultureIgnoreCase));
            res.DestinationItems.AddRange(destination.OrderBy(x=>x.Code,StringComparer.CurrentCultureIgnoreCase).ThenBy(x=>x.Name,StringComparer.CurrentCultureIgnoreCase));
            return res;
        }

        /// <summary>
        /// Returns counts only. Either every selected item and its dependencies land in the
        /// destination, or none do, because a single destination transaction covers the whole loop.
        /// </summary>
        public FixedAssetMasterTransferResult TransferMasters(ConnectionProfile sourceProfile, ConnectionProfile destinationProfile, FixedAssetMasterKind kind, IEnumerable<Guid> selectedIds, int destinationCompanyId, Guid? destinationGlobalCompanyId)
        {
            ValidateProfiles(sourceProfile, destinationProfile);
            // Empty GUIDs are dropped and duplicates collapse, so passing the same id twice asks
            // for one record.
            var ids = new HashSet<Guid>((selectedIds ?? Enumerable.Empty<Guid>()).Where(x=>x!=Guid.Empty));
            // With nothing left to transfer the call fails before any connection is opened.
            if(ids.Count==0) throw new InvalidOperationException("هیچ رکوردی برای انتقال انتخاب نشده است.");
            // The comparison is reloaded here, so statuses reflect both databases at the moment of
            // transfer rather than what the caller displayed earlier.
            var compare = LoadMasterComparison(sourceProfile,destinationProfile,kind);
            var selected = compare.SourceItems.Where(x=>ids.Contains(x.GlobalId)).ToList();
            // Any selected GUID that is missing from the source makes the counts differ, and the
            // call fails before anything is written.
            if(selected.Count!=ids.Count) throw new InvalidOperationException("بعضی رکوردهای انتخاب‌شده در مبدأ پیدا نشدند. اطلاعات را Refresh کنید.");
            var conflict=selected.FirstOrDefault(x=>x.ComparisonStatus == MasterDataComparisonStatus.Conflict);
            // One conflicting item aborts the whole request. The message is the item's own
            // ConflictMessage when it has one, otherwise a generic one.
            if(conflict!=null) throw new InvalidOperationException(string.IsNullOrWhiteSpace(conflict.ConflictMessage)?"یکی از رکوردها تعارض دارد.":conflict.ConflictMessage);
            // ExistsSame items count toward ExistingSameCount, but the loop filter below skips
            // them, so they are neither inserted nor updated.
            var result=new FixedAssetMasterTransferResult{RequestedCount=selected.Count,ExistingSameCount=selected.Count(x=>x.ComparisonStatus==MasterDataComparisonStatus.ExistsSame)};
            // Source reads pass a null transaction because the transaction belongs only to the
            // destination connection.
            using(var source=Open(sourceProfile))using(var destination=Open(destinationProfile)){
                using(var tx=destination.BeginTransaction(IsolationLevel.ReadCommitted)){
                    try{
                        // One guard is shared by every item in this transaction, so recursive
                        // dependency copies started from different items see the same keys.
                        var guard=new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                        // Lookup tables are synced once, before any item, so rows copied later can
                        // reference their codes.
                        result.DependencyInsertedCount += SyncAssetLookups(source,destination,tx,destinationCompanyId,destinationGlobalCompanyId,guard);
                        // Only ReadyToTransfer and ExistsDifferent items are written; Conflict
                        // items have already stopped the call above.
                        foreach(var item in selected.Where(x=>x.ComparisonStatus==MasterDataComparisonStatus.ReadyToTransfer || x.ComparisonStatus==MasterDataComparisonStatus.ExistsDifferent)){
                            // The full row is read again by GUID, because the comparison item
                            // holds only the display fields and a signature.
                            var row=TreasurySqlGraph.ReadSingle(source,null,item.TableName,item.IdColumn,item.GlobalId);
                            if(row==null) throw new InvalidOperationException("رکورد اموال با GUID "+item.GlobalId+" در مبدأ پیدا نشد.");
                            // Dependencies go in before the row itself, so its references resolve
                            // in the destination. A null operation turns off the receipt-only
                            // checks.
                            EnsureFixedAssetDependencies(source,destination,tx,row,destinationCompanyId,destinationGlobalCompanyId,guard,null);
                            // If the asset's receipt is absent in the destination, this map sets
                            // GReceiptAssetsID to NULL on the copied row.
                            var overrides=BuildChattelsSafeOverrides(destination,tx,row);
                            // The master path passes true as the last argument, while operation
                            // copies pass false. Only this path turns ExistsDifferent items into
                            // results counted as updates (action 2).
                            var action=TreasurySqlGraph.UpsertRow(source,destination,tx,item.TableName,row,destinationCompanyId,destinationGlobalCompanyId,overrides,guard,true);
                            if(action==1) result.InsertedCount++; else if(action==2) result.UpdatedCount++;
                            // Child rows follow their parent. Kinds copy their AssetCodingSanad
                            // rows, divisions copy their AssetsDivisionToKala links, and assets
                            // copy their order-item relations.
                            if(kind==FixedAssetMasterKind.ChattelsKind) result.ChildInsertedCount += CopyByGuid(source,destination,tx,"AssetCodingSanad","GKindId",item.GlobalId,destinationCompanyId,destinationGlobalCompanyId,guard,true);
                            else if(kind==FixedAssetMasterKind.AssetsDivision) result.ChildInsertedCount += CopyAssetsDivisionRelations(source,destination,tx,item.GlobalId,destinationCompanyId,destinationGlobalCompanyId,guard);
                            else if(kind==FixedAssetMasterKind.ChattelsInfo) result.ChildInsertedCount += CopyAssetRelations(source,destination,tx,item.GlobalId,destinationCompanyId,destinationGlobalCompanyId,guard);
                        }
                        // The commit happens only after every item succeeds. Any exception rolls
                        // back, rollback errors are swallowed, and the original exception is
                        // rethrown.
                        tx.Commit();
                    }catch{try{tx.Rollback();}catch{}throw;}
                }
            }
            return result;
        }

        /// <summary>
        /// Both sides are read for their own financial year. A source operation is marked
        /// ExistsInDestination only when its GUID appears among the destination rows of the
        /// destination year, so a copy that sits under another year stays ReadyToTransfer here.
        /// </summary>
        public FixedAssetOperationComparisonResult LoadOperationComparison(ConnectionProfile sourceProfile, ConnectionProfile destinationProfile, FixedAssetOperationKind kind, int sourceFinancialYear, int destinationFinancialYear)
        {
            ValidateProfiles(sourceProfile,destinationProfile);
            var res=new FixedAssetOperationComparisonResult();
            using(var source=Open(sourceProfile))using(var destination=Open(destinationProfile)){
                res.SourceItems.AddRange(ReadOperations(source,kind,sourceFinancialYear));
                res.DestinationItems.AddRange(ReadOperations(destination,kind,destinationFinancialYear));
                // Matching uses the operation GUID alone. Numbers and dates play no part, because
                // numbers may be reassigned during a transfer.
                var ids=new HashSet<Guid>(res.DestinationItems.Select(x=>x.OperationId));
                foreach(var item in res.SourceItems) if(ids.Contains(item.OperationId)) item.ComparisonStatus=FixedAssetOperationComparisonStatus.ExistsInDestination;
            }
            return res;
        }

        /// <summary>
        /// Each operation gets its own destination transaction. A failure rolls back only that
        /// operation and rethrows, while operations already committed earlier in the loop remain.
        /// </summary>
        public FixedAssetOperationTransferResult TransferOperations(ConnectionProfile sourceProfile, ConnectionProfile destinationProfile, FixedAssetOperationKind kind, IEnumerable<Guid> selectedIds, int sourceFinancialYear, int destinationFinancialYear, int destinationCompanyId, Guid? destinationGlobalCompanyId)
        {
            ValidateProfiles(sourceProfile,destinationProfile);
            var ids=new HashSet<Guid>((selectedIds ?? Enumerable.Empty<Guid>()).Where(x=>x!=Guid.Empty));
            if(ids.Count==0) throw new InvalidOperationException("هیچ عملیات اموالی برای انتقال انتخاب نشده است.");
            // The year rule is checked before any database work, so an unsupported year change
            // fails immediately.
            ValidateYearMapping(kind,sourceFinancialYear,destinationFinancialYear);
            var compare=LoadOperationComparison(sourceProfile,destinationProfile,kind,sourceFinancialYear,destinationFinancialYear);
            var selected=compare.SourceItems.Where(x=>ids.Contains(x.OperationId)).ToList();
            // The selected ids must all be found among source operations of the source year. An id
            // from another year fails the whole call before anything is written.
            if(selected.Count!=ids.Count) throw new InvalidOperationException("بعضی عملیات انتخاب‌شده در مبدأ/سال مالی انتخاب‌شده پیدا نشدند. اطلاعات را Refresh کنید.");
            var result=new FixedAssetOperationTransferResult{Kind=kind,RequestedCount=selected.Count};
            using(var source=Open(sourceProfile))using(var destination=Open(destinationProfile)){
                // Schema checks run once for the batch, before the first transaction, so a missing
                // required table stops everything up front.
                ValidateOperationSchema(source,destination,kind);
                foreach(var item in selected){
                    using(var tx=destination.BeginTransaction(IsolationLevel.ReadCommitted)){
                        try{
                            // This existence check ignores the year. An operation already present
                            // under any year is counted as existing, and its empty transaction is
                            // committed.
                            if(TreasurySqlGraph.Exists(destination,tx,item.MasterTable,item.MasterIdColumn,item.OperationId)){result.AlreadyExistingCount++;tx.Commit();continue;}
                            var master=TreasurySqlGraph.ReadSingle(source,null,item.MasterTable,item.MasterIdColumn,item.OperationId);
                            if(master==null) throw new InvalidOperationException("Master عملیات اموال در مبدأ پیدا نشد: "+item.OperationId);
                            // A new guard for each operation keeps recursion tracking limited to
                            // that operation's transaction.
                            var guard=new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                            // Lookups are synced again inside every operation's transaction.
                            // SyncSimpleLookup counts updates as well as inserts, so this total
                            // grows with each operation even when no new lookup row appears.
                            result.DependencyInsertedCount += SyncAssetLookups(source,destination,tx,destinationCompanyId,destinationGlobalCompanyId,guard);
                            EnsureFixedAssetDependencies(source,destination,tx,master,destinationCompanyId,destinationGlobalCompanyId,guard,item);
                            // The overrides replace the year column with the destination year and
                            // give the master a new number taken from the destination's sequence.
                            var overrides=BuildOperationOverrides(destination,tx,item,master,destinationFinancialYear);
                            var action=TreasurySqlGraph.UpsertRow(source,destination,tx,item.MasterTable,master,destinationCompanyId,destinationGlobalCompanyId,overrides,guard,false);
                            if(action==1){
                                result.InsertedCount++;
                                object newNo;
                                // The reported number is the newly assigned one. Kinds without a
                                // number column, such as Demolition, report the source OperationNo
                                // text instead.
                                if(overrides.TryGetValue(GetNumberColumn(item.Kind),out newNo) && newNo!=null) result.NewOperationNumbers.Add(Convert.ToString(newNo,CultureInfo.InvariantCulture)); else result.NewOperationNumbers.Add(item.OperationNo);
                            }
                            if(kind==FixedAssetOperationKind.Receipt) CopyReceiptOperation(source,destination,tx,item,destinationFinancialYear,destinationCompanyId,destinationGlobalCompanyId,guard,result);
                            else if(kind==FixedAssetOperationKind.ExitFromOrganization) CopyExitOperation(source,destination,tx,item,destinationCompanyId,destinationGlobalCompanyId,guard,result);
                            else CopyGenericFixedAssetOperation(source,destination,tx,item,destinationCompanyId,destinationGlobalCompanyId,guard,result);
                            // The master's own GSanadID is preferred. Failing that, the id found
                            // at read time through tblSanad.GOperID is used.
                            var sanadId=TreasurySqlGraph.GetGuid(master,"GSanadID","GSanadId"); if(sanadId==Guid.Empty) sanadId=item.AccountingDocumentId;
                            // The accounting document is copied after the master and detail rows,
                            // inside the same transaction, so it either commits with the operation
                            // or not at all.
                            CopyAccountingDocument(source,destination,tx,sanadId,destinationFinancialYear,destinationCompanyId,destinationGlobalCompanyId,guard,result);
                            tx.Commit();
                        }catch{try{tx.Rollback();}catch{}throw;}
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Reads every row of the kind's table with no filter and turns each row into a display
        /// item carrying a data signature for comparison.
        /// </summary>
        private List<FixedAssetMasterItem> ReadMasterItems(ConnectionProfile profile, FixedAssetMasterKind kind)
        {
            using(var c=Open(profile)){
                // A missing table throws here, so a comparison against a database without the
                // table fails instead of returning empty lists.
                var cfg=GetMasterConfig(kind); RequireTable(c,cfg.Table);
                var dt=TreasurySqlGraph.ReadRows(c,null,cfg.Table,string.Empty,null);
                var list=new List<FixedAssetMasterItem>();
                foreach(DataRow row in dt.Rows){
                    // Rows without a GUID cannot be matched or transferred, so they never reach
                    // the lists.
                    var id=TreasurySqlGraph.GetGuid(row,cfg.IdColumn); if(id==Guid.Empty) continue;
                    // Every item starts as ReadyToTransfer; ApplyMasterComparison changes the status
                    // only on a GUID or business-key match.
                    list.Add(new FixedAssetMasterItem{Kind=kind,TableName=cfg.Table,IdColumn=cfg.IdColumn,GlobalId=id,Code=ReadFirst(row,cfg.CodeColumns),Name=ReadFirst(row,cfg.NameColumns),RelatedInfo=BuildMasterRelatedInfo(row,kind),DataSignature=BuildSignature(row),ComparisonStatus=MasterDataComparisonStatus.ReadyToTransfer});
                }
                return list;
            }
        }

        /// <summary>
        /// Sets each source item's status against the destination list. A GUID match wins: equal
        /// signatures give ExistsSame and different ones give ExistsDifferent. Otherwise an equal
        /// business key under another GUID gives Conflict.
        /// </summary>
        internal static void ApplyMasterComparison(List<FixedAssetMasterItem> source, List<FixedAssetMasterItem> destination)
        {
            // When destination GUIDs repeat, the first item of each group is kept, so later
            // duplicates are never compared.
            var byId=destination.GroupBy(x=>x.GlobalId).ToDictionary(x=>x.Key,x=>x.First());
            // Items with a blank business key are left out of this index, so they can never cause
            // a conflict.
            var byKey=destination.Where(x=>!string.IsNullOrWhiteSpace(BusinessKey(x))).GroupBy(BusinessKey,StringComparer.OrdinalIgnoreCase).ToDictionary(x=>x.Key,x=>x.First(),StringComparer.OrdinalIgnoreCase);
            foreach(var item in source){
                FixedAssetMasterItem same;
                if(byId.TryGetValue(item.GlobalId,out same)){
                    // Signatures are compared ordinally, so any change in case or value in a
                    // compared column counts as different.
                    item.ComparisonStatus=string.Equals(item.DataSignature,same.DataSignature,StringComparison.Ordinal)?MasterDataComparisonStatus.ExistsSame:MasterDataComparisonStatus.ExistsDifferent; continue;
                }
                var key=BusinessKey(item);
                // A business-key match under another GUID is flagged as a conflict; items with an
                // empty key can only be ReadyToTransfer, ExistsSame or ExistsDifferent.
                if(!string.IsNullOrWhiteSpace(key) && byKey.TryGetValue(key,out same) && same.GlobalId!=item.GlobalId){item.ComparisonStatus=MasterDataComparisonStatus.Conflict;item.ConflictMessage="در مقصد یک رکورد اموال با همان کلید تجاری ولی GUID متفاوت وجود دارد: "+key+". ابتدا تعارض را در باتیز مقصد رفع کنید.";}
            }
        }

        /// <summary>
        /// Builds the operation list for one year on an already open connection. Counts of detail
        /// rows and distinct assets come from extra queries per row, so cost grows with the number
        /// of operations.
        /// </summary>
        private List<FixedAssetOperationItem> ReadOperations(SqlConnection c, FixedAssetOperationKind kind, int year)
        {
            var cfg=GetOperationConfig(kind); RequireTable(c,cfg.Table); var dt=ReadOperationRows(c,cfg,year); var list=new List<FixedAssetOperationItem>();
            foreach(DataRow row in dt.Rows){
                // Rows without a GUID are skipped, matching ReadMasterItems.
                var id=TreasurySqlGraph.GetGuid(row,cfg.IdColumn); if(id==Guid.Empty) continue;
                // When the row has no GSanadID, the first tblSanad row whose GOperID equals the
                // operation is used, and HasAccountingDocument reflects either source.
                var sanad=TreasurySqlGraph.GetGuid(row,"GSanadID","GSanadId"); if(sanad==Guid.Empty) sanad=FindAccountingDocumentId(c,id);
                int detail=0,assets=0;
                // For receipts, detail is item rows plus other-cost rows, and assets are
                // ChattelsInfo rows whose GReceiptAssetsID points at the receipt.
                if(kind==FixedAssetOperationKind.Receipt){detail=CountByGuid(c,"ReceiptAssetsItem","GReceiptAssetsID",id)+CountByGuid(c,"OtherCostAssets","GRecieptAssetsId",id);assets=CountByGuid(c,"ChattelsInfo","GReceiptAssetsID",id);}
                else if(kind==FixedAssetOperationKind.ExitFromOrganization){detail=CountByGuid(c,"AssetsExitFromOrganDetail","GAssetsExitFromOrganID",id);assets=CountDistinctAssets(c,"AssetsExitFromOrganDetail","GAssetsExitFromOrganID",id);}
                else if(!string.IsNullOrWhiteSpace(cfg.DetailTable)){detail=CountByGuid(c,cfg.DetailTable,cfg.DetailParentColumn,id);assets=CountDistinctAssets(c,cfg.DetailTable,cfg.DetailParentColumn,id);}
                else if(TreasurySqlGraph.GetGuid(row,"GChattelsID")!=Guid.Empty)assets=1;
                // For Demolition the number is built from year and month, e.g. DemolYear 1402
                // and DemolMonth 6 give "1402/6"; kinds without a number column use the operation
                // GUID text.
                string number=kind==FixedAssetOperationKind.Demolition?(JoinInfo(TreasurySqlGraph.GetString(row,"DemolYear"),TreasurySqlGraph.GetString(row,"DemolMonth")).Replace(" | ","/")):(string.IsNullOrWhiteSpace(cfg.NumberColumn)?id.ToString():TreasurySqlGraph.GetString(row,cfg.NumberColumn));
                // Demolition has no date column of its own, so the year/month text doubles as
                // its date for sorting.
                var date=kind==FixedAssetOperationKind.Demolition?number:ReadDate(row,cfg.DateColumn);
                list.Add(new FixedAssetOperationItem{Kind=kind,OperationId=id,MasterTable=cfg.Table,MasterIdColumn=cfg.IdColumn,OperationNo=number,OperationDate=date,Description=ReadFirst(row,cfg.DescriptionColumns),RelatedInfo=BuildOperationRelatedInfo(row,kind),DetailCount=detail,AssetCount=assets,HasAccountingDocument=sanad!=Guid.Empty,AccountingDocumentId=sanad,ComparisonStatus=FixedAssetOperationComparisonStatus.ReadyToTransfer});
            }
            // Dates and numbers are ordered as text. For dates formatted yyyy/MM/dd this text
            // order matches calendar order.
            return list.OrderBy(x=>x.OperationDate,StringComparer.OrdinalIgnoreCase).ThenBy(x=>x.OperationNo,StringComparer.OrdinalIgnoreCase).ToList();
        }

        /// <summary>
        /// Picks one of several year filters, in this order: a dedicated year column, a
        /// Persian-date text column whose first four characters are the year, or a Gregorian date
        /// converted by a database function.
        /// </summary>
        private static DataTable ReadOperationRows(SqlConnection c, FixedAssetTransferService.OperationConfig cfg, int year)
        {
            if(!string.IsNullOrWhiteSpace(cfg.YearColumn)){
                // A configured year column that is missing is an error rather than a reason to
                // fall back to date filtering.
                if(!TreasurySqlGraph.ColumnExists(c,null,cfg.Table,cfg.YearColumn)) throw new InvalidOperationException("ستون سال "+cfg.YearColumn+" در dbo."+cfg.Table+" پیدا نشد.");
                // DemolYear is compared as text and other year columns as an int, so year 1402 is
                // passed as "1402" or as 1402 to match the column's type.
                object value=string.Equals(cfg.YearColumn,"DemolYear",StringComparison.OrdinalIgnoreCase)?year.ToString(CultureInfo.InvariantCulture):(object)year;
                return TreasurySqlGraph.ReadRows(c,null,cfg.Table,"["+TreasurySqlGraph.Escape(cfg.YearColumn)+"]=@Y",TreasurySqlGraph.MakeParameter("@Y",value));
            }
            // Reached only when there is no year column, which means a usable date column is
            // required.
            if(string.IsNullOrWhiteSpace(cfg.DateColumn) || !TreasurySqlGraph.ColumnExists(c,null,cfg.Table,cfg.DateColumn)) throw new InvalidOperationException("ستون تاریخ "+cfg.DateColumn+" در dbo."+cfg.Table+" پیدا نشد.");
            // For a stored value such as "1402/05/10", SUBSTRING(...,1,4) gives "1402", which is
            // compared with the year as text.
            if(cfg.PersianDateColumn) return TreasurySqlGraph.ReadRows(c,null,cfg.Table,"SUBSTRING(["+TreasurySqlGraph.Escape(cfg.DateColumn)+"],1,4)=@Y",TreasurySqlGraph.MakeParameter("@Y",year.ToString(CultureInfo.InvariantCulture)));
            if(cfg.GregorianDateColumn){
                // OBJECT_ID returns NULL when the function is absent, which is turned into a clear
                // error instead of a SQL failure inside the filtered query.
                using(var check=c.CreateCommand()){check.CommandText="SELECT OBJECT_ID(N'dbo.DateMDToSHD2')"; var obj=check.ExecuteScalar(); if(obj==null || obj==DBNull.Value) throw new InvalidOperationException("تابع dbo.DateMDToSHD2 برای تشخیص سال شمسی عملیات اموال در دیتابیس پیدا نشد.");}
                // Each Gregorian date is converted by the database function, and the first four
                // characters of the result are compared with the requested year.
                return TreasurySqlGraph.ReadRows(c,null,cfg.Table,"SUBSTRING(dbo.DateMDToSHD2(["+TreasurySqlGraph.Escape(cfg.DateColumn)+"]),1,4)=@Y",TreasurySqlGraph.MakeParameter("@Y",year.ToString(CultureInfo.InvariantCulture)));
            }
            return TreasurySqlGraph.ReadRows(c,null,cfg.Table,string.Empty,null);
        }

        /// <summary>
        /// Copies a receipt's children after its master: item rows, then other-cost rows when both
        /// databases have that table, then the asset rows created by the receipt together with
        /// their order-item relations.
        /// </summary>
        private void CopyReceiptOperation(SqlConnection source,SqlConnection destination,SqlTransaction tx,FixedAssetOperationItem item,int destinationYear,int companyId,Guid? globalCompanyId,HashSet<string> guard,FixedAssetOperationTransferResult result)
        {
            var details=TreasurySqlGraph.ReadRows(source,null,"ReceiptAssetsItem","GReceiptAssetsID=@Id",TreasurySqlGraph.MakeParameter("@Id",item.OperationId));
            // Each item row's references are ensured before the row. Only inserts (action 1)
            // increase the detail count.
            foreach(DataRow row in details.Rows){EnsureFixedAssetDependencies(source,destination,tx,row,companyId,globalCompanyId,guard,item);var a=TreasurySqlGraph.UpsertRow(source,destination,tx,"ReceiptAssetsItem",row,companyId,globalCompanyId,null,guard,false);if(a==1)result.InsertedDetailRowCount++;}
            // The other-cost parent column is queried under its spelling GRecieptAssetsId, which
            // differs from the receipt's GReceiptAssetsID.
            if(TreasurySqlGraph.TableExists(source,null,"OtherCostAssets") && TreasurySqlGraph.TableExists(destination,tx,"OtherCostAssets")){var otherRows=TreasurySqlGraph.ReadRows(source,null,"OtherCostAssets","GRecieptAssetsId=@Id",TreasurySqlGraph.MakeParameter("@Id",item.OperationId));foreach(DataRow row in otherRows.Rows){EnsureFixedAssetDependencies(source,destination,tx,row,companyId,globalCompanyId,guard,item);var a=TreasurySqlGraph.UpsertRow(source,destination,tx,"OtherCostAssets",row,companyId,globalCompanyId,null,guard,false);if(a==1)result.InsertedDetailRowCount++;}}
            if(TreasurySqlGraph.TableExists(source,null,"ChattelsInfo") && TreasurySqlGraph.TableExists(destination,tx,"ChattelsInfo") && TreasurySqlGraph.ColumnExists(source,null,"ChattelsInfo","GReceiptAssetsID")){
                var assets=TreasurySqlGraph.ReadRows(source,null,"ChattelsInfo","GReceiptAssetsID=@Id",TreasurySqlGraph.MakeParameter("@Id",item.OperationId));
                // GReceiptAssetsID is forced to the receipt's GUID, which is already in the
                // destination at this point. Relation rows found for each asset add to
                // DependencyInsertedCount.
                foreach(DataRow row in assets.Rows){EnsureFixedAssetDependencies(source,destination,tx,row,companyId,globalCompanyId,guard,item);var overrides=new Dictionary<string,object>(StringComparer.OrdinalIgnoreCase){{"GReceiptAssetsID",item.OperationId}};var a=TreasurySqlGraph.UpsertRow(source,destination,tx,"ChattelsInfo",row,companyId,globalCompanyId,overrides,guard,false);if(a==1)result.InsertedAssetRowCount++;var assetId=TreasurySqlGraph.GetGuid(row,"GChattelsID");result.DependencyInsertedCount += CopyAssetRelations(source,destination,tx,assetId,companyId,globalCompanyId,guard);}
            }
        }
        /// <summary>
        /// Exit details always name an asset. The asset is ensured before the detail row, with
        /// false, so its receipt link may be cleared if that receipt is absent.
        /// </summary>
        private void CopyExitOperation(SqlConnection source,SqlConnection destination,SqlTransaction tx,FixedAssetOperationItem item,int companyId,Guid? globalCompanyId,HashSet<string> guard,FixedAssetOperationTransferResult result)
        {
            var details=TreasurySqlGraph.ReadRows(source,null,"AssetsExitFromOrganDetail","GAssetsExitFromOrganID=@Id",TreasurySqlGraph.MakeParameter("@Id",item.OperationId));
            foreach(DataRow row in details.Rows){
                // A detail row without an asset throws, and the caller then rolls back this
                // operation's transaction.
                var assetId=TreasurySqlGraph.GetGuid(row,"GChattelsID"); if(assetId==Guid.Empty) throw new InvalidOperationException("یک ردیف خروج اموال بدون GChattelsID پیدا شد. عملیات Rollback شد.");
                EnsureChattelsInfo(source,destination,tx,assetId,companyId,globalCompanyId,guard,false);
                var a=TreasurySqlGraph.UpsertRow(source,destination,tx,"AssetsExitFromOrganDetail",row,companyId,globalCompanyId,null,guard,false);if(a==1)result.InsertedDetailRowCount++;
            }
        }
        /// <summary>
        /// For kinds other than receipt and exit, either copies the configured detail rows or, when
        /// there is no detail table (BasicRepair), ensures the single asset named on the master
        /// row.
        /// </summary>
        private void CopyGenericFixedAssetOperation(SqlConnection source,SqlConnection destination,SqlTransaction tx,FixedAssetOperationItem item,int companyId,Guid? globalCompanyId,HashSet<string> guard,FixedAssetOperationTransferResult result)
        {
            var cfg=GetOperationConfig(item.Kind);
            if(!string.IsNullOrWhiteSpace(cfg.DetailTable)){
                var dt=TreasurySqlGraph.ReadRows(source,null,cfg.DetailTable,"["+TreasurySqlGraph.Escape(cfg.DetailParentColumn)+"]=@Id",TreasurySqlGraph.MakeParameter("@Id",item.OperationId));
                // For each detail row the asset is ensured first, then the row's other references,
                // then the row itself, then the asset's order-item relations.
                foreach(DataRow row in dt.Rows){var assetId=TreasurySqlGraph.GetGuid(row,"GChattelsID");if(assetId!=Guid.Empty)EnsureChattelsInfo(source,destination,tx,assetId,companyId,globalCompanyId,guard,false);EnsureFixedAssetDependencies(source,destination,tx,row,companyId,globalCompanyId,guard,item);var a=TreasurySqlGraph.UpsertRow(source,destination,tx,cfg.DetailTable,row,companyId,globalCompanyId,null,guard,false);if(a==1)result.InsertedDetailRowCount++;if(assetId!=Guid.Empty)result.DependencyInsertedCount += CopyAssetRelations(source,destination,tx,assetId,companyId,globalCompanyId,guard);}    
            }else{
                // The master is read again from the source because this method receives only the
                // comparison item.
                var master=TreasurySqlGraph.ReadSingle(source,null,cfg.Table,cfg.IdColumn,item.OperationId);
                var assetId=TreasurySqlGraph.GetGuid(master,"GChattelsID");
                if(assetId!=Guid.Empty){EnsureChattelsInfo(source,destination,tx,assetId,companyId,globalCompanyId,guard,false);result.DependencyInsertedCount += CopyAssetRelations(source,destination,tx,assetId,companyId,globalCompanyId,guard);}
            }
        }

        /// <summary>
        /// Walks known reference columns on a row and ensures each referenced row exists in the
        /// destination. Kinds come first, then simple lookups, accounting codes, sub-details, cost
        /// centres and the asset itself; for receipts, external references are then required. A
        /// null row does nothing.
        /// </summary>
        private void EnsureFixedAssetDependencies(SqlConnection source,SqlConnection destination,SqlTransaction tx,DataRow row,int companyId,Guid? globalCompanyId,HashSet<string> guard,FixedAssetOperationItem currentOperation)
        {
            if(row==null) return;
            var kindId=TreasurySqlGraph.GetGuid(row,"GChattelsKindID"); if(kindId!=Guid.Empty) EnsureChattelsKind(source,destination,tx,kindId,companyId,globalCompanyId,guard);
            // The parent kind is ensured separately as well, in case the row names it directly.
            var parentKindId=TreasurySqlGraph.GetGuid(row,"GChattelsKindParentID"); if(parentKindId!=Guid.Empty) EnsureChattelsKind(source,destination,tx,parentKindId,companyId,globalCompanyId,guard);
            EnsureGuidFromRow(source,destination,tx,row,"GDivisionID","AssetsDivision","GAssetsDivisionID",companyId,globalCompanyId,guard);
            EnsureGuidFromRow(source,destination,tx,row,"GCreatTypeID","ChattelsCreatType","GCreatTypeID",companyId,globalCompanyId,guard);
            EnsureGuidFromRow(source,destination,tx,row,"GKalaID","tblKala","GKalaID",companyId,globalCompanyId,guard);
            EnsureGuidFromRow(source,destination,tx,row,"GInvID","tblInv","GInvID",companyId,globalCompanyId,guard);
            // Both spellings, GInvID and GInvId, are tried against tblInv.GInvID.
            EnsureGuidFromRow(source,destination,tx,row,"GInvId","tblInv","GInvID",companyId,globalCompanyId,guard);
            EnsureGuidFromRow(source,destination,tx,row,"GBranchID","Branches","GBranchID",companyId,globalCompanyId,guard);
            EnsureGuidFromRow(source,destination,tx,row,"GProjectId","ProjectInfo","GProjectInfoID",companyId,globalCompanyId,guard);
            EnsureGuidFromRow(source,destination,tx,row,"GstID","Structures","GstID",companyId,globalCompanyId,guard);
            EnsureGuidFromRow(source,destination,tx,row,"GTostID","Structures","GstID",companyId,globalCompanyId,guard);
            EnsureGuidFromRow(source,destination,tx,row,"GExitOfOrganizationID","ExitOfOrganization","GExitOfOrganizationID",companyId,globalCompanyId,guard);
            EnsureGuidFromRow(source,destination,tx,row,"GOtherCostStockTypeID","OtherCostStockType","GOtherCostStockTypeID",companyId,globalCompanyId,guard);
            EnsureGuidFromRow(source,destination,tx,row,"GCurrencyTypeID","CurrencyType","GCurrencyTypeID",companyId,globalCompanyId,guard);
            EnsureGuidFromRow(source,destination,tx,row,"GKalaSecUnitID","tblSecondaryUnits","GKalaSecUnitID",companyId,globalCompanyId,guard);
            // Every coding column below is resolved against tblCoding.GAccID, whatever the row
            // column is called.
            EnsureCodingFromRow(source,destination,tx,row,"GMoinId",companyId,globalCompanyId,guard);
            EnsureCodingFromRow(source,destination,tx,row,"GAccId",companyId,globalCompanyId,guard);
            EnsureCodingFromRow(source,destination,tx,row,"GAccID",companyId,globalCompanyId,guard);
            EnsureCodingFromRow(source,destination,tx,row,"GAccIDCB",companyId,globalCompanyId,guard);
            EnsureCodingFromRow(source,destination,tx,row,"GPishPardakhtAccId",companyId,globalCompanyId,guard);
            // GCustID and GSubDetailId both point at sub-detail groups and are resolved through
            // tblSubDetailGroup.
            EnsureSubDetailFromRow(source,destination,tx,row,"GCustID",companyId,globalCompanyId,guard);
            EnsureSubDetailFromRow(source,destination,tx,row,"GSubDetailId",companyId,globalCompanyId,guard);
            EnsureCenterBaseFromRow(source,destination,tx,row,"GcbID",companyId,globalCompanyId,guard);
            EnsureCenterBaseFromRow(source,destination,tx,row,"GTocbID",companyId,globalCompanyId,guard);
            // A ChattelsInfo row is never asked to ensure itself. For receipt operations, true
            // keeps the asset's receipt link intact.
            var chattelsId=TreasurySqlGraph.GetGuid(row,"GChattelsID"); if(chattelsId!=Guid.Empty && !string.Equals(row.Table.TableName,"ChattelsInfo",StringComparison.OrdinalIgnoreCase)) EnsureChattelsInfo(source,destination,tx,chattelsId,companyId,globalCompanyId,guard,currentOperation!=null&&currentOperation.Kind==FixedAssetOperationKind.Receipt);
            // Payment and BillStock rows are never copied here, only required. A receipt whose
            // linked payment or BillStock is missing in the destination throws, and the whole
            // receipt rolls back.
            if(currentOperation!=null && currentOperation.Kind==FixedAssetOperationKind.Receipt){
                var pardakht=TreasurySqlGraph.GetGuid(row,"GPardakhtID"); RequireExternalReference(destination,tx,"tblPardakht",new[]{"GPardakhtID"},pardakht,"پرداخت مرتبط با رسید اموال");
                var billStock=TreasurySqlGraph.GetGuid(row,"GBillStockID"); RequireExternalReference(destination,tx,"BillStock",new[]{"GBillStockID"},billStock,"سند/عملیات BillStock مرتبط با رسید اموال");
            }
        }
        /// <summary>
        /// Copies one asset row and its relations only if the destination lacks it. The asset's own
        /// references are ensured first, with no current operation, so the receipt checks do not
        /// run for it.
        /// </summary>
        private void EnsureChattelsInfo(SqlConnection source,SqlConnection destination,SqlTransaction tx,Guid assetId,int companyId,Guid? globalCompanyId,HashSet<string> guard,bool receiptIsBeingCopied)
        {
            if(assetId==Guid.Empty || TreasurySqlGraph.Exists(destination,tx,"ChattelsInfo","GChattelsID",assetId)) return;
            var row=TreasurySqlGraph.ReadSingle(source,null,"ChattelsInfo","GChattelsID",assetId);
            // An asset referenced by a copied row but missing in the source is fatal for the
            // current transaction.
            if(row==null) throw new InvalidOperationException("اطلاعات مال با GChattelsID="+assetId+" در مبدأ پیدا نشد.");
            EnsureFixedAssetDependencies(source,destination,tx,row,companyId,globalCompanyId,guard,null);
            var overrides=BuildChattelsSafeOverrides(destination,tx,row);
            // When a receipt is being copied its master is already in the destination, so the
            // receipt reference is kept instead of being nulled.
            if(receiptIsBeingCopied) overrides.Remove("GReceiptAssetsID");
            TreasurySqlGraph.UpsertRow(source,destination,tx,"ChattelsInfo",row,companyId,globalCompanyId,overrides,guard,false);
            CopyAssetRelations(source,destination,tx,assetId,companyId,globalCompanyId,guard);
        }
        /// <summary>
        /// Produces an override map that clears GReceiptAssetsID only when that receipt is missing
        /// from a destination that has a ReceiptAssets table. If the table is missing or the id is
        /// empty, the map stays empty.
        /// </summary>
        private static Dictionary<string,object> BuildChattelsSafeOverrides(SqlConnection destination,SqlTransaction tx,DataRow row)
        {
            var o=new Dictionary<string,object>(StringComparer.OrdinalIgnoreCase);
            var rid=TreasurySqlGraph.GetGuid(row,"GReceiptAssetsID");
            if(rid!=Guid.Empty && TreasurySqlGraph.TableExists(destination,tx,"ReceiptAssets") && !TreasurySqlGraph.Exists(destination,tx,"ReceiptAssets","GReceiptAssetsID",rid)) o["GReceiptAssetsID"]=DBNull.Value;
            return o;
        }

        /// <summary>
        /// Runs every lookup sync in a fixed order and returns the total. ChattelsCreatType is
        /// matched by GUID through UpsertRow; the others are matched by their code column.
        /// </summary>
        private int SyncAssetLookups(SqlConnection source,SqlConnection destination,SqlTransaction tx,int companyId,Guid? globalCompanyId,HashSet<string> guard)
        {
            int inserted=0;
            inserted += CopyAllGuidRows(source,destination,tx,"ChattelsCreatType",companyId,globalCompanyId,guard);
            inserted += SyncSimpleLookup(source,destination,tx,"AssetAccKind","AssetAccKindCode");
            inserted += SyncSimpleLookup(source,destination,tx,"AssetIntroType","AssetIntroTypeCode");
            inserted += SyncSimpleLookup(source,destination,tx,"DemolType","DemolTypeCode");
            inserted += SyncSimpleLookup(source,destination,tx,"ChattelsTransferable","TransferableCode");
            return inserted;
        }
        /// <summary>
        /// Upserts every source row into the destination by a business key column instead of a
        /// GUID, using plain UPDATE or INSERT statements. It does nothing when the table or the key
        /// column is missing on either side.
        /// </summary>
        private static int SyncSimpleLookup(SqlConnection source,SqlConnection destination,SqlTransaction tx,string table,string keyColumn)
        {
            if(!TreasurySqlGraph.TableExists(source,null,table) || !TreasurySqlGraph.TableExists(destination,tx,table) || !TreasurySqlGraph.ColumnExists(source,null,table,keyColumn) || !TreasurySqlGraph.ColumnExists(destination,tx,table,keyColumn)) return 0;
            // Identity, computed, generated and timestamp columns are left out of the destination
            // column list, because SQL Server rejects writes to them.
            var rows=TreasurySqlGraph.ReadRows(source,null,table,string.Empty,null); var cols=TreasurySqlGraph.ReadColumns(destination,tx,table).Where(x=>!x.IsIdentity && !x.IsComputed && !x.IsGenerated && !x.IsTimestamp).ToList(); int count=0;
            foreach(DataRow row in rows.Rows){
                // Rows whose key is missing or NULL cannot be matched and are skipped.
                var keyView=TreasurySqlGraph.FindColumn(row.Table.Columns,keyColumn); if(keyView==null || row[keyView]==DBNull.Value) continue;
                var key=row[keyView];
                // The existence check runs inside the transaction, so rows inserted earlier in it
                // are seen.
                bool exists; using(var check=destination.CreateCommand()){check.Transaction=tx;check.CommandText="SELECT CASE WHEN EXISTS(SELECT 1 FROM dbo.["+TreasurySqlGraph.Escape(table)+"] WHERE ["+TreasurySqlGraph.Escape(keyColumn)+"]=@K) THEN 1 ELSE 0 END";check.Parameters.Add(TreasurySqlGraph.MakeParameter("@K",key));exists=Convert.ToInt32(check.ExecuteScalar(),CultureInfo.InvariantCulture)==1;}
                using(var cmd=destination.CreateCommand()){
                    cmd.Transaction=tx;int p=0;
                    if(exists){
                        // An update sets every writable non-key column that the source row also
                        // has. If there are none, the row is skipped without being counted.
                        var assigns=new List<string>();foreach(var col in cols.Where(x=>!string.Equals(x.Name,keyColumn,StringComparison.OrdinalIgnoreCase))){var dc=TreasurySqlGraph.FindColumn(row.Table.Columns,col.Name);if(dc==null)continue;var par="@p"+(p++);assigns.Add("["+TreasurySqlGraph.Escape(col.Name)+"]="+par);cmd.Parameters.Add(TreasurySqlGraph.MakeParameter(par,row[dc]));}if(assigns.Count==0)continue;
                        cmd.CommandText="UPDATE dbo.["+TreasurySqlGraph.Escape(table)+"] SET "+string.Join(",",assigns)+" WHERE ["+TreasurySqlGraph.Escape(keyColumn)+"]=@K";cmd.Parameters.Add(TreasurySqlGraph.MakeParameter("@K",key));cmd.ExecuteNonQuery();
                    }else{
                        // Parameters are numbered in one sequence per command, so @p0, @p1 and so
                        // on line up with the collected column names.
                        var names=new List<string>();var pars=new List<string>();foreach(var col in cols){var dc=TreasurySqlGraph.FindColumn(row.Table.Columns,col.Name);if(dc==null)continue;var par="@p"+(p++);names.Add("["+TreasurySqlGraph.Escape(col.Name)+"]");pars.Add(par);cmd.Parameters.Add(TreasurySqlGraph.MakeParameter(par,row[dc]));}if(names.Count==0)continue;
                        cmd.CommandText="INSERT INTO dbo.["+TreasurySqlGraph.Escape(table)+"] ("+string.Join(",",names)+") VALUES ("+string.Join(",",pars)+")";cmd.ExecuteNonQuery();
                    }
                    // Both updates and inserts are counted. For example, 3 source rows where 2
                    // already exist return 3.
                    count++;
                }
            }
            return count;
        }
        /// <summary>
        /// Upserts every source row of a GUID-keyed table and counts each non-zero result, so
        /// updates and inserts both add to the total.
        /// </summary>
        private static int CopyAllGuidRows(SqlConnection source,SqlConnection destination,SqlTransaction tx,string table,int companyId,Guid? globalCompanyId,HashSet<string> guard)
        {
            if(!TreasurySqlGraph.TableExists(source,null,table) || !TreasurySqlGraph.TableExists(destination,tx,table)) return 0;
            var rows=TreasurySqlGraph.ReadRows(source,null,table,string.Empty,null); int count=0; foreach(DataRow row in rows.Rows){var a=TreasurySqlGraph.UpsertRow(source,destination,tx,table,row,companyId,globalCompanyId,null,guard,true);if(a!=0)count++;}
            return count;
        }
        /// <summary>
        /// Copies a kind into the destination parent-first, so the parent exists before the child.
        /// The guard key stops the recursion when a kind chain loops back on itself.
        /// </summary>
        private static void EnsureChattelsKind(SqlConnection source,SqlConnection destination,SqlTransaction tx,Guid kindId,int companyId,Guid? globalCompanyId,HashSet<string> guard)
        {
            if(kindId==Guid.Empty || !TreasurySqlGraph.TableExists(source,null,"ChattelsKind") || !TreasurySqlGraph.TableExists(destination,tx,"ChattelsKind")) return;
            if(TreasurySqlGraph.Exists(destination,tx,"ChattelsKind","GChattelsKindID",kindId)) return;
            // If the guard already holds this kind, a call higher in the recursion is copying it,
            // so this call returns.
            var guardKey="FIXEDASSET-KIND:"+kindId.ToString("D"); if(guard!=null && !guard.Add(guardKey)) return;
            // A missing source kind throws. A self-parent is excluded before recursing. The kind's
            // AssetCodingSanad rows are copied after it.
            try{var row=TreasurySqlGraph.ReadSingle(source,null,"ChattelsKind","GChattelsKindID",kindId);if(row==null)throw new InvalidOperationException("نوع مال با GChattelsKindID="+kindId+" در مبدأ پیدا نشد.");var parent=TreasurySqlGraph.GetGuid(row,"GChattelsKindParentID");if(parent!=Guid.Empty && parent!=kindId) EnsureChattelsKind(source,destination,tx,parent,companyId,globalCompanyId,guard);TreasurySqlGraph.UpsertRow(source,destination,tx,"ChattelsKind",row,companyId,globalCompanyId,null,guard,false);CopyByGuid(source,destination,tx,"AssetCodingSanad","GKindId",kindId,companyId,globalCompanyId,guard,true);}
            finally{if(guard!=null)guard.Remove(guardKey);}
        }
        /// <summary>
        /// Copies the division's links to goods after ensuring each linked tblKala row. Returns
        /// only the number of inserts, and returns 0 if either side lacks the table or the division
        /// column.
        /// </summary>
        private static int CopyAssetsDivisionRelations(SqlConnection source,SqlConnection destination,SqlTransaction tx,Guid divisionId,int companyId,Guid? globalCompanyId,HashSet<string> guard)
        {
            if(divisionId==Guid.Empty || !TreasurySqlGraph.TableExists(source,null,"AssetsDivisionToKala") || !TreasurySqlGraph.TableExists(destination,tx,"AssetsDivisionToKala") || !TreasurySqlGraph.ColumnExists(source,null,"AssetsDivisionToKala","GAssetsDivisionID") || !TreasurySqlGraph.ColumnExists(destination,tx,"AssetsDivisionToKala","GAssetsDivisionID")) return 0;
            var rows=TreasurySqlGraph.ReadRows(source,null,"AssetsDivisionToKala","GAssetsDivisionID=@Id",TreasurySqlGraph.MakeParameter("@Id",divisionId));int count=0;foreach(DataRow row in rows.Rows){EnsureGuidFromRow(source,destination,tx,row,"GKalaID","tblKala","GKalaID",companyId,globalCompanyId,guard);var a=TreasurySqlGraph.UpsertRow(source,destination,tx,"AssetsDivisionToKala",row,companyId,globalCompanyId,null,guard,false);if(a==1)count++;}return count;
        }
        /// <summary>
        /// Copies an asset's order-item relation rows. A relation is skipped when the destination
        /// has tblOrderStockItems but lacks the referenced item; it is copied anyway when that
        /// table or column is absent there.
        /// </summary>
        private static int CopyAssetRelations(SqlConnection source,SqlConnection destination,SqlTransaction tx,Guid assetId,int companyId,Guid? globalCompanyId,HashSet<string> guard)
        {
            if(assetId==Guid.Empty || !TreasurySqlGraph.TableExists(source,null,"Relation_orderStockItem_ChattelsInfo") || !TreasurySqlGraph.TableExists(destination,tx,"Relation_orderStockItem_ChattelsInfo") || !TreasurySqlGraph.ColumnExists(source,null,"Relation_orderStockItem_ChattelsInfo","GChattelsID")) return 0;
            var rows=TreasurySqlGraph.ReadRows(source,null,"Relation_orderStockItem_ChattelsInfo","GChattelsID=@Id",TreasurySqlGraph.MakeParameter("@Id",assetId));int count=0;
            foreach(DataRow row in rows.Rows){
                var itemId=TreasurySqlGraph.GetGuid(row,"GOrderStockItemsID");
                if(itemId!=Guid.Empty && TreasurySqlGraph.TableExists(destination,tx,"tblOrderStockItems") && TreasurySqlGraph.ColumnExists(destination,tx,"tblOrderStockItems","GOrderStockItemsID") && !TreasurySqlGraph.Exists(destination,tx,"tblOrderStockItems","GOrderStockItemsID",itemId)) continue;
                var a=TreasurySqlGraph.UpsertRow(source,destination,tx,"Relation_orderStockItem_ChattelsInfo",row,companyId,globalCompanyId,null,guard,false);if(a==1)count++;
            }
            return count;
        }
        /// <summary>
        /// Copies one accounting document header and its rows if the destination lacks it. A source
        /// document that cannot be found is skipped silently, not treated as an error.
        /// </summary>
        private static void CopyAccountingDocument(SqlConnection source,SqlConnection destination,SqlTransaction tx,Guid sanadId,int destinationYear,int companyId,Guid? globalCompanyId,HashSet<string> guard,FixedAssetOperationTransferResult result)
        {
            if(sanadId==Guid.Empty || !TreasurySqlGraph.TableExists(source,null,"tblSanad") || !TreasurySqlGraph.TableExists(destination,tx,"tblSanad")) return;
            if(TreasurySqlGraph.Exists(destination,tx,"tblSanad","GSanadID",sanadId)) return;
            var row=TreasurySqlGraph.ReadSingle(source,null,"tblSanad","GSanadID",sanadId);if(row==null)return;
            var overrides=new Dictionary<string,object>(StringComparer.OrdinalIgnoreCase);
            // The document is moved into the destination year when the destination table has a
            // FinancialYear column.
            if(TreasurySqlGraph.ColumnExists(destination,tx,"tblSanad","FinancialYear")) overrides["FinancialYear"]=destinationYear;
            var sanadNoCol=TreasurySqlGraph.FindFirstExistingColumn(destination,tx,"tblSanad","SanadNo");var mosCol=TreasurySqlGraph.FindFirstExistingColumn(destination,tx,"tblSanad","SanadMosalsal","MosalsalNo");
            // The document number is renumbered within the destination year and keeps the source's
            // zero padding, for example source "0042" with next 7 gives "0007".
            if(!string.IsNullOrWhiteSpace(sanadNoCol))overrides[sanadNoCol]=FormatNumberLike(TreasurySqlGraph.GetString(row,sanadNoCol),GetNextNumeric(destination,tx,"tblSanad",sanadNoCol,"FinancialYear",destinationYear));
            // The serial number is copied unchanged from the source. A destination serial column
            // with no matching source column throws.
            if(!string.IsNullOrWhiteSpace(mosCol)){var col=TreasurySqlGraph.FindColumn(row.Table.Columns,"SanadMosalsal") ?? TreasurySqlGraph.FindColumn(row.Table.Columns,"MosalsalNo");if(col==null)throw new InvalidOperationException("ستون SanadMosalsal/MosalsalNo در tblSanad مبدأ پیدا نشد.");overrides[mosCol]=row[col];}
            TreasurySqlGraph.UpsertRow(source,destination,tx,"tblSanad",row,companyId,globalCompanyId,overrides,guard,false);result.InsertedAccountingDocumentCount++;
            // Detail rows are inserted without updates, and the number copied is added to the
            // result.
            result.InsertedAccountingDetailRowCount += CopyByGuid(source,destination,tx,"tblSanadrad","GSanadID",sanadId,companyId,globalCompanyId,guard,false);
        }
        /// <summary>
        /// Builds the year and number overrides for an operation master. Each is set only when the
        /// configured column exists in the destination table.
        /// </summary>
        private static Dictionary<string,object> BuildOperationOverrides(SqlConnection destination,SqlTransaction tx,FixedAssetOperationItem item,DataRow master,int destinationYear)
        {
            var o=new Dictionary<string,object>(StringComparer.OrdinalIgnoreCase);var cfg=GetOperationConfig(item.Kind);
            if(!string.IsNullOrWhiteSpace(cfg.YearColumn) && TreasurySqlGraph.ColumnExists(destination,tx,item.MasterTable,cfg.YearColumn)) o[cfg.YearColumn]=string.Equals(cfg.YearColumn,"DemolYear",StringComparison.OrdinalIgnoreCase)?destinationYear.ToString(CultureInfo.InvariantCulture):(object)destinationYear;
            // For example, source number "015" with destination numbers 1 to 20 in that year gives
            // "021".
            if(!string.IsNullOrWhiteSpace(cfg.NumberColumn) && TreasurySqlGraph.ColumnExists(destination,tx,item.MasterTable,cfg.NumberColumn)) o[cfg.NumberColumn]=FormatNumberLike(TreasurySqlGraph.GetString(master,cfg.NumberColumn),GetNextNumeric(destination,tx,item.MasterTable,cfg.NumberColumn,cfg.YearColumn,destinationYear));
            return o;
        }
        /// <summary>
        /// Returns one more than the largest integer value in the column, limited to the year when
        /// that column exists. Non-numeric and NULL values are ignored, so an empty table or
        /// all-text values give 1.
        /// </summary>
        private static long GetNextNumeric(SqlConnection c,SqlTransaction tx,string table,string column,string yearColumn,int year)
        {
            // DemolYear is bound as NVarChar with the year as text and other year columns as Int,
            // matching how the rows were filtered when read.
            long max=0; using(var cmd=c.CreateCommand()){cmd.Transaction=tx;bool yearCol=!string.IsNullOrWhiteSpace(yearColumn)&&TreasurySqlGraph.ColumnExists(c,tx,table,yearColumn);cmd.CommandText="SELECT ["+TreasurySqlGraph.Escape(column)+"] FROM dbo.["+TreasurySqlGraph.Escape(table)+"]"+(yearCol?" WHERE ["+TreasurySqlGraph.Escape(yearColumn)+"]=@Y":string.Empty);if(yearCol){var p=cmd.Parameters.Add("@Y",string.Equals(yearColumn,"DemolYear",StringComparison.OrdinalIgnoreCase)?SqlDbType.NVarChar:SqlDbType.Int);p.Value=string.Equals(yearColumn,"DemolYear",StringComparison.OrdinalIgnoreCase)?year.ToString(CultureInfo.InvariantCulture):(object)year;}using(var rd=cmd.ExecuteReader())while(rd.Read()){long val; if(!rd.IsDBNull(0) && long.TryParse(Convert.ToString(rd.GetValue(0),CultureInfo.InvariantCulture).Trim(),NumberStyles.Integer,CultureInfo.InvariantCulture,out val) && val>max)max=val;}}
            return max+1;
        }
        /// <summary>
        /// Pads the new number with zeros to the source width only when the source is all digits
        /// and longer. So "0007" with 13 gives "0013", while "7" or "A7" with 13 give 13 unpadded.
        /// </summary>
        private static object FormatNumberLike(string source,long number){string s=(source??string.Empty).Trim();int width=s.Length;string n=number.ToString(CultureInfo.InvariantCulture);return width>n.Length && s.All(char.IsDigit)?n.PadLeft(width,'0'):(object)n;}
        /// <summary>
        /// Finds the earliest document, by SanadID, whose GOperID names the operation. Returns
        /// Guid.Empty when the table, the column or any match is missing.
        /// </summary>
        private static Guid FindAccountingDocumentId(SqlConnection c,Guid operationId)
        {
            if(operationId==Guid.Empty||!TreasurySqlGraph.TableExists(c,null,"tblSanad")||!TreasurySqlGraph.ColumnExists(c,null,"tblSanad","GOperID"))return Guid.Empty;
            using(var cmd=c.CreateCommand()){cmd.CommandText="SELECT TOP 1 GSanadID FROM dbo.tblSanad WHERE GOperID=@Id ORDER BY SanadID";cmd.Parameters.Add("@Id",SqlDbType.UniqueIdentifier).Value=operationId;object v=cmd.ExecuteScalar();Guid g;return v!=null&&v!=DBNull.Value&&Guid.TryParse(Convert.ToString(v,CultureInfo.InvariantCulture),out g)?g:Guid.Empty;}
        }
        /// <summary>
        /// Copies all rows where one GUID column equals the id, returning the count from CopyRows.
        /// Returns 0 when the id is empty or the table or column is missing on either side.
        /// </summary>
        private static int CopyByGuid(SqlConnection source,SqlConnection destination,SqlTransaction tx,string table,string column,Guid id,int companyId,Guid? globalCompanyId,HashSet<string> guard,bool allowUpdate)
        {
            if(id==Guid.Empty || !TreasurySqlGraph.TableExists(source,null,table) || !TreasurySqlGraph.TableExists(destination,tx,table) || !TreasurySqlGraph.ColumnExists(source,null,table,column) || !TreasurySqlGraph.ColumnExists(destination,tx,table,column)) return 0;
            return TreasurySqlGraph.CopyRows(source,destination,tx,table,"["+TreasurySqlGraph.Escape(column)+"]=@Id",TreasurySqlGraph.MakeParameter("@Id",id),companyId,globalCompanyId,null,guard,allowUpdate);
        }
        /// <summary>
        /// Reads a GUID from the named row column and ensures that row in the lookup table. An
        /// empty or missing value does nothing.
        /// </summary>
        private static void EnsureGuidFromRow(SqlConnection source,SqlConnection destination,SqlTransaction tx,DataRow row,string rowColumn,string table,string key,int companyId,Guid? globalCompanyId,HashSet<string> guard){var id=TreasurySqlGraph.GetGuid(row,rowColumn);if(id==Guid.Empty)return;EnsureGuid(source,destination,tx,table,key,id,companyId,globalCompanyId,guard);}
        /// <summary>
        /// Copies a single row by key only when both databases have the table and key column and
        /// the destination lacks the row. A source row that is missing is skipped silently.
        /// </summary>
        private static void EnsureGuid(SqlConnection source,SqlConnection destination,SqlTransaction tx,string table,string key,Guid id,int companyId,Guid? globalCompanyId,HashSet<string> guard){if(id==Guid.Empty||!TreasurySqlGraph.TableExists(source,null,table)||!TreasurySqlGraph.TableExists(destination,tx,table)||!TreasurySqlGraph.ColumnExists(source,null,table,key)||!TreasurySqlGraph.ColumnExists(destination,tx,table,key))return;if(TreasurySqlGraph.Exists(destination,tx,table,key,id))return;var row=TreasurySqlGraph.ReadSingle(source,null,table,key,id);if(row!=null)TreasurySqlGraph.UpsertRow(source,destination,tx,table,row,companyId,globalCompanyId,null,guard,false);}
        private static void EnsureCodingFromRow(SqlConnection source,SqlConnection destination,SqlTransaction tx,DataRow row,string rowColumn,int companyId,Guid? globalCompanyId,HashSet<string> guard){var id=TreasurySqlGraph.GetGuid(row,rowColumn);if(id!=Guid.Empty)EnsureGuid(source,destination,tx,"tblCoding","GAccID",id,companyId,globalCompanyId,guard);}
        /// <summary>
        /// Ensures a sub-detail in three layers: its detail group, then the sub-detail itself, then
        /// the concrete row chosen by GroupTypeCode. Nothing is copied when the source has no such
        /// sub-detail.
        /// </summary>
        private static void EnsureSubDetailFromRow(SqlConnection source,SqlConnection destination,SqlTransaction tx,DataRow row,string rowColumn,int companyId,Guid? globalCompanyId,HashSet<string> guard)
        {
            var id=TreasurySqlGraph.GetGuid(row,rowColumn);if(id==Guid.Empty)return;
            if(!TreasurySqlGraph.TableExists(source,null,"tblSubDetailGroup") || !TreasurySqlGraph.ColumnExists(source,null,"tblSubDetailGroup","GSubDetailID"))return;
            var sub=TreasurySqlGraph.ReadSingle(source,null,"tblSubDetailGroup","GSubDetailID",id);if(sub==null)return;
            var detail=TreasurySqlGraph.GetGuid(sub,"GDetailID");if(detail!=Guid.Empty)EnsureGuid(source,destination,tx,"tblDetailGroup","GDetailID",detail,companyId,globalCompanyId,guard);
            EnsureGuid(source,destination,tx,"tblSubDetailGroup","GSubDetailID",id,companyId,globalCompanyId,guard);
            // A missing or unparsable GroupTypeCode leaves type at 0, which maps to no concrete
            // table.
            int type=0;var typeCol=TreasurySqlGraph.FindColumn(sub.Table.Columns,"GroupTypeCode");if(typeCol!=null&&sub[typeCol]!=DBNull.Value)int.TryParse(Convert.ToString(sub[typeCol],CultureInfo.InvariantCulture),out type);
            // Codes 1, 2, 3, 6 and 7 each name a concrete table. Any other code copies only the
            // group rows.
            string concrete=type==1?"tblCustomer":type==2?"tblEmploy":type==3?"tblCenterBase":type==6?"ProjectInfo":type==7?"Vizitor":string.Empty;
                        // The concrete row is upserted without a prior existence check, so an
                        // existing row goes through UpsertRow with false.
                        if(!string.IsNullOrWhiteSpace(concrete) && TreasurySqlGraph.TableExists(source,null,concrete) && TreasurySqlGraph.TableExists(destination,tx,concrete) && TreasurySqlGraph.ColumnExists(source,null,concrete,"GSubDetailID") && TreasurySqlGraph.ColumnExists(destination,tx,concrete,"GSubDetailID")){var crow=TreasurySqlGraph.ReadSingle(source,null,concrete,"GSubDetailID",id);if(crow!=null)TreasurySqlGraph.UpsertRow(source,destination,tx,concrete,crow,companyId,globalCompanyId,null,guard,false);}
        }
        /// <summary>
        /// Probes each table and key pair in the listed order and ensures the first one where the
        /// source holds this id. Later pairs are never tried, even if they would also match.
        /// </summary>
        private static void EnsureCenterBaseFromRow(SqlConnection source,SqlConnection destination,SqlTransaction tx,DataRow row,string rowColumn,int companyId,Guid? globalCompanyId,HashSet<string> guard)
        {
            var id=TreasurySqlGraph.GetGuid(row,rowColumn);if(id==Guid.Empty)return;
            var tables=new[]{"tblSubDetailGroup","tblCenterBase","CenterBase"};var keys=new[]{"GSubDetailID","GcbID","GCenterBaseID","GID"};
            foreach(var table in tables)foreach(var key in keys)if(TreasurySqlGraph.TableExists(source,null,table)&&TreasurySqlGraph.TableExists(destination,tx,table)&&TreasurySqlGraph.ColumnExists(source,null,table,key)&&TreasurySqlGraph.ColumnExists(destination,tx,table,key)&&TreasurySqlGraph.Exists(source,null,table,key,id)){EnsureGuid(source,destination,tx,table,key,id,companyId,globalCompanyId,guard);return;}
        }
        /// <summary>
        /// Passes when the id is empty, when the destination lacks the table, or when any listed
        /// key column holds the id. Otherwise it throws with the given title in the message.
        /// </summary>
        private static void RequireExternalReference(SqlConnection destination,SqlTransaction tx,string table,IEnumerable<string> keys,Guid id,string title)
        {if(id==Guid.Empty||!TreasurySqlGraph.TableExists(destination,tx,table))return;foreach(var key in keys)if(TreasurySqlGraph.ColumnExists(destination,tx,table,key)&&TreasurySqlGraph.Exists(destination,tx,table,key,id))return;
            throw new InvalidOperationException(title+" با GUID "+id+" در مقصد وجود ندارد. ابتدا عملیات وابسته را منتقل کنید؛ رسید اموال نیمه‌منتقل نمی‌شود.");
        }
        /// <summary>
        /// Returns 0 instead of failing when the id is empty or the table or column is missing, so
        /// display counts stay usable on older schemas.
        /// </summary>
        private static int CountByGuid(SqlConnection c,string table,string column,Guid id){
            if(id==Guid.Empty||!TreasurySqlGraph.TableExists(c,null,table)||!TreasurySqlGraph.ColumnExists(c,null,table,column))return 0;
            return TreasurySqlGraph.Count(c,null,table,"["+TreasurySqlGraph.Escape(column)+"]=@Id",TreasurySqlGraph.MakeParameter("@Id",id));
        }
        private static int CountDistinctExitAssets(SqlConnection c,Guid exitId){if(!TreasurySqlGraph.TableExists(c,null,"AssetsExitFromOrganDetail"))return 0;using(var cmd=c.CreateCommand()){cmd.CommandText="SELECT COUNT(DISTINCT GChattelsID) FROM dbo.AssetsExitFromOrganDetail WHERE GAssetsExitFromOrganID=@Id AND GChattelsID IS NOT NULL";cmd.Parameters.Add("@Id",SqlDbType.UniqueIdentifier).Value=exitId;return Convert.ToInt32(cmd.ExecuteScalar(),CultureInfo.InvariantCulture);}}

        /// <summary>
        /// Counts distinct non-null assets under one parent. Returns 0 when any name is blank or
        /// when the table, the parent column or GChattelsID is missing.
        /// </summary>
        private static int CountDistinctAssets(SqlConnection c,string table,string parentColumn,Guid parentId)
        {
            if(parentId==Guid.Empty || string.IsNullOrWhiteSpace(table) || string.IsNullOrWhiteSpace(parentColumn) || !TreasurySqlGraph.TableExists(c,null,table) || !TreasurySqlGraph.ColumnExists(c,null,table,parentColumn) || !TreasurySqlGraph.ColumnExists(c,null,table,"GChattelsID")) return 0;
            using(var cmd=c.CreateCommand()){cmd.CommandText="SELECT COUNT(DISTINCT GChattelsID) FROM dbo.["+TreasurySqlGraph.Escape(table)+"] WHERE ["+TreasurySqlGraph.Escape(parentColumn)+"]=@Id AND GChattelsID IS NOT NULL";cmd.Parameters.Add("@Id",SqlDbType.UniqueIdentifier).Value=parentId;return Convert.ToInt32(cmd.ExecuteScalar(),CultureInfo.InvariantCulture);}
        }

        /// <summary>
        /// Builds a short display string per operation kind from a few known columns. Blank values
        /// drop out in JoinInfo.
        /// </summary>
        private static string BuildOperationRelatedInfo(DataRow row, FixedAssetOperationKind kind)
        {
            switch(kind){
                case FixedAssetOperationKind.Receipt: return JoinInfo(TreasurySqlGraph.GetString(row,"AtfNo"),TreasurySqlGraph.GetString(row,"TahvilGirande"),TreasurySqlGraph.GetString(row,"TahvilDahande"));
                case FixedAssetOperationKind.ExitFromOrganization: return JoinInfo(TreasurySqlGraph.GetString(row,"AssetsExitFromOrganLetterNo"),TreasurySqlGraph.GetString(row,"ForSale"),TreasurySqlGraph.GetString(row,"ExitStatusCode"));
                case FixedAssetOperationKind.Transfer: return JoinInfo(TreasurySqlGraph.GetString(row,"AssetsTransferLetterNo"),TreasurySqlGraph.GetString(row,"GcbID"),TreasurySqlGraph.GetString(row,"GTocbID"));
                case FixedAssetOperationKind.Revaluation: return JoinInfo(TreasurySqlGraph.GetString(row,"AssetsRevaluationLetterNo"),TreasurySqlGraph.GetString(row,"GcbID"));
                case FixedAssetOperationKind.BasicRepair: return JoinInfo(TreasurySqlGraph.GetString(row,"AssetsBasicRepairLetterNo"),TreasurySqlGraph.GetString(row,"Cost"),TreasurySqlGraph.GetString(row,"GChattelsID"));
                case FixedAssetOperationKind.SurplusDeclare: return JoinInfo(TreasurySqlGraph.GetString(row,"AssetsSurPlusLetterNo"),TreasurySqlGraph.GetString(row,"GcbID"));
                case FixedAssetOperationKind.SurplusUse: return JoinInfo(TreasurySqlGraph.GetString(row,"AssetsUseSurPlusLetterNo"),TreasurySqlGraph.GetString(row,"GSubDetailId"),TreasurySqlGraph.GetString(row,"GcbID"));
                case FixedAssetOperationKind.Scrap: return JoinInfo(TreasurySqlGraph.GetString(row,"AssetsEsghatLetterNo"),TreasurySqlGraph.GetString(row,"GcbID"));
                case FixedAssetOperationKind.Demolition: return JoinInfo(TreasurySqlGraph.GetString(row,"DemolYear"),TreasurySqlGraph.GetString(row,"DemolMonth"));
            }
            return string.Empty;
        }
        /// <summary>
        /// Builds display text for master items. For divisions the first part is the kind GUID,
        /// which BusinessKey also reads.
        /// </summary>
        private static string BuildMasterRelatedInfo(DataRow row, FixedAssetMasterKind kind)
        {
            if(kind==FixedAssetMasterKind.ChattelsKind)return JoinInfo(TreasurySqlGraph.GetString(row,"Description"),TreasurySqlGraph.GetString(row,"GSubDetailId"));
            if(kind==FixedAssetMasterKind.AssetsDivision)return JoinInfo(TreasurySqlGraph.GetString(row,"GChattelsKindID"),TreasurySqlGraph.GetString(row,"GSubDetailId"));
            return JoinInfo(TreasurySqlGraph.GetString(row,"PlaqueNo"),TreasurySqlGraph.GetString(row,"BarCode"),TreasurySqlGraph.GetString(row,"AssetsStatusCode"));
        }
        /// <summary>
        /// Builds a text fingerprint of a row for comparison. It skips int columns ending in ID,
        /// company columns and audit columns, because these can differ between databases for the
        /// same record. An example output is "NAME=Desk|PRICE=&lt;NULL&gt;|".
        /// </summary>
        internal static string BuildSignature(DataRow row)
        {
            if(row==null)return string.Empty;var sb=new StringBuilder();
            // The text follows the table's column order, so two rows match only when their kept
            // columns come in the same order with the same values.
            foreach(DataColumn col in row.Table.Columns){var n=col.ColumnName;if(n.EndsWith("ID",StringComparison.OrdinalIgnoreCase)&&col.DataType==typeof(int))continue;if(string.Equals(n,"CompanyID",StringComparison.OrdinalIgnoreCase)||string.Equals(n,"GCompanyID",StringComparison.OrdinalIgnoreCase))continue;if(n.IndexOf("CreatedBy",StringComparison.OrdinalIgnoreCase)>=0||n.IndexOf("UpdatedBy",StringComparison.OrdinalIgnoreCase)>=0||n.IndexOf("DeletedBy",StringComparison.OrdinalIgnoreCase)>=0)continue;sb.Append(n.ToUpperInvariant()).Append('=').Append(row[col]==DBNull.Value?"<NULL>":Convert.ToString(row[col],CultureInfo.InvariantCulture)).Append('|');}
            return sb.ToString();
        }
        /// <summary>
        /// Key used to find conflicts. With a code it is the kind number plus the code, and for
        /// divisions also the first RelatedInfo part; without a code it is the kind number, "NAME"
        /// and the name. An item with neither gives an empty key.
        /// </summary>
        private static string BusinessKey(FixedAssetMasterItem item){if(item==null)return string.Empty;var code=(item.Code??string.Empty).Trim();var name=(item.Name??string.Empty).Trim();if(code.Length>0){if(item.Kind==FixedAssetMasterKind.AssetsDivision){var info=(item.RelatedInfo??string.Empty).Split('|')[0].Trim();return ((int)item.Kind).ToString(CultureInfo.InvariantCulture)+"|"+info+"|"+code;}return ((int)item.Kind).ToString(CultureInfo.InvariantCulture)+"|"+code;}return name.Length==0?string.Empty:((int)item.Kind).ToString(CultureInfo.InvariantCulture)+"|NAME|"+name;}
        /// <summary>
        /// Returns the first non-blank value among the candidate columns, or an empty string.
        /// </summary>
        private static string ReadFirst(DataRow row,IEnumerable<string> columns){foreach(var c in columns??Enumerable.Empty<string>()){var s=TreasurySqlGraph.GetString(row,c);if(!string.IsNullOrWhiteSpace(s))return s;}return string.Empty;}
        /// <summary>
        /// DateTime values and parsable text are written as yyyy/MM/dd, and text is parsed with the
        /// current culture. Anything else is returned as stored.
        /// </summary>
        private static string ReadDate(DataRow row,string column){var c=TreasurySqlGraph.FindColumn(row.Table.Columns,column);if(c==null||row[c]==DBNull.Value)return string.Empty;if(row[c] is DateTime)return ((DateTime)row[c]).ToString("yyyy/MM/dd",CultureInfo.InvariantCulture);DateTime d;if(DateTime.TryParse(Convert.ToString(row[c],CultureInfo.InvariantCulture),out d))return d.ToString("yyyy/MM/dd",CultureInfo.InvariantCulture);return Convert.ToString(row[c],CultureInfo.InvariantCulture);}
        /// <summary>
        /// Keeps at most four non-blank values, joined by " | ".
        /// </summary>
        private static string JoinInfo(params string[] values){return string.Join(" | ",(values??new string[0]).Where(x=>!string.IsNullOrWhiteSpace(x)).Take(4));}

        /// <summary>
        /// The connection is open on return, and disposing it is left to the caller.
        /// </summary>
        private SqlConnection Open(ConnectionProfile profile){var c=new SqlConnection(connectionService.BuildConnectionString(profile));c.Open();return c;}
        /// <summary>
        /// Requires the master table and the kind's detail tables on both sides, plus ChattelsInfo
        /// for every kind.
        /// </summary>
        private static void ValidateOperationSchema(SqlConnection source,SqlConnection destination,FixedAssetOperationKind kind)
        {
            var cfg=GetOperationConfig(kind);RequireTable(source,cfg.Table);RequireTable(destination,cfg.Table);
            if(kind==FixedAssetOperationKind.Receipt){RequireTable(source,"ReceiptAssetsItem");RequireTable(destination,"ReceiptAssetsItem");RequireTable(source,"ChattelsInfo");RequireTable(destination,"ChattelsInfo");}
            else if(kind==FixedAssetOperationKind.ExitFromOrganization){RequireTable(source,"AssetsExitFromOrganDetail");RequireTable(destination,"AssetsExitFromOrganDetail");RequireTable(source,"ChattelsInfo");RequireTable(destination,"ChattelsInfo");}
            else {if(!string.IsNullOrWhiteSpace(cfg.DetailTable)){RequireTable(source,cfg.DetailTable);RequireTable(destination,cfg.DetailTable);}RequireTable(source,"ChattelsInfo");RequireTable(destination,"ChattelsInfo");}
        }
        /// <summary>
        /// A year may change only for kinds whose year column is rewritten by
        /// BuildOperationOverrides. Every other kind must keep the same source and destination
        /// year.
        /// </summary>
        private static void ValidateYearMapping(FixedAssetOperationKind kind,int sourceYear,int destinationYear)
        {
            if(sourceYear==destinationYear)return;
            if(kind==FixedAssetOperationKind.Demolition||kind==FixedAssetOperationKind.Receipt||kind==FixedAssetOperationKind.ExitFromOrganization)return;
            throw new InvalidOperationException("این عملیات اموال سال مالی مستقل ندارد و سال آن از تاریخ تاریخی عملیات تشخیص داده می‌شود. برای جلوگیری از تحریف سابقه دارایی، انتقال آن فقط وقتی مجاز است که سال مبدأ و مقصد یکسان باشند.");
        }
        /// <summary>
        /// Throws when the table is missing, naming the expected dbo table.
        /// </summary>
        private static void RequireTable(SqlConnection c,string table){if(!TreasurySqlGraph.TableExists(c,null,table))throw new InvalidOperationException("جدول الزامی dbo."+table+" پیدا نشد. نسخه دیتابیس باتیز را بررسی کنید.");}
        /// <summary>
        /// Both profiles must be present and name a database. A null profile throws
        /// ArgumentNullException.
        /// </summary>
        private static void ValidateProfiles(ConnectionProfile sourceProfile,ConnectionProfile destinationProfile){if(sourceProfile==null||destinationProfile==null)throw new ArgumentNullException("profile");if(string.IsNullOrWhiteSpace(sourceProfile.DatabaseName)||string.IsNullOrWhiteSpace(destinationProfile.DatabaseName))throw new InvalidOperationException("دیتابیس مبدأ و مقصد باید مشخص باشند.");}
        /// <summary>
        /// Any unlisted kind falls back to ChattelsKind, with code columns ChattelsKindCode then
        /// KindCode.
        /// </summary>
        private static MasterConfig GetMasterConfig(FixedAssetMasterKind kind)
        {
            switch(kind){
                case FixedAssetMasterKind.AssetsDivision:return new MasterConfig("AssetsDivision","GAssetsDivisionID",new[]{"AssetsDivisionName"},new[]{"AssetsDivisionName"});
                case FixedAssetMasterKind.ChattelsInfo:return new MasterConfig("ChattelsInfo","GChattelsID",new[]{"ChattelsNo","PlaqueNo","BarCode"},new[]{"ChattelsName"});
                default:return new MasterConfig("ChattelsKind","GChattelsKindID",new[]{"ChattelsKindCode","KindCode"},new[]{"ChattelsKindName"});
            }
        }
        /// <summary>
        /// The arguments are, in order: table, id, number, date, year column, Persian-date flag,
        /// Gregorian-date flag, detail table, detail parent column and description columns. Any
        /// unlisted kind falls back to the receipt layout.
        /// </summary>
        private static OperationConfig GetOperationConfig(FixedAssetOperationKind kind)
        {
            switch(kind){
                // Exit filters by FinancialYear, so both date flags are false.
                case FixedAssetOperationKind.ExitFromOrganization:return new OperationConfig("AssetsExitFromOrgan","GAssetsExitFromOrganID","AssetsExitFromOrganNo","DateRegister","FinancialYear",false,false,"AssetsExitFromOrganDetail","GAssetsExitFromOrganID",new[]{"AssetsExitFromOrganLetterNo"});
                case FixedAssetOperationKind.Transfer:return new OperationConfig("AssetsTransfer","GAssetsTransferID","AssetsTransferNo","DateLetter",string.Empty,false,true,"AssetsTransferDetail","GAssetsTransferID",new[]{"AssetsTransferLetterNo"});
                case FixedAssetOperationKind.Revaluation:return new OperationConfig("AssetsRevaluation","GAssetsRevaluationID","AssetsRevaluationNo","DateLetter",string.Empty,false,true,"AssetsRevaluationDetail","GAssetsRevaluationID",new[]{"AssetsRevaluationLetterNo"});
                case FixedAssetOperationKind.BasicRepair:return new OperationConfig("AssetsBasicRepair","GAssetsBasicRepairID","AssetsBasicRepairNo","DateLetter",string.Empty,false,true,string.Empty,string.Empty,new[]{"AssetsBasicRepairLetterNo","Description"});
                case FixedAssetOperationKind.SurplusDeclare:return new OperationConfig("AssetsSurPlus","GAssetsSurPlusID","AssetsSurPlusNo","DateLetter",string.Empty,false,true,"AssetsSurPlusDetail","GAssetsSurPlusID",new[]{"AssetsSurPlusLetterNo"});
                case FixedAssetOperationKind.SurplusUse:return new OperationConfig("AssetsUseSurPlus","GAssetsUseSurPlusID","AssetsUseSurPlusNo","ShDateLetter",string.Empty,true,false,"AssetsUseSurPlusDetail","GAssetsUseSurPlusID",new[]{"AssetsUseSurPlusLetterNo"});
                case FixedAssetOperationKind.Scrap:return new OperationConfig("AssetsEsghat","GAssetsEsghatID","AssetsEsghatNo","DateLetter",string.Empty,false,true,"AssetsEsghatDetail","GAssetsEsghatID",new[]{"AssetsEsghatLetterNo"});
                // Demolition has no number column, so it is never renumbered.
                case FixedAssetOperationKind.Demolition:return new OperationConfig("AssetsDemolition","GDemolitionID",string.Empty,"DemolYear","DemolYear",false,false,"AssetsDemolitionDetail","GDemolitionID",new[]{"DemolYear","DemolMonth"});
                default:return new OperationConfig("ReceiptAssets","GReceiptAssetsID","ReceiptAssetsNo","ReceiptAssetsDate","FinancialYear",false,false,"ReceiptAssetsItem","GReceiptAssetsID",new[]{"ReceiptAssetsDesc","ReceiptAssetsDesc1"});
            }
        }
        /// <summary>
        /// Returns an empty string for Demolition, which then reports the source number text.
        /// </summary>
        private static string GetNumberColumn(FixedAssetOperationKind kind){return GetOperationConfig(kind).NumberColumn;}

        /// <summary>
        /// Holds the table, the GUID column, and the candidate columns for code and name, each
        /// tried in order.
        /// </summary>
        private sealed class MasterConfig{public string Table;public string IdColumn;public string[] CodeColumns;public string[] NameColumns;public MasterConfig(string table,string id,string[] code,string[] name){Table=table;IdColumn=id;CodeColumns=code;NameColumns=name;}}
        /// <summary>
        /// Exactly one year source applies per kind: YearColumn if set, otherwise one of the date
        /// flags that decides how the year is read from DateColumn.
        /// </summary>
        private sealed class OperationConfig{public string Table,IdColumn,NumberColumn,DateColumn,YearColumn,DetailTable,DetailParentColumn;public bool PersianDateColumn,GregorianDateColumn;public string[] DescriptionColumns;public OperationConfig(string table,string id,string no,string date,string year,bool persianDate,bool gregorianDate,string detailTable,string detailParentColumn,string[] desc){Table=table;IdColumn=id;NumberColumn=no;DateColumn=date;YearColumn=year;PersianDateColumn=persianDate;GregorianDateColumn=gregorianDate;DetailTable=detailTable;DetailParentColumn=detailParentColumn;DescriptionColumns=desc;}}
    }
}
