/*
 * Runs MySQL queries and commands against one connection string read from application settings,
 * keeps a process-wide in-memory cache, and encrypts and decrypts strings with DES and AES. The
 * query methods follow the same pattern as CustomerSqlConn: dtable logs and swallows errors, while
 * op logs and rethrows. Cached values are written by InsertCache and read back through GetCache or
 * oGetCache by the same key. Every public method first calls SystemPublicFuction.check() and, when
 * it is false, returns an empty value or does nothing.
 */
using System;
using System.Collections.Generic;

using System.Data;



using System.Security.Cryptography;
using System.IO;
using System.Text;
using MySystemLib;
using LitJson;
using System.Configuration;


using MySql.Data.MySqlClient;
using Microsoft.Extensions.Caching.Memory;

using System.Drawing.Imaging;
using System.Net.Mail;



namespace Library
{
    public class dbconn
    {
        /// <summary>
        /// Read once, when the type is first used. If the setting is missing, the cast yields null
        /// and ToString throws, so the whole type fails to initialize.
        /// </summary>
        static string connstr = ((string)ConfigurationManager.AppSettings["SqlConnStr"]).ToString();
        /// <summary>
        /// appkey, appid and checkurl are public for other code, and nothing in this class reads
        /// them.
        /// </summary>
        public static string appkey = ((string)ConfigurationManager.AppSettings["AppKey"]).ToString();
        public static string appid = ((string)ConfigurationManager.AppSettings["AppId"]).ToString();
        public static string checkurl = ((string)ConfigurationManager.AppSettings["CheckUrl"]).ToString();
        /// <summary>
        /// A single cache shared by every caller in the process. An entry stays until its absolute
        /// expiry passes or the cache evicts it.
        /// </summary>
        private static readonly MemoryCache cache = new MemoryCache(new MemoryCacheOptions());

        /// <summary>
        /// 返回记录集【DataTable】
        /// </summary>
        /// <param name="sqlstr"></param>
        /// <returns></returns>
        public static DataTable dtable(string sqlstr)
        {
            if (!SystemPublicFuction.check())
            {
                return new DataTable();
            }
            using (MySqlConnection myMySqlConnection = new MySqlConnection(connstr))
            {
                
                
                // Open is outside the try, so connection failures reach the caller unlogged, while
                // query failures below are only logged.
                myMySqlConnection.Open();
                using (DataTable dt = new DataTable())
                {
                    
                        try
                        {
                            using (MySqlDataAdapter myDatAdapter = new MySqlDataAdapter(sqlstr, myMySqlConnection))
                            {
                                myDatAdapter.Fill(dt);
                            }
                        }
                        catch (Exception e)
                        {
                            // The error is not rethrown, so the caller receives dt, empty or
                            // partly filled, with no sign that the query failed.
                            function.WriteLog(DateTime.Now.ToString() + " 函数：dtable(返回记录集(DataTable))   " + e.ToString() + "\r\n" + sqlstr);

                        }
                        myMySqlConnection.Close();
                        myMySqlConnection.Dispose();
                        return dt;
                    }
                }
            }
        /// <summary>
        /// Binds the placeholders in sqlstr from pc instead of building values into the SQL text.
        /// </summary>
        public static DataTable dtable(string sqlstr, MySqlParameter[] pc)
        {
            if (!SystemPublicFuction.check())
            {
                return new DataTable();
            }
            using (MySqlConnection myMySqlConnection = new MySqlConnection(connstr))
            {

                
                myMySqlConnection.Open();
                using (DataTable dt = new DataTable())
                {
                    try
                    {
                        using (MySqlDataAdapter myDatAdapter = new MySqlDataAdapter())
                        {

                            myDatAdapter.SelectCommand = new MySqlCommand();
                            myDatAdapter.SelectCommand.Connection = myMySqlConnection;//给Com实例添加Conn
                            myDatAdapter.SelectCommand.CommandText = sqlstr;//添加CommText
                            myDatAdapter.SelectCommand.CommandType = System.Data.CommandType.Text;
                            myDatAdapter.SelectCommand.Parameters.AddRange(pc);//利用command的parameters属性创建对象
                            myDatAdapter.Fill(dt);
                            // Releases pc's parameter objects from this command after a successful
                            // Fill, so the caller's array can be reused.
                            myDatAdapter.SelectCommand.Parameters.Clear();
                        }
                    }
                    catch (Exception e)
                    {
                        function.WriteLog(DateTime.Now.ToString() + " 函数：dtable(返回记录集(DataTable))   " + e.ToString() + "\r\n" + sqlstr);

                    }
                    myMySqlConnection.Close();
                    myMySqlConnection.Dispose();
                    return dt;
                }
            }
        }
        public static void op(string sqlstr)
        {
            if (!SystemPublicFuction.check())
            {
                return;
            }
            // The try encloses Open as well, so every failure, including connection errors, is
            // logged with the SQL and then rethrown.
            try
            {
                using (MySqlConnection myMySqlConnection = new MySqlConnection(connstr))
                {

                    myMySqlConnection.Open();
                    using (MySqlCommand mycommand = new MySqlCommand(sqlstr, myMySqlConnection))
                    {

                        mycommand.ExecuteNonQuery();
                    }
                    myMySqlConnection.Close();
                    myMySqlConnection.Dispose();
                }
            }
            catch (Exception e)
            {
                function.WriteLog(DateTime.Now.ToString() + " 函数：op(返回记录集)   " + e.ToString() + "\r\n" + sqlstr);
                throw;
            }
        }

        /// <summary>
        /// Parameterized op: pc supplies values for the placeholders in sqlstr, and failures are
        /// logged and rethrown as in the overload above.
        /// </summary>
        public static void op(string sqlstr, MySqlParameter[] pc)
        {
            if (!SystemPublicFuction.check())
            {
                return;
            }
            try
            {
                using (MySqlConnection myMySqlConnection = new MySqlConnection(connstr))
                {

                    myMySqlConnection.Open();
                    using (MySqlCommand mycommand = new MySqlCommand())
                    {
                        mycommand.Connection = myMySqlConnection;//给Com实例添加Conn
                        mycommand.CommandText = sqlstr;//添加CommText
                        mycommand.CommandType = System.Data.CommandType.Text;
                        mycommand.Parameters.AddRange(pc);//利用command的parameters属性创建对象

                        mycommand.ExecuteNonQuery();
                        mycommand.Parameters.Clear();
                    }
                    myMySqlConnection.Close();
                    myMySqlConnection.Dispose();
                }
            }
            catch (Exception e)
            {
                function.WriteLog(DateTime.Now.ToString() + " 函数：op(返回记录集)   " + e.ToString() + "\r\n" + sqlstr);
                throw;
            }
        }
        /// <summary>
        /// 插入缓存
        /// </summary>
        /// <param name="key"></param>
        /// <param name="val"></param>
        public static void InsertCache(string key, Object val)
        {
            if (!SystemPublicFuction.check())
            {
                return;
            }
            // Set replaces any entry already under key. The expiry is absolute, ten minutes from
            // now, so reading the entry does not extend it.
            cache.Set(key, val, new MemoryCacheEntryOptions().SetAbsoluteExpiration(TimeSpan.FromMinutes(10)));

        }
        /// <summary>
        /// 插入缓存
        /// </summary>
        /// <param name="key"></param>
        /// <param name="val"></param>
        public static void InsertCache(string key, Object val, int minutes)
        {
            if (!SystemPublicFuction.check())
            {
                return;
            }
            // minutes is turned into a relative expiry, so 30 keeps the entry for half an hour.
            // The relative-expiry setter rejects zero or negative spans by throwing.
            cache.Set(key, val, new MemoryCacheEntryOptions().SetAbsoluteExpiration(TimeSpan.FromMinutes(minutes)));

        }

        public static void InsertCache(string key, Object val, DateTime endtime)
        {
            if (!SystemPublicFuction.check())
            {
                return;
            }
            // endtime converts implicitly to a DateTimeOffset: Local and Unspecified values take
            // the machine's local offset, and Utc values take a zero offset.
            cache.Set(key, val, new MemoryCacheEntryOptions().SetAbsoluteExpiration(endtime));
        }
        /// <summary>
        /// 获得缓存
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public static string GetCache(string key)
        {
            if (!SystemPublicFuction.check())
            {
                return "";
            }
            string str = "";
            // A missing or expired key leaves str empty, so a miss and a cached empty string
            // return the same value. A cached 42 comes back as "42".
            if (cache.Get(key) != null)
            {
                str = cache.Get(key).ToString();
            }

            return str;
        }
        public static Object oGetCache(string key)
        {
            if (!SystemPublicFuction.check())
            {
                return "";
            }
            // A miss returns an empty string object, not null, so callers have to test for ""
            // rather than null to detect it.
            Object str = "";
            if (cache.Get(key) != null)
            {
                str = cache.Get(key);
            }

            return str;
        }

        #region 加密解密

        /// <summary>
        /// des解密
        /// </summary>
        /// <param name="content"></param>
        /// <returns></returns>
        public static string DesDecrypt(string content, string key = "CHANGEME")
        {
            if (!SystemPublicFuction.check())
            {
                return "";
            }
            try
            {
                // Turns spaces back into '+', which a Base64 string loses when it passes through
                // URL query decoding. Without this, FromBase64String would reject such input.
                content = content.Replace(" ", "+");
                DESCryptoServiceProvider des = new DESCryptoServiceProvider();
                byte[] inputByteArray = Convert.FromBase64String(content);
                // Key and IV are both the ASCII bytes of key. DES needs exactly 8 bytes, so any
                // other length throws and lands in the catch.
                des.Key = Encoding.ASCII.GetBytes(key);
                des.IV = Encoding.ASCII.GetBytes(key);
                System.IO.MemoryStream ms = new System.IO.MemoryStream();
                CryptoStream cs = new CryptoStream(ms, des.CreateDecryptor(), CryptoStreamMode.Write);
                cs.Write(inputByteArray, 0, inputByteArray.Length);
                cs.FlushFinalBlock();
                // Mode and padding are the provider defaults, CBC and PKCS7. The bytes are decoded
                // with Encoding.Default, the same encoding DesEncrypt uses for the plaintext.
                return System.Text.Encoding.Default.GetString(ms.ToArray());
            }
            catch (Exception e)
            {
                function.WriteLog(DateTime.Now.ToString() + "\r\n" + e.ToString(), "des解密异常");
            }
            // Reached after any logged failure, such as bad Base64, a wrong key length or bad
            // padding. The caller gets the string "{}" instead of an exception.
            return "{}";
        }

        /// <summary>
        /// des加密
        /// </summary>
        /// <param name="content"></param>
        /// <returns></returns>
        public static string DesEncrypt(string content, string key = "CHANGEME")
        {
            if (!SystemPublicFuction.check())
            {
                return "";
            }
            try
            {
                DESCryptoServiceProvider des = new DESCryptoServiceProvider();
                byte[] inputByteArray = Encoding.Default.GetBytes(content);
                des.Key = Encoding.ASCII.GetBytes(key);
                des.IV = Encoding.ASCII.GetBytes(key);
                MemoryStream ms = new MemoryStream();
                CryptoStream cs = new CryptoStream(ms, des.CreateEncryptor(), CryptoStreamMode.Write);
                cs.Write(inputByteArray, 0, inputByteArray.Length);
                // PKCS7 always pads to the next multiple of 8, so 5 plaintext bytes become 8
                // ciphertext bytes and 8 become 16, before Base64 encoding.
                cs.FlushFinalBlock();
                return Convert.ToBase64String(ms.ToArray());
            }
            catch (Exception e)
            {
                function.WriteLog(DateTime.Now.ToString() + "\r\n" + e.ToString(), "des加密异常");
            }
            return "{}";
        }
        /// <summary>
        /// des加密(ECB)
        /// </summary>
        /// <param name="a_strString"></param>
        /// <returns></returns>
        public static string Encrypt3DES(string a_strString, string Key3des = "CHANGEME")
        {
            if (!SystemPublicFuction.check())
            {
                return "";
            }
            // Uses the single-DES provider in ECB mode, so no IV is set. There is no try block, so
            // a key that is not 8 UTF-8 bytes or a bad input throws to the caller.
            DESCryptoServiceProvider DES = new DESCryptoServiceProvider();
            DES.Key = Encoding.UTF8.GetBytes(Key3des);
            DES.Mode = CipherMode.ECB;
            // Zero padding fills the last block with 0 bytes: a 5-byte string gets three, and an
            // 8-byte string gets none. Decrypt3DES removes them with TrimEnd('\0'), which also
            // strips any trailing NUL characters the original text had.
            DES.Padding = PaddingMode.Zeros;
            ICryptoTransform DESEncrypt = DES.CreateEncryptor();
            byte[] Buffer = Encoding.UTF8.GetBytes(a_strString);
            return Convert.ToBase64String(DESEncrypt.TransformFinalBlock(Buffer, 0, Buffer.Length));
        }
        /// <summary>
        /// des解密(ECB)
        /// </summary>
        /// <param name="a_strString"></param>
        /// <returns></returns>
        public static string Decrypt3DES(string a_strString, string Key3des = "CHANGEME")
        {
            if (!SystemPublicFuction.check())
            {
                return "";
            }
            DESCryptoServiceProvider DES = new DESCryptoServiceProvider();
            DES.Key = Encoding.UTF8.GetBytes(Key3des);
            DES.Mode = CipherMode.ECB;
            DES.Padding = PaddingMode.Zeros;
            ICryptoTransform DESDecrypt = DES.CreateDecryptor();
            // The input must be the Base64 produced by Encrypt3DES with the same key, or
            // FromBase64String or TransformFinalBlock throws.
            byte[] Buffer = Convert.FromBase64String(a_strString);
            return Encoding.UTF8.GetString(DESDecrypt.TransformFinalBlock(Buffer, 0, Buffer.Length)).TrimEnd('\0');
        }


        /// <summary>  
        /// AES 加密  
        /// </summary>  
        /// <param name="str">明文（待加密）</param>  
        /// <param name="key">密钥</param>  
        /// <returns></returns>  
        public static string AesEncrypt(string str, string key)
        {
            if (!SystemPublicFuction.check())
            {
                return "";
            }
            // A null or empty input returns null, while a false check returns "".
            if (string.IsNullOrEmpty(str)) return null;
            Byte[] toEncryptArray = Encoding.UTF8.GetBytes(str);

            // RijndaelManaged keeps its default 128-bit block, so it acts as AES. The key's UTF-8
            // bytes must be 16, 24 or 32 long, or setting Key throws.
            RijndaelManaged rm = new RijndaelManaged
            {
                Key = Encoding.UTF8.GetBytes(key),
                Mode = CipherMode.ECB,
                Padding = PaddingMode.PKCS7
            };

            ICryptoTransform cTransform = rm.CreateEncryptor();
            // PKCS7 always adds 1 to 16 bytes, so 5 UTF-8 bytes encrypt to 16 and 16 bytes encrypt
            // to 32.
            Byte[] resultArray = cTransform.TransformFinalBlock(toEncryptArray, 0, toEncryptArray.Length);

            StringBuilder sb = new StringBuilder();
            foreach (byte b in resultArray)
            {
                // Each byte becomes two lowercase hex digits, so a 16-byte ciphertext gives 32
                // characters. AesDecrypt parses exactly this format.
                sb.AppendFormat("{0:x2}", b);
            }
            return sb.ToString();
        }

        /// <summary>  
        /// AES 解密  
        /// </summary>  
        /// <param name="str">密文（待解密）</param>  
        /// <param name="key">密钥</param>  
        /// <returns></returns>  
        public static string AesDecrypt(string str, string key)
        {
            if (!SystemPublicFuction.check())
            {
                return "";
            }
            if (string.IsNullOrEmpty(str)) return null;
            // Two hex characters per byte, so 32 characters give 16 bytes, and an odd final
            // character is ignored. A non-hex pair makes Convert.ToByte throw, and nothing here
            // catches it.
            Byte[] toEncryptArray = new Byte[str.Length / 2];
            for (int i = 0; i < toEncryptArray.Length; i++)
            {
                toEncryptArray[i] = Convert.ToByte(str.Substring(i * 2, 2), 16);
            }

            RijndaelManaged rm = new RijndaelManaged
            {
                Key = Encoding.UTF8.GetBytes(key),
                Mode = CipherMode.ECB,
                Padding = PaddingMode.PKCS7
            };

            ICryptoTransform cTransform = rm.CreateDecryptor();
            // A wrong key or altered ciphertext usually fails PKCS7 padding validation, which
            // throws a CryptographicException to the caller.
            Byte[] resultArray = cTransform.TransformFinalBlock(toEncryptArray, 0, toEncryptArray.Length);

            return Encoding.UTF8.GetString(resultArray);
        }


        #endregion
    }
}
