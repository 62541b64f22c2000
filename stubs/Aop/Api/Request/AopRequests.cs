// Part of a small working replacement for the Alipay SDK, which no package registry serves:
// the requests that src/Alipay sends, each naming its gateway method.
using Aop.Api.Response;

namespace Aop.Api.Request
{
    /// <summary>
    /// 请求基类：biz_content、notify_url、return_url
    /// </summary>
    public abstract class AopRequest<T> : IAopRequest<T> where T : AopResponse
    {
        private readonly string apiName;

        protected AopRequest(string apiName)
        {
            this.apiName = apiName;
        }

        public string BizContent { get; set; }

        public string NotifyUrl { get; private set; }

        public string ReturnUrl { get; private set; }

        public void SetNotifyUrl(string notifyUrl)
        {
            NotifyUrl = notifyUrl;
        }

        public void SetReturnUrl(string returnUrl)
        {
            ReturnUrl = returnUrl;
        }

        public string GetApiName()
        {
            return apiName;
        }

        public virtual AopDictionary GetParameters()
        {
            AopDictionary parameters = new AopDictionary();
            parameters.Add("biz_content", BizContent);
            parameters.Add("notify_url", NotifyUrl);
            parameters.Add("return_url", ReturnUrl);
            return parameters;
        }
    }

    public class AlipayFundTransToaccountTransferRequest : AopRequest<AlipayFundTransToaccountTransferResponse>
    {
        public AlipayFundTransToaccountTransferRequest() : base("alipay.fund.trans.toaccount.transfer") { }
    }

    public class AlipayTradeCreateRequest : AopRequest<AlipayTradeCreateResponse>
    {
        public AlipayTradeCreateRequest() : base("alipay.trade.create") { }
    }

    public class AlipayTradeWapPayRequest : AopRequest<AlipayTradeWapPayResponse>
    {
        public AlipayTradeWapPayRequest() : base("alipay.trade.wap.pay") { }
    }

    public class AlipayTradeRefundRequest : AopRequest<AlipayTradeRefundResponse>
    {
        public AlipayTradeRefundRequest() : base("alipay.trade.refund") { }
    }

    public class AlipayUserInfoShareRequest : AopRequest<AlipayUserInfoShareResponse>
    {
        public AlipayUserInfoShareRequest() : base("alipay.user.info.share") { }
    }

    public class AlipaySystemOauthTokenRequest : AopRequest<AlipaySystemOauthTokenResponse>
    {
        public AlipaySystemOauthTokenRequest() : base("alipay.system.oauth.token") { }

        public string GrantType { get; set; }

        public string Code { get; set; }

        /// <summary>
        /// Only grant_type and code are sent. Alipay's SDK request also carries a refresh_token
        /// value, which has no property here.
        /// </summary>
        public override AopDictionary GetParameters()
        {
            AopDictionary parameters = base.GetParameters();
            parameters.Add("grant_type", GrantType);
            parameters.Add("code", Code);
            return parameters;
        }
    }
}
