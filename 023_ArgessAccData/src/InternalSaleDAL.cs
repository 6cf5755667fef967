using System;

using Dorsanex.Data;

namespace JalnovoAccData
{
    public class InternalSaleDAL
    {
        /// <summary>
        /// Sets the cost lines of the sale issues' own vouchers (OrderKindCode 1) in the range to the
        /// issues' kardex value: the warehouse's credit line and the opposite debit line.
        /// </summary>
        public static void ChaneSanadByKardex(string FromDate, string ToDate, System.Data.SqlClient.SqlConnection sqlcon = null, System.Data.SqlClient.SqlTransaction sqlTran = null, string DatabaseName = "")
        {
            System.Data.SqlClient.SqlCommand cmd = DorsanexConnectionManager.ConfigureCommand(sqlcon, sqlTran, DatabaseName);
            cmd.CommandText = @"UPDATE sr
   SET Credit = CASE WHEN sr.GAccID = i.GAccID THEN k.KardexPrice ELSE sr.Credit END,
       Debit = CASE WHEN sr.GAccID <> i.GAccID THEN k.KardexPrice ELSE sr.Debit END
  FROM tblSanadrad sr
 INNER JOIN tblOrderStock o ON o.GSanadID = sr.GSanadID
 INNER JOIN tblInv i ON i.GInvID = o.GInvID
 CROSS APPLY (SELECT ISNULL(SUM(s.TotalPrice), 0) AS KardexPrice FROM SanadKala s WHERE s.GOperID = o.GOrderStockID AND s.OperKind = 134) k
 WHERE o.OrderKindCode = 1 AND o.OrderStockDate BETWEEN @FromDate AND @ToDate
   AND ((sr.GAccID = i.GAccID AND sr.Credit > 0) OR (sr.GAccID <> i.GAccID AND sr.Debit > 0))";
            cmd.Parameters.AddWithValue("@FromDate", FromDate);
            cmd.Parameters.AddWithValue("@ToDate", ToDate);
            cmd.ExecuteNonQuery();
            DorsanexConnectionManager.CloseConnection(cmd.Connection, sqlTran);
        }
    }
}
