/*
 * Thin layer over DATKQRule for TKQ rules and their bound objects. Each call passes straight
 * through; only the list query turns its DataTable into a JSON string with APExternal.Encode.
 */
using System.Data;
using System.Data.SqlClient;
using System.Web;
using WebServer;
using AcsSystem;
namespace AcsBS
{
    public class DaTKQRule
    {
        public string QueryTKQRuleList()
        {
            DataTable dt = DATKQRule.QueryTKQRuleList();
            return APExternal.Encode(dt);
        }

        public string QueryTKQRule(string id)
        {
            return DATKQRule.QueryTKQRule(id);
        }

        public void SaveTKQRule(string json)
        {
 
            // This layer neither parses nor checks the JSON text.
            DATKQRule.SaveTKQRule(json);
        }

        public int RemoveTKQRule(string id)
        {
            return DATKQRule.RemoveTKQRule(id);
        }

        public void SaveTKQRuleBindObject(string json)
        {  
            DATKQRule.SaveTKQRuleBindObject(json);
        }

        public int RemoveTKQRuleBindObject(string id)
        {
            return DATKQRule.RemoveTKQRuleBindObject(id);
        }
    }
}
