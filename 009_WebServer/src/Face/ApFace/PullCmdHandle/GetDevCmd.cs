/*
 * Turns a pulled command whose payload is UTF-8 JSON into a device request. A Status of 1 builds
 * an add-person message with name, card and photo, and any other Status builds a delete-person
 * message for the same Index.
 */
using AP_FaceDemo;
using AP_FaceDemo.Model;
using AcsSystem;
using System;
using System.Collections;
using System.Text;

namespace WebServer.Face.ApFace.PullCmdHandle
{
    public class AddEmp
    {
        public static object GetData(ControllerDistribute.Model.PullCmd pullcmd)
        {
            object retobj = null;
            var cmd = pullcmd.CmdHex;
            var jsondata = System.Text.Encoding.UTF8.GetString(cmd);
            // Status and Index are read before either branch, so a payload without Index throws
            // here on ToString.
            Hashtable ht = APExternal.ToHashtable(jsondata);
            byte status = APExternal.ToByte(ht["Status"]);
            string index = ht["Index"].ToString();
            if (status == 1)
            {
                var info = new MAddPerson();
                info.ID = index;
                info.Name = APExternal.ToString(ht["Name"] , "");
                info.CardNo = APExternal.ToString(ht["CardNo"] , "");
                // The card number fills both CardNo and IdCardNum.
                info.IdCardNum = APExternal.ToString(ht["CardNo"] , "");
                info.FaceId = info.ID;
                string photo = APExternal.ToString(ht["photo"] , "");
                string strBase64 = "";
                if (photo != "")
                {
                    strBase64 = APPhoto.GetFaceEmpPhotoBase64(photo);
                }
                // When photo is empty, an empty string is URL-encoded and sent as the image.
                info.ImgBase64 = DataHandle.UrlEncode(strBase64);
                object jsonData = DataHandle.GetSendJsonData(info, MMethod.SetAddPerson);
                return APJson.ModelToJson(jsonData);
            }
            else
            {
                retobj = DataHandle.GetSendJsonData(new[] { index }, MMethod.SetDeletePerson);
                return retobj;
            }
        }
    }
}
