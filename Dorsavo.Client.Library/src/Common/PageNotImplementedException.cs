/*
 * A TelleraException subtype for a missing page or business class, with message and
 * inner-exception constructors.
 */
using System;

namespace Dorsavo
{
    /// <summary>
    /// 页面或业务类未实现(程序集或类不存在)的异常
    /// </summary>
    public class PageNotImplementedException : TelleraException
    {
        public PageNotImplementedException(string message) : base(message) { }
        public PageNotImplementedException(string message, Exception inner) : base(message, inner) { }
    }
}
