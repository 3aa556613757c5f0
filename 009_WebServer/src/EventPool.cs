/*
 * Collects controller events and pushes them to the web clients. Card reads are handed to the
 * IAPCode instance, which receives AddEventToShow as its display callback at construction. Alarms
 * are resolved to a door and event type, then shown, saved and forwarded to the door alarm
 * handler. EventIndex numbers events and is shared with the code object by reference, so both
 * advance one counter; status, log, progress and UI messages go to the mediator or to the
 * TWebSocket created here.
 */
using NorleVo;
using AcsSystem;
using Logger;
using Newtonsoft.Json.Linq;
using System;
using System.Collections;
using System.Runtime;

namespace WebServer
{
    public class EventPool
    {
        private IWebSocket ws;
        private IAPCode code;

        private TEventList EventList;
        /// <summary>
        /// Running event number, incremented for each alarm here and passed by ref to OnInsertCode
        /// for card events.
        /// </summary>
        private uint EventIndex = 0;
        public Mediator mediator;

        public OnReadCard readcard_event;
        public OnAlarm alarm_event;

        public EventPool(Mediator _mediator,IAPCode vcode)
        {
            mediator = _mediator;
            EventList = new TEventList(mediator);
            ws = new TWebSocket(mediator);
            code = vcode;
            code.SetAddEventShow(AddEventToShow);
            // The two delegate fields are pre-subscribed to this class's handlers, so any holder
            // of them reaches OnReadCardEvent and OnAlarmEvent.
            readcard_event += OnReadCardEvent;
            alarm_event += OnAlarmEvent;
        }

        public void WSSendToMap()
        {
            ws.WSSendMap();
        }

        public void Send2OtherObject(string id, APControlStatus[] vStatus,int type = 0, int ControlID = 0)
        {
            try
            {
                string value = mediator.buildStr2Send("", "ControlStatus", APExternal.Encode(vStatus));

                // A non-zero ControlID sends the ControlStatus message only to clients tied to
                // that controller; otherwise it goes to all clients of the given type. Errors are
                // dropped.
                if(ControlID != 0)
                {
                    mediator.send2AllClient(ControlID, value);
                    return;
                }
                
                mediator.send2AllClient(value, type);
            }
            catch (Exception)
            {

            }

        }

        public void Send2OtherObject(string id, ArrayList vStatus, int type = 0)
        {
            try
            {
                // Same ControlStatus message built from a list of statuses, always broadcast by
                // type; errors are dropped.
                string value = mediator.buildStr2Send("", "ControlStatus", APExternal.Encode(vStatus));


                mediator.send2AllClient(value, type);
            }
            catch (Exception)
            {

            }

        }

        // 触发报警事件处理函数
        public void OnAlarmEvent(string Serial,DateTime Datetime, byte Door, byte EventType, byte reader)
        {
            RAcsEvent event_data = new RAcsEvent();
            REvent rEvent = new REvent();

            // The door number is made zero-based for the lookup: 1 becomes 0, and 0 stays 0, so
            // inputs 0 and 1 map to the same door.
            if (Door > 0) Door--;

            mediator.SetDoorData(ref event_data, Serial, Door.ToString());
            // SetEventData may replace EventType with the looked-up EventID, but the raw EventType
            // is written back below, so only the text and colours from the lookup remain.
            SetEventData(ref event_data, EventType);

            // 写入触发报警事件
            EventIndex++;
            rEvent.Index = EventIndex;

            event_data.Datetime = Datetime;
            event_data.Door = Door;
            event_data.EventType = EventType;
            event_data.Reader = reader;
            event_data.isAlarm = true;
            event_data.HasData = true;
            event_data.Index = EventIndex;
            // A fresh GUID string is used as SaveTimeStamp.
            event_data.SaveTimeStamp = Guid.NewGuid().ToString();
            mediator.SnapVedio(ref event_data);
            rEvent.HasData = true;
            rEvent.isAlarm = true;
            // Assigned after SnapVedio, so the shown event includes whatever the snapshot step
            // set.
            rEvent.Event = event_data;

            AddEventToShow(rEvent);

            mediator.SaveAlarmEvent(event_data);
            // Events whose door lookup left no ControlID are saved and shown but not passed to the
            // door alarm handler; otherwise the id must parse as an int.
            if (event_data.ControlID == null) return;

            WebServer.ExternalData.DoorDataHandle.SetAlarm(int.Parse(event_data.ControlID), event_data.Door, event_data.EventType, event_data.Datetime);
        }

        // 触发新刷卡事件
        public void AddEventToShow(REvent value)
        {
            try
            {
                // An empty string from the event list means nothing is sent. Any exception is
                // swallowed, so a display failure never reaches the caller.
                string vSendToWebSocket = EventList.GetSendToWebSocket(value);

                if (vSendToWebSocket != "")
                {
                    mediator.SendAllToClient(mediator.buildStr2Send("0", "Event", vSendToWebSocket));
                }
            }
            catch
            {

            }
        }

        // 触发刷卡事件处理函数
        public void OnReadCardEvent(RAcsEvent e, out byte relay, out bool OpenDoor)
        {
            // Starts with no relay and no opening; OnInsertCode sets the final values.
            relay = 0;
            OpenDoor = false;
            bool IsAPErr = false;
            RCodeData data = new RCodeData();

            // EType 1 builds the card record with GetCardStruct. Any other type uses
            // GetChinaCardStruct, with CardNo and Datetime repeated in several positions.
            if (e.EType == 1)
                data = code.GetCardStruct(e.Serial, e.Datetime, e.CardNo, e.Door, e.EventType, e.CardIndex, e.Reader);
            else
                data = code.GetChinaCardStruct(
                    e.Serial,
                    e.Datetime,
                    e.EventType,
                    e.Reader,
                    e.CardNo,
                    e.CardNo,
                    e.CardNo,
                    e.Datetime,
                    e.CardNo,
                    e.CardNo,
                    e.CardNo,
                    e.Datetime,
                    e.Datetime
                    );

            // The raw event is attached before OnInsertCode so the code object receives it; the
            // IsAPErr result of the call is not passed on.
            data.e = e;
            code.OnInsertCode(e.EType, data, out relay, out OpenDoor, out IsAPErr,ref EventIndex);
        }

        // 设置事件类型
        public void SetEventData(ref RAcsEvent data, byte Event)
        {
            Hashtable ht = mediator.SearchEventType(Event.ToString());
            // The fields change only when the lookup returns rows. EventID defaults to 0, and
            // Convert.ToByte throws for a value above 255.
            if (ht.Count > 0)
            {

                data.EventType = Convert.ToByte(APExternal.ToString(ht["EventID"],"0"));
                data.EventTypeStr = APExternal.ToString(ht["Event"],"");
                data.Background = APExternal.ToString(ht["Background"],"");
                data.FrontColor = APExternal.ToString(ht["FrontColor"],"");

            }
        }

        // 设置进度条
        public void SetProgressbarValue(int value)
        {
            ws.SetProgressbarValue(value);
        }
        // 把日志显示到客户端
        // type 0:通用提示
        //      1:uiview提示
        //      2:主页提示
        //      3:主页提示红色
        //      4:布控显示
        //      5:访客照片
        //      9:签到
        public void ShowLog(string value, int type = 0)
        {
            ws.ShowLog(value,type);
        }

        public void RealTimeEvent(string value)
        {
            ws.RealTimeEvent(value);
        }

        public void ShowUIMessage(string type,Hashtable value)
        {
            Hashtable ht_data = new Hashtable();
            ht_data["type"] = type;
            ht_data["data"] = value;
            ws.ShowUIMessage(ht_data);
        }

        public void ShowUIMessage(string eventName,string controlName, string Serial, string IP,string type)
        {
            Hashtable ht_data = new Hashtable();

            ht_data["Name"] = controlName;
            ht_data["Serial"] = Serial;
            ht_data["IP"] = IP;
            ht_data["EventTime"] = DateTime.Now.ToString(AcsTime.TimeLongFormat);
            ht_data["Event"] = eventName;
            ht_data["type"] = type;
            ht_data["IsVoice"] = GlobalAPConfig.UIMessage.DataModel.IsVoice;
            ht_data["ContinuedTime"] = GlobalAPConfig.UIMessage.DataModel.ContinuedTime;

            // The UI message is sent first, then the same event goes out as a text log line with
            // the time, name, serial and IP.
            ShowUIMessage("UIMessage", ht_data);

            //数据放在ui界面显示
            string vShow = APExternal.SetShowString(DateTime.Now, Language.Current.Name + "：" + controlName + " " + Language.Current.Serial + "：" + Serial + "，IP：" + IP, eventName);
            ShowLog(vShow);
        }
    }
}
