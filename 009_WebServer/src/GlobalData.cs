using WebServer.GlobalData2;
using WebServer.GlobalDataHandle;
using WebServer.GlobalDataTxt;

namespace WebServer
{
    /// <summary>
    /// 全局数据对象：员工照片、数据加密、微信配置、文本配置
    /// </summary>
    public static class GlobalData
    {
        /// <summary>
        /// 员工照片文件（ProjectData/EmpPhoto）
        /// </summary>
        public static EmpPhoto empPhoto = new EmpPhoto();

        /// <summary>
        /// 数据加解密
        /// </summary>
        public static DataEncryption dataEncryption = new DataEncryption();

        /// <summary>
        /// 微信配置（门ID列表加密）
        /// </summary>
        public static WXConfig wXConfig = new WXConfig();

        /// <summary>
        /// 文本配置（{lang}/TXT/ControllerTy.txt 等）
        /// </summary>
        public static TxtConfig txtConfigg = new TxtConfig();
    }
}
