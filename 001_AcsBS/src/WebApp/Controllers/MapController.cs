/*
 * Serves the map screens: the view actions build a view path from the current language prefix,
 * sometimes an ESD segment, and the Map folder, and AjaxMap is the entry point for the map's AJAX
 * calls. AjaxMap copies the session's user ID and web power into instance fields and hands the
 * requested method name to MethodInvoke.MInvoke. Handlers here read those fields, so they see real
 * values only in an instance where AjaxMap has already run. The current map ID lives in
 * Session["MapID"] and defaults to "1". Rights checks look up a per-user, per-map hashtable in
 * MemoryTBHandle.mapAcsCache, treat user "1" as exempt in most places, and answer "-1" when a
 * check fails.
 */
using AcsSystem;
using System;
using System.Collections;
using System.Drawing;
using System.IO.Ports;
using System.Web;
using System.Web.Http;
using System.Web.Mvc;
using WebServer;
using AcsBS.BLL;

namespace AcsBS.Controllers
{
    /// <summary>
    /// 地图显示
    /// </summary>
    public class MapController : BaseController
    {
        /// <summary>
        /// Path segment placed after the language prefix (and, for some views, after
        /// APExternal.IsESD) to form each view name.
        /// </summary>
        string Folder = @"Map/";
        /// <summary>
        /// Stays "" until AjaxMap fills it from Session["UserID"]. The value "1" skips the
        /// map-rights checks in GetMap, CheckMapEditAcs, MapObjZeroClearing, DeleteMap,
        /// UpdateMapModel and SaveUserMapAcs.
        /// </summary>
        string LoginUserID = "";
        /// <summary>
        /// Filled from Session["WebPower"] by AjaxMap and passed to MethodInvoke.MInvoke, including
        /// the call made by CheckMapPageAcs.
        /// </summary>
        string WebPower = "";
        /// <summary>
        /// Data-access helper for the map layout, sizes and filter lists. Each controller instance
        /// creates its own.
        /// </summary>
        DaMap daMap = new DaMap();

        /// <summary>
        /// Main map page. Loads the language and hands the view the session's map ID (default "1")
        /// and the WebSocket port that event pushes use. The view path has the ESD segment between
        /// the language prefix and the folder.
        /// </summary>
        public ActionResult Map()
        {
            this.LoadLan();
            ViewData["MapID"] = APExternal.ToString(Session["MapID"], "1");
            ViewData["EventPushPort"] = GlobalAPConfig.WebSocket.DataModel.EventPushPort;
            return View(APExternal.currLan + APExternal.IsESD + Folder + "Map.cshtml");
        }
        /// <summary>
        /// Same setup as Map, but renders Map2.cshtml.
        /// </summary>
        public ActionResult Map2()
        {
            this.LoadLan();
            ViewData["MapID"] = APExternal.ToString(Session["MapID"], "1");
            ViewData["EventPushPort"] = GlobalAPConfig.WebSocket.DataModel.EventPushPort;
            return View(APExternal.currLan + APExternal.IsESD + Folder + "Map2.cshtml");
        }
        /// <summary>
        /// Like most editor dialogs below, this view is named from the language prefix and folder
        /// only, with no ESD segment and no LoadLan call.
        /// </summary>
        public ActionResult EditcircleSysTime()
        {
            return View(APExternal.currLan + Folder + "EditcircleSysTime.cshtml");
        }
        public ActionResult EditLabel()
        {
            return View(APExternal.currLan + Folder + "EditLabel.cshtml");
        }
        public ActionResult EditLabelSysTime()
        {
            return View(APExternal.currLan + Folder + "EditLabelSysTime.cshtml");
        }
        public ActionResult EditLabelMove()
        {
            return View(APExternal.currLan + Folder + "EditLabelMove.cshtml");
        }
        public ActionResult EditLabelCount()
        {
            return View(APExternal.currLan + Folder + "EditLabelCount.cshtml");
        }
        public ActionResult EditGroupMove()
        {
            return View(APExternal.currLan + Folder + "EditGroupMove.cshtml");
        }
        public ActionResult EditEventList()
        {
            return View(APExternal.currLan + Folder + "EditEventList.cshtml");
        }

        public ActionResult EditImage()
        {
            return View(APExternal.currLan + Folder + "EditImage.cshtml");
        }
        public ActionResult EditImageSnap()
        {
            return View(APExternal.currLan + Folder + "EditImageSnap.cshtml");
        }
        public ActionResult EditImageSlider()
        {
            return View(APExternal.currLan + Folder + "EditImageSlider.cshtml");
        }

        public ActionResult EditWeixin()
        {
            return View(APExternal.currLan + Folder + "EditWeixin.cshtml");
        }

        public ActionResult EditMapSMS()
        {
            return View(APExternal.currLan + Folder + "EditMapSMS.cshtml");
        }

        public ActionResult showSMSTemplate()
        {
            return View(APExternal.currLan + Folder + "showSMSTemplate.cshtml");
        }

        public ActionResult EditMapWeather()
        {
            return View(APExternal.currLan + Folder + "EditMapWeather.cshtml");
        }

        public ActionResult EditMBInfo()
        {
            return View(APExternal.currLan + Folder + "EditMBInfo.cshtml");
        }
       
        public ActionResult EditMapDoor()
        {
            return View(APExternal.currLan + Folder + "EditMapDoor.cshtml");
        }

        public ActionResult EditEmpInOutList()
        {
            return View(APExternal.currLan + Folder + "EditEmpInOutList.cshtml");
        }

        public ActionResult EditAlarm()
        {
            return View(APExternal.currLan + Folder + "EditAlarm.cshtml");
        }

        public ActionResult EditFilterJob()
        {
            return View(APExternal.currLan + Folder + "EditFilterJob.cshtml");
        }

        public ActionResult EditFilterEmp()
        {
            return View(APExternal.currLan + Folder + "EditFilterEmp.cshtml");
        }

        public ActionResult EditFilterEvent()
        {
            return View(APExternal.currLan + Folder + "EditFilterEvent.cshtml");
        }

        public ActionResult EditFilterDoor()
        {
            return View(APExternal.currLan + Folder + "EditFilterDoor.cshtml");
        }

        public ActionResult EditFilterControl()
        {
            return View(APExternal.currLan + Folder + "EditFilterControl.cshtml");
        }

        public ActionResult EditFilterDept()
        {
            return View(APExternal.currLan + Folder + "EditFilterDept.cshtml");
        }

        public ActionResult EditMap()
        {
            return View(APExternal.currLan + Folder + "EditMap.cshtml");
        }

        /// <summary>
        /// Loads the language and the event push port but passes no MapID, and its view path has no
        /// ESD segment.
        /// </summary>
        public ActionResult Map1()
        {
            this.LoadLan();
            ViewData["EventPushPort"] = GlobalAPConfig.WebSocket.DataModel.EventPushPort;
            return View(APExternal.currLan + Folder + "Map1.cshtml");
        }

        public ActionResult ShareUser()
        {
            return View(APExternal.currLan + Folder + "ShareUser.cshtml");
        }

        public ActionResult EmpListShow()
        {
            return View(APExternal.currLan + Folder + "EmpListShow.cshtml");
        }

        public ActionResult editWeixinAt()
        {
            return View(APExternal.currLan + Folder + "editWeixinAt.cshtml");
        }

        /// <summary>
        /// Unlike the other editor dialogs, this one loads the language and includes the ESD
        /// segment in the view path.
        /// </summary>
        public ActionResult EditESD()
        {
            this.LoadLan();
            return View(APExternal.currLan + APExternal.IsESD + Folder + "EditESD.cshtml");
        }

        /// <summary>
        /// Gets the device-state push port rather than the event push port that the map pages
        /// receive.
        /// </summary>
        public ActionResult MapDoor()
        {
            ViewData["DeviceStatePushPort"] = GlobalAPConfig.WebSocket.DataModel.DeviceStatePushPort;
            return View(APExternal.currLan + Folder + "MapDoor.cshtml");
        }

        public ActionResult MapList()
        {
            return View(APExternal.currLan + Folder + "MapList.cshtml");
        }

        public ActionResult EditMapAcs()
        {
            return View(APExternal.currLan + Folder + "EditMapAcs.cshtml");
        }

        public ActionResult EditLabelCountIn()
        {
            return View(APExternal.currLan + Folder + "EditLabelCountIn.cshtml");
        }
        public ActionResult EditLabelCountOut()
        {
            return View(APExternal.currLan + Folder + "EditLabelCountOut.cshtml");
        }
        public ActionResult EditLabelCountCard()
        {
            return View(APExternal.currLan + Folder + "EditLabelCountCard.cshtml");
        }
        public ActionResult EditLabelCountArea()
        {
            return View(APExternal.currLan + Folder + "EditLabelCountArea.cshtml");
        }
        public ActionResult EditLabelCountInControl()
        {
            return View(APExternal.currLan + Folder + "EditLabelCountInControl.cshtml");
        }
        public ActionResult EditEsdEmpCount1()
        {
            return View(APExternal.currLan + Folder + "EditEsdEmpCount1.cshtml");
        }

        public void AjaxMap()
        {
            string m_szFun = Request["method"];

            // Missing session values become "", so a request without a login has an empty user ID.
            // That ID matches neither "1" nor any cached rights entry.
            LoginUserID = APExternal.ToString(Session["UserID"], "");
            WebPower = APExternal.ToString(Session["WebPower"], "");
            // Request["method"] names the operation. The user ID and web power are stored on the
            // fields first so that methods of this instance reached afterwards can read them.
            MethodInvoke.MInvoke(this, LoginUserID, WebPower, Request["method"], Response, true);

        }

     
        //用户无查看权限时，自动分配地图
        private void DefaultMapShow()
        {
        
            // Fallback used by GetMap when the user may not view the current map: it gets the maps
            // the user has rows for.
            ArrayList arr = BLLMap.GetMapAcsByUserID(LoginUserID);

            if (arr.Count > 0)
            {
                // Walks the rows in order and stops at the first map whose default-map update
                // reports exactly 1. If no update returns 1, Session["MapID"] keeps its old value.
                foreach (Hashtable ht in arr)
                {
                    string newMapID= APExternal.ToString(ht["MapID"], "");
                    if (BLLMap.UpdateUserDefaultMapID(LoginUserID, newMapID) == 1)
                    {
                        Session["MapID"] = newMapID;
                        break;
                    } 
                }
            }
            else
            {
                // No rows at all: the user first gets a view entry for map "1", and map "1" is
                // then made the default.
                BLLMap.SaveDefaultLookAcsMap(LoginUserID, "1");

                if (BLLMap.UpdateUserDefaultMapID(LoginUserID, "1") == 1)
                {
                    // Stored as the integer 1, whereas the other branch stores a string. GetMapID
                    // reads it back through APExternal.ToString.
                    Session["MapID"] = 1;
                } 
            }
        }

        /// <summary>
        /// Writes the layout of the session's current map. For any user but "1", it first checks
        /// the cached rights for that map. A missing entry, or LookAcs equal to "0", makes
        /// DefaultMapShow pick another map. Any other LookAcs value, including a missing key, keeps
        /// the current map.
        /// </summary>
        public void GetMap()
        {
            if (LoginUserID != "1")
            {
                Hashtable acshashtable = MemoryTBHandle.mapAcsCache.GetAcs(LoginUserID, GetMapID());
                if(acshashtable.Count > 0)
                {
                    if (APExternal.ToString(acshashtable["LookAcs"], "") == "0")
                    {
                        DefaultMapShow();
                    }
                }
                else
                {
                    DefaultMapShow();
                }
            }

            // Read only after the check, so a map that DefaultMapShow just chose is the one
            // written out.
            string sMapId = GetMapID();
            Response.Write(daMap.GetMap(sMapId));
        }

        /// <summary>
        /// Every map-scoped handler gets its map through this, so they all follow Session["MapID"]
        /// and fall back to "1" when it is empty.
        /// </summary>
        string GetMapID()
        {
            return APExternal.ToString(Session["MapID"], "1");
        }
        //地图排序
        public void GetUserMapArry()
        {
            string sOut = daMap.GetUserMapArry(GetMapID());
            Response.Write(sOut);
        }

        /// <summary>
        /// Edit right for the current map. User "1" always passes. Otherwise the cached entry must
        /// exist and EditAcs must be exactly "1", so an empty entry or any other value gives false.
        /// </summary>
        bool CheckMapEditAcs()
        {
            if (LoginUserID == "1")
            {
                return true;
            }

            Hashtable acshashtable = MemoryTBHandle.mapAcsCache.GetAcs(LoginUserID, GetMapID());
            if (acshashtable.Count > 0)
            {
                if (APExternal.ToString(acshashtable["EditAcs"], "") == "1")
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Runs the check under the fixed name "CheckMapPageAcs" with the current user and web
        /// power. The final false argument differs from AjaxMap's true, and the bool result is
        /// returned as is.
        /// </summary>
        bool CheckMapPageAcs()
        {
            return MethodInvoke.MInvoke(this, LoginUserID, WebPower, "CheckMapPageAcs", Response, false);
        }

        /// <summary>
        /// Delete right for the current map. Unlike CheckMapEditAcs, user "1" gets no exemption
        /// here, so the cached DeleteAcs must be "1".
        /// </summary>
        bool CheckMapDeleteAcs()
        {
            Hashtable acshashtable = MemoryTBHandle.mapAcsCache.GetAcs(LoginUserID, GetMapID());
            if (acshashtable.Count > 0)
            {
                if (APExternal.ToString(acshashtable["DeleteAcs"], "") == "1")
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Edit-guarded: it writes "-1" when refused and nothing on success. The item is identified
        /// by Request["id"] and the new size comes from Request["MapSize"].
        /// </summary>
        public void UpdateMapItemSize()
        {
            if (CheckMapEditAcs() == false)
            { Response.Write("-1"); return; }
            daMap.UpdateMapItemSize(GetMapID(), Request["id"], Request["MapSize"]);
        }
        //页面大小编辑
        public void UpdateMapSize()
        {
            if (CheckMapEditAcs() == false)
            { Response.Write("-1"); return; }
            daMap.UpdateMapSize(GetMapID(), Request["id"], Request["MapSize"]);
        }
        /// <summary>
        /// Lists the fonts installed on the server machine. Each entry uses the family name as both
        /// "id" and "value", and the list is encoded with APExternal.Encode.
        /// </summary>
        public void Getfont()
        {
            System.Drawing.Text.InstalledFontCollection fonts = new System.Drawing.Text.InstalledFontCollection();
            FontFamily[] ffs = fonts.Families;
            ArrayList arr = new ArrayList();
            int length = ffs.Length;
            for (int i = 0; i < length; i++)
            {
                Hashtable htTemp = new Hashtable();
                htTemp["id"] = ffs[i].Name;
                htTemp["value"] = ffs[i].Name;
                arr.Add(htTemp);
            }

            string szFonts = APExternal.Encode(arr);
            this.Response.Write(szFonts);
        }
        public void GetUserOneMap()
        {

            this.Response.Write(ServiceInterface.GetService().GetUserOneMap(GetMapID(), Request["ntype"], Request["id"]));

        }
        /// <summary>
        /// Edit-guarded insert of a map item into the current map. Column is passed through as an
        /// object, unlike the string fields.
        /// </summary>
        public void InsertUserMap()
        {
            if (CheckMapEditAcs() == false)
            { Response.Write("-1"); return; }

            object Column = Request["Column"];
            this.Response.Write(ServiceInterface.GetService().InsertUserMap(GetMapID(), Request["MapType"], Request["MapString"], Request["Name"], Column));
        }
        public void UpdateUserMap()
        {
            if (CheckMapEditAcs() == false)
            { Response.Write("-1"); return; }
            this.Response.Write(ServiceInterface.GetService().UpdateUserMap(GetMapID(), Request["id"], Request["MapType"], Request["MapString"], Request["Name"], Request["Column"], Request["Data"]));
        }
        /// <summary>
        /// Reads one item's record for the current map. No rights check is made.
        /// </summary>
        public void GetOneMapTempRec()
        {
            this.Response.Write(ServiceInterface.GetService().GetOneMapTempRec(GetMapID(), Request["id"], Request["MapType"]));
        }
        /// <summary>
        /// Edit-guarded. Gets the application's physical path as well as the map and item, and
        /// writes nothing back.
        /// </summary>
        public void RemoveUserMapTemp()
        {
            if (CheckMapEditAcs() == false)
            { Response.Write("-1"); return; }
            ServiceInterface.GetService().RemoveUserMapTemp(GetMapID(), Request.PhysicalApplicationPath, Request["id"]);
        }

        /// <summary>
        /// This and the two photo handlers below take the uploaded file from the "Fdata" form field
        /// and the application's physical path. They return "-1" before touching the file when the
        /// edit right is missing.
        /// </summary>
        public void SaveMapSlider()
        {
            if (CheckMapEditAcs() == false)
            { Response.Write("-1"); return; }
            this.Response.Write(ServiceInterface.GetService().SaveMapSlider(GetMapID(), Request.PhysicalApplicationPath, Request.Files["Fdata"], Request["id"]));
        }
        /// <summary>
        /// Like SaveMapSlider, but Request["index"] also identifies which alarm photo slot is
        /// written.
        /// </summary>
        public void SaveMapAlarmPhoto()
        {
            if (CheckMapEditAcs() == false)
            { Response.Write("-1"); return; }
            this.Response.Write(ServiceInterface.GetService().SaveMapAlarmPhoto(GetMapID(), Request.PhysicalApplicationPath, Request.Files["Fdata"], Request["id"], Request["index"]));
        }
        public void SaveMapImgPhoto()
        {
            if (CheckMapEditAcs() == false)
            { Response.Write("-1"); return; }
            this.Response.Write(ServiceInterface.GetService().SaveMapImgPhoto(GetMapID(), Request.PhysicalApplicationPath, Request.Files["Fdata"], Request["id"]));
        }

        public void GetAllVideos()
        {
            this.Response.Write(ServiceInterface.GetService().GetAllVideos());
        }
        public void GetMSMLeftNum()
        {
            this.Response.Write(ServiceInterface.GetService().GetMSMLeftNum(Request["id"]));
        }
        public void GetMSMTest()
        {
            this.Response.Write(ServiceInterface.GetService().GetMSMTest(Request["id"]));
        }
        public void GetMBTest()
        {
        }
        public void ReSendMBInfo()
        {
            this.Response.Write(ServiceInterface.GetService().ReSendMBInfo(Request["id"]));
        }

        public void UpdateUserMapRows()
        {
        }

        public void GetMapObject()
        {
        }

        /// <summary>
        /// Edit-guarded save of the whole map from Request["data"]. Unlike most edit handlers, it
        /// is not given the current map ID.
        /// </summary>
        public void SaveMap()
        {
            if (CheckMapEditAcs() == false)
            { Response.Write("-1"); return; }
            this.Response.Write(ServiceInterface.GetService().SaveMap(Request["data"]));
        }

        public void SaveMapPhoto()
        {
            if (CheckMapEditAcs() == false)
            { Response.Write("-1"); return; }
            this.Response.Write(ServiceInterface.GetService().SaveMapPhoto(Request.PhysicalApplicationPath, Request.Files["Fdata"], Request["id"]));
        }
        /// <summary>
        /// Variant of SaveMapPhoto that takes the image from Request["data"] with a
        /// Request["base64"] value instead of an uploaded file.
        /// </summary>
        public void SaveMapPhoto1()
        {
            if (CheckMapEditAcs() == false)
            { Response.Write("-1"); return; }
            this.Response.Write(ServiceInterface.GetService().SaveMapPhoto1(Request.PhysicalApplicationPath, Request["data"], Request["id"],Request["base64"]));
        }
        public void GetOneMap()
        {
            this.Response.Write(ServiceInterface.GetService().GetOneMap(Request["id"]));
        }
        /// <summary>
        /// Edit-guarded. Request["add"] is passed with the item to change its z-index on the
        /// current map.
        /// </summary>
        public void EditUserMapZIndex()
        {
            if (CheckMapEditAcs() == false)
            { Response.Write("-1"); return; }
            this.Response.Write(ServiceInterface.GetService().EditUserMapZIndex(GetMapID(), Request["id"], Request["add"]));
        }
        /// <summary>
        /// Edit-guarded. Stores the users in Request["ShareUser"] as the sharing list for one item.
        /// </summary>
        public void UpdateMapItemShare()
        {
            if (CheckMapEditAcs() == false)
            { Response.Write("-1"); return; }
            this.Response.Write(ServiceInterface.GetService().UpdateMapItemShare(GetMapID(), Request["id"], Request["ShareUser"]));
        }
        public void RemoveUserMap()
        {
            if (CheckMapEditAcs() == false)
            { Response.Write("-1"); return; }
            this.Response.Write(ServiceInterface.GetService().RemoveUserMap(GetMapID(), Request["id"]));
        }
        /// <summary>
        /// Calls the service's MapObjInit for the item in Request["id"]. No rights check is made
        /// and nothing is written back.
        /// </summary>
        public void MapObjInit()
        {
            ServiceInterface.GetService().MapObjInit(Request["id"]);
        }
        /// <summary>
        /// Clears an item's values for the employee in Request["empid"]. A user other than "1"
        /// needs a cached entry for the current map with ClearAcs exactly "1". A missing entry or
        /// any other value writes "-1" and skips the call.
        /// </summary>
        public void MapObjZeroClearing()
        {
            if (LoginUserID != "1")
            {
                Hashtable acshashtable = MemoryTBHandle.mapAcsCache.GetAcs(LoginUserID, GetMapID());
                if (acshashtable.Count > 0)
                {
                    if (APExternal.ToString(acshashtable["ClearAcs"], "") != "1")
                    {
                        Response.Write("-1");
                        return;
                    }
                }
                else
                {
                    Response.Write("-1");
                    return;
                }
            }

            ServiceInterface.GetService().MapObjZeroClearing(Request["id"],Request["empid"]);
        }

        public void GetWeixAtList()
        {
            Response.Write("");
        }

        /// <summary>
        /// This and the next three actions are marked with System.Web.Http's AcceptVerbs("Get") and
        /// write the service's region and weather lookups straight to the response.
        /// </summary>
        [System.Web.Http.AcceptVerbs("Get")]
        public void getProvinces()
        {
            this.Response.Write(ServiceInterface.GetService().getProvinces());
        }
        [System.Web.Http.AcceptVerbs("Get")]
        public void getDistricts()
        {
            this.Response.Write(ServiceInterface.GetService().getDistricts(Request["id"]));
        }
        [System.Web.Http.AcceptVerbs("Get")]
        public void getCitys()
        {
            this.Response.Write(ServiceInterface.GetService().getCitys(Request["id"]));
        }
        [System.Web.Http.AcceptVerbs("Get")]
        public void GetWetherTest()
        {

            this.Response.Write(ServiceInterface.GetService().GetWetherTest(Request["id1"], Request["id2"], Request["id3"]));
        }

        /// <summary>
        /// Door, control and job filters are saved and read under the logged-in user's ID. The
        /// event-type, department and employee filters further down are keyed by the current map ID
        /// instead.
        /// </summary>
        public void SaveFilterDoor()
        {
            daMap.SaveFilter(LoginUserID, Request["ntype"], Request["id"], Request["data"], "Door");
        }

        public void GetFilterDoorNo()
        {
            this.Response.Write(daMap.GetFilterDoorNo(LoginUserID, Request["ntype"], Request["id"], Request["key"], Request["sortField"], Request["sortOrder"], Request["DeptName"], Request["JobName"]));
        }

        /// <summary>
        /// The "Sel" readers for door, control and job write only a non-empty result, so an empty
        /// result gives an empty response.
        /// </summary>
        public void GetFilterDoorSel()
        {
            string szOut = daMap.GetFilterDoorSel(LoginUserID, Request["ntype"], Request["id"], Request["key"], Request["sortField"], Request["sortOrder"], Request["DeptName"], Request["JobName"]);
            if (szOut != "") this.Response.Write(szOut);
        }

        public void SaveFilterControl()
        {
            daMap.SaveFilter(LoginUserID, Request["ntype"], Request["id"], Request["data"], "Control");
        }

        public void GetFilterControlNo()
        {
            this.Response.Write(daMap.GetFilterControlNo(LoginUserID, Request["ntype"], Request["id"], Request["key"], Request["sortField"], Request["sortOrder"], Request["DeptName"], Request["JobName"]));
        }

        public void GetFilterControlSel()
        {
            string szOut = daMap.GetFilterControlSel(LoginUserID, Request["ntype"], Request["id"], Request["key"], Request["sortField"], Request["sortOrder"], Request["DeptName"], Request["JobName"]);
            if (szOut != "") this.Response.Write(szOut);
        }

        public void SaveFilterJob()
        {
            daMap.SaveFilter(LoginUserID, Request["ntype"], Request["id"], Request["data"], "Job");
        }

        public void GetFilterJobNo()
        {
            this.Response.Write(daMap.GetFilterJobNo(LoginUserID, Request["ntype"], Request["id"], Request["key"], Request["sortField"], Request["sortOrder"], Request["DeptName"], Request["JobName"]));
        }

        public void GetFilterJobSel()
        {
            string szOut = daMap.GetFilterJobSel(LoginUserID, Request["ntype"], Request["id"], Request["key"], Request["sortField"], Request["sortOrder"], Request["DeptName"], Request["JobName"]);
            if (szOut != "") this.Response.Write(szOut);
        }

        /// <summary>
        /// Keyed by the current map ID, so every user viewing this map shares the same event-type
        /// filter.
        /// </summary>
        public void SaveFilterEventType()
        {
            daMap.SaveFilter(GetMapID(), Request["ntype"], Request["id"], Request["data"], "EventType");
        }

        public void GetFilterEventType()
        {
            this.Response.Write(daMap.GetFilterEventType(GetMapID(), Request["ntype"], Request["id"], Request["key"], Request["sortField"], Request["sortOrder"], Request["DeptName"], Request["JobName"]));
        }

        public void GetFilterEventTypeSel()
        {
            this.Response.Write(daMap.GetFilterEventTypeSel(GetMapID(), Request["ntype"], Request["id"], Request["key"], Request["sortField"], Request["sortOrder"], Request["DeptName"], Request["JobName"]));
        }

        public void SaveFilterDept()
        {
            daMap.SaveFilter(GetMapID(), Request["ntype"], Request["id"], Request["data"], "Dept");
        }

        public void GetFilterDeptSel()
        {
            this.Response.Write(daMap.GetFilterDeptSel(GetMapID(), Request["ntype"], Request["id"], Request["key"], Request["sortField"], Request["sortOrder"], Request["DeptName"], Request["JobName"]));
        }

        public void SaveFilterEmp()
        {
            daMap.SaveFilter(GetMapID(), Request["ntype"], Request["id"], Request["data"], "Emp");
        }

        public void GetFilterEmpSel()
        {
            this.Response.Write(daMap.GetFilterEmpSel(GetMapID(), Request["ntype"], Request["id"], Request["key"], Request["sortField"], Request["sortOrder"], Request["DeptName"], Request["JobName"]));
        }

        /// <summary>
        /// Only filter reader that passes paging, using Request["pageIndex"] and
        /// Request["pageSize"].
        /// </summary>
        public void GetFilterEmpNo()
        {
            this.Response.Write(daMap.GetFilterEmpNo(GetMapID(), Request["ntype"], Request["id"], Request["key"], Request["sortField"], Request["sortOrder"],Request["pageIndex"],Request["pageSize"], Request["DeptName"], Request["JobName"]));
        }

        /// <summary>
        /// Counts and lists employees for the current map. When IsExportExcel is "1", the page size
        /// is forced to 300000 so one page holds the whole result, and the result is sent as an
        /// Excel file instead of being written as text.
        /// </summary>
        public void SearchCountEmps()
        {
            string zidingyichaxun = APExternal.ToString(Request["IsExportExcel"], "");
            
            string pagesize = APExternal.ToString(Request["pageSize"], "");
            
            if (zidingyichaxun == "1")
            {
                pagesize = "300000";
            }
            // The service returns an encoded string. In export mode it is decoded below and its
            // "data" entry is read as the row list.
            var value = daMap.SearchCountEmps(GetMapID(), Request["ntype"], Request["id"], Request["key"], Request["sortField"],
                Request["sortOrder"], Request["pageIndex"], pagesize, Request["DeptList"],Request["DeptName"], Request["JobName"]);
            
            if (zidingyichaxun == "1")
            {
                DaReport table = new DaReport();
                string cols = Request["columns"];
                // File title is a timestamp in yyyyMMddHHmmssfff form, 17 digits running from year
                // down to milliseconds.
                string zidingyibiaotitle = System.DateTime.Now.ToString("yyyyMMddHHmmssfff");
                // Request["columns"] is converted into the column list that ExportExcel uses for
                // the sheet.
                ArrayList colsss = APExternal.ToArrayList(cols);
                var fanhuiValue = APExternal.Decode(value) as Hashtable;
                table.ExportExcel(this.Response, colsss, (System.Collections.ArrayList)fanhuiValue["data"],zidingyibiaotitle);
            }
            else
            {
                this.Response.Write(value);
            }
        }
        /// <summary>
        /// 地图方案
        /// </summary>
        public void GetMapIDList()
        {
            // Writes the list of map schemes from BLLMap, with no map-rights check.
            Response.Write(BLLMap.GetMapIDList());
        }

        public void InsertnNewMap()
        {
            // Creates a map named by Request["mapName"] and writes BLLMap's result.
            Response.Write(BLLMap.InsertnNewMap(Request["mapName"]));
        }

        /// <summary>
        /// Checks the delete right of the map named in Request["id"], not the session's current
        /// map. When the cache has no DeleteAcs for it, the Hashtable indexer yields null, ToString
        /// turns that into "", and "-1" is written.
        /// </summary>
        public void DeleteMap()
        {
            if (LoginUserID != "1")
            {
                if (APExternal.ToString(MemoryTBHandle.mapAcsCache.GetAcs(LoginUserID, APExternal.ToString(Request["id"], ""))["DeleteAcs"], "") != "1")
                {
                    Response.Write("-1"); return;
                }
            }

            Response.Write(BLLMap.DeleteMap(Request["id"]));
        }
        /// <summary>
        /// Switches the user's current map to Request["id"]. A user other than "1" needs a cached
        /// entry for that map with LookAcs exactly "1".
        /// </summary>
        public void UpdateMapModel()
        {

            try
            {
                string szMapID = APExternal.ToString(Request["id"], "");

                if (LoginUserID != "1")
                {
                    Hashtable acshashtable = MemoryTBHandle.mapAcsCache.GetAcs(LoginUserID, szMapID);
                    if (acshashtable.Count > 0)
                    {
                        if (APExternal.ToString(acshashtable["LookAcs"], "") != "1")
                        {
                            Response.Write("-1");
                            return;
                        }
                    }
                    else
                    {
                        Response.Write("-1");
                        return;
                    }
                }

                // Session["MapID"] changes only when the stored default update reports 1, so the
                // session and the saved default move together.
                if (BLLMap.UpdateUserDefaultMapID(LoginUserID, Request["id"]) == 1)
                {
                    Session["MapID"] = szMapID;
                }

            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// 地图授权
        /// </summary>
        public void GetUserIDList()
        {
            // An empty or missing id writes nothing at all, not an empty list.
            string id = Request["id"];
            if (!string.IsNullOrEmpty(id))
            {
                ArrayList arrayList = BLLMap.GetTUser(id);
                Response.Write(APExternal.Encode(arrayList));
            }
        }

        /// <summary>
        /// Saves map rights from Request["data"]. A user other than "1" must pass CheckMapPageAcs,
        /// and a refusal returns with no output.
        /// </summary>
        public void SaveUserMapAcs()
        {
            if (LoginUserID != "1")
            {
                if (CheckMapPageAcs() == false)
                {
                    return;
                }
            }

            string data = Request["data"];

            BLLMap.SaveUserMapAcs(data);

            // Reloads the rights cache after the save, so later GetAcs lookups in the checks above
            // see the new rights.
            MemoryTBHandle.mapAcsCache.Load(false);
        }
    }
}
