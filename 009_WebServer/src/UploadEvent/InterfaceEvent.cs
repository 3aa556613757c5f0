/*
 * Answers event requests from the external interface. These are access events in a time range, the
 * latest event for a named door, and a snapshot image. Each method binds the request JSON to a
 * small private model, checks the required fields and sets mess when they are missing. The two
 * queries pass the same fixed filter string to the data-access layer together with the caller's
 * IsAllType. The snapshot method reads the image from the application directory and returns it as
 * Base64 text.
 */
using AcsSystem;
using System;
using System.Data;
using System.Windows.Forms;
using WebServer;

namespace UploadEvent
{
    public class InterfaceEvent
    {
        string PhotoPath = AppDomain.CurrentDomain.BaseDirectory;
        private DAInterfaceEvent dal = new DAInterfaceEvent();
        /// <summary>
        /// The times are passed on as the caller wrote them. Unlike the alarm query, nothing here
        /// parses or reformats them.
        /// </summary>
        public DataTable QueryEvent(string json, ref string mess)
        {
            var dataModel = new DataModel();
            dataModel =JSON.JsonToModel<DataModel>(dataModel, json);

            if (string.IsNullOrEmpty(dataModel.STime) || string.IsNullOrEmpty(dataModel.ETime))
            {
                mess = "提供的参数不全";
                return new DataTable();
            }

           // The fixed filter text and IsAllType are passed to the data-access query unchanged.
           return dal.QueryEvent("11=1,10=0", dataModel.STime, dataModel.ETime, dataModel.IsAllType);
        }
        public DataTable QueryDoorEventLast(string json, ref string mess)
        {
            var dataModel = JSON.JsonToModel<MDoorEventLast>(json);
            

            if (dataModel==null || string.IsNullOrEmpty(dataModel.DoorName))
            {
                mess = "提供的参数不全";
                return new DataTable();
            }

            return dal.QueryDoorEventLast("11=1,10=0",dataModel.DoorName, dataModel.IsAllType);
        }
        /// <summary>
        /// Returns "" when fields are missing, when no image is found, or after any exception. Only
        /// missing fields also set mess.
        /// </summary>
        public string GetSnapBase64(string json, ref string mess)
        {
            try
            {
                var dataModel = JSON.JsonToModel<SnapModel>(json);            

                if (string.IsNullOrEmpty(dataModel.EventTime) || string.IsNullOrEmpty(dataModel.PhotoName))
                {
                    mess = "提供的参数不全";
                    return "";
                }
                

                // The event time is parsed so that the photo lookup can use the event's date
                // together with PhotoName.
                byte[] pic = DataHelper.GetEventPhoto(PhotoPath, DateTime.Parse(dataModel.EventTime), dataModel.PhotoName);
                if (pic != null)
                {
                    return Convert.ToBase64String(pic);
                }

                return "";
            }
            catch(Exception e)
            {
                UploadLog.SetLog("GetSnapBase64:" + e.Message);
                return "";
            }
        }

        /// <summary>
        /// Key and Type mirror the envelope fields that GetData reads, so the whole request body
        /// can bind to this model.
        /// </summary>
        private class DataModel
        {
            public string Key { get; set; }
            public string Type { get; set; }
            public string STime { get; set; }
            public string ETime { get; set; }
            public string IsAllType { get; set; }
        }
        private class SnapModel
        {
            public string EventTime { get; set; }
            public string PhotoName { get; set; }
        }

        private class MDoorEventLast
        {
            public string DoorName { get; set; }
            public string IsAllType { get; set; }
        }
    }
}
