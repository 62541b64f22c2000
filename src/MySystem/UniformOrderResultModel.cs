using System;
using System.Xml.Serialization;

namespace MySystem
{
    /// <summary>
    /// 统一下单返回
    /// </summary>
    [Serializable]
    [XmlRoot("xml")]
    public class UniformOrderResultModel
    {
        /// <summary>
        /// 返回状态码 SUCCESS/FAIL  
        /// </summary>
        [XmlElement("return_code", IsNullable = true)]
        public string return_code { get; set; }
        /// <summary>
        /// 返回信息
        /// </summary>
        [XmlElement("return_msg", IsNullable = true)]
        public string return_msg { get; set; }
        /// <summary>
        /// 公众账号ID -- 调用接口提交的公众账号ID  
        /// </summary>
        [XmlElement("appid", IsNullable = true)]
        public string appid { get; set; }
        /// <summary>
        /// 商户号 -- 调用接口提交的商户号  
        /// </summary>
        [XmlElement("mch_id", IsNullable = true)]
        public string mch_id { get; set; }
        /// <summary>
        /// 随机字符串 -- 微信返回的随机字符串
        /// </summary>
        [XmlElement("nonce_str", IsNullable = true)]
        public string nonce_str { get; set; }
        /// <summary>
        /// 签名  --  微信返回的签名值
        /// </summary>
        [XmlElement("sign", IsNullable = true)]
        public string sign { get; set; }
        /// <summary>
        /// 业务结果  SUCCESS/FAIL  
        /// </summary>
        [XmlElement("result_code", IsNullable = true)]
        public string result_code { get; set; }
        /// <summary>
        /// 错误代码  
        /// </summary>
        [XmlElement("err_code", IsNullable = true)]
        public string err_code { get; set; }
        /// <summary>
        /// 错误代码描述
        /// </summary>
        [XmlElement("err_code_des", IsNullable = true)]
        public string err_code_des { get; set; }
        /// <summary>
        /// 预支付交易会话标识
        /// </summary>
        [XmlElement("prepay_id", IsNullable = true)]
        public string prepay_id { get; set; }
        /// <summary>
        /// 交易类型
        /// </summary>
        [XmlElement("trade_type", IsNullable = true)]
        public string trade_type { get; set; }
        /// <summary>
        /// 二维码地址
        /// </summary>
        [XmlElement("code_url", IsNullable = true)]
        public string code_url { get; set; }
    }
}
