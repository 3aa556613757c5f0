/*
 * Maps a JSON callback carrying a device serial, a time and an employee number into the common
 * Hashtable, with ip left empty. Empty input, or input that fails to deserialise, gives null.
 */
using AcsSystem.APConfigHandle.BaseHandle;
using System;
using System.Collections;

namespace WebServer.FaceCallBack
{
    public class YCDataHandle : DataHandle
    {
        public override Hashtable DataToHashtable(string json)
        {
            if (string.IsNullOrEmpty(json))
            {
                return null;
            }
            MYCData mData = APExternal.JsonToModel<MYCData>(json);
            if (mData == null)
            {
                return null;
            }
            else
            {
                Hashtable combox = new Hashtable();
                combox["Serial"] = APExternal.ToString(mData.SN, "");
                combox["ip"] = "";
                // time must parse as a date, or DateTime.Parse throws out of this method; it is
                // then reformatted to the standard long format.
                combox["time"] = DateTime.Parse(mData.time).ToString(AcsSystem.AcsTime.TimeLongFormat);
                combox["id"] = APExternal.ToString(mData.employee_number, "");
                return combox;
            }
        }
    }
    public class MYCData
    {
        public string SN { get; set; }
        public string time { get; set; }
        public string employee_number { get; set; }

    }
}
