// Part of a small working replacement for the Alipay SDK, which no package registry serves:
// the responses that src/Alipay reads, with the fields it reads (names as the gateway sends them).
using System;
using System.Xml.Serialization;

namespace Aop.Api.Response
{
    [Serializable]
    public class AlipayFundTransToaccountTransferResponse : AopResponse
    {
        [XmlElement("out_biz_no")]
        public string OutBizNo { get; set; }
    }

    [Serializable]
    public class AlipayTradeCreateResponse : AopResponse
    {
    }

    [Serializable]
    public class AlipayTradeWapPayResponse : AopResponse
    {
    }

    [Serializable]
    public class AlipayTradeRefundResponse : AopResponse
    {
    }

    [Serializable]
    public class AlipaySystemOauthTokenResponse : AopResponse
    {
        [XmlElement("access_token")]
        public string AccessToken { get; set; }

        [XmlElement("user_id")]
        public string UserId { get; set; }

        [XmlElement("alipay_user_id")]
        public string AlipayUserId { get; set; }
    }

    [Serializable]
    public class AlipayUserInfoShareResponse : AopResponse
    {
        [XmlElement("user_id")]
        public string UserId { get; set; }

        [XmlElement("nick_name")]
        public string NickName { get; set; }

        [XmlElement("avatar")]
        public string Avatar { get; set; }

        [XmlElement("gender")]
        public string Gender { get; set; }

        [XmlElement("province")]
        public string Province { get; set; }

        [XmlElement("city")]
        public string City { get; set; }

        [XmlElement("address")]
        public string Address { get; set; }
    }
}
