// A few of the library's calls, made as a site would make them (run: dotnet run --project example).
using System.Security.Cryptography;
using Alipay;
using Library;
using MySystem;

// Prints one line per call: the RedisConnStr setting, the database version row, Control.select and
// make.funcReplace output for sample input, a checkSign result, a signed app-pay string, an
// XML-serialized order result and a dbconn.GetCache read.
Console.WriteLine("Redis from settings: " + (string)ConfigurationManager.AppSettings["RedisConnStr"]);
Console.WriteLine("MariaDB says: " + dbconnNoAuth.dtable("select version()").Rows[0][0]);
Console.WriteLine(Control.select("city", "杭州", new[] { "北京", "杭州" }, "form-select"));
Console.WriteLine(new make().funcReplace("{fun newstr(A long headline,6)} {if(number_more_than(3,2))}yes{else}no{/if}"));
Console.WriteLine("checkSign: " + new Sign().checkSign(new Dictionary<string, string> { ["orderid"] = "1001", ["amount"] = "9.90" }, "secret"));
// A new 2048-bit key is made on every run, so the signed app-pay string changes each time.
string key = Convert.ToBase64String(RSA.Create(2048).ExportPkcs8PrivateKey());
Console.WriteLine("app-pay string: " + new AlipayPublicMethod().GetAlipayInfo("NO1001", "9.90", "T-shirt", "2021000000000001", key, "https://shop.example/notify"));
Console.WriteLine(XmlHelper.XmlSerialize(new UniformOrderResultModel { return_code = "SUCCESS", prepay_id = "wx1001" }));
Console.WriteLine("licensed cache read gives \"" + dbconn.GetCache("SystemSet") + "\"");
