/*
 * Holds INI-backed settings. The constructor loads LEDCustomized1 at once, so its Open flag is
 * ready.
 */
namespace WebServer.INI
{
    public class IniConfig
    {

        /////*************///
        /////<本类下放置每个INI标记的全局变量>
        ////*************//
        public LEDCustomized1 LEDCustomized1 = new LEDCustomized1();
        public IniConfig()
        {
            LEDCustomized1.load();
        }
    }
}
