// Part of a small working replacement for the Alipay SDK, which no package registry serves.
// The code names Alipay's public gateway, which no machine here reaches: when the environment
// variable ALIPAY_GATEWAY is set (a full URL, such as the stand-in's http://127.0.0.1:PORT/gateway.do),
// requests go there instead of the serverUrl they were given.
using System;
using System.Net.Http;
using System.Reflection;
using System.Text;
using System.Text.Json;
using System.Xml.Serialization;
using Aop.Api.Util;

namespace Aop.Api
{
    public class DefaultAopClient : IAopClient
    {
        private readonly string serverUrl;
        private readonly string appId;
        private readonly string privateKey;
        private readonly string format;
        private readonly string version;
        private readonly string signType;
        private readonly string alipayPublicKey;
        private readonly string charset;
        private readonly bool keyFromFile;

        public DefaultAopClient(string serverUrl, string appId, string privateKey, string format, string version, string signType, string alipayPublicKey, string charset, bool keyFromFile)
        {
            string gateway = Environment.GetEnvironmentVariable("ALIPAY_GATEWAY");
            this.serverUrl = string.IsNullOrEmpty(gateway) ? serverUrl : gateway;
            this.appId = appId;
            this.privateKey = privateKey;
            this.format = format;
            this.version = version;
            this.signType = signType;
            this.alipayPublicKey = alipayPublicKey;
            this.charset = charset;
            this.keyFromFile = keyFromFile;
        }

        public T Execute<T>(IAopRequest<T> request) where T : AopResponse, new()
        {
            return Execute(request, null);
        }

        public T Execute<T>(IAopRequest<T> request, string accessToken) where T : AopResponse, new()
        {
            AopDictionary parameters = SignedParameters(request, accessToken);
            string body;
            using (HttpClient client = new HttpClient())
            {
                body = client.PostAsync(serverUrl, new FormUrlEncodedContent(parameters)).Result.Content.ReadAsStringAsync().Result;
            }
            return ParseResponse<T>(request.GetApiName(), body);
        }

        /// <summary>
        /// 生成提交到网关的表单，不访问网络
        /// </summary>
        public T pageExecute<T>(IAopRequest<T> request) where T : AopResponse, new()
        {
            StringBuilder form = new StringBuilder();
            form.Append("<form id='alipaysubmit' name='alipaysubmit' action='" + System.Net.WebUtility.HtmlEncode(serverUrl + "?charset=" + charset) + "' method='POST'>");
            foreach (var item in SignedParameters(request, null))
            {
                form.Append("<input type='hidden' name='" + System.Net.WebUtility.HtmlEncode(item.Key) + "' value='" + System.Net.WebUtility.HtmlEncode(item.Value) + "'/>");
            }
            form.Append("<input type='submit' value='ok' style='display:none;'></form><script>document.forms['alipaysubmit'].submit();</script>");
            return new T { Body = form.ToString() };
        }

        private AopDictionary SignedParameters<T>(IAopRequest<T> request, string accessToken) where T : AopResponse
        {
            AopDictionary parameters = new AopDictionary(request.GetParameters());
            parameters.Add("app_id", appId);
            parameters.Add("method", request.GetApiName());
            parameters.Add("format", format);
            parameters.Add("charset", charset);
            parameters.Add("sign_type", signType);
            parameters.Add("timestamp", DateTime.Now);
            parameters.Add("version", version);
            parameters.Add("auth_token", accessToken);
            parameters.Add(AlipayConstants.SIGN, AlipaySignature.RSASign(AlipaySignature.GetSignContent(parameters), privateKey, charset, signType, keyFromFile));
            return parameters;
        }

        /// <summary>
        /// 取出 &lt;method&gt;_response（或 error_response）节点，验签后填充响应
        /// </summary>
        private T ParseResponse<T>(string method, string body) where T : AopResponse, new()
        {
            using (JsonDocument doc = JsonDocument.Parse(body))
            {
                JsonElement root = doc.RootElement;
                JsonElement node;
                if (!root.TryGetProperty(method.Replace('.', '_') + AlipayConstants.RESPONSE_SUFFIX, out node)
                    && !root.TryGetProperty(AlipayConstants.ERROR_RESPONSE, out node))
                {
                    throw new AopException("invalid response: " + body);
                }
                JsonElement sign;
                if (!root.TryGetProperty(AlipayConstants.SIGN, out sign)
                    || !AlipaySignature.RSACheckContent(node.GetRawText(), sign.GetString(), alipayPublicKey, charset, signType, keyFromFile))
                {
                    throw new AopException("response sign check failed: " + body);
                }
                T response = new T { Body = body };
                foreach (PropertyInfo property in typeof(T).GetProperties())
                {
                    XmlElementAttribute element = property.GetCustomAttribute<XmlElementAttribute>();
                    JsonElement value;
                    if (element != null && node.TryGetProperty(element.ElementName, out value))
                    {
                        property.SetValue(response, value.ValueKind == JsonValueKind.String ? value.GetString() : value.GetRawText());
                    }
                }
                return response;
            }
        }
    }
}
