/*
 * Turns one face-device JSON callback into the Hashtable the callback pipeline consumes, and
 * passes visitor details to VisitorDataHandle along the way. Text lacking "id" or containing
 * "object" is rejected with null. A payload without Score goes to the visitor path and yields an
 * empty table. A payload with Score is a recognition record: its ip, time, id and temperature are
 * copied out, and any snapshot photo is saved as a JPEG. Any exception makes the whole call return
 * null.
 */
using AcsSystem.APConfigHandle.BaseHandle;
using System;
using System.Collections;
using System.Linq;

namespace WebServer.FaceCallBack
{
    public class KFDataHandle : DataHandle
    {
        private Mediator mediator = Mediator.GetMediator();
        private UploadEvent.InterfaceEmployee interfaceEmployee = new UploadEvent.InterfaceEmployee();
        public override Hashtable DataToHashtable(string json)
        {
            try
            {
                if (!json.Contains("id")) return null;
                if (string.IsNullOrEmpty(json))
                {
                    return null;
                }
                if (json.Contains("object")) return null;
                Hashtable hashtable = APExternal.JsonToModel<Hashtable>(json);
                Hashtable combox = new Hashtable();
                // The id field gives the person number; a non-empty Identity field overrides it
                // just below.
                string strIdentity = APExternal.ToString(hashtable["id"], "");
                int Identity = APExternal.ToInt(strIdentity, 0);

                string type = APExternal.ToString(hashtable["type"], "");
                string Score = APExternal.ToString(hashtable["Score"], "");
                string Result = APExternal.ToString(hashtable["Result"], "");
                string Identity2 = APExternal.ToString(hashtable["Identity"], "");
                if (!string.IsNullOrEmpty(Identity2))
                {
                    Identity = APExternal.ToInt(Identity2, 0);
                }
                // An empty Score selects the visitor path, where only type "1" with a non-zero
                // number is passed on, and nothing but an empty table is returned.
                if (Score == "")
                {
                    if (Identity != 0 && type == "1")
                    {

                        string idcard = APExternal.ToString(hashtable["idcard"], "").Trim();
                        string name = APExternal.ToString(hashtable["name"], "").Trim();
                        string photo = APExternal.ToString(hashtable["base64"], "");
                        string phone = APExternal.ToString(hashtable["phone"], "");
                        string Note1 = APExternal.ToString(hashtable["visitingReason"], "");
                        string VisitorPerson = APExternal.ToString(hashtable["intervieweeSName"], "");
                        Hashtable list = new Hashtable();
                        list["address"] = "";
                        // Sex is a fixed value rather than one from the payload, and address is
                        // always empty.
                        list["sex"] = "男";
                        list["person"] = idcard;
                        list["name"] = name;
                        list["photo"] = photo;
                        list["Note1"] = Note1;
                        list["VisitorPerson"] = VisitorPerson;
                        list["Phone"] = phone;
                        WebServer.ExternalData.VisitorDataHandle.SetVisitorData(APExternal.Encode(list), true);
                    }
                }
                else
                {
                    // A successful recognition with number 0 (Result "succ") registers the face as
                    // a visitor, using the Identity text as the id card; that text also becomes
                    // the returned Identity.
                    if (Identity == 0 && Result == "succ")
                    {
                        string idcard = APExternal.ToString(hashtable["Identity"], "").Trim();
                        string name = APExternal.ToString(hashtable["Name"], "").Trim();
                        string photo = APExternal.ToString(hashtable["tagphoto"], "");
                        Hashtable list = new Hashtable();
                        list["address"] = "";
                        list["sex"] = "男";
                        list["person"] = idcard;
                        list["name"] = name;
                        list["photo"] = photo;
                        WebServer.ExternalData.VisitorDataHandle.SetVisitorData(APExternal.Encode(list), true);
                        combox["Identity"] = idcard;
                    }
                    // ip and Time are required: a missing one throws, and the catch turns that
                    // into null.
                    combox["ip"] = hashtable["ip"].ToString();
                    // Time is Unix milliseconds, which GetDateTime turns into local time.
                    combox["time"] = GetDateTime(hashtable["Time"].ToString()).ToString(AcsSystem.AcsTime.TimeLongFormat);
                    combox["id"] = Identity;
                    combox["temperature"] = APExternal.ToString(hashtable["description"], "");

                    string picData = APExternal.ToString(hashtable["photo"], "");
                    if (picData != "")
                    {
                        // Snapshots are stored as ProjectData/Snap/<yyyyMMdd>/<guid>.jpg under the
                        // application base; only the guid, without folder or extension, goes into
                        // FaceSnap.
                        string newFile = Guid.NewGuid().ToString();

                        string saveFileDir = AppDomain.CurrentDomain.SetupInformation.ApplicationBase + "ProjectData/Snap/" + DateTime.Now.ToString("yyyyMMdd");
                        if (!System.IO.File.Exists(saveFileDir))
                        {
                            System.IO.Directory.CreateDirectory(saveFileDir);
                        }
                        string filename = saveFileDir + "/" + newFile + ".jpg";
                        // Invalid Base64 or image data throws, and the whole record is lost as
                        // null.
                        byte[] bt = Convert.FromBase64String(picData);
                        System.IO.MemoryStream stream = new System.IO.MemoryStream(bt, 0, bt.Length);
                        stream.Write(bt, 0, bt.Length);
                        System.Drawing.Bitmap map = new System.Drawing.Bitmap(stream);
                        map.Save(filename, System.Drawing.Imaging.ImageFormat.Jpeg);
                        stream.Close();
                        combox["FaceSnap"] = newFile;
                    }
                }
                return combox;
            }
            catch (Exception)
            {
                return null;
            }

        }
        /// <summary>
        /// Adds the millisecond count to the epoch converted to local time; e.g. 60000 gives one
        /// minute past that local epoch. Text that is not a long falls back to now.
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
