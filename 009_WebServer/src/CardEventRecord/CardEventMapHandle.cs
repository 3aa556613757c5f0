/*
 * Turns a stored card event into the RAcsEvent used by the live monitor and hands it to the
 * mediator's dispatch and to the map data. It then attaches a photo, either a fresh snapshot or an
 * existing one. The photo name is written back onto the MTEvent, which CardEventUIMessage.Send
 * reads right after this in the same worker pass.
 */
using System;
using System.Collections;
using WebServer.CardEventRecord.DAL;

namespace WebServer.CardEventRecord
{
    public class CardEventMapHandle
    {
        static DALEventRecord dalEventRecord = new DALEventRecord();
        /// <summary>
        /// 直接添加到实时监控界面,同时保存到数据库
        /// </summary>
        /// <param name="m"></param>
        /// <returns></returns>
        public static RAcsEvent AddMapHandle(WebServer.CardEventRecord.Model.MTEvent m)
        {
            RAcsEvent red = new RAcsEvent();
            // These defaults hold only when EmpData is null. Otherwise BuildEmp replaces the whole
            // Emp object, which is why CardNo is set afterwards, to keep the number from the event
            // itself.
            red.Emp.EmployeeID = 0;
            red.Emp.EmpID = "";
            red.Emp.JobID = 0;
            red.Emp.DeptID = 0;
            if (m.EmpData != null)
            {
                red.Emp = Mediator.GetMediator().BuildEmp(m.EmpData);
            }
            red.Emp.CardNo = m.CardNo;
            red.Datetime = m.EventTime;
            red.Door = m.DoorIndex;
            red.EventType = Convert.ToByte(m.EventType);
            red.CardNo = red.Emp.CardNo;
            red.SaveTimeStamp = m.SaveTimeStamp;
            red.Reader = Convert.ToByte(m.Reader);
            red.Datetime = m.EventTime;
            red.ControlID = m.ControlID.ToString();
            red.DoorID = m.DoorID.ToString();
            red.AreaID = m.ControlData == null ? "" : APExternal.ToString(m.ControlData["AreaID"], "");
            red.Serial = m.Serial;
            red.ESDValues2 = m.ESDValues;
            // The cached event type text has the event's note appended directly, with no
            // separator.
            red.EventTypeStr = MemoryTBHandle.EventType.GetCacheEventTypeString(m.EventType.ToString()) + m.Note;
            Hashtable doorData= m.DoorData;
            Hashtable controlData= m.ControlData;
            if (doorData == null)
            {
                doorData = new Hashtable();
            }
            if (controlData == null)
            {
                controlData = new Hashtable();
            }
             red.DoorName = CardEventUIMessage.GetDoorName(APExternal.ToString(doorData["DoorName"], ""), m.Reader);

            red.ControlName = APExternal.ToString(controlData["Name"], "");
            red.EventTime = m.EventTime;
            //设置中文信息
            MemoryTBHandle.EventType.SetEventData(ref red, m.EventType);
            //保存报警事件到内存
            string timeStr= red.SaveTimeStamp.Substring(red.SaveTimeStamp.Length - 12, 12);
            Mediator.GetMediator().EventDispatch(ref red, timeStr);
            WebServer.ExternalData.MapDataHandle.SetEventData(APExternal.Encode(red));
            // Failures while taking or locating the photo are swallowed, so the event still
            // returns and reaches the UI, just without a picture URL.
            try
            {//设置图片URL 
                if (m.PhotoFileName == "")
                {//表示没有图片的时候，就上传事件图片
                    if (Mediator.GetMediator().SnapThread(red))
                    {
                        red.Snapfilename = timeStr;
                        m.PhotoFileName = timeStr;
                        m.URLPhotoFileName = red.Snaps[0];
                        // Stores the snapshot name against the record keyed by its SaveTimeStamp,
                        // so later reads of the event carry the photo.
                        dalEventRecord.SetPhotoFileName(m.SaveTimeStamp, m.PhotoFileName);
                    }
                }
                else
                {//表示之前已经抓拍过了
                    m.URLPhotoFileName = UploadEvent.DataHelper.GetEventPhotoPathName(m.EventTime, m.PhotoFileName);
                }
            }
            catch (Exception)
            { 
            }
            return red;
        }
    }
}
