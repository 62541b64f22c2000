/*
 * xUnit tests that drive AlipayPublicClass and AlipayPublicMethod side by side and check their
 * output with a merchant RSA key pair made once per test run. Locally built app-pay and login
 * strings, payment notices and mobile-site forms are checked with Merchant's own verification.
 * Calls that go out reach AlipayGateway.Gateway, which GatewayFixture starts on a free loopback
 * port and targets through ALIPAY_GATEWAY. Results are read back from the PayCallBack folder, a
 * Redis list, Set-Cookie headers and redirects.
 */
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using Alipay;
using Aop.Api;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Xunit;

namespace Library.Tests
{
    /// <summary>
    /// The merchant's key pair, made for the test run, and the Alipay checks of a signed k=v text.
    /// </summary>
    public static class Merchant
    {
        /// <summary>
        /// A static created once per test process, so every test and both private-key encodings
        /// below share one key pair. The code under test can therefore be given either PKCS#1 or
        /// PKCS#8.
        /// </summary>
        public static readonly RSA Key = RSA.Create(2048);
        public static readonly string PrivateKeyPkcs1 = Convert.ToBase64String(Key.ExportRSAPrivateKey());
        public static readonly string PrivateKeyPkcs8 = Convert.ToBase64String(Key.ExportPkcs8PrivateKey());
        /// <summary>
        /// SubjectPublicKeyInfo form, the form RSACheckContent imports.
        /// </summary>
        public static readonly string PublicKey = Convert.ToBase64String(Key.ExportSubjectPublicKeyInfo());

        public static bool Verifies(IEnumerable<KeyValuePair<string, string>> parameters, string sign)
        {
            // Pairs are joined in the order given, with no sorting and no dropping of empty
            // values, so callers must pass them in signed order with the sign pair removed. The
            // hash is fixed at SHA256, so only RSA2 signatures verify.
            string content = string.Join("&", parameters.Select(p => p.Key + "=" + p.Value));
            return Key.VerifyData(Encoding.UTF8.GetBytes(content), Convert.FromBase64String(sign), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
        }

        /// <summary>
        /// The url-encoded k=v&amp;... string of the app-pay and app-login calls, decoded in its order.
        /// </summary>
        public static List<KeyValuePair<string, string>> Decode(string query)
        {
            // Each pair is split on every '=' and only the first two pieces are kept, so values
            // must arrive URL-encoded. UrlDecode also turns '+' into a space.
            return query.Split('&').Select(p => p.Split('=')).Select(p => new KeyValuePair<string, string>(p[0], HttpUtility.UrlDecode(p[1]))).ToList();
        }

        public static string SignedNotice(Dictionary<string, string> notice)
        {
            // Signs every field present, sorted ordinally, before sign and sign_type are added.
            // This is the same text RSACheckV1 rebuilds after excluding those two keys, provided
            // no value is empty, since GetSignContent drops empty values.
            string content = string.Join("&", notice.OrderBy(p => p.Key, StringComparer.Ordinal).Select(p => p.Key + "=" + p.Value));
            notice["sign"] = Convert.ToBase64String(Key.SignData(Encoding.UTF8.GetBytes(content), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1));
            notice["sign_type"] = "RSA2";
            // The body is URL-encoded in dictionary order, not sorted, so the receiver has to sort
            // before checking.
            return string.Join("&", notice.Select(p => p.Key + "=" + HttpUtility.UrlEncode(p.Value)));
        }

        public static Dictionary<string, string> Notice(string orderNo)
        {
            // TRADE_SUCCESS and 88.80 are the values the refusal tests change. trade_no is "2024"
            // plus the order number, which the recorded transaction_id must echo.
            return new Dictionary<string, string>
            {
                ["app_id"] = "2021000000000001", ["notify_type"] = "trade_status_sync", ["out_trade_no"] = orderNo,
                ["trade_no"] = "2024" + orderNo, ["trade_status"] = "TRADE_SUCCESS", ["total_amount"] = "88.80", ["charset"] = "utf-8",
            };
        }
    }

    /// <summary>
    /// Alipay calls made locally: app-pay and app-login strings, payment notices, mobile-site payment.
    /// </summary>
    public class AlipayLocalTests
    {
        /// <summary>
        /// Records concatenates every file in this folder, or gives "" when the folder is absent.
        /// Tests therefore use fresh order numbers to find their own entries among those of earlier
        /// runs.
        /// </summary>
        private static readonly string CallBackFolder = Path.Combine(AppContext.BaseDirectory, "PayCallBack");

        private static string Records()
        {
            return Directory.Exists(CallBackFolder) ? string.Concat(Directory.GetFiles(CallBackFolder).Select(File.ReadAllText)) : "";
        }

        [Fact]
        public void AppPayStringIsSignedWithTheMerchantKey()
        {
            // The class gets the PKCS#1 key and the method the PKCS#8 key here, and the reverse in
            // the login test, so both entry points are tried with both encodings.
            string classInfo = new AlipayPublicClass(new DefaultHttpContext()).GetAlipayInfo("NO1001", "9.90", "一件衣服", "2021000000000001", Merchant.PrivateKeyPkcs1, "https://shop.example/notify");
            string methodInfo = new AlipayPublicMethod().GetAlipayInfo("NO1002", "9.90", "一件衣服", "2021000000000001", Merchant.PrivateKeyPkcs8, "https://shop.example/notify");

            foreach (string info in new[] { classInfo, methodInfo })
            {
                var parameters = Merchant.Decode(info);
                // The sign must be the last pair. Everything before it is verified in the order it
                // appears, so the string must already list its pairs in signed order.
                Assert.Equal("sign", parameters.Last().Key);
                Assert.Contains(new KeyValuePair<string, string>("method", "alipay.trade.app.pay"), parameters);
                // After URL-decoding, biz_content must contain the non-ASCII subject unescaped.
                Assert.Contains("\"subject\":\"一件衣服\"", parameters.Single(p => p.Key == "biz_content").Value);
                Assert.True(Merchant.Verifies(parameters.SkipLast(1), parameters.Last().Value));
            }
        }

        [Fact]
        public void AppLoginStringIsSignedWithTheMerchantKey()
        {
            string classInfo = new AlipayPublicClass(new DefaultHttpContext()).GetAuthInfo("target1", "2021000000000001", "2088000000000001", Merchant.PrivateKeyPkcs8);
            string methodInfo = new AlipayPublicMethod().GetAuthInfo("target1", "2021000000000001", "2088000000000001", Merchant.PrivateKeyPkcs1);

            foreach (string info in new[] { classInfo, methodInfo })
            {
                var parameters = Merchant.Decode(info);
                Assert.Contains(new KeyValuePair<string, string>("pid", "2088000000000001"), parameters);
                Assert.True(Merchant.Verifies(parameters.SkipLast(1), parameters.Last().Value));
            }
        }

        [Fact]
        public void SignedPaymentNoticeIsRecordedOnce()
        {
            // A Guid-based number keeps this test's record distinct in the shared folder.
            string orderNo = "N" + Guid.NewGuid().ToString("N");
            var context = new DefaultHttpContext();
            // The "b" notice arrives as the request body for PayCallBack, while the plain one is
            // passed as a string to PayCallBack2, so both ways of receiving a notice run.
            context.Request.Body = new MemoryStream(Encoding.UTF8.GetBytes(Merchant.SignedNotice(Merchant.Notice(orderNo + "b"))));

            Assert.Equal("success", new AlipayPublicClass(new DefaultHttpContext()).PayCallBack2(Merchant.PublicKey, Merchant.SignedNotice(Merchant.Notice(orderNo))));
            Assert.Equal("success", new AlipayPublicClass(context).PayCallBack(Merchant.PublicKey));

            // Single requires exactly one record with the quoted order number. The quotes stop the
            // "b" record from matching, and a notice stored twice fails the check.
            string record = Directory.GetFiles(CallBackFolder).Select(File.ReadAllText).Single(r => r.Contains("\"" + orderNo + "\""));
            // trade_no must become transaction_id and total_amount must become total_fee, with
            // pay_mode "1" and empty openid and attach. Field order is part of the check.
            Assert.Equal("{\"out_trade_no\":\"" + orderNo + "\",\"transaction_id\":\"2024" + orderNo + "\",\"total_fee\":\"88.80\",\"pay_mode\":\"1\",\"openid\":\"\",\"attach\":\"\"}", record);
            Assert.Contains("\"" + orderNo + "b\"", Records());
        }

        [Fact]
        public void TamperedOrUnpaidNoticeIsRefused()
        {
            string orderNo = "T" + Guid.NewGuid().ToString("N");
            // The amount changes after signing, so text rebuilt with 0.01 no longer matches the
            // signature made over 88.80.
            string tampered = Merchant.SignedNotice(Merchant.Notice(orderNo)).Replace("total_amount=88.80", "total_amount=0.01");
            var waiting = Merchant.Notice(orderNo);
            // This notice is correctly signed but unpaid, so its refusal has to come from the
            // status check, not from the signature.
            waiting["trade_status"] = "WAIT_BUYER_PAY";

            Assert.Equal("fail", new AlipayPublicClass(new DefaultHttpContext()).PayCallBack2(Merchant.PublicKey, tampered));
            Assert.Equal("fail", new AlipayPublicClass(new DefaultHttpContext()).PayCallBack2(Merchant.PublicKey, Merchant.SignedNotice(waiting)));
            // Neither refused notice may leave a record.
            Assert.DoesNotContain(orderNo, Records());
        }

        [Fact]
        public void SignedNoticeGoesOnTheRedisListWithIsRedis()
        {
            string orderNo = "R" + Guid.NewGuid().ToString("N");
            // Reaches the same Redis that the code under test reads from the RedisConnStr setting.
            var redis = new CSRedis.CSRedisClient((string)ConfigurationManager.AppSettings["RedisConnStr"]);
            // Counts client connections over all nodes, since CLIENT LIST gives one line per
            // connection.
            int Connections() => redis.NodesServerManager.ClientList().Sum(node => node.value.Split('\n', StringSplitOptions.RemoveEmptyEntries).Length);
            // The "x" notice has trade_no altered after signing, so it must be refused and never
            // reach the list.
            string tampered = Merchant.SignedNotice(Merchant.Notice(orderNo + "x")).Replace("trade_no=2024", "trade_no=2025");

            Assert.Equal("success", new AlipayPublicClass(new DefaultHttpContext()).PayCallBack2(Merchant.PublicKey, Merchant.SignedNotice(Merchant.Notice(orderNo)), true));
            Assert.Equal("fail", new AlipayPublicClass(new DefaultHttpContext()).PayCallBack2(Merchant.PublicKey, tampered, true));
            // Two further successful notices must leave the connection count unchanged, so the
            // Redis path must not leave a new connection open per call.
            int before = Connections();
            Assert.Equal("success", new AlipayPublicClass(new DefaultHttpContext()).PayCallBack2(Merchant.PublicKey, Merchant.SignedNotice(Merchant.Notice("Q" + Guid.NewGuid().ToString("N"))), true));
            Assert.Equal("success", new AlipayPublicClass(new DefaultHttpContext()).PayCallBack2(Merchant.PublicKey, Merchant.SignedNotice(Merchant.Notice("Q" + Guid.NewGuid().ToString("N"))), true));
            Assert.Equal(before, Connections());

            // The whole list is read (0 to -1) and searched by order number, since entries from
            // other runs may remain.
            string[] records = redis.LRange("PayCallBack", 0, -1);
            Assert.Single(records, r => r.Contains(orderNo));
            Assert.DoesNotContain(records, r => r.Contains(orderNo + "x"));
            // With the last argument true, a notice goes to the list and not to the PayCallBack
            // folder.
            Assert.DoesNotContain(orderNo, Records());
        }

        [Fact]
        public void DoubleParametersUseAPointInAnyCulture()
        {
            var culture = System.Globalization.CultureInfo.CurrentCulture;
            // In de-DE a double formats as "12,5", so the test checks that AopDictionary still
            // writes "12.5".
            System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
            try
            {
                var parameters = new AopDictionary();
                parameters.Add("total_amount", (object)12.5);
                Assert.Equal("12.5", parameters["total_amount"]);
            }
            finally
            {
                // Restored in finally so the culture change cannot spill into later tests on this
                // thread.
                System.Globalization.CultureInfo.CurrentCulture = culture;
            }
        }

        [Fact]
        public void MobileSitePaymentIsASignedFormPostingToTheGateway()
        {
            // The '&' in the subject checks that values are HTML-encoded in the hidden inputs and
            // come back intact.
            string classForm = new AlipayPublicClass(new DefaultHttpContext()).TradeWap("2021000000000001", Merchant.PrivateKeyPkcs8, "", "W1", "书 & 笔", "12.50", "https://shop.example/return", "https://shop.example/notify");
            string methodForm = new AlipayPublicMethod().TradeWap("2021000000000001", Merchant.PrivateKeyPkcs8, "", "W2", "书 & 笔", "12.50", "https://shop.example/return", "https://shop.example/notify");

            foreach (string form in new[] { classForm, methodForm })
            {
                // Any action ending in gateway.do?charset=utf-8 matches, so the check holds
                // whether or not GatewayFixture has already set ALIPAY_GATEWAY in this process.
                Assert.Matches("<form [^>]*action='[^']*gateway.do\\?charset=utf-8' method='POST'>", form);
                var inputs = Regex.Matches(form, "name='([^']*)' value='([^']*)'").ToDictionary(m => m.Groups[1].Value, m => System.Net.WebUtility.HtmlDecode(m.Groups[2].Value));
                Assert.Equal("alipay.trade.wap.pay", inputs["method"]);
                Assert.Equal("https://shop.example/return", inputs["return_url"]);
                Assert.Contains("\"subject\":\"书 & 笔\"", inputs["biz_content"]);
                // Inputs are sorted ordinally with only sign left out, so sign_type is expected
                // inside the signed text.
                Assert.True(Merchant.Verifies(inputs.Where(p => p.Key != "sign").OrderBy(p => p.Key, StringComparer.Ordinal), inputs["sign"]));
            }
        }
    }

    /// <summary>
    /// The Alipay gateway stand-in, started in this process on a free port on 127.0.0.1.
    /// </summary>
    public class GatewayFixture : IDisposable
    {
        /// <summary>
        /// Port 0 lets the OS choose a free port. After Start, App.Urls reports the address
        /// actually bound, which the constructor uses.
        /// </summary>
        public readonly WebApplication App = AlipayGateway.Gateway.Start("http://127.0.0.1:0");

        public GatewayFixture()
        {
            // The variable is set process-wide, so every Alipay client built afterwards in any
            // test class posts to this gateway.
            Environment.SetEnvironmentVariable("ALIPAY_GATEWAY", App.Urls.First() + "/gateway.do");
        }

        public void Dispose()
        {
            // Only the server stops; ALIPAY_GATEWAY stays set for the rest of the process.
            App.StopAsync().Wait();
        }
    }

    /// <summary>
    /// Alipay calls that go to the gateway: transfer, web login, trade, refund, user profile.
    /// </summary>
    public class AlipayGatewayTests : IClassFixture<GatewayFixture>
    {
        private const string AppId = "2021000000000001";
        /// <summary>
        /// The gateway signs replies with its own key, so this is the key the code must verify
        /// replies against.
        /// </summary>
        private static readonly string GatewayKey = AlipayGateway.Gateway.PublicKey;

        /// <summary>
        /// The fixture is taken only so that xUnit starts the gateway before these tests run.
        /// </summary>
        public AlipayGatewayTests(GatewayFixture gateway)
        {
        }

        [Fact]
        public void TransferGivesTheBizNoOrTheRefusal()
        {
            string byClass = new AlipayPublicClass(new DefaultHttpContext()).TransferToAccount(AppId, Merchant.PrivateKeyPkcs8, GatewayKey, "buyer@example.com", "1.00", "商城");
            // An empty payee account draws the gateway's PAYEE_NOT_EXIST failure. The method
            // returns msg and sub_msg joined with no separator.
            string byMethod = new AlipayPublicMethod().TransferToAccount(AppId, Merchant.PrivateKeyPkcs8, GatewayKey, "", "1.00");
            // The backslash and quotes in the payee name and remark must be escaped in
            // biz_content; otherwise the gateway's strict JSON parse fails the request.
            string quotedRemark = new AlipayPublicMethod().TransferToAccount(AppId, Merchant.PrivateKeyPkcs8, GatewayKey, "buyer@example.com", "1.00", "商城", "王\\五", "\"双十一\"返现");

            Assert.Matches("^success\\|\\d{25}$", byClass);
            Assert.Equal("Business Failed收款账号不存在", byMethod);
            Assert.Matches("^success\\|\\d{25}$", quotedRemark);
        }

        [Fact]
        public void CreateTradeAndRefund()
        {
            string orderNo = "C" + Guid.NewGuid().ToString("N").Substring(0, 12);
            var alipay = new AlipayPublicClass(new DefaultHttpContext());

            string body = alipay.CreateTrade(AppId, Merchant.PrivateKeyPkcs8, GatewayKey, orderNo, "订单", "10.00", "2088000000000002", "https://shop.example/notify");
            // This trade is orderNo plus "m" for 3.00, which makes the 3.01 refund below exceed
            // it.
            string methodBody = new AlipayPublicMethod().CreateTrade(AppId, Merchant.PrivateKeyPkcs8, GatewayKey, orderNo + "m", "订单", "3.00", "2088000000000002", "");

            Assert.Contains("\"out_trade_no\":\"" + orderNo + "\"", body);
            Assert.Contains("\"code\":\"10000\"", methodBody);
            // 4.5 is within the 10.00 trade, so the gateway accepts it.
            Assert.Matches("^success\\|R\\d{20}$", alipay.Refund(AppId, Merchant.PrivateKeyPkcs8, GatewayKey, orderNo, 4.5m));
            // Both an over-amount refund and an unknown trade get the gateway's 40004 reply, each
            // with a different sub_code.
            Assert.Equal("40004|Business Failed", new AlipayPublicMethod().Refund(AppId, Merchant.PrivateKeyPkcs8, GatewayKey, orderNo + "m", 3.01m));
            Assert.Equal("40004|Business Failed", new AlipayPublicMethod().Refund(AppId, Merchant.PrivateKeyPkcs8, GatewayKey, "unknown" + orderNo, 1m));
        }

        [Fact]
        public void UserProfileJsonHoldsTheIdsAndNickName()
        {
            foreach (string json in new[]
            {
                new AlipayPublicMethod().GetAlipayUserInfo("code-1", AppId, Merchant.PrivateKeyPkcs8, GatewayKey),
                new AlipayPublicClass(new DefaultHttpContext()).GetAlipayUserInfo("code-1", AppId, Merchant.PrivateKeyPkcs8, GatewayKey),
            })
            {
                var profile = LitJson.JsonMapper.ToObject(json);
                // user_id is "2088" plus 12 digits from the code's hash. alipay_user_id is "20880"
                // plus 11 of those digits, which also matches 2088 followed by 12 digits.
                Assert.Matches("^2088\\d{12}$", (string)profile["UserId"]);
                Assert.Matches("^2088\\d{12}$", (string)profile["AlipayUserId"]);
                // The gateway builds the nick name from a fixed prefix plus the id's last 4
                // characters; Substring(12) of the 16-character id gives those 4.
                Assert.Equal("用户" + ((string)profile["UserId"]).Substring(12), (string)profile["NickName"]);
            }
        }

        [Fact]
        public void WebLoginWritesPlainIdCookiesOrRedirectsToAuthorize()
        {
            var withCode = new DefaultHttpContext();
            // The same code goes into two contexts, and the gateway maps a code to one user every
            // time, so the cookies of the two calls can be compared.
            withCode.Request.QueryString = new QueryString("?auth_code=code-2");
            var withCodeAuth = new DefaultHttpContext();
            withCodeAuth.Request.QueryString = new QueryString("?auth_code=code-2");
            var withoutCode = new DefaultHttpContext();

            new AlipayPublicClass(withCode).AuthOnlyUserId(AppId, Merchant.PrivateKeyPkcs8, GatewayKey, "https://shop.example/back", false);
            new AlipayPublicClass(withCodeAuth).Auth(AppId, Merchant.PrivateKeyPkcs8, GatewayKey, "https://shop.example/back", false);
            // With no auth_code the call is expected to redirect to the authorize page instead of
            // calling the gateway.
            new AlipayPublicClass(withoutCode).Auth(AppId, Merchant.PrivateKeyPkcs8, GatewayKey, "https://shop.example/back", false);

            // Set-Cookie headers are joined with ';' so each name=value piece can be picked out by
            // splitting on ';'.
            string cookies = string.Join(";", withCode.Response.Headers.SetCookie.ToArray());
            Assert.Matches("AlipayUserId=2088\\d{12};", cookies);
            Assert.Matches("AlipayShortUserId=2088\\d{12};", cookies);
            string authCookies = string.Join(";", withCodeAuth.Response.Headers.SetCookie.ToArray());
            Assert.Contains(cookies.Split(';').First(c => c.StartsWith("AlipayShortUserId")), authCookies);
            // Auth must write exactly one AlipayUserId cookie, equal to the one AuthOnlyUserId
            // wrote for the same code.
            Assert.Equal(cookies.Split(';').First(c => c.StartsWith("AlipayUserId")), Assert.Single(withCodeAuth.Response.Headers.SetCookie, c => c.StartsWith("AlipayUserId=")).Split(';').First());
            // Cookie values are checked in URL-encoded form.
            Assert.Matches("AlipayNickName=%E7%94%A8%E6%88%B7\\d{4};", authCookies);
            Assert.Contains("AlipayCity=%E6%9D%AD%E5%B7%9E%E5%B8%82;", authCookies);
            Assert.Equal(302, withoutCode.Response.StatusCode);
            // redirect_uri must appear in the Location header unencoded.
            Assert.Equal("https://openauth.alipay.com/oauth2/publicAppAuthorize.htm?app_id=" + AppId + "&scope=auth_userinfo&redirect_uri=https://shop.example/back", withoutCode.Response.Headers.Location.ToString());
        }

        [Fact]
        public void WebLoginWithDesWritesOnlyLicensedEmptyValues()
        {
            var context = new DefaultHttpContext();
            context.Request.QueryString = new QueryString("?auth_code=code-3");

            // Called without the final false argument; the expected Set-Cookie values are then
            // both empty, each with path=/.
            new AlipayPublicClass(context).AuthOnlyUserId(AppId, Merchant.PrivateKeyPkcs8, GatewayKey, "https://shop.example/back");

            Assert.Equal(new[] { "AlipayUserId=; path=/", "AlipayShortUserId=; path=/" }, context.Response.Headers.SetCookie.ToArray());
        }

        [Fact]
        public void ReplyThatDoesNotVerifyIsNotSuccess()
        {
            // The merchant's own public key cannot verify a reply signed with the gateway's key.
            string wrongKey = Merchant.PublicKey;

            // On a failed reply check the class lets AopException propagate, while the method
            // returns an empty string.
            Assert.Throws<AopException>(() => new AlipayPublicClass(new DefaultHttpContext()).TransferToAccount(AppId, Merchant.PrivateKeyPkcs8, wrongKey, "buyer@example.com", "1.00"));
            Assert.Equal("", new AlipayPublicMethod().CreateTrade(AppId, Merchant.PrivateKeyPkcs8, wrongKey, "X1", "订单", "1.00", "2088000000000002", ""));
        }
    }
}
