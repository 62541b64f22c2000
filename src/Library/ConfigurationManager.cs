/*
 * Lazily loads the Setting section of an appsettings JSON file chosen by EnvironmentFlag, and
 * caches it in Check for later reads.
 */
using System;
using LitJson;
namespace Library
{
    public class ConfigurationManager
    {
        /// <summary>
        /// Holds the cached Setting node. It is null until AppSettings is first read.
        /// </summary>
        public static JsonData Check;
        /// <summary>
        /// A value of 1 selects appsettings.Development.json and 2 selects appsettings.json; any
        /// other value passes an empty name. Changing it after the first read has no effect while
        /// Check is set.
        /// </summary>
        public static int EnvironmentFlag = 1;
        public static JsonData AppSettings
        {
            get
            {
                if (Check == null)
                {
                    string Environment = "";
                    if (EnvironmentFlag == 1)
                    {
                        Environment = "appsettings.Development.json";
                    }
                    else if (EnvironmentFlag == 2)
                    {
                        Environment = "appsettings.json";
                    }
                    string JsonStr = function.ReadInstance(Environment);
                    JsonData jd = JsonMapper.ToObject(JsonStr);
                    Check = jd["Setting"];
                    return jd["Setting"];
                }
                else
                {
                    return Check;
                }

            }
        }
    }
}
