// Part of a small working replacement for the Alipay SDK, which no package registry serves.
// Written from the calls in src/Alipay, on top of the project's own src/Aop/Api files.
namespace Aop.Api
{
    /// <summary>
    /// 支付宝客户端
    /// </summary>
    public interface IAopClient
    {
        T Execute<T>(IAopRequest<T> request) where T : AopResponse, new();

        T Execute<T>(IAopRequest<T> request, string accessToken) where T : AopResponse, new();

        T pageExecute<T>(IAopRequest<T> request) where T : AopResponse, new();
    }

    /// <summary>
    /// 请求接口：接口名与业务参数
    /// </summary>
    public interface IAopRequest<T> where T : AopResponse
    {
        string GetApiName();

        AopDictionary GetParameters();
    }
}
