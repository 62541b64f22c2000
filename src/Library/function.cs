/*
 * Static helpers. AppPath resolves relative paths against the application's base directory, and
 * logging, ReadInstance and page writes go through it. The other helpers cover a blocking HTTP
 * POST, MD5 hex strings, random digit strings, truncation and removal of SQL-breaking characters.
 * They also read and write cookies on an HttpContext; WriteCookie passes the value through
 * dbconn.DesEncrypt first. WriteLog swallows every failure, while the other file helpers let
 * exceptions reach the caller.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using Microsoft.AspNetCore.Http;

namespace Library
{
    /// <summary>
    /// 公共函数
    /// </summary>
    public static class function
    {
        /// <summary>
        /// 程序所在目录 + 相对路径
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        private static string AppPath(string path)
        {
            // Separators are trimmed on both sides so exactly one '/' joins the parts: base
            // "/app/" and path "\log" give "/app/log". A null path throws.
            return AppContext.BaseDirectory.TrimEnd('/', '\\') + "/" + path.TrimStart('/', '\\');
        }

        /// <summary>
        /// 写日志
        /// </summary>
        /// <param name="content"></param>
        public static void WriteLog(string content)
        {
            WriteLog(content, "log");
        }

        /// <summary>
        /// 写日志(程序目录/log/名称_日期.txt)，不抛出异常
        /// </summary>
        /// <param name="content"></param>
        /// <param name="name"></param>
        public static void WriteLog(string content, string name)
        {
            try
            {
                string folder = AppPath("log");
                Directory.CreateDirectory(folder);
                // Each name gets one file per local day (name_yyyyMMdd.txt), and each entry is
                // appended with CRLF. The empty catch drops any IO or permission error, so a
                // logging failure never reaches the caller.
                File.AppendAllText(folder + "/" + name + "_" + DateTime.Now.ToString("yyyyMMdd") + ".txt", content + "\r\n", Encoding.UTF8);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// 读取程序目录下的文件，不存在返回空
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public static string ReadInstance(string path)
        {
            return ReadInstanceByFull(AppPath(path));
        }

        /// <summary>
        /// 读取文件(完整路径)，不存在返回空
        /// </summary>
        /// <param name="fullPath"></param>
        /// <returns></returns>
        public static string ReadInstanceByFull(string fullPath)
        {
            // A missing file gives an empty string, the same as an empty file, so callers cannot
            // tell the two apart.
            if (!File.Exists(fullPath))
            {
                return "";
            }
            return File.ReadAllText(fullPath, Encoding.UTF8);
        }

        /// <summary>
        /// 写文件到程序目录下的文件夹
        /// </summary>
        /// <param name="folder"></param>
        /// <param name="fileName"></param>
        /// <param name="content"></param>
        public static void WritePage(string folder, string fileName, string content)
        {
            string path = AppPath(folder);
            Directory.CreateDirectory(path);
            // The folder is created first so a new folder name works. An existing file of the same
            // name is overwritten.
            File.WriteAllText(path.TrimEnd('/', '\\') + "/" + fileName, content, Encoding.UTF8);
        }

        /// <summary>
        /// POST请求
        /// </summary>
        /// <param name="url"></param>
        /// <param name="para"></param>
        /// <param name="contentType"></param>
        /// <returns></returns>
        public static string PostWebRequest(string url, string para, string contentType)
        {
            using (HttpClient client = new HttpClient())
            {
                StringContent content = new StringContent(para, Encoding.UTF8, contentType);
                // Blocks on .Result for both the send and the body read. No status check is made,
                // so an error reply's body is returned like any other.
                return client.PostAsync(url, content).Result.Content.ReadAsStringAsync().Result;
            }
        }

        /// <summary>
        /// MD5 32位(小写)
        /// </summary>
        /// <param name="s"></param>
        /// <returns></returns>
        public static string MD532(string s)
        {
            // Hex of the 16-byte digest, lowercased: 32 characters.
            return Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(s))).ToLower();
        }

        /// <summary>
        /// MD5 16位
        /// </summary>
        /// <param name="s"></param>
        /// <returns></returns>
        public static string MD5_16(string s)
        {
            // Characters 8 to 23 of the 32-character hex, which is the middle 8 bytes of the
            // digest.
            return MD532(s).Substring(8, 16);
        }

        /// <summary>
        /// n位随机数字
        /// </summary>
        /// <param name="n"></param>
        /// <returns></returns>
        public static string get_Random(int n)
        {
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < n; i++)
            {
                // Each digit is drawn separately, 0 to 9, from the cryptographic generator, so
                // leading zeros are kept. An n of zero or less gives an empty string.
                sb.Append(RandomNumberGenerator.GetInt32(10));
            }
            return sb.ToString();
        }

        /// <summary>
        /// 截取字符串
        /// </summary>
        /// <param name="s"></param>
        /// <param name="n"></param>
        /// <returns></returns>
        public static string get_substr(string s, int n)
        {
            // Returns s unchanged when it is n characters or shorter. A negative n with a
            // non-empty s reaches Substring(0, n) and throws.
            return s.Length > n ? s.Substring(0, n) : s;
        }

        /// <summary>
        /// 去掉可能破坏SQL字段或表名的字符(引号、分号、注释符)
        /// </summary>
        /// <param name="s"></param>
        /// <returns></returns>
        public static string CheckString(string s)
        {
            // Removals run in this order on the already-reduced string. For example, "-'-" first
            // loses the quote, becoming "--", and then loses "--", giving "".
            foreach (string c in new string[] { "'", "\"", "`", ";", "--", "/*", "*/", "#", "\\" })
            {
                s = s.Replace(c, "");
            }
            return s;
        }

        /// <summary>
        /// 写cookie(不加密)
        /// </summary>
        public static void WriteCookieNoDES(HttpContext context, string name, string value)
        {
            // A null value becomes an empty cookie rather than an exception.
            context.Response.Cookies.Append(name, value ?? "");
        }

        /// <summary>
        /// 读cookie(不加密)
        /// </summary>
        public static string GetCookieNoDES(HttpContext context, string name)
        {
            // A missing cookie gives an empty string, not null.
            return context.Request.Cookies[name] ?? "";
        }

        /// <summary>
        /// 写cookie(DES加密)
        /// </summary>
        public static void WriteCookie(HttpContext context, string name, string value)
        {
            // Null is turned into empty before encryption, so DesEncrypt never receives null from
            // here.
            WriteCookieNoDES(context, name, dbconn.DesEncrypt(value ?? ""));
        }
    }
}
