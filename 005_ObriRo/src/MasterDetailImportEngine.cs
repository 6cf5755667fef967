/*
 * Imports spreadsheet rows as header-detail documents, where rows sharing a document number become
 * one master row plus one detail row each. Validate checks that the group column is mapped, that a
 * detail column exists, and that header fields agree within each document. Save reruns Validate,
 * then inside one serializable transaction checks both target tables with Preflight, rejects
 * existing document numbers, and writes through Insert. Physical supplies the column lists that
 * Preflight and the system-field lookup both use.
 */
using System; using System.Collections.Generic; using System.Data; using System.Data.SqlClient; using System.Linq;
namespace ObriRo{public static class MasterDetailImportEngine{
 /// <summary>
 /// Null cells read as an empty string, so a blank cell and a missing cell compare equal during
 /// validation.
 /// </summary>
 static string Raw(DataRow row,Mapping m){return row.IsNull(m.SourceIndex)?"":Convert.ToString(row[m.SourceIndex]);}
 static object Value(DataRow row,Mapping m){return ImportEngine.ConvertValue(Raw(row,m),m.Field);}
 /// <summary>
 /// The grouping key is the invariant-culture text of the converted value, trimmed, so numeric or
 /// date keys do not vary with the thread culture.
 /// </summary>
 static string Key(object o){return Convert.ToString(o,System.Globalization.CultureInfo.InvariantCulture).Trim();}
 /// <summary>
 /// Starts from the generic per-column validation and returns early when the group column or every
 /// detail column is unmapped, because the per-row checks below need both. Error row numbers add 2
 /// to the index, counting the header row and one-based numbering.
 /// </summary>
 public static ValidationResult Validate(DocumentDefinition doc,DataTable excel,List<Mapping> mappings){var r=ImportEngine.Validate(excel,mappings);var group=mappings.FirstOrDefault(m=>m.Field.TargetRole==ColumnTargetRole.Master && m.Field.Name.Equals(doc.GroupField,StringComparison.OrdinalIgnoreCase));if(group==null){r.Errors.Add("ستون کلید گروه‌بندی سند نگاشت نشده: "+doc.GroupField);r.ErrorRows++;return r;}if(!mappings.Any(m=>m.Field.TargetRole==ColumnTargetRole.Detail)){r.Errors.Add("حداقل یک ستون جزئیات لازم است");r.ErrorRows++;return r;}
 var masterByDocument=new Dictionary<string,Dictionary<string,string>>(StringComparer.OrdinalIgnoreCase);
 // The first row seen for a document sets each master field's value. A later row that differs
 // (ignoring case) adds an error but does not replace the stored value, so every row is compared
 // with the first. For example, rows for "A" with values "X", "Y", "X" give one error, on the
 // second row.
 for(int i=0;i<excel.Rows.Count;i++){var doc0=Raw(excel.Rows[i],group).Trim();if(string.IsNullOrWhiteSpace(doc0)){r.Errors.Add("ردیف "+(i+2)+": شماره سند خالی است");r.ErrorRows++;continue;}Dictionary<string,string> snapshot;if(!masterByDocument.TryGetValue(doc0,out snapshot)){snapshot=new Dictionary<string,string>(StringComparer.OrdinalIgnoreCase);masterByDocument.Add(doc0,snapshot);}foreach(var m in mappings.Where(x=>x.Field.TargetRole==ColumnTargetRole.Master)){var current=Raw(excel.Rows[i],m).Trim();string prev;if(snapshot.TryGetValue(m.Field.Name,out prev)&&!string.Equals(prev,current,StringComparison.OrdinalIgnoreCase)){r.Errors.Add("ردیف "+(i+2)+": اطلاعات سربرگ سند "+doc0+" در فیلد "+m.Field.Caption+" یکسان نیست");r.ErrorRows++;}else snapshot[m.Field.Name]=current;}}return r;}
 /// <summary>
 /// Maps each insertable column name to its type name, skipping identity and computed columns. An
 /// empty result means the table was not found.
 /// </summary>
 internal static Dictionary<string,string> Physical(SqlConnection cn,SqlTransaction tx,string schema,string table){var result=new Dictionary<string,string>(StringComparer.OrdinalIgnoreCase);using(var cmd=new SqlCommand(@"SELECT c.name,t.name FROM sys.columns c JOIN sys.tables x ON x.object_id=c.object_id JOIN sys.schemas s ON s.schema_id=x.schema_id JOIN sys.types t ON t.user_type_id=c.user_type_id WHERE s.name=@schema AND x.name=@table AND c.is_identity=0 AND c.is_computed=0 AND c.system_type_id<>189",cn,tx)){cmd.Parameters.AddWithValue("@schema",schema);cmd.Parameters.AddWithValue("@table",table);using(var rd=cmd.ExecuteReader())while(rd.Read())result.Add(rd.GetString(0),rd.GetString(1));}return result;}
 /// <summary>
 /// Fails if the table is missing, if any provided name is not an insertable column, or if a
 /// non-nullable column with no default is not provided. All such missing columns are listed in a
 /// single error.
 /// </summary>
 internal static void Preflight(SqlConnection cn,SqlTransaction tx,string schema,string table,IEnumerable<string> provided){var physical=Physical(cn,tx,schema,table);if(physical.Count==0)throw new InvalidOperationException("جدول مقصد پیدا نشد: "+schema+"."+table);var set=new HashSet<string>(provided,StringComparer.OrdinalIgnoreCase);foreach(var c in set)if(!physical.ContainsKey(c))throw new InvalidOperationException("فیلد مقصد موجود نیست: "+table+"."+c);var missing=new List<string>();using(var cmd=new SqlCommand("SELECT col.name FROM sys.columns col JOIN sys.tables tab ON col.object_id=tab.object_id JOIN sys.schemas sch ON sch.schema_id=tab.schema_id WHERE sch.name=@schema AND tab.name=@table AND col.is_nullable=0 AND col.is_identity=0 AND col.is_computed=0 AND col.default_object_id=0 AND col.system_type_id<>189",cn,tx)){cmd.Parameters.AddWithValue("@schema",schema);cmd.Parameters.AddWithValue("@table",table);using(var rd=cmd.ExecuteReader())while(rd.Read())if(!set.Contains(rd.GetString(0)))missing.Add(rd.GetString(0));}if(missing.Count>0)throw new InvalidOperationException("ستون‌های اجباری بدون مقدار در "+table+": "+string.Join("، ",missing));}
 /// <summary>
 /// Column names go through Settings.Quote and values through numbered parameters, and null becomes
 /// DBNull.
 /// </summary>
 internal static void Insert(SqlConnection cn,SqlTransaction tx,string schema,string table,Dictionary<string,object> values){var cols=values.Keys.ToList();var sql="INSERT INTO "+Settings.Quote(schema)+"."+Settings.Quote(table)+" ("+string.Join(",",cols.Select(Settings.Quote))+") VALUES ("+string.Join(",",cols.Select((_,i)=>"@p"+i))+")";using(var cmd=new SqlCommand(sql,cn,tx)){for(int i=0;i<cols.Count;i++)cmd.Parameters.AddWithValue("@p"+i,values[cols[i]]??DBNull.Value);cmd.ExecuteNonQuery();}}
 /// <summary>
 /// Any validation error aborts before connecting, and the message shows at most eight errors.
 /// </summary>
 public static int Save(ImportTable table,DocumentDefinition doc,DataTable excel,List<Mapping> mappings){var v=Validate(doc,excel,mappings);if(v.ErrorRows>0)throw new InvalidOperationException("خطاهای فایل: "+string.Join("؛ ",v.Errors.Take(8)));
 if(!doc.AllowDirectImport)throw new InvalidOperationException("ثبت مستقیم این نوع سند غیرفعال است؛ باید از مسیر ثبت و اعتبارسنجی اصلی زیرسیستم آلفا استفاده شود. این محدودیت مانع ایجاد فاکتور یا سند ناقص می‌شود.");
 // First cannot fail here because Validate already required the group mapping.
 var master=mappings.Where(m=>m.Field.TargetRole==ColumnTargetRole.Master).ToList();var detail=mappings.Where(m=>m.Field.TargetRole==ColumnTargetRole.Detail).ToList();var group=master.First(m=>m.Field.Name.Equals(doc.GroupField,StringComparison.OrdinalIgnoreCase));
 // Rows are grouped by converted value, while Validate compared raw trimmed text.
 var groups=excel.Rows.Cast<DataRow>().GroupBy(r=>Key(Value(r,group)),StringComparer.OrdinalIgnoreCase).ToList();
 // Serializable isolation, together with the lock hints below, holds the checked key ranges until
 // commit.
 using(var cn=new SqlConnection(Settings.Target)){cn.Open();using(var tx=cn.BeginTransaction(System.Data.IsolationLevel.Serializable)){try{
 // Names already supplied by mappings or key fields are passed to SystemFields.ForTable, and its
 // returned columns are appended to the payload.
 var masterAuto=SystemFields.ForTable(Physical(cn,tx,table.Schema,table.Name),master.Select(m=>m.Field.Name).Concat(new[]{doc.MasterKeyField}));
 var detailAuto=SystemFields.ForTable(Physical(cn,tx,doc.DetailSchema,doc.DetailTable),detail.Select(m=>m.Field.Name).Concat(new[]{doc.DetailForeignKeyField,doc.DetailNewGuidField}));
 var masterPayload=master.Select(m=>m.Field.Name).Concat(new[]{doc.MasterKeyField}).Concat(masterAuto.Keys).ToList();
 // Only the detail payload drops empty names, so an unset new-guid field is left out.
 var detailPayload=detail.Select(m=>m.Field.Name).Concat(new[]{doc.DetailForeignKeyField,doc.DetailNewGuidField}).Where(x=>!string.IsNullOrEmpty(x)).Concat(detailAuto.Keys).ToList();
 Preflight(cn,tx,table.Schema,table.Name,masterPayload);Preflight(cn,tx,doc.DetailSchema,doc.DetailTable,detailPayload);
 // For each document, a locked count rejects a number that already exists in the master table.
 // Master values come from the group's first row, which Validate made consistent. System values
 // are assigned after mapped ones, so they win on overlap. Every detail row gets the new master
 // Guid as its foreign key. For example, documents A (2 rows) and B (1 row) give 2 master and 3
 // detail inserts.
 foreach(var g in groups){using(var dup=new SqlCommand("SELECT COUNT(1) FROM "+Settings.Quote(table.Schema)+"."+Settings.Quote(table.Name)+" WITH (UPDLOCK,HOLDLOCK) WHERE "+Settings.Quote(doc.GroupField)+"=@doc",cn,tx)){dup.Parameters.AddWithValue("@doc",g.Key);if(Convert.ToInt32(dup.ExecuteScalar())>0)throw new InvalidOperationException("شماره سند قبلاً وجود دارد: "+g.Key);}var key=Guid.NewGuid();var masterValues=master.ToDictionary(m=>m.Field.Name,m=>Value(g.First(),m),StringComparer.OrdinalIgnoreCase);masterValues[doc.MasterKeyField]=key;foreach(var kv in masterAuto)masterValues[kv.Key]=kv.Value;Insert(cn,tx,table.Schema,table.Name,masterValues);foreach(var row in g){var detailValues=detail.ToDictionary(m=>m.Field.Name,m=>Value(row,m),StringComparer.OrdinalIgnoreCase);detailValues[doc.DetailForeignKeyField]=key;foreach(var kv in detailAuto)detailValues[kv.Key]=kv.Value;if(!string.IsNullOrWhiteSpace(doc.DetailNewGuidField))detailValues[doc.DetailNewGuidField]=Guid.NewGuid();Insert(cn,tx,doc.DetailSchema,doc.DetailTable,detailValues);}}
 // Returns the spreadsheet row count, which equals the detail rows inserted. Any failure rolls
 // back everything, including documents already written.
 tx.Commit();return excel.Rows.Count;}catch{tx.Rollback();throw;}}}}}}
