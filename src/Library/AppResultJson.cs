/*
 * Carries a response for app clients: a Status code string whose values are listed on the
 * property, an Info string, and two untyped payloads, Obj and Other.
 */
using System;
using System.Text.Encodings.Web;

namespace Library
{
    /// <summary>
    /// App响应模型
    /// </summary>
    public class AppResultJson
    {
        /// <summary>
        /// Status=1正确，Status=2只改前端，Status=3跳转，Status=4刷新
        /// </summary>
        public string Status
        {
            get;
            set;
        }

        public string Info
        {
            get;
            set;
        }

        public Object Obj
        {
            get;
            set;
        }
        public Object Other
        {
            get;
            set;
        }
    }
}
