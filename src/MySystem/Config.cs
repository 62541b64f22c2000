/*
 * Holds static settings for two payment setups, an official-account one and an app one, each with
 * its own appid, merchant number and key.
 */
namespace MySystem
{
    /// <summary>
    /// 配置文件
    /// </summary>
    public static class Config
    {
        //====== 公众号支付，需要设置
        public static string appid = "YOUR_APPID";
        public static string mch_id = "YOUR_MCH_ID";
        public static string key = "YOUR_API_KEY";

        //====== APP支付数据
        public static string app_appid = "YOUR_APP_APPID";
        public static string app_mch_id = "YOUR_APP_MCH_ID";
        public static string app_key = "YOUR_APP_API_KEY";
    }
}
