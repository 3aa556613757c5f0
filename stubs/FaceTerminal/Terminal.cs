// Stand-in for HTTP face terminals (devices: plain stand-in). One Terminal listens on 127.0.0.1:<port> and answers
// by path in the form the 009 drivers parse:
//   Kind.Kf  (KfAPI / MfdAPI / YfAPI at port 8090, form POST, reply {result:1,success:true,msg,data}): getDeviceKey,
//            person/create|update|delete, face/create|update, face/deletePerson, setIdentifyCallBack, device/openDoorControl;
//            "pass" must match.
//   Kind.Lk  (LkAPI; YCAPI at port 8091 sends "password", employee_number, register_base64; JSON POST {pass,data},
//            reply {result:0,message,data}): getDeviceTime, setDeviceTime, addDeviceWhiteList, deleteDeviceWhiteList,
//            deleteDeviceAllWhiteList, setDeviceRemoteOpen, setDeviceParameter, setIdentifyCallBck, heartBeat.
// What it was sent is kept (Persons by id, Faces by id, DoorOpens, CallbackUrl, Requests) so a run can read it back.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Web;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace FaceTerminal
{
    public enum Kind { Kf, Lk }

    public class Terminal : IDisposable
    {
        public readonly Kind Kind;
        public readonly int Port;
        public string Pass;
        public readonly ConcurrentDictionary<string, JObject> Persons = new ConcurrentDictionary<string, JObject>();
        public readonly ConcurrentDictionary<string, string> Faces = new ConcurrentDictionary<string, string>();
        public readonly ConcurrentQueue<string> Requests = new ConcurrentQueue<string>();
        public int DoorOpens;
        public string CallbackUrl = "";
        public DateTime Clock = DateTime.Now;
        private readonly HttpListener listener = new HttpListener();

        public Terminal(Kind kind, int port, string pass)
        {
            Kind = kind;
            Port = port;
            Pass = pass;
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            new Thread(Loop) { IsBackground = true, Name = "FaceTerminal:" + port }.Start();
        }

        private void Loop()
        {
            while (listener.IsListening)
            {
                HttpListenerContext ctx;
                try { ctx = listener.GetContext(); } catch (Exception) { return; }
                string body;
                using (StreamReader r = new StreamReader(ctx.Request.InputStream, Encoding.UTF8)) body = r.ReadToEnd();
                string path = ctx.Request.Url.AbsolutePath.Trim('/');
                Requests.Enqueue(path);
                string reply;
                try { reply = Kind == Kind.Kf ? Kf(path, HttpUtility.ParseQueryString(body)) : Lk(path, body); }
                catch (Exception ex) { reply = Kind == Kind.Kf ? KfRet(false, ex.Message) : LkRet(1, ex.Message, null); }
                byte[] bs = Encoding.UTF8.GetBytes(reply);
                ctx.Response.ContentType = "application/json";
                ctx.Response.OutputStream.Write(bs, 0, bs.Length);
                ctx.Response.Close();
            }
        }

        private static string KfRet(bool ok, string msg, object data = null)
        {
            return JsonConvert.SerializeObject(new { result = ok ? 1 : 0, success = ok, msg = msg, data = data });
        }

        private string Kf(string path, System.Collections.Specialized.NameValueCollection f)
        {
            if (path == "getDeviceKey") return KfRet(true, "", "stand-in-" + Port);
            if (f["pass"] != Pass) return KfRet(false, "pass error");
            switch (path)
            {
                case "person/create":
                case "person/update":
                    JObject p = JObject.Parse(f["person"]);
                    string id = (string)p["id"];
                    if (path == "person/create" && Persons.ContainsKey(id)) return KfRet(false, "person exists");
                    if (path == "person/update" && !Persons.ContainsKey(id)) return KfRet(false, "no such person");
                    Persons[id] = p;
                    return KfRet(true, "");
                case "person/delete":
                    JObject x; string fx;
                    Faces.TryRemove(f["id"], out fx);
                    return Persons.TryRemove(f["id"], out x) ? KfRet(true, "") : KfRet(false, "no such person");
                case "face/create":
                case "face/update":
                    if (!Persons.ContainsKey(f["personId"] ?? "")) return KfRet(false, "no such person");
                    if (string.IsNullOrEmpty(f["imgBase64"])) return KfRet(false, "no image");
                    Convert.FromBase64String(f["imgBase64"]);
                    Faces[f["personId"]] = f["imgBase64"];
                    return KfRet(true, "");
                case "face/deletePerson":
                    string fp;
                    return Faces.TryRemove(f["person"] ?? "", out fp) ? KfRet(true, "") : KfRet(false, "no such face");
                case "setIdentifyCallBack":
                    CallbackUrl = f["callbackUrl"] ?? "";
                    return KfRet(true, "");
                case "device/openDoorControl":
                    Interlocked.Increment(ref DoorOpens);
                    return KfRet(true, "");
            }
            return KfRet(false, "unknown path " + path);
        }

        private static string LkRet(int result, string message, object data)
        {
            return JsonConvert.SerializeObject(new { result = result, message = message, data = data });
        }

        private string Lk(string path, string body)
        {
            JObject req = JObject.Parse(body);
            if (((string)req["pass"] ?? (string)req["password"]) != Pass) return LkRet(1, "pass error", null);
            JToken data = req["data"];
            if (data != null && data.Type == JTokenType.String) data = JObject.Parse((string)data);
            switch (path)
            {
                case "heartBeat":
                    return LkRet(0, "", null);
                case "getDeviceTime":
                    return LkRet(0, "", JsonConvert.SerializeObject(new { time = Clock.ToString("yyyy-MM-dd HH:mm:ss") }));
                case "setDeviceTime":
                    Clock = DateTime.Parse((string)data["time"]);
                    return LkRet(0, "", null);
                case "addDeviceWhiteList":
                    string id = (string)data["idno"] ?? (string)data["employee_number"];
                    if (string.IsNullOrEmpty(id)) return LkRet(1, "no idno", null);
                    Persons[id] = (JObject)data;
                    string pic = (string)data["picData1"] ?? (string)data["register_base64"];
                    if (!string.IsNullOrEmpty(pic)) Faces[id] = pic;
                    return LkRet(0, "", null);
                case "deleteDeviceWhiteList":
                    JObject x; string fx;
                    string did = (string)data["idno"] ?? (string)data["employee_number"];
                    Faces.TryRemove(did, out fx);
                    return Persons.TryRemove(did, out x) ? LkRet(0, "", null) : LkRet(1, "no such person", null);
                case "deleteDeviceAllWhiteList":
                    Persons.Clear();
                    Faces.Clear();
                    return LkRet(0, "", null);
                case "setDeviceRemoteOpen":
                    Interlocked.Increment(ref DoorOpens);
                    return LkRet(0, "", null);
                case "setDeviceParameter":
                    CallbackUrl = (string)data["platformIp"] ?? "";
                    return LkRet(0, "", null);
                case "setIdentifyCallBck":
                    CallbackUrl = (string)req["platformIp"] ?? "";
                    return LkRet(0, "", null);
            }
            return LkRet(1, "unknown path " + path, null);
        }

        public void Dispose()
        {
            try { listener.Stop(); listener.Close(); } catch (Exception) { }
        }
    }
}
