/*
 * Reads repair cases, one per repair-order item, either for a whole company or for a single item
 * of an order. Both public methods append their own WHERE clause to the shared SelectCase text and
 * run it on a command from DorsanexConnectionManager. Each row then becomes a
 * MaintenanceRepairCaseListModel through ConvertDataRowToObject, so every column the converter
 * reads must stay in SelectCase. Each method closes its reader before handing the connection and
 * the optional transaction to CloseConnection. The list method yields an empty list when nothing
 * matches, and the single lookup yields an empty model.
 */
using System;
using System.Collections.Generic;
using System.Data;
using DORSANEX.AssetsModel;
using DORSANEX.CommonLibrary;

using Dorsanex.Data;

namespace DORSANEX.AssetsDAL
{
    /// <summary>
    /// All members are static. Each public method passes its optional connection, transaction and
    /// database name unchanged to ConfigureCommand, and passes the transaction again to
    /// CloseConnection.
    /// </summary>
    public class MaintenanceRepairCaseDAL
    {
        /// <summary>
        /// One row per repair-order item, with its titles, its repair attempts counted and costed,
        /// and the workshop of its latest attempt.
        /// </summary>
        const string SelectCase = @"SELECT        o.GCompanyID, o.GMaintenanceRepairOrderID, i.GMaintenanceRepairOrderItemID, o.FinancialYear, o.RepairOrderNo, o.RepairOrderDate, 
                         o.PriorityCode, p.PriorityTitle, o.MaintenanceSubjectTypeCode, st.SubjectTypeTitle, o.SubjectTitle, o.RequestDescription, 
                         i.GKalaID, k.KalaNo, k.KalaName, i.SerialNo, 
                         i.GSourceChattelsID, sc.ChattelsNo AS SourceChattelsNo, sc.ChattelsName AS SourceChattelsName, sc.PlaqueNo AS SourcePlaqueNo, 
                         i.GChattelsID, c.ChattelsNo, c.ChattelsName, c.PlaqueNo, 
                         ft.FailureTypeTitle, rt.RepairTypeTitle, i.CurrentStatusCode, s.StatusTitle AS CurrentStatusTitle, 
                         ISNULL(a.AttemptCount, 0) AS AttemptCount, w.WorkshopName AS LastWorkshopName, i.EstimatedCost, ISNULL(a.ActualCost, 0) AS ActualCost, 
                         i.WarrantyUntil, i.LastActivityDateTime
FROM            MaintenanceRepairOrder AS o INNER JOIN
                         MaintenanceRepairOrderItem AS i ON i.GMaintenanceRepairOrderID = o.GMaintenanceRepairOrderID LEFT OUTER JOIN
                         MaintenancePriority AS p ON p.PriorityCode = o.PriorityCode LEFT OUTER JOIN
                         MaintenanceSubjectType AS st ON st.MaintenanceSubjectTypeCode = o.MaintenanceSubjectTypeCode LEFT OUTER JOIN
                         tblKala AS k ON k.GKalaID = i.GKalaID LEFT OUTER JOIN
                         ChattelsInfo AS sc ON sc.GChattelsID = i.GSourceChattelsID LEFT OUTER JOIN
                         ChattelsInfo AS c ON c.GChattelsID = i.GChattelsID LEFT OUTER JOIN
                         MaintenanceFailureType AS ft ON ft.GMaintenanceFailureTypeID = i.GMaintenanceFailureTypeID LEFT OUTER JOIN
                         MaintenanceRepairType AS rt ON rt.GMaintenanceRepairTypeID = i.GMaintenanceRepairTypeID LEFT OUTER JOIN
                         MaintenanceRepairStatus AS s ON s.StatusCode = i.CurrentStatusCode OUTER APPLY
                         (SELECT COUNT(*) AS AttemptCount, SUM(ActualCost) AS ActualCost FROM MaintenanceRepairAttempt
                          WHERE GMaintenanceRepairOrderItemID = i.GMaintenanceRepairOrderItemID) AS a OUTER APPLY
                         (SELECT TOP 1 mw.WorkshopName FROM MaintenanceRepairAttempt AS ma INNER JOIN
                                 MaintenanceWorkshop AS mw ON mw.GMaintenanceWorkshopID = ma.GMaintenanceWorkshopID
                          WHERE ma.GMaintenanceRepairOrderItemID = i.GMaintenanceRepairOrderItemID ORDER BY ma.AttemptNo DESC) AS w";

        /// <summary>
        /// Every repair case of the company, the newest order first.
        /// </summary>
        public static List<MaintenanceRepairCaseListModel> SelectAll(Guid GCompanyID, System.Data.SqlClient.SqlConnection sqlcon = null, System.Data.SqlClient.SqlTransaction sqlTran = null, string DatabaseName = "")
        {
            System.Data.SqlClient.SqlCommand cmd = DorsanexConnectionManager.ConfigureCommand(sqlcon, sqlTran, DatabaseName);
            // The WHERE text is added after the last OUTER APPLY alias, so it filters the whole
            // joined set. In SelectCase the INNER JOIN drops orders that have no items, and the
            // LEFT JOINs leave a title empty when its lookup row is missing. The first OUTER APPLY
            // always yields one row: an item with attempts costing 100 and 250 gets AttemptCount 2
            // and ActualCost 350, and an item with no attempts gets 0 and a NULL sum that ISNULL
            // turns into 0.
            cmd.CommandText = SelectCase + "\nWHERE o.GCompanyID = @GCompanyID\nORDER BY o.RepairOrderNo DESC";
            cmd.Parameters.AddWithValue("@GCompanyID", GCompanyID);
            var MyReader = cmd.ExecuteReader();
            var mylist = new List<MaintenanceRepairCaseListModel>();
            while (MyReader.Read())
            {
                // Each row is converted while the reader is positioned on it; the model takes its
                // values from the reader, not from a copied row.
                mylist.Add(ConvertDataRowToObject(MyReader));
            }
            // The reader is closed first, because an open reader keeps the connection from running
            // other commands; only then does CloseConnection receive the connection together with
            // sqlTran.
            MyReader.Close();
            DorsanexConnectionManager.CloseConnection(cmd.Connection, sqlTran);

            return mylist;
        }

        /// <summary>
        /// When no row matches, an empty model is returned rather than null.
        /// </summary>
        public static MaintenanceRepairCaseListModel Select(Guid GMaintenanceRepairOrderID, Guid GMaintenanceRepairOrderItemID, System.Data.SqlClient.SqlConnection sqlcon = null, System.Data.SqlClient.SqlTransaction sqlTran = null, string DatabaseName = "")
        {
            System.Data.SqlClient.SqlCommand cmd = DorsanexConnectionManager.ConfigureCommand(sqlcon, sqlTran, DatabaseName);
            // Both keys must match, so an item id that belongs to another order returns no row.
            cmd.CommandText = SelectCase + "\nWHERE o.GMaintenanceRepairOrderID = @GMaintenanceRepairOrderID AND i.GMaintenanceRepairOrderItemID = @GMaintenanceRepairOrderItemID";
            cmd.Parameters.AddWithValue("@GMaintenanceRepairOrderID", GMaintenanceRepairOrderID);
            cmd.Parameters.AddWithValue("@GMaintenanceRepairOrderItemID", GMaintenanceRepairOrderItemID);
            var MyReader = cmd.ExecuteReader();
            // Starts as an empty model, so a miss gives default ids, zero codes and null strings
            // instead of null. On a match, GMaintenanceRepairOrderItemID always equals the
            // requested item id.
            var mylist = new MaintenanceRepairCaseListModel();
            // Only the first row is read; any further row is ignored.
            if (MyReader.Read())
            {
                mylist = ConvertDataRowToObject(MyReader);
            }
            MyReader.Close();
            DorsanexConnectionManager.CloseConnection(cmd.Connection, sqlTran);

            return mylist;
        }

        /// <summary>
        /// NULL columns are left at the model's defaults; LastActivityDate is the Persian date and
        /// time of LastActivityDateTime.
        /// </summary>
        private static MaintenanceRepairCaseListModel ConvertDataRowToObject(IDataReader dr)
        {
            // Text columns are assigned through ToString, and DBNull.ToString() gives an empty
            // string, so after conversion these strings are never null, only empty.
            MaintenanceRepairCaseListModel mmdl = new MaintenanceRepairCaseListModel();

            // Ids, codes and amounts go through their text form and back through Guid.Parse,
            // int.Parse or decimal.Parse, which read the same current-culture text that ToString
            // produced.
            if (dr["GCompanyID"] != System.DBNull.Value) mmdl.GCompanyID = Guid.Parse(dr["GCompanyID"].ToString());
            if (dr["GMaintenanceRepairOrderID"] != System.DBNull.Value) mmdl.GMaintenanceRepairOrderID = Guid.Parse(dr["GMaintenanceRepairOrderID"].ToString());
            if (dr["GMaintenanceRepairOrderItemID"] != System.DBNull.Value) mmdl.GMaintenanceRepairOrderItemID = Guid.Parse(dr["GMaintenanceRepairOrderItemID"].ToString());
            if (dr["FinancialYear"] != System.DBNull.Value) mmdl.FinancialYear = int.Parse(dr["FinancialYear"].ToString());

            mmdl.RepairOrderNo = dr["RepairOrderNo"].ToString();
            mmdl.RepairOrderDate = dr["RepairOrderDate"].ToString();

            if (dr["PriorityCode"] != System.DBNull.Value) mmdl.PriorityCode = int.Parse(dr["PriorityCode"].ToString());
            mmdl.PriorityTitle = dr["PriorityTitle"].ToString();
            if (dr["MaintenanceSubjectTypeCode"] != System.DBNull.Value) mmdl.MaintenanceSubjectTypeCode = int.Parse(dr["MaintenanceSubjectTypeCode"].ToString());
            mmdl.SubjectTypeTitle = dr["SubjectTypeTitle"].ToString();
            mmdl.SubjectTitle = dr["SubjectTitle"].ToString();
            mmdl.RequestDescription = dr["RequestDescription"].ToString();

            if (dr["GKalaID"] != System.DBNull.Value) mmdl.GKalaID = Guid.Parse(dr["GKalaID"].ToString());
            mmdl.KalaNo = dr["KalaNo"].ToString();
            mmdl.KalaName = dr["KalaName"].ToString();
            mmdl.SerialNo = dr["SerialNo"].ToString();

            if (dr["GSourceChattelsID"] != System.DBNull.Value) mmdl.GSourceChattelsID = Guid.Parse(dr["GSourceChattelsID"].ToString());
            mmdl.SourceChattelsNo = dr["SourceChattelsNo"].ToString();
            mmdl.SourceChattelsName = dr["SourceChattelsName"].ToString();
            mmdl.SourcePlaqueNo = dr["SourcePlaqueNo"].ToString();
            if (dr["GChattelsID"] != System.DBNull.Value) mmdl.GChattelsID = Guid.Parse(dr["GChattelsID"].ToString());
            mmdl.ChattelsNo = dr["ChattelsNo"].ToString();
            mmdl.ChattelsName = dr["ChattelsName"].ToString();
            mmdl.PlaqueNo = dr["PlaqueNo"].ToString();

            mmdl.FailureTypeTitle = dr["FailureTypeTitle"].ToString();
            mmdl.RepairTypeTitle = dr["RepairTypeTitle"].ToString();
            if (dr["CurrentStatusCode"] != System.DBNull.Value) mmdl.CurrentStatusCode = int.Parse(dr["CurrentStatusCode"].ToString());
            mmdl.CurrentStatusTitle = dr["CurrentStatusTitle"].ToString();

            // AttemptCount and ActualCost both come out of ISNULL in SelectCase, so these two
            // checks never skip a value.
            if (dr["AttemptCount"] != System.DBNull.Value) mmdl.AttemptCount = int.Parse(dr["AttemptCount"].ToString());
            // This is the workshop of the highest AttemptNo among attempts whose workshop row
            // exists, because the INNER JOIN inside the second OUTER APPLY drops attempts without
            // one. With no such attempt the column is NULL and this becomes an empty string.
            mmdl.LastWorkshopName = dr["LastWorkshopName"].ToString();
            if (dr["EstimatedCost"] != System.DBNull.Value) mmdl.EstimatedCost = decimal.Parse(dr["EstimatedCost"].ToString());
            if (dr["ActualCost"] != System.DBNull.Value) mmdl.ActualCost = decimal.Parse(dr["ActualCost"].ToString());
            mmdl.WarrantyUntil = dr["WarrantyUntil"].ToString();

            if (dr["LastActivityDateTime"] != System.DBNull.Value)
            {
                // A direct cast rather than a parse, so the column has to arrive as a DateTime
                // value.
                mmdl.LastActivityDateTime = (DateTime)dr["LastActivityDateTime"];
                // An activity at 2:05 PM gives the ToShamsi text of its date, a space, then 14:05,
                // because HH is the 24-hour clock. When the column is NULL both fields keep their
                // defaults, DateTime.MinValue and a null string, so LastActivityDate is the one
                // text field that can stay null after conversion.
                mmdl.LastActivityDate = AHelper.ToShamsi(mmdl.LastActivityDateTime) + " " + mmdl.LastActivityDateTime.ToString("HH:mm");
            }

            return mmdl;
        }
    }
}
