/*
 * Reads, updates and deletes allocation detail rows, each joined to its CalculateTashimCost
 * template row, and rebuilds the per-period allocation data that the reports read. Every method
 * builds its command through DorsanexConnectionManager.ConfigureCommand and ends by passing the
 * connection and the caller's transaction to CloseConnection, so the same connection and
 * transaction can be threaded through several calls. The readers share ConvertDataRowToObject,
 * which relies on all three SELECTs returning the same column list. RebuildByDoreMali runs four
 * steps in a fixed order: clear the period's copied ledger lines, copy them again from the ledger,
 * aggregate them into ABCDoreMaliReport, then derive ABCTashimReport from that aggregate.
 */
using System;
using System.Collections.Generic;
using System.Data;
using DORSANEX.AbcModel;

using Dorsanex.Data;

namespace DORSANEX.AbcData
{
    public class CalculateTashimDetailDAL
    {
        /// <summary>
        /// Returns every detail row with its template's type code and title. Because of the INNER
        /// JOIN, a detail row whose GCalculateTashimID has no matching CalculateTashimCost row is
        /// left out.
        /// </summary>
        public static List<CalculateTashimDetailModel> SelectAll(System.Data.SqlClient.SqlConnection sqlcon = null, System.Data.SqlClient.SqlTransaction sqlTran = null, string DatabaseName = "")
        {
            System.Data.SqlClient.SqlCommand cmd = DorsanexConnectionManager.ConfigureCommand(sqlcon, sqlTran, DatabaseName);
            cmd.CommandText = "SELECT        CalculateTashimCostDetail.GDoreMaliID, CalculateTashimCostDetail.GCalculateTashimDetailID, CalculateTashimCostDetail.GCalculateTashimID, CalculateTashimCostDetail.CheckBox, CalculateTashimCostDetail.OrderNo, \n                         CalculateTashimCostDetail.ResultDesc, CalculateTashimCostDetail.CreatedBy, CalculateTashimCostDetail.CreatedDate, CalculateTashimCostDetail.LastUpdatedBy, CalculateTashimCostDetail.LastUpdatedDate, \n                         CalculateTashimCost.CalculateTypeCode, CalculateTashimCost.CalculateTypeTitle" +
    "\nFROM            CalculateTashimCostDetail INNER JOIN\n                         CalculateTashimCost ON CalculateTashimCostDetail.GCalculateTashimID = CalculateTashimCost.GCalculateTashimID";

            var mylist = new List<CalculateTashimDetailModel>();
            // The finally block makes sure CloseConnection still runs if ExecuteReader or a row
            // conversion throws.
            try
            {
                using (var MyReader = cmd.ExecuteReader())
                {
                    while (MyReader.Read())
                    {
                        mylist.Add(ConvertDataRowToObject(MyReader));
                    }
                }
            }
            finally
            {
                DorsanexConnectionManager.CloseConnection(cmd.Connection, sqlTran);
            }

            return mylist;
        }
        /// <summary>
        /// Looks up one detail row by its ID through the same joined query. If no row matches, a
        /// new default model is returned rather than null, so callers cannot use null to detect a
        /// missing row.
        /// </summary>
        public static CalculateTashimDetailModel Select(Guid GCalculateTashimDetailID, System.Data.SqlClient.SqlConnection sqlcon = null, System.Data.SqlClient.SqlTransaction sqlTran = null, string DatabaseName = "")
        {
            System.Data.SqlClient.SqlCommand cmd = DorsanexConnectionManager.ConfigureCommand(sqlcon, sqlTran, DatabaseName);
            cmd.CommandText = "SELECT        CalculateTashimCostDetail.GDoreMaliID, CalculateTashimCostDetail.GCalculateTashimDetailID, CalculateTashimCostDetail.GCalculateTashimID, CalculateTashimCostDetail.CheckBox, CalculateTashimCostDetail.OrderNo, \n                         CalculateTashimCostDetail.ResultDesc, CalculateTashimCostDetail.CreatedBy, CalculateTashimCostDetail.CreatedDate, CalculateTashimCostDetail.LastUpdatedBy, CalculateTashimCostDetail.LastUpdatedDate, \n                         CalculateTashimCost.CalculateTypeCode, CalculateTashimCost.CalculateTypeTitle" +
    "\nFROM            CalculateTashimCostDetail INNER JOIN\n                         CalculateTashimCost ON CalculateTashimCostDetail.GCalculateTashimID = CalculateTashimCost.GCalculateTashimID " +
    " WHERE GCalculateTashimDetailID = @GCalculateTashimDetailID";
            cmd.Parameters.AddWithValue("@GCalculateTashimDetailID", GCalculateTashimDetailID);
            var mylist = new CalculateTashimDetailModel();
            try
            {
                using (var MyReader = cmd.ExecuteReader())
                {
                    // Only the first row is read; the ID filter is expected to match at most one
                    // row.
                    if (MyReader.Read())
                    {
                        mylist = ConvertDataRowToObject(MyReader);
                    }
                }
            }
            finally
            {
                DorsanexConnectionManager.CloseConnection(cmd.Connection, sqlTran);
            }

            return mylist;
        }

        /// <summary>
        /// Maps one reader row to a model. Each value is converted through ToString and then
        /// parsed, and a column holding DBNull is skipped, so the model property keeps its default
        /// value. The three string columns are assigned without that check, and DBNull.ToString()
        /// turns a NULL into an empty string.
        /// </summary>
        private static CalculateTashimDetailModel ConvertDataRowToObject(IDataReader dr)
        {
            CalculateTashimDetailModel mmdl = new CalculateTashimDetailModel();

            mmdl.CalculateTypeCode = dr["CalculateTypeCode"].ToString();

            mmdl.CalculateTypeTitle = dr["CalculateTypeTitle"].ToString();


            if (dr["CreatedDate"] != System.DBNull.Value) mmdl.CreatedDate = DateTime.Parse(dr["CreatedDate"].ToString());
            if (dr["CreatedBy"] != System.DBNull.Value) mmdl.CreatedBy = Guid.Parse(dr["CreatedBy"].ToString());

            if (dr["LastUpdatedDate"] != System.DBNull.Value) mmdl.LastUpdatedDate = DateTime.Parse(dr["LastUpdatedDate"].ToString());
            if (dr["LastUpdatedBy"] != System.DBNull.Value) mmdl.LastUpdatedBy = Guid.Parse(dr["LastUpdatedBy"].ToString());



            mmdl.ResultDesc = dr["ResultDesc"].ToString();

            if (dr["OrderNo"] != System.DBNull.Value) mmdl.OrderNo = int.Parse(dr["OrderNo"].ToString());
            // A SQL bit column comes back as a bool whose ToString is "True" or "False", which
            // bool.Parse accepts.
            if (dr["CheckBox"] != System.DBNull.Value) mmdl.CheckBox = bool.Parse(dr["CheckBox"].ToString());

            if (dr["GCalculateTashimID"] != System.DBNull.Value) mmdl.GCalculateTashimID = Guid.Parse(dr["GCalculateTashimID"].ToString());
            if (dr["GDoreMaliID"] != System.DBNull.Value) mmdl.GDoreMaliID = Guid.Parse(dr["GDoreMaliID"].ToString());
            if (dr["GCalculateTashimDetailID"] != System.DBNull.Value) mmdl.GCalculateTashimDetailID = Guid.Parse(dr["GCalculateTashimDetailID"].ToString());

            return mmdl;
        }
        /// <summary>
        /// Writes only CheckBox, OrderNo, ResultDesc and LastUpdatedBy from the model. GDoreMaliID,
        /// GCalculateTashimID and the created fields are never changed here. If no row has the
        /// given ID, nothing changes and no error is raised, because the affected-row count is
        /// ignored.
        /// </summary>
        public static void Update(CalculateTashimDetailModel mmdl, System.Data.SqlClient.SqlConnection sqlcon = null, System.Data.SqlClient.SqlTransaction sqlTran = null, string DatabaseName = "")
        {
            System.Data.SqlClient.SqlCommand cmd = DorsanexConnectionManager.ConfigureCommand(sqlcon, sqlTran, DatabaseName);
            cmd.CommandText = @"UPDATE [dbo].[CalculateTashimCostDetail]
   SET [CheckBox] = @CheckBox
      ,[OrderNo] = @OrderNo
      ,[ResultDesc] = @ResultDesc
 
      ,[LastUpdatedBy] = @LastUpdatedBy
      ,[LastUpdatedDate] = @LastUpdatedDate
 WHERE GCalculateTashimDetailID = @GCalculateTashimDetailID";
            cmd.Parameters.AddWithValue("GCalculateTashimDetailID", mmdl.GCalculateTashimDetailID);

            cmd.Parameters.AddWithValue("CheckBox", mmdl.CheckBox);
            cmd.Parameters.AddWithValue("OrderNo", mmdl.OrderNo);
            cmd.Parameters.AddWithValue("ResultDesc", mmdl.ResultDesc);

            cmd.Parameters.AddWithValue("LastUpdatedBy", mmdl.LastUpdatedBy);
            // The stored LastUpdatedDate always comes from the local server clock at call time,
            // and any value set on the model is ignored.
            cmd.Parameters.AddWithValue("LastUpdatedDate", DateTime.Now);
            cmd.ExecuteNonQuery();
            DorsanexConnectionManager.CloseConnection(cmd.Connection, sqlTran);
        }
        /// <summary>
        /// Removes the single detail row with the model's GCalculateTashimDetailID; the model's
        /// other properties are not used.
        /// </summary>
        public static void Delete(CalculateTashimDetailModel mmdl, System.Data.SqlClient.SqlConnection sqlcon = null, System.Data.SqlClient.SqlTransaction sqlTran = null, string DatabaseName = "")
        {
            System.Data.SqlClient.SqlCommand cmd = DorsanexConnectionManager.ConfigureCommand(sqlcon, sqlTran, DatabaseName);
            cmd.CommandText = @"DELETE FROM [dbo].[CalculateTashimCostDetail]
      WHERE GCalculateTashimDetailID = @GCalculateTashimDetailID";
            cmd.Parameters.AddWithValue("GCalculateTashimDetailID", mmdl.GCalculateTashimDetailID);

            cmd.ExecuteNonQuery();
            DorsanexConnectionManager.CloseConnection(cmd.Connection, sqlTran);
        }

        /// <summary>
        /// Makes sure the financial period has one detail row per template, then returns that
        /// period's rows. CreatedBy is written only to rows inserted by this call.
        /// </summary>
        public static List<CalculateTashimDetailModel> SelectByGDoreMaliID(Guid GDoreMaliID, Guid CreatedBy, System.Data.SqlClient.SqlConnection sqlcon = null, System.Data.SqlClient.SqlTransaction sqlTran = null, string DatabaseName = "")
        {

            System.Data.SqlClient.SqlCommand cmd = DorsanexConnectionManager.ConfigureCommand(sqlcon, sqlTran, DatabaseName);

            // 1) Insert missing template rows into CalculateTashimCostDetail for this DoreMali
            // 2) Return list (joined with template) filtered by GDoreMaliID
            cmd.CommandText = @"
INSERT INTO dbo.CalculateTashimCostDetail
(
    GDoreMaliID,
    GCalculateTashimID,
    CheckBox,
    OrderNo,
    CreatedBy
)
SELECT
    @GDoreMaliID,
    T.GCalculateTashimID,
    ISNULL(T.CheckBox, 0),
    ISNULL(T.OrderNo, 0),
    @CreatedBy
FROM dbo.CalculateTashimCost AS T
WHERE NOT EXISTS
(
    SELECT 1
    FROM dbo.CalculateTashimCostDetail AS D
    WHERE D.GDoreMaliID = @GDoreMaliID
      AND D.GCalculateTashimID = T.GCalculateTashimID
);

SELECT        CalculateTashimCostDetail.GDoreMaliID, CalculateTashimCostDetail.GCalculateTashimDetailID, CalculateTashimCostDetail.GCalculateTashimID, CalculateTashimCostDetail.CheckBox, CalculateTashimCostDetail.OrderNo, 
                         CalculateTashimCostDetail.ResultDesc, CalculateTashimCostDetail.CreatedBy, CalculateTashimCostDetail.CreatedDate, CalculateTashimCostDetail.LastUpdatedBy, CalculateTashimCostDetail.LastUpdatedDate, 
                         CalculateTashimCost.CalculateTypeCode, CalculateTashimCost.CalculateTypeTitle
FROM            CalculateTashimCostDetail INNER JOIN
                         CalculateTashimCost ON CalculateTashimCostDetail.GCalculateTashimID = CalculateTashimCost.GCalculateTashimID WHERE GDoreMaliID = @GDoreMaliID";

            // The batch runs the INSERT and then the SELECT in one round trip. Because of NOT
            // EXISTS, a repeat call for the same period inserts nothing and only reads: with
            // templates A and B and an existing row for A, the first call adds B and later calls
            // add nothing. A NULL CheckBox or OrderNo on a template is stored as 0.
            cmd.Parameters.AddWithValue("@GDoreMaliID", GDoreMaliID);
            cmd.Parameters.AddWithValue("@CreatedBy", CreatedBy);
            var mylist = new List<CalculateTashimDetailModel>();
            try
            {
                // The INSERT returns no result set, so the reader returns the rows of the final
                // SELECT.
                using (var MyReader = cmd.ExecuteReader())
                {
                    while (MyReader.Read())
                    {
                        mylist.Add(ConvertDataRowToObject(MyReader));
                    }
                }
            }
            finally
            {
                DorsanexConnectionManager.CloseConnection(cmd.Connection, sqlTran);
            }

            return mylist;
        }
        /// <summary>
        /// Despite the class name, this works on TashimCostSanadrad: it removes every ledger line
        /// copied for the model's GDoreMaliID, so InsertByDoreMali can copy them again without
        /// duplicates.
        /// </summary>
        public static void DeleteByDoreMali(TashimCostSanadradModel mmdl, System.Data.SqlClient.SqlConnection sqlcon = null, System.Data.SqlClient.SqlTransaction sqlTran = null, string DatabaseName = "")
        {
            System.Data.SqlClient.SqlCommand cmd = DorsanexConnectionManager.ConfigureCommand(sqlcon, sqlTran, DatabaseName);
            cmd.CommandText = @"DELETE FROM [dbo].[TashimCostSanadrad]
      WHERE GDoreMaliID = @GDoreMaliID";
            cmd.Parameters.AddWithValue("GDoreMaliID", mmdl.GDoreMaliID);

            cmd.ExecuteNonQuery();
            DorsanexConnectionManager.CloseConnection(cmd.Connection, sqlTran);
        }
        /// <summary>
        /// Copies ledger lines from tblSanadrad into TashimCostSanadrad for one financial period. A
        /// line is copied when its voucher header date lies between the period's FromDate and
        /// ToDate, both inclusive, and it matches at least one ABCAccKindTemplate row of that
        /// period whose account kind has DataResourceCode 1.
        /// </summary>
        public static void InsertByDoreMali(TashimCostSanadradModel mmdl, System.Data.SqlClient.SqlConnection sqlcon = null, System.Data.SqlClient.SqlTransaction sqlTran = null, string DatabaseName = "")
        {
            System.Data.SqlClient.SqlCommand cmd = DorsanexConnectionManager.ConfigureCommand(sqlcon, sqlTran, DatabaseName);
            // In the EXISTS test, each template column must equal the ledger line's column unless
            // it is NULL or the listed literal, in which case that column does not narrow the
            // match. Because EXISTS is used and not a join, a line that matches several templates
            // is still copied only once. NEWID() gives every copy a fresh key, SanadNo is left
            // NULL and SanadDate is taken from the header. If the period ID is not in ABCDoreMali,
            // the join yields nothing and no rows are inserted.
            cmd.CommandText = @"
        INSERT INTO [dbo].[TashimCostSanadrad]
        (
            GTashimCostSanadradID,
            GDoreMaliID,
            Debit,
            Credit,
            AccKind,
            SerialId,
            Description,
            CurrencyPrice,
            CurrencyRate,
            GSanadradID,
            GCompanyID,
            GGSanadradID,
            GAccID,
            GSanadID,
            GSubDetailID,
            GSubDetailID5,
            GSubDetailID6,
            GCurrencyTypeID,
            GSerialId,
            GSubDetailIDVAT,
            MashmolKind,
            VATKind,
            CreatedBy,
            CreatedDate,
            TikStatus,
            TikDate,
            TikRahgiri,
            ArticleTypeCode,
            HasDuplicate,
            TaxId,
            TaxIdDateTime,
            TaxIdUserId,
            SanadNo,
            SanadDate
        )
        SELECT
            NEWID(),
            @GDoreMaliID,
            r.Debit,
            r.Credit,
            r.AccKind,
            r.SerialId,
            r.Description,
            r.CurrencyPrice,
            r.CurrencyRate,
            r.GSanadradID,
            r.GCompanyID,
            r.GGSanadradID,
            r.GAccID,
            r.GSanadID,
            r.GSubDetailID,
            r.GSubDetailID5,
            r.GSubDetailID6,
            r.GCurrencyTypeID,
            r.GSerialId,
            r.GSubDetailIDVAT,
            r.MashmolKind,
            r.VATKind,
            r.CreatedBy,
            r.CreatedDate,
            r.TikStatus,
            r.TikDate,
            r.TikRahgiri,
            r.ArticleTypeCode,
            r.HasDuplicate,
            r.TaxId,
            r.TaxIdDateTime,
            r.TaxIdUserId,
            NULL,
            s.SanadDate
        FROM [dbo].[tblSanadrad] r
        INNER JOIN [dbo].[tblSanad] s ON s.GSanadID = r.GSanadID
        INNER JOIN [dbo].[ABCDoreMali] d ON d.GDoreMaliID = @GDoreMaliID
        WHERE s.SanadDate >= d.FromDate
          AND s.SanadDate <= d.ToDate
          AND EXISTS
          (
              SELECT 1
              FROM [dbo].[ABCAccKindTemplate] t
              INNER JOIN [dbo].[ABCAccKind] ak ON ak.GAccKindID = t.GAccKindID
              WHERE t.GDoreMaliID = @GDoreMaliID
                AND ak.DataResourceCode = 1
                AND (t.GAccID = r.GAccID OR t.GAccID IS NULL OR t.GAccID = '00000000-0000-0000-0000-000000000000')
                AND (t.TafzilID4 = r.GSubDetailID OR t.TafzilID4 IS NULL OR t.TafzilID4 = '00000000-0000-0000-0000-000000000000')
                AND (t.TafzilID5 = r.GSubDetailID5 OR t.TafzilID5 IS NULL OR t.TafzilID5 = '00000000-0000-0000-0000-000000000000')
                AND (t.TafzilID6 = r.GSubDetailID6 OR t.TafzilID6 IS NULL OR t.TafzilID6 = '00000000-0000-0000-0000-000000000000')
          )";
            cmd.Parameters.AddWithValue("GDoreMaliID", mmdl.GDoreMaliID);

            cmd.ExecuteNonQuery();
            DorsanexConnectionManager.CloseConnection(cmd.Connection, sqlTran);
        }
        /// <summary>
        /// Replaces the period's rows in ABCDoreMaliReport with balances taken from
        /// TashimCostSanadrad, so it must run after InsertByDoreMali. The step uses a join, not
        /// EXISTS, so a copied line that matches two templates is counted in the group of each.
        /// </summary>
        private static void RebuildDoreMaliReportByDoreMali(TashimCostSanadradModel mmdl, System.Data.SqlClient.SqlConnection sqlcon = null, System.Data.SqlClient.SqlTransaction sqlTran = null, string DatabaseName = "")
        {
            System.Data.SqlClient.SqlCommand cmd = DorsanexConnectionManager.ConfigureCommand(sqlcon, sqlTran, DatabaseName);

            // RemainPrice is the sum of Debit minus Credit, with NULLs counted as 0. For example,
            // lines (Debit 100, Credit NULL) and (Debit NULL, Credit 30) in one group give 100 +
            // (-30) = 70. NULL sub-detail IDs are replaced with the same literal in the SELECT and
            // in the GROUP BY, so the grouping keys are the stored values. EnterPrice is always
            // written as 0 here.
            cmd.CommandText = @"
DELETE FROM [dbo].[ABCDoreMaliReport]
WHERE GDoreMaliID = @GDoreMaliID;

INSERT INTO [dbo].[ABCDoreMaliReport]
(
    [GDoreMaliID],
    [GCenterProjectID],
    [GAccKindID],
    [GAccID],
    [GTafzilID],
    [GTafzilID5],
    [GTafzilID6],
    [RemainPrice],
    [EnterPrice]
)
SELECT
    t.GDoreMaliID,
    t.GCenterProjectID,
    t.GAccKindID,
    r.GAccID,
    ISNULL(r.GSubDetailID,  '00000000-0000-0000-0000-000000000000'),
    ISNULL(r.GSubDetailID5, '00000000-0000-0000-0000-000000000000'),
    ISNULL(r.GSubDetailID6, '00000000-0000-0000-0000-000000000000'),
    SUM(ISNULL(r.Debit, 0) - ISNULL(r.Credit, 0)) AS RemainPrice,
    CAST(0 AS decimal(18, 0)) AS EnterPrice
FROM [dbo].[ABCAccKindTemplate] t
INNER JOIN [dbo].[ABCAccKind] ak
    ON ak.GAccKindID = t.GAccKindID
INNER JOIN [dbo].[TashimCostSanadrad] r
    ON r.GDoreMaliID = t.GDoreMaliID
   AND (t.GAccID = r.GAccID OR t.GAccID IS NULL OR t.GAccID = '00000000-0000-0000-0000-000000000000')
   AND (t.TafzilID4 = r.GSubDetailID OR t.TafzilID4 IS NULL OR t.TafzilID4 = '00000000-0000-0000-0000-000000000000')
   AND (t.TafzilID5 = r.GSubDetailID5 OR t.TafzilID5 IS NULL OR t.TafzilID5 = '00000000-0000-0000-0000-000000000000')
   AND (t.TafzilID6 = r.GSubDetailID6 OR t.TafzilID6 IS NULL OR t.TafzilID6 = '00000000-0000-0000-0000-000000000000')
WHERE t.GDoreMaliID = @GDoreMaliID
  AND ak.DataResourceCode = 1
GROUP BY
    t.GDoreMaliID,
    t.GCenterProjectID,
    t.GAccKindID,
    r.GAccID,
    ISNULL(r.GSubDetailID,  '00000000-0000-0000-0000-000000000000'),
    ISNULL(r.GSubDetailID5, '00000000-0000-0000-0000-000000000000'),
    ISNULL(r.GSubDetailID6, '00000000-0000-0000-0000-000000000000');";

            // The DELETE and INSERT run as one batch on one command, so the period's old report
            // rows are gone before the new aggregates are inserted.
            cmd.Parameters.AddWithValue("GDoreMaliID", mmdl.GDoreMaliID);
            cmd.ExecuteNonQuery();
            DorsanexConnectionManager.CloseConnection(cmd.Connection, sqlTran);
        }

        /// <summary>
        /// Replaces the period's ABCTashimReport rows using ABCDoreMaliReport as input, so it must
        /// run after RebuildDoreMaliReportByDoreMali.
        /// </summary>
        private static void RebuildDirectTashimReportByDoreMali(TashimCostSanadradModel mmdl, System.Data.SqlClient.SqlConnection sqlcon = null, System.Data.SqlClient.SqlTransaction sqlTran = null, string DatabaseName = "")
        {
            System.Data.SqlClient.SqlCommand cmd = DorsanexConnectionManager.ConfigureCommand(sqlcon, sqlTran, DatabaseName);

            // RemainPrice goes into one column chosen by CostKindCode. With code 1 and RemainPrice
            // 70, DirectPaymentPrice is 70 and DirectSarbarPrice is 0; code 2 gives the reverse;
            // any other code gives 0 in both. DirectCostPrice copies EnterPrice, which the
            // previous step writes as 0, so within one rebuild it is 0 for every row.
            cmd.CommandText = @"
DELETE FROM [dbo].[ABCTashimReport]
WHERE GDoreMaliID = @GDoreMaliID;

INSERT INTO [dbo].[ABCTashimReport]
(
    [GDoreMaliID],
    [GCenterProjectID],
    [GAccKindID],
    [CostKindCode],
    [DataResourceCode],
    [GAccID],
    [GTafzilID],
    [GTafzilID5],
    [GTafzilID6],
    [DirectPaymentPrice],
    [DirectSarbarPrice],
    [DirectCostPrice]
)
SELECT
    r.GDoreMaliID,
    r.GCenterProjectID,
    r.GAccKindID,
    ak.CostKindCode,
    ak.DataResourceCode,
    r.GAccID,
    r.GTafzilID,
    r.GTafzilID5,
    r.GTafzilID6,
    CASE WHEN ak.CostKindCode = 1 THEN r.RemainPrice ELSE 0 END AS DirectPaymentPrice,
    CASE WHEN ak.CostKindCode = 2 THEN r.RemainPrice ELSE 0 END AS DirectSarbarPrice,
    r.EnterPrice AS DirectCostPrice
FROM [dbo].[ABCDoreMaliReport] r
INNER JOIN [dbo].[ABCAccKind] ak
    ON ak.GAccKindID = r.GAccKindID
WHERE r.GDoreMaliID = @GDoreMaliID
  AND ak.DataResourceCode = 1;";

            cmd.Parameters.AddWithValue("GDoreMaliID", mmdl.GDoreMaliID);
            cmd.ExecuteNonQuery();
            DorsanexConnectionManager.CloseConnection(cmd.Connection, sqlTran);
        }

        /// <summary>
        /// Runs the full rebuild for one financial period. Each step reads what the previous one
        /// wrote, so the order delete, copy, aggregate, derive must be kept. Each step receives
        /// cmd.Connection and the chosen transaction, so all four run on the same connection.
        /// </summary>
        public static void RebuildByDoreMali(TashimCostSanadradModel mmdl, System.Data.SqlClient.SqlConnection sqlcon = null, System.Data.SqlClient.SqlTransaction sqlTran = null, string DatabaseName = "")
        {
            System.Data.SqlClient.SqlCommand cmd = DorsanexConnectionManager.ConfigureCommand(sqlcon, sqlTran, DatabaseName);

            System.Data.SqlClient.SqlTransaction transaction;
            // Without a caller transaction a local one is started here, so the four steps commit
            // or roll back together; with a caller transaction the caller commits or rolls it
            // back.
            if (sqlTran == null)
            {
                transaction = cmd.Connection.BeginTransaction();
            }
            else
            {
                transaction = sqlTran;
            }

            try
            {
                DeleteByDoreMali(mmdl, cmd.Connection, transaction, DatabaseName);
                InsertByDoreMali(mmdl, cmd.Connection, transaction, DatabaseName);
                RebuildDoreMaliReportByDoreMali(mmdl, cmd.Connection, transaction, DatabaseName);
                RebuildDirectTashimReportByDoreMali(mmdl, cmd.Connection, transaction, DatabaseName);
                // Commits only a transaction started here; a caller-supplied transaction is left
                // for the caller.
                if (sqlTran == null) transaction.Commit();
            }
            catch
            {
                // Rolls back only a transaction started here, then rethrows the original exception
                // so the caller sees the failure.
                if (sqlTran == null) transaction.Rollback();
                throw;
            }
            finally
            {
                // CloseConnection is given the caller's transaction, not the local one. When the
                // caller supplied none, this gets null, the same as the single-step methods
                // receive when called without a transaction.
                DorsanexConnectionManager.CloseConnection(cmd.Connection, sqlTran);
            }
        }
    }
}
