using System;
using System.Xml.Serialization;

namespace Aop.Api 
{
    /// <summary>
    /// AOP响应基类
    /// </summary>
    [Serializable]
    public abstract class AopResponse
    {

        /// <summary>
        /// 返回的状态码
        /// </summary>
        private string code;
        /// <summary>
        /// 返回的信息
        /// </summary>
        private string msg;
        /// <summary>
        /// 返回的二级状态码
        /// </summary>
        private string subCode;
        /// <summary>
        /// 返回的二级信息
        /// </summary>
        private string subMsg;
        /// <summary>
        /// 原始报文
        /// </summary>
        private string body;

        /// <summary>
        /// 返回的状态码
        /// </summary>
        [XmlElement("code")]
		public string Code
        {
            get { return this.code; }
            set { this.code = value; }
        }

        /// <summary>
        /// 返回的信息
        /// </summary>
        [XmlElement("msg")]
		public string Msg
        {
            get { return this.msg; }
            set { this.msg = value; }
        }

        /// <summary>
        /// 返回的二级状态码
        /// </summary>
        [XmlElement("sub_code")]
		public string SubCode
        {
            get { return this.subCode; }
            set { this.subCode = value; }
        }

        /// <summary>
        /// 返回的二级信息
        /// </summary>
        [XmlElement("sub_msg")]
		public string SubMsg
        {
            get { return this.subMsg; }
            set { this.subMsg = value; }
        }

		/// <summary>
		/// 原始报文
		/// </summary>
        public string Body
        {
			// This holds the raw response text, which callers log and return as is.
			get { return this.body; }
        set { this.body = value; }


            }

        public bool IsError
        {
            // This checks only SubCode, so a response with a failing Code but no sub_code reports
            // false. That is why callers test Code against "10000" instead.
            get { return !String.IsNullOrEmpty(SubCode); }
        }

    }
}
