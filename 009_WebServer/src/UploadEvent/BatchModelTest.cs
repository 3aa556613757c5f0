/*
 * Builds and posts a JSON array with one hashtable per row, as the other batch models do.
 * Additional either prefixes the body with testjson= when it is exactly "test", or is appended to
 * the address as a query string. Rows are marked uploaded when the response contains the success
 * marker. Otherwise the response is logged, and exceptions are logged after a fixed location tag.
 */
using System;
using System.Collections;
using System.Data;

namespace UploadEvent
{
    public class BatchModelTest : UploadData
    {
        public override void Upload(DataTable dt, XmlModel xmlModel)
        {
            try
            {
                ArrayList arrayList = new ArrayList();
                Hashtable hashtable = new Hashtable();
                if (xmlModel.Parameter != null)
                {
                    foreach (DataRow dr in dt.Rows)
                    {
                        hashtable = new Hashtable();
                        foreach (Parameter par in xmlModel.Parameter)
                        {
                            // Parameters not flagged "1" are skipped, so a configuration with none
                            // flagged posts one empty object per row.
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

                string postData = JSON.Encode(arrayList);
                string additional = "";
                if (!string.IsNullOrEmpty(xmlModel.Additional))
                {
                    // Example: Additional "token=abc" sends to Address?token=abc with the JSON
                    // unchanged, while "test" keeps the address and sends testjson=<json>.
                    if (xmlModel.Additional == "test")
                    {
                        postData = "testjson=" + postData;
                    }
                    else
                    {
                        additional= "?" + xmlModel.Additional;                        
                    }
                }

                var httpData = HttpHelper.HttpreQuest(xmlModel.Address+ additional, postData, xmlModel.Type);
                if (uploadMessage.IsTest)
                {
                    uploadMessage.Message = httpData;
                }

                // RetSuccess must not be null: string.Contains(null) throws, and control goes to
                // the catch.
                if (httpData.Contains(xmlModel.RetSuccess))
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
                // The same tag text as OneUpload's, so log lines from both models look alike.
                UploadLog.SetLog("oneUpload处");
                UploadLog.SetLog(ex.Message);
            }
        }
    }
}
