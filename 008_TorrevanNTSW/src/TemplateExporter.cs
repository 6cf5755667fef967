/*
 * Exports lines into copies of an .xlsm template, filling rows 2 to 5001 of the first worksheet in
 * one or more files per call. Write checks every line, each document's consistency, and the
 * product and warehouse codes. It then packs whole documents into files, with one blank row
 * between documents. FillPackage rewrites sheet1.xml in each copy, using RowValues for each kind's
 * column layout and the cell helpers for column letters and values.
 */
using System; using System.Collections.Generic; using System.Globalization; using System.IO; using System.IO.Compression; using System.Linq; using System.Xml.Linq;
namespace Torrevan.NTSW { public static class TemplateExporter
{ const int MaxRows=5000; static readonly XNamespace Ns="http://schemas.openxmlformats.org/spreadsheetml/2006/main";
 public static string TemplateName(ExportKind kind){return kind==ExportKind.Retail?"Retail.xlsm":(kind==ExportKind.Ownership?"Ownership.xlsm":"Production.xlsm");}
 /// <summary>
 /// These counts match the lengths of the arrays RowValues returns, and FillPackage clears only
 /// columns up to this count, so both must change together.
 /// </summary>
 public static int ColumnCount(ExportKind kind){return kind==ExportKind.Retail?13:(kind==ExportKind.Ownership?20:5);}
 public static List<string> Write(string templatesDirectory,string outputDirectory,ExportKind kind,IEnumerable<ExportLine> records,string prefix)
 { string template=Path.Combine(templatesDirectory,TemplateName(kind)); if(!File.Exists(template))throw new FileNotFoundException("فایل قالب یافت نشد",template); if(!Directory.Exists(outputDirectory))Directory.CreateDirectory(outputDirectory);
   // Any invalid line rejects the whole batch, so no file is created for partly valid input.
   var lines=records.ToList(); if(lines.Count==0)throw new System.InvalidOperationException("سندی برای خروجی وجود ندارد."); var invalid=lines.Where(l=>FormatUtil.Validate(l,kind).Count>0).ToList(); if(invalid.Count>0)throw new System.InvalidOperationException("خطای اعتبارسنجی؛ خروجی متوقف شد. تعداد ردیف مشکل‌دار: "+invalid.Count);
   var documents=lines.GroupBy(l=>l.DocumentId).Select(g=>new DocumentGroup{Lines=g.ToList()}).ToList();
   // Only a document's first row carries its date, number, buyer and origin post, so these must
   // agree across its lines. A document larger than one file holds cannot be split and is
   // rejected.
   foreach(var d in documents){ if(d.Lines.Count>MaxRows)throw new System.InvalidOperationException("سند بزرگ‌تر از ظرفیت یک قالب است: "+d.Lines[0].DocumentNo);
    if(d.Lines.Select(l=>l.DocumentDate).Distinct().Count()>1 || d.Lines.Select(l=>l.DocumentNo).Distinct().Count()>1 || d.Lines.Select(l=>FormatUtil.Text(l.OriginPost)).Distinct().Count()>1 || d.Lines.Select(l=>FormatUtil.Text(l.BuyerNationalId)).Distinct().Count()>1)
     throw new System.InvalidOperationException("شماره/تاریخ سند در ردیف‌های یک سند یکسان نیست: "+d.Lines[0].DocumentNo);
    if(d.Lines.Select(l=>l.WarehouseId).Distinct().Count()>1)throw new System.InvalidOperationException("یک فاکتور از چند انبار تشکیل شده؛ قبل از خروجی باید تفکیک شود: "+d.Lines[0].DocumentNo);
    if(d.Lines.GroupBy(l=>FormatUtil.Text(l.CommodityCode)).Any(x=>x.Count()>1))throw new System.InvalidOperationException("شناسه کالای تکراری در سند "+d.Lines[0].DocumentNo+"؛ اقلام هم‌شناسه را بررسی/تجمیع کنید.");
   }
   // Across the batch, one product must map to one commodity code and one warehouse to one postal
   // code. Empty Guids are left out of both checks.
   foreach(var g in lines.Where(l=>l.ProductId!=System.Guid.Empty).GroupBy(l=>l.ProductId)) if(g.Select(l=>FormatUtil.Text(l.CommodityCode)).Distinct().Count()>1) throw new System.InvalidOperationException("برای یک کالای داخلی چند شناسه متفاوت درج شده: "+g.First().ProductName);
   foreach(var g in lines.Where(l=>l.WarehouseId!=System.Guid.Empty).GroupBy(l=>l.WarehouseId)) if(g.Select(l=>FormatUtil.Text(l.OriginPost)).Distinct().Count()>1) throw new System.InvalidOperationException("کد پستی یک انبار در اسناد مختلف متفاوت است.");
   var files=new List<List<ExportLine>>(); var current=new List<ExportLine>();
   // usedRows counts the current file's lines plus the blank rows already between its documents,
   // and gap is the blank row the next document would need. Example: documents of 2000 and 2500
   // lines give 4500+1=4501. A next document of 499 lines needs 4501+1+499=5001, over 5000, so it
   // starts a new file, while 498 lines fit exactly.
   foreach(var d in documents){ int gap=current.Count==0?0:1; int oldDocuments=current.Select(x=>x.DocumentId).Distinct().Count(); int continuation=System.Math.Max(0,oldDocuments-1); int usedRows=current.Count+continuation;
    if(current.Count>0 && usedRows+gap+d.Lines.Count>MaxRows){files.Add(current);current=new List<ExportLine>();} current.AddRange(d.Lines);
   }
   if(current.Count>0)files.Add(current);
   // The path is recorded before filling, so the catch deletes every copy made so far, half-filled
   // ones included, before rethrowing.
   var outputs=new List<string>(); try{ for(int i=0;i<files.Count;i++){ string name=prefix+"_"+kind+"_"+(i+1).ToString("000",CultureInfo.InvariantCulture)+".xlsm"; string path=Path.Combine(outputDirectory,name); if(File.Exists(path))throw new IOException("فایل خروجی از قبل موجود است: "+path); File.Copy(template,path,false); outputs.Add(path); FillPackage(path,kind,files[i]); } return outputs; }
   catch{foreach(var p in outputs){ try{if(File.Exists(p))File.Delete(p);}catch{} } throw; }
 }
 private sealed class DocumentGroup{public List<ExportLine> Lines; public int Slots{get{return Lines.Count+1;}}}
 static void FillPackage(string path,ExportKind kind,List<ExportLine> lines)
 { using(var archive=ZipFile.Open(path,ZipArchiveMode.Update)) { var entry=archive.GetEntry("xl/worksheets/sheet1.xml"); if(entry==null)throw new System.IO.InvalidDataException("شیت اصلی قالب یافت نشد.");
    XDocument doc; using(var s=entry.Open()) doc=XDocument.Load(s,LoadOptions.PreserveWhitespace); XElement sheetData=doc.Root.Element(Ns+"sheetData"); if(sheetData==null)throw new System.IO.InvalidDataException("sheetData وجود ندارد");
    // The template must already contain all 5000 data rows, because rows are only looked up, never
    // created. Clearing drops values, formulas and types but keeps each cell's other attributes,
    // such as style.
    int columnCount=ColumnCount(kind); var rows=sheetData.Elements(Ns+"row").Where(r=>r.Attribute("r")!=null && (int)r.Attribute("r")>=2 && (int)r.Attribute("r")<=5001).ToDictionary(r=>(int)r.Attribute("r"));
    if(rows.Count<MaxRows)throw new System.IO.InvalidDataException("قالب کمتر از ۵۰۰۰ ردیف قابل استفاده دارد");
    foreach(var r in rows.Values) foreach(var cell in r.Elements(Ns+"c").Where(c=>ColumnIndex((string)c.Attribute("r"))<=columnCount)) ClearCell(cell);
    int currentRow=2; System.Guid previousDocumentId=System.Guid.Empty;
    foreach(var l in lines)
    { if(previousDocumentId!=System.Guid.Empty && previousDocumentId!=l.DocumentId) currentRow++; if(currentRow>5001)throw new System.InvalidOperationException("ظرفیت فایل کامل شده است."); bool first=previousDocumentId!=l.DocumentId;
      object[] values=RowValues(kind,l,first); var row=rows[currentRow];
      // Null values are skipped, so header columns on continuation rows stay empty after clearing.
      // A missing cell is inserted before the first cell of a higher column, which keeps the cells
      // in column order.
      for(int i=0;i<values.Length;i++){ if(values[i]==null)continue; string reference=ColumnName(i+1)+currentRow.ToString(CultureInfo.InvariantCulture); var cell=row.Elements(Ns+"c").FirstOrDefault(c=>(string)c.Attribute("r")==reference);
       if(cell==null){cell=new XElement(Ns+"c",new XAttribute("r",reference)); XElement next=row.Elements(Ns+"c").FirstOrDefault(c=>ColumnIndex((string)c.Attribute("r"))>i+1); if(next==null)row.Add(cell);else next.AddBeforeSelf(cell);} SetCell(cell,values[i]);
      }
      previousDocumentId=l.DocumentId; currentRow++;
    }
    // Deleting and recreating the entry makes the saved XML fully replace the old content.
    entry.Delete(); var newEntry=archive.CreateEntry("xl/worksheets/sheet1.xml",CompressionLevel.Optimal); using(var s2=newEntry.Open()) doc.Save(s2,SaveOptions.DisableFormatting);
 } }
 static object[] RowValues(ExportKind k,ExportLine l,bool first)
 { if(k==ExportKind.Production)return new object[]{first?FormatUtil.Text(l.OriginPost):null,first?FormatUtil.Text(l.DocumentDate):null,first?l.Description:null,FormatUtil.Text(l.CommodityCode),l.Quantity};
  if(k==ExportKind.Retail)return new object[]{first?FormatUtil.Text(l.DocumentDate):null,first?l.DocumentNo:null,first?FormatUtil.Text(l.BuyerNationalId):null,first?l.BuyerName:null,first?FormatUtil.Text(l.BuyerMobile):null,first?FormatUtil.Text(l.OriginPost):null,first?l.Description:null,FormatUtil.Text(l.CommodityCode),l.Quantity,l.UnitPrice,l.Discount,l.Extra,l.Tax};
  return new object[]{first?FormatUtil.Text(l.DocumentDate):null,first?l.DocumentNo:null,first?FormatUtil.Text(l.BuyerNationalId):null,first?FormatUtil.Text(l.RoleCode):null,first?l.BuyerName:null,first?FormatUtil.Text(l.BuyerMobile):null,first?FormatUtil.Text(l.OriginPost):null,first?FormatUtil.Text(l.DestinationPost):null,first?FormatUtil.Text(l.ExchangeContractNo):null,first?l.TransportStatus:null,first?FormatUtil.Text(l.WaybillNo):null,first?FormatUtil.Text(l.WaybillDate):null,first?FormatUtil.Text(l.WaybillSerial):null,first?l.Description:null,FormatUtil.Text(l.CommodityCode),l.Quantity,l.UnitPrice,l.Discount,l.Tax,l.Extra};
 }
 /// <summary>
 /// 1 gives A and 26 gives Z. For 27, n=26 gives 'A', then n=1 gives 'A', so the result is AA.
 /// </summary>
 static string ColumnName(int n){string s="";while(n>0){n--;s=((char)('A'+n%26))+s;n/=26;}return s;}
 /// <summary>
 /// "AB12" gives 1, then 1*26+2=28, stopping at the digit. Null, or a reference without letters,
 /// gives 0.
 /// </summary>
 static int ColumnIndex(string cell){int n=0;foreach(char c in cell??""){if(!char.IsLetter(c))break;n=n*26+char.ToUpperInvariant(c)-'A'+1;}return n;}
 static void ClearCell(XElement c){c.Attribute("t")?.Remove();foreach(var child in c.Elements().Where(e=>e.Name==Ns+"v"||e.Name==Ns+"is"||e.Name==Ns+"f").ToList())child.Remove();}
 /// <summary>
 /// decimal, int and long become numeric cells in invariant format. Anything else becomes an inline
 /// string.
 /// </summary>
 static void SetCell(XElement c,object val){ClearCell(c);if(val is decimal||val is int||val is long){c.SetAttributeValue("t","n");c.Add(new XElement(Ns+"v",Convert.ToString(val,CultureInfo.InvariantCulture)));}else{c.SetAttributeValue("t","inlineStr");c.Add(new XElement(Ns+"is",new XElement(Ns+"t",Convert.ToString(val,CultureInfo.InvariantCulture)??"")));}}
}}
