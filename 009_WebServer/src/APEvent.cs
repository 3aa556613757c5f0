/*
 * Stores and looks up access events through DALEvent, classifies event codes, and builds JSON for
 * single card and alarm events. Event code classification checks for exact membership in the
 * comma-separated InStatusStr and OutStatusStr lists. Lookups by ID or TimeStamp put one key into
 * a Hashtable and pass it to a shared overload. That overload asks the mediator for the event's
 * control so the stored door name can be replaced with one from the control's hardwareType. The
 * JSON builders wrap the resulting row under "data" and, under "Snap", the snapshot files the
 * mediator finds for the event's time and photo file name.
 */
using System;
using System.Collections;
using System.Linq;

namespace WebServer
{	
	/// <summary>
	/// 事件
	/// </summary>
    public class APEvent
    {
        /// <summary>
        /// Used by the card and alarm lookups to find a control by ID and to list snapshot files;
        /// it must not be null when those methods run.
        /// </summary>
        private Mediator mediator;
        /// <summary>
        /// Read once at construction from AcsSystem.EventTypeHandle and later split on commas by
        /// EventIsIn, so it is expected to be a comma-separated list of event codes.
        /// </summary>
        public readonly string InStatusStr = AcsSystem.EventTypeHandle.InStatusStr;
        public readonly string OutStatusStr = AcsSystem.EventTypeHandle.OutStatusStr;

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="mediator"></param>
        public APEvent(Mediator mediator)
        {
            this.mediator = mediator;
        }

        public void SaveCardEvent(RAcsEvent data, string RealCard)
        {
            DALEvent.SaveCardEvent(data, RealCard);
        }

        public void SaveAlarmEvent(RAcsEvent data)
        {
            DALEvent.SaveAlarmEvent(data);
        }
		
		/// <summary>
		/// 根据ID查找事件类型
		/// </summary>
		/// <param name="id"></param>
		public Hashtable SearchEventType(string id)
		{
			ArrayList Data = GetEventType(id);
			// Reduces the list from GetEventType to its first record, so only one row comes back
			// even if several match the id.
			return DBUtil.GetFirstRec(Data);
		}
		
		/// <summary>
		/// 获取事件列表
		/// </summary>
		public ArrayList GetEventTypeList()
		{
			return GetEventType("");
		}
		
		/// <summary>
		/// 根据ID获取事件类型
		/// </summary>
		/// <param name="id"></param>
		public ArrayList GetEventType(string id){
		    return DALEvent.GetEventType(id);
		}

        public string EventIsInStr()
        {
            return InStatusStr;
        }

        public string EventIsOutStr()
        {
            return OutStatusStr;
        }

        public string EventIsInOutStr()
        {
            // Joins both lists with a comma so the result keeps the same format, e.g. "10,11" and
            // "12" give "10,11,12".
            return InStatusStr + "," + OutStatusStr;
        }

        public bool EventIsIn(string Event)
        {
            // Split plus Contains compares whole entries only, so with a list "10,11" the event
            // "1" is not found and "10" is; an entry with surrounding spaces would not match
            // either.
            string[] eventList = InStatusStr.Split(',');
            return eventList.Contains(Event);
        }

        public bool EventIsOut(string Event)
        {
            string[] eventList = OutStatusStr.Split(',');
            return eventList.Contains(Event);
        }

        public bool EventIsOutOrIn(string Event)
        {
            return EventIsIn(Event) || EventIsOut(Event);
        }

        public bool EventIsNeedDown(byte Event)
        {
            // A fixed set of four codes; any other byte returns false.
            byte[] eventList = new byte[] { 1, 2, 3, 76 };

            return eventList.Contains(Event);
        }

        public byte GetEventInOut(byte Reader)
        {
            // With Reader 3 (odd) this returns 10, and with Reader 2 (even) it returns 11.
            return GetEventInOut((byte)11, (byte)10, Reader);
        }

        public byte GetEventOutTime(byte Reader)
        {
            return GetEventInOut((byte)98, (byte)97, Reader);
        }

        public byte GetEventInOut(byte inEvent,byte outEvent,byte Reader)
        {
            // Only the lowest bit of Reader is tested, so Reader 0 and every even value give
            // inEvent.
            if ((Reader & 1) == 1) return outEvent;
            return inEvent;
        }

        public ArrayList GetMapObjCardEvent(string where){
            return DALEvent.GetMapObjCardEvent(where);
        }
		
		/// <summary>
        /// 根据事件ID获取刷卡事件数据
        /// </summary>
        /// <param name="id">事件ID</param>
        /// <returns>JSON数据</returns>
        public string GetCardEvent(string id)
        {
            // One-key filter passed to the shared Hashtable overload, which hands it to
            // DALEvent.GetCardEvent.
            Hashtable where = new Hashtable();

            where["ID"] = id;
            return GetCardEvent(where);
        }

        /// <summary>
        /// 根据事件TimeStamp获取刷卡事件数据
        /// </summary>
        /// <param name="TimeStamp">事件TimeStamp</param>
        /// <returns>JSON数据</returns>
        public string GetCardEventTimeStamp(string TimeStamp)
        {
            Hashtable where = new Hashtable();

            where["TimeStamp"] = TimeStamp;
            return GetCardEvent(where);
        }

        public string GetCardEvent(Hashtable data){
            Hashtable cardEvent = DALEvent.GetCardEvent(data);
            // No matching row gives an empty string rather than JSON, so callers must check for ""
            // before parsing.
            if (cardEvent.Count == 0) {
                return "";
            }
            string ControlID = APExternal.ToString(cardEvent["ControlID"], "");
            // The stored DoorName is only replaced when a ControlID is present and the control and
            // its hardwareType are found; the Reader value defaults to 0 when it is missing.
            if (!string.IsNullOrEmpty(ControlID)) {
                APControl control = mediator.GetControlByID(ControlID);
                if (control != null && control.hardwareType != null) {
                    cardEvent["DoorName"] = control.hardwareType.GetDoorName(APExternal.ToString(cardEvent["DoorName"], ""), APExternal.ToInt(cardEvent["Reader"], 0));
                }
            }
            string AppBasePath = AppDomain.CurrentDomain.SetupInformation.ApplicationBase;
            string PhotoFileName = APExternal.ToString(cardEvent["PhotoFileName"],"");
            // DateTime.Now is passed as the default value, which then picks the snapshot folder
            // date when EventTime cannot be read.
            DateTime EventTime = APExternal.ToDate(cardEvent["EventTime"], DateTime.Now);
            // Resulting JSON has two keys: "data" holds the whole event row and "Snap" holds
            // whatever GetSnapPathFiles returns.
            Hashtable jsonHash = new Hashtable();
            jsonHash["data"] = cardEvent;
            jsonHash["Snap"] = mediator.GetSnapPathFiles(AppBasePath, EventTime, PhotoFileName);
            return APExternal.Encode(jsonHash);
        }
		

        public string GetAlarmEvent(object Id, object PhotoFileName, object EventTime)
        {
            Hashtable jsonHash = new Hashtable();
            Hashtable AlarmEvent = new Hashtable();
            DateTime EventTime2 = DateTime.MinValue;
            string id = "";
            string AppBasePath = "";
            string PhotoFileName2 = "";
            string jsonString = "";
            // The id is converted to a string and looked up through GetAlarmEvent(string), which
            // also resolves the door name before the row is wrapped.
            id = APExternal.ToString(Id,"");
            AlarmEvent = GetAlarmEvent(id);
            // Same empty-string result as the card lookup when no alarm row matches.
            if (AlarmEvent.Count == 0) {
                return "";
            }
            AppBasePath = AppDomain.CurrentDomain.SetupInformation.ApplicationBase;
            PhotoFileName2 = APExternal.ToString(AlarmEvent["PhotoFileName"],"");
            EventTime2 = APExternal.ToDate(AlarmEvent["EventTime"], DateTime.Now);
            jsonHash["data"] = AlarmEvent;
            jsonHash["Snap"] = mediator.GetSnapPathFiles(AppBasePath, EventTime2, PhotoFileName2);
            jsonString = APExternal.Encode(jsonHash);
            return jsonString;
        }

        public string GetAlarmEventSaveTimeStamp(object TimeStamp)
        {
            Hashtable jsonHash = new Hashtable();
            Hashtable AlarmEvent = new Hashtable();
            DateTime EventTime2 = DateTime.MinValue;
            string Id = "";
            string AppBasePath = "";
            string PhotoFileName2 = "";
            string jsonString = "";
            Id = APExternal.ToString(TimeStamp, "");
            AlarmEvent = GetAlarmEventTimeStamp(Id);
            if (AlarmEvent.Count == 0)
            {
                return "";
            }
            string PhotoFileName = APExternal.ToString(AlarmEvent["PhotoFileName"], "");
            // EventTime is first turned into a string and then parsed by ToDate, with DateTime.Now
            // as its default.
            string EventTime = APExternal.ToString(AlarmEvent["EventTime"], "");

            AppBasePath = AppDomain.CurrentDomain.SetupInformation.ApplicationBase;
            PhotoFileName2 = APExternal.ToString(PhotoFileName, "");
            EventTime2 = APExternal.ToDate(EventTime, DateTime.Now);
            jsonHash["data"] = AlarmEvent;
            jsonHash["Snap"] = mediator.GetSnapPathFiles(AppBasePath, EventTime2, PhotoFileName2);
            jsonString = APExternal.Encode(jsonHash);
            return jsonString;
        }

        /// <summary>
        /// 根据事件ID获取报警事件数据
        /// </summary>
        /// <param name="id">事件ID</param>
        /// <returns>事件数据</returns>
        public Hashtable GetAlarmEvent(string id)
        {
            Hashtable where = new Hashtable();

            where["ID"] = id;
            return GetAlarmEvent(where);
        }

        /// <summary>
        /// 根据事件TimeStamp获取报警事件数据
        /// </summary>
        /// <param name="TimeStamp">事件TimeStamp</param>
        /// <returns>事件数据</returns>
        public Hashtable GetAlarmEventTimeStamp(string TimeStamp)
        {
            Hashtable where = new Hashtable();

            where["TimeStamp"] = TimeStamp;
            return GetAlarmEvent(where);
        }

        public Hashtable GetAlarmEvent(Hashtable data)
        {
            // No empty check here; the public JSON methods test Count on the returned table
            // themselves.
            Hashtable alarmEvent = DALEvent.GetAlarmEvent(data);

            string ControlID = APExternal.ToString(alarmEvent["ControlID"], "");
            APControl control = mediator.GetControlByID(ControlID);
            if (control != null && control.hardwareType != null)
            {
                // The reader argument is always 0 for alarms, unlike the card path, which passes
                // the event's Reader.
                alarmEvent["DoorName"] = control.hardwareType.GetDoorName(APExternal.ToString(alarmEvent["DoorName"], ""), 0);
            }
            return alarmEvent;
        }
    }

}
