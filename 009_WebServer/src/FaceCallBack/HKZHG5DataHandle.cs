/*
 * Converts a JSON callback into the shared Hashtable after mapping it to MHKZHG5Data. Records
 * whose userId is not a positive integer are dropped; the rest give Serial from devSn, id from
 * userId, and the server's current time as the event time. A non-empty base64 photo is saved as a
 * JPEG under ProjectData/Snap/<yyyyMMdd> in the application base folder, and only its GUID name is
 * returned as FaceSnap. Any exception yields null.
 */
using System;
using System.Collections;
using AcsSystem;
using System.IO;
using System.Drawing;
using System.Drawing.Imaging;

namespace WebServer.FaceCallBack
{
    public class HKZHG5DataHandle : DataHandle
    {
        public override Hashtable DataToHashtable(string json)
        {
            if (string.IsNullOrEmpty(json))
            {
                return null;
            }

            try
            {
                MHKZHG5Data dm = APExternal.JsonToModel<MHKZHG5Data>(json);

                if (dm == null)
                {
                    return null;
                }

                // Example: "15" passes, while "0", "-3" or "abc" give 0 or less and drop the
                // record.
                if (APExternal.ToInt(dm.userId, 0) <= 0)
                {
                    return null;
                }

                Hashtable hTemp = new Hashtable();

                hTemp["Serial"] = APExternal.ToString(dm.devSn, "");

                hTemp["time"] = System.DateTime.Now.ToString(AcsTime.TimeLongFormat);

                hTemp["id"] = APExternal.ToString(dm.userId, "");

                string Picture = APExternal.ToString(dm.photo, "");

                if (Picture != "")
                {
                    string FileName = Guid.NewGuid().ToString();

                    string path = AppDomain.CurrentDomain.SetupInformation.ApplicationBase + "ProjectData/Snap/" + DateTime.Now.ToString("yyyyMMdd");
                    if (!File.Exists(path))
                    {
                        Directory.CreateDirectory(path);
                    }


                    string filePath = path + "/" + FileName + ".jpg";

                    // Strips data-URI prefixes so that only base64 text is decoded.
                    string base64 = Picture.Replace("data:image/png;base64,", "");
                    base64 = base64.Replace("data:image/jpg;base64,", "");
                    base64 = base64.Replace("data:image/jpeg;base64,", "");
                    base64 = base64.Replace("image/jpeg;base64,", "");

                    if (base64.Length > 0 || base64 != "")
                    {
                        byte[] imageBuffer = Convert.FromBase64String(base64);

                        MemoryStream stream = new MemoryStream(imageBuffer, 0, imageBuffer.Length);
                        stream.Write(imageBuffer, 0, imageBuffer.Length);

                        // The image is re-encoded through Bitmap, so the saved file is JPEG
                        // whatever format the photo arrived in.
                        Bitmap newbtm = new Bitmap(stream);
                        newbtm.Save(filePath, ImageFormat.Jpeg);
                        stream.Close();

                        hTemp["FaceSnap"] = FileName;
                    }

                }


                return hTemp;
            }
            catch
            {

            }


            return null;
        }
    }

    /// <summary>
    /// Shape of the payload; the handler reads userId, photo and devSn.
    /// </summary>
    public class MHKZHG5Data
    {
        public string userId { get; set; }
        public string photo { get; set; }
        public string devSn { get; set; }
        public string time { get; set; }
    }
}
