/*
 * Holds the global text tables. Building a TxtConfig loads ControllerTy at once, so a missing
 * controller type file throws here.
 */
using WebServer.GlobalDataTXT.TXT;

namespace WebServer.GlobalDataTxt
{
    public class TxtConfig
    {

        /////*************///
        /////<本类下放置每个TXT标记的全局变量>
        ////*************//

        /// <summary>
        /// 支持的控制器类型
        /// </summary>
        public TxtControllerTy ControllerTy = new TxtControllerTy();

        public TxtConfig()
        {

        }
    }
}
