/*
 * Verifies a request signature by rebuilding it from the request parameters and comparing it with
 * the value the caller supplied. checkSign sorts the pairs by key, joins them as key=value with &,
 * lowercases the text and hashes it twice with function.MD532, mixing the secret in before and
 * after. sign compares that digest in fixed time and returns "1" on a match or an error message
 * otherwise.
 */
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace Library
{
    public class Sign
    {

        public string checkSign(Dictionary<string, string> dic, string secret)
        {

            // Example: {b:"2", a:"X"} sorts to "a=X&b=2&", becomes "a=x&b=2", and the result is
            // MD532(MD532(secret + "a=x&b=2") + secret).
            var dicSort = from objDic in dic orderby objDic.Key ascending select objDic;
            string result = "";
            foreach (KeyValuePair<string, string> item in dicSort)
            {
                result += item.Key + "=" + item.Value + "&";
            }

            // Lowercasing covers values as well as keys, so a signature built from "X" matches one
            // built from "x"; an empty dictionary leaves "", hashing the secret alone.
            result = result.ToLower().TrimEnd('&');
            result = function.MD532(function.MD532(secret + result) + secret);

            return result;

        }
        /// <summary>
        /// Returns the trimmed value for key, or "" when the key is absent.
        /// </summary>
        public string getDicValue(Dictionary<string, string> dic, string key)
        {
            string str = "";
            if (dic.ContainsKey(key))
            {
                str = dic[key].Trim();
            }
            return str;
        }


        public string sign(Dictionary<string, string> dic, string sign, string secret = null)
        {
            // "" is neither "1" nor the mismatch message, so callers testing for "1" treat it as a
            // failure.
            if (MySystemLib.SystemPublicFuction.check() == false)
            {
                return "";
            }
            string code = "";
            // A null secret falls back to the SignSecret app setting.
            string result = checkSign(dic, secret ?? (string)ConfigurationManager.AppSettings["SignSecret"]);
            if (SignEquals(sign, result))
            {
                code = "1";
            }
            else
            {
                code = "签名不正确";
            }

            return code;
        }

        /// <summary>
        /// Both null counts as equal and one null as unequal; otherwise the UTF-8 bytes are
        /// compared without stopping at the first difference.
        /// </summary>
        private static bool SignEquals(string a, string b)
        {
            if (a == null || b == null)
            {
                return a == b;
            }
            return CryptographicOperations.FixedTimeEquals(Encoding.UTF8.GetBytes(a), Encoding.UTF8.GetBytes(b));
        }
    }
}
