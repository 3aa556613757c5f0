/*
 * Sends a whole DataTable as one JSON POST. Each row becomes an object built from the batch
 * parameters, and the row array goes under MainColumn next to the non-batch fields. The call
 * counts as successful when the response contains RetSuccess, and only then are the rows passed to
 * dAUploadBase.Update.
 */
using System;
using System.Collections;
using System.Data;

namespace UploadEvent
{
    /// <summary>
    /// 批量上传（有主列）：非批量参数作为外层字段，批量参数的行数组放在外层的 MainColumn 字段下；
    /// MainColumnValue 不为空时数组先编码为 JSON 文本再放入（对方要求字符串时）
    /// </summary>
    public class BatchModel2 : UploadData
    {
        public override void Upload(DataTable dt, XmlModel xmlModel)
        {
            try
            {
                // An empty table sends nothing, not even the non-batch fields.
                if (dt.Rows.Count == 0)
                {
                    return;
                }
                ArrayList array = new ArrayList();
                Hashtable main = new Hashtable();
                if (xmlModel.Parameter != null)
                {
                    foreach (DataRow dr in dt.Rows)
                    {
                        Hashtable ht = new Hashtable();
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
                    foreach (Parameter parameter in xmlModel.Parameter)
                    {
                        if (parameter.IsBatch != "1")
                            main[parameter.Key] = parameter.Type != null ? GetFormatType(parameter.Value, parameter.Type, parameter.Value) : parameter.Value;
                    }
                }
                // Example: with MainColumn "list" and MainColumnValue set, main["list"] becomes
                // the text "[{...}]" instead of a nested array.
                if (string.IsNullOrEmpty(xmlModel.MainColumnValue))
                    main[xmlModel.MainColumn] = array;
                else
                    main[xmlModel.MainColumn] = JSON.Encode(array);

                string strData = JSON.Encode(main);
                // Additional is appended as a query string, for example Address + "?token=x".
                string str = string.IsNullOrEmpty(xmlModel.Additional) ? "" : "?" + xmlModel.Additional;
                UploadLog.SetLog(strData);
                string responseStr = HttpHelper.HttpJsonQuest(xmlModel.Address + str, strData, xmlModel.Type);
                if (uploadMessage.IsTest)
                {
                    // In test mode the raw response is kept so Upload.Test can return it.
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
                // Errors are only logged, so the rows stay for a later attempt.
                UploadLog.SetLog(ex.Message);
            }
        }
    }
}
