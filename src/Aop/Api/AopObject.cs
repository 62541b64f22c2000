using System;

namespace Aop.Api
{
    /// <summary>
    /// AOP对象基类
    /// </summary>
    [Serializable]
    public abstract class AopObject
    {
        /// <summary>
        /// 默认构造函数
        /// </summary>
        protected AopObject()
        {
        }
    }
}
