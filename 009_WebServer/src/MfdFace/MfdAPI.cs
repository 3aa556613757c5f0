/*
 * Drives a face recognition device over HTTP: each call form-posts to port 8090 of the given IP at
 * a method path and parses the reply into MReturn. A call counts as successful only when result is
 * 1 and success is true; otherwise the device's msg is copied into meg and false is returned.
 * AddEmp and AddFace fall back to the matching update call when create is refused, so they act as
 * create-or-update.
 */
using System.Collections.Generic;
using System.Collections;
using System.Configuration;

namespace WebServer.MfdFace
{
    public class MfdAPI
    {
        private string GetUrl(string IP, string Method)
        {
            // The URL uses plain http, port 8090 and Method as the path, so for Method
            // person/create the path is /person/create.
            string url = string.Format("http://{0}:8090/{1}", IP, Method);
            return url;
        }

        /// <summary>
        /// Posts no body, and a reply that does not parse into MReturn gives false. There is no try
        /// block, so an error thrown by HttpTool.Post or by parsing reaches the caller.
        /// </summary>
        public bool GetOnlineState(string IP)
        {
            string ret = HttpTool.Post(GetUrl(IP, "getDeviceKey"), null);
            MReturn<string> ml = APExternal.JsonToModel<MReturn<string>>(ret);
            if (null == ml) return false;

            if (ml.result == 1 && ml.success == true)
            {
                return true;
            }
            else {
                return false;
            }
        }



        /// <summary>
        /// Read from the mfd connection string when the object is constructed, and sent as the pass
        /// field of every post except GetOnlineState. If that entry is missing, the indexer returns
        /// null and ToString throws during construction.
        /// </summary>
        private string pass = ConfigurationManager.ConnectionStrings["mfd"].ToString();
        public bool AddEmp(string IP, string id, string idcardNum, string name,ref string meg)
        {
            try
            {
                System.Collections.Hashtable manage = new System.Collections.Hashtable();
                manage["id"] = id;
                manage["idcardNum"] = idcardNum;
                manage["name"] = name;
                Dictionary<string, string> postContent = new Dictionary<string, string>();
                postContent.Add("pass", pass);
                // The person field carries the id, idcardNum and name Hashtable as serialized by
                // APExternal.Encode, not as separate form fields.
                postContent.Add("person", APExternal.Encode(manage));
                string ret = HttpTool.Post(GetUrl(IP, "person/create"), postContent);
                // When the reply does not parse, ml is null and the next line throws. The catch
                // then returns false and leaves meg unchanged, and the methods below behave the
                // same way.
                MReturn<object> ml = APExternal.JsonToModel<MReturn<object>>(ret);

                if (ml.result == 1 && ml.success == true)
                {
                    return true;
                }
                // Create was refused, so the same person is sent as an update. If that also fails,
                // meg is set from the create reply, replacing any message UpdateEmp wrote.
                bool iret= UpdateEmp(IP,  id,  idcardNum, name, ref meg);
                if (iret) return true;


                meg = ml.msg;
                return false;
            }
            catch
            {
                return false;
            }
        }

        public bool UpdateEmp(string IP, string id, string idcardNum, string name, ref string meg)
        {
            try
            {
                System.Collections.Hashtable manage = new System.Collections.Hashtable();
                manage["id"] = id;
                manage["idcardNum"] = idcardNum;
                manage["name"] = name;
                Dictionary<string, string> postContent = new Dictionary<string, string>();
                postContent.Add("pass", pass);
                postContent.Add("person", APExternal.Encode(manage));
                string ret = HttpTool.Post(GetUrl(IP, "person/update"), postContent);
                MReturn<object> ml = APExternal.JsonToModel<MReturn<object>>(ret);

                if (ml.result == 1 && ml.success == true)
                {
                    return true;
                }
                meg = ml.msg;
                return false;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Sends the id under the person key to the /face/deletePerson method, whereas DeleteEmp
        /// sends it under id to person/delete.
        /// </summary>
        public bool deletePerson(string IP, string id, ref string meg)
        {
            try
            {
                Dictionary<string, string> postContent = new Dictionary<string, string>();
                postContent.Add("pass", pass);
                postContent.Add("person", id);
                string ret = HttpTool.Post(GetUrl(IP, "/face/deletePerson"), postContent);
                MReturn<object> ml = APExternal.JsonToModel<MReturn<object>>(ret);

                if (ml.result == 1 && ml.success == true)
                {
                    return true;
                }
                meg = ml.msg;
                return false;
            }
            catch
            {
                return false;
            }
        }

        public bool DeleteEmp(string IP, string id, ref string meg)
        {
            try
            {
                Dictionary<string, string> postContent = new Dictionary<string, string>();
                postContent.Add("pass", pass);
                postContent.Add("id", id);
                string ret = HttpTool.Post(GetUrl(IP, "person/delete"), postContent);
                MReturn<object> ml = APExternal.JsonToModel<MReturn<object>>(ret);

                if (ml.result == 1 && ml.success == true)
                {
                    return true;
                }
                meg = ml.msg;
                return false;
            }
            catch
            {
                return false;
            }
        }


        /// <summary>
        /// HttpUtility.UrlEncode percent-escapes the +, / and = characters that Base64 text
        /// contains.
        /// </summary>
        private static string Encode(string text)
        {
            string result = System.Web.HttpUtility.UrlEncode(text);
            return result;
        }
        public bool AddFace(string IP, string id, string imgBase64, bool isEasyWay, ref string meg)
        {
            try
            {

                Dictionary<string, string> postContent = new Dictionary<string, string>();
                postContent.Add("pass", pass);
                // faceId repeats the person id, so the face and the person share one identifier on
                // the device.
                postContent.Add("personId", id);
                postContent.Add("faceId", id);
                postContent.Add("imgBase64", Encode(imgBase64));

                string ret = HttpTool.Post(GetUrl(IP, "face/create"), postContent);
                MReturn<object> ml = APExternal.JsonToModel<MReturn<object>>(ret);

                if (ml.result == 1 && ml.success == true)
                {
                    return true;
                }
                // Create was refused, so the image goes through updateFace. As in AddEmp, a failed
                // update leaves meg holding the create reply's message.
                bool iret= updateFace(IP,  id,  imgBase64,  isEasyWay, ref meg);
                if (iret) return true;

                meg = ml.msg;
                return false;
            }
            catch
            {
                return false;
            }
        }
        public bool updateFace(string IP, string id, string imgBase64, bool isEasyWay, ref string meg)
        {
            try
            {

                Dictionary<string, string> postContent = new Dictionary<string, string>();
                postContent.Add("pass", pass);
                postContent.Add("personId", id);
                postContent.Add("faceId", id);
                postContent.Add("imgBase64", Encode(imgBase64));

                string ret = HttpTool.Post(GetUrl(IP, "face/update"), postContent);
                MReturn<object> ml = APExternal.JsonToModel<MReturn<object>>(ret);

                if (ml.result == 1 && ml.success == true)
                {
                    return true;
                }
                meg = ml.msg;
                return false;
            }
            catch
            {
                return false;
            }
        }

        public bool OpenDoor(string IP, ref string meg)
        {
            try
            {

                // Only the pass field is sent; the device is addressed solely by IP.
                Dictionary<string, string> postContent = new Dictionary<string, string>();
                postContent.Add("pass", pass);

                string ret = HttpTool.Post(GetUrl(IP, "device/openDoorControl"), postContent);
                MReturn<object> ml = APExternal.JsonToModel<MReturn<object>>(ret);

                if (ml.result == 1 && ml.success == true)
                {
                    return true;
                }
                meg = ml.msg;
                return false;
            }
            catch
            {
                return false;
            }
        }
    }

    /// <summary>
    /// The shape of every device reply: result and success together decide success, msg carries the
    /// failure text, and data carries the payload, typed per call.
    /// </summary>
    public class MReturn<T>
    {
        public int result { get; set; }
        public bool success { get; set; }
        public T data { get; set; }
        public string msg { get; set; }

    }
}
