// Stand-in for Alipay's Com.Alipay.Notify: AlipayPublicClass creates one and calls nothing on it.
namespace Com.Alipay
{
    public class Notify
    {
    }
}
