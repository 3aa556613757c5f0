/*
 * Serves slider map items: it loads one item's configuration by id and builds a client record with
 * its sub-items and image for users who own or share the item.
 */
using AcsSystem;
using System.Collections;
using System.Web;

namespace WebServer
{
    public class APSlider:TMapItem
    {
        public override Hashtable GetMapObj(string id)
        {
            ArrayList recs = GetMapObjCfg(id);
            return DBUtil.GetFirstRec(recs);
        }
        public override Hashtable GetMapItem(string userid, ref Hashtable rec)
        {
            // Callers who are neither the owner nor listed in ShareUser get an empty Hashtable
            // instead of the record.
            if (APExternal.ToString(rec["UserID"], "") != userid && !DBUtil.checkIdinShare(userid, APExternal.ToString(rec["ShareUser"], "")))
                return new Hashtable();
            Hashtable mrec = FillObj(rec);
            mrec["data"] = GetMapItemSub(rec["id"].ToString());
            Hashtable map = APExternal.ToHashtable(rec["MapString"]);
            string Image = APExternal.ToString(rec["Image"],"");
            if (!string.IsNullOrEmpty(Image))
            {
                map["Image"] = Image;
                mrec["MapString"] = APExternal.Encode(map);
            } 
            return mrec;
        }
    }
}
