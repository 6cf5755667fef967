using DORSANEX.CommonLibrary;
using System;
using System.Data;
using System.Data.SqlClient;

namespace QuaraVo
{
    /// <summary>
    /// این قسمت برای این نوشته شده تا بتوان آخرین
    /// تغییرات و آپدیت هایی که در دیتابیس سیستم صورت گرفته
    /// بررسی کند که آیا نیاز به فیکس شدن هست یا نه
    /// </summary>
    public partial class FixTables
    {
        #region VersionConfig

        /// <summary>
        /// بدست آوردن شماره ورژن دیتابیس
        /// </summary>
        /// <returns></returns>
        public int GetVersionId()
        {
            int FromVersionId = 0;

            try
            {
                string strQrDbVersion = "SELECT TOP 1 VersionId FROM VersionConfig";
                SqlCommand myCommand = new SqlCommand(strQrDbVersion, SqlCon);

                if (SqlCon.State != ConnectionState.Open)
                    SqlCon.Open();

                // An empty table returns null, and a null or non-numeric value throws here; the
                // catch then leaves the result at 0.
                FromVersionId = int.Parse(myCommand.ExecuteScalar().ToString());

                // Any stored version above 999 is read as 330.
                if (FromVersionId > 999)
                    FromVersionId = 330;
            }
            catch
            {
            }
            finally
            {
                // The connection is closed after each call, even if it was already open before.
                SqlCon.Close();
            }

            return FromVersionId;
        }

        /// <summary>
        ///  چون دیتابیس جدید همواره بالاتر از دیتابیس قدیم -
        /// هست یک واحد کاهش میدهیم تا به دیتابیس قبل بازگردانیم
        /// </summary>
        /// <returns></returns>
        public bool SetVersionIdToLower()
        {
            int VersionId = GetVersionId();
            if (VersionId == 0)
                return false;
            VersionId -= 1;
            // The batch is rebuilt from the lowered version. For example, version 331 becomes 330,
            // which gives batch 33001. A failed read returns 0, and then nothing is written.
            int mnBatchID = (VersionId * 100) + 1;

            bool Result = true;
            try
            {
                // There is no WHERE clause, so every row of VersionConfig is set to these values.
                string strQrDbVersion = "UPDATE VersionConfig SET VersionId = " + VersionId + ", [BatchID] = " + mnBatchID;
                SqlCommand myCommand = new SqlCommand(strQrDbVersion, SqlCon);

                if (SqlCon.State != ConnectionState.Open)
                    SqlCon.Open();

                myCommand.ExecuteNonQuery();
            }
            catch
            {
                Result = false;
            }
            finally
            {
                SqlCon.Close();
            }

            return Result;
        }

        /// <summary>
        /// بدست آوردن شماره بچ دیتابیس
        /// </summary>
        /// <returns></returns>
        public int GetBatchId()
        {
            int lnBatchId = 0;

            try
            {
                string strQrDbVersion = "SELECT TOP 1 BatchId FROM VersionConfig";
                SqlCommand myCommand = new SqlCommand(strQrDbVersion, SqlCon);

                if (SqlCon.State != ConnectionState.Open)
                    SqlCon.Open();

                lnBatchId = int.Parse(myCommand.ExecuteScalar().ToString());
            }
            catch
            {
            }
            finally
            {
                SqlCon.Close();
            }

            return lnBatchId;
        }

        #endregion

        #region Execute

        /// <summary>
        /// اجرای دستور  از سیستم داخل دیتابیس
        /// </summary>
        /// <param name="Command"></param>
        /// <returns></returns>
        private bool ExecuteCommand(string Command)
        {
            bool Result = true;
            try
            {

                SqlCommand myCommand = new SqlCommand(Command, SqlCon);
                if (SqlCon.State != ConnectionState.Open)
                    SqlCon.Open();

                myCommand.ExecuteNonQuery();

            }
            catch
            {
                Result = false;
            }
            finally
            {
                if (SqlCon.State != ConnectionState.Closed)
                    SqlCon.Close();
            }

            return Result;
        }

        #endregion

        #region Delete And Insert Form Menu

        /// <summary>
        /// درج منوی جدید
        /// </summary>
        /// <param name="mCode"></param>
        /// <param name="mParentCode"></param>
        /// <param name="mTitle"></param>
        /// <param name="mType"></param>
        /// <param name="mOrder"></param>
        private void InsertNewMenu(string mCode, string mParentCode, string mTitle, string mType, string mOrder, string url, int NoneFree = 0)
        {
            // This inserts or updates by mCode. Only a new row gets mActive 1, the fixed date and
            // an empty mPrgCode; an existing row keeps its own values for these.
            string UpdateQueryStr = @"IF NOT EXISTS (SELECT TOP 1 1 FROM TUA_Menu WHERE mCode = @mCode)
BEGIN 
    INSERT INTO TUA_Menu ([mCode],[mParentCode],[mTitle],[mType],[mActive],[mDate],[mOrder],[mPrgCode],[NoneFree],[NavigateUrl]) Values 
    (@mCode, @mParentCode, @mTitle, @mType, 1, '1111/01/01', @mOrder, '', @NoneFree , @NavigateUrl) 
END 
ELSE 
BEGIN
    UPDATE TUA_Menu SET [mParentCode] = @mParentCode, [mTitle] = @mTitle, [mOrder] = @mOrder, [mType] = @mType, [NoneFree] = @NoneFree , [NavigateUrl] = @NavigateUrl
    WHERE [mCode] = @mCode 
END";

            // Codes are left-padded to four characters, so "12" is stored as "0012" and longer
            // codes stay unchanged. A null mCode, mParentCode or mType throws here, outside
            // ExecuteMenu's catch.
            ExecuteMenu(UpdateQueryStr,
                new SqlParameter("@mCode", mCode.PadLeft(4, '0')),
                new SqlParameter("@mParentCode", mParentCode.PadLeft(4, '0')),
                new SqlParameter("@mTitle", SqlDbType.NVarChar) { Value = (object)mTitle ?? string.Empty },
                new SqlParameter("@mType", mType.ToUpper()),
                new SqlParameter("@mOrder", (object)mOrder ?? string.Empty),
                new SqlParameter("@NoneFree", NoneFree),
                new SqlParameter("@NavigateUrl", (object)url ?? string.Empty));
        }

        /// <summary>
        /// پاک کردن منوهای بی استفاده
        /// </summary>
        private void Delete_Unuse_Menu(string FromMCode)
        {
            string QueryStr = @"DELETE FROM TUA_Menu WHERE mCode = @mCode";

            // The padding must match InsertNewMenu so that "12" deletes "0012".
            ExecuteMenu(QueryStr, new SqlParameter("@mCode", FromMCode.PadLeft(4, '0')));
        }

        /// <summary>
        /// پاک کردن منوهای که در سیستم اصلی وجود ندارد
        /// </summary>
        private void Delete_Accessibility()
        {
            // Accessibility holds each MCode reversed. If any TUA_Menu MCode is NULL, NOT IN
            // matches nothing and no row is deleted.
            string QueryStr = "DELETE FROM [Accessibility] WHERE REVERSE([MCode]) NOT IN (SELECT [MCode] FROM TUA_Menu)";

            ExecuteMenu(QueryStr);
        }


        /// <summary>
        /// اجرای دستور  از سیستم داخل دیتابیس
        /// </summary>
        /// <param name="Command"></param>
        /// <returns></returns>
        private bool ExecuteMenu(string Command, params SqlParameter[] Parameters)
        {
            bool Result = true;
            try
            {

                // Menu commands run on SqlConfig, not on the SqlCon used by the version routines.
                SqlCommand myCommand = new SqlCommand(Command, SqlConfig);
                if (Parameters != null && Parameters.Length > 0)
                    myCommand.Parameters.AddRange(Parameters);
                if (SqlConfig.State != ConnectionState.Open)
                    SqlConfig.Open();

                myCommand.ExecuteNonQuery();

            }
            catch
            {
                // Errors are swallowed, and callers in this file ignore the returned flag.
                Result = false;
            }
            finally
            {
                if (SqlConfig.State != ConnectionState.Closed)
                    SqlConfig.Close();
            }

            return Result;
        }



        #endregion
    }
}
