/*
 * Declares an empty ConfigData class with no members.
 */
namespace WebServer.GlobalData2
{
    public class ConfigData
    {
       
    }
}
