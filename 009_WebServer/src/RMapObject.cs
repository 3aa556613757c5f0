/*
 * Mutable record for one map item, shared by the item class and the real-data snapshots built from
 * it. Items holds the per-employee rows under keys made of MapObjID and EventStamp joined by "_",
 * Value is the running count, Result its display text, and APObject a helper object that each item
 * class casts to its own type. The constructor creates Items, the event list and FormatList empty.
 */
using System;
using System.Collections.Generic;

namespace WebServer
{
    public class RMapObject
    {
        public string UserID;
        public string Filter;
        public string Name;
        public string MapType;
        public string MapString;
        public string MapSize;
        public string id;
        public int BeginValue;
        public string CustomColor;
        public DateTime ResultTime;
        public DateTime UpdateTime;
        public string Result;
        public string UpdateStamp;
        public string ShareUser;

        /// <summary>
        /// 实时集合
        /// </summary>
        public Dictionary<string, RMapTempObj> Items;

        public string EmpListField;

        public int Value;

        public int ShowValue;

        public string MapInOut;
        /// <summary>
        /// 边界模式
        /// </summary>
        public bool BoundaryMode = false;
        /// <summary>
        /// 是否属于边界模式
        /// </summary>
        public bool IsBoundary = false;
        public string linkField = "";
        public string timeformat = "";

        /// <summary>
        /// Empty by default, so a boundary lookup treats a label with no controls as lacking every
        /// ControlID.
        /// </summary>
        public int[] intFilterControlID = new int[] { };


        public RMapEventList rMapEventList;
        public bool Hide=false;

        public RMapObject()
        {
            Items = new Dictionary<string, RMapTempObj>();
            rMapEventList = new RMapEventList();
            FormatList = new Dictionary<string, string>();
        }

        public Dictionary<string, string> FormatList;


        public object APObject;
    }
}
