/*
 * Turns filtered access events into snapshot requests attached to the event. An event that passes
 * the filter and is no more than 20 seconds from the current time gets a file name. It is placed
 * in a dated folder under the application base, and global config picks one of two naming schemes.
 * The relative path goes into Result and onto the event's Snaps. A TVedioSnap request holding the
 * absolute path goes onto vediosnaps.
 */
using System;
using System.Collections;
using System.Linq;
using System.Text;
using System.IO;

namespace WebServer
{
    public class APimgSnap : TMapItem
    {
        public override RMapRealData GetRealData()
        {
            return new RMapRealData(m_data);
        }

        public override bool EventDispatch(ref RAcsEvent Data, string fhead, string guid = null)
        {
            if (!map.Filter.Filter(m_data.Filter, Data))
                return false;

            return SnapImage(ref Data, fhead);
        }

        private bool SnapImage(ref RAcsEvent Data, string fhead)
        {
            return VedioSnap(ref Data, fhead);
        }

        /// <summary>
        /// An event more than 20 seconds away from now, in either direction, gets no snapshot, and
        /// false is returned.
        /// </summary>
        private bool VedioSnap(ref RAcsEvent Data, string fhead)
        {
            //保存抓拍
            if (Math.Abs((DateTime.Now - Data.Datetime).TotalSeconds) > 20)
                return false;

            Hashtable ht = APExternal.ToHashtable(m_data.MapString);
            string VideoID = APExternal.ToString(ht["Video"], "");
            string dir = AppDomain.CurrentDomain.SetupInformation.ApplicationBase;
            // GetSnapPath creates the folder on disk if it is missing and returns it relative to
            // the application base.
            string SnapPath = GetSnapPath(dir, Data.Datetime);
            string SnapName;
            // SnapNameNo "1" names the file by card number and event-type code. Any other value
            // uses fhead and the zero-padded video id.
            if (AcsSystem.GlobalAPConfig.VedioSnap.DataModel.SnapNameNo == "1")
            {
                SnapName = GetSnapName(Data.CardNo, Data.EventType, Data.Datetime);//"000082-0001-20190820154209.jpg";
            }
            else
            {
                SnapName = GetSnapName(VideoID, fhead, Data.Datetime,".jpg");//"000082-0001-20190820154209.jpg";
            }
            // Result and Snaps get the relative path, while snappath below gets the absolute path.
            m_data.Result = SnapPath + SnapName;

            TVedioSnap tv = new TVedioSnap();
            tv.SnapImg = true;
            tv.videoid = VideoID;
            tv.snappath = dir + SnapPath + SnapName;
            Data.vediosnaps.Add(tv);
            Data.Snaps.Add(SnapPath + SnapName);
            return true;
        }

        private string GetSnapPath(string rpath, DateTime eventTime)
        {
            // The folder is named after the day of the event time, as yyyyMMdd, under
            // ProjectData\Snap.
            string p1 = @"ProjectData\Snap\" + eventTime.ToString("yyyyMMdd") + @"\";

            if (!Directory.Exists(rpath + p1))
                Directory.CreateDirectory(rpath + p1);
            return p1;
        }

        private string GetSnapName(string CardNo, int EventType, DateTime eventTime)
        {
            string EventID = "";
            // Event types 11, 20, 22, 24, 26 and 62 map to "0001"; types 10, 21, 23, 25, 27 and 63
            // map to "0002"; every other type maps to "0000".
            switch (EventType)
            {
                case 11:
                case 20:
                case 22:
                case 24:
                case 26:
                case 62: EventID = "0001"; break;

                case 10:
                case 21:
                case 23:
                case 25:
                case 27:
                case 63: EventID = "0002"; break;
                default: EventID = "0000"; break;
            }
            string s = CardNo + "-" + EventID + "-" + eventTime.ToString("yyyyMMddHHmmss") + ".jpg";
            return s;
        }

        private string GetSnapName(string VideoID, string EventID, DateTime eventTime,string type)
        {
            // The id is left-padded with zeros to four Encoding.Default bytes, so "82" becomes
            // "0082" and "12345" is unchanged. The name is then EventID-id-timestamp followed by
            // type.
            int length = Encoding.Default.GetByteCount(VideoID);
            StringBuilder sb = new StringBuilder();
            sb.Append('0', Math.Max(0, 4 - length));
            sb.Append(VideoID);
            VideoID = sb.ToString();

            string s = EventID + "-" + VideoID + "-" + eventTime.ToString("yyyyMMddHHmmss") + type;
            return s;
        }


    }
}
