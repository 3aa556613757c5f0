/*
 * Converts a KF2 callback, whose object field holds a JSON array as a string, into the shared
 * Hashtable. The outer MKF2Data is parsed first, then object is parsed as MKF2DataObject[] and
 * only the first element is used. The result holds ip, time from the millisecond createtime, id as
 * the numeric personId, card from iccard, temperature when positive, and FaceSnap after
 * recordbase64 is saved as a JPEG under ProjectData/Snap/<yyyyMMdd>. Null parses are logged, and
 * any exception returns null.
 */
using AcsSystem;
using System;
using System.Collections;
using System.Linq;
using System.Security;

namespace WebServer.FaceCallBack
{
    public class KF2DataHandle : DataHandle
    {
        Mediator mediator = Mediator.GetMediator();

        global::UploadEvent.InterfaceEmployee interfaceEmployee = new global::UploadEvent.InterfaceEmployee();

        public override Hashtable DataToHashtable(string json)
        {
            try
            {
                if (json.Contains("id") == false)
                {
                    return null;
                }

                if (string.IsNullOrEmpty(json))
                {
                    return null;
                }

                WebServer.FaceCallBack.kf.Model.MKF2Data mkf2 = APExternal.JsonToModel<WebServer.FaceCallBack.kf.Model.MKF2Data>(json);

                if (mkf2 == null)
                {

                    WebServerLog.SetLog("KF2DataHandle-MKF2Data:解析json得到了null");
                    return null;
                }

                WebServer.FaceCallBack.kf.Model.MKF2DataObject[] mObject = APExternal.JsonToModel<WebServer.FaceCallBack.kf.Model.MKF2DataObject[]>(mkf2.@object);

                if (mObject == null)
                {
                    WebServerLog.SetLog("KF2DataHandle-MKF2DataObject:解析json得到了null");
                    return null;
                }

                // An empty array throws here, and the catch returns null.
                WebServer.FaceCallBack.kf.Model.MKF2DataObject mk2do = mObject[0];

                Hashtable h = new Hashtable();

                h["ip"] = mkf2.ip;
                h["time"] = GetDateTime(mk2do.createtime.ToString()).ToString(AcsTime.TimeLongFormat);

                // A non-numeric personId becomes 0; id is stored as an int, which FaceCallBack
                // turns back into text with ToString.
                int personid = APExternal.ToInt(mk2do.personId, 0);

                double score = mk2do.score;

                h["id"] = personid;
                // FaceCallBack treats a card longer than 10 characters as a person code.
                h["card"] = mk2do.iccard;

                double tw = mk2do.temperature;

                // Example: 36.5 gives "36.5", while 0 gives "", so no temperature check runs
                // downstream.
                h["temperature"] = tw > 0 ? tw.ToString() : "";



                string picture = APExternal.ToString(mk2do.recordbase64, "");
                if (picture != "")
                {
                    string FileName = Guid.NewGuid().ToString();

                    string path = AppDomain.CurrentDomain.SetupInformation.ApplicationBase + "ProjectData/Snap/" + DateTime.Now.ToString("yyyyMMdd");
                    if (!System.IO.File.Exists(path))
                    {
                        System.IO.Directory.CreateDirectory(path);
                    }

                    string filePath = path + "/" + FileName + ".jpg";

                    // The photo is decoded as it arrives, with no data-URI prefix stripped; a
                    // decode failure makes the whole record null.
                    byte[] imageBuffer = Convert.FromBase64String(picture);

                    System.IO.MemoryStream stream = new System.IO.MemoryStream(imageBuffer, 0, imageBuffer.Length);
                    stream.Write(imageBuffer, 0, imageBuffer.Length);

                    System.Drawing.Bitmap newbtm = new System.Drawing.Bitmap(stream);
                    newbtm.Save(filePath, System.Drawing.Imaging.ImageFormat.Jpeg);
                    stream.Close();

                    h["FaceSnap"] = FileName;

                }
                return h;
            }
            catch (Exception ex)
            {
                return null;
            }
        }

        private DateTime GetDateTime(string timeStamp)
        {
            try
            {
                // Example: a createtime of 60000 gives one minute after the UTC epoch in local
                // time; an unparsable value gives the current time.
                DateTime dtStart = TimeZone.CurrentTimeZone.ToLocalTime(new DateTime(1970, 1, 1));
                return dtStart.AddMilliseconds(long.Parse(timeStamp));

            }
            catch (Exception ex)
            {
                return DateTime.Now;
            }

        }
    }
}
