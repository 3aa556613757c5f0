/*
 * Reads the Open switch from the base section of LEDCustomized1.ini through MvcWeiXinAcs.IniFile.
 * On failure it logs the error, and Open keeps its earlier value, which starts as false.
 */
using System;

namespace WebServer.INI
{
    public class LEDCustomized1
    {
        /// <summary>
        /// ini开关的开启/关闭
        /// </summary>
        public bool Open { get; set; }

        public void load()
        {
            try
            {
                MvcWeiXinAcs.IniFile ini = new MvcWeiXinAcs.IniFile(AppDomain.CurrentDomain.BaseDirectory + "/INI/LEDCustomized1.ini");
                this.Open = APExternal.ToBoolean(MvcWeiXinAcs.IniFile.Read("base", "Open"));
            }
            catch (Exception ex)
            {
                WebServerLog.SetLog(ex.ToString());
            }
        }
    }
}
