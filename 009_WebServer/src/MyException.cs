/*
 * Exception type for business errors. Its three constructors pass their arguments straight to the
 * base Exception.
 */
using System;

namespace WebServer
{
    /// <summary>
    /// 业务异常(地图/过滤等处理中主动抛出并捕获)
    /// </summary>
    public class MyException : Exception
    {
        public MyException() : base() { }
        public MyException(string message) : base(message) { }
        public MyException(string message, Exception inner) : base(message, inner) { }
    }
}
