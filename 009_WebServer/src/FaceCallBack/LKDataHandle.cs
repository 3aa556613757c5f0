/*
 * Converts a face-device JSON callback into the common Hashtable, identifying the device by MAC
 * rather than IP and the person by ID number rather than a person id. Any scene photo is saved as
 * a JPEG snapshot. Empty input gives null, and any exception is logged and gives null.
 */
using AcsSystem.APConfigHandle.BaseHandle;
using System;
using System.Collections;

namespace WebServer.FaceCallBack
{
    public class LKDataHandle : DataHandle
    {
        private Mediator mediator = Mediator.GetMediator();
        private UploadEvent.InterfaceEmployee interfaceEmployee = new UploadEvent.InterfaceEmployee();
        public override Hashtable DataToHashtable(string json)
        {
            try
            {
                if (string.IsNullOrEmpty(json))
                {
                    return null;
                }
                Hashtable hashtable = APExternal.JsonToModel<Hashtable>(json);
                int RStatus = APExternal.ToInt(hashtable["resultStatus"], 0);
                string picData = APExternal.ToString(hashtable["scenePhoto"], "");
                string WCondition1 = APExternal.ToString(hashtable["Temp"], "");
                string idnum = APExternal.ToString(hashtable["idNum"], "");
                Hashtable combox = new Hashtable();
                string strmac = APExternal.ToString(hashtable["mac"], "");
                // Separators are removed before the MAC is stored as Serial: "AA:BB:CC:DD:EE:FF"
                // becomes "AABBCCDDEEFF".
                strmac = strmac.Replace(":", "");
                combox["ip"] = "";
                combox["Serial"] = strmac;
                // time is passed through as sent, not reformatted; only a missing value gets the
                // current time in the standard long format.
                combox["time"] = APExternal.ToString(hashtable["time"], System.DateTime.Now.ToString(AcsSystem.AcsTime.TimeLongFormat));
                combox["card"] = idnum;
                // ip and id stay empty; this payload supplies only Serial and card as identifiers.
                combox["id"] = "";

                // A reading of exactly "0.00" counts as no reading.
                combox["temperature"] = WCondition1 == "0.00" ? "" : WCondition1;
                if (picData != "")
                {
                    // Same layout as the other handlers, ProjectData/Snap/<yyyyMMdd>/<guid>.jpg,
                    // with only the guid kept in FaceSnap; bad Base64 or image data ends in the
                    // logged-exception path.
                    string newFile = Guid.NewGuid().ToString();

                    string saveFileDir = AppDomain.CurrentDomain.SetupInformation.ApplicationBase + "ProjectData/Snap/" + DateTime.Now.ToString("yyyyMMdd");
                    if (!System.IO.File.Exists(saveFileDir))
                    {
                        System.IO.Directory.CreateDirectory(saveFileDir);
                    }
                    string filename = saveFileDir + "/" + newFile + ".jpg";
                    byte[] bt = Convert.FromBase64String(picData);
                    System.IO.MemoryStream stream = new System.IO.MemoryStream(bt, 0, bt.Length);
                    stream.Write(bt, 0, bt.Length);
                    System.Drawing.Bitmap map = new System.Drawing.Bitmap(stream);
                    map.Save(filename, System.Drawing.Imaging.ImageFormat.Jpeg);
                    stream.Close();
                    combox["FaceSnap"] = newFile;
                }
                return combox;
            }
            catch (Exception ex)
            {
                WebServer.ControllerHTTPLog.SetLog(ex.ToString());
                return null;
            }
        }
        /// <summary>
        /// Converts Unix milliseconds to local time, or returns now if the text is not a long.
        /// </summary>
        private DateTime GetDateTime(string timeStamp)
        {
            try
            {
                DateTime dateTimeStart = System.TimeZone.CurrentTimeZone.ToLocalTime(new DateTime(1970, 1, 1, 0, 0, 0, 0));
                long lTime = long.Parse(timeStamp);
                return dateTimeStart.AddMilliseconds(lTime);
            }
            catch (Exception)
            {
                return DateTime.Now;
            }
        }

    }
}
