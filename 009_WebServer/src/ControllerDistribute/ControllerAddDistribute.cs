/*
 * Decides whether a controller may receive pulled commands, and turns changes to people, access
 * groups, card status and controller settings into queued commands. Each path passes through
 * IsPullCmd. IsPullCmd checks the global enable switch and, when the controller row has IsPullCmd
 * "1", registers that controller's Type in the shared ControllerSealBase cache. That registration
 * must happen before any builder on that object is called for the controller. Work for people and
 * access groups is packed into a Hashtable and run on a background task. Each target controller is
 * then passed to AddCardr with a per-person Hashtable, which AddCardr fills with that controller's
 * details. Card-status changes are sent on to other pull-enabled controllers in the same group.
 */
using AcsSystem;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using WebServer.Controller;

namespace WebServer.ControllerDistribute
{
    public class ControllerAddDistribute
    {
        static DADistribute dADistribute = new DADistribute();

        /// <summary>
        /// Holds the per-controller type cache. Every builder call on it needs the controller ID to
        /// have been registered first, either by IsPullCmd or by AddCardr.
        /// </summary>
        static ControllerSealBase controllerSealBase = new ControllerSealBase();

        static DAControl dAControl = new DAControl();

        /// <summary>
        /// Creating an instance only re-creates the shared seal-base object if it is null. All the
        /// working methods are static and share the same fields.
        /// </summary>
        public ControllerAddDistribute()
        {
            SealBaseLoad();
        }

        /// <summary>
        /// 判断 指定ControlID 是否可以下载 指令
        /// </summary>
        /// <param name="ControllerID"></param>
        /// <param name="serial"></param>
        /// <returns></returns>
        private static bool IsPullCmd(string ControllerID,string serial=null)
        { 
            try
            {
                // The checks run in this order. If the global switch is off, the result is false
                // for every controller. A controller already in the type cache passes without a
                // database read. Otherwise the controller row decides, and a row with IsPullCmd
                // "1" is cached under its Type before true is returned.
                if (!ControllerPullCmdTask.GetEnable())
                {
                    return false;
                }
                if (controllerSealBase.GetIsBaseSealType(ControllerID))
                {
                    return true;
                }
                // Any exception here, such as a missing row or a missing field, lands in the empty
                // catch, and the method returns false.
                Hashtable ht = DALHardware.GetController(ControllerID);
                if (ht["IsPullCmd"].ToString() =="1")
                {
                    // This registration is what lets the dictionary lookups in ControllerSealBase
                    // find this ID later.
                    controllerSealBase.SetBaseSealType(ControllerID,APExternal.ToInt(ht["Type"], 0));
                    serial = ht["Serial"].ToString();
                    return true;
                }
            }
            catch
            {
                
            }
            return false;
        }

        private static void SealBaseLoad()
        {
            if (controllerSealBase == null)
            {
                controllerSealBase = new ControllerSealBase();
            }
        }

        /// <summary>
        /// 通讯控制器参数
        /// </summary>
        /// <param name="ControllerID"></param>
        public static void SetControl(string ControllerID)
        {
            // All four controller-setting entry points use the same gate. A controller that may
            // not pull gets nothing queued, and no error is raised.
            if (!IsPullCmd(ControllerID))
            {
                return;
            }
            controllerSealBase.SetControl(ControllerID);
        }

        /// <summary>
        /// 通讯控制器参数(加密门(M300/M500等R502 E680[AF5])设置
        /// </summary>
        /// <param name="ControllerID"></param>
        public static void SetControlESD(string ControllerID)
        {
            if (!IsPullCmd(ControllerID))
            {
                return;
            }
            controllerSealBase.SetControlESD(ControllerID);
        }

        /// <summary>
        /// 设置控制器开门时间段
        /// </summary>
        /// <param name="ControllerID"></param>
        public static void AddControllerOpeningHours(string ControllerID)
        {
            if (!IsPullCmd(ControllerID))
            {
                return;
            }
            controllerSealBase.AddControllerOpeningHours(ControllerID);
        }

        /// <summary>
        /// 门设置
        /// </summary>
        /// <param name="ControllerID"></param>
        public static void AddSetDoor(string ControllerID)
        {
            if (!IsPullCmd(ControllerID))
            {
                return;
            }
            controllerSealBase.AddSetDoor(ControllerID);
        }

        /// <summary>
        /// 添加人员 单个人员指定控制器下载
        /// </summary>
        public static void AddEmployeeDistribute(string EmployeeID)
        {
            // Wraps one ID in a list so it follows the same background path as a batch. The
            // access-group arguments stay null.
            ArrayList array = new ArrayList();
            array.Add(EmployeeID);
            AddEmployeeDistribute(array);
        }

        /// <summary>
        /// 添加人员
        /// </summary>
        /// <param name="EmployeeList">人员列表</param>
        /// <param name="oldACS">原来的权限组ID</param>
        /// <param name="newACSt">新的权限组ID</param>
        /// <param name="ACCESSID">要修改的权限组ID</param>

        public static void AddEmployeeDistribute(ArrayList EmployeeList = null, DataTable oldACS = null, DataTable newACSt = null, string ACCESSID = null)
        {
            // Checked here as well as inside IsPullCmd, so that a disabled system does not start a
            // background task at all.
            if (!ControllerPullCmdTask.GetEnable())
            {
                return;
            }
            AddOneEmployeeDistribute(EmployeeList, oldACS, newACSt, ACCESSID);
        }

        public static void DeletedEmployeeDistribute(string EmployeeID)
        {
            // Unlike the add paths, this runs on the caller's thread. The person is sent to every
            // pull-enabled controller in the memory table. AddCardr still drops any controller
            // that fails IsPullCmd, which covers the case where the global switch is off.
            List<Hashtable> list = MemoryTBHandle.vControl.QueryAllPullControlList();

            Hashtable hta = new Hashtable();
            Hashtable emp = DALEmployee.GetEmployeeDoById(APExternal.ToString(EmployeeID, ""));
            emp["id"] = EmployeeID;
            // ControllerSealBase later parses EmployeeID as an unsigned integer for the queued
            // row. A non-numeric ID is logged there, and no command is queued.
            emp["EmployeeID"] = EmployeeID;
            emp["AccessDataList"] = hta;
            // The person goes out flagged as deleted and with an empty access list.
            emp["Deleted"] = 1;
            foreach (Hashtable hts in list)
            {
                AddCardr(hts, emp);
            }
        }

        /// <summary>
        /// 添加一个人员
        /// </summary>
        /// <param name="Employee"></param>
        private static void AddOneEmployeeDistribute(ArrayList Employee, DataTable oldACS, DataTable newACSt, string ACCESSID)
        {
            // Picks the job from which arguments are present. A person list without old access
            // rows pushes those people to all pull controllers. Old rows, new rows and an
            // access-group ID together refresh that group. Any other mix does nothing. For
            // example, (list, null, null, null) takes the first branch, (null, dt1, dt2, "5")
            // takes the second, and (null, null, null, null) simply returns.
            Hashtable table = new Hashtable();
            table["Employee"] = Employee;
            table["oldACS"] = oldACS;
            table["newACS"] = newACSt;
            table["ACCESSID"] = ACCESSID;
            if (Employee != null && oldACS == null)
            {
                // The task captures the table, so the caller returns at once, and any error
                // surfaces only inside the task.
                Task.Factory.StartNew(() =>
                {
                    AddEmployeeDistributeThread(table);
                });
            }
            else if (oldACS != null && newACSt != null && ACCESSID != null)
            {
                Task.Factory.StartNew(() =>
                {
                    AddEmployeeAccessDistributeThread(table);
                });
            }
            else
                return;
        }

        /// <summary>
        /// 添加下发指定人员
        /// </summary>
        /// <param name="data"></param>
        private static void AddEmployeeDistributeThread(Hashtable data)
        {
            // The catch surrounds both loops, so a failure for one person ends the rest of the
            // batch.
            try
            {
                ArrayList EmployeeList = data["Employee"] as ArrayList;
                List<Hashtable> list = MemoryTBHandle.VPullEmpControl.GetAllList();
                List<Hashtable> controlList= MemoryTBHandle.vControl.QueryAllPullControlList();
                // One empty Hashtable is shared as the access list of every person in this batch.
                Hashtable hta = new Hashtable();
                foreach (object Employee in EmployeeList)
                {
                    Hashtable emp = DALEmployee.GetEmployeeDoById(APExternal.ToString(Employee, ""));
                    emp["AccessDataList"] = hta;
                    #region 一个人员 n个控制器
                    // Each person goes to every pull-enabled controller in the memory table. So n
                    // people and m controllers give up to n × m AddCardr calls.
                    foreach (Hashtable row in controlList)
                    {
                        
                        AddCardr(row, emp);
                    }
                    #endregion
                }
            }
            catch (Exception ex)
            {
               
            }
        }

        /// <summary>
        /// 刷新权限组
        /// </summary>
        /// <param name="data"></param>
        private static void AddEmployeeAccessDistributeThread(Hashtable data)
        {
            // From the old and new tables, only rows whose AccessID equals the changed group are
            // kept.
            List<Hashtable> oldACS = APExternal.DataTableToListHashtable(data["oldACS"] as DataTable);
            List<Hashtable> newACS = APExternal.DataTableToListHashtable(data["newACS"] as DataTable);
            string ACCESSID = data["ACCESSID"].ToString();
            List<Hashtable> EmployeeList = MemoryTBHandle.VEmployee.GetEmployeeACCESSID(ACCESSID);
            Hashtable htop = new Hashtable();
            // ACSEq stays a deferred query and is evaluated again for each person in the loop
            // below.
            var ACSEq = newACS.AsEnumerable().Where(t => t["AccessID"].ToString() == ACCESSID);
            var ACSOld = oldACS.AsEnumerable().Where(t => t["AccessID"].ToString() == ACCESSID);

            List<Hashtable> ACCESSOldl = null;
            List<Hashtable> ACCESSNewl = null;

            ACCESSOldl = ACSOld.ToList();
            ACCESSNewl = ACSEq.ToList();
            // accesslst holds the controllers the group had before but no longer has, so people
            // can be sent there again with their access removed.
            List<Hashtable> accesslst = AccessExcept(ACCESSOldl, ACCESSNewl);
            #region 循环所有原有权限组人员 并把人员权限下发
            foreach (Hashtable emp in EmployeeList)
            {
                emp["AccessDataList"] = htop;

                //当前权限组的控制器
                foreach (var hots in ACSEq)
                {
                    // Controllers still in the group receive the person with the person's current
                    // ACCESSID.
                    AddCardr(hots, emp);
                }

                // ACCESSID is overwritten with "0" only after the current-group pass, so the order
                // of the two loops matters. The removed controllers then receive the person with
                // access group 0.
                emp["ACCESSID"] = "0";
                foreach (Hashtable dr in accesslst)
                {
                    AddCardr(dr, emp);
                }
            }
            #endregion
        }

        /// <summary>
        /// Pushes the given card numbers to the controllers with the given serials, on a background
        /// task. When acsid is non-empty, it and EndDate replace each person's access group and end
        /// date.
        /// </summary>
        public static void AddEmployeeDownload(string[] cards, List<string> serials, string acsid = "", string EndDate = "")
        {
            Hashtable table = new Hashtable();
            table["cards"] = cards;
            table["serials"] = serials;
            table["ACCESSID"] = acsid;
            table["EndDate"] = EndDate;
            Task.Factory.StartNew(() =>
            {
                AddEmployeeDownloadThread(table);
            });
        }

        private static void AddEmployeeDownloadThread(Hashtable data)
        {
            try
            {
                string[] cards = data["cards"] as string[];
                List<string> lsit = data["serials"] as List<string>;
                string acsid = APExternal.ToString(data["ACCESSID"],"");
                string endtime = APExternal.ToString(data["EndDate"], "");
                // htls keeps one slot per card, in card order. A card with no matching person
                // leaves null in its slot, and that slot is skipped later.
                Hashtable[] htls = new Hashtable[cards.Length];
                Hashtable htp = new Hashtable();
                for (int i = 0; i < cards.Length; i++)
                {
                    string cardid = cards[i];
                    Hashtable hts = MemoryTBHandle.VEmployee.GetEmployeeByCode("CardNo", cardid, true);
                    if (hts.Count > 0)
                    {
                        htls[i] = hts;
                    }
                    else
                        htls[i] = null;
                }

                // The outer loop runs per controller serial, so each person's Hashtable is reused
                // and its controller fields are overwritten for each controller. For example, 2
                // serials found and 3 cards, one of them unknown, give 2 × 2 = 4 AddCardr calls.
                foreach (string id in lsit)
                {
                    Hashtable contrl = MemoryTBHandle.vControl.GetPullControl("Serial", id);

                    // A serial that is not known as a pull controller returns an empty table and
                    // is skipped.
                    if (contrl.Count > 0)
                    {
                        foreach(Hashtable emp in htls){
                            if (emp == null)
                            {
                                continue;
                            }
                            emp["AccessDataList"] = htp;
                            if (acsid != "")
                            {
                                emp["ACCESSID"] = acsid;
                                emp["EndDate"] = endtime;
                            }
                            AddCardr(contrl, emp);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                
            }
        }

        /// <summary>
        /// 添加人员准备调用
        /// </summary>
        /// <param name="dr"></param>
        /// <param name="emp"></param>
        private static void AddCardr(Hashtable dr, Hashtable emp)
        {
            // There are two gates. The first checks the global switch and the controller cache or
            // database. The second requires the passed row itself to carry IsPullCmd "1".
            if (!IsPullCmd(APExternal.ToString(dr["ControlID"], "")))
            {
                return;
            }

            if (APExternal.ToString(dr["IsPullCmd"], "") == "1")
            {
                // Registration does nothing when the controller is already cached, so the first
                // Type recorded for it stays in effect.
                controllerSealBase.SetBaseSealType(APExternal.ToString(dr["ControlID"], ""),APExternal.ToInt(dr["Type"],0));
                string Serial= APExternal.ToString(dr["Serial"], "");
                MPullPublicParam mPullPublicParam = PullPublicParam.GetMPullPublicParam(Serial);
                // These keys are written into the person Hashtable just before each controller's
                // build. The builder sees the values for this controller because the calls run one
                // after another on the same table.
                emp["MPullPublicParam"] = mPullPublicParam;
                emp["ControlID"] = APExternal.ToString(dr["ControlID"], "");
                emp["ControlType"] = APExternal.ToString(dr["Type"], "");
                controllerSealBase.AddCardr(emp, APExternal.ToString(dr["ControlID"], ""));
            }
        }

        /// <summary>
        /// 取两集合中不同的部分
        /// </summary>
        /// <param name="oldACS"></param>
        /// <param name="newACS"></param>
        /// <returns></returns>
        private static List<Hashtable> AccessExcept(List<Hashtable> oldACS, List<Hashtable> newACS)
        {
            // Returns the old rows whose ControlID appears in no new row. A null old list returns
            // the new list unchanged. For example, old ControlIDs 1, 2, 3 and new ControlIDs 2, 4
            // give the rows for 1 and 3.
            if (oldACS == null)
            {
                return newACS;
            }
            List<Hashtable> acsl = new List<Hashtable>();
            foreach (Hashtable dr in oldACS)
            {
                var Acs = newACS.Where(t => t["ControlID"].ToString() == dr["ControlID"].ToString());
                if (Acs.Count() == 0)
                {
                    acsl.Add(dr);
                }
            }
            return acsl;
        }

        #region 设备下发卡状态
        /// <summary>
        /// 异步向指定控制器下发卡状态
        /// </summary>
        /// <param name="Serial">设备sn</param>
        /// <param name="Index">卡索引</param>
        /// <param name="status">状态</param>
        public static void SetCardStatus(string Serial, uint Index, byte status)
        {
            if (!ControllerPullCmdTask.GetEnable())
            {
                return;
            }
            // The values are packed into a Hashtable and handled by the private overload on a
            // background task.
            Hashtable data = new Hashtable();
            data["Serial"] = Serial;
            data["Index"] = Index;
            data["status"] = status;
            Task.Factory.StartNew(() =>
            {
                SetCardStatus(data);
            });
        }

        /// <summary>
        /// 异步向指定控制器下发卡状态
        /// </summary>
        /// <param name="Serial">设备sn</param>
        /// <param name="Index">卡索引</param>
        /// <param name="statusL">状态</param>
        /// <param name="statusH">状态</param>
        /// <param name="TimeSync"></param>
        /// <param name="CardNtSync"></param>
        public static void SetCardStatusTimeSync(string Serial, uint Index, byte statusL,byte statusH,byte[] TimeSync,byte[] CardNtSync)
        {
            if (!ControllerPullCmdTask.GetEnable())
            {
                return;
            }
            Task.Factory.StartNew(() =>
            {
                try
                {
                    // The serial is resolved to a controller. Each of its same-group controllers
                    // (the query leaves out the controller itself and group 0) receives the status
                    // and time data. This happens only if the controller passes IsPullCmd and
                    // exists in the memory table, and its Type is passed as a byte.
                    APControl control = Mediator.GetMediator().GetControlBySerial(Serial);
                    if (control.Data != null && control.Data.ControlID > 0)
                    {
                        if (controllerSealBase == null)
                        {
                            controllerSealBase = new ControllerSealBase();
                        }
                        DataTable dt = dAControl.QuerySyncControl2(control.Data.ControlID.ToString());
                        foreach (DataRow dr in dt.Rows)
                        {
                            string ControllerID = APExternal.ToString(dr["ControlID"], "");
                            if (!IsPullCmd(ControllerID))
                            {
                                continue;
                            }
                            Hashtable hashtable = MemoryTBHandle.vControl.GetControlIDControl(ControllerID, true);
                            if (hashtable != null)
                            {
                                if (hashtable.Count > 0)
                                {
                                    controllerSealBase.SetCardStatusTimeSync(ControllerID, Index, statusL, statusH, TimeSync, CardNtSync, APExternal.ToByte(hashtable["Type"]));
                                }
                            }
                        }
                    }
                }
                catch(Exception ex1)
                {

                }
            });
        }

        /// <summary>
        /// 异步向指定控制器下发卡状态
        /// </summary>
        /// <param name="data"></param>
        private static void SetCardStatus(Hashtable data)
        {
            try
            {
                // Starts from the first view row whose Serial matches, and that row's ControlID
                // must pass IsPullCmd. Every other row with IsPullCmd "1", the same Group, a
                // different ControlID and a non-face Type then gets the status. A serial missing
                // from the view ends the method with nothing sent.
                DataTable dt = dAControl.QueryVPullEmpControl();
                string Serial = APExternal.ToString(data["Serial"], "");
                // Index is narrowed to 16 bits here, matching the ushort that
                // ControllerSealBase.SetCardStatus takes.
                ushort Index = (ushort)APExternal.ToInt(data["Index"], 0);
                byte status = APExternal.ToByte(data["status"]);//卡索引状态，当前主控内保存的索引数从1开始增加

                var drs = dt.AsEnumerable().Where(t => APExternal.ToString(t["Serial"], "") == Serial);
                DataRow EmpIndex = null;
                if (drs.Count() > 0)
                {
                    EmpIndex = drs.First();
                }
                else
                    return;
                var serialstr = APExternal.ToString(EmpIndex["ControlID"], "");
                //下发当前人员所在服务器本地存储的所有控制器
                if (!IsPullCmd(serialstr))
                {
                    return;
                }
                byte group = APExternal.ToByte(EmpIndex["Group"]);
                var serials = dt.AsEnumerable().Where(t => APExternal.ToString(t["IsPullCmd"], "") == "1" && APExternal.ToByte(t["Group"]) == group && APExternal.ToString(t["ControlID"], "") != serialstr && !FaceTypeHandle.IsFaceController(APExternal.ToInt(t["Type"],0)));
                foreach(DataRow dr in serials)
                {
                    controllerSealBase.SetCardStatus(APExternal.ToString(dr["ControlID"], ""), Index, status);
                }
            }
            catch (Exception ex1)
            {
                // Failures are written to the distribution log with the full exception text.
                ControllerDistributeLog.SetLog("SetCardStatus:" + ex1.ToString());
            }
        }

        /// <summary>
        /// 异步向指定控制器批量下发卡状态
        /// </summary>
        /// <param name="data"></param>

        public static void SetBatchCardStatus(Hashtable data)
        {
            try
            {
                DataTable dt = dAControl.QueryVPullEmpControl();
                List<string> SerialList = data["SerialList"] as List<string>;
                List<ushort> EmpIndexList = data["EmpIndexList"] as List<ushort>;
                byte status = APExternal.ToByte(data["status"]);//卡索引状态，当前主控内保存的索引数从1开始增加
                //输出卡片信息对应卡片状态
                List<string> ControllerSerialList = new List<string>();
                foreach (string Serial in SerialList)
                {
                    // For each serial, only the first row that is pull-enabled, not Type 30 and
                    // not a face controller counts. Serials with no such row are skipped.
                    var drs = dt.AsEnumerable().Where(t => APExternal.ToString(t["Serial"],"") == Serial && APExternal.ToString(t["IsPullCmd"], "")== "1" && APExternal.ToInt(t["Type"], 0) != 30&& !FaceTypeHandle.IsFaceController(APExternal.ToInt(t["Type"], 0)));
                    DataRow EmpIndex = null;
                    if (drs.Count() > 0)
                    {
                        EmpIndex = drs.First();
                        //下发当前人员所在服务器本地存储的所有控制器
                        if (!IsPullCmd(APExternal.ToString(EmpIndex["ControlID"], "")))
                        {
                            // If that controller fails IsPullCmd, the whole method returns, so
                            // controllers collected for earlier serials get nothing either.
                            return;
                        }
                        ControllerSerialList.Add(APExternal.ToString(EmpIndex["ControlID"], ""));
                    }                       
                }
                //批量下发卡片状态
                foreach (ushort Index in EmpIndexList)
                {
                    foreach (string Serial in ControllerSerialList)
                    {
                        controllerSealBase.SetCardStatus(Serial, Index, status);
                    }
                }
            }
            catch (Exception ex1)
            {
                ControllerDistributeLog.SetLog("SetCardStatus:" + ex1.Message + ",obj:" + ex1.Source);
            }
        }
        #endregion 设备下发卡状态

        #region 设置数据联动
        /// <summary>
        /// 设置数据联动
        /// </summary>
        /// <param name="ControlID"></param>
        /// <param name="Group"></param>
        public static void SetResetGroupCardState(string ControlID, string Group)
        {
            try
            {
                // Same gate as the controller settings. The builder's exceptions, for example a
                // group string that is not a byte, are logged here.
                if (!IsPullCmd(ControlID))
                {
                    return;
                }
                controllerSealBase.SetResetGroupCardState(ControlID, Group);
            }
            catch (Exception ex1)
            {
                ControllerDistributeLog.SetLog("SetResetGroupCardState:" + ex1.ToString());
            }
        }
        #endregion
    }
}
