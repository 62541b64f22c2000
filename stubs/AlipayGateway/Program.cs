// Stand-in for Alipay's gateway (see README.txt beside this file): answers POST /gateway.do on this
// machine with replies built from the request's own values, signed with this folder's RSA key.
using System.Collections.Concurrent;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

namespace AlipayGateway
{
    public static class Gateway
    {
        private static readonly ConcurrentDictionary<string, decimal> trades = new ConcurrentDictionary<string, decimal>();
        private static readonly ConcurrentDictionary<string, string> tokens = new ConcurrentDictionary<string, string>();

        private static readonly byte[] privateKey = Convert.FromBase64String(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "gateway_private_key.txt")).Trim());

        public static readonly string PublicKey = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "gateway_public_key.txt")).Trim();

        public static void Main(string[] args)
        {
            Start(args.Length > 0 ? args[0] : "http://127.0.0.1:5080").WaitForShutdown();
        }

        /// <summary>
        /// Starts the gateway on a 127.0.0.1 address and returns the running application.
        /// </summary>
        public static WebApplication Start(string url)
        {
            WebApplicationBuilder builder = WebApplication.CreateBuilder();
            builder.Logging.ClearProviders();
            WebApplication app = builder.Build();
            app.Urls.Add(url);
            app.MapPost("/gateway.do", async (HttpContext context) =>
            {
                IFormCollection form = await context.Request.ReadFormAsync();
                string method = form["method"];
                Dictionary<string, string> biz = ReadBizContent(form["biz_content"]);
                string node = method.Replace('.', '_') + "_response";
                Dictionary<string, string> answer = Answer(method, biz, form, ref node);
                // The request's sign parameter is never checked. Alipay's gateway, by contrast,
                // refuses a request whose signature does not verify.
                return Results.Text(Signed(node, answer), "application/json; charset=utf-8");
            });
            app.Start();
            return app;
        }

        private static Dictionary<string, string> Answer(string method, Dictionary<string, string> biz, IFormCollection form, ref string node)
        {
            switch (method)
            {
                case "alipay.trade.create":
                    decimal total;
                    decimal.TryParse(Value(biz, "total_amount"), out total);
                    trades[Value(biz, "out_trade_no")] = total;
                    return Success(("out_trade_no", Value(biz, "out_trade_no")), ("trade_no", NewNumber()));
                case "alipay.trade.refund":
                    decimal paid, refund;
                    if (!trades.TryGetValue(Value(biz, "out_trade_no"), out paid))
                    {
                        return Failure("ACQ.TRADE_NOT_EXIST", "交易不存在");
                    }
                    // Each refund is compared only with the trade's full amount, so repeated
                    // refunds are all accepted. Alipay, by contrast, refuses refunds whose running
                    // total exceeds the amount paid.
                    if (!decimal.TryParse(Value(biz, "refund_amount"), out refund) || refund > paid)
                    {
                        return Failure("ACQ.REFUND_AMT_NOT_EQUAL_TOTAL", "退款金额超限");
                    }
                    return Success(("out_trade_no", Value(biz, "out_trade_no")), ("refund_fee", refund.ToString()));
                case "alipay.fund.trans.toaccount.transfer":
                    if (string.IsNullOrEmpty(Value(biz, "payee_account")))
                    {
                        return Failure("PAYEE_NOT_EXIST", "收款账号不存在");
                    }
                    return Success(("out_biz_no", Value(biz, "out_biz_no")), ("order_id", NewNumber()));
                case "alipay.system.oauth.token":
                    string code = form["code"];
                    if (string.IsNullOrEmpty(code))
                    {
                        node = "error_response";
                        return Reply("40002", "Invalid Arguments", ("sub_code", "isv.code-invalid"), ("sub_msg", "授权码code无效"));
                    }
                    // The token and user ids come from the code alone, so the same code always
                    // yields the same user and can be used again, unlike Alipay's one-time
                    // authorization codes.
                    string digits = string.Concat(MD5.HashData(Encoding.UTF8.GetBytes(code)).Select(b => (b % 10).ToString()));
                    string token = "authusrB" + digits;
                    tokens[token] = "2088" + digits.Substring(0, 12);
                    return Reply(null, null, ("access_token", token), ("user_id", tokens[token]), ("alipay_user_id", "20880" + digits.Substring(4, 11)));
                case "alipay.user.info.share":
                    string userId;
                    if (!tokens.TryGetValue(form["auth_token"].ToString(), out userId))
                    {
                        return Reply("20001", "Insufficient Token Permissions", ("sub_code", "aop.invalid-auth-token"), ("sub_msg", "无效的访问令牌"));
                    }
                    return Success(("user_id", userId), ("nick_name", "用户" + userId.Substring(userId.Length - 4)), ("avatar", "https://tfs.alipayobjects.com/images/partner/" + userId),
                        ("gender", "m"), ("province", "浙江省"), ("city", "杭州市"), ("address", "西湖区"));
                default:
                    node = "error_response";
                    return Reply("40004", "Business Failed", ("sub_code", "isv.invalid-method"), ("sub_msg", "不存在的方法名"));
            }
        }

        private static Dictionary<string, string> Success(params (string, string)[] fields)
        {
            return Reply("10000", "Success", fields);
        }

        private static Dictionary<string, string> Failure(string subCode, string subMsg)
        {
            return Reply("40004", "Business Failed", ("sub_code", subCode), ("sub_msg", subMsg));
        }

        private static Dictionary<string, string> Reply(string code, string msg, params (string, string)[] fields)
        {
            Dictionary<string, string> answer = new Dictionary<string, string>();
            if (code != null)
            {
                answer["code"] = code;
                answer["msg"] = msg;
            }
            foreach ((string key, string value) in fields)
            {
                answer[key] = value;
            }
            return answer;
        }

        /// <summary>
        /// {"node":{...},"sign":"..."}, the sign (SHA256withRSA) over the node's exact text.
        /// </summary>
        private static string Signed(string node, Dictionary<string, string> answer)
        {
            string content = JsonSerializer.Serialize(answer);
            using (RSA rsa = RSA.Create())
            {
                rsa.ImportPkcs8PrivateKey(privateKey, out _);
                string sign = Convert.ToBase64String(rsa.SignData(Encoding.UTF8.GetBytes(content), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1));
                return "{\"" + node + "\":" + content + ",\"sign\":\"" + sign + "\"}";
            }
        }

        /// <summary>
        /// biz_content read as strict JSON: a malformed one fails the request.
        /// </summary>
        private static Dictionary<string, string> ReadBizContent(string bizContent)
        {
            Dictionary<string, string> biz = new Dictionary<string, string>();
            if (string.IsNullOrEmpty(bizContent))
            {
                return biz;
            }
            using (JsonDocument doc = JsonDocument.Parse(bizContent))
            {
                foreach (JsonProperty property in doc.RootElement.EnumerateObject())
                {
                    biz[property.Name] = property.Value.ValueKind == JsonValueKind.String ? property.Value.GetString() : property.Value.GetRawText();
                }
            }
            return biz;
        }

        private static string Value(Dictionary<string, string> biz, string key)
        {
            string value;
            return biz.TryGetValue(key, out value) ? value : "";
        }

        private static string NewNumber()
        {
            return DateTime.Now.ToString("yyyyMMddHHmmss") + RandomNumberGenerator.GetInt32(100000000, 999999999);
        }
    }
}
