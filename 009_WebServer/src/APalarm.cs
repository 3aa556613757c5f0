/*
 * Handles alarm map items whose sub-rows come from TMapCountTemp rather than the shared sub-item
 * table. GetMapObj and GetMapItem both attach those rows as data. Both also derive an image value
 * listing each row's DoorID and Field under AfterImg, which is then merged into MapString.
 */
using AcsSystem;
using System.Collections;
using System.Linq;

namespace WebServer
{
    public class APalarm :TMapItem
    {
        public override ArrayList GetMapItemSub(string ObjID)
        {
            string sql = "select * from TMapCountTemp where MapObjID=@MapObjID order by DoorID, EmpID, SysTime";
            Hashtable par = new Hashtable();
            par["MapObjID"] = ObjID;
            ArrayList recs = DBSys.Select(sql, par);
            return recs;
        }

        public void GetMapItemDetail(ref Hashtable rec, ref ArrayList dataAll)
        {
            // dataAll must have at least one element, since the updated record is written back to
            // index 0. Each row becomes {id: DoorID, Field}, so two rows give a two-entry list;
            // the list is wrapped as AfterImg and the encoded object is stored in rec["Image"].
            ArrayList recs = (ArrayList)GetMapItemSub(rec["id"].ToString());
            rec["data"] = recs;
            ArrayList ants = new ArrayList();
            for (int i = 0; i < recs.Count; i++)
            {
                Hashtable hs = (Hashtable)recs[i];
                Hashtable afterHs = new Hashtable();
                afterHs["id"] = hs["DoorID"];
                afterHs["Field"] = hs["Field"];
                ants.Add(afterHs);
            }

            Hashtable hst = new Hashtable();
            hst["AfterImg"] = APExternal.Encode(ants);
            string cs = APExternal.Encode(hst);

            rec["Image"] = cs;
            dataAll[0] = rec;
        }

        public override Hashtable GetMapObj(string id)
        {
            ArrayList dataAll = DALMapItem.GetMapItemById(id);
            // An unknown id yields an empty Hashtable before any sub-rows are read.
            if (dataAll.Count == 0)
                return new Hashtable();
            Hashtable originData = (Hashtable)dataAll[0];

            // MapString is parsed before GetMapItemDetail runs, so the derived Image can be merged
            // into it afterwards.
            Hashtable MapString = APExternal.ToHashtable(originData["MapString"]);
            string MapType = APExternal.ToString(originData["MapType"], "");
            GetMapItemDetail(ref originData, ref dataAll);

            string Image =APExternal.ToString(originData["Image"], "");
            if (Image != "")
            {
                MapString["Image"] = Image;
                originData["MapString"] = APExternal.Encode(MapString);
                dataAll[0] = originData;
            }
            return DBUtil.GetFirstRec(dataAll);
        }

        public override Hashtable GetMapItem(string userid, ref Hashtable rec)
        {
            // Callers who are not the owner and not listed in ShareUser receive an empty
            // Hashtable.
            if (APExternal.ToString(rec["UserID"], "") != userid && !DBUtil.checkIdinShare(userid, APExternal.ToString(rec["ShareUser"], "")))
                return new Hashtable();
            Hashtable mrec = FillObj(rec, m_data.MapType);
            ArrayList recs = (ArrayList)GetMapItemSub(rec["id"].ToString());
            mrec["data"] = recs;
            ArrayList ants = new ArrayList();
            for (int i = 0; i < recs.Count; i++)
            {
                Hashtable hs = (Hashtable)recs[i];
                Hashtable afterHs = new Hashtable();
                afterHs["id"] = hs["DoorID"];
                afterHs["Field"] = hs["Field"];
                ants.Add(afterHs);
            }

            string cs = APExternal.Encode(ants);
            // Unlike GetMapItemDetail, AfterImg here holds the list already encoded as a string.
            // The wrapper is also written into the caller's rec through the ref parameter.
            rec["Image"] = APExternal.Encode(new Hashtable { { "AfterImg", cs } });

            Hashtable map = APExternal.ToHashtable(rec["MapString"]);

            if (cs != "")
            {
                map["Image"] = rec["Image"];
                mrec["MapString"] = APExternal.Encode(map);
            }

            return mrec;
        }      
    }

}
