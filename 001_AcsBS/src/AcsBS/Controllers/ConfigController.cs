/*
 * Serves the configuration screens of a web application and the AJAX calls behind them. View
 * actions return Razor views whose path is the current language prefix, then the Config/ folder,
 * then the file name. Data calls arrive through AjaxConfig, which stores the session's user ID and
 * power string on this instance and hands the request's method name to MethodInvoke.MInvoke.
 * Setters decode the request's data value into a Hashtable, adjust or default some keys, and pass
 * it to a GlobalAPConfig section's SetData; getters write the section's GetData encoded as a
 * string. Several setters also start, stop or reload runtime work once the new values are saved:
 * the TCP client, the timed reload, database backup, upload models, the Baidu face handler and
 * device-status upload.
 */
using AcsSystem;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.IO;
using System.Management;
using System.Web.Mvc;
using System.Text.RegularExpressions;
using AcsBS.BLL;
using WebServer;
using ExternalData = WebServer.ExternalData;
namespace AcsBS.Controllers
{
    /// <summary>
    /// Request validation is off for the whole controller, so encoded configuration values that
    /// contain markup characters reach these actions and are not rejected by ASP.NET first.
    /// </summary>
    [ValidateInput(false)]
    public class ConfigController : BaseController
    {
        /// <summary>
        /// Subfolder placed between the language prefix and each view file name. Config() therefore
        /// resolves to APExternal.currLan followed by "Config/Config.cshtml".
        /// </summary>
        public string Folder = "Config/";
        /// <summary>
        /// Empty until AjaxConfig copies the session's UserID into it. Methods run on this instance
        /// after that call, within the same request, can read it. An action requested directly runs
        /// on a fresh controller, so the field is still "" there.
        /// </summary>
        private string LoginUserID = "";
        /// <summary>
        /// Holds the session's WebPower value once AjaxConfig has run. It is passed to
        /// MethodInvoke.MInvoke together with LoginUserID.
        /// </summary>
        private string WebPower = "";

        #region 视图
        //功能配置菜单
        public ActionResult Config()
        {
            // Every view action builds its path the same way, so a view file must exist under the
            // language folder for each language that APExternal.currLan can hold.
            return View(APExternal.currLan + Folder + "Config.cshtml");
        }
        //系统视图配置
        public ActionResult ConfigView()
        {
            return View(APExternal.currLan + Folder + "ConfigView.cshtml");
        }
        //用户信息对话语配置
        public ActionResult ConfigCustomer()
        {
            return View(APExternal.currLan + Folder + "ConfigCustomer.cshtml");
        }
        //员工信息隐藏配置
        public ActionResult EmpInfoHide()
        {
            return View(APExternal.currLan + Folder + "EmpInfoHide.cshtml");
        }
        //通道配置主页
        public ActionResult Config1()
        {
            return View(APExternal.currLan + Folder + "Config1.cshtml");
        }
        //读卡器配置
        public ActionResult ConfigReader()
        {
            return View(APExternal.currLan + Folder + "ConfigReader.cshtml");
        }
        //停车场配置
        public ActionResult Config2()
        {
            return View(APExternal.currLan + Folder + "Config2.cshtml");
        }
        //卡格式配置
        public ActionResult Config4()
        {
            return View(APExternal.currLan + Folder + "Config4.cshtml");
        }
        //Web服务器配置
        public ActionResult Config3()
        {
            return View(APExternal.currLan + Folder + "Config3.cshtml");
        }
        //REST接口配置
        public ActionResult Config5()
        {
            // The push port is read from the live WebSocket configuration model on each request,
            // so the REST configuration page always shows the value currently held in memory.
            ViewData["DeviceStatePushPort"] = GlobalAPConfig.WebSocket.DataModel.DeviceStatePushPort;
            return View(APExternal.currLan + Folder + "Config5.cshtml");
        }
        public ActionResult config6()
        {
            return View(APExternal.currLan + Folder + "config6.cshtml");
        }
        //Modbus协议配置
        public ActionResult config7()
        {
            return View(APExternal.currLan + Folder + "config7.cshtml");
        }
        //UoM配置
        public ActionResult config8()
        {
            return View(APExternal.currLan + Folder + "config8.cshtml");
        }
        //配置调度事件
        public ActionResult editConfigDispatchEvent()
        {
            // LoadLan is called before the view is returned, so language data is prepared before
            // the page renders. Only a few of the views here do this.
            LoadLan();
            return View(APExternal.currLan + Folder + "editConfigDispatchEvent.cshtml");
        }
        //配置调度事件部门取怪设置界面
        public ActionResult ConfigDispEvent()
        {
            LoadLan();
            return View(APExternal.currLan + Folder + "ConfigDispEvent.cshtml");
        }
        //微信配置
        public ActionResult WXconfig()
        {
            return View(APExternal.currLan + Folder + "WXconfig.cshtml");
        }
        //uploadConfig
        public ActionResult ConfigUpload()
        {
            return View(APExternal.currLan + Folder + "ConfigUpload.cshtml");
        }

        #region web地址配置

        public ActionResult ConfigWebSiteLink()
        {
            return View(APExternal.currLan + Folder + "ConfigWebSiteLink.cshtml");
        }

        #endregion

        #region 上传网关配置
        //EditUploadConfig
        public ActionResult EditUploadConfig()
        {
            return View(APExternal.currLan + Folder + "EditUploadConfig.cshtml");
        }

        public ActionResult EditWebSiteLink()
        {
            return View(APExternal.currLan + Folder + "EditWebSiteLink.cshtml");
        }


        #endregion


        //配置调度事件人员取怪设置界面
        public ActionResult editConfigDispatchEmployee()
        {
            LoadLan();
            return View(APExternal.currLan + Folder + "editConfigDispatchEmployee.cshtml");
        }

        #region 扫码器模块接口配置
        public ActionResult ConfigInterface()
        {
            return View(APExternal.currLan + Folder + "ConfigInterface.cshtml");
        }

        public ActionResult EditInterfaceConfig()
        {
            return View(APExternal.currLan + Folder + "EditInterfaceConfig.cshtml");
        }
        #endregion

        #region 事件类型设置
        public ActionResult EventTypeUp()
        {
            return View(APExternal.currLan + Folder + "EventTypeUp.cshtml");
        }

        public ActionResult EditEventType()
        {
            return View(APExternal.currLan + Folder + "EditEventType.cshtml");
        }
        #endregion

        #region 停车场配置
        /// <summary>
        /// 停车场配置
        /// </summary>
        /// <returns></returns>
        public ActionResult PXConfig()
        {
            return View(APExternal.currLan + Folder + "PXConfig.cshtml");
        }
        #endregion

        #region 界面提示语配置
        /// <summary>
        /// 界面提示语配置
        /// </summary>
        /// <returns></returns>
        public ActionResult UIMessageConfig()
        {
            return View(APExternal.currLan + Folder + "UIMessageConfig.cshtml");
        }
        #endregion

        #region 界面Moudle 配置(定时刷新)
        //UIConfig
        public ActionResult UIConfig()
        {
            return View(APExternal.currLan + Folder + "UIConfig.cshtml");
        }
        #endregion

        #region 照片来源方式配置
        /// <summary>
        /// 照片来源方式配置
        /// </summary>
        /// <returns></returns>
        public ActionResult PhotoSourceType()
        {
            return View(APExternal.currLan + Folder + "PhotoSourceType.cshtml");
        }
        #endregion

        #region 邮箱配置
        /// <summary>
        /// 邮箱配置
        /// </summary>
        /// <returns></returns>
        public ActionResult EmailConfig()
        {
            return View(APExternal.currLan + Folder + "EmailConfig.cshtml");
        }
        #endregion

        #region 语音播报配置
        /// <summary>
        /// 语音播报配置
        /// </summary>
        /// <returns></returns>
        public ActionResult VoiceConfig()
        {
            return View(APExternal.currLan + Folder + "VoiceConfig.cshtml");
        }
        #endregion


        #region HTTP接口配置
        /// <summary>
        /// 基础接口配置
        /// </summary>
        /// <returns></returns>
        public ActionResult BaseInterfaceConfig()
        {
            return View(APExternal.currLan + Folder + "BaseInterfaceConfig.cshtml");
        }
        #endregion

        #region 体温配置
        /// <summary>
        /// 体温配置
        /// </summary>
        /// <returns></returns>
        public ActionResult TemperatureConfig()
        {
            return View(APExternal.currLan + Folder + "TemperatureConfig.cshtml");
        }
        #endregion

        #region 编码器配置
        public ActionResult ConfigEncoded()
        {
            return View(APExternal.currLan + Folder + "ConfigEncoded.cshtml");
        }
        #endregion

        #region AcsSystem配置
        /// <summary>
        /// AcsSystem基础配置
        /// </summary>
        /// <returns></returns>

        public ActionResult ACSBaseConfig()
        {
            return View(APExternal.currLan + Folder + "ACSBaseConfig.cshtml");
        }
        #endregion

        #region TCPAES加密服务配置
        /// <summary>
        /// TCPAES加密服务配置
        /// </summary>
        /// <returns></returns>

        public ActionResult TcpAcsConfig()
        {
            return View(APExternal.currLan + Folder + "TcpAcsConfig.cshtml");
        }
        #endregion

        #region  设备卡次数现场清零
        /// <summary>
        /// 设备卡次数现场清零
        /// </summary>
        /// <returns></returns>

        public ActionResult CardTimesNowClearConfig()
        {
            return View(APExternal.currLan + Folder + "CardTimesNowClearConfig.cshtml");
        }
        #endregion

        #region 百度AI配置
        public ActionResult BaiduAiConfig()
        {
            return View(APExternal.currLan + Folder + "BaiduAiConfig.cshtml");
        }
        #endregion

        #region 考勤扫码器模块筛选智能通道机
        public ActionResult FilterControllerConnectConfig()
        {
            return View(APExternal.currLan + Folder + "FilterControllerConnectConfig.cshtml");
        }
        #endregion

        #region 超员预警
        public ActionResult CustomizedAcsVerification2Config()
        {
            return View(APExternal.currLan + Folder + "CustomizedAcsVerification2Config.cshtml");
        }
        #endregion


        #region 上传设备状态
        public ActionResult UploadDeviceStatusConfig()
        {
            // Same pattern as the dispatch-event views: LoadLan runs first, then the
            // language-prefixed view is returned.
            LoadLan();
            return View(APExternal.currLan + Folder + "UploadDeviceStatusConfig.cshtml");
        }
        #endregion
        #endregion

        #region 通用上传AJAX请求
        public string AjaxConfig()
        {
            // Session values may be missing. APExternal.ToString is given "" as the fallback, so
            // both fields end up as strings and never null.
            LoginUserID = APExternal.ToString(Session["UserID"], "");
            WebPower = APExternal.ToString(Session["WebPower"], "");
            // The request's "method" parameter names the operation, and this controller instance
            // is passed along with the user ID and power string. A dispatched method writes its
            // own output to Response.
            MethodInvoke.MInvoke(this, LoginUserID, WebPower, Request["method"], Response, true);

            // Returns an empty string, so whatever the invoked method wrote to Response is the
            // whole reply body.
            return "";
        }
        public void SearchChinaControllerHttp()
        {
            // Searches for controllers through DaHardware with the current user ID. This action
            // and SearchChinaController differ only in the second argument they pass, "16" here
            // and "15" there.
            Response.Write(new DaHardware().SearchChinaController(LoginUserID, "16"));
        }

        public void SearchChinaController()
        {
            Response.Write(new DaHardware().SearchChinaController(LoginUserID, "15"));
        }

        public void GetconfigView()
        {
            // Encodes the view section's current data and writes it out; GetconfigCustomer below
            // does the same with the customer-info section.
            string data = GlobalAPConfig.View.GetData().Encode();
            Response.Write(data);
        }

        public void GetconfigCustomer()
        {
            string data = GlobalAPConfig.CustomerInfo.GetData().Encode();
            Response.Write(data);
        }
        // 获取机器识别码
        public void GetMechineCode()
        {
            // Writes the serial number of the physical disk the operating system runs from, or ""
            // when no disk matches.
            string no = GetSystemDiskNo();
            Response.Write(no);

        }

        /// <summary>
        /// Two WMI queries are joined here: one maps each physical drive's tag to its serial
        /// number, the other finds which hard disk holds the running OS. Tags and the OS name are
        /// lowercased before matching, so letter case in the WMI output does not matter.
        /// </summary>
        public static string GetSystemDiskNo()
        {
            ManagementClass physicalMedia = new ManagementClass("Win32_PhysicalMedia");
            ManagementObjectCollection phCol = physicalMedia.GetInstances();
            // Keys are lowercased tags such as "\\.\physicaldrive0" and values are trimmed serial
            // numbers. Dictionary.Add throws if two instances report the same tag.
            Dictionary<string, string> hdsn = new Dictionary<string, string>();
            foreach (ManagementObject mo in phCol)
            {
                // Tag is read with ToString without a null check, so an instance whose Tag is null
                // throws a NullReferenceException here.
                string tag = mo.Properties["Tag"].Value.ToString().ToLower().Trim();
                // A null SerialNumber becomes "", so such a drive is still added to the
                // dictionary, with an empty value.
                string serialNumber = (string)mo.Properties["SerialNumber"].Value ?? string.Empty;
                serialNumber = serialNumber.Trim();

                hdsn.Add(tag, serialNumber);
            }

            ManagementClass os = new ManagementClass("Win32_OperatingSystem");
            ManagementObjectCollection osCol = os.GetInstances();
            string currentSysRunDisk = string.Empty;
            foreach (ManagementObject mo in osCol)
            {
                // The OS Name property carries the boot device after a '|' separator, for example
                // "...|\device\harddisk0\partition2". The regex keeps "harddisk0". With several OS
                // instances, the last one wins.
                currentSysRunDisk = Regex.Match(mo.Properties["Name"].Value.ToString().ToLower(), @"harddisk\d+").Value;
            }
            // Takes the trailing digits of the disk name ("0" from "harddisk0") and keeps the
            // drives whose tag contains "physicaldrive0".
            var c = hdsn.Where(x => Regex.IsMatch(x.Key, @"physicaldrive" + Regex.Match(currentSysRunDisk, @"\d+$").Value));

            // Returns the first matching drive's serial number, or "" when no drive matched.
            return c.Any() ? c.ElementAt(0).Value : "";
        }


        //远程修改配置
        public void SetconfigCustomer()
        {
            // Decodes the posted data into a Hashtable and saves it to the customer-info section.
            // A reply is written only when SetData returns false ("0") or when an exception is
            // thrown (error JSON). A successful save sends an empty body.
            Hashtable hash = new Hashtable();
            Hashtable reqHash = new Hashtable();
            string str = "";
            string result = "";
            str = APExternal.ToString(Request["data"], "");
            reqHash = APExternal.ToHashtable(str);
            //修改字符串
            //序列化
            try
            {
                var b = GlobalAPConfig.CustomerInfo.SetData(reqHash);
                if (!b)
                {
                    result = "0";
                    Response.Clear();
                    Response.Write(result);
                }
            }
            catch (Exception ex)
            {
                // Same error shape that ExceptMsg produces: error -1, the exception message and
                // the stack trace. Response.Clear first discards any output already buffered for
                // this request.
                hash["error"] = -1;
                hash["message"] = ex.Message;
                hash["stackTrace"] = ex.StackTrace;

                result = APExternal.Encode(hash);
                Response.Clear();
                Response.Write(result);
            }

        }

        //远程修改配置
        public void SetconfigView()
        {
            // Saves the posted view settings and writes 1. If SetData throws, the buffer is
            // cleared and the error JSON is written instead, so the client gets either 1 or an
            // error object.
            Hashtable hash = new Hashtable();
            Hashtable reqHash = new Hashtable();
            string str = "";
            string result = "";
            str = APExternal.ToString(Request["data"], "");
            reqHash = APExternal.ToHashtable(str);
            //修改字符串
            //序列化
            try
            {
                #region 语言文本检测

                string SoftCaption = APExternal.ToString(reqHash["SoftCaption"], "");
                string Publisher = APExternal.ToString(reqHash["Publisher"], "");
                string StartForm = APExternal.ToString(reqHash["StartForm"], "");
                string HomePageText = APExternal.ToString(reqHash["HomePageText"], "");

                #endregion
                // Nothing checks SetData's return value here, so 1 is written whenever SetData
                // returns without throwing.
                GlobalAPConfig.View.SetData(reqHash);
                Response.Write(1);
            }
            catch (Exception ex)
            {
                hash["error"] = -1;
                hash["message"] = ex.Message;
                hash["stackTrace"] = ex.StackTrace;

                result = APExternal.Encode(hash);
                Response.Clear();
                Response.Write(result);
            }

        }


        //获取服务器配置
        public void GetServer()
        {
            // Writes the server section encoded, including the Server and Port values that
            // SetServer restarts the TCP client with.
            Response.Write(APExternal.Encode(GlobalAPConfig.Server.GetData()));
        }

        //获取服务器地址
        public void GetServerIPList()
        {
            Hashtable hash = new Hashtable();
            ArrayList list = new ArrayList();
            string result = "";
            // Returns IPv4 addresses only, as id/IP pairs, for the page to offer as server address
            // choices.
            list = GetIPList();
            result = APExternal.Encode(list);
            Response.Write(result);

        }

        private ArrayList GetIPList()
        {
            // Resolves this machine's own host name through DNS, so the list holds the addresses
            // DNS returns for it, not necessarily every network adapter.
            string hostName = Dns.GetHostName();
            ArrayList list = new ArrayList();

            IPAddress[] iPAddresss = Dns.GetHostEntry(hostName).AddressList;
            for (int i = 0; i < iPAddresss.Length; i++)
            {
                Hashtable hash = new Hashtable();
                IPAddress ip = iPAddresss[i];
                if (ip.AddressFamily == AddressFamily.InterNetwork)//筛选掉ipv6协议
                {
                    hash["id"] = i;
                    hash["IP"] = iPAddresss[i].ToString();
                    list.Add(hash);
                }
            }

            return list;
        }

        //远程修改配置
        public void SetServer()
        {
            // The order matters: the new settings are saved first, then the TCP client restarts
            // with the Server and Port from the same posted hash. A successful call writes
            // nothing; a failure writes the ExceptMsg JSON.
            Hashtable hash = new Hashtable();
            string server = "";
            string port = "";
            string str = APExternal.ToString(Request["data"], "");//修改字符串
            //序列化
            hash = APExternal.ToHashtable(str);
            try
            {
                GlobalAPConfig.Server.SetData(hash);
                server = APExternal.ToString(hash["Server"], "");
                port = APExternal.ToString(hash["Port"], "");
                // port.ToInt(0) is given 0 as the fallback for a missing or non-numeric Port, and
                // that value is what the restart receives.
                APTcpClient.RestartService(server, port.ToInt(0));
            }
            catch (Exception ex)
            {
                string result = ExceptMsg(ex);
                Response.Clear();
                Response.Write(result);
            }

        }
        //设置语音配置
        public void SetVoiceOpen()
        {
            // Saves the posted voice settings without writing any reply on success. SetVoiceConfig
            // below also writes the Voice section, but answers 1 or 0.
            Hashtable hash = new Hashtable();
            string str = APExternal.ToString(Request["data"], "");//修改字符串
            //序列化
            hash = APExternal.ToHashtable(str);
            try
            {
                GlobalAPConfig.Voice.SetData(hash);
            }
            catch (Exception ex)
            {
                string result = ExceptMsg(ex);
                Response.Clear();
                Response.Write(result);
            }
        }

        public void SetUIMessage()
        {
            // Saves the interface message texts and writes 1 on success, or the ExceptMsg JSON if
            // SetData throws. SetEmpHide follows the same pattern for the employee-info hiding
            // section.
            Hashtable hash = new Hashtable();
            string str = APExternal.ToString(Request["data"], "");//修改字符串
            //序列化
            hash = APExternal.ToHashtable(str);
            try
            {
                GlobalAPConfig.UIMessage.SetData(hash);
                Response.Write(1);
            }
            catch (Exception ex)
            {
                string result = ExceptMsg(ex);
                Response.Clear();
                Response.Write(result);
            }
        }

        public void SetEmpHide()
        {
            Hashtable hash = new Hashtable();
            string str = APExternal.ToString(Request["data"], "");//修改字符串
            //序列化
            hash = APExternal.ToHashtable(str);
            try
            {
                GlobalAPConfig.EmpInfoHide.SetData(hash);
                Response.Write(1);
            }
            catch (Exception ex)
            {
                string result = ExceptMsg(ex);
                Response.Clear();
                Response.Write(result);
            }
        }

        public void GetVoiceConfig()
        {
            Hashtable hash = GlobalAPConfig.Voice.GetData();
            Response.Write(hash.Encode());
        }

        public void SetVoiceConfig()
        {
            string str = APExternal.ToString(Request["data"], "");//修改字符串
            Hashtable hash = APExternal.ToHashtable(str);

            // SetData's boolean result is turned into 1 or 0, so the page always gets a numeric
            // answer.
            var b = GlobalAPConfig.Voice.SetData(hash) ? 1 : 0;

            Response.Write(b);
        }

        //调用重载界面函数
        public void SetReload()
        {
            // Writes 1 only when SetReload returns true. A false result leaves the body empty,
            // which the caller has to treat as failure.
            var b = WebServer.ExternalData.RealTimeMonitoringData.SetReload();
            if (b)
            {
                Response.Write(1);
            }
        }

        public void SetUI()
        {
            // Adjusts the posted UI settings and the live reload task before saving them. The
            // start check compares the posted value with the configuration still in memory, so it
            // must run before GetConfigUI.SetData overwrites that value.
            Hashtable hash = new Hashtable();
            string str = APExternal.ToString(Request["data"], "");//修改字符串
            //序列化
            hash = APExternal.ToHashtable(str);
            try
            {
                if (hash["TimingReload"] != null)
                {
                    string TimingReload = DataHandle.ToString(hash["TimingReload"], "");
                    string times = DataHandle.ToString(hash["times"], "");
                    // The reload task starts only on a change from 0 to "1". Posting "1" while the
                    // saved value is already 1 leaves the running task alone, so a second task is
                    // not started.
                    if (TimingReload == "1" && GlobalAPConfig.UI.DataModel.TimingReload == 0)
                    {
                        ExternalData.RealTimeMonitoringData.Relaod = true;
                        ExternalData.RealTimeMonitoringData.StartTaskReload(true);
                    }
                    else if (TimingReload == "0")
                    {
                        // Posting "0" clears the Relaod flag. The task is not stopped by a call
                        // here; it is left to act on the flag.
                        ExternalData.RealTimeMonitoringData.Relaod = false;
                    }




                }
                else
                {
                    // An absent TimingReload key means the option was not sent. It is stored as 0
                    // and the reload flag is cleared, so the saved configuration and the runtime
                    // flag agree.
                    hash["TimingReload"] = 0;
                    ExternalData.RealTimeMonitoringData.Relaod = false;
                }

                if (hash["times"] != null)
                {
                    string times = DataHandle.ToString(hash["times"], "");

                }
                else
                {
                    // When no time is posted, "23:59" is saved so the section always holds a time
                    // value.
                    hash["times"] = "23:59";
                }


                GlobalAPConfig.UI.SetData(hash);
                Response.Write(1);
            }
            catch (Exception ex)
            {
                string result = ExceptMsg(ex);
                Response.Clear();
                Response.Write(result);
            }
        }


        #region 备份数据库
        //立刻备份
        public void NowBacpup()
        {
            // Runs one backup right away and writes 1 only when it succeeds. On failure the body
            // stays empty.
            var b = ExternalData.BackupDBtask.OnceBackupDB();
            if (b)
            {
                Response.Write(1);
            }
        }
        public void SetBackupDB()
        {
            // Saves the backup schedule after filling in defaults for missing keys. The start/stop
            // decision reads the old OpenBackup value from memory, so it must come before
            // BackupDB.SetData.
            Hashtable hash = new Hashtable();
            string str = APExternal.ToString(Request["data"], "");//修改字符串
            //序列化
            hash = APExternal.ToHashtable(str);
            try
            {

                if (DataHandle.ToString(hash["OpenBackup"], "") == "")
                {
                    // Missing or empty OpenBackup is treated as 0, which then takes the stop
                    // branch below and clears the Relaod flag.
                    hash["OpenBackup"] = 0;
                }

                // 1是开始
                if (DataHandle.ToString(hash["OpenBackup"], "") == "1" && GlobalAPConfig.BackupDB.DataModel.OpenBackup == 0)
                {
                    ExternalData.BackupDBtask.Relaod = true;
                    ExternalData.BackupDBtask.StartBackup(true);
                }
                if (DataHandle.ToString(hash["OpenBackup"], "") == "0")
                {
                    ExternalData.BackupDBtask.Relaod = false;
                }

                if (DataHandle.ToString(hash["path"], "") == "")
                {
                    // Default folder used when no backup path is posted.
                    hash["path"] = @"D:\Program Files\access";
                }

                if (DataHandle.ToString(hash["interval"], "") == "")
                {
                    // Default interval string stored when none is posted.
                    hash["interval"] = "43776";
                }

                if (DataHandle.ToString(hash["times"], "") == "")
                {
                    // With no time posted, the current time in AcsTime.TimeLongFormat is stored.
                    hash["times"] = DateTime.Now.ToString(AcsSystem.AcsTime.TimeLongFormat);
                }

                GlobalAPConfig.BackupDB.SetData(hash);
                Response.Write(1);
            }
            catch (Exception ex)
            {
                string result = ExceptMsg(ex);
                Response.Clear();
                Response.Write(result);
            }
        }

        public void GetBackupDB()
        {
            Response.Write(APExternal.Encode(GlobalAPConfig.BackupDB.GetData()));
        }
        #endregion


        public void GetUIMessage()
        {
            Response.Write(APExternal.Encode(GlobalAPConfig.UIMessage.GetData()));
        }

        public void GetEmpHide()
        {
            Response.Write(APExternal.Encode(GlobalAPConfig.EmpInfoHide.GetData()));
        }

        public void GetUI()
        {
            Response.Write(APExternal.Encode(GlobalAPConfig.UI.GetData()));
        }

        public void GetWv()
        {
            Response.Write(APExternal.Encode(GlobalAPConfig.Wv.GetData()));
        }

        private string ExceptMsg(Exception ex)
        {
            // Builds the shared error reply: error -1, the exception message and its stack trace,
            // encoded by APExternal.Encode. Callers clear Response before writing it, so the
            // client receives only this object.
            Hashtable hash = new Hashtable();
            hash["error"] = -1;
            hash["message"] = ex.Message;
            hash["stackTrace"] = ex.StackTrace;

            string result = APExternal.Encode(hash);
            return result;
        }
        //获取卡号格式化配置
        public void GetCardNoFormat()
        {
            Hashtable hash = new Hashtable();
            string result = "";

            // Writes the card-number format section as stored in GlobalAPConfig.
            result = APExternal.Encode(GlobalAPConfig.CardNoFormat.GetData());

            Response.Write(result);
        }
        //配置卡号格式化
        public void SetCardNoFormat()
        {
            // Saves the card-number format to the configuration section first, then pushes it to
            // DBSys as a small JSON document.
            Hashtable hash = new Hashtable();
            Hashtable reqHash = new Hashtable();
            string str = "";
            string result = "";
            string CardNoFormat = "";
            str = APExternal.ToString(Request["data"], "");
            reqHash = APExternal.ToHashtable(str);
            //修改字符串
            //序列化
            try
            {
                CardNoFormat = APExternal.ToString(reqHash["CardNoFormat"], "");
                GlobalAPConfig.CardNoFormat.SetData(reqHash);
                // The raw value is placed after the colon without quotes, so a posted "1" becomes
                // {"CardNoFormat":1}.
                string cardStr = "{\"CardNoFormat\":" + CardNoFormat + "}";
                DBSys.SetCardFormat(cardStr);
            }
            catch (Exception ex)
            {
                hash["error"] = -1;
                hash["message"] = ex.Message;
                hash["stackTrace"] = ex.StackTrace;

                result = APExternal.Encode(hash);
                Response.Clear();
                Response.Write(result);
            }

        }

        //获取华教卡配置
        public void GetChinaCard()
        {
            Response.Write(APExternal.Encode(GlobalAPConfig.ChinaCard.GetData()));
        }
        //设置华教卡配置
        public void SetChinaCard()
        {
            // Saves the ChinaCard section from the posted hash. The fields read afterwards are
            // only copied into locals, so the reply depends only on whether SetData throws:
            // nothing on success, the error JSON otherwise.
            Hashtable hash = new Hashtable();
            Hashtable reqHash = new Hashtable();
            string str = "";
            string result = "";
            str = APExternal.ToString(Request["data"], "");
            reqHash = APExternal.ToHashtable(str);
            //修改字符串
            //序列化
            try
            {
                GlobalAPConfig.ChinaCard.SetData(reqHash);
                string ChinaCardModel = APExternal.ToString(reqHash["ChinaCardModel"], "");
                string ChinaCardExist = APExternal.ToString(reqHash["ChinaCardExist"], "");
                string ChinaCard2Exist = APExternal.ToString(reqHash["ChinaCard2Exist"], "");
                string QRCode2Exist = APExternal.ToString(reqHash["QRCode2Exist"], "");
                string AutoAddChinaCard = APExternal.ToString(reqHash["AutoAddChinaCard"], "");
                string UseCardTimes = APExternal.ToString(reqHash["UseCardTimes"], "");
                string ChinaTimesDefault = APExternal.ToString(reqHash["ChinaTimesDefault"], "");
                string ChinaTimesInOut = APExternal.ToString(reqHash["ChinaTimesInOut"], "");
                string ChinaCollect = APExternal.ToString(reqHash["ChinaCollect"], "");
            }
            catch (Exception ex)
            {
                hash["error"] = -1;
                hash["message"] = ex.Message;
                hash["stackTrace"] = ex.StackTrace;

                result = APExternal.Encode(hash);
                Response.Clear();
                Response.Write(result);
            }
        }
        //获取HTTP配置
        public void GetHttpConfig()
        {
            Response.Write(APExternal.Encode(GlobalAPConfig.Http.GetData()));
        }

        //设置HTTP配置
        public void SetHttpConfig()
        {
            // Saves the HTTP section. A successful save writes no reply; an exception writes the
            // error JSON after clearing the buffer.
            Hashtable hash = new Hashtable();
            Hashtable reqHash = new Hashtable();
            string str = "";
            string result = "";
            str = APExternal.ToString(Request["data"], "");
            reqHash = APExternal.ToHashtable(str);
            //修改字符串
            //序列化
            try
            {
                GlobalAPConfig.Http.SetData(reqHash);
            }
            catch (Exception ex)
            {
                hash["error"] = -1;
                hash["message"] = ex.Message;
                hash["stackTrace"] = ex.StackTrace;

                result = APExternal.Encode(hash);
                Response.Clear();
                Response.Write(result);
            }

        }

        public void SetAction()
        {
            // Generic setter: the Action parameter picks the configuration section and data
            // carries its new values.
            String data = APExternal.ToString(Request["data"], "");
            String Action = APExternal.ToString(Request["Action"], "");

            Hashtable hash = APExternal.ToHashtable(data);
            try
            {
                // Only the eight names below are handled. Any other Action saves nothing and
                // writes no reply, and the match is case-sensitive.
                switch (Action)
                {
                    case "View":
                        GlobalAPConfig.View.SetData(hash);
                        break;
                    case "Server":
                        GlobalAPConfig.Server.SetData(hash);
                        break;
                    case "ChinaCard":
                        GlobalAPConfig.ChinaCard.SetData(hash);
                        break;
                    case "Http":
                        GlobalAPConfig.Http.SetData(hash);
                        break;
                    case "CardNoFormat":
                        GlobalAPConfig.CardNoFormat.SetData(hash);
                        break;
                    case "Upload":
                        GlobalAPConfig.Upload.SetData(hash);
                        // For Upload, the raw data string is also passed on after the section has
                        // been saved.
                        SetUpload(data);
                        break;
                    case "WX":
                        GlobalAPConfig.WX.SetData(hash);
                        break;
                    case "PX":
                        GlobalAPConfig.PX.SetData(hash);
                        break;
                }

            }
            catch (Exception ex)
            {
                string result = ExceptMsg(ex);
                Response.Clear();
                Response.Write(result);
            }

        }

        public void SetUpload(string data)
        {
        }

        private void SetXmlModel(object o)
        {

        }

        public void GetAction()
        {
            // Generic getter matching SetAction's section names. An unknown or missing Action
            // leaves resHash empty, so an encoded empty table is written.
            Hashtable hash = new Hashtable();
            //序列化
            String Action = APExternal.ToString(Request["Action"], "");
            Hashtable resHash = new Hashtable();
            switch (Action)
            {
                case "View":
                    resHash = GlobalAPConfig.View.GetData();
                    break;
                case "Server":
                    resHash = GlobalAPConfig.Server.GetData();
                    break;
                case "ChinaCard":
                    resHash = GlobalAPConfig.ChinaCard.GetData();
                    break;
                case "Http":
                    resHash = GlobalAPConfig.Http.GetData();
                    break;
                case "CardNoFormat":
                    resHash = GlobalAPConfig.CardNoFormat.GetData();
                    break;
                case "Upload":
                    resHash = GlobalAPConfig.Upload.GetData();
                    break;
                case "WX":
                    resHash = GlobalAPConfig.WX.GetData();
                    break;
                case "PX":
                    resHash = GlobalAPConfig.PX.GetData();
                    break;
            }

            string result = APExternal.Encode(resHash);
            Response.Write(result);
        }

        #region 网关上传配置
        public void GetUploadConfig()
        {
            // Lists each subfolder of UploadModel under the application base directory as one
            // upload model. FolderName is the folder's name and UserName is read from that folder
            // by XmlHelper.
            Hashtable resHash = new Hashtable();
            ArrayList list = new ArrayList();
            string _path = AppDomain.CurrentDomain.BaseDirectory + "/UploadModel/";
            // Directory.GetDirectories throws if the UploadModel folder does not exist, and
            // nothing here catches that exception.
            string[] dirArr = Directory.GetDirectories(_path);
            foreach (var item in dirArr)
            {
                DirectoryInfo dirInfo = new DirectoryInfo(item);
                Hashtable hash = new Hashtable();
                hash["FolderName"] = dirInfo.Name;
                hash["UserName"] = UploadEvent.XmlHelper.GetUserName(item);
                list.Add(hash);
            }
            resHash["list"] = list;
            Response.Write(APExternal.Encode(resHash));
        }

        public void SetUploadConfigModel()
        {
            // FolderName either names an existing model folder or is the literal "Add", which
            // creates a new folder. ID defaults to "0" and is handed to the upload manager after
            // the write.
            string FolderName = APExternal.ToString(Request["FolderName"], "");
            string data = APExternal.ToString(Request["data"], "");
            string ID = APExternal.ToString(Request["ID"], "0");
            string _path = "";
            if (FolderName == "Add")
            {
                try
                {
                    // A new model folder is named with the current time as yyyyMMddHHmmss (14
                    // digits), so two additions within the same second share a folder.
                    _path = AppDomain.CurrentDomain.BaseDirectory + "/UploadModel/" + DateTime.Now.ToString("yyyyMMddHHmmss");
                    if (!Directory.Exists(_path)) //如果不存在就创建file文件夹
                    {
                        Directory.CreateDirectory(_path);
                    }
                    _path += "/UploadModel.xml";
                }
                catch
                {
                }
            }
            else if (FolderName.IndexOfAny(Path.GetInvalidFileNameChars()) < 0 && FolderName != ".." && FolderName != ".")
            {
                _path = AppDomain.CurrentDomain.BaseDirectory + "/UploadModel/" + FolderName + "/UploadModel.xml";
            }

            if (_path == "")
            {
                // An empty path means the folder name was rejected, so 0 is written and nothing is
                // saved.
                Response.Write(0);
            }
            else
            {
                var b = UploadEvent.XmlHelper.SetUploadConfigModel(_path, data) ? 1 : 0;
                Response.Write(b);
                // The upload manager is told about model ID after the XML write, whatever the
                // write returned. int.Parse throws if ID is not numeric.
                UploadEvent.UploadManager.SetConfigXmlModel(int.Parse(ID));
            }
        }

        public void GetUploadConfigModel()
        {
            try
            {
                string FolderName = APExternal.ToString(Request["FolderName"], "");
                // Unlike SetUploadConfigModel, the folder name is used here as given.
                var _path = AppDomain.CurrentDomain.BaseDirectory + "UploadModel/" + FolderName + "/";
                // Checks that the folder holds at least one file whose name starts with
                // UploadModel before reading UploadModel.xml.
                string[] dirArr = Directory.GetFiles(_path, "UploadModel*.*");
                if (dirArr.Length == 0)
                {
                    // "123" is the reply when no model file exists, and the caller tells this
                    // reply apart from encoded model data.
                    Response.Write("123");
                    return;
                }
                Hashtable model = UploadEvent.XmlHelper.GetUploadConfigModel(_path + "UploadModel.xml");
                Response.Write(APExternal.Encode(model));
            }
            catch (Exception ex)
            {
                // Errors are only logged, so the client receives an empty body when the folder is
                // missing or the XML cannot be read.
                WebServerLog.SetLog(ex.Message);
            }
        }

        public void QueryUploadConfig()
        {
            string result = APExternal.Encode(UploadEvent.DAUpload.QueryUploadConfig());
            Response.Write(result);
        }


        public void GetOneUploadConfig()
        {
            // A missing ID produces no reply at all; otherwise the single configuration for that
            // ID is encoded and written.
            string id = APExternal.ToString(Request["ID"], "");
            if (id != "")
            {
                string result = APExternal.Encode(UploadEvent.DAUpload.QueryUploadConfig(id));
                Response.Write(result);
            }
        }

        public void AddUploadConfig()
        {
            // Request["data"] is passed through as a raw string. Empty or missing data writes
            // nothing.
            string data = Request["data"];
            if (!String.IsNullOrEmpty(data))
            {
                Response.Write(UploadEvent.DAUpload.AddUploadConfig(data));
            }
        }

        public void QueryUploadConfigDetailed()
        {
            string data = Request["data"];
            if (!String.IsNullOrEmpty(data))
            {
                Response.Write(APExternal.Encode(UploadEvent.DAUpload.QueryUploadConfigDetailed(data)));
            }
        }

        public void UpdateUploadConfigDetailed()
        {
            string data = Request["data"];
            if (!String.IsNullOrEmpty(data))
            {
                // id starts at 0 and is passed by ref, so UpdateUploadConfigDetailed can set it.
                // SetConfig then receives whatever value id holds after that call, which makes the
                // upload manager pick up the change.
                Int32 id = 0;
                Response.Write(UploadEvent.DAUpload.UpdateUploadConfigDetailed(data, ref id));
                UploadEvent.UploadManager.SetConfig(id);
            }
        }

        public void DeleteUploadConfig()
        {
            string id = Request["ID"];
            if (!String.IsNullOrEmpty(id))
            {
                Response.Write(UploadEvent.DAUpload.DeleteUploadConfig(id));
            }
        }

        public void TestModel()
        {
            // The id comes from lowercase "id", unlike the "ID" used by the other upload actions.
            // int.Parse throws on a non-numeric value.
            string id = Request["id"];
            if (!String.IsNullOrEmpty(id))
            {
                Response.Write(UploadEvent.UploadManager.Test(int.Parse(id)));
            }
        }

        #endregion


        #region 扫码器模块接口配置
        public void QueryInterfaceConfig()
        {
            string result = APExternal.Encode(UploadEvent.DAUpload.QueryInterfaceConfig());
            Response.Write(result);
        }


        public void GetOneInterfaceConfig()
        {
            string id = APExternal.ToString(Request["ID"], "");
            if (id != "")
            {
                string result = APExternal.Encode(UploadEvent.DAUpload.QueryInterfaceConfig(id));
                Response.Write(result);
            }
        }

        public void AddInterfaceConfig()
        {
            string data = Request["data"];
            if (!String.IsNullOrEmpty(data))
            {
                // After a new interface configuration is added, the key list is reloaded so the
                // new entry is used without a restart. Deleting, further down, does not reload it.
                Response.Write(UploadEvent.DAUpload.AddInterfaceConfig(data));
                UploadEvent.InterfaceDataHandle.LoadSetKeyList();
            }
        }

        public void DeleteInterfaceConfig()
        {
            string id = Request["ID"];
            if (!String.IsNullOrEmpty(id))
            {
                Response.Write(UploadEvent.DAUpload.DeleteInterfaceConfig(id));
            }
        }

        #endregion

        /// <summary>
        /// 照片来源配置
        /// </summary>
        public void SetPhotoSource()
        {
            // Only the Type key is kept from the posted object. Other keys are dropped, and a post
            // without Type saves an empty table.
            string data = Request["data"];
            if (!String.IsNullOrEmpty(data))
            {
                var hash = data.Decode() as Hashtable;
                Hashtable returnHash = new Hashtable();
                if (hash["Type"] != null)
                {
                    returnHash["Type"] = hash["Type"].ToString();
                }
                // Writes SetData's boolean result directly, so the reply is True or False as text,
                // not 1 or 0.
                Response.Write(GlobalAPConfig.PhotoSource.SetData(returnHash));
            }
        }

        public void GetPhotoSource()
        {
            Response.Write(APExternal.Encode(GlobalAPConfig.PhotoSource.GetData()));
        }

        #region 邮箱配置
        /// <summary>
        /// 邮箱配置
        /// </summary>
        public void GetEmail()
        {
            // Email settings are returned only when LoginUserID is "1". Because that field is set
            // in AjaxConfig, a request that reaches GetEmail any other way gets an empty body.
            if (LoginUserID == "1")
            {
                Response.Write(APExternal.Encode(GlobalAPConfig.Email.GetData()));
            }
        }

        public void SetEmail()
        {
            // The same "1" user check guards saving. Any other user gets no reply and no change.
            if (LoginUserID == "1")
            {
                string data = Request["data"];
                if (!String.IsNullOrEmpty(data))
                {
                    // The decoded value is cast with as, so input that does not decode to a
                    // Hashtable reaches SetData as null.
                    var hash = data.Decode() as Hashtable;
                    Response.Write(GlobalAPConfig.Email.SetData(hash));
                }
            }
        }

        #endregion

        #region 体温配置
        /// <summary>
        /// 体温配置
        /// </summary>
        public void GetTemperature()
        {
            Response.Write(APExternal.Encode(GlobalAPConfig.Temperature.GetData()));
        }

        public void SetTemperature()
        {
            string data = Request["data"];
            if (!String.IsNullOrEmpty(data))
            {
                var hash = data.Decode() as Hashtable;
                // Like the other Decode-based setters here, it writes SetData's boolean as text.
                Response.Write(GlobalAPConfig.Temperature.SetData(hash));
            }

        }

        #endregion

        #region HTTP接口基础配置
        /// <summary>
        /// HTTP接口基础配置
        /// </summary>
        public void GetBaseInterface()
        {
            Response.Write(APExternal.Encode(GlobalAPConfig.BaseInterface.GetData()));
        }

        public void SetBaseInterface()
        {
            string data = Request["data"];
            if (!String.IsNullOrEmpty(data))
            {
                var hash = data.Decode() as Hashtable;
                // Saves the basic HTTP interface settings and writes the boolean result as text.
                Response.Write(GlobalAPConfig.BaseInterface.SetData(hash));
            }
        }
        #endregion

        #region 编码器配置
        public void GetConfigEncoded()
        {
            Response.Write(APExternal.Encode(GlobalAPConfig.BaseEncoded.GetData()));
        }

        public void SetConfigEncoded()
        {
            var data = Request["data"];
            if (!String.IsNullOrEmpty(data))
            {
                var hash = data.Decode() as Hashtable;
                // Saves the encoder settings and writes the boolean result as text; empty data
                // writes nothing.
                Response.Write(GlobalAPConfig.BaseEncoded.SetData(hash));
            }
        }
        #endregion

        #region Web地址管理

        public void SaveWebLink()
        {
            // Both name and link are required. If either is empty, nothing is saved and no reply
            // is written.
            var name = Request["name"];
            var link = Request["link"];
            if (!String.IsNullOrEmpty(name) && !String.IsNullOrEmpty(link))
            {
                // LoadWebLink runs before SaveWebLink, so the save works on the current stored
                // list and not on whatever the static allWeb held before.
                var h = new APWebLink();
                h.LoadWebLink();
                var b = h.SaveWebLink(name, link);
                if (b)
                {
                    Response.Write("1");
                }
                else
                {
                    Response.Write("0");
                }
            }
        }

        public void GetAllWebLink()
        {
            var h = new APWebLink();
            h.LoadWebLink();
            // allWeb is static, so the list loaded here is also the list that GetOneWebLink and
            // DeleteWebLink search.
            var s = AcsSystem.APJson.Encode(APWebLink.allWeb);
            Response.Write(s);
        }


        public void GetOneWebLink()
        {
            var name = Request["name"];
            string s = "";
            // Searches the static allWeb as it is without loading it first. If nothing has loaded
            // it yet, no reply is written.
            if (APWebLink.allWeb != null && !String.IsNullOrEmpty(name))
            {
                foreach (Hashtable item in APWebLink.allWeb)
                {
                    // Names are compared exactly and only the first match is returned. With no
                    // match an empty string is written.
                    if (item["Name"].ToString() == name)
                    {
                        s = AcsSystem.APJson.Encode(item);
                        break;
                    }
                }
                Response.Write(s);
            }
        }

        public void DeleteWebLink()
        {
            var name = Request["name"];

            // Removes the first link whose Name matches, persists the list through SaveWebLink and
            // writes "1". When nothing matches, the list is unchanged and no reply is written.
            // Exceptions are caught and produce no reply either.
            var h = new APWebLink();
            try
            {
                if (APWebLink.allWeb != null && !String.IsNullOrEmpty(name))
                {
                    for (int i = 0; i < APWebLink.allWeb.Count; i++)
                    {
                        var link = APWebLink.allWeb[i];
                        if (link["Name"].ToString() == name)
                        {
                            // break right after Remove matters: it stops the loop from running on
                            // indices that shifted when the item was removed.
                            APWebLink.allWeb.Remove(APWebLink.allWeb[i]);
                            h.SaveWebLink();
                            Response.Write("1");
                            break;
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {

            }
        }
        #endregion

        #region AcsSystem配置
        /// <summary>
        /// AcsSystem基础配置
        /// </summary>
        public void GetACSBaseConfig()
        {
            Response.Write(APExternal.Encode(GlobalAPConfig.ACSBaseConfig.GetData()));
        }

        public void SetACSBaseConfig()
        {
            var data = Request["data"];
            if (!String.IsNullOrEmpty(data))
            {
                var hash = data.Decode() as Hashtable;
                // When the posted object has no IsEnableEmpCache key, 0 is stored, so the saved
                // section always contains that key.
                if (!hash.ContainsKey("IsEnableEmpCache"))
                {
                    hash["IsEnableEmpCache"] = 0;
                }
                Response.Write(GlobalAPConfig.ACSBaseConfig.SetData(hash) ? 1 : 0);
            }
        }
        #endregion

        #region TCPAES加密服务配置
        /// <summary>
        /// TCPAES加密服务配置
        /// </summary>
        public void GetTcpAcs()
        {
            Response.Write(APExternal.Encode(GlobalAPConfig.TcpAes.GetData()));
        }

        public void SetTcpAcs()
        {
            var data = Request["data"];
            if (!String.IsNullOrEmpty(data))
            {
                // Saves the TCP AES section and writes 1 or 0. Empty data writes nothing.
                Response.Write(GlobalAPConfig.TcpAes.SetData(data.Decode() as Hashtable) ? 1 : 0);
            }
        }
        #endregion

        #region  设备卡次数现场清零
        /// <summary>
        /// 设备卡次数现场清零
        /// </summary>
        public void GetCardTimesNowClear()
        {
            Response.Write(APExternal.Encode(GlobalAPConfig.CardTimesNowClear.GetData()));
        }

        public void SetCardTimesNowClear()
        {
            var data = Request["data"];
            if (!String.IsNullOrEmpty(data))
            {
                var hash = data.Decode() as Hashtable;
                if (hash != null)
                {
                    // Values outside a clock range are replaced with 0, not moved to the nearest
                    // limit: Hours 25 becomes 0, Minutes 75 becomes 0, Hours -1 becomes 0, and
                    // Hours 23 with Minutes 59 stay as they are.
                    var Hours = hash["Hours"].ToInt(0);
                    var Minutes = hash["Minutes"].ToInt(0);
                    Hours = (Hours >= 0 && Hours <= 23) ? Hours : 0;
                    Minutes = (Minutes >= 0 && Minutes <= 59) ? Minutes : 0;
                    hash["Hours"] = Hours;
                    hash["Minutes"] = Minutes;
                    // The checked Hours and Minutes are written back into the same hash before
                    // saving, so only values in range reach the configuration.
                    Response.Write(GlobalAPConfig.CardTimesNowClear.SetData(hash) ? 1 : 0);
                }
            }
        }
        #endregion

        #region 百度AI配置
        public void GetBaiduAi()
        {
            Response.Write(APExternal.Encode(GlobalAPConfig.BaiduAi.GetData()));
        }

        public void SetBaiduAi()
        {
            var data = Request["data"];
            if (!String.IsNullOrEmpty(data))
            {
                // The section is saved before Reload is called on the Baidu face handler, so the
                // reload runs with the new values already stored.
                Response.Write(GlobalAPConfig.BaiduAi.SetData(data.Decode() as Hashtable) ? 1 : 0);
                WebServer.FaceHandle.HttpCard.BaiDuFace.BaiDuFaceHandle.Reload();
            }
        }
        #endregion

        #region 考勤扫码器模块筛选智能通道机
        public void QueryFilterControllerConnectList()
        {
            // Lists the intelligent-channel controllers selected for the attendance scanner module
            // through the BLL class.
            Response.Write(APExternal.Encode(new AcsBS.BLL.BLLFilterControllerConnect().QueryFilterControllerConnectList()));
        }


        public void AddFilterControllerConnect()
        {
            // typeid is read as an int with 0 as the fallback for a missing or non-numeric value,
            // and that int is passed to the add or delete call.
            int TypeID = APExternal.ToInt(Request["typeid"], 0);

            Response.Write(new AcsBS.BLL.BLLFilterControllerConnect().AddFilterControllerConnect(TypeID));
        }

        public void DeleteFilterControllerConnect()
        {
            int TypeID = APExternal.ToInt(Request["typeid"], 0);

            Response.Write(new AcsBS.BLL.BLLFilterControllerConnect().DeleteFilterControllerConnect(TypeID));
        }

        #endregion

        #region 超员预警
        public void GetCustomizedAcsVerification1()
        {
            Response.Write(APExternal.Encode(GlobalAPConfig.CustomizedAcsVerification1.GetData()));
        }

        public void SetCustomizedAcsVerification1()
        {
            // Reads the current section and replaces only IsControl, so the other stored keys keep
            // their values. A missing data value sets IsControl to "1".
            var hash = GlobalAPConfig.CustomizedAcsVerification1.GetData();
            hash["IsControl"] = APExternal.ToString(Request["data"], "1");
            Response.Write(GlobalAPConfig.CustomizedAcsVerification1.SetData(hash) ? 1 : 0);
            // Any IsControl other than "1" is logged as 关闭, so the log entry reflects the value
            // that was just saved.
            var value = hash["IsControl"].ToString() == "1" ? "开启" : "关闭";
            // The change is logged under the 超员预警 category with the current LoginUserID, which
            // holds the session user only when AjaxConfig ran first.
            WebServer.Mediator.GetMediator().SaveLog(value, "超员预警", "", LoginUserID, true);
        }
        #endregion


        #region 上传设备状态
        public void GetUploadDeviceStatus()
        {
            Response.Write(APExternal.Encode(GlobalAPConfig.UploadDeviceStatus.GetData()));
        }

        public void SetUploadDeviceStatus()
        {
            try
            {
                // Decodes the posted data and saves it, writing 1 or 0, then starts the
                // device-status upload task so it runs with the settings just stored.
                var hash = APExternal.ToHashtable(APExternal.ToString(Request["data"], ""));
                Response.Write(GlobalAPConfig.UploadDeviceStatus.SetData(hash) ? 1 : 0);
                WebServer.BaseTask.UploadDeviceStatusTask.Start();
            }
            catch (Exception ex)
            {
                // Any exception from decoding, saving or starting the task is answered with 0, the
                // same reply as a failed save.
                Response.Write(0);
            }
        }
        #endregion
        #endregion
    }
}
