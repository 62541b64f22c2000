// Stand-in for the maker's licence library MySystemLib, which is not available here.
// Its licence server can't be reached, so check() always refuses: nothing passes it.
namespace MySystemLib
{
    public class SystemPublicFuction
    {
        /// <summary>
        /// 授权检查：没有授权服务器，总是返回 false
        /// </summary>
        public static bool check()
        {
            return false;
        }
    }
}
