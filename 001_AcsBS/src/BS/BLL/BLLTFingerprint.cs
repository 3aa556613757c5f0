/*
 * Converts a JSON request into an MFingerprint record and passes it to the employee data layer. A
 * request with fingerprint text stores the fingerprint, and one without it only updates the admin
 * flag. DeleteTFingerprint removes the entry for an employee and finger index. Both methods return
 * 0 when the JSON decodes to no table or an empty one.
 */
using System;
using System.Collections;
using System.Web;
using WebServer.DAL;

namespace AcsBS.BLL
{
    public class BLLTFingerprint
    {
        //添加指纹信息
        public static int SetTFingerprint(string json)
        {
            Hashtable jsonHash = APExternal.Decode(json) as Hashtable;
            if (jsonHash != null && jsonHash.Count > 0)
            {
                MFingerprint ma = new MFingerprint();
                // Missing or non-numeric keys become 0 through ToInt's default.
                ma.EmployeeID = APExternal.ToInt(jsonHash["EmployeeID"], 0);
                ma.FPIndex = APExternal.ToInt(jsonHash["FPIndex"], 0);
                ma.IsAdmin = APExternal.ToInt(jsonHash["IsAdmin"], 0);
                string fp = APExternal.ToString(jsonHash["Fingerprint"], "");
                if (!String.IsNullOrEmpty(fp))
                {
                    // The fingerprint arrives URL-encoded, so it is decoded before storage.
                    ma.Fingerprint = HttpUtility.UrlDecode(fp);
                    return WebServer.DALEmployee.SetTFingerprint(ma);
                }
                else
                {
                    ma.Fingerprint = "";
                    // With no fingerprint text, only the admin setting is updated.
                    return WebServer.DALEmployee.UpdataTFingerprintAdmin(ma);
                }
            }
            else
                return 0;
        }
        //删除指纹信息
        public static int DeleteTFingerprint(string json)
        {
            Hashtable jsonHash = APExternal.Decode(json) as Hashtable;
            if (jsonHash != null && jsonHash.Count > 0)
            {
                MFingerprint ma = new MFingerprint();
                ma.EmployeeID = APExternal.ToInt(jsonHash["EmployeeID"], 0);
                ma.FPIndex = APExternal.ToInt(jsonHash["FPIndex"], 0);
                WebServer.DALEmployee.DeleteTFingerprint(ma);
                // Returns 1 once the call is made; the delete call's result is not checked.
                return 1;
            }
            else
                return 0;
        }
    }
}
