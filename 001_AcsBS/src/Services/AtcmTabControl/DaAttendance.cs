/*
 * Serves the attendance pages by forwarding each operation in the region groups to the same-named
 * or closely named call on the object returned by ServiceInterface.GetService(). Parameters take
 * one of three forms: a Hashtable passed through APExternal.Encode before sending, a paging
 * request built as a WebServer.APPage, or plain strings and JSON text handed on unchanged. The
 * class holds no fields, so its calls need no particular order and each one fetches the service
 * again.
 */
namespace AcsBS
{

    public class DaAttendance
    {
        #region "對象時間制度類"
        /// <summary>
        /// Like most members here, it returns whatever string the service produces, and nothing is
        /// parsed or checked on this side.
        /// </summary>
        public string GetTsList()
        {
            return ServiceInterface.GetService().GetTsList();
        }
        public string GetTimeFieldList(string TimeStandID)
        {
            return ServiceInterface.GetService().GetTimeFieldList(TimeStandID);
        }
        /// <summary>
        /// Packs the six filter values into a Hashtable under fixed key strings and sends the
        /// encoded table as one argument, so renaming a key changes the payload the service
        /// receives. A null argument is stored as a null entry, because Hashtable allows null
        /// values; it is not skipped.
        /// </summary>
        public string QueryObjectTimeSystem(
            string ID,string sTime,string eTime,
            string JobID,string DeptID,string KQObject)
        {
            System.Collections.Hashtable h = new System.Collections.Hashtable();
            h["ID"] = ID;
            h["sTime"] = sTime;
            h["eTime"] = eTime;
            h["JobID"] = JobID;
            h["DeptID"] = DeptID;
            h["KQObject"] = KQObject;

            return ServiceInterface.GetService().QueryObjectTimeSystem(APExternal.Encode(h));
        }
        /// <summary>
        /// Uses the same packing as QueryObjectTimeSystem but with only ID and KQObject, so the
        /// encoded table has two entries.
        /// </summary>
        public string QueryObjectTimeSystemList(string ID,string KQObject)
        {
            System.Collections.Hashtable h = new System.Collections.Hashtable();
            h["ID"] = ID;
            h["KQObject"] = KQObject;

            return ServiceInterface.GetService().QueryObjectTimeSystemList (APExternal.Encode(h));

        }
        public void RemoveTimeSystem(string ID)
        {

            ServiceInterface.GetService().RemoveTimeSystem(ID);
        }
        /// <summary>
        /// InsertTsNode, UpdateTsNode and RemoveTsNode encode a Hashtable the caller has built and
        /// do not change it first. RemoveTimeStandItem and RemoveTimeSystem take a bare id instead.
        /// </summary>
        public void InsertTsNode(System.Collections.Hashtable data)
        {
            ServiceInterface.GetService().InsertTsNode(APExternal.Encode(data));
        }
        public void UpdateTsNode(System.Collections.Hashtable data)
        {
            ServiceInterface.GetService().UpdateTsNode(APExternal.Encode(data));
        }
        public void RemoveTimeStandItem(string id)
        { 
            ServiceInterface.GetService().RemoveTimeStandItem(id);
        }
        public void RemoveTsNode(System.Collections.Hashtable data)
        {
            ServiceInterface.GetService().RemoveTsNode(APExternal.Encode(data));
        }
        /// <summary>
        /// The APPage constructor takes sort field and sort order before index and size, which is
        /// the reverse of this method's parameter order, so keep that mapping when editing. The
        /// last four constructor slots are null, and id goes to the service beside the page rather
        /// than inside it.
        /// </summary>
        public string GetTimeStandField(string UserID, string key, string id, int index, int size, string sortField, string sortOrde)
        {
            WebServer.APPage apPage = new WebServer.APPage(UserID, key, sortField, sortOrde, index, size, null, null, null, null);
            return ServiceInterface.GetService().GetTimeStandField(apPage, id);
        }
        public string SearchTimeStandField(string id)
        {
            return ServiceInterface.GetService().SearchTimeStandField(id);
        }
        public void AddTimeSystem(System.Collections.Hashtable data)
        {
            ServiceInterface.GetService().AddTimeSystem(APExternal.Encode(data));
        }

        public void SaveTimeStandField(System.Collections.Hashtable data)
        {
            ServiceInterface.GetService().SaveTimeStandField(APExternal.Encode(data));
        }

        /// <summary>
        /// Builds the same APPage as GetTimeStandField but has no id, so the service receives only
        /// the page.
        /// </summary>
        public string SearchRecess(string UserID, string key, int index, int size, string sortField, string sortOrde)
        {
            WebServer.APPage apPage = new WebServer.APPage(UserID, key, sortField, sortOrde, index, size, null, null,null, null);
            return ServiceInterface.GetService().SearchRecess(apPage);
        }


        public void SaveAskRecess(System.Collections.Hashtable data)
        {
            ServiceInterface.GetService().SaveAskRecess(APExternal.Encode(data));
        }
        public string SearchAskRecess(string id)
        {
            return ServiceInterface.GetService().SearchAskRecess(id);
        }
        public void RemoveAskRecess(string id)
        {
            ServiceInterface.GetService().RemoveAskRecess(id);
        }
        /// <summary>
        /// Pages the same way as SearchRecess. SaveEvect, SearchEvect and RemoveEvect below follow
        /// the encode-or-pass-id pattern of the AskRecess methods.
        /// </summary>
        public string GetEvect(string UserID, string key, int index, int size, string sortField, string sortOrde)
        {
            WebServer.APPage apPage = new WebServer.APPage(UserID, key, sortField, sortOrde, index, size, null, null, null, null);
            return ServiceInterface.GetService().GetEvect(apPage);
        }

        public void SaveEvect(System.Collections.Hashtable data)
        {
            ServiceInterface.GetService().SaveEvect(APExternal.Encode(data));
        }
        public string SearchEvect(string id)
        {
            return ServiceInterface.GetService().SearchEvect(id);
        }
        public void RemoveEvect(string id)
        {
            ServiceInterface.GetService().RemoveEvect(id);
        }


        /// <summary>
        /// The review calls pass the acting user id first and the record id second, and swapping
        /// the two would still compile because both are strings.
        /// </summary>
        public void ReviewRecess(string Userid, string id)
        {
            ServiceInterface.GetService().ReviewRecess(Userid, id);
        }

        public void ReviewRecessNG(string Userid, string id)
        {
            ServiceInterface.GetService().ReviewRecessNG(Userid, id);
        }

        public void UnReviewRecess(string Userid, string id)
        {
            ServiceInterface.GetService().UnReviewRecess(Userid, id);
        }

        public void ReviewEvect(string Userid, string id)
        {
            ServiceInterface.GetService().ReviewEvect(Userid, id);
        }
        
        public void UnReviewEvect(string Userid, string id)
        {
            ServiceInterface.GetService().UnReviewEvect(Userid, id);
        }

        public string GetTimeSystem(string type)
        {
            return ServiceInterface.GetService().GetTimeSystem(type);
        }

        #endregion "對象時間制度類"

        #region "出勤系統基本設置"
        public string GetKQPo(string UserID, string key, int index, int size, string sortField, string sortOrde)
        {
            WebServer.APPage apPage = new WebServer.APPage(UserID, key, sortField, sortOrde, index, size, null, null, null, null);
            return ServiceInterface.GetService().GetKQPo(apPage);
        }

        public void SavePo(System.Collections.Hashtable data)
        {
            ServiceInterface.GetService().SavePo(APExternal.Encode(data));
        }

        /// <summary>
        /// Unlike QueryObjectTimeSystemList, this sends id and KQObject to the service as separate
        /// strings, not in an encoded table.
        /// </summary>
        public string QueryKQPoList(string id,string KQObject)
        {
            return ServiceInterface.GetService().QueryKQPoList(id, KQObject);
        }

        public void RemovePo(string id)
        {
            ServiceInterface.GetService().RemovePo(id);
        }

        public string GetKQOption()
        {
            return ServiceInterface.GetService().GetKQOption();
        }

        public void SaveOption(System.Collections.Hashtable data)
        {
            ServiceInterface.GetService().SaveOption(APExternal.Encode(data));
        }


        #endregion "出勤系統基本設置"

        #region "節假日"
        public string GetHolidayList()
        {
            return ServiceInterface.GetService().GetHolidayList();
        }
        public void SaveHoliday(System.Collections.Hashtable data)
        {
            ServiceInterface.GetService().SaveHoliday(APExternal.Encode(data));
        }
        public void DeleteHoliday(string id)
        {
            ServiceInterface.GetService().DeleteHoliday(id);
        }
        /// <summary>
        /// Sits in the holiday region and takes the same encoded Hashtable form as SaveHoliday.
        /// </summary>
        public void BulkCopyKQInfo(System.Collections.Hashtable data)
        {
            ServiceInterface.GetService().BulkCopyKQInfo(APExternal.Encode(data));
        }
        #endregion

        #region "出勤基礎數據"
        /// <summary>
        /// Reverses the usual direction: the JSON text and key go in raw, and the service's result
        /// is passed through APExternal.Encode before it is returned. apPage defaults to null and
        /// is forwarded unchanged, so a caller that omits it sends no paging request.
        /// </summary>
        public string QueryKQInfo(string json,string key, WebServer.APPage apPage = null)
        {
            return APExternal.Encode(ServiceInterface.GetService().QueryKQInfo(json, key, apPage));
        }
        /// <summary>
        /// RecalculationKQ, UpdateKQInfo, UpdateKQInfoNote and RemoveKQInfo forward their JSON
        /// string unchanged and return nothing to the caller.
        /// </summary>
        public void RecalculationKQ(string json)
        {
            ServiceInterface.GetService().RecalculationKQ(json);
        }
        public void UpdateKQInfo(string json)
        {
            ServiceInterface.GetService().UpdateKQInfo(json);
        }
        public void UpdateKQInfoNote(string json)
        {
            ServiceInterface.GetService().UpdateKQInfoNote(json);
        }
        public void RemoveKQInfo(string json)
        {
            ServiceInterface.GetService().RemoveKQInfo(json);
        }



        #endregion "出勤基礎數據"

        #region "員工刷卡權限"
        public void SaveCard(System.Collections.Hashtable data)
        {
            ServiceInterface.GetService().SaveCard(APExternal.Encode(data));
        }
        /// <summary>
        /// Returns the service string directly, without the APExternal.Encode wrapping that
        /// QueryKQInfo applies.
        /// </summary>
        public string GetKQCard(string json)
        {
            return ServiceInterface.GetService().GetKQCard(json);
        }
        public void RemoveCard(System.Collections.Hashtable data)
        {
            ServiceInterface.GetService().RemoveCard(APExternal.Encode(data));
        }

        public string QueryStrKQPo(string id)
        {
            return ServiceInterface.GetService().QueryStrKQPo(id);
        }


        /// <summary>
        /// QueryKQInfoCount and GetKQInfoCount encode the service result the way QueryKQInfo does,
        /// but only QueryKQInfoCount accepts a paging request.
        /// </summary>
        public string QueryKQInfoCount(string json, string key, WebServer.APPage apPage = null)
        {
            return APExternal.Encode(ServiceInterface.GetService().QueryKQInfoCount(json, key, apPage));
        }

        public string GetKQInfoCount(string json, string key)
        {
            return APExternal.Encode(ServiceInterface.GetService().GetKQInfoCount(json, key));
        }

        /// <summary>
        /// Sits in the card region and forwards the node id and the Type string unchanged.
        /// </summary>
        public void TimeFieldNodeMove(string ID, string Type)
        {
            ServiceInterface.GetService().TimeFieldNodeMove(ID, Type);
        }

        #endregion "員工刷卡權限"


        /// <summary>
        /// 加载考勤统计分析的基础数据
        /// </summary>
        public string QueryKQInfoSummary(string json, string key, string tableType, string ShowValueType)
        {
            // Forwards tableType and ShowValueType unchanged beside json and key, and encodes the
            // result the way QueryKQInfo does.
            return APExternal.Encode(ServiceInterface.GetService().QueryKQInfoSummary(json, key, tableType, ShowValueType));
        }

    }
}
