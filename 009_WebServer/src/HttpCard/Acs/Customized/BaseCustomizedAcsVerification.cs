/*
 * Supplies the default custom hooks that BaseAcs calls before its checks and after the temperature
 * check. Both return true. Subclasses override one of them to add a site rule, and they set
 * EventType themselves when they refuse.
 */
using AcsSystem;
using WebServer.HttpCard.Model;

namespace WebServer.HttpCard.Acs.Customized
{
    public class BaseCustomizedAcsVerification
    {
        /// <summary>
        /// 自定义验证
        /// </summary>
        /// <param name="mHttpControl"></param>
        /// <param name="mEmp"></param>
        /// <returns></returns>
        public virtual bool Verification(MHttpControl mHttpControl,MHttpEmployee mEmp)
        {
            return true;
        }
        public virtual bool EndVerification(MHttpControl mHttpControl,MHttpEmployee mEmp)
        {
            return true;
        }

    }
}
