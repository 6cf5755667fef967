using System; using System.Collections.Generic; using System.IO; using System.Linq; using System.Security.Cryptography; using System.Text; using System.Xml.Linq;
namespace Torrevan.NTSW {
public sealed class LocalMappings { private string filename; private readonly Dictionary<string,string> values=new Dictionary<string,string>(StringComparer.OrdinalIgnoreCase);
 private bool customerColumnsShown=true;
 private LocalMappings(string file){filename=file;}
 /// <summary>
 /// The file name is a hash of server and database names, so each connection keeps its own
 /// mappings; '/' and '+' are replaced so the name is a valid file name.
 /// </summary>
 public static LocalMappings Open(ConnectionOptions opt){string dir=Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),"Torrevan","NTSW");Directory.CreateDirectory(dir);string text=opt.Server+"|"+opt.SalesDatabase+"|"+opt.ProductionDatabase;string hash=Convert.ToBase64String(SHA256.Create().ComputeHash(Encoding.UTF8.GetBytes(text))).Replace("/","_").Replace("+","-");var result=new LocalMappings(Path.Combine(dir,hash+".xml"));if(File.Exists(result.filename)){var d=XDocument.Load(result.filename);foreach(var e in d.Root.Elements("item"))result.values[(string)e.Attribute("key")]=(string)e.Attribute("value")??"";}return result;}
 private string Get(string key,string fallback){string v;return values.TryGetValue(key,out v)?v:fallback;}
 /// <summary>
 /// A stored value replaces the line's own value even when it is empty; keys that were never saved
 /// leave the line unchanged.
 /// </summary>
 public void Apply(IEnumerable<ExportLine> lines,ExportKind kind){customerColumnsShown=kind==ExportKind.Ownership;foreach(var l in lines){l.CommodityCode=Get("P:"+l.ProductId.ToString("N"),l.CommodityCode);l.OriginPost=Get("W:"+l.WarehouseId.ToString("N"),l.OriginPost);if(kind==ExportKind.Ownership){l.RoleCode=Get("R:"+l.CustomerId.ToString("N"),l.RoleCode);l.DestinationPost=Get("D:"+l.CustomerId.ToString("N"),l.DestinationPost);l.TransportStatus=Get("T:"+l.CustomerId.ToString("N"),l.TransportStatus);}}}
 /// <summary>
 /// Empty Guids are skipped so that unrelated lines do not share one key. The file is written to
 /// .tmp and then swapped in, with the previous copy kept as .bak.
 /// Customer mappings are left as stored when the last applied export was not an ownership export,
 /// whose grid hides those columns.
 /// </summary>
 public void Save(IEnumerable<ExportLine> lines){foreach(var l in lines){if(l.ProductId!=Guid.Empty)values["P:"+l.ProductId.ToString("N")]=l.CommodityCode??"";if(l.WarehouseId!=Guid.Empty)values["W:"+l.WarehouseId.ToString("N")]=l.OriginPost??"";if(customerColumnsShown&&l.CustomerId!=Guid.Empty){values["R:"+l.CustomerId.ToString("N")]=l.RoleCode??"";values["D:"+l.CustomerId.ToString("N")]=l.DestinationPost??"";values["T:"+l.CustomerId.ToString("N")]=l.TransportStatus??"";}}var d=new XDocument(new XElement("mappings", values.OrderBy(x=>x.Key).Select(v=>new XElement("item",new XAttribute("key",v.Key),new XAttribute("value",v.Value??"")))));string tmp=filename+".tmp";d.Save(tmp);if(File.Exists(filename))File.Replace(tmp,filename,filename+".bak");else File.Move(tmp,filename);}
}}
