/*
 * Map item with nothing to load: it returns an empty list by type and an empty record, and answers
 * GetMapObj with the mediator's filter for the given user and type.
 */
using System.Collections;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;

namespace WebServer
{
    public class APlive : TMapItem
    {
        protected override void LoadItemSub(int index)
        {
        }

        public override ArrayList GetMapItemByType(string userid, string MapType)
        {
            return new ArrayList();
        }

        public override Hashtable GetMapItem(string userid, ref Hashtable rec)
        {
            return new Hashtable();
        }

        public override Hashtable GetMapObj(string id, string type, string userid)
        {
            return mediator.GetOneUserFilter(userid, type);
        }
    }
}
