/*
 * Turns a pulled add-person command into JSON for a face device. The command bytes are read as
 * UTF-8 JSON; Status 1 yields a person model and, when a photo converts, a separate photo JSON
 * through PhotoData. Any other status yields only the index as id. ret reports which branch ran: 1
 * for an add, 0 otherwise.
 */
using System;
using System.Text;
using AcsLanguage;
using AcsSystem;
using WebServer.ControllerDistribute.Model;
using System.Collections;
using AP_FaceDemo.Model;
namespace WebServer.Face.KfFace.PullCmdHandle
{
    public class KFAddEmp
    {
     
        public static string AddEmp(PullCmd pullcmd,ref int ret ,ref string PhotoData) 
        {

            string Reponse = "";
            byte[] data = pullcmd.CmdHex;         
            string Json = Encoding.UTF8.GetString(data);
            System.Collections.Hashtable htt = APExternal.ToHashtable(Json);
                    
            byte Status=APExternal.ToByte(htt["Status"]);
            // Index must be present, since ToString on the null from a missing key throws.
            string sn = htt["Index"].ToString();

            if (Status == 1)//正常
            {
                AP_FaceDemo.Model.KFMAddPerson p = new AP_FaceDemo.Model.KFMAddPerson();
                
                p.id = sn;
                p.name = APExternal.ToString(htt["Name"], "");
                p.iccardNum = APExternal.ToString(htt["CardNo"], "");
                p.idcardNum = APExternal.ToString(htt["China"], "");
                // Sex and type get the same fixed values for every person.
                p.sex = "男";
                p.type = "0";
                p.Msg = "";
                ret = 1;
                string photo = APExternal.ToString(htt["photo"], "");
                // PhotoData keeps its passed-in value when there is no photo or the conversion
                // returns an empty string.
                if (photo!="")
                {
                    string imgBase64 = APPhoto.GetFaceEmpPhotoBase64(photo);
                    if (imgBase64 !="")
                    {
                        Hashtable ht = new Hashtable();
                        ht["personId"] = sn;
                        ht["imgBase64"] = imgBase64;                        
                        PhotoData = APJson.ModelToJson(ht);                                            
                    }
                }
                return APJson.ModelToJson(p);
            }
            else
            {
                ret = 0;
                Hashtable httr = new Hashtable();
                httr["id"] = sn;
                Reponse = APJson.ModelToJson(httr);
                return Reponse;
            }
        }
    }
}
