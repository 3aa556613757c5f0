/*
 * Uploads person rows to a signed API as a URL-encoded form post. Non-batch parameters (IsBatch
 * "0") carry the projectId, method and secret in their Type field. Batch parameters map columns
 * into per-row hashtables, and idCard values are AES-encrypted with the secret as key. Rows
 * without an ID card number are logged and removed from dt, so dt then holds only the rows that
 * were sent. The array becomes SignModel.data, ApiParameterSplicing encodes and signs it, and a
 * reply containing RetSuccess passes dt to dAUploadBase.Update.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Text;

namespace UploadEvent
{
    public class BatchModel12 : UploadData
    {
        public override void Upload(DataTable dt, XmlModel xmlModel)
        {
            try
            {
                ArrayList array = new ArrayList();
                Hashtable ht = new Hashtable();
                SignModel req = new SignModel();
                if (xmlModel.Parameter != null)
                {
                    req.appsecret = "";
                    req.method = "";
                    req.projectId = "";
                    // "2.0" replaces SignModel's default "1.0" and becomes part of the signed
                    // string.
                    req.version = "2.0";
                    // Config values are read from parameter.Type, not from Value. A missing entry
                    // keeps the empty string set above, and a later duplicate Key overwrites an
                    // earlier one.
                    foreach (Parameter parameter in xmlModel.Parameter)
                    {
                        if (parameter.IsBatch == "0")
                        {
                            if (parameter.Key == "projectId")
                                req.projectId = parameter.Type;

                            if (parameter.Key == "method")
                                req.method = parameter.Type;

                            if (parameter.Key == "key")
                                req.appsecret = parameter.Type;

                        }
                    }

                    List<DataRow> skippedRows = new List<DataRow>();
                    foreach (DataRow dr in dt.Rows)
                    {
                        ht = new Hashtable();
                        bool skipRow = false;
                        foreach (Parameter parameter in xmlModel.Parameter)
                        {
                            if (parameter.IsBatch == "1")
                            {

                                // A non-null Type sends the value through GetFormatType, so an
                                // idCard parameter with a Type is formatted but not encrypted.
                                if (parameter.Type != null)
                                    ht[parameter.Key] = GetFormatType(parameter.Value, parameter.Type, dr[parameter.Value].ToString(), dr);
                                else
                                {
                                    if (parameter.Key == "idCard")
                                    {
                                        // An empty ID card (DBNull also becomes "") logs the row's
                                        // CardNo column and breaks out, so the row's remaining
                                        // parameters are not built.
                                        if (dr[parameter.Value].ToString() == "")
                                        {
                                            UploadLog.SetLog("卡号:" + dr["CardNo"].ToString() + "无身份证号");
                                            skipRow = true;
                                            break;
                                        }
                                         // The appsecret's bytes are the AES key and their first
                                         // 16 are the IV. The configured key must therefore be 16,
                                         // 24 or 32 bytes, or this throws and the whole batch ends
                                         // in the catch.
                                         ht[parameter.Key] = AesEncryption.Encrypt(dr[parameter.Value].ToString(), req.appsecret, System.Security.Cryptography.CipherMode.CBC, System.Security.Cryptography.PaddingMode.PKCS7);
                                    }
                                    else
                                    {
                                        ht[parameter.Key] = dr[parameter.Value].ToString();
                                    }
                                }        

                            }
                        }
                        if (skipRow)
                        {
                            skippedRows.Add(dr);
                            continue;
                        }
                        array.Add(ht);
                    }
                    // Removal waits until after the foreach because changing dt.Rows while
                    // enumerating it throws InvalidOperationException.
                    foreach (DataRow skipped in skippedRows)
                    {
                        dt.Rows.Remove(skipped);
                    }
                    // When every row was skipped, nothing is posted.
                    if (array.Count == 0)
                        return;

                    req.data = JSON.ModelToJson(array);
                }
                else
                {
                    return;
                }


                List<KeyValuePair<string, string>> parameters = ApiParameterSplicing.GetApiParameter(req);

                StringBuilder sb = new StringBuilder();
                string postDataStr = string.Empty;
                if (parameters != null)
                {
                    foreach (KeyValuePair<string, string> item in parameters)
                    {
                        // Pairs join in list order, for example data=…&format=json&…&sign=…, and
                        // the trailing & is trimmed below.
                        sb.Append(item.Key + "=" + item.Value + "&");
                    }
                }
                postDataStr = sb.ToString().TrimEnd('&');
                string responseStr = HttpHelper.HttpreQuestUrlencoded(xmlModel.Address, postDataStr);
                if (uploadMessage.IsTest)
                {
                    uploadMessage.Message = responseStr;
                }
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
