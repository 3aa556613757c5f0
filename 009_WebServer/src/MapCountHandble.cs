/*
 * Keeps one static registry of count-label handlers, keyed by label type, plus a set of map-type
 * names that are treated as count labels. LoadData must run first, because it fills both tables;
 * every other method reads or fans out over the handlers it created. Reload, AddOneEvent and
 * DeleteAllMapObjOneEmpCount pass the same call to each registered handler.
 */
using AcsSystem;
using System.Collections.Generic;
using System.Linq;
using WebServer.Map.MapItem.NewCountLabel;

namespace WebServer
{
   public class MapCountHandble
   {
        /// <summary>
        /// Empty until LoadData runs, so GetlabeTypeList before that, or for an unregistered type,
        /// throws KeyNotFoundException.
        /// </summary>
        static Dictionary<NewCountLabelType, NewCountLabelHandle> labeTypeList = new Dictionary<NewCountLabelType, NewCountLabelHandle>();
        public static void Reload()
        {
            labeTypeList.Values.ToList().ForEach(t => t.Load());
        }
        public static void AddOneEvent(RAcsEvent Data)
        {
            labeTypeList.Values.ToList().ForEach(t => t.AddOneEvent(Data));
        }
        public static NewCountLabelHandle GetlabeTypeList(NewCountLabelType type)
        {
            return labeTypeList[type];
        }
        /// <summary>
        /// Only the keys are used: IsNewCountLabel tests membership, and every stored value is
        /// zero.
        /// </summary>
        static Dictionary<string, int> NewCountLabelTypeD = new Dictionary<string, int>();
        public static  bool IsNewCountLabel(string mapType)
        {
            return NewCountLabelTypeD.ContainsKey(mapType);
        }
        public static void LoadData()
        {
            NewCountLabelTypeD["NewCountLabel"] = 0;
            NewCountLabelTypeD["NewCountLabelOut"] = 0;
            NewCountLabelTypeD["NewCountLabelCard"] = 0;
            NewCountLabelTypeD["NewCountLabelArea"] = 0;
            NewCountLabelTypeD["NewCountLabelInControl"] = 0;
            // The In handler is registered under "NewCountLabel", the same name as the first
            // map-type key above.
            labeTypeList[NewCountLabelType.NewCountLabelIn] = new NewCountLabelHandle("NewCountLabel");
            labeTypeList[NewCountLabelType.NewCountLabelOut] = new NewCountLabelHandleOut("NewCountLabelOut");
            labeTypeList[NewCountLabelType.NewCountLabelCard] = new NewCountLabelHandleCard("NewCountLabelCard");
            labeTypeList[NewCountLabelType.NewCountLabelArea] = new NewCountLabelHandleArea("NewCountLabelArea");
            labeTypeList[NewCountLabelType.NewCountLabelInControl] = new NewCountLabelHandleInControl("NewCountLabelInControl");
        }
        public static void DeleteAllMapObjOneEmpCount(string empid)
        {
            // The database delete goes through the In handler once, and then every handler, the In
            // handler included, clears its own in-memory counts.
            labeTypeList[NewCountLabelType.NewCountLabelIn].DeleteAllMapObjOneEmpCountDB(empid);
            labeTypeList.Values.ToList().ForEach(t => t.DeleteAllMapObjOneEmpCount(empid));
        }
        public static void LoadSetPass()
        {
            labeTypeList[NewCountLabelType.NewCountLabelInControl].LoadSetPass();
        }
    }
}
