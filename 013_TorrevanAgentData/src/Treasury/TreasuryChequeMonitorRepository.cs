/*
 * Runs five cheque-monitoring queries against one named database. Each public method passes a
 * fixed WHERE fragment, a connection label and one boundary date to the shared Query helper. Query
 * splices the fragment into a single SELECT template, adds the minimum-amount filter and a clamped
 * TOP, and maps the wider column set into TreasuryChequeMonitorItem objects, ordered by due date,
 * then larger amount first, then ID. Every boundary is bound as @BoundaryDate, and only the
 * fragment decides whether it acts as an upper or a lower limit.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using Torrevan.Agent.Model.Runtime;
namespace Torrevan.Agent.Data.Treasury
{
 public sealed class TreasuryChequeMonitorRepository:ITreasuryChequeMonitorRepository
 {
  private readonly SqlConnectionFactory _rootFactory;
  public TreasuryChequeMonitorRepository(SqlConnectionFactory rootFactory){_rootFactory=rootFactory??throw new ArgumentNullException("rootFactory");}
  /// <summary>
  /// Uses an upper bound on the receipt-date column, with the same OperKind set as the due-cheque
  /// query.
  /// </summary>
  public IReadOnlyList<TreasuryChequeMonitorItem> GetStuckInCashbox(string databaseName,string receiptDateTo,decimal minimumAmount,int maxRows)
  {return Query(databaseName,"Torrevan.Agent/ChequeStuckCashbox","\nc.[OperKind] IN (100,13,128,129)\nAND c.[DaryaftDate] <= @BoundaryDate",
   "@BoundaryDate",receiptDateTo,minimumAmount,maxRows);}
  /// <summary>
  /// A row passes only when both date columns are NULL, empty or whitespace-only, because NULLIF
  /// turns a trimmed empty string into NULL.
  /// </summary>
  public IReadOnlyList<TreasuryChequeMonitorItem> GetBankDepositPending(string databaseName,string dueDateTo,decimal minimumAmount,int maxRows)
  {return Query(databaseName,"Torrevan.Agent/ChequeBankDepositPending",
   "\nc.[OperKind] = 120\nAND c.[SarDate] <= @BoundaryDate\nAND NULLIF(LTRIM(RTRIM(c.[VosolDate])), '') IS NULL\nAND NULLIF(LTRIM(RTRIM(c.[VakhastFromBankDate])), '') IS NULL",
   "@BoundaryDate",dueDateTo,minimumAmount,maxRows);}
  /// <summary>
  /// ISNULL treats a NULL registration flag as 0, so rows with no flag are reported along with rows
  /// flagged 0.
  /// </summary>
  public IReadOnlyList<TreasuryChequeMonitorItem> GetMissingSayadRegistration(string databaseName,string dueDateTo,decimal minimumAmount,int maxRows)
  {return Query(databaseName,"Torrevan.Agent/ChequeSayad",
   "\nISNULL(c.[IsRegSayad],0)=0\nAND c.[SarDate] <= @BoundaryDate\nAND c.[OperKind] IN (100,13,119,120,128,129)",
   "@BoundaryDate",dueDateTo,minimumAmount,maxRows);}
  /// <summary>
  /// Needs a non-blank return-to-customer date on or before the bound and a blank
  /// return-from-customer date.
  /// </summary>
  public IReadOnlyList<TreasuryChequeMonitorItem> GetReturnFollowup(string databaseName,string returnDateTo,decimal minimumAmount,int maxRows)
  {return Query(databaseName,"Torrevan.Agent/ChequeReturnFollowup",
   "\nc.[OperKind] = 127\nAND NULLIF(LTRIM(RTRIM(c.[ReturnToCustomerDate])), '') IS NOT NULL\nAND c.[ReturnToCustomerDate] <= @BoundaryDate\nAND NULLIF(LTRIM(RTRIM(c.[ReturnFromCustomerDate])), '') IS NULL",
   "@BoundaryDate",returnDateTo,minimumAmount,maxRows);}
  /// <summary>
  /// This is the only lower bound. The first non-blank protest date, taking the bank date before
  /// the customer date, must be on or after the given date. A row with both dates blank yields NULL
  /// and is excluded.
  /// </summary>
  public IReadOnlyList<TreasuryChequeMonitorItem> GetProtested(string databaseName,string protestDateFrom,decimal minimumAmount,int maxRows)
  {return Query(databaseName,"Torrevan.Agent/ChequeProtest",
   "\nc.[OperKind] IN (125,126)\nAND COALESCE(NULLIF(LTRIM(RTRIM(c.[VakhastFromBankDate])), ''), NULLIF(LTRIM(RTRIM(c.[VakhastFromCustomerDate])), '')) >= @BoundaryDate",
   "@BoundaryDate",protestDateFrom,minimumAmount,maxRows);}
  private IReadOnlyList<TreasuryChequeMonitorItem> Query(string databaseName,string applicationName,string whereClause,string boundaryParameterName,string boundaryDate,decimal minimumAmount,int maxRows)
  {
   if(string.IsNullOrWhiteSpace(databaseName))throw new ArgumentException("Database name is required.","databaseName");
   if(maxRows<1)maxRows=1; if(maxRows>2000)maxRows=2000;
   const string sqlTemplate=@"
SELECT TOP (@MaxRows)
       c.[ChkdID],c.[GChkdID],c.[CheckNo],c.[SarDate],c.[CheckPrice],c.[OperKind],c.[CheckStatus],
       c.[DaryaftDate],c.[ReturnToCustomerDate],c.[ReturnFromCustomerDate],
       c.[VakhastFromBankDate],c.[VakhastFromCustomerDate],c.[VosolDate],
       c.[IsRegSayad],c.[SayadDate],c.[SayadPeygiriNo],
       c.[CheckFor],c.[CheckSubject],cs.[CashName],an.[AccountNo]
FROM [dbo].[tblChkd] c WITH (NOLOCK)
LEFT JOIN [dbo].[Cash] cs WITH (NOLOCK) ON cs.[GCashID]=c.[GCashID]
LEFT JOIN [dbo].[tblAccountNo] an WITH (NOLOCK) ON an.[GAccountId]=c.[GAccountId]
WHERE c.[CheckPrice] >= @MinimumAmount
  AND {0}
ORDER BY c.[SarDate],c.[CheckPrice] DESC,c.[ChkdID];";
   // The fragment is inserted verbatim after "AND", and each fragment joins its terms with AND
   // only, so no parentheses are needed; a fragment with a top-level OR would need them. The
   // boundary value itself stays a parameter and never enters the text.
   string sql=string.Format(sqlTemplate,whereClause);
   List<TreasuryChequeMonitorItem> result=new List<TreasuryChequeMonitorItem>();
   SqlConnectionFactory factory=_rootFactory.ForDatabase(databaseName,applicationName);
   using(SqlConnection connection=factory.Create())
   using(SqlCommand command=new SqlCommand(sql,connection))
   {
    command.CommandTimeout=20;
    command.Parameters.Add("@MaxRows",SqlDbType.Int).Value=maxRows;
    // The caller supplies the parameter name, and it must match the placeholder used in that
    // caller's fragment.
    command.Parameters.Add(boundaryParameterName,SqlDbType.Char,10).Value=boundaryDate;
    command.Parameters.Add("@MinimumAmount",SqlDbType.Decimal).Value=minimumAmount;
    command.Parameters["@MinimumAmount"].Precision=18;command.Parameters["@MinimumAmount"].Scale=0;
    connection.Open();
    // SequentialAccess requires reading ordinals 0 to 19 in order, as the initializer does. Moving
    // a read or adding a column out of order would fail.
    using(SqlDataReader reader=command.ExecuteReader(CommandBehavior.SequentialAccess))
    {
     while(reader.Read())result.Add(new TreasuryChequeMonitorItem{
      ChequeId=reader.GetInt32(0),ChequeGuid=reader.GetGuid(1),ChequeNo=reader.IsDBNull(2)?string.Empty:reader.GetString(2).Trim(),DueDate=reader.IsDBNull(3)?null:reader.GetString(3).Trim(),Amount=reader.GetDecimal(4),OperKind=reader.IsDBNull(5)?(byte?)null:reader.GetByte(5),CheckStatus=reader.IsDBNull(6)?null:reader.GetString(6).Trim(),
      ReceiptDate=reader.IsDBNull(7)?null:reader.GetString(7).Trim(),ReturnToCustomerDate=reader.IsDBNull(8)?null:reader.GetString(8).Trim(),ReturnFromCustomerDate=reader.IsDBNull(9)?null:reader.GetString(9).Trim(),ProtestFromBankDate=reader.IsDBNull(10)?null:reader.GetString(10).Trim(),ProtestFromCustomerDate=reader.IsDBNull(11)?null:reader.GetString(11).Trim(),CollectionDate=reader.IsDBNull(12)?null:reader.GetString(12).Trim(),
      IsRegisteredInSayad=reader.IsDBNull(13)?(bool?)null:reader.GetBoolean(13),SayadDate=reader.IsDBNull(14)?null:reader.GetString(14).Trim(),SayadTrackingNo=reader.IsDBNull(15)?null:reader.GetString(15).Trim(),
      ChequeFor=reader.IsDBNull(16)?null:reader.GetString(16),Subject=reader.IsDBNull(17)?null:reader.GetString(17),CashName=reader.IsDBNull(18)?null:reader.GetString(18),AccountNo=reader.IsDBNull(19)?null:reader.GetString(19)});
    }
   }
   return result;
  }
 }
}
