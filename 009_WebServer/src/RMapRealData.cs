/*
 * Snapshot of a map item's record for sending out: the constructor copies the id, name, type,
 * MapString, Result, ResultTime, UpdateStamp, color and Hide flag from an RMapObject, sets both
 * employee-list strings empty and leaves EmpListField null.
 */
using System;

namespace WebServer
{
    public class RMapRealData
    {
        public string Name;

        public string MapType;

        public string MapString;

        public string id;

        public DateTime ResultTime;

        public string Result;

        public string UpdateStamp;

        public string AddEmpList;

        public string DeleteEmpList;

        public string EmpListField;

        public string CustomColor;

        public bool Hide = false;

        public RMapRealData(RMapObject rec)
        {
            id = rec.id;
            Result = rec.Result;
            MapString = rec.MapString;
            MapType = rec.MapType;
            Name = rec.Name;
            ResultTime = rec.ResultTime;
            UpdateStamp = rec.UpdateStamp;
            AddEmpList = "";
            DeleteEmpList = "";
            Hide = rec.Hide;
            CustomColor = rec.CustomColor;
        }
    }
}
