/*
 * Reads cheques from one named database whose due-date column falls within a text range, whose
 * amount meets a minimum and whose OperKind is in a fixed set. It adds cash and account names
 * through LEFT JOINs and returns the rows as ChequeDueItem objects, ordered by due date, then
 * larger amount first, then ID. Each call opens and disposes its own connection.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using Torrevan.Agent.Model.Runtime;
namespace Torrevan.Agent.Data.Treasury
{
 public sealed class ChequeDueRepository:IChequeDueRepository
 {
  private readonly SqlConnectionFactory _rootFactory;
  public ChequeDueRepository(SqlConnectionFactory rootFactory){_rootFactory=rootFactory??throw new ArgumentNullException("rootFactory");}
  public IReadOnlyList<ChequeDueItem> GetDueCheques(string databaseName,string fromPersianDate,string toPersianDate,decimal minimumAmount,int maxRows)
  {
   if(string.IsNullOrWhiteSpace(databaseName))throw new ArgumentException("Database name is required.","databaseName");
   // The row count is clamped to 1..2000, so 0 becomes 1 and 5000 becomes 2000, and TOP never gets
   // a zero, negative or unbounded value.
   if(maxRows<1)maxRows=1; if(maxRows>2000)maxRows=2000;
   const string sql=@"
SELECT TOP (@MaxRows)
       c.[ChkdID],c.[GChkdID],c.[CheckNo],c.[SarDate],c.[CheckPrice],c.[OperKind],c.[CheckStatus],
       c.[CheckFor],c.[CheckSubject],cs.[CashName],an.[AccountNo]
FROM [dbo].[tblChkd] c WITH (NOLOCK)
LEFT JOIN [dbo].[Cash] cs WITH (NOLOCK) ON cs.[GCashID]=c.[GCashID]
LEFT JOIN [dbo].[tblAccountNo] an WITH (NOLOCK) ON an.[GAccountId]=c.[GAccountId]
WHERE c.[SarDate] >= @FromDate
  AND c.[SarDate] <= @ToDate
  AND c.[CheckPrice] >= @MinimumAmount
  AND c.[OperKind] IN (100,13,128,129)
ORDER BY c.[SarDate],c.[CheckPrice] DESC,c.[ChkdID];";
   List<ChequeDueItem> result=new List<ChequeDueItem>();
   SqlConnectionFactory factory=_rootFactory.ForDatabase(databaseName,"Torrevan.Agent/ChequeDue");
   using(SqlConnection connection=factory.Create())
   using(SqlCommand command=new SqlCommand(sql,connection))
   {
    command.CommandTimeout=20;
    command.Parameters.Add("@MaxRows",SqlDbType.Int).Value=maxRows;
    // Both bounds are bound as char(10) and compared as text, so the range holds only when they
    // share the stored column's fixed-width layout.
    command.Parameters.Add("@FromDate",SqlDbType.Char,10).Value=fromPersianDate;
    command.Parameters.Add("@ToDate",SqlDbType.Char,10).Value=toPersianDate;
    command.Parameters.Add("@MinimumAmount",SqlDbType.Decimal).Value=minimumAmount;
    command.Parameters["@MinimumAmount"].Precision=18;command.Parameters["@MinimumAmount"].Scale=0;
    connection.Open();
    // SequentialAccess requires reading columns in rising ordinal order, which the initializer
    // does from 0 to 10; reordering the reads would fail. A NULL cheque number becomes an empty
    // string, while other NULL text columns stay null.
    using(SqlDataReader reader=command.ExecuteReader(CommandBehavior.SequentialAccess))
    {
     while(reader.Read())result.Add(new ChequeDueItem{ChequeId=reader.GetInt32(0),ChequeGuid=reader.GetGuid(1),ChequeNo=reader.IsDBNull(2)?string.Empty:reader.GetString(2).Trim(),DueDate=reader.IsDBNull(3)?null:reader.GetString(3).Trim(),Amount=reader.GetDecimal(4),OperKind=reader.IsDBNull(5)?(byte?)null:reader.GetByte(5),CheckStatus=reader.IsDBNull(6)?null:reader.GetString(6).Trim(),ChequeFor=reader.IsDBNull(7)?null:reader.GetString(7),Subject=reader.IsDBNull(8)?null:reader.GetString(8),CashName=reader.IsDBNull(9)?null:reader.GetString(9),AccountNo=reader.IsDBNull(10)?null:reader.GetString(10)});
    }
   }
   return result;
  }
 }
}
