/*
 * Describes a two-door cloud controller: it installs the two-door packet builder and reports 2
 * doors, controller type code 0x34 and 16 time zones. It also shapes door rows for display and
 * delegates door persistence to DALHardware.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace WebServer
{
    public class APTcpCloudC2Door : APTcpCloudC
    {
        public APTcpCloudC2Door(Mediator mediator, OnStatusChange onchange, OnAlarm onalarm, OnReadCard onreadcard)
            : base(mediator, onchange, onalarm, onreadcard)
        {
            pack = new basePackCloudC2(mediator);
        }

        public override byte GetDoorNumofControl()
        {
            return (byte)2;
        }

        public override byte GetControlType()
        {
            return (byte)0x34;
        }
        public override byte DoorTZNumOfController()
        {
            return 16;
        }
        /// <summary>
        /// Changes the caller's rows in place: each row gains idoor (copied from id) plus the
        /// shared DoorStatus and Online values.
        /// </summary>
        public override void AddDoorStatus(ref List<Hashtable> data, byte DoorStatus, bool Online)
        {
            for (int i = 0; i < data.Count; i++)
            {
                Hashtable ctrltb = data[i];
                ctrltb["idoor"] = ctrltb["id"];
                ctrltb["DoorStatus"] = DoorStatus;
                ctrltb["Online"] = Online;
                data[i] = ctrltb;
            }
        }

        /// <summary>
        /// Builds new rows holding only a fixed set of fields. id and DoorName must be non-null, or
        /// ToString throws. The other fields fall back to "" or 0.
        /// </summary>
        public override List<Hashtable> AddDoorStatus(List<Hashtable> data, byte DoorStatus, bool Online)
        {
            List<Hashtable> FinalData = new List<Hashtable>();
            for (int i = 0; i < data.Count; i++)
            {
                Hashtable ctrltb = new Hashtable();
                Hashtable item = data[i];
                ctrltb["idoor"] = item["id"].ToString();
                ctrltb["DoorStatus"] = DoorStatus;
                ctrltb["Online"] = Online;
                ctrltb["DoorName"] = item["DoorName"].ToString();
                ctrltb["ControlID"] = APExternal.ToString(item["ControlID"], "");
                ctrltb["DoorAddress"] = APExternal.ToInt(item["DoorAddress"], 0);
                ctrltb["Serial"] = APExternal.ToString(item["Serial"], "");
                ctrltb["Type"] = APExternal.ToString(item["Type"], "");
                FinalData.Add(ctrltb);
            }

            return FinalData;
        }

        public override int InsertDoor(int hardwareid, Hashtable Controller, APControl aPControl)
        {
            return DALHardware.InsertDoor(hardwareid, Controller, aPControl);
        }

        public override void BatchAddDoor(APControl hardware)
        {
        }

        public override void UpdateDoor(Hashtable Door, int doorid, string DoorName)
        {
            // Only the Door table is saved; doorid and DoorName are not used.
            DALHardware.UpdateDoor(Door);
        }

        public override string GetDoor(Hashtable data)
        {
            // Looks the door up by the DoorID entry and returns the result encoded by
            // APExternal.Encode.
            string did = APExternal.ToString(data["DoorID"], "");
            var ret = DALHardware.GetDoor(did);
            return APExternal.Encode(ret);
        }

        public override string GetDoorName(string p, int Reader = 0)
        {
            return p;
        }
    }
}
