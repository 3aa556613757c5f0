/*
 * Builds the reply a cloud HTTP controller receives after an upload. Every constructor ends in the
 * full constructor, which fills the fields, looks up a description for the event type and stores
 * the new object on the MHttpControl context. The last reply built for a request is therefore the
 * one the context holds. ToHashtable selects the fields sent to the device, ToString encodes them,
 * and two subclasses add the index of an uploaded card or alarm record.
 */
using System;
using System.Collections;

namespace WebServer.HttpCard.Model
{
    /// <summary>
    /// 返回给云HTTP控制器的刷卡结果：{Card,ActIndex,Reader,AcsRes,Time,Note,Name,Voice,Systime}
    /// </summary>
    public class MHttpCardReturn
    {
        /// <summary>1=开门 0=拒绝 2=报警</summary>
        public string AcsRes { get; set; } = "0";
        public string Card { get; set; } = "";
        public string Reader { get; set; } = "0";
        public string ActIndex { get; set; } = "0";
        /// <summary>开门时长</summary>
        public string Time { get; set; } = "0";
        public string Name { get; set; } = "";
        public string Note { get; set; } = "";
        public string Voice { get; set; } = "";
        /// <summary>事件说明</summary>
        public string Event { get; set; } = "";
        public int EventType { get; set; }

        /// <summary>
        /// 拒绝，事件类型取 mHttpControl.EventType
        /// </summary>
        public MHttpCardReturn(MHttpControl mHttpControl)
            : this(mHttpControl, "0", mHttpControl.HttpEmployee == null ? "" : mHttpControl.HttpEmployee.CardNo,
                  mHttpControl.Reader.ToString(), "0", mHttpControl.HttpEmployee == null ? "" : mHttpControl.HttpEmployee.EmployeeName, mHttpControl.EventType)
        {
        }

        /// <summary>
        /// 带提示的结果（数据错误等），eventType 写入控制器上下文
        /// </summary>
        public MHttpCardReturn(MHttpControl mHttpControl, string msg, int eventType)
            : this(mHttpControl, "0", "", mHttpControl.Reader.ToString(), "0", "", eventType)
        {
            Note = msg;
            Voice = msg;
        }

        /// <summary>
        /// Reader always comes from the context, not from door. An empty door gives ActIndex "0",
        /// an empty openTime gives Time "0", and an empty note or voice falls back to the event
        /// description.
        /// </summary>
        public MHttpCardReturn(MHttpControl mHttpControl, string acsRes, string card, string door, string openTime, string name, int eventType, string note = "", string voice = "")
        {
            AcsRes = acsRes;
            Card = card ?? "";
            Reader = mHttpControl.Reader.ToString();
            ActIndex = string.IsNullOrEmpty(door) ? "0" : door;
            Time = string.IsNullOrEmpty(openTime) ? "0" : openTime;
            Name = name ?? "";
            EventType = eventType;
            Event = GetEventName(eventType);
            Note = string.IsNullOrEmpty(note) ? Event : note;
            Voice = string.IsNullOrEmpty(voice) ? Event : voice;
            // Registers this reply on the context; a later construction for the same context
            // replaces it.
            mHttpControl.HttpCardReturn = this;
        }

        /// <summary>
        /// 事件类型说明（缓存未载入时为空）
        /// </summary>
        protected static string GetEventName(int eventType)
        {
            // Any exception from the cache lookup yields an empty description instead of failing
            // the reply.
            try
            {
                return APExternal.ToString(MemoryTBHandle.EventType.GetCacheEventTypeString(eventType.ToString()), "");
            }
            catch (Exception)
            {
                return "";
            }
        }

        /// <summary>
        /// 返回给设备的字段
        /// </summary>
        public virtual Hashtable ToHashtable()
        {
            Hashtable hst = new Hashtable();
            string card = Card ?? "";
            // Card is cut to its first 16 characters.
            if (card.Length > 16) card = card.Substring(0, 16);
            hst["Card"] = card;
            hst["ActIndex"] = ActIndex;
            hst["Reader"] = Reader;
            hst["AcsRes"] = AcsRes;
            hst["Time"] = Time;
            // Note, Name and Voice are omitted when empty, and Event and EventType are never sent.
            // Systime is the server's local time at serialization.
            if (!string.IsNullOrEmpty(Note)) hst["Note"] = Note;
            if (!string.IsNullOrEmpty(Name)) hst["Name"] = Name;
            if (!string.IsNullOrEmpty(Voice)) hst["Voice"] = Voice;
            hst["Systime"] = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            return hst;
        }

        public override string ToString()
        {
            return APExternal.Encode(ToHashtable());
        }
    }

    /// <summary>
    /// 脱机刷卡记录上传的应答（带记录索引）
    /// </summary>
    public class MHttpCardReturnCardRecord : MHttpCardReturn
    {
        public string IndexEvent { get; set; }
        public MHttpCardReturnCardRecord(MHttpControl mHttpControl, string index, string acsRes, string card, string door, string openTime, string name, int eventType)
            : base(mHttpControl, acsRes, card, door, openTime, name, eventType)
        {
            IndexEvent = index;
        }
        public override Hashtable ToHashtable()
        {
            Hashtable hst = base.ToHashtable();
            // IndexEvent is always added, even when null.
            hst["IndexEvent"] = IndexEvent;
            return hst;
        }
    }

    /// <summary>
    /// 报警记录上传的应答（带报警索引）
    /// </summary>
    public class MHttpCardReturnAlarmRecord : MHttpCardReturn
    {
        public string IndexAlarm { get; set; }
        public MHttpCardReturnAlarmRecord(MHttpControl mHttpControl, string index, string acsRes, string card, string door, string openTime, string name, int eventType)
            : base(mHttpControl, acsRes, card, door, openTime, name, eventType)
        {
            IndexAlarm = index;
        }
        public override Hashtable ToHashtable()
        {
            Hashtable hst = base.ToHashtable();
            // IndexAlarm is always added, even when null.
            hst["IndexAlarm"] = IndexAlarm;
            return hst;
        }
    }
}
