/*
 * Talks to the Alipay open platform in two ways. GetAlipayInfo and GetAuthInfo build a query
 * string locally: they join fixed and caller-supplied parameters in ascending key order, sign that
 * raw text with RSA2 using the merchant private key, then URL-encode every value and append the
 * encoded signature as sign. The other methods each build a DefaultAopClient for the gateway, fill
 * a request object whose BizContent is hand-built JSON, execute it and reduce the response to a
 * string. The class holds no state, so calls are independent. Only GetAlipayUserInfo needs an
 * order inside it: it fetches a token before the user profile.
 */
using System;
using Aop.Api;
using Aop.Api.Util;
using Aop.Api.Request;
using Aop.Api.Response;

namespace Alipay
{
    public class AlipayPublicMethod
    {
        /// <summary>
        /// 构造函数
        /// </summary>
        public AlipayPublicMethod()
        {
        }

        /// <summary>
        /// 获取订单信息
        /// </summary>
        /// <returns></returns>
        public string GetAlipayInfo(string OrderNo, string Amount, string Subject, string AppId, string Private_key, string notify_url)
        {
            string app_id = AppId;

            // Values are concatenated without JSON escaping, so Amount, Subject and OrderNo must
            // not contain quotes or backslashes. Amount is kept inside quotes as text such as
            // 155.37, and Subject fills both subject and body.
            string biz_content = "{\"timeout_express\":\"15m\"," +// 交易保持时间
                                   "\"product_code\":\"QUICK_MSECURITY_PAY\"," +
                                   "\"total_amount\":\"" + Amount + "\"," + //交易金额
                                   "\"subject\":\"" + Subject + "\"," +     //交易主题 例如:测试衣服1件，155.37元
                                   "\"body\":\"" + Subject + "\"," +         //商品的详细信息 例如:测试衣服1件，155.37元
                                   "\"out_trade_no\":\"" + OrderNo + "\"" + //商户订单号
                                "}";

            string charset = "utf-8";//编码格式

            string format = "json";

            string method = "alipay.trade.app.pay";

            string sign_type = "RSA2"; //"RSA"和"RSA2" 越来越多的应用和业务场景需要支持国密算法，支付宝开放平台新增了对RSA2签名算法的支持。为了提高交易的安全性，建议您优先选用RSA2

            // Local server time in the form yyyy-MM-dd HH:mm:ss. Its space and colons are changed
            // by the later UrlEncode: the space becomes + and each colon becomes %3a.
            string timestamp = System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");

            string version = "1.0";

            // Keys appear in ascending alphabetical order from app_id to version. The signature is
            // computed over exactly this unencoded text, so a new parameter has to go at its
            // sorted position both here and in the encoded string below.
            string signcontent = "app_id=" + app_id + "&biz_content=" + biz_content + "&charset=" + charset + "&format=" + format + "&method=" + method + "&notify_url=" + notify_url + "&sign_type="
                + sign_type + "&timestamp=" + timestamp + "&version=" + version;

            // Signing happens before any encoding. Moving the UrlEncode calls above this line
            // would sign different text from what the values decode back to.
            string sign = AlipaySignature.RSASign(signcontent, Private_key, charset, sign_type, false);//签名

            //拼接成url编码方式。然后将此值赋值传递给前台页面
            app_id = System.Web.HttpUtility.UrlEncode(app_id);
            // biz_content is JSON, so its quotes, braces and commas become percent escapes here;
            // for example, " becomes %22.
            biz_content = System.Web.HttpUtility.UrlEncode(biz_content);
            charset = System.Web.HttpUtility.UrlEncode(charset);
            format = System.Web.HttpUtility.UrlEncode(format);
            method = System.Web.HttpUtility.UrlEncode(method);
            sign_type = System.Web.HttpUtility.UrlEncode(sign_type);
            timestamp = System.Web.HttpUtility.UrlEncode(timestamp);
            version = System.Web.HttpUtility.UrlEncode(version);
            notify_url = System.Web.HttpUtility.UrlEncode(notify_url);
            sign = System.Web.HttpUtility.UrlEncode(sign);
            // Same key order as the signed text, but with encoded values. sign is left out here
            // and appended last, so it is not part of what was signed.
            signcontent = "app_id=" + app_id + "&biz_content=" + biz_content + "&charset=" + charset + "&format=" + format + "&method=" + method + "&notify_url=" + notify_url + "&sign_type="
                + sign_type + "&timestamp=" + timestamp + "&version=" + version;
            signcontent = signcontent + "&sign=" + sign;
            // Returns app_id=...&...&version=1.0&sign=..., with every value already encoded, for
            // the caller to pass on as is.
            return signcontent;
        }

        /// <summary>
        /// 单笔转账到支付宝账户
        /// </summary>
        /// <returns></returns>
        public string TransferToAccount(string AppId, string PrivateKey, string PublicKey, string Account, string Amount, string Title = "", string Name = "", string Remark = "")
        {
            // out_biz_no is the current time to the millisecond (17 digits) followed by
            // get_Random(8), so two transfers in the same millisecond differ only by that suffix.
            string OrderNo = System.DateTime.Now.ToString("yyyyMMddHHmmssfff") + Library.function.get_Random(8);

            // A new client is built per call. It uses JSON, version 1.0, RSA2 signing with
            // PrivateKey, PublicKey for the gateway's reply, and UTF-8.
            IAopClient client = new DefaultAopClient("https://openapi.alipay.com/gateway.do", AppId, PrivateKey, "json", "1.0", "RSA2", PublicKey, "utf-8", false);
           
            AlipayFundTransToaccountTransferRequest request = new AlipayFundTransToaccountTransferRequest();
            // Each caller value passes through JavaScriptStringEncode, so quotes, backslashes and
            // control characters cannot break the JSON. The optional fields default to empty
            // strings and are still sent.
            request.BizContent = "{" +//必选
                                 "\"out_biz_no\":\"" + OrderNo + "\"," +    //必选
                                 "\"payee_type\":\"ALIPAY_LOGONID\"," +     //必选
                                 "\"payee_account\":\"" + System.Web.HttpUtility.JavaScriptStringEncode(Account) + "\"," +  //必选
                                 "\"amount\":\"" + System.Web.HttpUtility.JavaScriptStringEncode(Amount) + "\"," +        //必选
                                 "\"payer_show_name\":\"" + System.Web.HttpUtility.JavaScriptStringEncode(Title) + "\"," +
                                 "\"payee_real_name\":\"" + System.Web.HttpUtility.JavaScriptStringEncode(Name) + "\"," +
                                 "\"remark\":\"" + System.Web.HttpUtility.JavaScriptStringEncode(Remark) + "\"" +
                                 "}";

            Library.function.WriteLog("请求参数：" + request.BizContent, "单笔转账到支付宝账户");

            // Exceptions from Execute are not caught in this method and reach the caller.
            AlipayFundTransToaccountTransferResponse response = client.Execute(request);

            Library.function.WriteLog("返回报文：" + response.Body, "单笔转账到支付宝账户");

            // The gateway reports success as code 10000; every other code takes the failure
            // branch.
            if (response.Code.Equals("10000"))
            {
                Library.function.WriteLog("成功：" + response.OutBizNo, "单笔转账到支付宝账户");
                // Callers tell success apart by the success| prefix, which is followed by the
                // out_biz_no generated above.
                return "success|" + response.OutBizNo;
            }
            else
            {
                Library.function.WriteLog("失败：" + response.Msg + response.SubMsg, "单笔转账到支付宝账户");
                // On failure, Msg and SubMsg are joined with no separator and no success| prefix.
                return response.Msg + response.SubMsg;
            }
        }

        /// <summary>
        /// 支付宝统一收单交易创建
        /// </summary>
        /// <param name="AppId"></param>
        /// <param name="PrivateKey"></param>
        /// <param name="PublicKey"></param>
        /// <param name="OrderNo"></param>
        /// <param name="Subject"></param>
        /// <param name="Amount"></param>
        /// <param name="BuyerId"></param>
        /// <param name="Notify_Url"></param>
        /// <returns></returns>
        public string CreateTrade(string AppId, string PrivateKey, string PublicKey, string OrderNo, string Subject, string Amount, string BuyerId, string Notify_Url)
        {
            IAopClient client = new DefaultAopClient("https://openapi.alipay.com/gateway.do", AppId, PrivateKey, "json", "1.0", "RSA2", PublicKey, "utf-8", false);
            
            AlipayTradeCreateRequest request = new AlipayTradeCreateRequest();

            request.SetNotifyUrl(Notify_Url);

            // total_amount is written without quotes, so Amount must already be valid JSON number
            // text such as 155.37. OrderNo, Subject and BuyerId are inserted unescaped.
            request.BizContent = "{" +
            "\"out_trade_no\":\"" + OrderNo + "\"," +
            "\"total_amount\":" + Amount + "," +
            "\"subject\":\"" + Subject + "\"," +//订单标题
            "\"buyer_id\":\"" + BuyerId + "\"" +//买家的支付宝唯一用户号，2088开头的16位纯数字，可以通过alipay.system.oauth.token获取
            "}";

            // Body starts empty so that the catch branch leaves "" as the result.
            string Body = "";

            try
            {
                // When no exception is thrown, the raw response body is returned unparsed,
                // whatever its code.
                AlipayTradeCreateResponse response = client.Execute(request);
                Body = response.Body;
            }
            catch (Exception ex)
            {
                // Any exception is logged and turned into an empty return value, so callers must
                // treat "" as failure.
                Library.function.WriteLog(ex.ToString(), "支付宝统一收单交易创建异常");
                Body = "";
            }

            return Body;
        }

        /// <summary>
        /// 支付宝手机网站支付接口
        /// </summary>
        /// <param name="AppId"></param>
        /// <param name="PrivateKey"></param>
        /// <param name="PublicKey"></param>
        /// <param name="OrderNo"></param>
        /// <param name="Subject"></param>
        /// <param name="Amount"></param>
        /// <param name="Return_Url"></param>
        /// <param name="Notify_Url"></param>
        /// <returns></returns>
        public string TradeWap(string AppId, string PrivateKey, string PublicKey, string OrderNo, string Subject, string Amount, string Return_Url, string Notify_Url)
        {
            IAopClient client = new DefaultAopClient("https://openapi.alipay.com/gateway.do", AppId, PrivateKey, "json", "1.0", "RSA2", PublicKey, "utf-8", false);
            
            AlipayTradeWapPayRequest request = new AlipayTradeWapPayRequest();

            // Return_Url and Notify_Url are set on the request object rather than in BizContent.
            request.SetReturnUrl(Return_Url);
            request.SetNotifyUrl(Notify_Url);

            // Unlike in CreateTrade, total_amount is quoted here, and product_code is fixed to
            // QUICK_WAP_PAY.
            request.BizContent = "{" +
            "\"out_trade_no\":\"" + OrderNo + "\"," +
            "\"total_amount\":\"" + Amount + "\"," +
            "\"subject\":\"" + Subject + "\"," +
            "\"product_code\":\"QUICK_WAP_PAY\"" +
            "}";

            string Body = "";

            try
            {
                // pageExecute, not Execute, is used for this page payment. Its Body is handed back
                // unchanged, or "" after a logged exception.
                AlipayTradeWapPayResponse response = client.pageExecute(request);
                Body = response.Body;
            }
            catch (Exception ex)
            {
                Library.function.WriteLog(ex.ToString(), "支付宝手机网站支付接口异常");
                Body = "";
            }

            return Body;
        }

        /// <summary>
        /// 支付宝退款
        /// </summary>
        /// <param name="AppId"></param>
        /// <param name="PrivateKey"></param>
        /// <param name="PublicKey"></param>
        /// <param name="OrderNo"></param>
        /// <param name="RefundMoney"></param>
        /// <returns></returns>
        public string Refund(string AppId, string PrivateKey, string PublicKey, string OrderNo, decimal RefundMoney)
        {
            // The refund request number is "R" plus a 17-digit millisecond timestamp plus
            // get_Random(3). It is sent as out_request_no and also returned on success so the
            // caller can keep it.
            string out_request_no = "R" + System.DateTime.Now.ToString("yyyyMMddHHmmssfff") + Library.function.get_Random(3);

            IAopClient client = new DefaultAopClient("https://openapi.alipay.com/gateway.do", AppId, PrivateKey, "json", "1.0", "RSA2", PublicKey, "utf-8", false);
            
            AlipayTradeRefundRequest request = new AlipayTradeRefundRequest();

            // refund_amount is written unquoted from RefundMoney.ToString(); for example, 12.50m
            // appears as 12.50.
            request.BizContent = "{" +
            "\"out_trade_no\":\"" + OrderNo + "\"," +  //支付订单号
            "\"refund_amount\":" + RefundMoney.ToString() + "," + //退款金额
            "\"out_request_no\":\"" + out_request_no + "\"" + //支付宝退款时唯一的标识，不能重复
            "}";

            Library.function.WriteLog(System.DateTime.Now.ToString() + "\n" + request.BizContent, "支付宝退款日志");
            // Unlike in CreateTrade and TradeWap, exceptions from Execute are not caught here and
            // propagate to the caller.
            AlipayTradeRefundResponse response = client.Execute(request);
            Library.function.WriteLog(response.Body, "支付宝退款日志");

            if (response.Code.Equals("10000"))
            {
                return "success|" + out_request_no; //退款成功，同时返回out_request_no(支付宝退款时唯一的标识，不能重复)
            }
            else
            {
                // Failure returns the code and message joined by |, so the caller can tell it from
                // the success|<out_request_no> form.
                return response.Code + "|" + response.Msg;//退款失败
            }
        }


        /// <summary>
        /// 授权信息
        /// </summary>
        /// <returns></returns>
        public string GetAuthInfo(string TargetId, string AppId, string PId, string Private_key)
        {
            // Fixed parameters for the SDK auth-code request; only app_id, pid and target_id come
            // from the caller.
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

            // Keys are again in ascending alphabetical order, from apiname to target_id, and the
            // signature covers this unencoded text.
            string signcontent = "apiname=" + apiname + "&app_id=" + app_id + "&app_name=" + app_name + "&auth_type=" + auth_type + "&biz_type=" + biz_type + "&method=" + method + "&pid=" + pid + "&product_id=" + product_id + "&scope=" + scope + "&sign_type=" + sign_type + "&target_id="
                + target_id;

            // Signed with RSA2 in UTF-8 before any encoding, for the same reason as in
            // GetAlipayInfo.
            string sign = AlipaySignature.RSASign(signcontent, Private_key, "utf-8", sign_type, false);//签名
            
            //拼接成url编码方式。然后将此值赋值传递给前台页面
            app_id = System.Web.HttpUtility.UrlEncode(app_id);
            apiname = System.Web.HttpUtility.UrlEncode(apiname);
            app_id = System.Web.HttpUtility.UrlEncode(app_id);
            app_name = System.Web.HttpUtility.UrlEncode(app_name);
            auth_type = System.Web.HttpUtility.UrlEncode(auth_type);
            biz_type = System.Web.HttpUtility.UrlEncode(biz_type);
            method = System.Web.HttpUtility.UrlEncode(method);
            pid = System.Web.HttpUtility.UrlEncode(pid);
            product_id = System.Web.HttpUtility.UrlEncode(product_id);
            scope = System.Web.HttpUtility.UrlEncode(scope);
            sign_type = System.Web.HttpUtility.UrlEncode(sign_type);
            target_id = System.Web.HttpUtility.UrlEncode(target_id);
            sign = System.Web.HttpUtility.UrlEncode(sign);

            // Rebuilds the same key order with encoded values; sign is appended afterwards,
            // outside the signed text.
            signcontent = "apiname=" + apiname + "&app_id=" + app_id + "&app_name=" + app_name + "&auth_type=" + auth_type + "&biz_type=" + biz_type + "&method=" + method + "&pid=" + pid + "&product_id=" + product_id + "&scope=" + scope + "&sign_type=" + sign_type + "&target_id="
                + target_id;

            signcontent = signcontent + "&sign=" + sign;

            return signcontent;
        }

        /// <summary>
        /// 获取支付宝账户用户信息
        /// </summary>
        /// <param name="Code"></param>
        /// <returns></returns>
        public string GetAlipayUserInfo(string Code, string AppId, string PrivateKey, string PublicKey)
        {
            IAopClient client = new DefaultAopClient("https://openapi.alipay.com/gateway.do", AppId, PrivateKey, "json", "1.0", "RSA2", PublicKey, "UTF-8", false);
            AlipaySystemOauthTokenRequest oauthTokenRequest = new AlipaySystemOauthTokenRequest();
            // Exchanges the one-time authorization Code for an access token. The token response
            // also carries the user ids written into the result below.
            oauthTokenRequest.GrantType = "authorization_code";
            oauthTokenRequest.Code = Code;
            AlipaySystemOauthTokenResponse oauthTokenResponse = client.Execute(oauthTokenRequest);

            Library.function.WriteLog(oauthTokenResponse.Body, "获取支付宝用户信息");
            AlipayUserInfoShareRequest userinfoRequest = new AlipayUserInfoShareRequest();
            // This second call is authorized by the access token from the first, so it must run
            // after it.
            AlipayUserInfoShareResponse userinfoResponse = client.Execute(userinfoRequest, oauthTokenResponse.AccessToken);
            Library.function.WriteLog(userinfoResponse.Body, "获取支付宝用户信息");

            // Combines fields from both responses into one JSON object. JavaScriptStringEncode
            // returns an empty string for null, so a missing field becomes "" rather than breaking
            // the JSON.
            string json = "{";
            json += "\"UserId\":\"" + System.Web.HttpUtility.JavaScriptStringEncode(oauthTokenResponse.UserId) + "\",";
            json += "\"AlipayUserId\":\"" + System.Web.HttpUtility.JavaScriptStringEncode(oauthTokenResponse.AlipayUserId) + "\",";
            json += "\"NickName\":\"" + System.Web.HttpUtility.JavaScriptStringEncode(userinfoResponse.NickName) + "\",";
            json += "\"Avatar\":\"" + System.Web.HttpUtility.JavaScriptStringEncode(userinfoResponse.Avatar) + "\",";
            json += "\"Gender\":\"" + System.Web.HttpUtility.JavaScriptStringEncode(userinfoResponse.Gender) + "\",";
            json += "\"Province\":\"" + System.Web.HttpUtility.JavaScriptStringEncode(userinfoResponse.Province) + "\",";
            json += "\"City\":\"" + System.Web.HttpUtility.JavaScriptStringEncode(userinfoResponse.City) + "\"";
            json += "}";

            return json;
        }
    }
}
