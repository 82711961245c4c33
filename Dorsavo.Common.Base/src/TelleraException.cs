/*
 * Serves as the base application exception. It carries a numeric error code, a server-error flag,
 * an optional replacement message, and an optional stack trace supplied as text. When the text
 * forms are set, RealMessage and StackTrace return them. Otherwise both fall back to the standard
 * Exception values.
 */
using System;

namespace Dorsavo
{
    /// <summary>
    /// Tellera 应用程序异常基类
    /// </summary>
    public class TelleraException : Exception
    {
        public TelleraException(string message) : base(message) { }

        public TelleraException(string message, int errorCode) : base(message)
        {
            ErrorCode = errorCode;
        }

        public TelleraException(string message, Exception innerException, int errorCode = 0) : base(message, innerException)
        {
            ErrorCode = errorCode;
        }

        /// <summary>
        /// Stores a trace given as text so that StackTrace can report it even though this instance
        /// was not thrown there.
        /// </summary>
        public TelleraException(string message, string stackTrace, int errorCode = 0) : base(message)
        {
            _stackTrace = stackTrace;
            ErrorCode = errorCode;
        }

        /// <summary>
        /// 获取实际消息
        /// </summary>
        public string RealMessage
        {
            get
            {
                // Setting RealMessage to null or an empty string makes it fall back to Message, so
                // it cannot be blanked.
                if (!string.IsNullOrEmpty(_realMessage))
                    return _realMessage;
                return Message;
            }
            set
            {
                _realMessage = value;
            }
        }

        /// <summary>
        /// 消息 StackTrace 栈
        /// </summary>
        public override string StackTrace
        {
            get
            {
                // With no stored trace, base.StackTrace is used, which is null for an exception
                // that was never thrown.
                if (!string.IsNullOrEmpty(_stackTrace))
                    return _stackTrace;
                return base.StackTrace;
            }
        }

        /// <summary>
        /// 消息错误码
        /// </summary>
        public int ErrorCode { get; set; }

        /// <summary>
        /// 是否是服务端错误
        /// </summary>
        public bool IsServerError { get; set; }

        private string _realMessage;
        private string _stackTrace;
    }
}
