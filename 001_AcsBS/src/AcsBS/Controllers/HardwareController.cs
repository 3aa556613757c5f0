/*
 * Backs the controller (panel) and door management pages and their data calls. Page actions build
 * a view path from the current language, sometimes the ESD segment and a customized UI folder,
 * plus Hardware/. They pass switches and push ports from AcsSystem.GlobalAPConfig through
 * ViewData. Data methods read request values, call DaHardware or WebServer.DALHardware, and write
 * JSON, a message or an Excel file to the response. Methods that change controllers, doors or door
 * time settings then reload the matching WebServer.MemoryTBHandle tables. Hardware() hands the
 * session user, the session web power and the request's method name to MethodInvoke.MInvoke.
 */
using System;
using System.Collections;
using System.Data;
using System.Web;
using System.Web.Mvc;
using AcsBS.BLL.BLLImportExcel.Export;

namespace AcsBS.Controllers
{
    public class HardwareController : BaseController
    {
        private string Folder = "Hardware/";
        /// <summary>
        /// Holds the session user only after Hardware() has set it on this instance; otherwise it
        /// stays empty and the searches below pass an empty user id.
        /// </summary>
        private string LoginUserID = "";
        private string WebPower = "";
        private DaHardware daHardware = new DaHardware();
        /// <summary>
        /// Supplies the labels for the Excel header and file name of the door employee export,
        /// looked up under the HardwareController key.
        /// </summary>
        AcsLanguage.ClassLan classLan = new AcsLanguage.ClassLan("HardwareController");
        #region 面板
        /// <summary>
        /// 面板管理
        /// </summary>
        /// <returns></returns>
        public ActionResult AcsController()
        {
            LoadLan();
            ViewData["DeviceStatePushPort"]= AcsSystem.GlobalAPConfig.WebSocket.DataModel.DeviceStatePushPort;
            // CustomizedUiPath1 needs at least one entry; the path is language, then ESD segment,
            // then custom UI folder, then Hardware/AcsController.cshtml.
            return View(APExternal.currLan+APExternal.IsESD+APExternal.CustomizedUiPath1[0] + Folder + "AcsController.cshtml");
        }
        /// <summary>
        /// 编辑AK/SK
        /// </summary>
        /// <returns></returns>
        public ActionResult EditAKSK()
        {
            return View(APExternal.currLan+APExternal.IsESD + APExternal.CustomizedUiPath1[0] + Folder + "EditAKSK.cshtml");
        }
        /// <summary>
        /// 添加面板
        /// </summary>
        /// <returns></returns>
        public ActionResult AddController()
        {
            LoadLan();
            int isBindFace = AcsSystem.GlobalAPConfig.OpenBindFace.DataModel.isBindFace;
            // An empty style leaves the bind face control visible; any value other than 1 hides it
            // with display: none.
            if (isBindFace == 1)
            {
                ViewData["isOpenBindFace"] = "";
            }
            else
            {
                ViewData["isOpenBindFace"] = "display: none;";
            }
            // Same style switch, driven by whether the controller pull command task reports itself
            // enabled.
            ViewData["PullIsEnable"] = WebServer.ControllerPullCmdTask.GetEnable() ? "" : "display:none;";
            return View(APExternal.currLan+APExternal.IsESD + Folder + "AddController.cshtml");
        }
        /// <summary>
        /// 编辑面板
        /// </summary>
        /// <returns></returns>
        public ActionResult EditController()
        {
            LoadLan();
            int isBindFace = AcsSystem.GlobalAPConfig.OpenBindFace.DataModel.isBindFace;
            //是否开启绑定人脸开关
            if (isBindFace == 1)
            {
                ViewData["isOpenBindFace"] = "";
            }
            else
            {
                //如果未开启绑定人脸功能，则将绑定按钮隐藏
                ViewData["isOpenBindFace"] = "display: none;";
            }
            ViewData["PullIsEnable"] = WebServer.ControllerPullCmdTask.GetEnable() ? "" : "display:none;";
            return View(APExternal.currLan+APExternal.IsESD + Folder + "EditController.cshtml");
        }
        /// <summary>
        /// 编辑面板-其他厂商
        /// </summary>
        /// <returns></returns>
        public ActionResult EditControllerA()
        {
            return View(APExternal.currLan + Folder + "EditControllerA.cshtml");
        }
        public ActionResult SearchControl()
        {
            ViewData["DeviceStatePushPort"]= AcsSystem.GlobalAPConfig.WebSocket.DataModel.DeviceStatePushPort;
            return View(APExternal.currLan + Folder + "SearchControl.cshtml");
        }
        /// <summary>
        /// 编辑面板-电梯
        /// </summary>
        /// <returns></returns>
        public ActionResult EditLiftControllerA()
        {
            LoadLan();
            return View(APExternal.currLan + Folder + "EditLiftControllerA.cshtml");
        }
        #endregion
        #region 门管理
        /// <summary>
        /// 门体制
        /// </summary>
        /// <returns></returns>
        public ActionResult DoorTZ()
        {
            return View(APExternal.currLan + Folder + "DoorTZ.cshtml");
        }
        /// <summary>
        /// 编辑门体制
        /// </summary>
        /// <returns></returns>
        public ActionResult EditDoorTZ()
        {
            return View(APExternal.currLan + Folder + "EditDoorTZ.cshtml");
        }
        /// <summary>
        ///  门的权限名单
        /// </summary>
        /// <returns></returns>
        public ActionResult DoorEmpList()
        {
            return View(APExternal.currLan + Folder + "DoorEmpList.cshtml");
        }

        #region 编辑门
        public ActionResult EditDoor()
        {
            int times = AcsSystem.GlobalAPConfig.StayTime.DataModel.times;
            // The view gets times multiplied by 1000, so a configured 5 becomes 5000.
            ViewData["times"] = times * 1000;
            int OnOff = AcsSystem.GlobalAPConfig.DoorSwitch.DataModel.OnOff;
            // Clamps the switch value: anything above 10, or exactly 0, becomes 10. For example 15
            // and 0 both give 10, while 7 stays 7; negative values pass through unchanged.
            if (OnOff > 10 || OnOff == 0)
            {
                OnOff = 10;
            }
            ViewData["OnOff"] = OnOff;
            return View(APExternal.currLan + Folder + "EditDoor.cshtml");
        }
        #endregion
        #endregion
        public ActionResult SelectController()
        {
            ViewData["DeviceStatePushPort"]= AcsSystem.GlobalAPConfig.WebSocket.DataModel.DeviceStatePushPort;
            return View(APExternal.currLan + Folder + "SelectController.cshtml");
        }
        public ActionResult SelectDoor()
        {
            return View(APExternal.currLan + Folder + "SelectDoor.cshtml");
        }
        public ActionResult ESDControllerSetUp()
        {
            LoadLan();
            return View(APExternal.currLan + APExternal.IsESD + Folder + "ESDControllerSetUp.cshtml");
        }
        #region 设备管理
        public string Hardware()
        {
            // Missing session entries become empty strings before being handed on.
            LoginUserID = APExternal.ToString(Session["UserID"], "");
            WebPower = APExternal.ToString(Session["WebPower"], "");
            // The request's method value names the operation; this controller instance, the
            // session values and the response go with it, and the action itself returns an empty
            // string.
            MethodInvoke.MInvoke(this, LoginUserID, WebPower, Request["method"], Response,true);
            return "";
        }
        /// <summary>
        /// 搜索A厂商面板
        /// </summary>
        public void SearchControl_A()
        {
            // Controllers found for vendor A are encoded as JSON and written unchanged.
            string json = APExternal.Encode(WebServer.DALHardware.GetControl_A());
            Response.Write(json);
        }
        /// <summary>
        /// 搜索B厂商面板
        /// </summary>
        public void SearchControl_B()
        {
            string json = APExternal.Encode(WebServer.DALHardware.GetControl_B());
            Response.Write(json);
        }
        public void SearchAllControl()
        {
            // Only starts the search; no result is written here.
            daHardware.StartSearch();
        }
        public void GetAllControl()
        {
        }
        /// <summary>
        /// 面板
        /// </summary>
        public void SearchControllers()
        {
            object pageSize = new object();
            // pageSize stays as the raw request value unless an export is asked for.
            pageSize = Request["pageSize"];
            string type = APExternal.ToString(Request["type"], "");
            // type 1 means Excel export, so the page size is raised to 5000 and one page holds the
            // rows to export.
            if (type == "1")
            {
                pageSize = 5000;
            }
            // The three trailing flags are true, false, false here; SearchOnlineControllers passes
            // true, true, true to the same method.
            var json = daHardware.SearchsPage(LoginUserID, Request["AreaSel"], Request["key"], Request["pageIndex"], pageSize, Request["sortField"], Request["sortOrder"],true, false, false);
            if (type == "1")
            {
                string Excel = Request["Excel"];
                // The export parses the search JSON back into a table and uses its data array as
                // the rows, with the Excel request value passed to the exporter.
                var dt = APExternal.ToHashtable(json);
                ArrayList list = (ArrayList)dt["data"];
                var exportExcel = new AcsBS.BLL.BLLImportExcel.ControllerListExportExcel();
                exportExcel.ExportExcel(Response, list, Excel);
            }
            else
            {
                Response.Write(json);
            }
        }
        public void SearchControllers2()
        {
            object pageSize = new object();
            // With a type value (export) the page size is "0"; without one, the request's pageSize
            // is used.
            pageSize = "0";
            if(string.IsNullOrEmpty( Request["type"]))
            {
                pageSize = Request["pageSize"];
            }
            Hashtable ht = daHardware.SearchsDT(LoginUserID, Request["AreaSel"], Request["key"], Request["pageIndex"], pageSize, Request["sortField"], Request["sortOrder"],true, false, false);
            if (string.IsNullOrEmpty(Request["type"]))
            {
                DataTable dt =  ht["data"] as DataTable;
                // The layui table page is built from the data table plus the pageIndex, limit and
                // total request values, each converted with DataHandle.ToInt.
                Response.Write(layui.SetBaseTableListPage(dt, DataHandle.ToInt(Request["pageIndex"]), DataHandle.ToInt(Request["limit"]), DataHandle.ToInt(Request["total"])));
            }
            else
            {
                string columns = Request["columns"];
                string Excel = Request["Excel"];
                // The columns value is parsed into the header list, so the exported columns follow
                // what the page sent.
                ArrayList staticHeaders = APExternal.ToArrayList(columns);
                Hashtable rHt = ht;
                ArrayList list = APExternal.DataTableToListHashtable2(rHt["data"] as DataTable);
                new DaReport().ExportExcel(Response, staticHeaders, list, Excel);
            }
        }
        /// <summary>
        /// 获取控制器的门
        /// </summary>
        public void GetDoorList()
        {
            Response.Write(daHardware.GetDoorList(Request["id"]));
        }
        /// <summary>
        /// 保存面板
        /// </summary>
        public void SaveController()
        {
            string msg = daHardware.SaveHardware(Request["data"]);
            Response.Write(msg);
            // The message is written first; then five memory tables are reloaded in turn, covering
            // controllers, doors, door times and access items.
            WebServer.MemoryTBHandle.vControl.QueryData();
            WebServer.MemoryTBHandle.allControl.QueryData();
            WebServer.MemoryTBHandle.VDoor.QueryData();
            WebServer.MemoryTBHandle.TDoorTime.QueryData();
            WebServer.MemoryTBHandle.AccessItems.QueryData();
        }
        /// <summary>
        /// 保存AK/SK
        /// </summary>
        public void SaveTokenAKSK()
        {
            string msg = daHardware.SaveTokenAKSK(Request["data"]);
            Response.Write(msg);
        }
        /// <summary>
        /// 检查序列号是否存在
        /// </summary>
        /// <param name="serial"></param>
        /// <returns></returns>
        private bool CheckSerial(int id, string serial)
        {
            string result = daHardware.CheckSerial(id, serial);
            // An empty result returns false and leaves the response untouched; any other text is
            // written out and true is returned.
            if (result == "")
                return false;
            Response.Write(result);
            return true;
        }
        /// <summary>
        /// 读取面板管理
        /// </summary>
        public void GetController()
        {
            Response.Write(daHardware.GetController(Request["id"]));
        }
        /// <summary>
        /// 读取电梯面板管理
        /// </summary>
        public void GetLiftController()
        {
            // A missing id becomes an empty string before the lookup, and the result is encoded
            // with APJson.
            Response.Write(AcsSystem.APJson.Encode(WebServer.DALHardware.GetLiftController(APExternal.ToString(Request["id"], ""))));
        }
        /// <summary>
        /// 读取AK/SK
        /// </summary>
        public void GetTokenAKSK()
        {
            Response.Write(daHardware.GetTokenAKSK(Request["id"]));
        }
        /// <summary>
        /// 删除控制器
        /// </summary>
        public void RemoveController()
        {
            // Writes nothing back; the controller is picked by its Serial value.
            daHardware.RemoveController(Request["Serial"]);
        }
        /// <summary>
        /// 更新面板状态
        /// </summary>
        public void UpdateControllerA()
        {
            daHardware.UpdateControllerA(Request["data"]);
            // Reloads both controller tables after the update, allControl before vControl.
            WebServer.MemoryTBHandle.allControl.QueryData();
            WebServer.MemoryTBHandle.vControl.QueryData();
        }
        /// <summary>
        /// 获取门体制
        /// </summary>
        public void GetDoorTZ()
        {
            // The door time setting is looked up by id, cid and did together.
            Response.Write(daHardware.GetDoorTZ(Request["id"],Request["cid"], Request["did"]));
        }

        /// <summary>
        /// 获取门体制列表
        /// </summary>
        public void GetDoorTZList()
        {
            string json = daHardware.GetDoorTZList(Request["id"], Request["cid"]);
            Response.Write(json);
        }
        /// <summary>
        /// 设置门体制
        /// </summary>
        public void SaveDoorTZ()
        {
            daHardware.SaveDoorTZ(Request["data"], Request["id"],Request["cid"], Request["did"]);
            // Only the door time table is reloaded after saving.
            WebServer.MemoryTBHandle.TDoorTime.QueryData();
        }
        /// <summary>
        /// 获取门
        /// </summary>
        public void GetDoor()
        {
            Response.Write(daHardware.GetDoor(Request["data"]));
        }
        public void GetAllDoorList()
        {
            // Calls the same GetDoorList as GetDoorList(), but reads the key from the data value
            // instead of id.
            Response.Write(daHardware.GetDoorList(Request["data"]));
        }
        /// <summary>
        /// 获取电梯的门
        /// </summary>
        public void GetAllLiftDoorList()
        {
            Response.Write(daHardware.GetLiftDoorList(Request["data"]));
        }
        /// <summary>
        /// 保存门
        /// </summary>
        public void SaveDoor()
        {
            daHardware.SaveDoor(Request["id"],Request["data"], Request["idoor"]);
            // Only VDoor is reloaded after the door is saved.
            WebServer.MemoryTBHandle.VDoor.QueryData();
        }
        /// <summary>
        /// 搜索在线控制器
        /// </summary>
        public void SearchOnlineControllers()
        {
            // Same paging inputs as SearchControllers but with all three flags true, and there is
            // no export branch.
            string msg = daHardware.SearchsPage(LoginUserID, Request["AreaSel"], Request["key"], Request["pageIndex"], Request["pageSize"], Request["sortField"], Request["sortOrder"], true, true, true);
            Response.Write(msg);
        }
        /// <summary>
        /// 搜索门
        /// </summary>
        public void SearchDoors()
        {
            // The area argument is always empty here.
            string msg = daHardware.SearchDoors(LoginUserID, "", Request["key"], Request["pageIndex"], Request["pageSize"], Request["sortField"], Request["sortOrder"],true);
            Response.Write(msg);
        }
        /// <summary>
        /// 获取 ESD模式
        /// </summary>
        public void GetESDMode()
        {
            string msg = daHardware.GetESDMode();
            Response.Write(msg);
        }
        /// <summary>
        /// 获取控制器的 ESD设置值
        /// </summary>
        public void GetControESDSetValues()
        {
            string id = Request["id"];
            // Without an id nothing is written.
            if (string.IsNullOrEmpty(Request["id"]))
            {
                return;
            }
            Response.Write(daHardware.GetControESDSetValues(Request["id"]));
        }
        /// <summary>
        /// 对控制器的信号进行 ESD设置
        /// </summary>
        public void ControESDSetValues()
        {
            string id = Request["id"];
            string Data= Request["Data"];

            // Both id and Data are required; if either is missing the call returns without
            // touching any controller.
            if (string.IsNullOrEmpty(id) || string.IsNullOrEmpty(Data))
            {
                return;
            }
            daHardware.ControESDSetValues(id, Data);
        }
        public void SendAllControlStatus()
        {
            daHardware.SendAllControlStatus();
        }
        public void GetAllControlList()
        {
            // Serves the in-memory vControl list rather than querying DaHardware.
            Response.Write(AcsSystem.APJson.ModelToJson(WebServer.MemoryTBHandle.vControl.QueryAllControlList()));
        }
        #endregion

        #region 用集群的方式添加控制器
        /// <summary>
        /// 额外的添加方式(集群WCF)
        /// </summary>
        public void AddControlByChinaCollect()
        {
            string data = Request["data"];
            if (!string.IsNullOrEmpty(data))
            {
                // After the add, 1 is written and the CollectControl memory table is reloaded; an
                // empty data value writes nothing at all.
                WebServer.DALHardware.AddControlByChinaCollect(data);
                Response.Write(1);
                WebServer.MemoryTBHandle.CollectControl.QueryData();    // 加载至内存表，提高搜索效率
            }
        }

        /// <summary>
        /// 额外的搜索集群的方式添加控制器
        /// </summary>
        public void SearchCollectControl()
        {
            ArrayList list = WebServer.DALHardware.QueryALLCollectControl();
            Response.Write(APExternal.Encode(list));
        }

        /// <summary>
        /// 额外的删除集群的方式添加控制器
        /// </summary>
        public void DeleteCollectControl()
        {
            string id = Request["id"];
            if (!string.IsNullOrEmpty(id))
            {
                // Writes 1 and reloads CollectControl on success, 0 on failure, and nothing when
                // id is empty.
                bool isok = WebServer.DALHardware.DeleteCollectControl(id);
                if (isok)
                {
                    Response.Write(1);
                    WebServer.MemoryTBHandle.CollectControl.QueryData();//加载至内存表，提高搜索效率
                }
                else
                {
                    Response.Write(0);
                }
            }
        }
        #endregion

        #region 门的权限名单
        /// <summary>
        /// 获取门的权限名单
        /// </summary>
        public void QueryDoorEmpList()
        {
            // DoorID and otype fall back to 0 when missing or not numbers.
            int DoorID = APExternal.ToInt(Request["DoorID"], 0);
            int otype = APExternal.ToInt(Request["otype"],0);
            string key = APExternal.ToString(Request["key"],"");
            DataTable table = new WebServer.BLL.BLLDoorEmp().QueryDoorEmpList(DoorID, key);
            // otype 1 exports to Excel; any other value writes the table as JSON.
            if (otype == 1)
            { //导出Excel
                ArrayList list = APExternal.DataTableToListHashtable2(table);
                ArrayList tableHeaders = GetQueryDoorEmpListTableHeader();
                // The file name is the list title from classLan, a dash, and the current time
                // formatted as yyyyMMddHHmmss.
                new DaReport().ExportExcel(Response, tableHeaders, list, classLan.GetValue("EmployeeList", "权限名单") + "-" + DateTime.Now.ToString("yyyyMMddHHmmss"));
            }
            else
            {
                Response.Write(APExternal.Encode(table));
            }
        }

        /// <summary>
        /// 权限名单的Excel表头
        /// </summary>
        /// <returns></returns>
        private ArrayList GetQueryDoorEmpListTableHeader()
        {
            // Five columns in fixed order: code, name, phone, department, card number. Each pairs
            // a label from classLan, with the Chinese text passed as the default, and the data
            // field name.
            ArrayList tableHeaders = new ArrayList();
            tableHeaders.Add(APExternal.GetHeader(classLan.GetValue("EmployeeCode", "编号"), "EmployeeCode", ""));
            tableHeaders.Add(APExternal.GetHeader(classLan.GetValue("EmployeeName", "名称"), "EmployeeName", ""));
            tableHeaders.Add(APExternal.GetHeader(classLan.GetValue("Phone", "电话"), "Phone", ""));
            tableHeaders.Add(APExternal.GetHeader(classLan.GetValue("DeptName", "部门"), "DeptName", ""));
            tableHeaders.Add(APExternal.GetHeader(classLan.GetValue("CardNo", "卡号"), "CardNo", ""));
            return tableHeaders;
        }
        #endregion

        #region 设备状态信息采集分析设备管理

        /// <summary>
        /// 额外的添加 设备状态信息上传
        /// </summary>
        public void AddUploadDeviceStatusControl()
        {
            string data = Request["data"];
            if (!string.IsNullOrEmpty(data))
            {
                WebServer.DALHardware.AddUploadDeviceStatusControl(data);
                Response.Write(1);
                // Reloads the same CollectControl table as the cluster add path above.
                WebServer.MemoryTBHandle.CollectControl.QueryData();    // 加载至内存表，提高搜索效率
            }
        }

        /// <summary>
        /// 额外的搜索 设备状态信息上传
        /// </summary>
        public void SearchUploadDeviceStatusControl()
        {
            ArrayList list = WebServer.DALHardware.QueryALLUploadDeviceStatusControl();
            Response.Write(APExternal.Encode(list));
        }

        /// <summary>
        /// 额外的删除 设备状态信息上传
        /// </summary>
        public void DeleteUploadDeviceStatusControl()
        {
            string id = Request["id"];
            if (!string.IsNullOrEmpty(id))
            {
                // Writes 1 or 0 according to the delete result; no memory table is reloaded here.
                bool isok = WebServer.DALHardware.DeleteUploadDeviceStatusControl(id);
                if (isok)
                {
                    Response.Write(1);
                }
                else
                {
                    Response.Write(0);
                }
            }
        }


        #endregion


    }
}
