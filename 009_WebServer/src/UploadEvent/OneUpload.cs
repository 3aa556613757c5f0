/*
 * Uploads one row per HTTP request. Each row's parameters become a query string appended to the
 * address, and the request carries no body. When the response contains the success marker, the row
 * is marked uploaded by its id column. Requests are spaced 100 ms apart, and an exception stops
 * the remaining rows and is logged.
 */
using System;
using System.Data;
using System.Text;
using System.Threading;

namespace UploadEvent
{
    public class OneUpload : UploadData
    {
        public override void Upload(DataTable dt, XmlModel xmlModel)
        {
            try
            {
                StringBuilder paramStr = new StringBuilder();
                string address = "";
                foreach (DataRow dr in dt.Rows)
                {
                    paramStr = new StringBuilder();
                    foreach (Parameter par in xmlModel.Parameter)
                    {
                        // Unlike the batch models, this uses every parameter regardless of
                        // IsBatch, and values are appended without URL encoding.
                        if (par.Type != null)
                        {
                            paramStr.Append("&"+par.Key + "=" + GetFormatType(par.Value, par.Type, dr[par.Value].ToString(), dr));
                        }
                        else
                        {
                            paramStr.Append("&" + par.Key + "=" + dr[par.Value].ToString());
                        }
                    }
                    // Remove(0, 1) drops the leading ampersand: "&a=1&b=2" gives Address?a=1&b=2.
                    // With no parameters, Remove throws and the catch handles it.
                    address= xmlModel.Address+"?" + paramStr.ToString().Remove(0, 1);
                    UploadLog.SetLog(paramStr.ToString());

                    UploadLog.SetLog("oneUpload处");
                    var httpData = HttpHelper.HttpreQuest(address, null, xmlModel.Type);
                    if (httpData.Contains(xmlModel.RetSuccess))
                    {
                        // Needs an id column, which both the employee and the event queries
                        // select.
                        dAUploadBase.Update(dr["id"].ToString());
                    }
                    else
                    {
                        UploadLog.SetLog("oneUpload处");
                        UploadLog.SetLog(httpData);
                    }
                    Thread.Sleep(100);
                }
            }
            catch (Exception ex)
            {
                UploadLog.SetLog("oneUpload处");
                UploadLog.SetLog(ex.Message);
            }
        }
    }
}
