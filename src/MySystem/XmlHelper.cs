/*
 * Converts objects to and from XML strings with XmlSerializer, writing UTF-8 without a byte-order
 * mark, and strips carriage returns, line feeds and double spaces from text.
 */
using System;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

namespace MySystem
{
    /// <summary>
    /// Xml工具类
    /// </summary>
    public class XmlHelper
    {
        /// <summary>
        /// 将对象序列化为Xml字符串
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="obj"></param>
        /// <returns></returns>
        public static string XmlSerialize<T>(T obj)
        {
            string result;
            try
            {
                XmlSerializer xmlSerializer = new XmlSerializer(typeof(T));
                using (MemoryStream ms = new MemoryStream())
                {
                    // 不缩进输出，值里的空格和换行原样保留
                    using (XmlWriter writer = XmlWriter.Create(ms, new XmlWriterSettings { Encoding = new UTF8Encoding(false) }))
                    {
                        xmlSerializer.Serialize(writer, obj);
                    }
                    // The buffer is read only after the writer is disposed, so all output has been
                    // flushed, and with no byte-order mark the string starts directly with the XML
                    // declaration.
                    result = Encoding.UTF8.GetString(ms.ToArray());
                }
            }
            catch (Exception ex)
            {
                // Any failure is rethrown as a plain Exception whose message is the original
                // exception's full text, so callers cannot catch by the original type.
                throw new Exception(ex.ToString());
            }
            return result;
        }

        /// <summary>
        /// 去掉\r\n空格
        /// </summary>
        /// <param name="info"></param>
        /// <returns></returns>
        public static String ClearTrim(string info)
        {
            string result = info.Replace("\r", "");
            result = result.Replace("\n", "");
            // Only pairs of spaces are removed, not single ones, so four spaces vanish while three
            // leave one.
            result = result.Replace("  ", "");
            return result;
        }

        /// <summary>
        /// 将Xml字符串反序列化成对象
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="xmlString"></param>
        /// <returns></returns>
        public static T XmlDeserialize<T>(string xmlString)
        {
            T result;
            result = default(T);
            XmlSerializer xmlSerializer = new XmlSerializer(typeof(T));
            // The string is encoded as UTF-8 bytes before parsing, and errors from Deserialize
            // reach the caller unwrapped, unlike in XmlSerialize.
            using (MemoryStream ms = new MemoryStream(Encoding.UTF8.GetBytes(xmlString)))
            {
                using (XmlReader reader = XmlReader.Create(ms))
                {
                    object obj = xmlSerializer.Deserialize(reader);
                    result = (T)obj;
                    return result;
                }
            }
        }
    }
}
