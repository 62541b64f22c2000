namespace Aop.Api
{
    /// <summary>
    /// 常量类。
    /// </summary>
    public class AlipayConstants
    {
        /// <summary>
        /// 响应回来的原始字符串的后缀
        /// </summary>
        public const string RESPONSE_SUFFIX = "_response";

        /// <summary>
        /// 错误响应字段
        /// </summary>
        public const string ERROR_RESPONSE = "error_response";

        /// <summary>
        /// sign 字段
        /// </summary>
        public const string SIGN = "sign";

        /// <summary>
        /// 加密节点名称
        /// </summary>
        public const string ENCRYPT_NODE_NAME = "response_encrypted";
    }
}
