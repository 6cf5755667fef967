/*
 * Runs one of nine fixed, read-only SQL checks against a chosen database and turns each result row
 * into a ControlAlertItem. GetAlerts clamps the row cap, picks the query text from the agent code,
 * binds only the parameters that text mentions, and streams the rows through ReadItem. Every query
 * returns the same seventeen columns in the same order, and ReadItem maps them by position, so a
 * new check must keep that shape. The ToX helpers turn database NULL into Guid.Empty, null or
 * zero.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using Torrevan.Agent.Model.Runtime;

namespace Torrevan.Agent.Data.DataQuality
{
    /// <summary>
    /// Read-only SQL access for the data-quality checks.
    /// </summary>
    public sealed class DataQualityAgentRepository : IDataQualityAgentRepository
    {
        /// <summary>
        /// Root factory kept from construction; each GetAlerts call derives its own per-database
        /// factory from it and never changes this one.
        /// </summary>
        private readonly SqlConnectionFactory _rootFactory;

        // Customers -----------------------------------------------------
        private const string SqlCustomerMissing = @"
SELECT TOP(@MaxRows) c.GCustomerID,CONVERT(nvarchar(50),c.CustomerID),c.CustNo,c.CreatedDate,c.CustName,c.CustNo,N'CUSTOMER',
 0,0,0,0,1,0,ISNULL(c.Status,N''),N'اطلاعات مشتری ناقص است',
 CASE WHEN LEN(LTRIM(RTRIM(ISNULL(c.CustName,N''))))<@MinimumNameLength THEN N'نام ناقص'
      WHEN NULLIF(LTRIM(RTRIM(c.Mobile)),N'') IS NULL AND NULLIF(LTRIM(RTRIM(c.Phone)),N'') IS NULL THEN N'تلفن/موبایل خالی'
      WHEN NULLIF(LTRIM(RTRIM(c.Address)),N'') IS NULL THEN N'آدرس خالی'
      WHEN c.CustomerTaxType<>0 AND NULLIF(LTRIM(RTRIM(c.NationalID)),N'') IS NULL THEN N'شناسه ملی خالی'
      ELSE N'اطلاعات پایه ناقص' END,
 ISNULL(c.Address,N'')
FROM dbo.tblCustomer c WITH(NOLOCK)
WHERE c.DeletedBy IS NULL AND
 (LEN(LTRIM(RTRIM(ISNULL(c.CustName,N''))))<@MinimumNameLength
  OR (NULLIF(LTRIM(RTRIM(c.Mobile)),N'') IS NULL AND NULLIF(LTRIM(RTRIM(c.Phone)),N'') IS NULL)
  OR NULLIF(LTRIM(RTRIM(c.Address)),N'') IS NULL
  OR (c.CustomerTaxType<>0 AND NULLIF(LTRIM(RTRIM(c.NationalID)),N'') IS NULL))
ORDER BY c.CustNo;";

        /// <summary>
        /// The duplicate key is the first non-blank value of NationalID, then Mobile, then the
        /// lowercased, trimmed name. For example, two customers with blank national IDs and the
        /// same mobile share a key, but a customer whose mobile matches another's does not if
        /// either has a national ID. Every member of a group of two or more is returned, with the
        /// group size in Count1. A NULL name with blank ID and mobile gives a NULL key, which can
        /// be grouped but never satisfies the join equality.
        /// </summary>
        private const string SqlCustomerDuplicate = @"
;WITH D AS(
 SELECT COALESCE(NULLIF(LTRIM(RTRIM(NationalID)),N''),NULLIF(LTRIM(RTRIM(Mobile)),N''),LOWER(LTRIM(RTRIM(CustName)))) DupKey,COUNT(*) Cnt
 FROM dbo.tblCustomer WITH(NOLOCK) WHERE DeletedBy IS NULL
 GROUP BY COALESCE(NULLIF(LTRIM(RTRIM(NationalID)),N''),NULLIF(LTRIM(RTRIM(Mobile)),N''),LOWER(LTRIM(RTRIM(CustName)))) HAVING COUNT(*)>1
)
SELECT TOP(@MaxRows) c.GCustomerID,CONVERT(nvarchar(50),c.CustomerID),c.CustNo,c.CreatedDate,c.CustName,c.CustNo,N'CUSTOMER',
 0,0,0,0,d.Cnt,0,ISNULL(c.Status,N''),N'مشتری تکراری',N'کلید تطبیق: '+d.DupKey,N''
FROM dbo.tblCustomer c WITH(NOLOCK) INNER JOIN D d ON d.DupKey=COALESCE(NULLIF(LTRIM(RTRIM(c.NationalID)),N''),NULLIF(LTRIM(RTRIM(c.Mobile)),N''),LOWER(LTRIM(RTRIM(c.CustName))))
WHERE c.DeletedBy IS NULL ORDER BY d.Cnt DESC,c.CustNo;";

        // Suppliers -----------------------------------------------------
        private const string SqlSupplierDuplicate = @"
;WITH D AS(
 SELECT LOWER(LTRIM(RTRIM(SupplierName))) K,COUNT(*) Cnt FROM dbo.Supplier WITH(NOLOCK)
 GROUP BY LOWER(LTRIM(RTRIM(SupplierName))) HAVING COUNT(*)>1
)
SELECT TOP(@MaxRows) s.GSupplierID,CONVERT(nvarchar(50),s.SupplierID),s.SupplierCode,N'',s.SupplierName,s.SupplierCode,N'SUPPLIER',
 0,0,0,0,d.Cnt,0,N'',N'تامین‌کننده تکراری',N'نام تکراری',ISNULL(s.Phone,N'')
FROM dbo.Supplier s WITH(NOLOCK) INNER JOIN D d ON d.K=LOWER(LTRIM(RTRIM(s.SupplierName)))
ORDER BY d.Cnt DESC,s.SupplierCode;";

        // Persons -------------------------------------------------------
        private const string SqlPersonDuplicate = @"
;WITH D AS(
 SELECT ISNULL(NULLIF(LTRIM(RTRIM(PersonCodeMelli)),N''),LOWER(LTRIM(RTRIM(ISNULL(PersonName,N'')+N' '+ISNULL(PersonFamily,N''))))) K,COUNT(*) Cnt
 FROM dbo.Persons WITH(NOLOCK)
 GROUP BY ISNULL(NULLIF(LTRIM(RTRIM(PersonCodeMelli)),N''),LOWER(LTRIM(RTRIM(ISNULL(PersonName,N'')+N' '+ISNULL(PersonFamily,N''))))) HAVING COUNT(*)>1
)
SELECT TOP(@MaxRows) p.GPersonID,CONVERT(nvarchar(50),p.PersonID),ISNULL(p.PersonCode,N''),N'',
 LTRIM(RTRIM(ISNULL(p.PersonName,N'')+N' '+ISNULL(p.PersonFamily,N''))),ISNULL(p.PersonCode,N''),N'PERSON',
 0,0,0,0,d.Cnt,0,N'',N'شخص تکراری',N'کد ملی: '+ISNULL(p.PersonCodeMelli,N''),N''
FROM dbo.Persons p WITH(NOLOCK) INNER JOIN D d ON d.K=ISNULL(NULLIF(LTRIM(RTRIM(p.PersonCodeMelli)),N''),LOWER(LTRIM(RTRIM(ISNULL(p.PersonName,N'')+N' '+ISNULL(p.PersonFamily,N'')))))
ORDER BY d.Cnt DESC,p.PersonID;";

        // Products ------------------------------------------------------
        private const string SqlProductDuplicate = @"
;WITH D AS(
 SELECT COALESCE(NULLIF(LTRIM(RTRIM(barCode)),N''),NULLIF(LTRIM(RTRIM(YektaIdentity)),N''),LOWER(LTRIM(RTRIM(KalaName)))) K,COUNT(*) Cnt
 FROM dbo.tblKala WITH(NOLOCK) WHERE ISNULL(Active,1)=1
 GROUP BY COALESCE(NULLIF(LTRIM(RTRIM(barCode)),N''),NULLIF(LTRIM(RTRIM(YektaIdentity)),N''),LOWER(LTRIM(RTRIM(KalaName)))) HAVING COUNT(*)>1
)
SELECT TOP(@MaxRows) k.GKalaID,CONVERT(nvarchar(50),k.KalaID),k.KalaNo,N'',k.KalaName,k.KalaNo,N'PRODUCT',
 ISNULL(k.SelPrice,0),ISNULL(k.BuyPrice,0),ISNULL(k.SelPrice,0)-ISNULL(k.BuyPrice,0),0,d.Cnt,0,ISNULL(k.KalaStatus,N''),
 N'کالای تکراری',N'بارکد: '+ISNULL(k.barCode,N''),N'شناسه یکتا: '+ISNULL(k.YektaIdentity,N'')
FROM dbo.tblKala k WITH(NOLOCK) INNER JOIN D d ON d.K=COALESCE(NULLIF(LTRIM(RTRIM(k.barCode)),N''),NULLIF(LTRIM(RTRIM(k.YektaIdentity)),N''),LOWER(LTRIM(RTRIM(k.KalaName))))
WHERE ISNULL(k.Active,1)=1 ORDER BY d.Cnt DESC,k.KalaNo;";

        // Orphans -------------------------------------------------------
        private const string SqlOrphan = @"
;WITH X AS(
 SELECT r.GSanadradID GID,CONVERT(nvarchar(50),r.SanadradID) Id,N'آرتیکل سند بدون سند مادر' Title
 FROM dbo.tblSanadrad r WITH(NOLOCK) LEFT JOIN dbo.tblSanad s WITH(NOLOCK) ON s.GSanadID=r.GSanadID WHERE s.GSanadID IS NULL
 UNION ALL
 SELECT d.GSaleFactorDetailID,CONVERT(nvarchar(50),d.SaleFactorDetailID),N'ردیف فاکتور بدون فاکتور مادر'
 FROM dbo.SaleFactorDetail d WITH(NOLOCK) LEFT JOIN dbo.SaleFactorMaster m WITH(NOLOCK) ON m.GSaleFactorMasterID=d.GSaleFactorMasterID WHERE m.GSaleFactorMasterID IS NULL
 UNION ALL
 SELECT ri.GReceiptStockItemID,CONVERT(nvarchar(50),ri.ReceiptStockItemID),N'ردیف رسید بدون رسید مادر'
 FROM dbo.tblReceiptStockItem ri WITH(NOLOCK) LEFT JOIN dbo.tblReceiptStock rs WITH(NOLOCK) ON rs.GReceiptStockID=ri.GReceiptStockID WHERE rs.GReceiptStockID IS NULL
)
SELECT TOP(@MaxRows) GID,Id,Id,N'',Title,N'',N'ORPHAN',0,0,0,0,1,0,N'',Title,N'',N'' FROM X;";

        // Broken references --------------------------------------------
        private const string SqlBrokenReference = @"
;WITH X AS(
 SELECT r.GSanadradID GID,CONVERT(nvarchar(50),r.SanadradID) Id,N'حساب آرتیکل وجود ندارد' Title
 FROM dbo.tblSanadrad r WITH(NOLOCK) LEFT JOIN dbo.tblCoding c WITH(NOLOCK) ON c.GAccID=r.GAccID
 WHERE r.GAccID IS NOT NULL AND c.GAccID IS NULL
 UNION ALL
 SELECT d.GSaleFactorDetailID,CONVERT(nvarchar(50),d.SaleFactorDetailID),N'کالای ردیف فروش وجود ندارد'
 FROM dbo.SaleFactorDetail d WITH(NOLOCK) LEFT JOIN dbo.tblKala k WITH(NOLOCK) ON k.GKalaID=d.GKalaID
 WHERE d.GKalaID IS NOT NULL AND k.GKalaID IS NULL
 UNION ALL
 SELECT ik.GInvKalaId,CONVERT(nvarchar(50),ik.InvKalaId),N'کالای موجودی انبار وجود ندارد'
 FROM dbo.tblInvKala ik WITH(NOLOCK) LEFT JOIN dbo.tblKala k WITH(NOLOCK) ON k.GKalaID=ik.GKalaID
 WHERE ik.GKalaID IS NOT NULL AND k.GKalaID IS NULL
)
SELECT TOP(@MaxRows) GID,Id,Id,N'',Title,N'',N'BROKEN_REFERENCE',0,0,0,0,1,0,N'',Title,N'',N'' FROM X;";

        // Accounting ----------------------------------------------------
        private const string SqlCodingMissing = @"
SELECT TOP(@MaxRows) r.GSanadradID,CONVERT(nvarchar(50),r.SanadradID),s.SanadNo,s.SanadDate,N'آرتیکل حسابداری',N'',N'ACCOUNTING',
 ISNULL(r.Debit,0),ISNULL(r.Credit,0),ISNULL(r.Debit,0)-ISNULL(r.Credit,0),0,1,0,N'',ISNULL(r.Description,N''),
 CASE WHEN r.GAccID IS NULL THEN N'حساب تعیین نشده' ELSE N'حساب در کدینگ وجود ندارد' END,N''
FROM dbo.tblSanadrad r WITH(NOLOCK) INNER JOIN dbo.tblSanad s WITH(NOLOCK) ON s.GSanadID=r.GSanadID
LEFT JOIN dbo.tblCoding c WITH(NOLOCK) ON c.GAccID=r.GAccID
WHERE s.FinancialYear=@FinancialYear AND (r.GAccID IS NULL OR c.GAccID IS NULL)
ORDER BY s.SanadDate DESC,s.SanadNo;";

        /// <summary>
        /// A document of the requested year, or of none, is flagged if it has no stored year or if
        /// the first four characters of SanadDate parse to a different year. A date whose prefix is
        /// not numeric makes TRY_CONVERT return NULL, so the second test alone does not flag it.
        /// </summary>
        private const string SqlInvalidFiscal = @"
SELECT TOP(@MaxRows) s.GSanadID,CONVERT(nvarchar(50),s.SanadID),s.SanadNo,s.SanadDate,N'سند با دوره مالی نامعتبر',N'',N'ACCOUNTING',
 0,0,0,0,1,0,N'',ISNULL(s.SanadDesc,N''),
 N'FinancialYear='+CONVERT(nvarchar(10),ISNULL(s.FinancialYear,0)),N''
FROM dbo.tblSanad s WITH(NOLOCK)
WHERE ISNULL(s.FinancialYear,@FinancialYear)=@FinancialYear AND (s.FinancialYear IS NULL OR TRY_CONVERT(int,LEFT(ISNULL(s.SanadDate,N''),4))<>@FinancialYear)
ORDER BY s.SanadDate DESC;";

        public DataQualityAgentRepository(SqlConnectionFactory rootFactory)
        {
            // A null factory fails here rather than on the first query.
            _rootFactory = rootFactory ?? throw new ArgumentNullException("rootFactory");
        }

        /// <summary>
        /// Results are fully buffered into a list before the connection is disposed, so callers get
        /// a complete set or an exception.
        /// </summary>
        public IReadOnlyList<ControlAlertItem> GetAlerts(string databaseName, string agentCode, int financialYear, DataQualityQueryOptions o)
        {
            o = o ?? new DataQualityQueryOptions();
            // The clamp writes back into the caller's options object: a MaxRows of 0 becomes 1 and
            // 10000 becomes 5000.
            if (o.MaxRows < 1) o.MaxRows = 1;
            if (o.MaxRows > 5000) o.MaxRows = 5000;
            string sql;
            // Matching ignores case because the code is upper-cased first; a null code becomes
            // empty and reaches the default branch, which throws.
            switch ((agentCode ?? "").ToUpperInvariant())
            {
                // A customer is listed if any rule fails, but the reason column names only the
                // first failing rule, in this order: name shorter than MinimumNameLength, both
                // mobile and phone blank, address blank, national ID blank for a nonzero tax type.
                // With a minimum of 3, a two-letter name with no address reports only the name
                // rule.
                case "DATA_QUALITY.CUSTOMER.MISSING_DATA": sql = SqlCustomerMissing; break;
                case "DATA_QUALITY.CUSTOMER.DUPLICATE": sql = SqlCustomerDuplicate; break;
                // Suppliers match on the lowercased, trimmed name alone, and the date column is
                // empty.
                case "DATA_QUALITY.SUPPLIER.DUPLICATE": sql = SqlSupplierDuplicate; break;
                // The key is the national code, or if that is blank, the lowercased "name family"
                // string. Two people with no code and no names both get an empty key and are
                // reported as duplicates of each other.
                case "DATA_QUALITY.PERSON.DUPLICATE": sql = SqlPersonDuplicate; break;
                // Only active products are checked, and a NULL Active counts as active. The key is
                // barcode, then YektaIdentity, then name. Amount is the sell price, CompareAmount
                // is the buy price and Difference is their margin.
                case "DATA_QUALITY.PRODUCT.DUPLICATE": sql = SqlProductDuplicate; break;
                // Lists child rows of three kinds whose parent GUID finds no parent row. A NULL
                // parent GUID also finds none, so such rows are included.
                case "DATA_QUALITY.ORPHAN.RECORD": sql = SqlOrphan; break;
                // Unlike the orphan check, a NULL reference is skipped; only a non-null GUID with
                // no target row is reported.
                case "DATA_QUALITY.BROKEN.REFERENCE": sql = SqlBrokenReference; break;
                // Limited to the requested financial year. Extra1 tells a NULL account apart from
                // one missing from the coding table, and Difference is debit minus credit.
                case "DATA_QUALITY.ACCOUNTING.CODING_MISSING": sql = SqlCodingMissing; break;
                // Extra1 shows the stored year, or 0 when it is NULL.
                case "DATA_QUALITY.INVALID.FISCAL_PERIOD": sql = SqlInvalidFiscal; break;
                default: throw new NotSupportedException("Data-quality agent is not implemented: " + agentCode);
            }

            var result = new List<ControlAlertItem>();
            // The label string uses the agent code as passed, not the upper-cased form used for
            // matching.
            SqlConnectionFactory f = _rootFactory.ForDatabase(databaseName, "Torrevan.Agent/" + agentCode);
            using (SqlConnection c = f.Create())
            using (SqlCommand cmd = new SqlCommand(sql, c))
            {
                cmd.CommandTimeout = 30;
                // Each query gets only the parameters it names: the missing-data query binds
                // @MaxRows and @MinimumNameLength but not @FinancialYear, while the two accounting
                // queries bind @FinancialYear and @MaxRows.
                Add(cmd, sql, "@FinancialYear", SqlDbType.Int, financialYear);
                Add(cmd, sql, "@MaxRows", SqlDbType.Int, o.MaxRows);
                Add(cmd, sql, "@MinimumNameLength", SqlDbType.Int, o.MinimumNameLength);
                c.Open();
                // SequentialAccess requires columns to be read in rising order, which ReadItem's 0
                // to 16 sequence keeps.
                using (SqlDataReader rd = cmd.ExecuteReader(CommandBehavior.SequentialAccess))
                    while (rd.Read()) result.Add(ReadItem(rd));
            }

            return result;
        }

        private static void Add(SqlCommand cmd, string sql, string name, SqlDbType type, object value)
        {
            // The test is a case-insensitive substring search over the whole SQL text, so a name
            // that appears anywhere in the query counts as used.
            if (sql.IndexOf(name, StringComparison.OrdinalIgnoreCase) < 0) return;
            cmd.Parameters.Add(name, type).Value = value ?? DBNull.Value;
        }
        /// <summary>
        /// Same as the overload above, but also sets a size for variable-length types.
        /// </summary>
        private static void Add(SqlCommand cmd, string sql, string name, SqlDbType type, int size, object value)
        {
            if (sql.IndexOf(name, StringComparison.OrdinalIgnoreCase) < 0) return;
            cmd.Parameters.Add(name, type, size).Value = value ?? DBNull.Value;
        }

        /// <summary>
        /// Binds as decimal(28,6), so values with more than six fractional digits are rounded by
        /// the parameter.
        /// </summary>
        private static void AddDecimal(SqlCommand cmd, string sql, string name, decimal value)
        {
            if (sql.IndexOf(name, StringComparison.OrdinalIgnoreCase) < 0) return;
            SqlParameter p = cmd.Parameters.Add(name, SqlDbType.Decimal);
            p.Precision = 28;
            p.Scale = 6;
            p.Value = value;
        }
        /// <summary>
        /// Accepts either a native Guid or any value whose string form parses as one. NULL and
        /// unparsable values both become Guid.Empty.
        /// </summary>
        private static Guid ToGuid(IDataRecord r, int i)
        {
            if (r.IsDBNull(i)) return Guid.Empty;
            object v = r.GetValue(i);
            if (v is Guid) return (Guid)v;
            Guid g; return Guid.TryParse(Convert.ToString(v), out g) ? g : Guid.Empty;
        }
        private static string ToString(IDataRecord r, int i)
        {
            // NULL stays null, while values are trimmed, so an empty string from the query comes
            // back as "" and not null.
            return r.IsDBNull(i) ? null : Convert.ToString(r.GetValue(i)).Trim();
        }
        private static decimal ToDecimal(IDataRecord r, int i)
        {
            // NULL becomes 0, so a missing amount cannot be told apart from a real zero.
            return r.IsDBNull(i) ? 0 : Convert.ToDecimal(r.GetValue(i));
        }
        private static int ToInt(IDataRecord r, int i)
        {
            return r.IsDBNull(i) ? 0 : Convert.ToInt32(r.GetValue(i));
        }
        private static ControlAlertItem ReadItem(IDataRecord rd)
        {
            // Column positions follow the query layout. Count1 holds the group size for duplicate
            // checks and 1 otherwise, and PercentValue and Count2 are 0 in every query.
            return new ControlAlertItem {
                EntityGuid = ToGuid(rd,0), EntityId=ToString(rd,1), Number=ToString(rd,2), Date=ToString(rd,3),
                Name=ToString(rd,4), Code=ToString(rd,5), GroupName=ToString(rd,6), Amount=ToDecimal(rd,7),
                CompareAmount=ToDecimal(rd,8), Difference=ToDecimal(rd,9), PercentValue=ToDecimal(rd,10),
                Count1=ToInt(rd,11), Count2=ToInt(rd,12), Status=ToString(rd,13), Description=ToString(rd,14),
                Extra1=ToString(rd,15), Extra2=ToString(rd,16)
            };
        }
    }
}
