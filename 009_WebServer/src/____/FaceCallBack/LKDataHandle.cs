using AcsSystem.APConfigHandle.BaseHandle;
using AcsSystem.APConfigHandle.ControlConfigHandle.DeviceData;
using AcsSystem.APConfigHandle.ControlConfigHandle.EmployeeData;
using AcsSystem.APConfigHandle.ControlConfigHandle.VisitorData;
using AcsSystem.TcpBS;
using AcsSystem.THB.Visitor.Handle;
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
                Hashtable hashtable = AcsSystem.APExternal.JsonToModel<Hashtable>(json);
                int RStatus = AcsSystem.APExternal.ToInt(hashtable["resultStatus"], 0);
                string picData = AcsSystem.APExternal.ToString(hashtable["scenePhoto"], "");
                string WCondition1 = AcsSystem.APExternal.ToString(hashtable["Temp"], "");
                string idnum = AcsSystem.APExternal.ToString(hashtable["idNum"], "");
                Hashtable combox = new Hashtable();
                string strmac = AcsSystem.APExternal.ToString(hashtable["mac"], "");
                strmac = strmac.Replace(":", "");
                combox["ip"] = "";
                combox["Serial"] = strmac;
                combox["time"] = AcsSystem.APExternal.ToString(hashtable["time"], System.DateTime.Now.ToString(AcsSystem.AcsTime.TimeLongFormat));
                combox["card"] = idnum;
                combox["id"] = "";

                combox["temperature"] = WCondition1 == "0.00" ? "" : WCondition1;
                if (picData != "")
                {
                    string newFile = Guid.NewGuid().ToString();

                    string saveFileDir = AppDomain.CurrentDomain.SetupInformation.ApplicationBase + "ProjectData\\Snap\\" + DateTime.Now.ToString("yyyyMMdd");
                    if (!System.IO.File.Exists(saveFileDir))
                    {
                        System.IO.Directory.CreateDirectory(saveFileDir);
                    }
                    string filename = saveFileDir + "\\" + newFile + ".jpg";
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
                WebServer.FaceCallBack.ControllerHTTPLog.SetLog(ex.ToString());
                return null;
            }
        }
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
