/*
 * Posts a table as a JSON object over HTTPS. Non-batch parameters with a Type become header fields
 * whose value is the Type text itself. The rows, built from batch parameters, go under "records".
 * The reply is parsed into a small model, and the rows are marked uploaded only when both its data
 * and success flags are true. The method stops early, sending nothing, when there are no
 * parameters or once the current time is past a fixed cutoff.
 */
using System;
using System.Collections;
using System.Data;

namespace UploadEvent
{
    public class BatchModel9 : UploadData
    {
        /// <summary>
        /// Target of the reply deserialisation; only data and success decide the outcome, and
        /// message is never read.
        /// </summary>
        private class RetMode
        {
            public bool data { get; set; }
            public bool success { get; set; }

            public string message { get; set; }
        }

        public override void Upload(DataTable dt, XmlModel xmlModel)
        {
            try
            {
                // Once the clock is later than the parsed timestamp, this returns without sending
                // or logging, so the rows stay unmarked.
                if (DateTime.Compare(DateTime.Now, DateTime.Parse("2019-03-01 00:00:00")) > 0)
                {
                    return;
                }

                ArrayList arrayList = new ArrayList();
                Hashtable hashtable = new Hashtable();
                Hashtable headHashtable = new Hashtable();
                if (xmlModel.Parameter == null)
                {
                    return;
                }

                foreach (Parameter par in xmlModel.Parameter)
                {
                    // Any IsBatch other than "1", including null, is treated as a header
                    // parameter.
                    if (par.IsBatch != "1")
                    {
                        if (par.Type != null)
                        {
                            // Header values are the raw Type string; they are not passed through
                            // GetFormatType.
                            headHashtable[par.Key] = par.Type;
                        }
                    }
                }

                if (xmlModel.Parameter != null)
                {
                    foreach (DataRow dr in dt.Rows)
                    {
                        hashtable = new Hashtable();
                        foreach (Parameter par in xmlModel.Parameter)
                        {
                            if (par.IsBatch == "1")
                            {
                                if (par.Type != null)
                                {
                                    hashtable[par.Key] = GetFormatType(par.Value, par.Type, dr[par.Value].ToString(), dr);
                                }
                                else
                                {
                                    hashtable[par.Key] = dr[par.Value].ToString();
                                }
                            }
                        }
                        arrayList.Add(hashtable);
                    }
                }
                // Assigned after the headers, so a header keyed "records" is replaced by the row
                // list.
                headHashtable["records"] = arrayList;

                string postData = JSON.Encode(headHashtable);

                var httpData = HttpHelper.HttpsJsonQuest(xmlModel.Address, postData, xmlModel.Type);
                if (uploadMessage.IsTest)
                {
                    uploadMessage.Message = httpData;
                }

                RetMode retMode = JSON.JsonToModel<RetMode>(httpData);
                // Both flags must be true; a reply with success true but data false is logged as a
                // failure.
                if (retMode.data && retMode.success)
                {
                    dAUploadBase.Update(dt);
                }
                else
                {
                    UploadLog.SetLog(httpData);
                }
            }
            catch (Exception ex)
            {
                UploadLog.SetLog(ex.Message);
            }
        }
    }
}
