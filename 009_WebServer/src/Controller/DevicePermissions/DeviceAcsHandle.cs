/*
 * Builds, for one controller, the time-zone permission bytes for either one access grant or one
 * employee. The constructor indexes the controller's door-time rows by door address and item, and
 * records each row's ID and the access IDs linked to it. GetAcsByteArr picks a byte layout by
 * controller type, asks GetAcsBitOK whether each door/item slot is granted, and sets the matching
 * bit with SetBit. It then returns the first four bytes as TZ1 to TZ4, and results for positive
 * ascID values are kept in CacheAcs for the life of the instance.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace WebServer.Controller.DevicePermissions
{
    public class DeviceAcsHandle
    {
        /// <summary>
        /// Maps door address to item to door-time row ID. It is filled together with AcsList, so
        /// both maps share the same door and item keys, which lets GetAcsBitOK index AcsList
        /// without checks.
        /// </summary>
        private readonly Dictionary<Int32, Dictionary<Int32, Int32>> doorTimes = new Dictionary<Int32, Dictionary<Int32, Int32>>();

        /// <summary>
        /// Maps door address to item to the AccessID values that GetAccessItemsAndDoorTime links to
        /// that door-time row; an item with no links maps to an empty list.
        /// </summary>
        private readonly Dictionary<Int32, Dictionary<Int32, List<Int32>>> AcsList = new Dictionary<Int32, Dictionary<Int32, List<Int32>>>();

        private readonly Dictionary<Int32, RDoorTZData> CacheAcs = new Dictionary<Int32, RDoorTZData>();

        /// <summary>
        /// Loaded once when the instance is created, before the constructor body runs, and
        /// consulted only for employee-based lookups where ascID is not positive.
        /// </summary>
        private readonly DataTable EmpAccess = DALDoorTime.GetEmpAccess();

        private readonly Int32 DeviceType = 0;
        private readonly Int32 DoorNumber = 0;

        public DeviceAcsHandle(APControl Controller)
        {

            var doorTime = DALDoorTime.GetDoorTime(Controller.Data.ControlID);
            if (doorTime == null || doorTime.Rows.Count == 0)
            {
                // With no door-time rows the instance stays empty: DeviceType remains 0, both maps
                // have no keys, and every permission byte comes out zero.
                return;
            }
            var ListAccess = DALDoorTime.GetAccessItemsAndDoorTime();
            DoorNumber = Controller.hardwareType.GetDoorNumofControl();
            DeviceType = Controller.hardwareType.GetControlType();


            foreach (DataRow item in doorTime.Rows)
            {
                var DoorAddress = APExternal.ToInt(item["DoorAddress"], 0);
                if (!doorTimes.ContainsKey(DoorAddress))
                {
                    doorTimes[DoorAddress] = new Dictionary<Int32, Int32>();
                    AcsList[DoorAddress] = new Dictionary<Int32, List<Int32>>();
                }
                // A later row with the same door address and item overwrites the earlier one in
                // both maps.
                var DoorTimeID = APExternal.ToInt(item["ID"], 0);
                var iitem = APExternal.ToInt(item["Item"], 0);
                //门号的对应的门上的对应项和记录
                doorTimes[DoorAddress][iitem] = DoorTimeID;
                List<Int32> list = ListAccess.AsEnumerable()
                    .Where(t => APExternal.ToInt(t["ID"], 0) == DoorTimeID)
                    .Select(t => APExternal.ToInt(t["AccessID"], 0)).ToList();

                AcsList[DoorAddress][iitem] = list;
            }

        }

        #region 给单个门上的单个时间段赋值
        /// <summary>
        /// 一个字节对应的所有的 bit位设置数值，（表示8个时段）
        /// </summary>
        /// <param name="data">要修改的字节</param>
        /// <param name="index">要设置的位 0-7</param>
        /// <param name="isValue">1表示置位，其他值不修改</param>
        /// <returns>返回的是，已经修改过的数据</returns>
        private Byte SetBit(Byte data, Int32 index, Int32 isValue)
        {
            //从0开始数,   给一个字节的对应位置设置1
            if (isValue == 1)
            {
                // Example: data 0x01 with index 3 gives 1<<3 = 0x08 and a result of 0x09; bits
                // already set are kept, so repeated calls accumulate.
                Byte a = (Byte)(1 << index);
                return data = (Byte)(data | a);
            }
            else
            {
                return data;
            }
        }
        #endregion
        /// <summary>
        /// 获取门时段权限
        /// </summary>
        /// <param name="EmployeeID"></param>
        /// <param name="ascID">这个ID是DeviceAcs这个表的ID</param>
        /// <returns></returns>
        public RDoorTZData GetAcsByteArr(Int32 EmployeeID, Int32 ascID)
        {
            // Cached results are returned without recomputing, so for that ascID any change to the
            // door-time data after the first call is not reflected.
            if (CacheAcs.ContainsKey(ascID))
            {
                return CacheAcs[ascID];
            }
            RDoorTZData doorTime = new RDoorTZData();
            Byte[] arr;
            // Types 0, 10, 19, 38 and 54, and any unlisted type, use the single-door layout; 1 and
            // 52 use the two-door layout; 2 and 53 use the four-door layout.
            switch (DeviceType)
            {
                case 0:
                case 10:
                case 19:
                case 38:
                case 54:
                    arr=GetAcsByteArr_Door1(EmployeeID, ascID); 
                    break;
                case 1:
                case 52:
                    arr = GetAcsByteArr_Door2(EmployeeID, ascID);
                    break;
                case 2:
                case 53:
                    arr = GetAcsByteArr_Door4(EmployeeID, ascID);
                    break;
                default:
                    arr = GetAcsByteArr_Door1(EmployeeID, ascID);
                    break;
            }
            // Only bytes 0 to 3 of the eight-byte array are ever set in any layout; the rest stay
            // zero.
            doorTime.TZ1 = arr[0];
            doorTime.TZ2 = arr[1];
            doorTime.TZ3 = arr[2];
            doorTime.TZ4 = arr[3];
            // A result for ascID 0 or less depends on EmployeeID, so caching it under the ascID
            // key would hand one employee's bytes to another.
            if (ascID > 0)
            {
                lock (CacheAcs)
                {
                    CacheAcs[ascID] = doorTime;
                }
            }
            return doorTime;
        }
        /// <summary>
        /// Decides whether one door/item slot is granted. With a positive ascID, the grant ID must
        /// appear in that slot's AcsList entry. Otherwise the employee's EmpAccess rows decide: a
        /// Type 1 row grants the slot when its ID equals DoorTimeID, and a Type 0 row grants it
        /// when its AccessNID is among the slot's access IDs.
        /// </summary>
        private bool GetAcsBitOK(Int32 DoorAddress, int Item, int DoorTimeID, int EmployeeID, int ascID)
        {
            Boolean bo = false;
            if (ascID > 0)
            {
                if (AcsList[DoorAddress][Item].Contains(ascID))
                {
                    bo = true;
                }
            }
            else
            {
                System.Data.EnumerableRowCollection<System.Data.DataRow> list = DataTableExtensions.AsEnumerable(EmpAccess)
                    .Where(t => APExternal.ToInt(t["EmployeeID"], 0) == EmployeeID);

                List<Int32> IDList = list.Where(t => APExternal.ToInt(t["Type"], 0) == 1)
                    .Select(t => APExternal.ToInt(t["ID"], 0)).ToList();

                if (IDList.Contains(DoorTimeID))
                {
                    bo = true;
                }
                if (!bo)
                {
                    List<Int32> NIDList = list.Where(t => APExternal.ToInt(t["Type"], 0) == 0)
                    .Select(t => APExternal.ToInt(t["AccessNID"], 0)).ToList();

                    if (AcsList[DoorAddress][Item].Intersect(NIDList).Any())
                    {
                        bo = true;
                    }
                }
            }
            return bo;
        }
        /// <summary>
        /// 获取单门控制器的门时段权限字节
        /// </summary>
        /// <param name="EmployeeID">人员编号</param>
        /// <param name="ascID">DeviceAcs表的ID</param>
        /// <returns>门时段权限字节</returns>

        public Byte[] GetAcsByteArr_Door1(Int32 EmployeeID, Int32 ascID) //获取8个门的权限 EmployeeID
        {
            // Only door address 0 is read. Example: if item 10 is granted, bit 10-8 = 2 of byte 1
            // is set, giving 0x04; items outside 0 to 15 set nothing.
            Byte[] doorAccess = new Byte[8];
            //门1的时段0-7放在第1个字节，时段8-15放在第2个字节
            if (doorTimes.ContainsKey(0))
            {

                foreach (var item in doorTimes[0])
                {
                    var iitem = item.Key;
                    if (GetAcsBitOK(0, iitem, item.Value, EmployeeID, ascID))
                    {
                        if (iitem >= 0 && iitem <= 7)
                        {
                            doorAccess[0] = SetBit(doorAccess[0], iitem, 1);
                        }
                        else if (iitem >= 8 && iitem <= 15)
                        {
                            iitem -= 8;
                            doorAccess[1] = SetBit(doorAccess[1], iitem, 1);
                        }
                    }
                }
            }

            return doorAccess;
        }
        public Byte[] GetAcsByteArr_Door2(Int32 EmployeeID, Int32 ascID) //获取8个门的权限 EmployeeID
        {
            Byte[] doorAccess = new Byte[8];
            Int32 door = 2;
            for (Int32 index = 0; index < door; index++)
            {
                Byte doorI1 = 0;
                Byte doorI2 = 0;
                if (doorTimes.ContainsKey(index))
                {
                    foreach (var item in doorTimes[index])
                    {
                        var iitem = item.Key;

                        if (GetAcsBitOK(index, iitem, item.Value, EmployeeID, ascID))
                        {
                            if (iitem >= 0 && iitem <= 7)
                            {
                                doorI1 = SetBit(doorI1, iitem, 1);
                            }
                            else if (iitem >= 8 && iitem <= 15)
                            {
                                iitem -= 8;
                                doorI2 = SetBit(doorI2, iitem, 1);
                            }
                        }
                    }

                }
                // Door 0 fills bytes 0 and 1, and door 1 fills bytes 2 and 3. For example, door 1
                // with item 9 granted sets bit 1 of byte 3, which becomes TZ4.
                doorAccess[index * 2] = doorI1;
                doorAccess[index * 2 + 1] = doorI2;
            }





            return doorAccess;
        }
        public Byte[] GetAcsByteArr_Door4(Int32 EmployeeID, Int32 ascID) //获取8个门的权限 EmployeeID
        {
            Byte[] doorAccess = new Byte[8];
            Int32 door = 4;
            for (Int32 index = 0; index < door; index++)
            {
                Byte doorI1 = 0;
                if (doorTimes.ContainsKey(index))
                {

                    foreach (var item in doorTimes[index])
                    {
                        var iitem = item.Key;

                        if (GetAcsBitOK(index, iitem, item.Value, EmployeeID, ascID))
                        {
                            // Each of the four doors has only one byte, so only items 0 to 7
                            // count; items 8 and above are ignored.
                            if (iitem >= 0 && iitem <= 7)
                            {
                                doorI1 = SetBit(doorI1, iitem, 1);
                            }
                        }
                    }


                }
                // Door index i lands in byte i, so doors 0 to 3 become TZ1 to TZ4.
                doorAccess[index] = doorI1;
            }





            return doorAccess;
        }

    }
}
