/*
 * Uploads access events wrapped as a "data" array, keeping only rows whose ControlName splits into
 * an organization name and type. Event codes are mapped to "IN" or "OUT" through the eventType
 * table filled in the constructor. The reply is parsed as JSON, and a "result" of "0" counts as
 * success, after which the whole table goes to dAUploadBase.Update. Errors are logged with the
 * full exception text.
 */
using System;
using System.Collections;
using System.Data;

namespace UploadEvent
{
    public class BatchModel11 : UploadData
    {
        private readonly string InStatusStr = "11,20, 22, 24, 26, 62";
        private readonly string OutStatusStr = "10, 21, 23, 25, 27, 63";
        private Hashtable eventType = new Hashtable();
        /// <summary>
        /// Maps event codes to directions for the EventType column. An unlisted code yields null in
        /// the payload, since a Hashtable returns null for a missing key.
        /// </summary>
        public BatchModel11()
        {
            eventType["11"] = "IN";
            eventType["20"] = "IN";
            eventType["22"] = "IN";
            eventType["24"] = "IN";
            eventType["26"] = "IN";
            eventType["62"] = "IN";
            eventType["10"] = "OUT";
            eventType["21"] = "OUT";
            eventType["23"] = "OUT";
            eventType["25"] = "OUT";
            eventType["27"] = "OUT";
            eventType["63"] = "OUT";
        }

        public override void Upload(DataTable dt, XmlModel xmlModel)
        {
            try
            {
                // There is no empty-table check, so an empty table still posts a data array with
                // no entries.
                ArrayList array = new ArrayList();
                Hashtable ht = new Hashtable();
                bool isBand = false;
                if (xmlModel.Parameter != null)
                {
                    foreach (DataRow dr in dt.Rows)
                    {
                        isBand = false;
                        ht = new Hashtable();
                        foreach (Parameter parameter in xmlModel.Parameter)
                        {
                            if (parameter.IsBatch == "1")
                            {
                                // ControlName is read as name{type}. "Gate A{3}" splits into "Gate
                                // A" and "3}", and removing "}" gives orgType "3". The parameter's
                                // own Key is not written; orgName and orgType take its place.
                                if (parameter.Value == "ControlName")
                                {
                                    string controlNameAndType = dr[parameter.Value].ToString();
                                    // These continue statements skip only this parameter. isBand
                                    // stays false, so the row's other fields are still built and
                                    // then discarded.
                                    if (string.IsNullOrEmpty(controlNameAndType))
                                        continue;
                                    string[] strs = controlNameAndType.Split('{');
                                    if (strs.Length < 2)
                                        continue;
                                    string orgName = strs[0].ToString(); //机构名称
                                    string orgType = strs[1].ToString().Replace("}", ""); //机构类型
                                    ht["orgName"] = orgName;
                                    ht["orgType"] = orgType;
                                    isBand = true;
                                }
                                else if (parameter.Value == "EventType")
                                {
                                    ht[parameter.Key] = eventType[dr[parameter.Value].ToString()];
                                }
                                else
                                {
                                    if (parameter.Type != null)
                                        ht[parameter.Key] = GetFormatType(parameter.Value, parameter.Type, dr[parameter.Value].ToString(), dr);
                                    else
                                        ht[parameter.Key] = dr[parameter.Value].ToString();
                                }
                            }
                        }
                        // Rows without a usable ControlName are left out here, but they stay in dt
                        // and are still passed to Update on success.
                        if (isBand)
                        {
                            array.Add(ht);
                        }
                    }
                }

                Hashtable dataHt = new Hashtable();
                dataHt["data"] = array;

                string dataJson = JSON.Encode(dataHt);
                string responseStr = HttpHelper.HttpJsonQuest(xmlModel.Address, dataJson, xmlModel.Type);
                if (uploadMessage.IsTest)
                {
                    uploadMessage.Message = responseStr;
                }
                // A null or empty reply is neither treated as success nor logged.
                if (responseStr != null && responseStr != "")
                {
                    var result = JSON.JsonToModel<Hashtable>(responseStr);
                    if (result != null && result.Keys.Count > 0)
                    {
                        // A reply without a "result" key makes the indexer return null, ToString
                        // then throws, and the catch logs the exception.
                        if (result["result"].ToString() == "0")
                        {
                            dAUploadBase.Update(dt);
                        }
                        else
                        {
                            UploadLog.SetLog("上传失败," + responseStr);
                        }
                    }
                    else
                    {
                        UploadLog.SetLog("上传失败," + dataJson);
                    }
                }

            }
            catch (Exception ex)
            {
                UploadLog.SetLog(ex.ToString());
            }
        }

    }
}
