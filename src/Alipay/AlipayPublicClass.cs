/*
 * Wraps calls to the Alipay open platform for one HTTP request context. It builds signed order and
 * auth strings locally, and checks asynchronous payment notifications before handing accepted ones
 * to a Redis list or a file. It also calls the gateway for transfers, trade creation, mobile-site
 * pay, refunds and OAuth user lookups. App ids and keys are passed in on every call, and each
 * gateway method builds its own DefaultAopClient. The shared state is the HttpContext given to the
 * constructor, which is used for reading callbacks, redirecting and writing cookies, plus one
 * static Redis client that is created on first use.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Web;
using Aop.Api;
using Aop.Api.Request;
using Aop.Api.Response;
using Microsoft.AspNetCore.Http;
using Aop.Api.Util;
using Com.Alipay;

namespace Alipay
{
    /// <summary>
    /// Instance methods are bound to the HttpContext passed in, so one instance should serve only
    /// the request it was built for.
    /// </summary>
    public class AlipayPublicClass
    {
        /// <summary>
        /// Used by PayCallBack to read the request body, and by the two auth methods to read the
        /// query string, redirect and write cookies; the other methods do not touch it.
        /// </summary>
        private HttpContext _context;
        /// <summary>
        /// Created lazily, once per process and shared by every instance; the RedisConnStr setting
        /// is only read when a callback first takes the Redis branch.
        /// </summary>
        private static readonly Lazy<CSRedis.CSRedisClient> csredis = new Lazy<CSRedis.CSRedisClient>(() => new CSRedis.CSRedisClient(Library.ConfigurationManager.AppSettings["RedisConnStr"].ToString()));
        /// <summary>
        /// No check is made here; a null context only fails later, in methods that use it.
        /// </summary>
        public AlipayPublicClass(HttpContext context)
        {
            _context = context;
        }
        /// <summary>
        /// 获取支付包信息
        /// </summary>
        /// <param name="OrderNo"></param>
        /// <param name="Amount"></param>
        /// <param name="Subject"></param>
        /// <param name="AppId"></param>
        /// <param name="Private_key"></param>
        /// <param name="notify_url"></param>
        /// <returns></returns>
        public string GetAlipayInfo(string OrderNo, string Amount, string Subject, string AppId, string Private_key, string notify_url)
        {
            // Builds the signed order string for alipay.trade.app.pay from local values only, with
            // no gateway call, and returns it to the caller.
            string app_id = AppId;
            // The JSON is assembled by concatenation, so Amount, Subject and OrderNo are inserted
            // verbatim; Subject fills both subject and body, and the order times out after 15
            // minutes.
            string biz_content = "{\"timeout_express\":\"15m\",\"product_code\":\"QUICK_MSECURITY_PAY\",\"total_amount\":\"" + Amount + "\",\"subject\":\"" + Subject + "\",\"body\":\"" + Subject + "\",\"out_trade_no\":\"" + OrderNo + "\"}";
            string charset = "utf-8";

            string format = "json";
            string method = "alipay.trade.app.pay";
            string sign_type = "RSA2";
            // Local server time to the second; the same value goes into both the signed string and
            // the returned string.
            string timestamp = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            string version = "1.0";
            // The string to sign joins the raw, unencoded values with their keys in alphabetical
            // order (app_id, biz_content, charset … version), and sign itself is left out.
            string preStr = "app_id=" + app_id + "&biz_content=" + biz_content + "&charset=" + charset + "&format=" + format + "&method=" + method + "&notify_url=" + notify_url + "&sign_type=" + sign_type + "&timestamp=" + timestamp + "&version=" + version;
            // RSA2 signature over the unencoded string using the caller's private key; this must
            // run before the encoding below, because the signature covers the raw values.
            string sign = AlipaySignature.RSASign(preStr, Private_key, charset, sign_type, false);
            // Each value is now URL-encoded for transport, for example the space in the timestamp
            // becomes + and each colon becomes %3a, while the keys and the & and = separators stay
            // literal.
            app_id = HttpUtility.UrlEncode(app_id);
            biz_content = HttpUtility.UrlEncode(biz_content);
            charset = HttpUtility.UrlEncode(charset);
            format = HttpUtility.UrlEncode(format);
            method = HttpUtility.UrlEncode(method);
            sign_type = HttpUtility.UrlEncode(sign_type);
            timestamp = HttpUtility.UrlEncode(timestamp);
            version = HttpUtility.UrlEncode(version);
            notify_url = HttpUtility.UrlEncode(notify_url);
            sign = HttpUtility.UrlEncode(sign);
            // Rebuilds the same key order with the encoded values, then appends the encoded sign
            // as the last pair, giving e.g. app_id=…&…&version=1.0&sign=….
            preStr = "app_id=" + app_id + "&biz_content=" + biz_content + "&charset=" + charset + "&format=" + format + "&method=" + method + "&notify_url=" + notify_url + "&sign_type=" + sign_type + "&timestamp=" + timestamp + "&version=" + version;
            preStr = preStr + "&sign=" + sign;
            return preStr;
        }

        /// <summary>
        /// Handles a payment notification read straight from this request's body and returns the
        /// literal "fail" or "success" for the caller to write back.
        /// </summary>
        public string PayCallBack(string publickey, bool IsRedis = false)
        {
            // Only the first line of the body is read, so the form-encoded notification is
            // expected on a single line; the reader is not disposed here.
            StreamReader reader = new StreamReader(_context.Request.Body);
            // The raw notification is logged before any parsing or checks.
            string BackContent = reader.ReadLine();
            Library.function.WriteLog(BackContent, "支付宝回调日志");

            // Stays "fail" unless the notification has parameters, the signature verifies, and the
            // status is finished or success.
            string result = "fail";
            SortedDictionary<string, string> dic = GetRequestPost(BackContent);
            if (dic.Count > 0)//判断是否有带返回参数
            {
                Library.function.WriteLog("有参数", "支付宝回调日志");
                bool verifyResult = false;
                Com.Alipay.Notify aliNotify = new Com.Alipay.Notify();
                // The indexer throws KeyNotFoundException if sign_type, total_amount,
                // out_trade_no, trade_no or trade_status is absent from the parsed notification.
                string signType = dic["sign_type"];
                decimal total_fee;
                total_fee = 0;
                string totalamount = dic["total_amount"];
                // If total_amount does not parse, total_fee stays 0 and processing continues; e.g.
                // "12.50" gives 12.50.
                decimal.TryParse(totalamount, out total_fee);
                // Checks the signature over all parsed and decoded pairs against the Alipay public
                // key the caller supplies; everything below depends on this result.
                verifyResult = Aop.Api.Util.AlipaySignature.RSACheckV1(dic, publickey, "UTF-8", signType,false);
                Library.function.WriteLog(verifyResult.ToString(), "支付宝回调日志");
                if (verifyResult)//验证
                {
                    Library.function.WriteLog("验证成功\r\n\r\n","支付宝回调日志");
                    string out_trade_no = dic["out_trade_no"];
                    string alipay_trade_no = dic["trade_no"];
                    string trade_status = dic["trade_status"];
                    // Any other status, for example a trade still waiting for payment, is ignored
                    // and the method returns "fail".
                    if (trade_status == "TRADE_FINISHED" || trade_status == "TRADE_SUCCESS") //普通即时到账的交易状态为“TRADE_SUCCESS”
                    {
                        // Both branches emit the same JSON record: the Alipay trade number goes
                        // under transaction_id, pay_mode is fixed to "1", and openid and attach
                        // are empty.
                        if (IsRedis)
                        {
                            // Sets the static RedisHelper to the shared lazy client on each call
                            // before pushing.
                            RedisHelper.Initialization(csredis.Value);
                            // Pushes the record onto the head of the PayCallBack list.
                            RedisHelper.LPush("PayCallBack", "{\"out_trade_no\":\"" + out_trade_no + "\",\"transaction_id\":\"" + alipay_trade_no + "\",\"total_fee\":\"" + total_fee.ToString() + "\",\"pay_mode\":\"1\",\"openid\":\"\",\"attach\":\"\"}");
                        }
                        else
                        {
                            // Writes the record as its own .txt file under /PayCallBack/, named
                            // from an MD5_16 of a fresh Guid, so each notification gets a separate
                            // file.
                            Library.function.WritePage("/PayCallBack/", Library.function.MD5_16(Guid.NewGuid().ToString()) + ".txt", "{\"out_trade_no\":\"" + out_trade_no + "\",\"transaction_id\":\"" + alipay_trade_no + "\",\"total_fee\":\"" + total_fee.ToString() + "\",\"pay_mode\":\"1\",\"openid\":\"\",\"attach\":\"\"}");
                        }
                        result = "success";
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Same checks and hand-off as PayCallBack, but works on notification text the caller has
        /// already read, and does not log that raw text.
        /// </summary>
        public string PayCallBack2(string publickey, string BackContent, bool IsRedis = false)
        {
            string result = "fail";
            // BackContent must be the form-encoded key=value&… string; a null value throws at the
            // Split inside GetRequestPost.
            SortedDictionary<string, string> dic = GetRequestPost(BackContent);
            if (dic.Count > 0)//判断是否有带返回参数
            {
                Library.function.WriteLog("有参数", "支付宝回调日志");
                bool verifyResult = false;
                Com.Alipay.Notify aliNotify = new Com.Alipay.Notify();
                string signType = dic["sign_type"];
                decimal total_fee;
                total_fee = 0;
                string totalamount = dic["total_amount"];
                decimal.TryParse(totalamount, out total_fee);
                verifyResult = Aop.Api.Util.AlipaySignature.RSACheckV1(dic, publickey, "UTF-8", signType,false);
                Library.function.WriteLog(verifyResult.ToString(), "支付宝回调日志");
                if (verifyResult)//验证
                {
                    Library.function.WriteLog("验证成功\r\n\r\n", "支付宝回调日志");
                    string out_trade_no = dic["out_trade_no"];
                    string alipay_trade_no = dic["trade_no"];
                    string trade_status = dic["trade_status"];
                    if (trade_status == "TRADE_FINISHED" || trade_status == "TRADE_SUCCESS") //普通即时到账的交易状态为“TRADE_SUCCESS”
                    {
                        if (IsRedis)
                        {
                            RedisHelper.Initialization(csredis.Value);
                            RedisHelper.LPush("PayCallBack", "{\"out_trade_no\":\"" + out_trade_no + "\",\"transaction_id\":\"" + alipay_trade_no + "\",\"total_fee\":\"" + total_fee.ToString() + "\",\"pay_mode\":\"1\",\"openid\":\"\",\"attach\":\"\"}");
                        }
                        else
                        {
                            Library.function.WritePage("/PayCallBack/", Library.function.MD5_16(Guid.NewGuid().ToString()) + ".txt", "{\"out_trade_no\":\"" + out_trade_no + "\",\"transaction_id\":\"" + alipay_trade_no + "\",\"total_fee\":\"" + total_fee.ToString() + "\",\"pay_mode\":\"1\",\"openid\":\"\",\"attach\":\"\"}");
                        }
                        result = "success";
                    }
                }
            }
            // Returns "success" only for a verified notification with TRADE_FINISHED or
            // TRADE_SUCCESS; otherwise returns "fail".
            return result;
        }

        /// <summary>
        /// 返回参数转数组
        /// </summary>
        /// <param name="content"></param>
        /// <returns></returns>
        private SortedDictionary<string, string> GetRequestPost(string content)
        {
            // A sorted dictionary gives the callers the parameters in key order for signature
            // checking.
            SortedDictionary<string, string> sPara = new SortedDictionary<string, string>();
            // Splits on & into pairs and each pair on =, taking the text before the first = as the
            // key and the text between the first and second = as the value.
            var pairs = content.Split('&');
            foreach (var pair in pairs)
            {
                var kv = pair.Split('=');
                // Only values are URL-decoded, e.g. subject=a%20b becomes "a b"; Add throws
                // ArgumentException if a key appears twice.
                sPara.Add(kv[0], HttpUtility.UrlDecode(kv[1]));
            }
            return sPara;
        }

        /// <summary>
        /// 转入到支付宝账户
        /// </summary>
        /// <param name="AppId"></param>
        /// <param name="PrivateKey"></param>
        /// <param name="PublicKey"></param>
        /// <param name="Account">收款账户</param>
        /// <param name="Amount">转账金额</param>
        /// <param name="Title">显示的转账人名称</param>
        /// <param name="Name">收款方名字</param>
        /// <param name="Remark">备注</param>
        /// <returns></returns>
        public string TransferToAccount(string AppId, string PrivateKey, string PublicKey, string Account, string Amount, string Title = "", string Name = "", string Remark = "")
        {
            // The out_biz_no is the local time to the millisecond plus get_Random(8), so two
            // transfers in the same millisecond differ only by the random part.
            string PayNo = DateTime.Now.ToString("yyyyMMddHHmmssfff") + Library.function.get_Random(8);
            // Points at the production gateway with JSON, version 1.0 and RSA2 signing; PublicKey
            // is the key used to check the gateway's replies.
            IAopClient client = new DefaultAopClient("https://openapi.alipay.com/gateway.do", AppId, PrivateKey, "json", "1.0", "RSA2", PublicKey, "utf-8", false);
            AlipayFundTransToaccountTransferRequest request = new AlipayFundTransToaccountTransferRequest();
            // User-supplied fields go through JavaScriptStringEncode so quotes and backslashes are
            // escaped inside the JSON string values; payee_type is fixed to ALIPAY_LOGONID, so
            // Account is used as a logon id.
            request.BizContent = "{" +
            "\"out_biz_no\":\"" + PayNo + "\"," +
            "\"payee_type\":\"ALIPAY_LOGONID\"," +
            "\"payee_account\":\"" + HttpUtility.JavaScriptStringEncode(Account) + "\"," +
            "\"amount\":\"" + HttpUtility.JavaScriptStringEncode(Amount) + "\"," +
            "\"payer_show_name\":\"" + HttpUtility.JavaScriptStringEncode(Title) + "\"," +
            "\"payee_real_name\":\"" + HttpUtility.JavaScriptStringEncode(Name) + "\"," +
            "\"remark\":\"" + HttpUtility.JavaScriptStringEncode(Remark) + "\"" +
            "}";
            Library.function.WriteLog("请求参数：" + request.BizContent, "单笔转账到支付宝账户");
            AlipayFundTransToaccountTransferResponse response = client.Execute(request);
            Library.function.WriteLog("返回报文：" + response.Body, "单笔转账到支付宝账户");
            // Only code 10000 counts as success; the caller can tell the outcomes apart by the
            // "success|" prefix, as in "success|2023…".
            if (response.Code.Equals("10000"))
            {
                Library.function.WriteLog("成功：" + response.OutBizNo, "单笔转账到支付宝账户");
                return "success|" + response.OutBizNo;
            }
            else
            {
                Library.function.WriteLog("失败：" + response.Msg + response.SubMsg, "单笔转账到支付宝账户");
                // On failure returns Msg and SubMsg joined with no separator, and never with the
                // success prefix.
                return response.Msg + response.SubMsg;
            }
        }

        /// <summary>
        /// 支付宝网页登录授权获取user_id(只需获取支付宝user_id，不需要获取其他用户信息，建议使用此方法)
        /// </summary>
        /// <param name="AppId"></param>
        /// <param name="PrivateKey"></param>
        /// <param name="PublicKey"></param>
        /// <param name="return_url"></param>
        /// <param name="IsDES"></param>
        public void AuthOnlyUserId(string AppId, string PrivateKey, string PublicKey, string return_url, bool IsDES = true)
        {
            // Two-step flow on the same return_url: the first visit has no auth_code and is
            // redirected to Alipay, and the return visit carries auth_code, which is exchanged for
            // the user ids.
            try
            {
                string auth_code = _context.Request.Query["auth_code"];
                if (string.IsNullOrEmpty(auth_code))
                {
                    _context.Response.Clear();
                    // scope=auth_base asks only for the user id; AppId and return_url are put into
                    // the URL as given.
                    string url = string.Format("https://openauth.alipay.com/oauth2/publicAppAuthorize.htm?app_id={0}&scope=auth_base&redirect_uri={1}", AppId, return_url);
                    _context.Response.Redirect(url);
                    // Returns right after the redirect; no cookies are written on this pass.
                    return;
                }
                IAopClient client = new DefaultAopClient("https://openapi.alipay.com/gateway.do", AppId, PrivateKey, "json", "1.0", "RSA2", PublicKey, "UTF-8", false);
                AlipaySystemOauthTokenRequest oauthTokenRequest = new AlipaySystemOauthTokenRequest();
                oauthTokenRequest.GrantType = "authorization_code";
                oauthTokenRequest.Code = auth_code;
                // Trades the one-time auth_code for a token response that holds both the long and
                // short user ids.
                AlipaySystemOauthTokenResponse oauthTokenResponse = client.Execute(oauthTokenRequest);
                string AlipayUserId = oauthTokenResponse.AlipayUserId;
                string AlipayShortUserId = oauthTokenResponse.UserId;
                // IsDES picks WriteCookie or WriteCookieNoDES for both cookies; the cookie names
                // are the same either way.
                if (IsDES)
                {
                    Library.function.WriteCookie(_context, "AlipayUserId", AlipayUserId);
                    Library.function.WriteCookie(_context, "AlipayShortUserId", AlipayShortUserId);
                }
                else
                {
                    Library.function.WriteCookieNoDES(_context, "AlipayUserId", AlipayUserId);
                    Library.function.WriteCookieNoDES(_context, "AlipayShortUserId", AlipayShortUserId);
                }

            }
            catch (Exception ex)
            {
                // Any failure, including a failed exchange or a cookie write, is logged with a
                // timestamp and swallowed, so the caller gets no error and no cookies are set.
                Library.function.WriteLog(DateTime.Now.ToString() + "\r\n" + ex.ToString(), "支付宝网页授权报错日志");
            }
        }

        /// <summary>
        /// 支付宝网页登录授权(除获取user_id外还获取用户信息，建议使用AuthOnlyUserId方法)
        /// </summary>
        /// <param name="AppId"></param>
        /// <param name="PrivateKey"></param>
        /// <param name="PublicKey"></param>
        /// <param name="return_url"></param>
        /// <param name="IsDES"></param>
        public void Auth(string AppId, string PrivateKey, string PublicKey, string return_url, bool IsDES = true)
        {
            // Same two-step redirect and exchange as AuthOnlyUserId, but with scope auth_userinfo
            // and an extra profile call that uses the access token.
            try
            {
                string auth_code = _context.Request.Query["auth_code"];
                if (string.IsNullOrEmpty(auth_code))
                {
                    _context.Response.Clear();
                    string url = string.Format("https://openauth.alipay.com/oauth2/publicAppAuthorize.htm?app_id={0}&scope=auth_userinfo&redirect_uri={1}", AppId, return_url);
                    _context.Response.Redirect(url);
                    return;
                }
                IAopClient client = new DefaultAopClient("https://openapi.alipay.com/gateway.do", AppId, PrivateKey, "json", "1.0", "RSA2", PublicKey, "UTF-8", false);
                AlipaySystemOauthTokenRequest oauthTokenRequest = new AlipaySystemOauthTokenRequest();
                oauthTokenRequest.GrantType = "authorization_code";
                oauthTokenRequest.Code = auth_code;
                AlipaySystemOauthTokenResponse oauthTokenResponse = client.Execute(oauthTokenRequest);
                string AlipayUserId = oauthTokenResponse.AlipayUserId;
                string AlipayShortUserId = oauthTokenResponse.UserId;
                AlipayUserInfoShareRequest userinfoRequest = new AlipayUserInfoShareRequest();
                // The profile request is signed with the app keys and sent with the access token
                // from the exchange above.
                AlipayUserInfoShareResponse userinfoResponse = client.Execute(userinfoRequest, oauthTokenResponse.AccessToken);
                // Writes eight cookies, the two ids plus avatar, nickname, province, city, address
                // and gender, through the writer chosen by IsDES.
                if (IsDES)
                {
                    Library.function.WriteCookie(_context, "AlipayUserId", AlipayUserId);
                    Library.function.WriteCookie(_context, "AlipayShortUserId", AlipayShortUserId);
                    Library.function.WriteCookie(_context, "AlipayAvatar", userinfoResponse.Avatar);
                    Library.function.WriteCookie(_context, "AlipayNickName", userinfoResponse.NickName);
                    Library.function.WriteCookie(_context, "AlipayProvince", userinfoResponse.Province);
                    Library.function.WriteCookie(_context, "AlipayCity", userinfoResponse.City);
                    Library.function.WriteCookie(_context, "AlipayAddress", userinfoResponse.Address);
                    Library.function.WriteCookie(_context, "AlipayGender", userinfoResponse.Gender);
                }
                else
                {
                    Library.function.WriteCookieNoDES(_context, "AlipayUserId", AlipayUserId);
                    Library.function.WriteCookieNoDES(_context, "AlipayShortUserId", AlipayShortUserId);
                    Library.function.WriteCookieNoDES(_context, "AlipayAvatar", userinfoResponse.Avatar);
                    Library.function.WriteCookieNoDES(_context, "AlipayNickName", userinfoResponse.NickName);
                    Library.function.WriteCookieNoDES(_context, "AlipayProvince", userinfoResponse.Province);
                    Library.function.WriteCookieNoDES(_context, "AlipayCity", userinfoResponse.City);
                    Library.function.WriteCookieNoDES(_context, "AlipayAddress", userinfoResponse.Address);
                    Library.function.WriteCookieNoDES(_context, "AlipayGender", userinfoResponse.Gender);
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and swallowed here as well; cookies written before the failure
                // stay in the response.
                Library.function.WriteLog(DateTime.Now.ToString() + "\r\n" + ex.ToString(), "支付宝网页授权报错日志");
            }
        }

        /// <summary>
        /// 统一收单交易创建接口
        /// </summary>
        /// <param name="OrderNo">订单号</param>
        /// <param name="Amount">金额(元)</param>
        /// <param name="BuyerId">支付宝用户id</param>
        /// <param name="Notify_Url">(传值，不然将进行同步返回，无法确认是否已经支付)</param>
        /// <returns></returns>
        public string CreateTrade(string AppId, string PrivateKey, string PublicKey, string OrderNo, string Subject, string Amount, string BuyerId, string Notify_Url)
        {
            // Creates a trade for a known buyer (buyer_id) and returns the raw gateway response
            // body, or "" if the call throws.
            IAopClient client = new DefaultAopClient("https://openapi.alipay.com/gateway.do", AppId, PrivateKey, "json", "1.0", "RSA2", PublicKey, "utf-8", false);
            AlipayTradeCreateRequest request = new AlipayTradeCreateRequest();
            // Without a notify URL the result is not delivered asynchronously.
            request.SetNotifyUrl(Notify_Url);
            // total_amount is written as a bare JSON number, so Amount must be numeric text such
            // as 9.90; the other fields are quoted and not escaped.
            request.BizContent = "{" + "\"out_trade_no\":\"" + OrderNo + "\"," + "\"total_amount\":" + Amount + "," + "\"subject\":\"" + Subject + "\"," + "\"buyer_id\":\"" + BuyerId + "\"" + "}";
            string result = "";
            try
            {
                AlipayTradeCreateResponse response = client.Execute(request);
                result = response.Body;
            }
            catch (Exception ex)
            {
                Library.function.WriteLog(ex.ToString(), "支付宝统一收单交易创建异常");
                result = "";
            }
            return result;
        }

        /// <summary>
        /// 手机网站支付
        /// </summary>
        /// <param name="AppId"></param>
        /// <param name="PrivateKey"></param>
        /// <param name="PublicKey"></param>
        /// <param name="OrderNo"></param>
        /// <param name="Subject"></param>
        /// <param name="Amount"></param>
        /// <param name="Return_Url">(必须有值，用户支付成功页面跳转)</param>
        /// <param name="Notify_Url">(传值，不然将进行同步返回，无法确认是否已经支付)</param>
        /// <returns></returns>
        public string TradeWap(string AppId, string PrivateKey, string PublicKey, string OrderNo, string Subject, string Amount, string Return_Url, string Notify_Url)
        {
            // Builds a mobile-website payment with product code QUICK_WAP_PAY and returns the Body
            // produced by pageExecute, or "" on an exception.
            IAopClient client = new DefaultAopClient("https://openapi.alipay.com/gateway.do", AppId, PrivateKey, "json", "1.0", "RSA2", PublicKey, "utf-8", false);
            AlipayTradeWapPayRequest request = new AlipayTradeWapPayRequest();
            // Return_Url is where the user lands after paying; Notify_Url receives the
            // asynchronous result, which PayCallBack or PayCallBack2 can then check.
            request.SetReturnUrl(Return_Url);
            request.SetNotifyUrl(Notify_Url);
            // Here total_amount is quoted as a string, unlike in CreateTrade.
            request.BizContent = "{" + "\"out_trade_no\":\"" + OrderNo + "\"," + "\"total_amount\":\"" + Amount + "\"," + "\"subject\":\"" + Subject + "\"," + "\"product_code\":\"QUICK_WAP_PAY\"}";
            string result;
            try
            {
                // Uses pageExecute rather than Execute.
                AlipayTradeWapPayResponse response = client.pageExecute(request);
                result = response.Body;
            }
            catch (Exception ex)
            {
                Library.function.WriteLog(ex.ToString(), "支付宝手机网站支付接口异常");
                result = "";
            }
            return result;
        }

        /// <summary>
        /// 订单退款
        /// </summary>
        /// <param name="OrderNo">订单号</param>
        /// <param name="RefundMoney">退款金额(元)</param>
        public string Refund(string AppId, string PrivateKey, string PublicKey, string OrderNo,decimal RefundMoney)
        {
            // Refund request number: "R" plus the time to the millisecond plus get_Random(3); it
            // is returned to the caller on success.
            string Refund_No = "R" + DateTime.Now.ToString("yyyyMMddHHmmssfff") + Library.function.get_Random(3);
            IAopClient client = new DefaultAopClient("https://openapi.alipay.com/gateway.do", AppId, PrivateKey, "json", "1.0", "RSA2", PublicKey, "utf-8", false);
            AlipayTradeRefundRequest request = new AlipayTradeRefundRequest();
            // RefundMoney.ToString() is written as a bare JSON number, e.g. 12.50m gives 12.50;
            // the refund is matched to the trade by out_trade_no.
            request.BizContent = "{\"out_trade_no\":\"" + OrderNo + "\"," +"\"refund_amount\":" + RefundMoney.ToString() + ",\"out_request_no\":\"" + Refund_No + "\"}";
            // Unlike CreateTrade and TradeWap, exceptions from the gateway call are not caught
            // here and reach the caller.
            AlipayTradeRefundResponse response = client.Execute(request);
            // Returns "success|R…" on code 10000, otherwise "code|message", so the caller always
            // splits on | and compares the first part.
            if (response.Code.Equals("10000"))
            {
                return "success|" + Refund_No;
            }
            else
            {
                return response.Code + "|" + response.Msg;
            }
        }


        /// <summary>
        /// 获取授权信息（生成报文）
        /// </summary>
        /// <param name="TargetId"></param>
        /// <param name="AppId"></param>
        /// <param name="PId"></param>
        /// <param name="Private_key"></param>
        /// <returns></returns>
        public string GetAuthInfo(string TargetId,string AppId,string PId, string Private_key)
        {
            // Builds the signed auth-info string for the app-side login SDK locally, using the
            // same sign-then-encode order as GetAlipayInfo; the fixed values set the API name,
            // auth type, product and scope.
            string apiname = "com.alipay.account.auth";
            string app_id = AppId;
            string app_name = "mc";
            string auth_type = "AUTHACCOUNT";
            string biz_type = "openservice";
            string method = "alipay.open.auth.sdk.code.get";
            string pid = PId;
            string product_id = "APP_FAST_LOGIN";
            string scope = "kuaijie";
            string sign_type = "RSA2";
            string target_id = TargetId;
            // The keys are concatenated in alphabetical order, from apiname to target_id, and the
            // raw values are signed.
            string preStr = "apiname=" + apiname + "&app_id=" + app_id + "&app_name=" + app_name + "&auth_type=" + auth_type + "&biz_type=" + biz_type + "&method=" + method + "&pid=" + pid + "&product_id=" + product_id + "&scope=" + scope + "&sign_type=" + sign_type + "&target_id=" + target_id;
            // Signs with RSA2 using the charset "utf-8", before any value is encoded.
            string sign = AlipaySignature.RSASign(preStr, Private_key, "utf-8", sign_type, false); 
            app_id = HttpUtility.UrlEncode(app_id);
            apiname = HttpUtility.UrlEncode(apiname);
            app_id = HttpUtility.UrlEncode(app_id);
            app_name = HttpUtility.UrlEncode(app_name);
            auth_type = HttpUtility.UrlEncode(auth_type);
            biz_type = HttpUtility.UrlEncode(biz_type);
            method = HttpUtility.UrlEncode(method);
            pid = HttpUtility.UrlEncode(pid);
            product_id = HttpUtility.UrlEncode(product_id);
            scope = HttpUtility.UrlEncode(scope);
            sign_type = HttpUtility.UrlEncode(sign_type);
            target_id = HttpUtility.UrlEncode(target_id);
            sign = HttpUtility.UrlEncode(sign);
            // Same key order with encoded values, and the encoded sign appended last so it is not
            // part of the signed content.
            preStr = "apiname=" + apiname + "&app_id=" + app_id + "&app_name=" + app_name + "&auth_type=" + auth_type + "&biz_type=" + biz_type + "&method=" + method + "&pid=" + pid + "&product_id=" + product_id + "&scope=" + scope + "&sign_type=" + sign_type + "&target_id=" + target_id;
            preStr = preStr + "&sign=" + sign;
            return preStr;
        }

        /// <summary>
        /// 获取授权信息
        /// </summary>
        /// <param name="Code"></param>
        /// <returns></returns>
        public string GetAlipayUserInfo(string Code,string AppId, string PrivateKey, string PublicKey)
        {
            // Exchanges an auth code from the client for a token, then fetches the profile, and
            // returns selected fields as a JSON string.
            IAopClient client = new DefaultAopClient("https://openapi.alipay.com/gateway.do", AppId, PrivateKey, "json", "1.0", "RSA2", PublicKey, "UTF-8", false);
            AlipaySystemOauthTokenRequest oauthTokenRequest = new AlipaySystemOauthTokenRequest();
            oauthTokenRequest.GrantType = "authorization_code";
            oauthTokenRequest.Code = Code;
            AlipaySystemOauthTokenResponse oauthTokenResponse = client.Execute(oauthTokenRequest);

            // Both gateway replies are logged in full under the same log name.
            Library.function.WriteLog(oauthTokenResponse.Body, "获取支付宝用户信息");
            AlipayUserInfoShareRequest userinfoRequest = new AlipayUserInfoShareRequest();
            // The profile call needs the AccessToken from the exchange; no response code is
            // checked before the fields are read.
            AlipayUserInfoShareResponse userinfoResponse = client.Execute(userinfoRequest, oauthTokenResponse.AccessToken);
            Library.function.WriteLog(userinfoResponse.Body, "获取支付宝用户信息");
            // Every value goes through JavaScriptStringEncode, so quotes in e.g. a nickname stay
            // inside the JSON string; the result has seven fields, and address is not included.
            string json = "{";
            json = json + "\"UserId\":\"" + HttpUtility.JavaScriptStringEncode(oauthTokenResponse.UserId) + "\",";
            json = json + "\"AlipayUserId\":\"" + HttpUtility.JavaScriptStringEncode(oauthTokenResponse.AlipayUserId) + "\",";
            json = json + "\"NickName\":\"" + HttpUtility.JavaScriptStringEncode(userinfoResponse.NickName) + "\",";
            json = json + "\"Avatar\":\"" + HttpUtility.JavaScriptStringEncode(userinfoResponse.Avatar) + "\",";
            json = json + "\"Gender\":\"" + HttpUtility.JavaScriptStringEncode(userinfoResponse.Gender) + "\",";
            json = json + "\"Province\":\"" + HttpUtility.JavaScriptStringEncode(userinfoResponse.Province) + "\",";
            json = json + "\"City\":\"" + HttpUtility.JavaScriptStringEncode(userinfoResponse.City) + "\"";
            json = json + "}";
            return json;
        }
    }
}
