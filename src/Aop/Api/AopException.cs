using System;

namespace Aop.Api
{
    /// <summary>
    /// The exception that is thrown when an error occurs.
    /// </summary>
    public class AopException : Exception
    {
        /// <summary>
        /// 返回报文的错误码
        /// </summary>
        private string errorCode;

        /// <summary>
        /// 返回报文的错误信息
        /// </summary>
        private string errorMsg;

        /// <summary>
        /// Initializes a new instance of the <see cref="AopException" /> class.
        /// </summary>
        public AopException()
            : base()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AopException" /> class with a specified error message.
        /// </summary>
        /// <param name="message">A description of the error. The content of message is intended to be understood by humans. The caller of this constructor is required to ensure that this string has been localized for the current system culture.</param>
        public AopException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AopException" /> class with serialized data.
        /// </summary>
        /// <param name="info">The <see cref="T:System.Runtime.Serialization.SerializationInfo"/> that holds the serialized object data about the exception being thrown.</param>
        /// <param name="context">The <see cref="T:System.Runtime.Serialization.StreamingContext"/> that contains contextual information about the source or destination.</param>
        /// <exception cref="T:System.ArgumentNullException">The <paramref name="info"/> parameter is null.</exception>
        /// <exception cref="T:System.Runtime.Serialization.SerializationException">The class name is null or <see cref="P:System.Exception.HResult"/> is zero (0).</exception>
        protected AopException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AopException" /> class with a specified error message and a reference to the inner exception that is the cause of this exception.
        /// </summary>
        /// <param name="message">A description of the error. The content of message is intended to be understood by humans. The caller of this constructor is required to ensure that this string has been localized for the current system culture.</param> 
        /// <param name="innerException">The exception that is the cause of the current exception. If the innerException parameter is not a null reference, the current exception is raised in a catch block that handles the inner exception.</param>
        public AopException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        /// <summary>
        /// 初始化异常，指定错误码和错误信息
        /// </summary>
        /// <param name="errorCode"></param>
        /// <param name="errorMsg"></param>
        public AopException(string errorCode, string errorMsg)
            : base(errorCode + ":" + errorMsg)
        {
            // The message joins the two values with a colon, so code "E" and message "bad" give
            // "E:bad".
            this.errorCode = errorCode;
            this.errorMsg = errorMsg;
        }

        /// <summary>
        /// 返回报文的错误码
        /// </summary>
        public string ErrorCode
        {
            // This is null unless the code-and-message constructor was used. The single-string
            // constructors put everything in Message only.
            get { return errorCode; }
        }

        /// <summary>
        /// 返回报文的错误信息
        /// </summary>
        public string ErrorMsg
        {
            // This is null under the same rule as ErrorCode. The text is also contained in Message
            // after the colon.
            get { return errorMsg; }
        }
    }
}
