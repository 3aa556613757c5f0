// Stand-in for HTTP face terminals (devices: plain stand-in). One Terminal listens on 127.0.0.1:<port> and answers
// by path in the form the 009 drivers parse:
//   Kind.Kf  (KfAPI / MfdAPI / YfAPI at port 8090, form POST, reply {result:1,success:true,msg,data}): getDeviceKey,
//            person/create|update|delete, face/create|update, face/deletePerson, setIdentifyCallBack, device/openDoorControl;
//            "pass" must match; a second person/create of one id: code LAN_EXP-3005.
//   Kind.Lk  (LkAPI; YCAPI at port 8091 sends "password", employee_number, register_base64; JSON POST {pass,data},
//            reply {result:0,message,data}): getDeviceTime, setDeviceTime, addDeviceWhiteList, deleteDeviceWhiteList,
//            deleteDeviceAllWhiteList, setDeviceRemoteOpen, setDeviceParameter, setIdentifyCallBck, heartBeat.
//   Kind.Ks  (KsAPI, address "ip[:port]", JSON REST with the session in Cookie sessionID): api/auth/login/challenge,
//            api/auth/login (sha256(pass+salt+challenge)), api/devices/status, api/persons/item[/id] GET|POST|PUT|DELETE
//            (errors as HTTP 4xx {errors:[{error_code}]}), api/subscribe/push; other paths answered as Kind.Kf (face/create...).
//   Kind.Cy  (CyAPI at port 9000, JSON {deviceCode,...}, reply {resultCode:0,resultMsg}): queryDeviceState, person/create|delete.
//   Kind.Hm  (HM001API at port 8080, form with token, reply contains "success"): device/login (password = pass, reply
//            {Code:200,Data:{Token}}), device/getDevDateTime, user/postUser (userdata JSON), user/deleteUser, user/deleteAll.
//   Kind.Xjc (XjcAPI at port 8088, form with key = pass, reply {status:0,msg:"成功"}): getTime, setPerson, removePerson.
//   Kind.Dh  (Dahua CGI of DHFaceApi, address "ip[:port]", query-string parameters, text replies): magicBox.cgi getSerialNo,
//            recordFinder.cgi find, recordUpdater.cgi insert|remove (AccessControlCard, RecNo), FaceInfoManager.cgi add.
//   Kind.G5  (HKZH_G5API at port HKZHG5Port, JSON, reply {code:0,msg}): api/login (password = pass, data.jtoken), then
//            ?jtoken=: api/persons/set|delete (list of {i,n,c,f}), api/door/open.
//   Kind.Hq  (HqAPI, http://ip:port/api/..., JSON with devCode = pass, reply {code:0,msg,data}): device/info (data = devCode),
//            person/add|update|delete, door/open.
//   Kind.Yzt (YZTPalmVeinAPI, palm-vein terminal at 127.0.0.1:8099, JSON {serial,...}, serial = pass, reply {code:0,msg}):
//            palm/online, palm/addUser (its palm templates kept in Faces), palm/deleteUser, palm/deleteAll.
// What it was sent is kept (Persons by id, Faces by id, DoorOpens, CallbackUrl) so a run can read it back; as a program
// (`mono FaceTerminal.exe <kind> <port> <pass>`) it prints a line per request with what it then holds.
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
    /// <summary>
    /// Serves one request at a time on a background thread that the constructor starts. Loop reads
    /// the body as UTF-8, trims slashes from the path and calls the handler for Kind, with Kf also
    /// as the default. An exception in a handler becomes the reply: a failure body with status 200
    /// for Kf and Lk, and the bare message with status 500 for the rest. Every reply is marked
    /// application/json, Dh's text included, and Answered runs after the write. Ks, Hm and G5 share
    /// one session, replaced at each challenge or login. Dispose ends Loop by stopping the
    /// listener.
    /// </summary>
    public enum Kind { Kf, Lk, Ks, Cy, Hm, Xjc, Dh, G5, Hq, Yzt }

    public class Terminal : IDisposable
    {
        public readonly Kind Kind;
        public readonly int Port;
        public string Pass;
        public readonly ConcurrentDictionary<string, JObject> Persons = new ConcurrentDictionary<string, JObject>();
        public readonly ConcurrentDictionary<string, string> Faces = new ConcurrentDictionary<string, string>();
        public int DoorOpens;
        public string CallbackUrl = "";
        public DateTime Clock = DateTime.Now;
        /// <summary>Called with the path of each request once it is answered.</summary>
        public Action<string> Answered;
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
                try { using (StreamReader r = new StreamReader(ctx.Request.InputStream, Encoding.UTF8)) body = r.ReadToEnd(); }
                catch (IOException) { continue; }   // the client went away
                string path = ctx.Request.Url.AbsolutePath.Trim('/');
                string reply;
                int status = 200;
                try
                {
                    switch (Kind)
                    {
                        case Kind.Lk: reply = Lk(path, body); break;
                        case Kind.Ks: reply = path.StartsWith("api/") ? Ks(ctx.Request, path, body, ref status) : Kf(path, HttpUtility.ParseQueryString(body)); break;
                        case Kind.Cy: reply = Cy(path, JObject.Parse(body)); break;
                        case Kind.Hm: reply = Hm(path, HttpUtility.ParseQueryString(body)); break;
                        case Kind.Xjc: reply = Xjc(path, HttpUtility.ParseQueryString(body)); break;
                        case Kind.Dh: reply = Dh(path, ctx.Request.QueryString, body); break;
                        case Kind.G5: reply = G5(path, ctx.Request.QueryString["jtoken"], body); break;
                        case Kind.Hq: reply = Hq(path, JObject.Parse(body)); break;
                        case Kind.Yzt: reply = Yzt(path, JObject.Parse(body)); break;
                        default: reply = Kf(path, HttpUtility.ParseQueryString(body)); break;
                    }
                }
                catch (Exception ex)
                {
                    reply = Kind == Kind.Kf ? KfRet(false, ex.Message) : Kind == Kind.Lk ? LkRet(1, ex.Message, null) : ex.Message;
                    if (Kind != Kind.Kf && Kind != Kind.Lk) status = 500;
                }
                ctx.Response.StatusCode = status;
                byte[] bs = Encoding.UTF8.GetBytes(reply);
                ctx.Response.ContentType = "application/json";
                ctx.Response.ContentLength64 = bs.Length;
                try { ctx.Response.OutputStream.Write(bs, 0, bs.Length); ctx.Response.Close(); }
                catch (IOException) { }
                if (Answered != null) Answered(path);
            }
        }

        private static string KfRet(bool ok, string msg, object data = null, string code = "")
        {
            return JsonConvert.SerializeObject(new { result = ok ? 1 : 0, success = ok, msg = msg, data = data, code = code });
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
                    if (path == "person/create" && Persons.ContainsKey(id)) return KfRet(false, "person exists", null, "LAN_EXP-3005");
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

        private string session = "";

        private static string KsErr(ref int status, int http, int code, string title)
        {
            status = http;
            return JsonConvert.SerializeObject(new { errors = new[] { new { status = http, title = title, error_code = code } } });
        }

        private string Ks(HttpListenerRequest rq, string path, string body, ref int status)
        {
            if (path == "api/auth/login/challenge")
            {
                session = Guid.NewGuid().ToString("N");
                return JsonConvert.SerializeObject(new { session_id = session, challenge = "c" + Port, salt = "s" + Port });
            }
            JObject j = body == "" ? new JObject() : JObject.Parse(body);
            if (path == "api/auth/login")
            {
                string want = BitConverter.ToString(System.Security.Cryptography.SHA256.Create().ComputeHash(
                    Encoding.UTF8.GetBytes(Pass + "s" + Port + "c" + Port))).Replace("-", "").ToLower();
                if ((string)j["session_id"] != session || (string)j["password"] != want)
                    return JsonConvert.SerializeObject(new { status = 401, lock_info = new { locked = "false", retry_time = 4 } });
                return JsonConvert.SerializeObject(new { status = 200, session_id = session });
            }
            if (session == "" || (rq.Headers["Cookie"] ?? "") != "sessionID=" + session) return KsErr(ref status, 401, -1, "unauthorized");
            string id = path.StartsWith("api/persons/item/") ? path.Substring(17) : (string)j["id"];
            JObject x; string fx;
            switch (rq.HttpMethod + " " + (path.StartsWith("api/persons/item") ? "api/persons/item" : path))
            {
                case "GET api/devices/status":
                    return JsonConvert.SerializeObject(new { model_spec = "stand-in", serial_no = "KS-" + Port });
                case "GET api/persons/item":
                    return Persons.TryGetValue(id, out x) ? x.ToString() : KsErr(ref status, 404, -2141716476, "no such person");
                case "POST api/persons/item":
                case "PUT api/persons/item":
                    if (rq.HttpMethod == "POST" && Persons.ContainsKey(id)) return KsErr(ref status, 400, 34, "person exists");
                    if (rq.HttpMethod == "PUT" && !Persons.ContainsKey(id)) return KsErr(ref status, 404, -2141716476, "no such person");
                    foreach (var p in Persons)
                        if (p.Key != id && (string)j["card_number"] != "" && (string)p.Value["card_number"] == (string)j["card_number"]) return KsErr(ref status, 400, 35, "card exists");
                    Persons[id] = j;
                    Faces[id] = (string)j["face_list"][0]["data"];
                    return JsonConvert.SerializeObject(new { id = id });
                case "DELETE api/persons/item":
                    Faces.TryRemove(id, out fx);
                    return Persons.TryRemove(id, out x) ? "" : KsErr(ref status, 404, -2141716476, "no such person");
                case "PUT api/subscribe/push":
                    CallbackUrl = (string)j["server_uri"] ?? "";
                    return "";
            }
            return KsErr(ref status, 404, -1, "unknown path " + path);
        }

        private static string CyRet(int code, string msg)
        {
            return JsonConvert.SerializeObject(new { resultCode = code, resultMsg = msg });
        }

        private string Cy(string path, JObject j)
        {
            if ((string)j["deviceCode"] != Pass) return CyRet(1, "deviceCode error");
            switch (path)
            {
                case "queryDeviceState":
                    return CyRet(0, "");
                case "person/create":
                    JObject p = (JObject)j["person"];
                    string id = (string)p["personId"];
                    if (Persons.ContainsKey(id)) return CyRet(1, "person exists");
                    Persons[id] = p;
                    Faces[id] = (string)p["imgbase64"];
                    return CyRet(0, "");
                case "person/delete":
                    JObject x; string fx; bool all = true;
                    foreach (string d in ((string)j["personIds"]).Split(','))
                    {
                        Faces.TryRemove(d, out fx);
                        all &= Persons.TryRemove(d, out x);
                    }
                    return all ? CyRet(0, "") : CyRet(1, "no such person");
            }
            return CyRet(1, "unknown path " + path);
        }

        private static string HmRet(int code, string msg, object data = null)
        {
            return JsonConvert.SerializeObject(new { Code = code, Msg = msg, Data = data });
        }

        private string Hm(string path, System.Collections.Specialized.NameValueCollection f)
        {
            if (path == "device/login")
            {
                if (f["username"] != "admin" || f["password"] != Pass) return HmRet(401, "password error");
                session = Guid.NewGuid().ToString("N");
                return HmRet(200, "success", new { Token = session });
            }
            if (session == "" || f["token"] != session) return HmRet(401, "token error");
            JObject x; string fx;
            switch (path)
            {
                case "device/getDevDateTime":
                    return HmRet(200, "success", Clock.ToString("yyyy-MM-dd HH:mm:ss"));
                case "user/postUser":
                    JObject u = JObject.Parse(f["userdata"]);
                    string id = (string)u["workId"];
                    Persons[id] = u;
                    if (!string.IsNullOrEmpty((string)u["faceImg"])) Faces[id] = (string)u["faceImg"];
                    return HmRet(200, "success");
                case "user/deleteUser":
                    Faces.TryRemove(f["workId"] ?? "", out fx);
                    return Persons.TryRemove(f["workId"] ?? "", out x) ? HmRet(200, "success") : HmRet(404, "no such user");
                case "user/deleteAll":
                    Persons.Clear();
                    Faces.Clear();
                    return HmRet(200, "success");
            }
            return HmRet(404, "unknown path " + path);
        }

        private static string XjcRet(bool ok, string msg, object data = null)
        {
            return JsonConvert.SerializeObject(new { status = ok ? 0 : 1, msg = ok ? "成功" : msg, data = data });
        }

        private string Xjc(string path, System.Collections.Specialized.NameValueCollection f)
        {
            if (path == "getTime") return XjcRet(true, "", new { time = Clock.ToString("yyyy-MM-dd HH:mm:ss") });
            if (f["key"] != Pass) return XjcRet(false, "key error");
            JObject x; string fx;
            switch (path)
            {
                case "setPerson":
                    JObject p = new JObject();
                    foreach (string k in f.AllKeys) p[k] = f[k];
                    Convert.FromBase64String(f["photo"]);
                    Persons[f["id"]] = p;
                    Faces[f["id"]] = f["photo"];
                    return XjcRet(true, "");
                case "removePerson":
                    Faces.TryRemove(f["id"] ?? "", out fx);
                    return Persons.TryRemove(f["id"] ?? "", out x) ? XjcRet(true, "") : XjcRet(false, "no such person");
            }
            return XjcRet(false, "unknown path " + path);
        }

        private int recNo;

        private string Dh(string path, System.Collections.Specialized.NameValueCollection q, string body)
        {
            string id = q["UserID"] ?? q["condition.UserID"], found = "";
            JObject x; string fx; int n = 0;
            switch (path + "?" + q["action"])
            {
                case "cgi-bin/magicBox.cgi?getSerialNo":
                    return "sn=DH-" + Port + "\r\n";
                case "cgi-bin/recordFinder.cgi?find":
                    if (Persons.TryGetValue(id ?? "", out x))
                        foreach (var kv in x) found += "records[0]." + kv.Key + "=" + kv.Value + "\r\n";
                    n = found == "" ? 0 : 1;
                    return "totalCount=" + n + "\r\nfound=" + n + "\r\n" + found;
                case "cgi-bin/recordUpdater.cgi?remove":
                    foreach (var p in Persons)
                        if ((string)p.Value["RecNo"] == q["recno"])
                        {
                            Persons.TryRemove(p.Key, out x);
                            Faces.TryRemove(p.Key, out fx);
                            return "OK\r\n";
                        }
                    return "Error\r\nBad Request!\r\n";
                case "cgi-bin/recordUpdater.cgi?insert":
                    if (string.IsNullOrEmpty(id) || Persons.ContainsKey(id)) return "Error\r\nBad Request!\r\n";
                    JObject r = new JObject();
                    foreach (string k in q.AllKeys) if (k != "action" && k != "name") r[k] = q[k];
                    r["RecNo"] = Interlocked.Increment(ref recNo).ToString();
                    Persons[id] = r;
                    return "RecNo=" + r["RecNo"] + "\r\n";
                case "cgi-bin/FaceInfoManager.cgi?add":
                    JObject j = JObject.Parse(body);
                    id = (string)j["UserID"];
                    if (!Persons.ContainsKey(id ?? "")) return "Error\r\nBad Request!\r\n";
                    string pic = (string)j["Info"]["PhotoData"][0];
                    Convert.FromBase64String(pic);
                    Faces[id] = pic;
                    return "OK\r\n";
            }
            return "Error\r\nBad Request!\r\n";
        }

        private static string G5Ret(int code, string msg)
        {
            return JsonConvert.SerializeObject(new { code = code, msg = msg });
        }

        private string G5(string path, string token, string body)
        {
            JObject j = body == "" ? new JObject() : JObject.Parse(body);
            if (path == "api/login")
            {
                if ((string)j["username"] != "admin" || (string)j["password"] != Pass) return G5Ret(1, "password error");
                session = Guid.NewGuid().ToString("N");
                return JsonConvert.SerializeObject(new { code = 0, msg = "", data = new { jtoken = session } });
            }
            if (session == "" || token != session) return G5Ret(401, "token error");
            JObject x; string fx;
            switch (path)
            {
                case "api/persons/set":
                    foreach (JObject p in j["list"])
                    {
                        Convert.FromBase64String((string)p["f"]);
                        Faces[(string)p["i"]] = (string)p["f"];
                        p.Remove("f");
                        Persons[(string)p["i"]] = p;
                    }
                    return G5Ret(0, "");
                case "api/persons/delete":
                    foreach (JObject p in j["list"])
                    {
                        Faces.TryRemove((string)p["i"], out fx);
                        Persons.TryRemove((string)p["i"], out x);
                    }
                    return G5Ret(0, "");
                case "api/door/open":
                    Interlocked.Increment(ref DoorOpens);
                    return G5Ret(0, "");
            }
            return G5Ret(404, "unknown path " + path);
        }

        private static string CodeRet(bool ok, string msg, object data = null)
        {
            return JsonConvert.SerializeObject(new { code = ok ? 0 : 1, msg = msg, data = data });
        }

        private string Hq(string path, JObject j)
        {
            if ((string)j["devCode"] != Pass && path != "api/device/info") return CodeRet(false, "devCode error");
            string id = (string)j["id"];
            JObject x; string fx;
            switch (path)
            {
                case "api/device/info":
                    return CodeRet(true, "", int.Parse(Pass));
                case "api/person/add":
                case "api/person/update":
                    if (path == "api/person/add" && Persons.ContainsKey(id)) return CodeRet(false, "person exists");
                    if (path == "api/person/update" && !Persons.ContainsKey(id)) return CodeRet(false, "no such person");
                    Convert.FromBase64String((string)j["photo"]);
                    Persons[id] = j;
                    Faces[id] = (string)j["photo"];
                    return CodeRet(true, "");
                case "api/person/delete":
                    Faces.TryRemove(id, out fx);
                    return Persons.TryRemove(id, out x) ? CodeRet(true, "") : CodeRet(false, "no such person");
                case "api/door/open":
                    Interlocked.Increment(ref DoorOpens);
                    return CodeRet(true, "");
            }
            return CodeRet(false, "unknown path " + path);
        }

        private string Yzt(string path, JObject j)
        {
            if ((string)j["serial"] != Pass) return CodeRet(false, "serial error");
            JObject x; string fx; bool all = true;
            switch (path)
            {
                case "palm/online":
                    return CodeRet(true, "");
                case "palm/addUser":
                    if (((JArray)j["templates"]).Count == 0) return CodeRet(false, "no template");
                    Persons[(string)j["id"]] = j;
                    Faces[(string)j["id"]] = j["templates"].ToString(Formatting.None);
                    return CodeRet(true, "");
                case "palm/deleteUser":
                    foreach (JToken d in (JArray)j["ids"])
                    {
                        Faces.TryRemove((string)d, out fx);
                        all &= Persons.TryRemove((string)d, out x);
                    }
                    return all ? CodeRet(true, "") : CodeRet(false, "no such user");
                case "palm/deleteAll":
                    Persons.Clear();
                    Faces.Clear();
                    return CodeRet(true, "");
            }
            return CodeRet(false, "unknown path " + path);
        }

        public void Dispose()
        {
            try { listener.Stop(); listener.Close(); } catch (Exception) { }
        }
    }
}
