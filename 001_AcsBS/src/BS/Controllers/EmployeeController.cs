/*
 * Handles the employee pages and the AJAX calls behind them: searching, saving, bulk edits, QR
 * codes, fingerprints, palm veins, door time zones and Excel import. View actions build their
 * .cshtml path from language, ESD and customized-UI prefixes plus the Employee/ folder.
 * AjaxEmployee fills ac and ad from the session and passes the request's method name to
 * MethodInvoke.MInvoke, and the public void actions write their answers directly to Response.
 * Excel import spans several requests that share session state: PreViewImport fills the session
 * row cache, GetImportEmp pages it and stores pageIndex and pageSize, and ImportEmployee,
 * ImportEmployee2 or LogOffEmp then work on the cached rows until ClearCache empties them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using System.Data.OleDb;
using System.Web.UI.WebControls;
using System.Data.SqlTypes;
using System.Threading.Tasks;
using System.Web.Http;
using AcsSystem;
using AcsLanguage;
using AcsBS.BLL.BLLImportExcel;
using WebServer;
using WebServer.ExternalData;
using AcsBS.BLL;

namespace AcsBS.Controllers
{
    public class EmployeeController : BaseController
    {
        #region 视图

        public string Folder = "Employee/";
        #region 视图
        public ActionResult Employee()
        {
            this.LoadLan();
            this.ViewData["EmpInfoHide_PersonCode"] = GlobalAPConfig.EmpInfoHide.DataModel.PersonCode;
            this.ViewData["EmpInfoHide_CardNo"] = GlobalAPConfig.EmpInfoHide.DataModel.CardNo;
            this.ViewData["EmpInfoHide_QRCode"] = GlobalAPConfig.EmpInfoHide.DataModel.QRCode;
            this.ViewData["EmpInfoHide_Open"] = GlobalAPConfig.CardEventAccess.DataModel.Open;
            // The view receives the ESD flag as the text "true" or "false"; EditEmp and
            // EditEmpsPatch instead receive an inline style string.
            this.ViewData["IsGESD"] = GlobalAPConfig.HomeLoad.DataModel.IsGESD == "1" ? "true" : "false";
            // Path order matters: language prefix, then IsESD, then CustomizedUiPath, then the
            // folder. A German-style example: a prefix "en/" with empty IsESD and CustomizedUiPath
            // gives "en/Employee/Employee.cshtml".
            return View(APExternal.currLan + APExternal.IsESD + APExternal.CustomizedUiPath + Folder + "Employee.cshtml");
        }

        // 编辑人员
        public ActionResult EditEmp()
        {
            this.LoadLan();
            // An empty string leaves the ESD fields visible, while "display:none" hides them when
            // IsGESD is not "1".
            this.ViewData["IsGESD"] = GlobalAPConfig.HomeLoad.DataModel.IsGESD == "1" ? "" : "display:none";
            return View(APExternal.currLan + APExternal.IsESD + APExternal.CustomizedUiPath + Folder + "EditEmp.cshtml");
        }

        // 人员头像绑定
        public ActionResult EditEmpPhoto()
        {
            return View(APExternal.currLan + Folder + "EditEmpPhoto.cshtml");
        }

        // 人员授权绑定
        public ActionResult EditEmpsDept()
        {
            return View(APExternal.currLan + Folder + "EditEmpsDept.cshtml");
        }

        // 人员补卡权限
        public ActionResult EditEmpsPatch()
        {
            this.ViewData["IsGESD"] = GlobalAPConfig.HomeLoad.DataModel.IsGESD == "1" ? "" : "display:none";
            return View(APExternal.currLan + Folder + "EditEmpsPatch.cshtml");
        }
        // 微信绑定
        public ActionResult BindWeChat()
        {
            return View(APExternal.currLan + Folder + "BindWeChat.cshtml");
        }

        public ActionResult BindWeChat1()
        {
            return View(APExternal.currLan + Folder + "BindWeChat1.cshtml");
        }

        // 人员岗位绑定
        public ActionResult EditEmpsJob()
        {
            return View(APExternal.currLan + Folder + "EditEmpsJob.cshtml");
        }

        // 人员授权结束投期限
        public ActionResult EditEmpsEnddate()
        {
            return View(APExternal.currLan + Folder + "EditEmpsEnddate.cshtml");
        }

        // 人员授权起用锁定
        public ActionResult EditEmpsEnable()
        {
            return View(APExternal.currLan + Folder + "EditEmpsEnable.cshtml");
        }

        // 人员设置胁迫密码/辅卡
        public ActionResult EditEmpsTimes()
        {
            return View(APExternal.currLan + Folder + "EditEmpsTimes.cshtml");
        }

        // 人员管理-辅卡
        public ActionResult EditEmpCards()
        {
            return View(APExternal.currLan + Folder + "EditEmpCards.cshtml");
        }

        // 管理控制器
        public ActionResult SelectAcs()
        {
            return View(APExternal.currLan + Folder + "SelectAcs.cshtml");
        }

        // 显示人员事件
        public ActionResult ShowEmpEvents()
        {
            return View(APExternal.currLan + Folder + "ShowEmpEvents.cshtml");
        }

        // 生成人员二维码
        public ActionResult EmpQRCode()
        {
            return View(APExternal.currLan + Folder + "EmpQRCode.cshtml");
        }

        //批量修改ESD验证模式
        public ActionResult EditEmpsESDMode()
        {
            this.LoadLan();
            return View(APExternal.currLan + APExternal.IsESD + Folder + "EditEmpsESDMode.cshtml");
        }

        // 导入人员
        public ActionResult ImportEmp()
        {
            this.LoadLan();
            this.ViewData["DeviceStatePushPort"] = GlobalAPConfig.WebSocket.DataModel.DeviceStatePushPort;
            return View(APExternal.currLan + APExternal.IsESD + Folder + "ImportEmp.cshtml");
        }

        // 更新人员
        public ActionResult ImportEmp2()
        {
            this.LoadLan();
            this.ViewData["DeviceStatePushPort"] = GlobalAPConfig.WebSocket.DataModel.DeviceStatePushPort;
            return View(APExternal.currLan + APExternal.IsESD + Folder + "ImportEmp2.cshtml");
        }

        // 选择导入人员窗口
        public ActionResult SelectImp()
        {
            this.LoadLan();
            return View(APExternal.currLan + APExternal.IsESD + Folder + "SelectImp.cshtml");
        }

        #region 指纹管理

        // 指纹录入
        public ActionResult InputFingerprint()
        {
            return View(APExternal.currLan + Folder + "InputFingerprint.cshtml");
        }

        #endregion

        #region 人员开门时区

        // 人员开门时区
        public ActionResult EmpAcsUp()
        {
            return View(APExternal.currLan + Folder + "EmpAcsUp.cshtml");
        }

        #endregion

        /// <summary>
        /// 打补卡选择人员
        /// </summary>
        /// <returns></returns>
        public ActionResult PatchSearchEmp()
        {
            this.LoadLan();
            return View(APExternal.currLan + APExternal.IsESD + Folder + "PatchSearchEmp.cshtml");
        }


        #endregion
        #endregion

        /// <summary>
        /// 手掌静脉录入
        /// </summary>
        /// <returns></returns>
        public ActionResult InputPalmVein()
        {
            this.LoadLan();
            return View(APExternal.currLan + Folder + "InputPalmVein.cshtml");
        }

        #region 定义变量和构造函数

        private DaEmployee daEmployee = new DaEmployee();
        /// <summary>
        /// Created on first access and stored in the session, so the imported rows persist between
        /// a user's AJAX requests. The assignment inside ?? both stores the new list and returns
        /// it, which means every caller gets the same list object.
        /// </summary>
        private ArrayList ImpCache { get { return (ArrayList)(Session["ImpCache"] ?? (Session["ImpCache"] = new ArrayList())); } }
        /// <summary>
        /// Maps spreadsheet header text to field names. It lives on the controller instance, so it
        /// is rebuilt by InitDictionary or InitDictionary2 on each upload before ToArrayList reads
        /// it.
        /// </summary>
        private Dictionary<string, string> ImpCol = new Dictionary<string, string>();
        /// <summary>
        /// Page position and page size of the import grid, kept in the session so that later import
        /// calls use the page last shown by GetImportEmp; both read as 0 when not yet set.
        /// </summary>
        private int index { get { return APExternal.ToInt(Session["ImpIndex"], 0); } set { Session["ImpIndex"] = value; } }
        private int size { get { return APExternal.ToInt(Session["ImpSize"], 0); } set { Session["ImpSize"] = value; } }

        #endregion

        #region 人员管理AJAX分发器

        public string AjaxEmployee()
        {
            // These session values are passed on to later data-layer calls as ac and ad. They must
            // be set here before MInvoke runs any of the actions below.
            ac = APExternal.ToString(Session["UserID"], "");
            ad = APExternal.ToString(Session["WebPower"], "");
            MethodInvoke.MInvoke(this, ac, ad, Request["method"], Response, true);
            return "";
        }

        #endregion

        #region 人员管理AJAX方法

        // 查询人员
        public void SearchEmps()
        {
            // type 0 returns JSON for the grid; any other value exports the result to Excel
            // instead of returning JSON.
            int type = APExternal.ToInt(Request["type"], 0);
            // Exports ask for up to 50000 rows in a single page, while the grid uses the requested
            // page size, defaulting to 10.
            int pageSize = (type == 1 ? 50000 : APExternal.ToInt(Request["pageSize"], 10));
            string IsEmpList = APExternal.ToString(Request["IsEmpList"], ""); //1时附带二维码图片
            
            string emps = daEmployee.SearchEmps(ac, Request["key"], Request["DeptList"], Request["pageIndex"], pageSize, Request["sortField"], Request["sortOrder"], Request["inside"], Request["OnlylogOff"], Request["patchEmpCode"], 0);
            if (type == 0)
            {
                // With IsEmpList "1", every row that has a non-empty QRCode gets a base64QRCode
                // image added, and the result is re-encoded. Rows without a QRCode are left
                // unchanged.
                if (IsEmpList == "1")
                {
                    Hashtable ht = APExternal.ToHashtable(emps);
                    ArrayList data = (ArrayList)ht["data"];
                    foreach (Hashtable h in data)
                    {
                        string QRCode = APExternal.ToString(h["QRCode"], "");
                        if (QRCode != "")
                        {
                            h["base64QRCode"] = TQRCode.GetQRcode(QRCode);
                        }
                    }
                    emps = APExternal.Encode(ht);
                }
                Response.Write(emps);
            }
            else
            {
                // A non-empty ExportType writes the rows through
                // ImportEmpExcelHandle.ImportEmpModel; otherwise EmployeeListExportExcel builds
                // the file, with the Excel request value passed along.
                if (!string.IsNullOrEmpty(Request["ExportType"]))
                {
                    Hashtable ht = APExternal.ToHashtable(emps);
                    ArrayList data = (ArrayList)ht["data"];
                    new ImportEmpExcelHandle().ImportEmpModel(Response,data);
                }
                else
                {
                    string Excel = Request["Excel"];
                    Hashtable ht = APExternal.ToHashtable(emps);
                    ArrayList data = (ArrayList)ht["data"];
                    new EmployeeListExportExcel().ExportExcel(Response, data, Excel);
                }
                
            }
        }

        public void SearchEmpSm()
        {
            Response.Write(daEmployee.SearchEmpSm(ac, Request["key"], Request["DeptList"], Request["pageIndex"], Request["pageSize"], Request["sortField"], Request["sortOrder"]));
        }

        // 根据ID获取人员资料
        public void GetEmp()
        {
            Response.Write(daEmployee.GetEmp(Request["id"]));
        }
        //获取微信人员资料
        public void GetWeChatEmp()
        {
            string mapEmpTable=daEmployee.GetWeChatEmp(ac,Request["key"], Request["pageIndex"], Request["pageSize"], Request["sortField"], Request["sortOrder"]);
            Response.Write(mapEmpTable);
        }
        //绑定用户id
        public void BindWeChatID()
        {
            Response.Write(daEmployee.BindWechatID(Request["emp"],Request["WechatEmp"]));
        }
        //读取绑定的微信用户
        public void GetBindEmp()
        {
            DataTable dt=DALEmployee.GetBindEmp(Request["empid"]);           
            Response.Write(APSystem.Encode(dt));
        }

        public void UntiedWechat()
        {
            DALEmployee.UntiedWechat(Request["emp"], Request["WechatEmp"]);
        }

        public bool AccessChange()
        {
            // Runs the "AccessChange" method through the same dispatcher using the session values,
            // and returns its result. SaveEmps and SaveEmpsByAdd use this result to decide whether
            // to continue.
            return MethodInvoke.MInvoke(this, ac, ad, "AccessChange", Response, false);
        }
        
        // 保存人员资料/新增
        public void SaveEmps()
        {
            // 加密锁验证
            if(AcsSystem.GlobalAPConfig.Login.DataModel.IsDog=="1")
            {
                // When the dongle check fails, the response is {error:-1, message} with a
                // localized text, and nothing is saved.
                if (!WebServer.FaceCallBack.Dog.GetDogIsLoginVerification())
                {
                    Hashtable ht = new Hashtable();
                    ht["error"] = -1;
                    ht["message"] =ChangeLang.GetBackstageString("Home_GetLogin_Value1", "Backstage","");
                    Response.Write(APSystem.Encode(ht));
                    return;
                }
            }
            // data must be a JSON array whose first element is the employee being saved. The
            // session's UserName is written into that element before it is handed to the data
            // layer.
            ArrayList ary = (ArrayList)APSystem.Decode(Request["data"].ToString());
            Hashtable value = (Hashtable)ary[0];
            value["UserName"] = APExternal.ToString(Session["UserName"], "");
            try
            {
                // A visitor record is dropped with an empty response when
                // VisitorController.permission is false.
                if (APExternal.ToString(value["isVisitor"], "") == "1" && !VisitorController.permission)
                    return;

                // If accids or ACCESSID is missing, ToString throws and the empty catch below
                // skips the access comparison, so the save still runs. For non-visitors whose two
                // access IDs differ, a false result from AccessChange stops the save.
                string AccessID1=value["accids"].ToString();
                string AccessID2 = value["ACCESSID"].ToString();
                if (AccessID1 != null && AccessID2 != null)
                {
                    if (APExternal.ToString(value["isVisitor"], "") != "1")
                    {
                        //授权权限如果不一致，修改授权权限
                        if (AccessID1 != AccessID2 && !AccessChange())
                        {
                          return;
                        }
                    }
                }
            }
            catch { }
            // After saving, the access cache and the real-time monitoring data are reloaded so
            // devices and monitors reflect the new employee.
            Response.Write(daEmployee.SaveEmps(ary, ad, ac, Response, Request["DoorTZ"]));
            MemoryTBHandle.AcsHandle.QueryData();
            RealTimeMonitoringData.AgainLoad(null);
        }
        
        public void SaveEmpsVisitor()
        {
            // Shares every step with SaveEmps, including the dongle and visitor checks.
            SaveEmps();
        }
        /// <summary>
        /// Same flow as SaveEmps, but without the dongle check, and without the AcsHandle reload
        /// afterwards.
        /// </summary>
        public void SaveEmpsByAdd()
        {
            ArrayList ary = (ArrayList)APSystem.Decode(Request["data"].ToString());
            Hashtable value = (Hashtable)ary[0];
            value["UserName"] = APExternal.ToString(Session["UserName"], "");
            try
            {
                if (APExternal.ToString(value["isVisitor"], "") == "1" && !VisitorController.permission)
                    return;

                string AccessID1 = value["accids"].ToString();
                string AccessID2 = value["ACCESSID"].ToString();
                if (AccessID1 != null && AccessID2 != null)
                {
                    if (APExternal.ToString(value["isVisitor"], "") != "1")
                    {
                        //授权权限如果不一致，修改授权权限
                        if (AccessID1 != AccessID2 && !AccessChange())
                        {
                            return;
                        }
                    }
                }
            }
            catch { }
            Response.Write(daEmployee.SaveEmps(ary, ad, ac, Response, Request["DoorTZ"]));
            RealTimeMonitoringData.AgainLoad(null);
        }

        //单个删除人员
        public void RemoveEmp()
        {
            daEmployee.RemoveEmp(Request["id"]);
        }

        //单个删除人员
        public void RemoveEmpVisitor()
        {
            // Deletion happens only when ac equals "1"; for any other value the response is 3 and
            // nothing is removed.
            if (ac == "1")
            {
                daEmployee.RemoveEmp(Request["id"]);
            }
            else
            {
                Response.Write(3);
            }
        }

        // 人员禁用并加入黑名单
        public void AddBlackList()
        {
            daEmployee.AddBlackList(Request["id"],ac);
        }
        
        public void AddBlackListVisitor()
        {
            daEmployee.AddBlackList(Request["id"], ac);
        }
        
        // 黑名单列表人员解除黑名单
        public void RemoveBlcklist()
        {
            DaBlcklist daBlcklist = new DaBlcklist();
            daBlcklist.RemoveBlcklist(Request["id"]);
        }

        // 保存人员照片
        public void SaveEmployeePhotoA()
        {
            Response.Write(daEmployee.SaveEmployeePhoto(Request["data"], Request["id"], Request.PhysicalApplicationPath));
        }

        // 批量设置人员授权
        public void EditEmpsDeptMethod()
        {
            // Bulk edits pass the session value ac with the target ID and the JSON list of
            // employees. The monitoring data is reloaded so the new assignment takes effect
            // without a restart.
            daEmployee.EditEmpsDept(ac, Request["DeptID"], Request["data"]);
            RealTimeMonitoringData.AgainLoad(null);
        }

        // 批量设置人员岗位
        public void EditEmpsJobMethod()
        {
            daEmployee.EditEmpsJob(ac, Request["JobID"], Request["data"]);
            // The job table is reloaded before monitoring, so monitoring picks up the updated
            // jobs.
            WebServer.MemoryTBHandle.tJob.QueryData();
            RealTimeMonitoringData.AgainLoad(null);
        }
        // 批量设置人员打补卡权限
        public void EditAll()
        {
            // The employee view cache is reloaded before the returned list is written, so
            // follow-up searches see the new patch rights.
            string userlist= daEmployee.EditAll(ac, Request["data"], Request["DeptList"]);
            MemoryTBHandle.VEmployee.QueryDataImportEmployee();
            Response.Write(userlist);
        }
        // 批量设置人员有效期
        public void EditEmpsEndDateMethod()
        {
            daEmployee.EditEmpsEndDate(ac, Request["EndDate"], Request["data"]);
        }

        // 批量设置人员启用状态
        public void EditEmpsEnableMethod()
        {
            daEmployee.EditEmpsEnable(ac, Request["Enable"], Request["data"]);
        }

        // 批量设置人员次数
        public void EditEmpsTimesMethod()
        {
            daEmployee.EditEmpsTimes(ac, Request["MaxNum"], Request["data"]);
        }

        // 重置人员ID
        public void ResetEmpID()
        {
            daEmployee.ResetEmpID();
        }

        // 清零
        public void ClearEmpsTimes()
        {
            // The raw request data is logged before the counters are reset, leaving a record of
            // which employees were cleared.
            new BaseHandleLog("ClearEmpsTimes").SetLog(APExternal.ToString(Request["data"], ""));
            daEmployee.ClearEmpsTimes(ac, Request["data"]);
        }



        // 人员管理-辅卡
        public void EditEmpsCards()
        {
            // Reloads the employee view cache so the new secondary cards show up in later reads.
            daEmployee.SaveEmpsCards(Request["data"]);
            WebServer.MemoryTBHandle.VEmployee.QueryData();
        }
        //人员管理-开门时区
        public void SaveEmpAcs()
        {
            daEmployee.SaveEmpAcs(Request["data"]);
            WebServer.MemoryTBHandle.AcsHandle.QueryData();
        }

        // 生成人员二维码
        public void MakeQRCode()
        {
            // Worked example: for a GUID "3f2a9c1b-7d4e-...", c is "3", removing the dashes gives
            // "3f2a9c1b37d4e...", and the first 9 characters "3f2a9c1b3" are kept. The first dash
            // sits at index 8, so the ninth character always repeats the first one.
            string qrcode = System.Guid.NewGuid().ToString();
            string c = qrcode.Substring(0, 1);
            qrcode = qrcode.Replace("-", c);
            qrcode = qrcode.Substring(0, 9);
            Response.Write(qrcode);
        }
        //获取人员二维码
        public void GetEmpQRCode()
        {
            string id = Request["id"];
            // Requires both id and QRCode. A missing id ends the call with an empty response, but
            // only QRCode is used to draw the image.
            if (string.IsNullOrEmpty(id)) return;
            string mcode = Request["QRCode"];
            string qrcode=TQRCode.GetQRcode(mcode);
            Response.Write(qrcode);
        }
        //获取二维码图片
        public void GetQRCode()
        {
            string mcode = Request["QRCode"];
            if (string.IsNullOrEmpty(mcode)) return;
            string qrcode = TQRCode.GetQRcode(mcode);
            Response.Write(qrcode);
        }

        /// <summary>
        /// 批量设置人员连通性ESD验证模式
        /// </summary>
        public void BatchEditEmpsESDMode()
        {
            daEmployee.BatchEditEmpsESDMode(Request["ESDMode"], Request["data"]);
        }

        // 导入人员
        public void ImportEmployee()
        {
            // Every row's Result is cleared before the run, so it shows only this import's
            // outcome. impData refers to the same session list, and index and size come from the
            // last GetImportEmp call.
            try
            {
                for (int i = 0; i < ImpCache.Count; i++)
                {
                    Hashtable Hash = (Hashtable)ImpCache[i];
                    Hash["Result"] = "";
                    ImpCache[i] = Hash;
                }
                ArrayList impData = ImpCache;
                daEmployee.ImportEmployee(ref impData, index, size);
                RealTimeMonitoringData.AgainLoad(null);
                WebServer.MemoryTBHandle.AcsHandle.QueryData();
            }
            catch (Exception ex)
            {
                WebServer.WebSocketLog.SetLog("导入人员：" + ex.Message);
            }
        }
        // 更新人员
        public void ImportEmployee2()
        {
            // Runs the import on a background task and returns at once, before the import
            // finishes. The try covers only the setup; exceptions thrown inside the task are not
            // caught here.
            try
            {
                for (int i = 0; i < ImpCache.Count; i++)
                {
                    Hashtable Hash = (Hashtable)ImpCache[i];
                    Hash["Result"] = "";
                    ImpCache[i] = Hash;
                }
                string IsCover= Request["IsCover"];
                string otype= APExternal.ToString(Request["otype"],"0");//0导入、1添加门禁、2删除门禁
                int intCover = APExternal.ToBooleanValueInt(IsCover);
                int IsVisitor = APExternal.ToBooleanValueInt(Request["IsVisitor"]);
                // The list is copied because the task runs after the request ends and cannot reach
                // the session. The copy is shallow, so it shares the row Hashtables with the
                // cache.
                ArrayList impData = new ArrayList(ImpCache);
                Task.Factory.StartNew(() =>
                {
                    // An otype other than "0", "1" or "2" imports nothing, but the caches below
                    // are still reloaded.
                    switch (otype)
                    {
                        case "0":
                            BLLEmployee.ImportEmployee(impData, intCover, IsVisitor);//导入人员
                            break;
                        case "1":
                            BLLEmployee.ImportEmployeeAddAcs(impData);//导入人员，添加门禁
                            break;
                        case "2":
                            BLLEmployee.ImportEmployeeDeleteAcs(impData);//导入人员，删除门禁
                            break;
                    }
                    MemoryTBHandle.VEmployee.QueryDataImportEmployee();
                    RealTimeMonitoringData.AgainLoad(null);
                    WebServer.MemoryTBHandle.AcsHandle.QueryData();
                });
            }
            catch (Exception ex)
            {
                WebServer.WebSocketLog.SetLog("导入人员：" + ex.Message);
            }

        }
        /// <summary>
        /// 清空导入缓存
        /// </summary>
        public void ClearCache()
        {
            // Empties the shared session list in place, so every later import call sees no rows
            // until a new upload is made.
            ImpCache.Clear();
        }

        // 导入人员设置离职
        public void LogOffEmp()
        {
            // Like ImportEmployee, clears each row's Result and passes the current page index and
            // size. Unlike ImportEmployee, it reloads no caches afterwards.
            for (int i = 0; i < ImpCache.Count; i++)
            {
                Hashtable Hash = (Hashtable)ImpCache[i];
                Hash["Result"] = "";
                ImpCache[i] = Hash;
            }
            ArrayList impData = ImpCache;
            daEmployee.LogOffEmp(ref impData, index, size);
        }

        // 读取Excel
        public void PreViewImport()
        {
            // Any failure during upload or parsing is reported as an empty response.
            // ExcleToDataTable's ret message is not sent back to the client.
            try
            {
                GetExcleToDataTable();
            }
            catch (Exception)
            {
                Response.Write("");
            }
        }
        // 分页输出
        public void GetImportEmp()
        {
            ArrayList arrayList = new ArrayList();
            // The requested pageSize and pageIndex are stored in the session first, so later
            // import calls work on this same page.
            size = APExternal.ToInt(Request["pageSize"], 0);
            index = APExternal.ToInt(Request["pageIndex"], 0);
            // A page size of 0 or less returns the whole cache. total always counts every cached
            // row, whatever the page size.
            if (size <= 0)
            {
                arrayList = ImpCache; 
            }
            else
            {
                arrayList = APSystem.GetSelectAryObj(ImpCache, string.Empty, index, size);
            }
            Hashtable H = new Hashtable();
            H["createtime"] = DateTime.Now;
            H["data"] = arrayList;
            H["total"] = ImpCache.Count;
            var s = APExternal.Encode(H); 
            Response.Write(s);
        }

        private void GetExcleToDataTable()
        {
            try
            {
                // Only the first uploaded file is used.
                if (Request.Files.Count > 0)
                {
                    var res =  Request.Files;
                    if (res == null)
                    {
                        return;
                    }
                    string ret = string.Empty;
                    //调用上传文件方法
                    HttpFileCollection files = System.Web.HttpContext.Current.Request.Files;
                    ExcleToDataTable(files, ref ret);
                }
            }
            catch (Exception)
            {
            }
        }

        public void ExcleToDataTable(HttpFileCollection files, ref string ret)
        {
            DataTable ResultTable = new DataTable();
            HttpPostedFile file = files[0];
            // A missing or zero-length file stops the upload, with the message left in ret.
            if (file == null || file.ContentLength <= 0)
            {
                ret = "文件不能为空";
                return;
            }
            // The header dictionary follows the configured language: "en-US" uses English headers,
            // and any other value uses Chinese headers.
            if (AcsSystem.GlobalAPConfig.Lan.DataModel.Lan == "en-US")
            {
                InitDictionary2();
            }
            else
            {
                InitDictionary();
            }
            string fileName = Path.GetFileName(file.FileName);//获取上传文件名
            int fileSize = file.ContentLength;//获取上传文件大小
            string _fileExtension = Path.GetExtension(fileName); //获取扩展名
            string _fileFullname = Path.GetFileNameWithoutExtension(fileName); //获取文件名
            // The limit is 10240000 bytes. A file of exactly that size or larger is rejected.
            int maxsizeEliminate = 10240000;
            string _fileExtenArr = ".xls,.xlsx";//可以上传的文件类型            
            string uploadFileName = "EmployeeModel" + _fileExtension;

            // This is a substring test against ".xls,.xlsx". ".xls" and ".xlsx" both match.
            if (!_fileExtenArr.Contains(_fileExtension))
            {
                ret = "文件类型不对，只能导入xls和xlsx格式的文件";
                return;
            }
            if (fileSize >= maxsizeEliminate)
            {
                ret = "上传文件超过10M，不能上传";
                return;
            }
            string path = AppDomain.CurrentDomain.BaseDirectory;
            // Every upload is saved under the same name in the application base directory,
            // overwriting the previous file with that extension.
            string pathFilepath = Path.Combine(path, uploadFileName);
            file.SaveAs(pathFilepath);
            ToArrayList(ImportEmpExcelHandle.ReadFirstSheet(pathFilepath)); // OleDb ACE is Windows-only: ExcelDataReader

        }
        /// <summary>
        /// 英语初始化
        /// </summary>
        private void InitDictionary2()
        {
            // English header-to-field map. A header that is not listed here makes ToArrayList
            // throw.
            if (ImpCol.Count > 0)
                ImpCol.Clear();
            ImpCol.Add("Number", "EmployeeCode");
            ImpCol.Add("Name", "EmployeeName");
            ImpCol.Add("PhotoName", "PhotoName");
            ImpCol.Add("Gender", "Sex");
            ImpCol.Add("Card number", "CardNo");
            ImpCol.Add("QR Code", "QRCode");
            ImpCol.Add("Authority", "AccessName");
            ImpCol.Add("Status", "EmpEnable");
            ImpCol.Add("Validity period", "EndDate");
            ImpCol.Add("Max times", "MaxCardTimes");
            ImpCol.Add("CardTimesNow", "CardTimesNow");
            ImpCol.Add("First level Department", "DeptName1");
            ImpCol.Add("Two level Department", "DeptName2");
            ImpCol.Add("Three level Department", "DeptName3");
            ImpCol.Add("Job", "JobName");
            ImpCol.Add("Phone", "Phone");
            ImpCol.Add("Person code", "PersonCode");
            ImpCol.Add("Address", "Home");
            ImpCol.Add("Birthday", "Birthday");
            ImpCol.Add("ESD mode", "ESDName");
            // An empty header maps to Result, but ToArrayList overwrites Result afterwards anyway.
            ImpCol.Add("", "Result");
            ImpCol.Add("imgUrl", "imgUrl");
        }
        /// <summary>
        /// 中文初始化
        /// </summary>
        private void InitDictionary()
        {
            // Chinese header-to-field map, holding the same field names as InitDictionary2.
            if(ImpCol.Count>0)
            ImpCol.Clear();
            ImpCol.Add("工号", "EmployeeCode");
            ImpCol.Add("姓名", "EmployeeName");
            ImpCol.Add("照片", "PhotoName");
            ImpCol.Add("性别", "Sex");
            ImpCol.Add("卡号", "CardNo");
            ImpCol.Add("二维码", "QRCode");
            ImpCol.Add("权限", "AccessName");
            ImpCol.Add("状态", "EmpEnable");
            ImpCol.Add("有效期", "EndDate");
            ImpCol.Add("最大次数","MaxCardTimes");
            ImpCol.Add("已刷次数", "CardTimesNow");
            ImpCol.Add("一级部门", "DeptName1");
            ImpCol.Add("二级部门", "DeptName2");
            ImpCol.Add("三级部门", "DeptName3");
            ImpCol.Add("职务", "JobName");
            ImpCol.Add("电话", "Phone");
            ImpCol.Add("证件", "PersonCode");
            ImpCol.Add("地址", "Home");
            ImpCol.Add("生日", "Birthday");
            ImpCol.Add("ESD模式", "ESDName");
            ImpCol.Add("", "Result");
            ImpCol.Add("照片路径", "imgUrl");
        }

        /// <summary>
        /// 读取Excel
        /// </summary>
        /// <param name="fileNamePath">文件路径</param>
        private void ReadExcelByOledb(string fileNamePath)
        {
            try
            {
                // HDR=Yes makes the first row the column names, and IMEX=1 reads mixed-type
                // columns as text.
                string connectionString = "Provider=Microsoft.Ace.OleDb.12.0;data source=" + fileNamePath + ";Extended Properties='Excel 12.0; HDR=Yes; IMEX=1'";
                OleDbConnection connection = new OleDbConnection(connectionString);
                connection.Open();
                DataTable schemaTable = connection.GetOleDbSchemaTable(OleDbSchemaGuid.Tables, new object[] { null, null, null, "TABLE" });
                string sheetName = string.Empty;
                // Only the first table in the schema is read. When there is none, the empty schema
                // table itself is passed on, which leaves the cache empty.
                if (schemaTable.Rows.Count > 0)
                {
                    sheetName = schemaTable.Rows[0]["TABLE_NAME"].ToString().Trim();
                    string strSql = string.Format("SELECT * FROM [{0}]", sheetName);
                    schemaTable = new DataTable();
                    OleDbDataAdapter oleDbDataAdapter = new OleDbDataAdapter(strSql, connection);
                    oleDbDataAdapter.Fill(schemaTable);
                }
                connection.Close();
                ToArrayList(schemaTable);
            }
            catch (Exception ex)
            {
                WebServer.WebSocketLog.SetLog("Oledb方式读取EXCEL:" + ex.Message);
            }
        }


        /// <summary>
        /// dataTable转换为ArrayList
        /// </summary>
        /// <param name="dt"></param>
        /// <returns></returns>
        private void ToArrayList(DataTable dt)
        {
            // The cache is replaced rather than appended to, so each upload discards rows from any
            // earlier upload.
            ImpCache.Clear();
            foreach (DataRow dr in dt.Rows)
            {
                Hashtable Hash = new Hashtable();
                foreach (DataColumn clu in dt.Columns)
                {
                    string v0 = clu.ColumnName.Trim();
                    // The trimmed header must be a key of ImpCol, otherwise the indexer throws.
                    // The status column is forced to 1, so every imported row is enabled whatever
                    // the sheet says.
                    if (ImpCol[v0] == "EmpEnable") dr[v0] = 1;
                    Hash.Add(ImpCol[v0], dr[v0].ToString().Trim());
                }
                // Result is reset after the copy, so a sheet column mapped to Result never carries
                // text into the cache.
                Hash["Result"] = "";
                ImpCache.Add(Hash);
            }
        }

        //下载智能EXCEL窗口
        public void GetDeptDonwloadEmpID()
        {
            // The department IDs are the values of the posted map, not its keys; they are put into
            // DeptWhere so membership can be checked by key.
            Hashtable QueryYbCard = APExternal.ToHashtable(Request["DeptList"]); //部门ID
            List<Hashtable> ResultData = new List<Hashtable>();

            if (QueryYbCard != null && QueryYbCard.Count > 0)
            {
                Hashtable DeptWhere = new Hashtable();
                foreach (DictionaryEntry item in QueryYbCard)
                {
                    DeptWhere[item.Value.ToString()] = 0;
                }
                List<Hashtable> VEmployee = MemoryTBHandle.VEmployee.GetAllData();
               
                // Filters the in-memory employee view. A missing Hashtable key yields null, so
                // only employees whose DeptID is one of the chosen departments are kept.
                List<Hashtable> ResultEmp = VEmployee.Where(t => DeptWhere[APExternal.ToString(t["DeptID"], "")] != null).ToList<Hashtable>();
                foreach (Hashtable dr in ResultEmp)
                {
                    Hashtable H = new Hashtable();
                    H["AcsID"] = APExternal.ToInt(dr["ACCESSID"], 0);
                    H["Name"] = APExternal.ToString(dr["EmployeeName"], "");
                    H["Code"] = APExternal.ToString(dr["EmployeeCode"], "");
                    H["EmpID"] = APExternal.ToInt(dr["id"], 0);
                    H["EmpID2"] = APExternal.ToString(dr["EmpID"], "");          
                    ResultData.Add(H);
                }
            }
            // With no departments posted, the response is an empty JSON array.
            Response.Write(APJson.Encode(ResultData));
        }

        #endregion

        #region 人员指纹相关

        /// <summary>
        /// 添加、修改人员指纹
        /// </summary>
        public void SetTFingerprint()
        {
            string json = APExternal.ToString(Request["data"], "");
            // An empty data value writes 0 and leaves the fingerprint cache untouched. Otherwise
            // the BLL result is written and the cache is reloaded.
            if (json == "")
            {
                Response.Write(0);
            }
            else
            {
                Response.Write(BLL.BLLTFingerprint.SetTFingerprint(json));
                WebServer.MemoryTBHandle.Fingerprint.QueryData();
            }
        }

        /// <summary>
        /// 删除人员指纹
        /// </summary>
        public void DeleteTFingerprint()
        {
            string json = APExternal.ToString(Request["data"], "");
            if (json == "")
            {
                Response.Write(0);
            }
            else
            {
                Response.Write(BLL.BLLTFingerprint.DeleteTFingerprint(json));
                WebServer.MemoryTBHandle.Fingerprint.QueryData();
            }
        }

        /// <summary>
        /// 删除人员头像
        /// </summary>
        public void DeletePhotoFile()
        {
            Response.Write(BLLEmployee.DeletePhotoFile(Request["empid"]));
        }

        #endregion

        #region 人员开门时区
        /// <summary>
        /// 查询所有门禁
        /// </summary>
        public void QueryAllAcs()
        {
            Response.Write(APExternal.Encode(BLL.BLLEmpAcsUp.QueryAllAcs(Request["key"])));
        }
        /// <summary>
        /// 查询所有开门时区
        /// </summary>
        public void QueryAllDoorTime()
        {
            Response.Write(APExternal.Encode(BLL.BLLEmpAcsUp.QueryAllDoorTime(Request["key"])));
        }
        /// <summary>
        /// 查询指定人员门禁
        /// </summary>
        public void QueryEmpAcs()
        {
            Response.Write(APExternal.Encode(BLL.BLLEmpAcsUp.QueryEmpAcs(Request["EmployeeID"])));
        }
        /// <summary>
        /// 保存人员开门时区
        /// </summary>
        public void SaveEmpAcsUp()
        {
            Response.Write(APExternal.Encode(BLL.BLLEmpAcsUp.SaveEmpAcsUp(Request["data"])));
        }
        #endregion


        #region 人员掌静脉相关

        /// <summary>
        /// 添加、修改人员掌静脉
        /// </summary>
        public void AddPalmVein()
        {
            // Writes 0 for empty data. Unlike the fingerprint actions, palm-vein changes trigger
            // no cache reload.
            string json = APExternal.ToString(Request["data"], "");
            if (json == "")
            {
                Response.Write(0);
            }
            else
                Response.Write(BLL.BLLPalmVein.AddPalmVein(json));
        }

        /// <summary>
        /// 删除人员掌静脉
        /// </summary>
        public void DaletePalmVein()
        {
            string json = APExternal.ToString(Request["data"], "");
            if (json == "")
            {
                Response.Write(0);
            }
            else
                Response.Write(BLL.BLLPalmVein.DaletePalmVein(json));
        }
        #endregion
    }
}
