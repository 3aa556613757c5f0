/*
 * Gates AJAX calls by login and WebPower, then finds a public parameterless instance method on the
 * controller by its exact name and runs it through reflection. MInvoke is the single entry point.
 * HasPower holds the permission rule, and WriteError reports every refusal or failure as a JSON
 * object with error -1. With invoke=false the same rule is only evaluated and nothing is written
 * to the response, so callers can ask whether a user may call a name without running it.
 */
using System;
using System.Collections;
using System.Reflection;
using System.Web;

namespace AcsBS
{
    /// <summary>
    /// AJAX 分发: 检查权限后按方法名调用控制器的公开无参方法
    /// </summary>
    public static class MethodInvoke
    {
        /// <summary>
        /// 只做权限检查(invoke=false)的名称: 管理员('1')才有
        /// </summary>
        private static readonly string[] AdminProbes = { "VisitorPermission", "AccessChange", "CheckMapPageAcs" };

        /// <summary>
        /// 权限检查; invoke=true 时调用 controller 的公开无参方法 methodName, 出错写 JSON {error:-1,message,stackTrace}
        /// </summary>
        /// <param name="controller">控制器</param>
        /// <param name="loginUserId">Session UserID</param>
        /// <param name="webPower">Session WebPower('1':全部权限;'0':普通)</param>
        /// <param name="methodName">方法名(Request["method"])</param>
        /// <param name="response">输出</param>
        /// <param name="invoke">是否调用</param>
        /// <returns>有权限(且调用成功)为 true</returns>
        public static bool MInvoke(object controller, string loginUserId, string webPower, string methodName, HttpResponseBase response, bool invoke)
        {
            // No user ID means not logged in. An error is written only when a call was requested;
            // a pure check just returns false.
            if (string.IsNullOrEmpty(loginUserId))
            {
                if (invoke)
                    WriteError(response, "NotLogin", "");
                return false;
            }
            if (!invoke)
                return HasPower(loginUserId, webPower, methodName);
            if (string.IsNullOrEmpty(methodName) || controller == null)
            {
                WriteError(response, "method is empty", "");
                return false;
            }
            if (!HasPower(loginUserId, webPower, methodName))
            {
                WriteError(response, "NoPower", "");
                return false;
            }
            // The search takes the first public instance method whose name matches exactly,
            // case-sensitively, and has no parameters. Property accessors and members declared by
            // object, such as ToString, are skipped, so an overload with parameters is never
            // chosen.
            MethodInfo method = null;
            foreach (MethodInfo m in controller.GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance))
            {
                if (m.Name == methodName && m.GetParameters().Length == 0 && !m.IsSpecialName && m.DeclaringType != typeof(object))
                {
                    method = m;
                    break;
                }
            }
            if (method == null)
            {
                WriteError(response, "method not found: " + methodName, "");
                return false;
            }
            try
            {
                // Arguments are null and the method's return value is discarded, so true means
                // only that it ran without throwing.
                method.Invoke(controller, null);
                return true;
            }
            catch (Exception ex)
            {
                // Reflection wraps the method's own exception in TargetInvocationException, so the
                // inner one is reported to give the real message and stack trace.
                Exception e = ex is TargetInvocationException && ex.InnerException != null ? ex.InnerException : ex;
                WriteError(response, e.Message, e.StackTrace);
                return false;
            }
        }

        /// <summary>
        /// 权限规则: 登录即可调用 AJAX 方法; 权限探测名(VisitorPermission/AccessChange/CheckMapPageAcs)需 WebPower='1'
        /// </summary>
        private static bool HasPower(string loginUserId, string webPower, string methodName)
        {
            if (string.IsNullOrEmpty(loginUserId))
                return false;
            if (webPower == "1")
                return true;
            // Example: WebPower "0" with "AccessChange" is found in AdminProbes and refused, while
            // "GetAccessList" gives -1 and is allowed.
            return Array.IndexOf(AdminProbes, methodName) < 0;
        }

        private static void WriteError(HttpResponseBase response, string message, string stackTrace)
        {
            // Without a response there is nowhere to report, so the error is dropped.
            if (response == null)
                return;
            Hashtable ht = new Hashtable();
            ht["error"] = -1;
            ht["message"] = message;
            ht["stackTrace"] = stackTrace ?? "";
            response.Write(APExternal.Encode(ht));
        }
    }
}
