/*
 * Converts an HQ callback into the shared Hashtable through MHQData. Records whose
 * info.VerifyStatus is present and not "1" are dropped. Others give Serial from DeviceID, an empty
 * ip, time from CreateTime, id from CustomizeID and, when present, temperature. A non-empty
 * SanpPic is saved as a JPEG under ProjectData/Snap/<yyyyMMdd>, and its GUID name is returned as
 * FaceSnap. There is no try/catch here, so a parse or decode error propagates to FaceCallBack,
 * which logs it.
 */
using AcsSystem;
using System;
using System.Collections;
using System.IO;
using System.Security;
using System.Drawing;
using System.Drawing.Imaging;

namespace WebServer.FaceCallBack
{
    public class HQDataHandle : DataHandle
    {
        public override Hashtable DataToHashtable(string json)
        {
            if (string.IsNullOrEmpty(json))
            {
                return null;
            }

            MHQData md = APExternal.JsonToModel<MHQData>(json);

            Hashtable hTempV = new Hashtable();


            string VerifyStatus = APExternal.ToString(md.info.VerifyStatus, "");

            // Example: null, "" or "1" keeps the record, while "0" drops it.
            if (string.IsNullOrEmpty(VerifyStatus) == false && VerifyStatus != "1")
            {
                return null;
            }

            hTempV["Serial"] = APExternal.ToString(md.info.DeviceID, "");
            hTempV["ip"] = "";
            // CreateTime is parsed with the current culture's rules and rewritten in
            // AcsTime.TimeLongFormat.
            hTempV["time"] = DateTime.Parse(md.info.CreateTime).ToString(AcsTime.TimeLongFormat);

            hTempV["id"] = APExternal.ToString(md.info.CustomizeID, "");

            // Temperature is left out when empty, so FaceCallBack skips the temperature check.
            if (string.IsNullOrEmpty(md.info.Temperature) == false)
            {
                hTempV["temperature"] = APExternal.ToString(md.info.Temperature, "");
            }



            string Picture = APExternal.ToString(md.SanpPic, "");
            if (Picture != "")
            {
                string FileName = Guid.NewGuid().ToString();

                string path = AppDomain.CurrentDomain.SetupInformation.ApplicationBase + "ProjectData/Snap/" + DateTime.Now.ToString("yyyyMMdd");
                if (!File.Exists(path))
                {
                    Directory.CreateDirectory(path);
                }


                string filePath = path + "/" + FileName + ".jpg";

                string base64 = Picture.Replace("data:image/png;base64,", "");
                base64 = base64.Replace("data:image/jpg;base64,", "");
                base64 = base64.Replace("data:image/jpeg;base64,", "");

                if (base64.Length > 0 || base64 != "")
                {
                    byte[] imageBuffer = Convert.FromBase64String(base64);

                    MemoryStream stream = new MemoryStream(imageBuffer, 0, imageBuffer.Length);
                    stream.Write(imageBuffer, 0, imageBuffer.Length);

                    // The image is re-encoded through Bitmap, so the saved file is JPEG whatever
                    // the source format.
                    Bitmap newbtm = new Bitmap(stream);
                    newbtm.Save(filePath, ImageFormat.Jpeg);
                    stream.Close();

                    hTempV["FaceSnap"] = FileName;
                }

            }


            return hTempV;
        }

        /// <summary>
        /// Turns a millisecond Unix timestamp into local time, falling back to the current time
        /// when it does not parse.
        /// </summary>
        private DateTime GetDateTime(string timeStamp)
        {
            try
            {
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
