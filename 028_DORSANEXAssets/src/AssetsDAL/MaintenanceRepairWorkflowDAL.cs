/*
 * Drives the scrap step of a repair item: listing a company's items that wait for scrap, and
 * recording the scrap of one of them. SelectWaitingForScrap fills a MaintenanceScrapOperationModel
 * per item with what the scrap needs, among them the latest attempt, the source inventory, the
 * quantity and the company's scrap order kind. The caller adds ScrapDescription and passes the
 * same model to InsertScrap. InsertScrap moves the item from WaitingForScrap to Scrapped and
 * inserts the MaintenanceScrapOperation row in one batch, reporting whether both steps took place.
 */
using System;
using System.Collections.Generic;
using System.Data;
using DORSANEX.AssetsModel;

using Dorsanex.Data;

namespace DORSANEX.AssetsDAL
{
    public class MaintenanceRepairWorkflowDAL
    {
        /// <summary>
        /// The company's repair-order items whose inspection sent them to scrap, with their latest
        /// attempt, the inventory that holds the part and the scrap order kind of the maintenance
        /// settings.
        /// </summary>
        public static List<MaintenanceScrapOperationModel> SelectWaitingForScrap(Guid GCompanyID, System.Data.SqlClient.SqlConnection sqlcon = null, System.Data.SqlClient.SqlTransaction sqlTran = null, string DatabaseName = "")
        {
            System.Data.SqlClient.SqlCommand cmd = DorsanexConnectionManager.ConfigureCommand(sqlcon, sqlTran, DatabaseName);
            // Only items whose CurrentStatusCode equals WaitingForScrap (8) are returned, in
            // ascending order number. MaintenanceSetting is joined on the company alone, so each
            // row carries the company's ScrapOrderKindCode; without a settings row it is NULL and
            // the model keeps 0. The first OUTER APPLY sums all attempt costs, giving 0 when there
            // are none. The second OUTER APPLY picks the attempt with the highest AttemptNo, so
            // attempts 1, 2 and 3 give the id of attempt 3, and no attempts give NULL.
            cmd.CommandText = @"SELECT        o.GCompanyID, o.GMaintenanceRepairOrderID, i.GMaintenanceRepairOrderItemID, la.GMaintenanceRepairAttemptID, o.RepairOrderNo, o.RepairOrderDate, 
                         o.PriorityCode, p.PriorityTitle, o.MaintenanceSubjectTypeCode, st.SubjectTypeTitle, o.SubjectTitle, 
                         i.GKalaID, k.SerialForce, i.GKalaSerialID, i.Quantity, i.GChattelsID, c.AssetsStatusCode, c.GcbID, c.GstID, 
                         ft.FailureTypeTitle, rt.RepairTypeTitle, ISNULL(a.ActualCost, 0) AS ActualCost, i.CurrentStatusCode, s.StatusTitle AS CurrentStatusTitle, 
                         i.GSourceInvID, inv.InvName AS SourceInventoryTitle, ms.ScrapOrderKindCode, ok.OrderKindName AS ScrapOrderKindName
FROM            MaintenanceRepairOrder AS o INNER JOIN
                         MaintenanceRepairOrderItem AS i ON i.GMaintenanceRepairOrderID = o.GMaintenanceRepairOrderID LEFT OUTER JOIN
                         MaintenancePriority AS p ON p.PriorityCode = o.PriorityCode LEFT OUTER JOIN
                         MaintenanceSubjectType AS st ON st.MaintenanceSubjectTypeCode = o.MaintenanceSubjectTypeCode LEFT OUTER JOIN
                         tblKala AS k ON k.GKalaID = i.GKalaID LEFT OUTER JOIN
                         ChattelsInfo AS c ON c.GChattelsID = i.GChattelsID LEFT OUTER JOIN
                         MaintenanceFailureType AS ft ON ft.GMaintenanceFailureTypeID = i.GMaintenanceFailureTypeID LEFT OUTER JOIN
                         MaintenanceRepairType AS rt ON rt.GMaintenanceRepairTypeID = i.GMaintenanceRepairTypeID LEFT OUTER JOIN
                         MaintenanceRepairStatus AS s ON s.StatusCode = i.CurrentStatusCode LEFT OUTER JOIN
                         tblInv AS inv ON inv.GInvID = i.GSourceInvID LEFT OUTER JOIN
                         MaintenanceSetting AS ms ON ms.GCompanyID = o.GCompanyID LEFT OUTER JOIN
                         StockOrderKind AS ok ON ok.OrderKindCode = ms.ScrapOrderKindCode OUTER APPLY
                         (SELECT SUM(ActualCost) AS ActualCost FROM MaintenanceRepairAttempt
                          WHERE GMaintenanceRepairOrderItemID = i.GMaintenanceRepairOrderItemID) AS a OUTER APPLY
                         (SELECT TOP 1 GMaintenanceRepairAttemptID FROM MaintenanceRepairAttempt
                          WHERE GMaintenanceRepairOrderItemID = i.GMaintenanceRepairOrderItemID ORDER BY AttemptNo DESC) AS la
WHERE o.GCompanyID = @GCompanyID AND i.CurrentStatusCode = @WaitingForScrap
ORDER BY o.RepairOrderNo";
            cmd.Parameters.AddWithValue("@GCompanyID", GCompanyID);
            // The status is sent as a parameter from MaintenanceRepairStatus, so this filter and
            // the UPDATE in InsertScrap follow the same constant.
            cmd.Parameters.AddWithValue("@WaitingForScrap", MaintenanceRepairStatus.WaitingForScrap);
            var MyReader = cmd.ExecuteReader();
            var mylist = new List<MaintenanceScrapOperationModel>();
            while (MyReader.Read())
            {
                mylist.Add(ConvertDataRowToObject(MyReader));
            }
            // The reader is closed before CloseConnection, as in the other readers, so the
            // connection is free when it is handed on.
            MyReader.Close();
            DorsanexConnectionManager.CloseConnection(cmd.Connection, sqlTran);

            return mylist;
        }

        /// <summary>
        /// Records the scrap of an item still waiting for it and takes the item out of the repair
        /// cycle, in one transaction. Returns false when the item no longer waits for scrap.
        /// </summary>
        public static bool InsertScrap(MaintenanceScrapOperationModel mmdl, Guid CreatedBy, System.Data.SqlClient.SqlConnection sqlcon = null, System.Data.SqlClient.SqlTransaction sqlTran = null, string DatabaseName = "")
        {
            System.Data.SqlClient.SqlCommand cmd = DorsanexConnectionManager.ConfigureCommand(sqlcon, sqlTran, DatabaseName);
            // XACT_ABORT ON makes any runtime error roll back the whole transaction, so the status
            // change and the scrap row are written together or not at all. The UPDATE matches only
            // while the item still has status WaitingForScrap. A second call for an already
            // scrapped item therefore updates 0 rows, @@ROWCOUNT is 0, the INSERT is skipped and
            // an empty transaction commits.
            cmd.CommandText = @"SET XACT_ABORT ON
BEGIN TRANSACTION
UPDATE [dbo].[MaintenanceRepairOrderItem]
   SET [CurrentStatusCode] = @Scrapped
      ,[LastActivityDateTime] = @CreatedDate
 WHERE GMaintenanceRepairOrderItemID = @GMaintenanceRepairOrderItemID AND CurrentStatusCode = @WaitingForScrap
IF @@ROWCOUNT = 1
INSERT INTO [dbo].[MaintenanceScrapOperation]
           ([GMaintenanceScrapOperationID], [GMaintenanceRepairOrderItemID], [GMaintenanceRepairAttemptID], [ScrapOrderKindCode], [GSourceInvID], [Quantity], [ScrapDescription], [CreatedBy], [CreatedDate])
     VALUES
           (NEWID(), @GMaintenanceRepairOrderItemID, @GMaintenanceRepairAttemptID, @ScrapOrderKindCode, @GSourceInvID, @Quantity, @ScrapDescription, @CreatedBy, @CreatedDate)
COMMIT TRANSACTION";
            cmd.Parameters.AddWithValue("GMaintenanceRepairOrderItemID", mmdl.GMaintenanceRepairOrderItemID);
            cmd.Parameters.AddWithValue("GMaintenanceRepairAttemptID", mmdl.GMaintenanceRepairAttemptID);
            cmd.Parameters.AddWithValue("ScrapOrderKindCode", mmdl.ScrapOrderKindCode);
            cmd.Parameters.AddWithValue("GSourceInvID", mmdl.GSourceInvID);
            cmd.Parameters.AddWithValue("Quantity", mmdl.Quantity);
            // A null description is stored as an empty string, so this parameter always carries a
            // value.
            cmd.Parameters.AddWithValue("ScrapDescription", (object)mmdl.ScrapDescription ?? string.Empty);
            cmd.Parameters.AddWithValue("CreatedBy", CreatedBy);
            // A single timestamp serves as both the item's LastActivityDateTime and the scrap
            // row's CreatedDate, so the two values match exactly.
            cmd.Parameters.AddWithValue("CreatedDate", DateTime.Now);
            // Scrapped (9) is written and WaitingForScrap (8) is required; the second value must
            // match the one SelectWaitingForScrap filters on, or listed items could never be
            // scrapped.
            cmd.Parameters.AddWithValue("Scrapped", MaintenanceRepairStatus.Scrapped);
            cmd.Parameters.AddWithValue("WaitingForScrap", MaintenanceRepairStatus.WaitingForScrap);
            // ExecuteNonQuery adds up the rows of the UPDATE and the INSERT. That gives 1 + 1 = 2
            // when the scrap is recorded and 0 when the item no longer waits, so only a full
            // success returns true.
            int rows = cmd.ExecuteNonQuery();
            DorsanexConnectionManager.CloseConnection(cmd.Connection, sqlTran);

            return rows > 1;
        }

        /// <summary>
        /// Ids, codes, amounts and flags are set only when the column is not NULL; text columns go
        /// through ToString and become empty strings on NULL.
        /// </summary>
        private static MaintenanceScrapOperationModel ConvertDataRowToObject(IDataReader dr)
        {
            MaintenanceScrapOperationModel mmdl = new MaintenanceScrapOperationModel();

            if (dr["GCompanyID"] != System.DBNull.Value) mmdl.GCompanyID = Guid.Parse(dr["GCompanyID"].ToString());
            if (dr["GMaintenanceRepairOrderID"] != System.DBNull.Value) mmdl.GMaintenanceRepairOrderID = Guid.Parse(dr["GMaintenanceRepairOrderID"].ToString());
            if (dr["GMaintenanceRepairOrderItemID"] != System.DBNull.Value) mmdl.GMaintenanceRepairOrderItemID = Guid.Parse(dr["GMaintenanceRepairOrderItemID"].ToString());
            // Keeps its default when the item has no attempt; InsertScrap writes whatever this
            // property holds into GMaintenanceRepairAttemptID.
            if (dr["GMaintenanceRepairAttemptID"] != System.DBNull.Value) mmdl.GMaintenanceRepairAttemptID = Guid.Parse(dr["GMaintenanceRepairAttemptID"].ToString());

            mmdl.RepairOrderNo = dr["RepairOrderNo"].ToString();
            mmdl.RepairOrderDate = dr["RepairOrderDate"].ToString();

            if (dr["PriorityCode"] != System.DBNull.Value) mmdl.PriorityCode = int.Parse(dr["PriorityCode"].ToString());
            mmdl.PriorityTitle = dr["PriorityTitle"].ToString();
            if (dr["MaintenanceSubjectTypeCode"] != System.DBNull.Value) mmdl.MaintenanceSubjectTypeCode = int.Parse(dr["MaintenanceSubjectTypeCode"].ToString());
            mmdl.SubjectTypeTitle = dr["SubjectTypeTitle"].ToString();
            mmdl.SubjectTitle = dr["SubjectTitle"].ToString();

            if (dr["GKalaID"] != System.DBNull.Value) mmdl.GKalaID = Guid.Parse(dr["GKalaID"].ToString());
            // bool.Parse accepts only the text True or False, so SerialForce has to come back as a
            // boolean value.
            if (dr["SerialForce"] != System.DBNull.Value) mmdl.SerialForce = bool.Parse(dr["SerialForce"].ToString());
            if (dr["GKalaSerialID"] != System.DBNull.Value) mmdl.GKalaSerialID = Guid.Parse(dr["GKalaSerialID"].ToString());
            // The order item's quantity, which InsertScrap records as the scrapped quantity.
            if (dr["Quantity"] != System.DBNull.Value) mmdl.Quantity = decimal.Parse(dr["Quantity"].ToString());
            if (dr["GChattelsID"] != System.DBNull.Value) mmdl.GChattelsID = Guid.Parse(dr["GChattelsID"].ToString());
            if (dr["AssetsStatusCode"] != System.DBNull.Value) mmdl.AssetsStatusCode = int.Parse(dr["AssetsStatusCode"].ToString());
            if (dr["GcbID"] != System.DBNull.Value) mmdl.GcbID = Guid.Parse(dr["GcbID"].ToString());
            if (dr["GstID"] != System.DBNull.Value) mmdl.GstID = Guid.Parse(dr["GstID"].ToString());

            mmdl.FailureTypeTitle = dr["FailureTypeTitle"].ToString();
            mmdl.RepairTypeTitle = dr["RepairTypeTitle"].ToString();
            if (dr["ActualCost"] != System.DBNull.Value) mmdl.ActualCost = decimal.Parse(dr["ActualCost"].ToString());
            if (dr["CurrentStatusCode"] != System.DBNull.Value) mmdl.CurrentStatusCode = int.Parse(dr["CurrentStatusCode"].ToString());
            mmdl.CurrentStatusTitle = dr["CurrentStatusTitle"].ToString();

            if (dr["GSourceInvID"] != System.DBNull.Value) mmdl.GSourceInvID = Guid.Parse(dr["GSourceInvID"].ToString());
            mmdl.SourceInventoryTitle = dr["SourceInventoryTitle"].ToString();
            // Read from the company's maintenance settings, not from the item; InsertScrap stores
            // it on the scrap row.
            if (dr["ScrapOrderKindCode"] != System.DBNull.Value) mmdl.ScrapOrderKindCode = int.Parse(dr["ScrapOrderKindCode"].ToString());
            mmdl.ScrapOrderKindName = dr["ScrapOrderKindName"].ToString();

            return mmdl;
        }
    }
}
