/*
 * Signs a user in, either with a password or with the user code alone, and turns the service's
 * string reply into a Hashtable with APExternal.ToHashtable. The password path also sends the
 * caller's address, read from the current HTTP request.
 */
using System.Collections;
using System.Web;

namespace AcsBS
{
	public class DaLogin
    {
        /// <summary>
        /// 登录系统后,传回来的 hashtable
        /// </summary>
        /// <param name="UserCode">用户账号</param>
        /// <param name="Password">用户密码</param>
        /// <param name="clsResult.Value">LoginUser：用户登录的账号（用户编号）
        ///                               NextPassword：系统下次登录的​​​​​​存在时间（用分钟来计算）
        ///                               Title：用户登录的使用账户（用户名称）
        ///                               WebPower：文档管理系统权限‘1’:有权限；‘0’：没权限
        ///                               HelpFile：系统帮助说明档路径&文件名
        ///                               ErrorHelpFile：系统异常时：说明档文件路径＆文件名
        ///                               DallingCard：刷卡操作：刷卡再等X时间 10秒
        ///                               NextDallingCard：系统下次登录的存在时间 1分钟
        ///                               Language：使用语系:1:中文；2：英文；3：日文
        ///                               posid：岗位ID
        ///                               CoeffMode：岗位折扣状态（免折扣，折扣为基数-金额，折扣为倍数百分比，折扣为倍数倍率,）：1->0
        ///                               Coeff：岗位折扣系数
        ///                               IsBalance:岗位是否可累加余额,AND or OR
        ///</param>
        /// <returns></returns>
        public Hashtable GetLogin(string UserCode, string Password, bool isLoginKeep = false)
        {
            // GetIP runs before the call, so the service receives the remote address of the
            // current request. isLoginKeep defaults to false.
            string result = ServiceInterface.GetService().Login(UserCode, Password, GetIP(), isLoginKeep);
            return APExternal.ToHashtable(result);
        }
        /// <summary>
        /// Sends only the user code, with no password or address.
        /// </summary>
        public Hashtable SingleSignLogin(string UserCode)
        {
            string result = ServiceInterface.GetService().SingleSignLogin(UserCode);
            return APExternal.ToHashtable(result);            
        }

        /// <summary>
        /// Outside an HTTP request, HttpContext.Current is null and the null-conditional chain
        /// yields null, so the method returns an empty string. The same happens when the
        /// REMOTE_ADDR server variable is absent.
        /// </summary>
        private string GetIP()
        {
            string userIP = "";
            string REMOTE_ADDR = "REMOTE_ADDR";
                userIP = HttpContext.Current?.Request.ServerVariables[REMOTE_ADDR] ?? "";
            return userIP;
        }
    }
}
