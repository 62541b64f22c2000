/*
 * Sends SMS messages and reads the account balance through an HTTP gateway, posting form-encoded
 * requests that carry the user id and function.MD532 of the password. Replies are parsed by
 * setKeyValueToDic from &-separated key=value text into a dictionary, and rspCode "0" means
 * success. Each public method first calls MySystemLib.SystemPublicFuction.check() and returns its
 * failure value when it is false. Every exception, including network, parse and missing-key
 * errors, becomes that failure value (false, 0 or "-1"). Both send methods prefix the content with
 * the sign name inside 【】 and write the content, numbers and reply to the log.
 */
using System;
using System.Collections.Generic;

namespace Library
{
    public class Smsdingdongcloud
    {  //发送通知消息
        /// <summary>
        /// Sends the same content to every number in one request, encoded as a JSON array in the
        /// params field.
        /// </summary>
        public static bool SendMsg(List<string> mobiles, string content, string userId, string pwd, string signName = "签名")
        {
            if (MySystemLib.SystemPublicFuction.check() == false)
            {
                return false;
            }

            try
            {
                content = "【" + signName + "】" + content;
				function.WriteLog(content, "联逾通知消息返回");

                string paras = "[";
                foreach (string mobile in mobiles)
                {
                    // Each value is JavaScript-escaped so quotes cannot break the JSON; for
                    // ["a","b"] and content "hi" with sign S the array is
                    // [{"mobile":"a","content":"【S】hi"},{"mobile":"b","content":"【S】hi"}].
                    paras += "{\"mobile\":\"" + System.Web.HttpUtility.JavaScriptStringEncode(mobile) + "\",\"content\":\"" + System.Web.HttpUtility.JavaScriptStringEncode(content) + "\"},";
                     function.WriteLog(mobile, "联逾通知消息返回");
                }

                // Removes the comma after the last object; with an empty list nothing is trimmed
                // and "[]" is sent.
                paras = paras.TrimEnd(',');
                paras += "]";
				
				 

                string url = "http://203.0.113.10:8022/sms/CustomSendMsg";
                // The JSON array is URL-encoded because it travels as a form field.
                string para = "userId=" + userId + "&password=" + function.MD532(pwd) + "&params=" + System.Web.HttpUtility.UrlEncode(paras);
                string strContentType = "application/x-www-form-urlencoded";

                string res = function.PostWebRequest(url, para, strContentType);
				 function.WriteLog(res, "联逾通知消息返回");
				 function.WriteLog("\r\n\r\n", "联逾通知消息返回");

                Dictionary<string, string> dic = setKeyValueToDic(res);
                // A reply without rspCode throws KeyNotFoundException, which the catch turns into
                // false.
                if (dic["rspCode"] == "0")
                {
                    return true;
                }
            }
            catch (Exception)
            {
                return false;
            }
            return false;
        }

        //查询余额
        public static int smscount(string userId, string pwd)
        {
            // Parses the balance as int, so a value such as "12.5" makes int.Parse throw and
            // yields 0, the same result as a failure or an empty balance.
            if (MySystemLib.SystemPublicFuction.check() == false)
            {
                return 0;
            }

            try
            {
                string url = "http://203.0.113.10:8022/sms/GetMoney";
                string para = "userId=" + userId + "&password=" + function.MD532(pwd);
                string strContentType = "application/x-www-form-urlencoded";

                string res = function.PostWebRequest(url, para, strContentType);
                Dictionary<string, string> dic = setKeyValueToDic(res);
                if (dic["rspCode"] == "0")
                {
                    return int.Parse(dic["balance"]);
                }
            }
            catch (Exception)
            {
                return 0;
            }
            return 0;
        }

        //查询余额
        public static string getCurCount(string userId, string pwd)
        {
            // Returns the balance text unparsed, so non-integer balances pass through; "-1" marks
            // check failing, a gateway error or an unparsable reply.
            if (MySystemLib.SystemPublicFuction.check() == false)
            {
                return "-1";
            }

            try
            {
                string url = "http://203.0.113.10:8022/sms/GetMoney";
                string para = "userId=" + userId + "&password=" + function.MD532(pwd);
                string strContentType = "application/x-www-form-urlencoded";

                string res = function.PostWebRequest(url, para, strContentType);
                Dictionary<string, string> dic = setKeyValueToDic(res);
                if (dic["rspCode"] == "0")
                {
                    return dic["balance"];
                }
            }
            catch (Exception)
            {
                return "-1";
            }
            return "-1";
        }
        //发送通知消息
        public static bool Sendtz(string mobile, string content, string userId,string pwd, string signName = "签名")
        {
            // Sends to a single number on the plain send endpoint, with mobile and content
            // URL-encoded as separate form fields.
            if (MySystemLib.SystemPublicFuction.check() == false)
            {
                return false;
            }

            try
            {
                function.WriteLog(mobile, "联逾验证码返回");
                content = "【" + signName + "】" + content;
				function.WriteLog(content, "联逾验证码返回");
                string url = "http://203.0.113.10:8022/sms/SendMsg";
                string para = "userId=" + userId + "&password=" + function.MD532(pwd) + "&mobile=" + System.Web.HttpUtility.UrlEncode(mobile) + "&content=" + System.Web.HttpUtility.UrlEncode(content);
                string strContentType = "application/x-www-form-urlencoded";

                string res = function.PostWebRequest(url, para, strContentType);
				function.WriteLog(res, "联逾验证码返回");
				function.WriteLog("\r\n\r\n", "联逾验证码返回");

                Dictionary<string, string> dic = setKeyValueToDic(res);
                if (dic["rspCode"] == "0")
                {
                    return true;
                }
            }
            catch (Exception)
            {
                return false;
            }
            return false;
        }

        /// <summary>
        /// "rspCode=0&amp;balance=25" becomes {rspCode:"0", balance:"25"}; text after a second '='
        /// is dropped, while a part with no '=' (including an empty reply) or a repeated key
        /// throws, which callers catch as failure.
        /// </summary>
        private static Dictionary<string, string> setKeyValueToDic(string str)
        {
            Dictionary<string, string> dic = new Dictionary<string, string>();
            string[] strArr = str.Split('&');
            foreach (string s in strArr)
            {
                string[] kv = s.Split('=');
                dic.Add(kv[0], kv[1]);
            }
            return dic;
        }
    }
}
