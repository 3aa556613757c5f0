/*
 * Reads the AES128 switch and the AESPassword key from appSettings when an instance is built. A
 * missing key makes ToString throw from the field initializer.
 */
using System;

namespace WebServer.GlobalData2
{
    public class WebConfigData
    {
        /// <summary>
        /// 采用传输的数据进行AES128加密处理
        /// </summary>
        public String IsOpenAES128 = System.Configuration.ConfigurationManager.AppSettings["AES128"].ToString();

        /// <summary>
        /// 采用传输的数据进行AES128加密处理-密钥
        /// </summary>
        public String AESPassword = System.Configuration.ConfigurationManager.AppSettings["AESPassword"].ToString();

        public WebConfigData()
        {
        }
    }
}
