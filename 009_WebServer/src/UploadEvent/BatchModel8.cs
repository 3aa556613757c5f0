/*
 * Sends a table as one batch wrapped in an envelope. Per-row hashtables built from batch
 * parameters go under the "datas" key. Parameters flagged "0" that have a Type add top-level
 * fields, formatted without row data. The envelope JSON is URL-encoded in GBK and posted as the
 * interData form field next to interRequest=true. Success marks the rows uploaded; a response
 * containing "1001" while IsRum is set causes a delayed retry with the same table, and anything
 * else is logged together with the JSON sent.
 */
using System;
using System.Collections;
using System.Data;
using System.Text;
using System.Threading;

namespace UploadEvent
{
    public class BatchModel8 : UploadData
    {
        public override void Upload(DataTable dt, XmlModel xmlModel)
        {
            try
            {
                ArrayList arrayList = new ArrayList();
                Hashtable hashtable = new Hashtable();
                Hashtable jsonHashtable = new Hashtable();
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

                    foreach (Parameter par in xmlModel.Parameter)
                    {
                        if (par.IsBatch == "0")
                        {
                            if (par.Type != null)
                            {

                                // Called with an empty value and no row, so only Type-driven
                                // results such as {GUID}, {NowTime} or the literal Type are
                                // meaningful here; a row-dependent Value fails inside
                                // GetFormatType, which logs the failure and returns an empty
                                // string.
                                jsonHashtable[par.Key] = GetFormatType(par.Value, par.Type, "");
                            }
                        }
                    }
                }
                // Set after the loops, so a parameter keyed "datas" is overwritten by the row
                // list; it is also set when Parameter is null, giving an empty list.
                jsonHashtable["datas"] = arrayList;

                string json = JSON.Encode(jsonHashtable);
                string additional = "";
                if (!string.IsNullOrEmpty(xmlModel.Additional))
                {
                    // Additional "test" prefixes the JSON with testjson= inside interData. Any
                    // other value is appended to the address as a query string: for example, "k=1"
                    // gives Address?k=1.
                    if (xmlModel.Additional == "test")
                    {
                        json = "testjson=" + json;
                    }
                    else
                    {
                        additional = "?" + xmlModel.Additional;
                    }
                }

                StringBuilder stringBuilder = new StringBuilder();
                stringBuilder.AppendFormat("{0}={1}", "interRequest", "true");
                // The JSON is URL-encoded with the GBK code page, so the receiver must decode it
                // with the same encoding, and GBK must be available to Encoding.GetEncoding at
                // runtime.
                stringBuilder.AppendFormat("&{0}={1}", "interData", System.Web.HttpUtility.UrlEncode(json, Encoding.GetEncoding("GBK")));

                var httpData = HttpHelper.HttpUploadFileHJ(xmlModel.Address + additional, stringBuilder.ToString());
                if (uploadMessage.IsTest)
                {
                    uploadMessage.Message = httpData;
                }

                if (httpData.Contains(xmlModel.RetSuccess))
                {
                    dAUploadBase.Update(dt);
                }
                else if (httpData.Contains("1001") && this.IsRum)
                {
                    Thread.Sleep(5000);
                    Upload(dt, xmlModel);
                }
                else
                {
                    UploadLog.SetLog(httpData + "json:" + json);
                }
            }
            catch (Exception ex)
            {
                UploadLog.SetLog(ex.Message);
            }
        }
    }
}
