/*
 * Wraps MySQL access, an in-process cache and string encryption in static helpers. Each database
 * call opens its own connection from a connection string read once at type load, runs one
 * statement and closes the connection. Reads log errors and return whatever table was filled,
 * while writes log and rethrow. All cache helpers share one static MemoryCache with absolute
 * expirations. The cache getters and cipher methods first call
 * MySystemLib.SystemPublicFuction.check() and return an empty string when it is false.
 */
using System;
using System.Collections.Generic;
using Microsoft.Extensions.Caching.Memory;
namespace Library
{
    public class dbconnNoAuth
    {
        /// <summary>
        /// Read once when the class is first used; if the SqlConnStr setting is absent, ToString on
        /// null throws inside the type initializer, and every later use of the class fails.
        /// </summary>
        static string connstr = System.Configuration.ConfigurationManager.AppSettings["SqlConnStr"].ToString();
        /// <summary>
        /// One process-wide cache shared by all InsertCache and GetCache calls; its entries live
        /// only as long as the process.
        /// </summary>
        static Microsoft.Extensions.Caching.Memory.MemoryCache _cache = new Microsoft.Extensions.Caching.Memory.MemoryCache(new Microsoft.Extensions.Caching.Memory.MemoryCacheOptions());
        /// <summary>
        /// Opens a fresh connection per call and fills a new table from raw SQL text. Open sits
        /// outside the try, so a connection failure reaches the caller. A failing query is only
        /// logged, and an empty or partly filled table is returned, so callers cannot tell an error
        /// from no rows.
        /// </summary>
        public static System.Data.DataTable dtable(string sqlstr) //返回表
        {
            using (MySql.Data.MySqlClient.MySqlConnection connection = new MySql.Data.MySqlClient.MySqlConnection(connstr))
            {
                connection.Open();
                using (System.Data.DataTable table = new System.Data.DataTable())
                {
                    try
                    {
                        using (MySql.Data.MySqlClient.MySqlDataAdapter adapter = new MySql.Data.MySqlClient.MySqlDataAdapter(sqlstr, connection))
                        {
                            adapter.Fill(table);//初始化
                        }
                    }
                    catch (Exception ex)
                    {
                        // The log entry carries the timestamp and the full exception, with the SQL
                        // text on its own line.
                        function.WriteLog($"{DateTime.Now} 函数：dtable(返回记录集(DataTable))   {ex.ToString()}\r\n{ sqlstr}");
                    }
                    connection.Close();
                    connection.Dispose();
                    return table;
                }
            }
        }
        /// <summary>
        /// Works like the text overload but binds the given parameters to a Text command; the same
        /// error rules apply.
        /// </summary>
        public static System.Data.DataTable dtable(string sqlstr, MySql.Data.MySqlClient.MySqlParameter[] pc)
        {
            using (MySql.Data.MySqlClient.MySqlConnection connection = new MySql.Data.MySqlClient.MySqlConnection(connstr))
            {
                connection.Open();
                using (System.Data.DataTable table = new System.Data.DataTable())
                {
                    try
                    {
                        using (MySql.Data.MySqlClient.MySqlDataAdapter adapter = new MySql.Data.MySqlClient.MySqlDataAdapter())
                        {
                            adapter.SelectCommand = new MySql.Data.MySqlClient.MySqlCommand();
                            adapter.SelectCommand.Connection = connection;
                            adapter.SelectCommand.CommandText = sqlstr;
                            adapter.SelectCommand.CommandType = System.Data.CommandType.Text;
                            adapter.SelectCommand.Parameters.AddRange(pc);
                            adapter.Fill(table);//初始化
                            // Detaches the parameters from this command; this line runs only when
                            // Fill succeeds.
                            adapter.SelectCommand.Parameters.Clear();
                        }
                    }
                    catch (Exception ex)
                    {
                        function.WriteLog($"{DateTime.Now} 函数：dtable(返回记录集(DataTable))   {ex.ToString()}\r\n{ sqlstr}");
                    }
                    connection.Close();
                    connection.Dispose();
                    return table;
                }
            }
        }
        /// <summary>
        /// Unlike dtable, Open is inside the try here, so connection and statement errors are both
        /// logged and then rethrown with the original stack trace.
        /// </summary>
        public static void op(string sqlstr) //执行一条INSERT、UPDATE或DELETE语句
        {
            try
            {
                using (MySql.Data.MySqlClient.MySqlConnection connection = new MySql.Data.MySqlClient.MySqlConnection(connstr))
                {
                    connection.Open();
                    using (MySql.Data.MySqlClient.MySqlCommand command = new MySql.Data.MySqlClient.MySqlCommand(sqlstr, connection))
                    {
                        command.ExecuteNonQuery();
                    }
                    connection.Close();
                    connection.Dispose();
                }
            }
            catch (Exception ex)
            {
                function.WriteLog($"{DateTime.Now} 函数：op(返回记录集)   {ex.ToString()}\r\n{ sqlstr}");
                throw;
            }
        }
        public static void op(string sqlstr, MySql.Data.MySqlClient.MySqlParameter[] pc) //执行一条INSERT、UPDATE或DELETE语句
        {
            try
            {
                using (MySql.Data.MySqlClient.MySqlConnection connection = new MySql.Data.MySqlClient.MySqlConnection(connstr))
                {
                    connection.Open();
                    using (MySql.Data.MySqlClient.MySqlCommand command = new MySql.Data.MySqlClient.MySqlCommand())
                    {
                        command.Connection = connection;
                        command.CommandText = sqlstr;
                        command.CommandType = System.Data.CommandType.Text;
                        command.Parameters.AddRange(pc);
                        command.ExecuteNonQuery();
                        // As in dtable, the bound parameters are cleared only after a successful
                        // execute.
                        command.Parameters.Clear();
                    }
                    connection.Close();
                    connection.Dispose();
                }
            }
            catch (Exception ex)
            {
                function.WriteLog($"{DateTime.Now} 函数：op(返回记录集)   {ex.ToString()}\r\n{ sqlstr}");
                throw;
            }
        }
        /// <summary>
        /// Set replaces any entry already under the key; the entry expires 10 minutes after this
        /// call, however often it is read.
        /// </summary>
        public static void InsertCache(string key, Object val)
        {
            //缓存设置为 10分钟
            Microsoft.Extensions.Caching.Memory.CacheExtensions.Set(_cache, key, val, new Microsoft.Extensions.Caching.Memory.MemoryCacheEntryOptions().SetAbsoluteExpiration(TimeSpan.FromMinutes(10)));
        }
        /// <summary>
        /// minutes goes through TimeSpan.FromMinutes, so 30 keeps the entry for half an hour from
        /// the moment of the call.
        /// </summary>
        public static void InsertCache(string key, Object val, int minutes)
        {
            //缓存
            Microsoft.Extensions.Caching.Memory.CacheExtensions.Set(_cache, key, val, new Microsoft.Extensions.Caching.Memory.MemoryCacheEntryOptions().SetAbsoluteExpiration(TimeSpan.FromMinutes(minutes)));
        }
        /// <summary>
        /// endtime is an absolute moment, converted to a DateTimeOffset for the expiration.
        /// </summary>
        public static void InsertCache(string key, Object val, DateTime endtime)
        {
            //缓存
            Microsoft.Extensions.Caching.Memory.CacheExtensions.Set(_cache, key, val, new Microsoft.Extensions.Caching.Memory.MemoryCacheEntryOptions().SetAbsoluteExpiration(endtime));
        }
        /// <summary>
        /// Returns the stored value's ToString, so a non-string object yields whatever its ToString
        /// produces; a missing or expired key gives "".
        /// </summary>
        public static string GetCache(string key)
        {
            if (MySystemLib.SystemPublicFuction.check() == false)
            {
                return "";
            }
            string json = "";

            if (_cache.Get(key) != null)
            {
                json = _cache.Get(key).ToString();
            }
            return json;
        }
        /// <summary>
        /// Returns the stored object itself; a miss or a false check both yield "", which cannot be
        /// told apart from a cached empty string.
        /// </summary>
        public static object oGetCache(string key)
        {
            if (MySystemLib.SystemPublicFuction.check() == false)
            {
                return "";
            }
            object json = "";

            if (_cache.Get(key) != null)
            {
                json = _cache.Get(key);
            }
            return json;
        }
        /// <summary>
        /// Uses single DES in ECB mode with zero padding and Base64 output. The key's UTF-8 bytes
        /// must be exactly 8 long, or setting Key throws. Input is padded with zero bytes to a
        /// multiple of 8: a 5-byte string becomes one 8-byte block, Base64 of 12 characters; a
        /// 9-byte string becomes 16 bytes, 24 characters. With ECB and no IV, equal plaintexts
        /// under one key give equal output.
        /// </summary>
        public static string Encrypt3DES(string a_strString, string Key3des = "CHANGEME")
        {
            if (MySystemLib.SystemPublicFuction.check() == false)
            {
                return "";
            }
            System.Security.Cryptography.DESCryptoServiceProvider DES = new System.Security.Cryptography.DESCryptoServiceProvider();

            DES.Key = System.Text.Encoding.UTF8.GetBytes(Key3des);
            DES.Mode = System.Security.Cryptography.CipherMode.ECB;
            DES.Padding = System.Security.Cryptography.PaddingMode.Zeros;
            System.Security.Cryptography.ICryptoTransform DESEncrypt = DES.CreateEncryptor();
            byte[] Buffer = System.Text.Encoding.UTF8.GetBytes(a_strString);
            return Convert.ToBase64String(DESEncrypt.TransformFinalBlock(Buffer, 0, Buffer.Length));
        }
        public static string Decrypt3DES(string a_strString, string Key3des = "CHANGEME")
        {
            if (MySystemLib.SystemPublicFuction.check() == false)
            {
                return "";
            }
            System.Security.Cryptography.DESCryptoServiceProvider DES = new System.Security.Cryptography.DESCryptoServiceProvider();

            DES.Key = System.Text.Encoding.UTF8.GetBytes(Key3des);
            DES.Mode = System.Security.Cryptography.CipherMode.ECB;
            DES.Padding = System.Security.Cryptography.PaddingMode.Zeros;
            System.Security.Cryptography.ICryptoTransform DESEncrypt = DES.CreateDecryptor();
            byte[] Buffer = Convert.FromBase64String(a_strString);
            // Trailing NULs left by zero padding are trimmed, so a plaintext that itself ended in
            // '\0' characters comes back without them.
            return System.Text.Encoding.UTF8.GetString(DESEncrypt.TransformFinalBlock(Buffer, 0, Buffer.Length)).TrimEnd('\0');
        }
        /// <summary>
        /// The key's UTF-8 bytes must be 16, 24 or 32 long for Rijndael. Empty or null input
        /// returns null, but only after check passes.
        /// </summary>
        public static string AesEncrypt(string str, string key)
        {
            if (MySystemLib.SystemPublicFuction.check() == false)
            {
                return "";
            }
            if (string.IsNullOrEmpty(str)) return null;
            Byte[] toEncryptArray = System.Text.Encoding.UTF8.GetBytes(str);

            System.Security.Cryptography.RijndaelManaged rm = new System.Security.Cryptography.RijndaelManaged
            {
                Key = System.Text.Encoding.UTF8.GetBytes(key),
                Mode = System.Security.Cryptography.CipherMode.ECB,
                Padding = System.Security.Cryptography.PaddingMode.PKCS7
            };

            System.Security.Cryptography.ICryptoTransform cTransform = rm.CreateEncryptor();
            // PKCS7 always adds padding: 5 bytes become 16, while exactly 16 bytes become 32
            // because a full padding block is appended.
            Byte[] resultArray = cTransform.TransformFinalBlock(toEncryptArray, 0, toEncryptArray.Length);
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            foreach (byte b in resultArray)
            {
                // Each byte is written as two lowercase hex digits, so 16 cipher bytes give a
                // 32-character string.
                sb.AppendFormat("{0:x2}", b);
            }
            return sb.ToString();
        }
        public static string AesDecrypt(string str, string key)
        {
            if (MySystemLib.SystemPublicFuction.check() == false)
            {
                return "";
            }
            if (string.IsNullOrEmpty(str)) return null;
            // FromHexString accepts either letter case but throws on odd length or non-hex
            // characters.
            Byte[] toEncryptArray = Convert.FromHexString(str);

            System.Security.Cryptography.RijndaelManaged rm = new System.Security.Cryptography.RijndaelManaged
            {
                Key = System.Text.Encoding.UTF8.GetBytes(key),
                Mode = System.Security.Cryptography.CipherMode.ECB,
                Padding = System.Security.Cryptography.PaddingMode.PKCS7
            };

            System.Security.Cryptography.ICryptoTransform cTransform = rm.CreateDecryptor();
            Byte[] resultArray = cTransform.TransformFinalBlock(toEncryptArray, 0, toEncryptArray.Length);
            // Decoding the bytes as UTF-8 mirrors the encoding step in AesEncrypt.
            return System.Text.Encoding.UTF8.GetString(resultArray);
        }
    }
}
