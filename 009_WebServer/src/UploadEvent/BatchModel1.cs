/*
 * Uploads a table of rows as one JSON array. Each row becomes a hashtable with an entry for each
 * batch parameter (IsBatch "1"): the entry's key is the parameter's Key and its value comes from
 * the column named by its Value. That value goes through the inherited GetFormatType when the
 * parameter has a Type. The array is posted with HttpHelper.HttpJsonQuest to Address, with
 * Additional appended as a query string. A response containing RetSuccess sends the table to
 * dAUploadBase.Update; any other response is logged, and exceptions are caught and logged by
 * message only.
 */
using System;
using System.Collections;
using System.Data;

namespace UploadEvent
{
    public class BatchModel1: UploadData
    {
        public override void Upload(DataTable dt, XmlModel xmlModel)
        {
            try
            {
                // An empty table returns before any request, so nothing is posted or updated.
                if (dt.Rows.Count == 0)
                {
                    return;
                }
                
                ArrayList array = new ArrayList();
                Hashtable ht = new Hashtable();
                // With no parameter list the array stays empty and is still encoded and posted.
                if (xmlModel.Parameter != null)
                {
                    foreach (DataRow dr in dt.Rows)
                    {
                        ht = new Hashtable();
                        foreach (Parameter parameter in xmlModel.Parameter)
                        {
                            if (parameter.IsBatch == "1")
                            {
                                if (parameter.Type != null)
                                    ht[parameter.Key] = GetFormatType(parameter.Value, parameter.Type, dr[parameter.Value].ToString(), dr);
                                else
                                    ht[parameter.Key] = dr[parameter.Value].ToString();
                            }
                        }
                        array.Add(ht);
                    }
                }

                string strData = JSON.Encode(array);
                string responseStr = "";
                string str = "";
                if (!string.IsNullOrEmpty(xmlModel.Additional))
                {
                    // Additional is appended after "?" without escaping, so "a=1" produces Address
                    // + "?a=1".
                    str = "?" + xmlModel.Additional;
                }
                UploadLog.SetLog(strData);
                responseStr = HttpHelper.HttpJsonQuest(xmlModel.Address+ str, strData, xmlModel.Type);
                if (uploadMessage.IsTest)
                {
                    uploadMessage.Message = responseStr;
                }
                // Success is a substring test, so RetSuccess must be text that only a success
                // reply contains; an empty RetSuccess matches every response.
                if (responseStr.Contains(xmlModel.RetSuccess))
                {
                    dAUploadBase.Update(dt);
                }
                else
                {
                    UploadLog.SetLog(responseStr);
                }
            }
            catch (Exception ex)
            {
                UploadLog.SetLog(ex.Message);
            }
        }

    }
}
