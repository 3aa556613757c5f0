/*
 * Static wrapper over HKFaceApi that forwards device and personnel calls and routes the library's
 * callbacks into the application. Log text goes to the mediator's log view, and download progress
 * goes to the event pool as a control status. The static constructor registers both callbacks and
 * fetches the mediator and pool before any member runs.
 */
using ACSHKFACE;
using System;
using System.Collections;
using System.Collections.Generic;

namespace WebServer.Face.HkFace
{
    public class HkApi
    {
        static Mediator mmediator;
        static EventPool eventPool;

        static HkApi()
        {
            mmediator = null;
            eventPool = null;
            Func<string, string> func = new Func<string, string>(callback);
            HKFaceApi.SetCallback(func, callbackControlStatus);

            mmediator = Mediator.GetMediator();
            eventPool = mmediator.GetPool();
        }

        public static void SetbInitSDK(bool bInitSDK)
        {
            HKFaceApi.SetbInitSDK(bInitSDK);
        }

        public static void OpenDevice(string serial, string DeviceIP, string UserName, string Password, string Port, int DeviceEnable = 0)
        {
            HKFaceApi.OpenDevice(serial, DeviceIP, UserName, Password, Port, DeviceEnable);
        }

        /// <summary>
        /// Each Hashtable is shallow-cloned, so HKFaceApi gets its own tables and later key changes
        /// on either side do not reach the other, while the values inside are shared.
        /// </summary>
        public static void BatchAddEmpInfo(string serial, List<Hashtable> empList)
        {
            List<Hashtable> tempEmpList = new List<Hashtable>();
            foreach (Hashtable ht in empList)
            {
                Hashtable tempHt = ht.Clone() as Hashtable;
                tempEmpList.Add(tempHt);                
            }

            HKFaceApi.BatchAddEmpInfo(serial, tempEmpList);
        }

        public static int GetDeviceState(string serial)
        {
            return HKFaceApi.GetDeviceState(serial);
        }

        private static string callback(string value)
        {
            string str = APExternal.SetShowString(DateTime.Now, "HK人脸机", value);
            mmediator.ShowLog(str, 3);
            return "";
        }
        private static string callbackControlStatus(string serial, string progress)
        {
            APControlStatus aPControlStatus = new APControlStatus(serial, true);

            // Every progress report is sent as a successful, online download-person status for
            // that serial.
            aPControlStatus.progress = APExternal.ToByte(progress);
            aPControlStatus.Result = true;
            aPControlStatus.CommandStr = "下载人员";
            aPControlStatus.Show100 = true;
            aPControlStatus.Online = true;
            eventPool.Send2OtherObject("",
                 new APControlStatus[]
                 {
                         aPControlStatus
                 }, 4, 0);
            return "";
        }
    }
}
