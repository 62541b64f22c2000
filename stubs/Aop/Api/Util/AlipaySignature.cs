// Part of a small working replacement for the Alipay SDK, which no package registry serves:
// RSA (SHA1withRSA) and RSA2 (SHA256withRSA) signatures over Alipay's key-sorted k=v&... text.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace Aop.Api.Util
{
    public class AlipaySignature
    {
        /// <summary>
        /// 签名：私钥为 base64 的 PKCS#1 或 PKCS#8（keyFromFile 时为存放它的文件）
        /// </summary>
        public static string RSASign(string content, string privateKey, string charset, string signType, bool keyFromFile)
        {
            using (RSA rsa = RSA.Create())
            {
                byte[] key = ReadKey(privateKey, keyFromFile);
                try
                {
                    rsa.ImportPkcs8PrivateKey(key, out _);
                }
                catch (CryptographicException)
                {
                    rsa.ImportRSAPrivateKey(key, out _);
                }
                byte[] data = Encoding.GetEncoding(charset).GetBytes(content);
                return Convert.ToBase64String(rsa.SignData(data, HashName(signType), RSASignaturePadding.Pkcs1));
            }
        }

        /// <summary>
        /// 验签：parameters["sign"] 对除 sign、sign_type 外非空参数按键排序的 k=v&amp;... 文本
        /// </summary>
        public static bool RSACheckV1(IDictionary<string, string> parameters, string publicKey, string charset, string signType, bool keyFromFile)
        {
            string sign;
            parameters.TryGetValue(AlipayConstants.SIGN, out sign);
            string content = GetSignContent(parameters.Where(p => p.Key != AlipayConstants.SIGN && p.Key != "sign_type"));
            return RSACheckContent(content, sign, publicKey, charset, signType, keyFromFile);
        }

        /// <summary>
        /// 按键排序拼接非空参数
        /// </summary>
        public static string GetSignContent(IEnumerable<KeyValuePair<string, string>> parameters)
        {
            return string.Join("&", parameters.Where(p => !string.IsNullOrEmpty(p.Key) && !string.IsNullOrEmpty(p.Value))
                .OrderBy(p => p.Key, StringComparer.Ordinal).Select(p => p.Key + "=" + p.Value));
        }

        /// <summary>
        /// 用 base64 的 SubjectPublicKeyInfo 公钥验签
        /// </summary>
        public static bool RSACheckContent(string content, string sign, string publicKey, string charset, string signType, bool keyFromFile)
        {
            try
            {
                using (RSA rsa = RSA.Create())
                {
                    rsa.ImportSubjectPublicKeyInfo(ReadKey(publicKey, keyFromFile), out _);
                    byte[] data = Encoding.GetEncoding(charset).GetBytes(content);
                    return rsa.VerifyData(data, Convert.FromBase64String(sign), HashName(signType), RSASignaturePadding.Pkcs1);
                }
            }
            catch (Exception)
            {
                return false;
            }
        }

        private static HashAlgorithmName HashName(string signType)
        {
            return signType == "RSA2" ? HashAlgorithmName.SHA256 : HashAlgorithmName.SHA1;
        }

        private static byte[] ReadKey(string key, bool keyFromFile)
        {
            if (keyFromFile)
            {
                key = string.Concat(File.ReadAllLines(key).Where(l => !l.StartsWith("-----")));
            }
            return Convert.FromBase64String(key.Trim());
        }
    }
}
