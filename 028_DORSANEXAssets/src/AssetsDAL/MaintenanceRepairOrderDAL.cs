/*
 * Loads the header of one repair order by its id, with the titles of its priority and subject type
 * taken from their lookup tables. Select builds the command, reads at most one row and hands it to
 * ConvertDataRowToObject. When no row matches, the empty model comes back with default ids, zero
 * codes and null strings. The reader is closed before CloseConnection receives the connection and
 * the optional transaction.
 */
using System;
using System.Data;
using DORSANEX.AssetsModel;

using Dorsanex.Data;

namespace DORSANEX.AssetsDAL
{
    public class MaintenanceRepairOrderDAL
    {
        /// <summary>
        /// When no row matches, an empty model is returned rather than null.
        /// </summary>
        public static MaintenanceRepairOrderModel Select(Guid GMaintenanceRepairOrderID, System.Data.SqlClient.SqlConnection sqlcon = null, System.Data.SqlClient.SqlTransaction sqlTran = null, string DatabaseName = "")
        {
            System.Data.SqlClient.SqlCommand cmd = DorsanexConnectionManager.ConfigureCommand(sqlcon, sqlTran, DatabaseName);
            // The LEFT JOINs keep the order even when its priority or subject type has no lookup
            // row; the titles then come back NULL and end up as empty strings.
            cmd.CommandText = @"SELECT        o.GMaintenanceRepairOrderID, o.GCompanyID, o.FinancialYear, o.RepairOrderNo, o.RepairOrderDate, o.PriorityCode, p.PriorityTitle, 
                         o.MaintenanceSubjectTypeCode, st.SubjectTypeTitle, o.SubjectTitle, o.RequestDescription, o.CreatedBy, o.CreatedDate
FROM            MaintenanceRepairOrder AS o LEFT OUTER JOIN
                         MaintenancePriority AS p ON p.PriorityCode = o.PriorityCode LEFT OUTER JOIN
                         MaintenanceSubjectType AS st ON st.MaintenanceSubjectTypeCode = o.MaintenanceSubjectTypeCode
WHERE o.GMaintenanceRepairOrderID = @GMaintenanceRepairOrderID";
            cmd.Parameters.AddWithValue("@GMaintenanceRepairOrderID", GMaintenanceRepairOrderID);
            var MyReader = cmd.ExecuteReader();
            var mylist = new MaintenanceRepairOrderModel();
            if (MyReader.Read())
            {
                mylist = ConvertDataRowToObject(MyReader);
            }
            MyReader.Close();
            DorsanexConnectionManager.CloseConnection(cmd.Connection, sqlTran);

            return mylist;
        }

        /// <summary>
        /// Text columns are read with ToString, so a NULL becomes an empty string. Ids, codes and
        /// dates are set only when the column is not NULL, so a NULL there keeps the property
        /// default.
        /// </summary>
        private static MaintenanceRepairOrderModel ConvertDataRowToObject(IDataReader dr)
        {
            MaintenanceRepairOrderModel mmdl = new MaintenanceRepairOrderModel();

            if (dr["GMaintenanceRepairOrderID"] != System.DBNull.Value) mmdl.GMaintenanceRepairOrderID = Guid.Parse(dr["GMaintenanceRepairOrderID"].ToString());
            if (dr["GCompanyID"] != System.DBNull.Value) mmdl.GCompanyID = Guid.Parse(dr["GCompanyID"].ToString());
            if (dr["FinancialYear"] != System.DBNull.Value) mmdl.FinancialYear = int.Parse(dr["FinancialYear"].ToString());

            mmdl.RepairOrderNo = dr["RepairOrderNo"].ToString();
            mmdl.RepairOrderDate = dr["RepairOrderDate"].ToString();

            if (dr["PriorityCode"] != System.DBNull.Value) mmdl.PriorityCode = int.Parse(dr["PriorityCode"].ToString());
            mmdl.PriorityTitle = dr["PriorityTitle"].ToString();
            if (dr["MaintenanceSubjectTypeCode"] != System.DBNull.Value) mmdl.MaintenanceSubjectTypeCode = int.Parse(dr["MaintenanceSubjectTypeCode"].ToString());
            mmdl.SubjectTypeTitle = dr["SubjectTypeTitle"].ToString();
            mmdl.SubjectTitle = dr["SubjectTitle"].ToString();
            mmdl.RequestDescription = dr["RequestDescription"].ToString();

            if (dr["CreatedBy"] != System.DBNull.Value) mmdl.CreatedBy = Guid.Parse(dr["CreatedBy"].ToString());
            // CreatedDate passes through the value's default text form, which holds no fraction of
            // a second, so milliseconds are lost when it is parsed back; both steps use the
            // current culture.
            if (dr["CreatedDate"] != System.DBNull.Value) mmdl.CreatedDate = DateTime.Parse(dr["CreatedDate"].ToString());

            return mmdl;
        }
    }
}
