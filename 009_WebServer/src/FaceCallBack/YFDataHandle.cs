/*
 * Turns a face-recognition callback's JSON into a Hashtable with the keys ip, time, id and
 * FaceSnap. A snapshot picture is stored as a JPEG under ProjectData/Snap/<yyyyMMdd> in the
 * application folder. It is either decoded from the inline base64 field or downloaded over FTP
 * from the path field. The FTP download happens only when the path points at a device listed in
 * MemoryTBHandle.vControl. FaceSnap holds the saved file's GUID name without the extension, or
 * "-1" when no picture is available.
 */
using AcsSystem.APConfigHandle.BaseHandle;
using System;
using System.Collections;
using System.Configuration;
using System.IO;
using System.Net;

namespace WebServer.FaceCallBack
{
    public class YFDataHandle : DataHandle
    {
        /// <summary>
        /// Read once per instance from the "mfd" connection string and used as the FTP password for
        /// snapshot downloads.
        /// </summary>
        public string pass = ConfigurationManager.ConnectionStrings["mfd"].ToString();
        public override Hashtable DataToHashtable(string json)
        {
            if (string.IsNullOrEmpty(json))
            {
                // Callers must handle a null result for empty input.
                return null;
            }
            Hashtable hashtable = APExternal.JsonToModel<Hashtable>(json);
            Hashtable combox = new Hashtable();
            combox["ip"] = hashtable["ip"].ToString();
            // The device time is epoch milliseconds and is reformatted with
            // AcsTime.TimeLongFormat.
            combox["time"] = GetDateTime(hashtable["time"].ToString()).ToString(AcsSystem.AcsTime.TimeLongFormat);
            string personId = hashtable["personId"].ToString();
            // Stranger events are reported with personId "0".
            if (personId == "STRANGERBABY")
            {
                personId = "0";
            }
            combox["id"] = personId;
            string picData = APExternal.ToString(hashtable["path"], "");
            string data = APExternal.ToString(hashtable["base64"], "");
            // Inline base64 data takes priority over the path, so the FTP branch runs only when
            // base64 is missing or empty.
            if (!string.IsNullOrEmpty(data))
            {
                string newFile = Guid.NewGuid().ToString();

                string saveFileDir = AppDomain.CurrentDomain.SetupInformation.ApplicationBase + "ProjectData/Snap/" + DateTime.Now.ToString("yyyyMMdd");
                if (!System.IO.File.Exists(saveFileDir))
                {
                    System.IO.Directory.CreateDirectory(saveFileDir);
                }
                string filename = saveFileDir + "/" + newFile + ".jpg";
                // Data-URI prefixes are stripped so that Convert.FromBase64String receives only
                // the payload.
                data = data.Replace("data:image/png;base64,", "");
                data = data.Replace("data:image/jpg;base64,", "");
                data = data.Replace("data:image/jpeg;base64,", "");
                if (data.Length > 0 || data != "")
                {
                    byte[] bt = Convert.FromBase64String(data);
                    System.IO.MemoryStream stream = new System.IO.MemoryStream(bt, 0, bt.Length);
                    stream.Write(bt, 0, bt.Length);
                    // The image is decoded by System.Drawing and re-encoded as JPEG, whatever
                    // format was sent.
                    System.Drawing.Bitmap map = new System.Drawing.Bitmap(stream);
                    map.Save(filename, System.Drawing.Imaging.ImageFormat.Jpeg);
                    stream.Close();
                    combox["FaceSnap"] = newFile;
                }
            }
            else if (picData != "" && IsDeviceFtpUri(picData, combox["ip"].ToString()))
            {
                string newFile = Guid.NewGuid().ToString();

                string saveFileDir = AppDomain.CurrentDomain.SetupInformation.ApplicationBase + "ProjectData/Snap/" + DateTime.Now.ToString("yyyyMMdd");
                if (!System.IO.File.Exists(saveFileDir))
                {
                    System.IO.Directory.CreateDirectory(saveFileDir);
                }
                string filename = saveFileDir + "/" + newFile + ".jpg";

                // Download errors are logged inside Ftpdownloadfile and not rethrown, so FaceSnap
                // still receives the GUID here.
                Ftpdownloadfile(picData, filename, pass);
                combox["FaceSnap"] = newFile;
            }
            else
            {
                combox["FaceSnap"] = "-1";
            }
            return combox;
        }


        private static bool IsDeviceFtpUri(string uri, string deviceIp)
        {
            Uri parsed;
            if (string.IsNullOrEmpty(deviceIp) || !MemoryTBHandle.vControl.QueryAllControlList().Exists(t => APExternal.ToString(t["IP"], "") == deviceIp.Trim())
                || !Uri.TryCreate(uri, UriKind.Absolute, out parsed) || parsed.Scheme != Uri.UriSchemeFtp)
            {
                return false;
            }
            IPAddress hostAddress, deviceAddress;
            if (IPAddress.TryParse(parsed.DnsSafeHost, out hostAddress) && IPAddress.TryParse(deviceIp.Trim(), out deviceAddress))
            {
                return hostAddress.Equals(deviceAddress);
            }
            return string.Equals(parsed.DnsSafeHost, deviceIp.Trim(), StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Streams the FTP file to path in 100 KB chunks until Read returns 0, and creates or
        /// overwrites the target file.
        /// </summary>
        private void Ftpdownloadfile(string to_uri, string path, string password)
        {
            try
            {
                FtpWebRequest request = (FtpWebRequest)WebRequest.Create(to_uri);
                request.Method = WebRequestMethods.Ftp.DownloadFile;
                request.Credentials = new NetworkCredential("admin", password);
                using (FtpWebResponse response = (FtpWebResponse)request.GetResponse())
                {
                    using (Stream stream = response.GetResponseStream())
                    {
                        using (FileStream fileStream = new FileStream(path, FileMode.Create))
                        {
                            byte[] buffer = new byte[1024 * 100];
                            int read = 0;
                            do
                            {
                                read = stream.Read(buffer, 0, buffer.Length);
                                fileStream.Write(buffer, 0, read);
                            } while (read > 0);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                AcsBS.FaceCallBackLog.SetLog("YFDataHandle-Ftpdownloadfile:" + e.ToString());
            }
        }
        /// <summary>
        /// Treats timeStamp as milliseconds after the Unix epoch, taken in local time; for example,
        /// "60000" gives the epoch plus one minute. Unparsable input falls back to the current time
        /// instead of throwing.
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
                return System.DateTime.Now;
            }
        }
    }
}
