/*
 * Runs the business operations for warehouse-to-warehouse transfers: saving, editing, deleting and
 * reading them, and generating them from a transfer request. Each write opens one connection and
 * transaction through the connection manager, passes both to every data-layer call, and commits
 * only after its last step, rolling back and rethrowing on any exception. For each item with a
 * positive quantity the writers build two stock rows with operation kind 135, an outgoing row for
 * the source warehouse and an incoming row for the destination. Serials are recorded twice in the
 * same way, then the stock batch is posted and reorder data refreshed. Insert and Update also post
 * or remove an accounting voucher for the transfer's services through SaveSanad.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.SqlClient;
using ArgessAccData;
using ArgessAccModel;
using Inventory.Data;
using Inventory.Entity;
using DORSANEX.CommonLibrary;
using Dorsanex.Data;
using System;
using System.Data;
using BuyAndSale.Data;
using BuyAndSale.Entity;

namespace Inventory.Business
{
    /// <summary>
    /// DataObjectAttribute lets design-time data-source tools list this class's public methods.
    /// Every method takes an optional DatabaseName that is forwarded unchanged to the connection
    /// manager and to each data-layer call.
    /// </summary>
    [DataObject]
    public class TransferBLL
    {
        /// <summary>
        /// ثبت حواله مجازی
        /// </summary>
        /// <param name="Transfer"></param>
        /// <returns></returns>
        public TransferModel Insert(TransferModel Transfer,string DatabaseName="")
        {
            // Saves a new transfer with its items, stock rows, serials and services, then its
            // voucher, all in one transaction. It returns the same model, now carrying the new
            // transfer, item and voucher ids. BeginTransaction sits outside the try, so a failure
            // to open the transaction is not handled by the catch below.
            SqlConnection SqlCon = DorsanexConnectionManager.GetConnection(DatabaseName);
            SqlTransaction SqlTran = SqlCon.BeginTransaction();
            try
            {
                // The header insert returns the new transfer id. Every later row (details, items,
                // stock rows, serials, services, voucher) is keyed to that id, so this call must
                // run first.
                Guid gtransferid = TransferDAL.Insert(Transfer, SqlCon, SqlTran, DatabaseName);
                Transfer.GTransferID = gtransferid;

                //حذف و ثبت تکمیل سند
                TakmilDetailDAL.Delete(Transfer.GTransferID, SqlCon, SqlTran, DatabaseName);
                // Pointing the master completion detail at the freshly returned id ties it to this
                // transfer. The preceding delete clears any detail already stored under that id.
                Transfer.MasterTakmilDetail.GOperID = Transfer.GTransferID;
                TakmilDetailDAL.Insert(Transfer.MasterTakmilDetail, SqlCon, SqlTran, DatabaseName);

                // Collects both stock rows of every saved item. They are posted in one batch after
                // the item loop, and the same list is then reused for the reorder-point update.
                List<SanadKalaEntity> ListSanadKala = new List<SanadKalaEntity>();

                foreach (TransferItemsModel tr in Transfer.lstTransferItemsM)
                {
                    // The item's old completion detail is removed before the quantity check. An
                    // item with zero or negative quantity therefore still loses its detail, but
                    // gets no item row, no new detail and no stock rows.
                    TakmilDetailDAL.Delete(tr.GTransferItemID, SqlCon, SqlTran, DatabaseName);
                    if (tr.Quantityv1 <= 0) continue;

                    tr.GTransferID = gtransferid;
                    // The item row is inserted only after its transfer id is set. The returned
                    // item id replaces whatever the model held and becomes the owner of the item's
                    // completion detail.
                    tr.GTransferItemID = TransferItemsDAL.Insert(tr, SqlCon, SqlTran, DatabaseName);

                    tr.TakmilDetail.GOperID = tr.GTransferItemID;
                    TakmilDetailDAL.Insert(tr.TakmilDetail, SqlCon, SqlTran, DatabaseName);

                    // This is the outgoing row for the source warehouse. The quantity goes to
                    // Sadere, with Varede and both prices at zero, so the row moves stock without
                    // valuing it. Example: Quantityv1 10 and SecUnitQuantity 2 give Sadere 10,
                    // SecUnitSadere 2 and Varede 0.
                    SanadKalaEntity SanadFromInv = new SanadKalaEntity();
                    SanadFromInv.FinancialYear = Transfer.FinancialYear;
                    SanadFromInv.GInvID = Transfer.GFromInvID;
                    SanadFromInv.GKalaID = tr.GKalaID;
                    SanadFromInv.OperDate = Transfer.TransferDate;
                    SanadFromInv.OperID = Transfer.TransferID;
                    SanadFromInv.GOperID = Transfer.GTransferID;
                    SanadFromInv.OperKind = 135;
                    SanadFromInv.OperNo = Transfer.TransferNo;
                    SanadFromInv.OtherCost = 0;
                    SanadFromInv.Sadere = tr.Quantityv1;
                    SanadFromInv.TotalPrice = 0;
                    SanadFromInv.Varede = 0;
                    SanadFromInv.SecUnitSadere = tr.SecUnitQuantity;
                    SanadFromInv.SecUnitVarede = 0;
                    SanadFromInv.GKalaSecUnitID = tr.GKalaSecUnitID;
                    SanadFromInv.Descript = tr.TransferItemsDesc;
                    

                    // SefareshNo and RadyabiNo are copied onto the source row only when SRFromInv
                    // is set. Otherwise empty strings are stored, not null.
                    if (Transfer.SRFromInv)
                    {
                        SanadFromInv.SefareshNo = tr.SefareshNo;
                        SanadFromInv.RadyabiNo = tr.RadyabiNo;
                    }
                    else
                    {
                        SanadFromInv.SefareshNo = "";
                        SanadFromInv.RadyabiNo = "";
                    }

                    ListSanadKala.Add(SanadFromInv);


                    // The incoming row for the destination warehouse mirrors the outgoing row with
                    // the columns swapped. The same 10 units become Varede 10 and SecUnitVarede 2
                    // with Sadere 0, so the pair nets to zero across the two warehouses.
                    SanadKalaEntity SanadToInv = new SanadKalaEntity();
                    SanadToInv.FinancialYear = Transfer.FinancialYear;
                    SanadToInv.GInvID = Transfer.GToInvID;
                    SanadToInv.GKalaID = tr.GKalaID;
                    SanadToInv.OperDate = Transfer.TransferDate;
                    SanadToInv.OperID = Transfer.TransferID;
                    SanadToInv.GOperID = Transfer.GTransferID;
                    SanadToInv.OperKind = 135;
                    SanadToInv.OperNo = Transfer.TransferNo;
                    SanadToInv.OtherCost = 0;
                    SanadToInv.Sadere = 0;
                    SanadToInv.TotalPrice = 0;
                    SanadToInv.Varede = tr.Quantityv1;
                    SanadToInv.SecUnitSadere = 0;
                    SanadToInv.SecUnitVarede = tr.SecUnitQuantity;
                    SanadToInv.GKalaSecUnitID = tr.GKalaSecUnitID;
                    SanadToInv.Descript = tr.TransferItemsDesc;
                    // The destination row's order and tracking numbers follow SRToInv,
                    // independently of SRFromInv. One side may therefore carry them while the
                    // other stores empty strings.
                    if (Transfer.SRToInv)
                    {
                        SanadToInv.SefareshNo = tr.SefareshNo;
                        SanadToInv.RadyabiNo = tr.RadyabiNo;
                    }
                    else
                    {
                        SanadToInv.SefareshNo = "";
                        SanadToInv.RadyabiNo = "";
                    }
                    ListSanadKala.Add(SanadToInv);
                }

                // All serial rows for this transfer and operation kind 135 are cleared before the
                // rewrite below.
                SerialDAL.DeleteByOperation(Transfer.GTransferID, 135, SqlCon, SqlTran, DatabaseName);
                // This loop covers every item in the list, including those skipped above for a
                // non-positive quantity, so their serials are still written.
                foreach (TransferItemsModel tr in Transfer.lstTransferItemsM)
                {
                    foreach (KalaSerialModel rsm in tr.LstSerials)
                    {
                        // Each serial is written twice. This pass folds any incoming amount into
                        // Sadere and assigns the source warehouse. For example, Sadere 0 and
                        // Varede 1 become Sadere 1 and Varede 0.
                        rsm.Sadere = rsm.Sadere + rsm.Varede;
                        rsm.GInvID = Transfer.GFromInvID;
                        rsm.Varede = 0;
                    }
                    SerialDAL.InsertByKalaSerial(tr.LstSerials, 135, Transfer.GTransferID, SqlCon, SqlTran, DatabaseName);

                    foreach (KalaSerialModel rsm in tr.LstSerials)
                    {
                        // The second pass moves the same total into Varede for the destination.
                        // Continuing the example, Sadere 1 and Varede 0 become Varede 1 and Sadere
                        // 0. The models are changed in place, so after the method they hold the
                        // destination-side values.
                        rsm.Varede = rsm.Sadere + rsm.Varede;
                        rsm.GInvID = Transfer.GToInvID;
                        rsm.Sadere = 0;
                    }
                    SerialDAL.InsertByKalaSerial(tr.LstSerials, 135, Transfer.GTransferID, SqlCon, SqlTran, DatabaseName);
                }
                
                // Stock rows are posted only after items and serials, in a single call. The same
                // list then feeds the reorder-point update, which therefore receives exactly the
                // rows just posted.
                SanadKalaData.InsertSanadKala_Guid(ListSanadKala, SqlCon, SqlTran, DatabaseName);
                KalaOrderPointDAL.UpdateFromSanadKala(ListSanadKala,SqlCon,SqlTran,DatabaseName);
                // Each service is stamped with the transfer id before insert. Insert only adds
                // services, whereas Update deletes the stored ones by transfer id first.
                foreach (TransferServiceModel ts in Transfer.lstTransferService)
                {
                    ts.GTransferId = Transfer.GTransferID;
                    TransferServiceDAL.Insert(ts, SqlCon, SqlTran, DatabaseName);
                }
                // The voucher is saved last, after every inventory write, so a voucher failure
                // rolls all of them back. It can change Transfer.GSanadID and SanadNo, and the
                // caller sees those changes through the returned model.
                SaveSanad(Transfer,SqlCon,SqlTran,DatabaseName);
                // After Commit, the transaction variable is set to null before CloseConnection.
                // The catch block uses the same order after Rollback.
                SqlTran.Commit();
                SqlTran = null;
                DorsanexConnectionManager.CloseConnection(SqlCon, SqlTran);
            }
            catch
            {
                // Rollback undoes every write made through this transaction, including the
                // voucher. The bare throw then rethrows the original exception with its stack.
                SqlTran.Rollback();
                SqlTran = null;
                DorsanexConnectionManager.CloseConnection(SqlCon, SqlTran);
                throw;
            }
            return Transfer;
        }

        /// <summary>
        /// بروزرسانی حواله مجازی
        /// </summary>
        /// <param name="Transfer"></param>
        /// <returns></returns>
        public TransferModel Update(TransferModel Transfer,string DatabaseName="")
        {
            // Replaces a stored transfer's contents rather than diffing them. The header is
            // updated, then items and their stock rows are deleted and rebuilt from the model, and
            // serials and services likewise, all in one transaction. It returns the same model.
            SqlConnection SqlCon = DorsanexConnectionManager.GetConnection(DatabaseName);
            SqlTransaction SqlTran = SqlCon.BeginTransaction();
            try
            {
                // Unlike Insert, this keeps the GTransferID already in the model, so the model
                // must already hold a saved transfer id.
                TransferDAL.Update(Transfer, SqlCon, SqlTran, DatabaseName);

                //حذف و ثبت تکمیل سند
                TakmilDetailDAL.Delete(Transfer.GTransferID, SqlCon, SqlTran, DatabaseName);
                Transfer.MasterTakmilDetail.GOperID = Transfer.GTransferID;
                TakmilDetailDAL.Insert(Transfer.MasterTakmilDetail, SqlCon, SqlTran, DatabaseName);

                // Items and stock rows of kind 135 for this transfer are removed up front. The
                // loop below re-inserts only items with a positive quantity, so an item edited
                // down to zero disappears from the transfer.
                TransferItemsDAL.DeleteByGTransferID(Transfer.GTransferID, SqlCon, SqlTran, DatabaseName);
                SanadKalaData.DeleteSanadKalaByGOperID(Transfer.GTransferID, 135, SqlCon, SqlTran, DatabaseName);


                List<SanadKalaEntity> ListSanadKala = new List<SanadKalaEntity>();

                foreach (TransferItemsModel tr in Transfer.lstTransferItemsM)
                {
                    // Item completion details are deleted by the item ids the model carried in.
                    // Each item is then re-inserted under a new id returned by the data layer.
                    TakmilDetailDAL.Delete(tr.GTransferItemID, SqlCon, SqlTran, DatabaseName);
                    if (tr.Quantityv1 <= 0) continue;

                    tr.GTransferID = Transfer.GTransferID;
                    tr.GTransferItemID = TransferItemsDAL.Insert(tr, SqlCon, SqlTran, DatabaseName);

                    tr.TakmilDetail.GOperID = tr.GTransferItemID;
                    TakmilDetailDAL.Insert(tr.TakmilDetail, SqlCon, SqlTran, DatabaseName);

                    // Built the same way as the outgoing row in Insert, except that OperID is not
                    // assigned on either row here.
                    SanadKalaEntity SanadFromInv = new SanadKalaEntity();
                    SanadFromInv.FinancialYear = Transfer.FinancialYear;
                    SanadFromInv.GInvID = Transfer.GFromInvID;
                    SanadFromInv.GKalaID = tr.GKalaID;
                    SanadFromInv.OperDate = Transfer.TransferDate;
                    SanadFromInv.GOperID = Transfer.GTransferID;
                    SanadFromInv.OperKind = 135;
                    SanadFromInv.OperNo = Transfer.TransferNo;
                    SanadFromInv.OtherCost = 0;
                    SanadFromInv.Sadere = tr.Quantityv1;
                    SanadFromInv.TotalPrice = 0;
                    SanadFromInv.Varede = 0;
                    SanadFromInv.SecUnitSadere = tr.SecUnitQuantity;
                    SanadFromInv.SecUnitVarede = 0;
                    SanadFromInv.GKalaSecUnitID = tr.GKalaSecUnitID;
                    SanadFromInv.Descript = tr.TransferItemsDesc;

                    if (Transfer.SRFromInv)
                    {
                        SanadFromInv.SefareshNo = tr.SefareshNo;
                        SanadFromInv.RadyabiNo = tr.RadyabiNo;
                    }
                    else
                    {
                        SanadFromInv.SefareshNo = "";
                        SanadFromInv.RadyabiNo = "";
                    }

                    ListSanadKala.Add(SanadFromInv);


                    SanadKalaEntity SanadToInv = new SanadKalaEntity();
                    SanadToInv.FinancialYear = Transfer.FinancialYear;
                    SanadToInv.GInvID = Transfer.GToInvID;
                    SanadToInv.GKalaID = tr.GKalaID;
                    SanadToInv.OperDate = Transfer.TransferDate;
                    SanadToInv.GOperID = Transfer.GTransferID;
                    SanadToInv.OperKind = 135;
                    SanadToInv.OperNo = Transfer.TransferNo;
                    SanadToInv.OtherCost = 0;
                    SanadToInv.Sadere = 0;
                    SanadToInv.TotalPrice = 0;
                    SanadToInv.Varede = tr.Quantityv1;
                    SanadToInv.SecUnitSadere = 0;
                    SanadToInv.SecUnitVarede = tr.SecUnitQuantity;
                    SanadToInv.GKalaSecUnitID = tr.GKalaSecUnitID;
                    SanadToInv.Descript = tr.TransferItemsDesc;

                    if (Transfer.SRToInv)
                    {
                        SanadToInv.SefareshNo = tr.SefareshNo;
                        SanadToInv.RadyabiNo = tr.RadyabiNo;
                    }
                    else
                    {
                        SanadToInv.SefareshNo = "";
                        SanadToInv.RadyabiNo = "";
                    }
                    ListSanadKala.Add(SanadToInv);
                }

                // Serials are cleared by transfer id and kind 135, then each one is written twice,
                // source then destination, exactly as in Insert.
                SerialDAL.DeleteByOperation(Transfer.GTransferID, 135, SqlCon, SqlTran, DatabaseName);
                foreach (TransferItemsModel tr in Transfer.lstTransferItemsM)
                {
                    foreach (KalaSerialModel rsm in tr.LstSerials)
                    {
                        rsm.Sadere = rsm.Sadere + rsm.Varede;
                        rsm.GInvID = Transfer.GFromInvID;
                        rsm.Varede = 0;
                    }
                    SerialDAL.InsertByKalaSerial(tr.LstSerials, 135, Transfer.GTransferID, SqlCon, SqlTran, DatabaseName);

                    foreach (KalaSerialModel rsm in tr.LstSerials)
                    {
                        rsm.Varede = rsm.Sadere + rsm.Varede;
                        rsm.GInvID = Transfer.GToInvID;
                        rsm.Sadere = 0;
                    }
                    SerialDAL.InsertByKalaSerial(tr.LstSerials, 135, Transfer.GTransferID, SqlCon, SqlTran, DatabaseName);
                }
                
                SanadKalaData.InsertSanadKala_Guid(ListSanadKala, SqlCon, SqlTran, DatabaseName);
                KalaOrderPointDAL.UpdateFromSanadKala(ListSanadKala, SqlCon, SqlTran, DatabaseName);

                // Services are deleted by transfer id and re-inserted, so the model's list fully
                // replaces the stored services. An empty list leaves none, and SaveSanad then
                // removes the voucher.
                TransferServiceDAL.DeleteByTransferId(Transfer.GTransferID, SqlCon, SqlTran, DatabaseName);
                foreach (TransferServiceModel ts in Transfer.lstTransferService)
                {
                    ts.GTransferId =Transfer.GTransferID;
                    TransferServiceDAL.Insert(ts, SqlCon, SqlTran, DatabaseName);
                }
                SaveSanad(Transfer, SqlCon, SqlTran,DatabaseName);
                SqlTran.Commit();
                SqlTran = null;
                DorsanexConnectionManager.CloseConnection(SqlCon, SqlTran);
            }
            catch
            {
                SqlTran.Rollback();
                SqlTran = null;
                DorsanexConnectionManager.CloseConnection(SqlCon, SqlTran);
                throw;
            }
            return Transfer;
        }

        /// <summary>
        /// Posts or removes the accounting voucher for a transfer's service costs. It uses the
        /// caller's connection and transaction, so it commits or rolls back together with the
        /// transfer. With no services it deletes the linked voucher and clears the model's voucher
        /// fields. Otherwise it builds a voucher, inserts it, stores its id on the transfer row and
        /// runs a stored procedure on it.
        /// </summary>
        private void SaveSanad(TransferModel Transfer, SqlConnection SqlCon, SqlTransaction SqlTran,string DatabaseName)
        {
            // No services means no cost to post. Any voucher under GSanadID is deleted, with
            // GLastUpDatedBy passed along, and the model's voucher id and number are reset to
            // Guid.Empty and an empty string.
            if (Transfer.lstTransferService.Count == 0)
            {
                SanadData.Delete(Transfer.GSanadID, Transfer.GLastUpDatedBy, SqlCon, SqlTran, DatabaseName);
                Transfer.GSanadID = Guid.Empty;
                Transfer.SanadNo = "";
                return;
            }

            
            #region تنظیم اطلاعات سند حسابداری

            // The header reuses the transfer's current voucher id and leaves SanadNo empty. Status
            // is "0", with no approver and no approval date. The description is a fixed prefix,
            // the transfer number and the transfer's own description.
            SanadModel SanadM = new SanadModel();
            SanadM.GSanadID = Transfer.GSanadID;
            SanadM.SanadNo = "";
            SanadM.SanadDate = Transfer.TransferDate;
            SanadM.SanadDesc = "هزینه های انتقال بین انبار شماره " + Transfer.TransferNo + " توضیحات: " + Transfer.Description;
            SanadM.OperKind = 135;
            SanadM.GOperID = Transfer.GTransferID;
            SanadM.Status = "0";
            SanadM.FinancialYear = Transfer.FinancialYear;
            SanadM.CreatedBy = Transfer.GCreatedBy;
            SanadM.CreatedDate = Transfer.CreatedDate;
            SanadM.LastUpdatedBy = Transfer.GLastUpDatedBy;
            SanadM.LastUpdatedDate = Transfer.LastUpdatedDate;
            SanadM.OkBy = Guid.Empty;
            SanadM.OkDate = "";

            #region ردیف سند حسابداری

            List<SanadradModel> SanadRadList = new List<SanadradModel>();


            // Price is recomputed per service as UnitPrice times Quantity; for example, 2,500 × 4
            // = 10,000. A zero or negative product adds no rows for that service.
            decimal Price = 0;

            foreach (TransferServiceModel ts in Transfer.lstTransferService)
            {
                Price = ts.UnitPrice * ts.Quantity;

                if (Price <= 0) continue;
                // Each priced service yields a balanced pair of rows. The debit row puts Price on
                // the debit account with the debit sub-details. The credit row puts the same Price
                // on the credit account, with GPeymankarID as its first sub-detail. With 10,000
                // the voucher gains Debit 10,000 and Credit 10,000.
                SanadradModel SanadRadd = new SanadradModel();
                SanadRadd.GSanadID = SanadM.GSanadID;
                SanadRadd.GAccID = ts.GDebitAccID;
                SanadRadd.GSubDetailID = ts.GDebitSubDetailID;
                SanadRadd.GSubDetailID5 = ts.GDebitSubDetailID5;
                SanadRadd.GSubDetailID6 = ts.GDebitSubDetailID6;
                SanadRadd.Debit = Price;
                SanadRadd.Credit = 0;
                SanadRadd.AccKind = 0;
                SanadRadd.Description = "هزینه های انتقال بین انبار شماره " + Transfer.TransferNo + " توضیحات: " + ts.Description;
                // Currency type is Guid.Empty and the currency amount and rate are zero, so no
                // foreign-currency amount is recorded on either row.
                SanadRadd.GCurrencyTypeID = Guid.Empty;
                SanadRadd.CurrencyPrice = 0;
                SanadRadd.CurrencyRate = 0;
                SanadRadList.Add(SanadRadd);

                SanadradModel SanadRadc = new SanadradModel();
                SanadRadc.GSanadID = SanadM.GSanadID;
                SanadRadc.GAccID = ts.GCreditAccID;
                SanadRadc.GSubDetailID = ts.GPeymankarID;
                SanadRadc.GSubDetailID5 = ts.GCreditSubDetailID5;
                SanadRadc.GSubDetailID6 = ts.GCreditSubDetailID6;
                SanadRadc.Debit = 0;
                SanadRadc.Credit = Price;
                SanadRadc.AccKind = 0;
                SanadRadc.Description = "هزینه های انتقال بین انبار شماره " + Transfer.TransferNo + " توضیحات: " + ts.Description;
                SanadRadc.GCurrencyTypeID = Guid.Empty;
                SanadRadc.CurrencyPrice = 0;
                SanadRadc.CurrencyRate = 0;
                SanadRadList.Add(SanadRadc);
                SanadM.lstSanadrad = SanadRadList;
            }

            #endregion
            // With at least one row, the voucher is inserted and the id returned by the insert
            // replaces Transfer.GSanadID. With none, the old voucher is deleted, the model's
            // voucher fields are cleared, and the method returns before the transfer-row update
            // below.
            if (SanadM.lstSanadrad.Count > 0)
            {
                // The credit check runs only when the system type is Aplus.Dorsanex, before the voucher
                // is inserted.
                if (AHelper.SystemType == Aplus.Dorsanex)
                    SanadData.CheckCredSanad(SanadM, 1, SqlCon, SqlTran, DatabaseName);
                Transfer.GSanadID = SanadData.Insert(SanadM, SqlCon, SqlTran, DatabaseName);
            }
            else
            {
                SanadData.Delete(SanadM.GSanadID, Transfer.GLastUpDatedBy, SqlCon, SqlTran, DatabaseName);
                Transfer.GSanadID = Guid.Empty;
                Transfer.SanadNo = "";
                return;
            }

            #endregion
            // The voucher id is written back to the transfer row with a parameterized UPDATE on
            // the same transaction, so the link commits or rolls back together with the voucher.
            SqlCommand cmd = DorsanexConnectionManager.ConfigureCommand(SqlCon, SqlTran, DatabaseName);
            cmd.CommandText =
                @"UPDATE tblTransfer SET GSanadID = @GSanadID WHERE GTransferID = @GTransferID";
            cmd.Parameters.AddWithValue("@GTransferID", Transfer.GTransferID);
            cmd.Parameters.AddWithValue("@GSanadID", Transfer.GSanadID);

            cmd.ExecuteNonQuery();
            DorsanexConnectionManager.CloseConnection(cmd.Connection, SqlTran);

            // Runs usp_ConvertTajmieSanadByGuid on the voucher id within the same transaction.
            // This step is reached only when a voucher was inserted above.
            SqlCommand cmd1 = DorsanexConnectionManager.ConfigureCommand(SqlCon, SqlTran, DatabaseName);
            cmd1.CommandText = @"usp_ConvertTajmieSanadByGuid";
            cmd1.CommandType = CommandType.StoredProcedure;
            cmd1.Parameters.AddWithValue("@GSanadID", Transfer.GSanadID);

            cmd1.ExecuteNonQuery();
            DorsanexConnectionManager.CloseConnection(cmd1.Connection, SqlTran);
        }

        /// <summary>
        /// ثبت حواله مجازی با استفاده از آی دی
        /// </summary>
        /// <param name="Transfer"></param>
        /// <returns></returns>
        public Guid InsertWithId(TransferModel Transfer,string DatabaseName="")
        {
            // Saves a transfer whose GTransferID the caller has already set and returns that id.
            // Unlike Insert, it does not delete existing completion details or serials first, and
            // it does not call SaveSanad, so no voucher is posted for its services.
            SqlConnection SqlCon = DorsanexConnectionManager.GetConnection(DatabaseName);
            SqlTransaction SqlTran = SqlCon.BeginTransaction();
            try
            {
                // The header is stored under the model's own id, so the item, stock, serial and
                // service rows below use Transfer.GTransferID directly.
                TransferDAL.InsertWithId(Transfer, SqlCon, SqlTran, DatabaseName);

                Transfer.MasterTakmilDetail.GOperID = Transfer.GTransferID;
                TakmilDetailDAL.Insert(Transfer.MasterTakmilDetail, SqlCon, SqlTran, DatabaseName);

                List<SanadKalaEntity> ListSanadKala = new List<SanadKalaEntity>();

                foreach (TransferItemsModel tr in Transfer.lstTransferItemsM)
                {
                    // Zero or negative quantities are skipped before any write, so those items get
                    // no row, no completion detail and no stock rows. Their serials are still
                    // written by the serial loop below.
                    if (tr.Quantityv1 <= 0) continue;
                    tr.GTransferID = Transfer.GTransferID;
                    tr.GTransferItemID = TransferItemsDAL.Insert(tr, SqlCon, SqlTran, DatabaseName);

                    tr.TakmilDetail.GOperID = tr.GTransferItemID;
                    TakmilDetailDAL.Insert(tr.TakmilDetail, SqlCon, SqlTran, DatabaseName);

                    // Stock rows are built exactly as in Insert: an outgoing row for the source
                    // and an incoming row for the destination, with zero prices.
                    SanadKalaEntity SanadFromInv = new SanadKalaEntity();
                    SanadFromInv.GOperID = Transfer.GTransferID;
                    SanadFromInv.FinancialYear = Transfer.FinancialYear;
                    SanadFromInv.GInvID = Transfer.GFromInvID;
                    SanadFromInv.GKalaID = tr.GKalaID;
                    SanadFromInv.OperDate = Transfer.TransferDate;
                    SanadFromInv.OperID = Transfer.TransferID;
                    SanadFromInv.OperKind = 135;
                    SanadFromInv.OperNo = Transfer.TransferNo;
                    SanadFromInv.OtherCost = 0;
                    SanadFromInv.Sadere = tr.Quantityv1;
                    SanadFromInv.TotalPrice = 0;
                    SanadFromInv.Varede = 0;
                    SanadFromInv.SecUnitSadere = tr.SecUnitQuantity;
                    SanadFromInv.SecUnitVarede = 0;
                    SanadFromInv.GKalaSecUnitID = tr.GKalaSecUnitID;
                    SanadFromInv.Descript = tr.TransferItemsDesc;

                    if (Transfer.SRFromInv)
                    {
                        SanadFromInv.SefareshNo = tr.SefareshNo;
                        SanadFromInv.RadyabiNo = tr.RadyabiNo;
                    }
                    else
                    {
                        SanadFromInv.SefareshNo = "";
                        SanadFromInv.RadyabiNo = "";
                    }

                    ListSanadKala.Add(SanadFromInv);
                         
                    
                    SanadKalaEntity SanadToInv = new SanadKalaEntity();
                    SanadToInv.FinancialYear = Transfer.FinancialYear;
                    SanadToInv.GInvID = Transfer.GToInvID;
                    SanadToInv.GKalaID = tr.GKalaID;
                    SanadToInv.OperDate = Transfer.TransferDate;
                    SanadToInv.OperID = Transfer.TransferID;
                    SanadToInv.GOperID = Transfer.GTransferID;
                    SanadToInv.OperKind = 135;
                    SanadToInv.OperNo = Transfer.TransferNo;
                    SanadToInv.OtherCost = 0;
                    SanadToInv.Sadere = 0;
                    SanadToInv.TotalPrice = 0;
                    SanadToInv.Varede = tr.Quantityv1;
                    SanadToInv.SecUnitSadere = 0;
                    SanadToInv.SecUnitVarede = tr.SecUnitQuantity;
                    SanadToInv.GKalaSecUnitID = tr.GKalaSecUnitID;
                    SanadToInv.Descript = tr.TransferItemsDesc;
                    if (Transfer.SRToInv)
                    {
                        SanadToInv.SefareshNo = tr.SefareshNo;
                        SanadToInv.RadyabiNo = tr.RadyabiNo;
                    }
                    else
                    {
                        SanadToInv.SefareshNo = "";
                        SanadToInv.RadyabiNo = "";
                    }
                    ListSanadKala.Add(SanadToInv);
                    
                }
                // No serial rows are cleared here before the two-pass source/destination rewrite.
                foreach (TransferItemsModel tr in Transfer.lstTransferItemsM)
                {
                    foreach (KalaSerialModel rsm in tr.LstSerials)
                    {
                        rsm.Sadere = rsm.Sadere + rsm.Varede;
                        rsm.GInvID = Transfer.GFromInvID;
                        rsm.Varede = 0;
                    }
                    SerialDAL.InsertByKalaSerial(tr.LstSerials, 135, Transfer.GTransferID, SqlCon, SqlTran, DatabaseName);

                    foreach (KalaSerialModel rsm in tr.LstSerials)
                    {
                        rsm.Varede = rsm.Sadere + rsm.Varede;
                        rsm.GInvID = Transfer.GToInvID;
                        rsm.Sadere = 0;
                    }
                    SerialDAL.InsertByKalaSerial(tr.LstSerials, 135, Transfer.GTransferID, SqlCon, SqlTran, DatabaseName);
                }
                
                SanadKalaData.InsertSanadKala_Guid(ListSanadKala, SqlCon, SqlTran, DatabaseName);
                KalaOrderPointDAL.UpdateFromSanadKala(ListSanadKala, SqlCon, SqlTran, DatabaseName);

                // Services are inserted but not costed. The transaction commits right after them,
                // with no voucher.
                foreach (TransferServiceModel ts in Transfer.lstTransferService)
                {
                    ts.GTransferId =Transfer.GTransferID;
                    TransferServiceDAL.Insert(ts, SqlCon, SqlTran, DatabaseName);
                }

                SqlTran.Commit();
                SqlTran = null;
                DorsanexConnectionManager.CloseConnection(SqlCon, SqlTran);
            }
            catch
            {
                SqlTran.Rollback();
                SqlTran = null;
                DorsanexConnectionManager.CloseConnection(SqlCon, SqlTran);
                throw;
            }
            return Transfer.GTransferID;
        }
        /// <summary>
        /// انتخاب یک حواله مجازی
        /// </summary>
        /// <param name="Transfer"></param>
        /// <returns></returns>
        public TransferModel Select(TransferModel Transfer,string DatabaseName="")
        {
            // A null argument returns null without touching the database. Otherwise only
            // GTransferID is read from the argument, and a freshly loaded model is returned.
            if(Transfer!=null)
            {
                TransferModel tbltransferModel = new TransferModel();
                // Header, items and services are read with a null connection and transaction,
                // outside any transaction opened here. Items and services are keyed by the id of
                // the loaded header.
                tbltransferModel = TransferDAL.Select(Transfer.GTransferID, null, null, DatabaseName);
                tbltransferModel.lstTransferItemsM = TransferItemsDAL.SelectByGTransferID(tbltransferModel.GTransferID, null, null, DatabaseName);
                tbltransferModel.lstTransferService = TransferServiceDAL.SelectAllByTransferId(tbltransferModel.GTransferID, null, null, DatabaseName);
                return tbltransferModel;
            }
            return null;
        }
        /// <summary>
        /// انتخاب همه حواله های مجازی
        /// </summary>
        /// <returns></returns>
        public List<TransferModel> SelectAll(string DatabaseName="")
        {
            // Pass-through to the data layer with a null connection and transaction.
            return TransferDAL.SelectAll(null, null, DatabaseName);
        }
        /// <summary>
        /// حذف یک حواله مجازی
        /// </summary>
        /// <param name="Transfer"></param>
        /// <param name="OperKind"></param>
        /// <param name="GuCode"></param>
        public void Delete(TransferModel Transfer, byte OperKind, Guid GuCode,string DatabaseName="")
        {
            // Deletes a transfer and its dependent rows in one transaction. The order is:
            // completion details of the header and of each listed item, serials of kind 135, the
            // request link, services, the voucher, and finally the header. Item details are
            // removed only for the items present in lstTransferItemsM.
            SqlConnection SqlCon = DorsanexConnectionManager.GetConnection(DatabaseName);
            SqlTransaction SqlTran = SqlCon.BeginTransaction();
            try
            {
                TakmilDetailDAL.Delete(Transfer.GTransferID, SqlCon, SqlTran, DatabaseName);
                foreach (TransferItemsModel tr in Transfer.lstTransferItemsM)
                {
                    TakmilDetailDAL.Delete(tr.GTransferItemID, SqlCon, SqlTran, DatabaseName);
                }
                SerialDAL.DeleteByOperation(Transfer.GTransferID, 135, SqlCon, SqlTran, DatabaseName);

                // The request link is released before the header is removed, using the model's
                // GTransferRequestID.
                TransferRequestDAL.ReleaseFromTransfer(Transfer.GTransferRequestID,SqlCon,SqlTran,DatabaseName);
                TransferServiceDAL.DeleteByTransferId(Transfer.GTransferID,SqlCon,SqlTran,DatabaseName);

                // The voucher is deleted with GuCode in the argument position where SaveSanad
                // passes GLastUpDatedBy. The header is deleted last with the caller's OperKind,
                // after the rows keyed to it.
                SanadData.Delete(Transfer.GSanadID, GuCode, SqlCon, SqlTran, DatabaseName);
                TransferDAL.Delete(Transfer, OperKind,SqlCon,SqlTran,DatabaseName);

                SqlTran.Commit();
                SqlTran = null;
                DorsanexConnectionManager.CloseConnection(SqlCon, SqlTran);
            }
            catch
            {
                SqlTran.Rollback();
                SqlTran = null;
                DorsanexConnectionManager.CloseConnection(SqlCon, SqlTran);
                throw;
            }
        }

        /// <summary>
        /// بررسی میشود که انباری در حواله مجازی به عنوان انبار مبدا استفاده شده است یا خیر
        /// </summary>
        /// <param name="Inv"></param>
        /// <returns></returns>
        internal bool SelectByGFromInvIDTop(InvModel Inv,string DatabaseName="")
        {
            // Returns true only when the data layer gives a non-null value whose text parses to 1.
            // Null or any other number gives false, while non-numeric text makes int.Parse throw a
            // FormatException.
            Object result = TransferDAL.SelectByGFromInvIDTop(Inv.GInvID, null, null, DatabaseName);
            if (result != null && int.Parse(result.ToString()) == 1)
                return true;
            else
                return false;
        }
        /// <summary>
        ///  بررسی میشود که انباری در حواله مجازی به عنوان انبار مقصد استفاده شده است یا خیر
        /// </summary>
        /// <param name="Inv"></param>
        /// <returns></returns>
        internal bool SelectByGToInvIDTop(InvModel Inv,string DatabaseName="")
        {
            // Same rule as the source-warehouse check, applied to the destination: null or any
            // value other than 1 yields false.
            Object result = TransferDAL.SelectByGToInvIDTop(Inv.GInvID, null, null, DatabaseName);
            if (result != null && int.Parse(result.ToString()) == 1)
                return true;
            else
                return false;
        }
        /// <summary>
        /// تمام حواله های مجازی را به همراه آیتم هایشان برمی گرداند که در تاریخ تحویل 
        /// آنها قبل از تاریخ جاری باشند
        /// </summary>
        /// <param name="FinancialYear"></param>
        /// <returns>List</returns>
        public List<TransferModel> SelectAllByMonth(int FinancialYear, int Month,string DatabaseName="")
        {
            // Forwards the financial year and month to the data layer with a null connection and
            // transaction.
            return TransferDAL.SelectAllByMonth(FinancialYear, Month, null, null, DatabaseName);
        }
        /// <summary>
        /// تمام حواله های مجازی را به همراه آیتم هایشان برمیگرداند که در تاریخ تحویل آنها قبل از تاریخ جاری باشند
        /// </summary>
        /// <param name="FinancialYear"></param>
        /// <returns>List</returns>
        public List<TransferModel> SelectAllByFinancialYear(int FinancialYear, Guid GuCode,string DatabaseName="")
        {
            // Forwards the year and GuCode to the data layer unchanged, with a null connection and
            // transaction.
            return TransferDAL.SelectAllByFinancialYear(FinancialYear, GuCode, null, null, DatabaseName);
        }

        /// <summary>
        /// آپدیت کردن وضیعت تایید
        /// </summary>
        /// <param name="Transfer"></param>
        /// <returns></returns>
        public void UpdateForOK(TransferModel Transfer,string DatabaseName="")
        {
            // Writes only the approval fields taken from the model: approver, approval date and
            // FinalStatusCode, for the transfer's id. No stock rows, serials or vouchers are
            // touched.
            TransferDAL.UpdateForOK(Transfer.GTransferID, Transfer.GOkBy, Transfer.OkDate, Transfer.FinalStatusCode, null, null, DatabaseName);
        }
        /// <summary>
        /// انتخاب به همراه فاکتور مربوطه و محاسبه مبلغ کالا بر اساس فاکتور
        /// </summary>
        /// <param name="tbltransferModel"></param>
        /// <returns></returns>
        public TransferModel Select_Vije(TransferModel tbltransferModel,string DatabaseName="")
        {
            // Like Select, this returns null for a null argument. It loads items through
            // SelectAllByStatement using the loaded header's TransferDate, and it does not load
            // services.
            if (tbltransferModel != null)
            {
                TransferModel tbltransferModel1 = new TransferModel();
                tbltransferModel1 = TransferDAL.Select(tbltransferModel.GTransferID, null, null, DatabaseName);
                tbltransferModel1.lstTransferItemsM = TransferItemsDAL.SelectAllByStatement(tbltransferModel1.GTransferID, tbltransferModel1.TransferDate, null, null, DatabaseName);
                return tbltransferModel1;
            }
            return null;
        }
        /// <summary>
        /// Select By GTransferRequestID
        /// </summary>
        /// <param name="GTransferRequestID"></param>
        /// <returns></returns>
        public bool SelectByGTransferRequestID(Guid GTransferRequestID,string DatabaseName="")
        {
            // Returns the data layer's bool unchanged.
            return TransferDAL.SelectByGTransferRequestID(GTransferRequestID, null, null, DatabaseName);
        }
        /// <summary>
        /// صدور حواله های مجازی براساس شماره درخواست
        /// </summary>
        /// <param name="TransferRequest"></param>
        /// <param name="FinancialYear"></param>
        /// <returns></returns>
        public bool InsertByGTransferRequestID(TransferRequestModel TransferRequest, int FinancialYear, Guid GuCode,string DatabaseName="")
        {
            // Rebuilds the transfers for a request. Stock rows of kind 135 and old transfers tied
            // to the request are deleted, and the request items are grouped into one draft
            // transfer per source warehouse. Each draft is then numbered and saved with its items,
            // stock rows and serials, all in one transaction. No services or vouchers are written
            // here.
            SqlConnection SqlCon = DorsanexConnectionManager.GetConnection(DatabaseName);
            SqlTransaction SqlTran = SqlCon.BeginTransaction();
            try
            {
                #region Delete Old Transfer

                //Delete Sanads By TransferRequestID
                SanadKalaData.DeleteSanadKalaByTransferRequestID(TransferRequest.GTransferRequestID, 135, SqlCon, SqlTran, DatabaseName);

                //Delete Old Transfer
                TransferDAL.DeleteByGTransferRequestID(TransferRequest.GTransferRequestID, SqlCon, SqlTran, DatabaseName);
                
                #endregion
                #region مشخص نمودن دایره موجودی هر انبار مستقل از دسته بندی و ایجاد یک حواله مجازی پیش نویس برای هر دایره موجودی جدید

                // Example: items A and C from warehouse X and B from warehouse Y produce two
                // transfers, X first then Y, in order of first appearance. An item with an empty
                // warehouse id opens no transfer and matches none in the fill loop, so it is
                // dropped.
                List<TransferModel> ListTransfer = new List<TransferModel>();
                // A new transfer starts only for a warehouse that has no transfer in the list yet,
                // so grouping does not depend on item order. An item with no warehouse opens none.
                foreach (TransferRequestItemsModel Tri in TransferRequest.LstTransferRequestItem)
                {
                    if (Tri.GInvId != Guid.Empty && !ListTransfer.Exists(t => t.GFromInvID == Tri.GInvId))
                    {
                        // Each draft takes its header data and destination warehouse from the
                        // request and its source warehouse from the first matching item. The
                        // created, transfer and registration dates come from AHelper.ToShamsi
                        // applied to the current local time. TransferNo stays empty until
                        // numbering below.
                        TransferModel tm = new TransferModel();
                        tm.AtfNo = TransferRequest.TransferRequestNo;
                        tm.CenterProjectId1 = TransferRequest.CenterProjectId1;
                        tm.CenterProjectId2 = TransferRequest.CenterProjectId2;
                        tm.CreatedDate = AHelper.ToShamsi(DateTime.Now);
                        tm.Description = TransferRequest.Description;
                        tm.FinalStatusCode = 1; //مقادیر: پیش نویس = 1  حواله = 2  حواله رسولی = 3  
                        tm.FinancialYear = FinancialYear;
                        tm.GCompanyID = TransferRequest.GCompanyID;
                        tm.GCreatedBy = GuCode; ;
                        tm.GFromInvID = Tri.GInvId;
                        tm.LastUpdatedDate = "";
                        tm.OkDate = "";
                        tm.LastUpdatedDate = "";
                        tm.LastUpdatedDate = "";
                        tm.MasrafUnitId = TransferRequest.MasrafUnitId;
                        // With SRFromInv false and SRToInv true, the destination stock row will
                        // carry order and tracking numbers. The source row's numbers are set below
                        // regardless of SRFromInv.
                        tm.SRFromInv = false;
                        tm.SRToInv = true;
                        tm.TransferDate = AHelper.ToShamsi(DateTime.Now);
                        tm.RegDate = AHelper.ToShamsi(DateTime.Now);
                        tm.TransferNo = ""; // حواله شماره جدید تنظیم می شود زمانی که برای انبار حواله تولید می شود مقابل آن
                        tm.TahvilDate = "";
                        tm.TahvilGirande = "";
                        tm.TahvilDesc = "";
                        tm.TahvilTime = "00:00";
                        tm.GToInvID = TransferRequest.GToInvID;
                        tm.GTransferRequestID = TransferRequest.GTransferRequestID;
                        tm.GSaleRequestID = TransferRequest.GSaleRequestID;

                        ListTransfer.Add(tm);
                    }
                }

                #endregion
                #region پر کردن هر حواله جدید با آیتم آن

                // Second pass: every request item whose GInvId equals the draft's source warehouse
                // becomes one item of that draft, in request order.
                foreach (TransferModel tm in ListTransfer)
                {
                    tm.lstTransferItemsM = new List<TransferItemsModel>();

                    foreach (TransferRequestItemsModel Tri in TransferRequest.LstTransferRequestItem)
                    {
                        if (tm.GFromInvID != Tri.GInvId) continue;

                        // The item quantity is the request item's ApproveAmount. Secondary
                        // quantity, unit price and stock on hand are zeroed, and GKalaSecUnitID
                        // and GRequestKalaDetailID are Guid.Empty, so each item moves only the
                        // primary quantity.
                        TransferItemsModel ti = new TransferItemsModel();
                        ti.CenterProjectId1 = Tri.CenterProjectId1;
                        ti.CenterProjectId2 = Tri.CenterProjectId2;
                        ti.GCompanyID = Tri.GCompanyID;
                        ti.GKalaID = Tri.GKalaID;
                        ti.GKalaSecUnitID = Guid.Empty;
                        ti.GRequestKalaDetailID = Guid.Empty;
                        ti.GSaleRequestID = Tri.GSaleRequestID;
                        ti.KalaMojodi = 0;
                        ti.MasrafUnitId = Tri.MasrafUnitId;
                        ti.QualityCode = Tri.QualityCode;
                        ti.QuantityDesc = Tri.QuantityDesc;
                        ti.Quantityv1 = Tri.ApproveAmount;
                        ti.RadyabiNo = Tri.RadyabiNo;
                        ti.SecUnitQuantity = 0;
                        ti.SefareshNo = Tri.SefareshNo;
                        ti.TransferItemsDesc = Tri.TransferItemsDesc;
                        ti.UnitPrice = 0;

                        tm.lstTransferItemsM.Add(ti);
                    }
                }

                #endregion
                #region ثبت حواله ها و ایتم های آن ها

                // Each transfer gets its next number from the data layer inside the transaction,
                // just before its own insert. The id returned by that insert then keys its
                // completion detail, items, stock rows and serials.
                foreach (TransferModel tm in ListTransfer)
                {
                    tm.TransferNo = TransferDAL.GetNextNo(FinancialYear, SqlCon, SqlTran, DatabaseName);
                    tm.GTransferID = TransferDAL.Insert(tm, SqlCon, SqlTran, DatabaseName);

                    TakmilDetailDAL.Delete(tm.GTransferID, SqlCon, SqlTran, DatabaseName);
                    tm.MasterTakmilDetail.GOperID = tm.GTransferID;
                    TakmilDetailDAL.Insert(tm.MasterTakmilDetail, SqlCon, SqlTran, DatabaseName);

                    #region ثبت ایتم های حواله جاری

                    List<SanadKalaEntity> ListSanadKala = new List<SanadKalaEntity>();
                    foreach (TransferItemsModel tr in tm.lstTransferItemsM)
                    {
                        // Same per-item order as Insert: drop the old detail, skip non-positive
                        // quantities, insert the item, then point its detail at the new item id.
                        // An item whose ApproveAmount was zero is skipped here.
                        TakmilDetailDAL.Delete(tr.GTransferItemID, SqlCon, SqlTran, DatabaseName);
                        if (tr.Quantityv1 <= 0) continue;

                        tr.GTransferID = tm.GTransferID;
                        tr.GTransferItemID = TransferItemsDAL.Insert(tr, SqlCon, SqlTran, DatabaseName);

                        tr.TakmilDetail.GOperID = tr.GTransferItemID;
                        TakmilDetailDAL.Insert(tr.TakmilDetail, SqlCon, SqlTran, DatabaseName);

                        // Unlike Insert, the source row copies SefareshNo and RadyabiNo without
                        // checking SRFromInv. The destination row still checks SRToInv, which was
                        // set to true when the draft was built.
                        SanadKalaEntity SanadFromInv = new SanadKalaEntity();
                        SanadFromInv.FinancialYear = tm.FinancialYear;
                        SanadFromInv.GInvID = tm.GFromInvID;
                        SanadFromInv.GKalaID = tr.GKalaID;
                        SanadFromInv.OperDate = tm.TransferDate;
                        SanadFromInv.OperID = tm.TransferID;
                        SanadFromInv.GOperID = tm.GTransferID;
                        SanadFromInv.OperKind = 135;
                        SanadFromInv.OperNo = tm.TransferNo;
                        SanadFromInv.OtherCost = 0;
                        SanadFromInv.Sadere = tr.Quantityv1;
                        SanadFromInv.TotalPrice = 0;
                        SanadFromInv.Varede = 0;
                        SanadFromInv.SecUnitSadere = tr.SecUnitQuantity;
                        SanadFromInv.SecUnitVarede = 0;
                        SanadFromInv.GKalaSecUnitID = tr.GKalaSecUnitID;
                        SanadFromInv.Descript = tr.TransferItemsDesc;
                        SanadFromInv.SefareshNo = tr.SefareshNo;
                        SanadFromInv.RadyabiNo = tr.RadyabiNo;

                        ListSanadKala.Add(SanadFromInv);

                        SanadKalaEntity SanadToInv = new SanadKalaEntity();
                        SanadToInv.FinancialYear = tm.FinancialYear;
                        SanadToInv.GInvID = tm.GToInvID;
                        SanadToInv.GKalaID = tr.GKalaID;
                        SanadToInv.OperDate = tm.TransferDate;
                        SanadToInv.OperID = tm.TransferID;
                        SanadToInv.GOperID = tm.GTransferID;
                        SanadToInv.OperKind = 135;
                        SanadToInv.OperNo = tm.TransferNo;
                        SanadToInv.OtherCost = 0;
                        SanadToInv.Sadere = 0;
                        SanadToInv.TotalPrice = 0;
                        SanadToInv.Varede = tr.Quantityv1;
                        SanadToInv.SecUnitSadere = 0;
                        SanadToInv.SecUnitVarede = tr.SecUnitQuantity;
                        SanadToInv.GKalaSecUnitID = tr.GKalaSecUnitID;
                        SanadToInv.Descript = tr.TransferItemsDesc;
                        if (tm.SRToInv)
                        {
                            SanadToInv.SefareshNo = tr.SefareshNo;
                            SanadToInv.RadyabiNo = tr.RadyabiNo;
                        }
                        else
                        {
                            SanadToInv.SefareshNo = "";
                            SanadToInv.RadyabiNo = "";
                        }
                        ListSanadKala.Add(SanadToInv);
                    }

                    #endregion
                    #region Serial

                    // Serials follow the same clear-then-two-pass rewrite as Insert, keyed to this
                    // transfer's id.
                    SerialDAL.DeleteByOperation(tm.GTransferID, 135, SqlCon, SqlTran, DatabaseName);
                    foreach (TransferItemsModel tr in tm.lstTransferItemsM)
                    {
                        foreach (KalaSerialModel rsm in tr.LstSerials)
                        {
                            rsm.Sadere = rsm.Sadere + rsm.Varede;
                            rsm.GInvID = tm.GFromInvID;
                            rsm.Varede = 0;
                        }
                        SerialDAL.InsertByKalaSerial(tr.LstSerials, 135, tm.GTransferID, SqlCon, SqlTran, DatabaseName);

                        foreach (KalaSerialModel rsm in tr.LstSerials)
                        {
                            rsm.Varede = rsm.Sadere + rsm.Varede;
                            rsm.GInvID = tm.GToInvID;
                            rsm.Sadere = 0;
                        }
                        SerialDAL.InsertByKalaSerial(tr.LstSerials, 135, tm.GTransferID, SqlCon, SqlTran, DatabaseName);
                    }

                    #endregion

                    // Stock rows are posted and reorder points updated once per transfer, inside
                    // the loop, rather than once for the whole request.
                    SanadKalaData.InsertSanadKala_Guid(ListSanadKala, SqlCon, SqlTran, DatabaseName);
                    KalaOrderPointDAL.UpdateFromSanadKala(ListSanadKala, SqlCon, SqlTran, DatabaseName);
                }

                #endregion


                SqlTran.Commit();
                SqlTran = null;
                DorsanexConnectionManager.CloseConnection(SqlCon, SqlTran);
            }
            catch
            {
                SqlTran.Rollback();
                SqlTran = null;
                DorsanexConnectionManager.CloseConnection(SqlCon, SqlTran);
                throw;
            }


            // Reached only after Commit, so the method never returns false; failures surface as
            // the rethrown exception.
            return true;
        }

    }
}
