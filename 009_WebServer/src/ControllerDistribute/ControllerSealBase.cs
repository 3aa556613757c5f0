/*
 * Builds controller command bytes through a per-controller type object and queues them as MPullCmd
 * rows through DADistribute. SetBaseSealType must register a controller ID with its numeric type
 * before any builder method is called for it, because each builder indexes dicBaseSealType
 * directly. Each builder turns the returned bytes into an uppercase hex string. It stores that
 * string with a command code from CmdType, a priority (1 for person commands, 2 for the rest) and
 * the controller ID parsed as an int.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Net.Sockets;
using System.Text;

namespace WebServer.ControllerDistribute
{
    public class ControllerSealBase
    {
        private Random random = new Random();

        private DADistribute dADistribute = new DADistribute();

        /// <summary>
        /// The cache is keyed by controller ID. The first type registered for an ID is kept, and
        /// later calls with another type change nothing. A missing key makes any builder throw
        /// KeyNotFoundException.
        /// </summary>
        private Dictionary<string, BaseSealType> dicBaseSealType = new Dictionary< string,BaseSealType> ();

        /// <summary>
        /// Chooses the branch in the list form of DelTimeZone.
        /// </summary>
        private int Controllertype = 0;

        public void SetBaseSealType(string ControllerID,int type)
        {
            if (!dicBaseSealType.ContainsKey(ControllerID))
            {
                dicBaseSealType[ControllerID] = ReflexFactory.GetTcpBaseData(type) as BaseSealType;
            }
        }

        public bool GetIsBaseSealType(string ControllerID)
        {
            if (dicBaseSealType.ContainsKey(ControllerID))
            {
                return true;
            }
            return false;
        }

        protected ushort GetUInt16Random()
        {
            // Next(1, 65535) yields 1 through 65534, so the cast to ushort never wraps and zero is
            // never returned.
            int i = random.Next(1, 65535);
            ushort u = (ushort)i;
            return u;
        }

        private string bytesToHexString(byte[] src)
        {
            StringBuilder stringBuilder = new StringBuilder();
            // Null or empty input returns null, and CmdHex is then null. Otherwise each byte
            // becomes two uppercase hex digits, so {0x0A, 0xFF} gives "0AFF".
            if (src == null || src.Length <= 0)
            {
                return null;
            }
            for (int i = 0; i < src.Length; i++)
            {
                int v = src[i] & 0xFF;
                string hv = v.ToString("X2");
                if (hv.Length < 2)
                {
                    stringBuilder.Append(0);
                }
                stringBuilder.Append(hv);
            }
            return stringBuilder.ToString();
        }

        public static byte[] strToToHexByte(string hexString)
        {
            // Spaces are removed and each pair of hex digits becomes one byte, so "0A FF" gives
            // {0x0A, 0xFF}.
            hexString = hexString.Replace(" ", "");
            if ((hexString.Length % 2) != 0)
                hexString += " ";
            byte[] returnBytes = new byte[hexString.Length / 2];
            for (int i = 0; i < returnBytes.Length; i++)
                returnBytes[i] = Convert.ToByte(hexString.Substring(i * 2, 2), 16);
            return returnBytes;
        }

        #region 添加指令

        private enum CmdType : int
        {
            SetControllerParam = 0x63,
            AddOpeningHours = 0x0d,
            SetDoor = 0x61,
            AddCardr = 0xc1,
            DelTimeZone = 0x0f,
            SetCardStatus = 0x66,
            SetControllerESDParam = 0xD3,
            SetResetGroupCardState = 0x5B
        }

        /// <summary>
        /// 添加通讯控制器参数
        /// </summary>
        /// <param name="ControllerID"></param>
        public void SetControl(string ControllerID)
        {
            // Controller parameter commands carry no person, door or index, so all three are 0.
            byte[] buff = dicBaseSealType[ControllerID].SetControl(ControllerID);
            MPullCmd mPullCmd = new MPullCmd();
            mPullCmd.Priority = 2;
            mPullCmd.EmployeeID = 0;
            mPullCmd.ControlID = int.Parse(ControllerID);
            mPullCmd.DoorAddress = 0;
            mPullCmd.DataIndex = 0;
            mPullCmd.Command = (int)CmdType.SetControllerParam;
            mPullCmd.CmdHex = bytesToHexString(buff);
            dADistribute.AddDistribute(mPullCmd);
        }

        /// <summary>
        /// 添加通讯控制器参数(加密门(M300/M500等R502 E680[AF5])
        /// </summary>
        /// <param name="ControllerID"></param>
        public void SetControlESD(string ControllerID)
        {
            byte[] buff = dicBaseSealType[ControllerID].SetControlESD(ControllerID);
            MPullCmd mPullCmd = new MPullCmd();
            mPullCmd.Priority = 2;
            mPullCmd.EmployeeID = 0;
            mPullCmd.ControlID = int.Parse(ControllerID);
            mPullCmd.DoorAddress = 0;
            mPullCmd.DataIndex = 0;
            mPullCmd.Command = (int)CmdType.SetControllerESDParam;
            mPullCmd.CmdHex = bytesToHexString(buff);
            dADistribute.AddDistribute(mPullCmd);
        }

        /// <summary>
        /// 设置控制器时间段
        /// </summary>
        /// <param name="ControllerID"></param>
        public void AddControllerOpeningHours(string ControllerID)
        {
            List<RDoorTZ> list = PullDataSource.GetPullDoorTZ(ControllerID);
            MPullCmd mPullCmd = new MPullCmd();
            mPullCmd.Priority = 2;
            mPullCmd.EmployeeID = 0;
            mPullCmd.ControlID = int.Parse(ControllerID);
            mPullCmd.DoorAddress = 1;
            mPullCmd.DataIndex = 0;
            mPullCmd.Command = (int)CmdType.AddOpeningHours;
            // The same MPullCmd object is reused for every entry. AddDistribute copies its fields
            // into SQL parameters at call time, so each queued row gets the DataIndex current at
            // that moment. Deleted entries are skipped and do not use up an index, so entries
            // live, deleted, live are sent with DataIndex 0 and 1.
            foreach (RDoorTZ TimeData in list)
            {
                if (!TimeData.Deleted)
                {
                    byte[] buff = dicBaseSealType[ControllerID].GetControllerOpeningHours(TimeData);
                    mPullCmd.CmdHex = bytesToHexString(buff);
                    dADistribute.AddDistribute(mPullCmd);
                    mPullCmd.DataIndex++;
                }
            }
        }

        private void DelTimeZone(string ControllerID,List<RDoorTZ> list)
        {
            // Types 0, 1 and 2 get one delete per distinct door address in the list. Type 21 gets
            // one delete with door address 0. Any other type queues nothing.
            if (Controllertype == 0 || 1 == Controllertype || 2 == Controllertype)
            {
                var doorAddressList = list.Select(t => t.DoorAddress).Distinct();
                foreach (uint doorAddress in doorAddressList)
                {
                    DelTimeZone(ControllerID, (int)doorAddress);
                }
            }
            else if (21 == Controllertype)
            {
                DelTimeZone(ControllerID, 0);
            }
        }

        /// <summary>
        /// 删除时间段
        /// </summary>
        /// <param name="ControllerID"></param>
        /// <param name="doorAddress"></param>
        private void DelTimeZone(string ControllerID,int doorAddress)
        {
            byte[] buff = dicBaseSealType[ControllerID].DelTimeZone(doorAddress);
            MPullCmd mPullCmd = new MPullCmd();
            mPullCmd.Priority = 2;
            mPullCmd.EmployeeID = 0;
            mPullCmd.ControlID = int.Parse(ControllerID);
            mPullCmd.DoorAddress = doorAddress;
            // DataIndex is set to the door address too.
            mPullCmd.DataIndex = doorAddress;
            mPullCmd.Command = (int)CmdType.DelTimeZone;
            mPullCmd.CmdHex = bytesToHexString(buff);
            dADistribute.AddDistribute(mPullCmd);
        }

        /// <summary>
        /// 设置控制器门
        /// </summary>
        /// <param name="ControllerID"></param>
        public void AddSetDoor(string ControllerID)
        {
            List<MPullDoor> List = PullDataSource.GetPullControlDoor(ControllerID);
            // One command is queued per door, with the door's address string parsed as an int.
            foreach (MPullDoor dr in List)
            {
                byte[] buff = dicBaseSealType[ControllerID].GetSetDoor(dr);
                MPullCmd mPullCmd = new MPullCmd()
                {
                    Priority = 2,
                    EmployeeID = 0,
                    ControlID = int.Parse(ControllerID),
                    DoorAddress = int.Parse(dr.DoorAddress),
                    DataIndex = 0,
                    Command = (int)CmdType.SetDoor,
                    CmdHex = bytesToHexString(buff)
                };
                dADistribute.AddDistribute(mPullCmd);
            }
        }
        #endregion 添加指令

        #region 人员命令下发
        /// <summary>
        /// 添加人员
        /// </summary>
        /// <param name="Employee"></param>
        /// <param name="ControllerID"></param>
        public void AddCardr(Hashtable Employee, string ControllerID)
        {
            try
            {
                // A null byte array from the type object means nothing is queued for this person.
                // Errors, including a missing cache entry or a non-numeric EmployeeID, are logged
                // instead of thrown.
                byte[] buff= dicBaseSealType[ControllerID].GetAddCardr(Employee);
                if (buff == null)
                {
                    return;
                }
                MPullCmd mPullCmd = new MPullCmd()
                {
                    Priority = 1,
                    EmployeeID = uint.Parse(Employee["EmployeeID"].ToString()),
                    ControlID = int.Parse(ControllerID),
                    DoorAddress = 0,
                    DataIndex = 0,
                    Command = (int)CmdType.AddCardr,
                    CmdHex = bytesToHexString(buff)
                };
                dADistribute.AddDistribute(mPullCmd);
            }
            catch (Exception ex)
            {
                ControllerDistributeLog.SetLog(ex.ToString());
            }
        }
        #endregion 人员下发指令

        #region 设备下发卡状态
        /// <summary>
        /// 下发卡状态
        /// </summary>
        public void SetCardStatus(string ControllerID, ushort Index, byte status)
        {
            // The card index is stored in the EmployeeID column of the queued row.
            byte[] buff = dicBaseSealType[ControllerID].SetCardStatus(Index, status);
            MPullCmd mPullCmd = new MPullCmd()
            {
                Priority = 2,
                EmployeeID = Index,
                ControlID = int.Parse(ControllerID),
                DoorAddress = 0,
                DataIndex = 0,
                Command = (int)CmdType.SetCardStatus,
                CmdHex = bytesToHexString(buff)
            };
            dADistribute.AddDistribute(mPullCmd);
        }

        public void SetCardStatusTimeSync(string ControllerID, uint Index, byte statusL, byte statusH, byte[] TimeSync, byte[] CardNtSync, byte ControllerType)
        {
            // Uses the same command code as SetCardStatus, and Index is stored as EmployeeID. Only
            // the payload built by the type object differs.
            byte[] buff = dicBaseSealType[ControllerID].SetCardStatusTimeSync(Index, statusL, statusH, TimeSync, CardNtSync, ControllerType);
            MPullCmd mPullCmd = new MPullCmd()
            {
                Priority = 2,
                EmployeeID = Index,
                ControlID = int.Parse(ControllerID),
                DoorAddress = 0,
                DataIndex = 0,
                Command = (int)CmdType.SetCardStatus,
                CmdHex = bytesToHexString(buff)
            };
            dADistribute.AddDistribute(mPullCmd);
        }

#region 设置数据联动
        /// <summary>
        /// 设置数据联动
        /// </summary>
        /// <param name="ControllerID"></param>
        /// <param name="group"></param>
        public void SetResetGroupCardState(string ControllerID,string group)
        {
            
            // The group string must parse as a byte from 0 to 255. Otherwise Convert.ToByte
            // throws, and this method does not catch it.
            byte[] buff = dicBaseSealType[ControllerID].SetResetGroupCardState(Convert.ToByte(group));
            MPullCmd mPullCmd = new MPullCmd()
            {
                Priority = 2,
                EmployeeID = 0,
                ControlID = int.Parse(ControllerID),
                DoorAddress = 0,
                DataIndex = 0,
                Command = (int)CmdType.SetResetGroupCardState,
                CmdHex = bytesToHexString(buff)
            };
            dADistribute.AddDistribute(mPullCmd);
        }
#endregion


        #endregion 设备下发卡状态
    }

}
