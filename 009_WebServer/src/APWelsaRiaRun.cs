using System;
using System.Collections;
using System.IO;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using AcsSystem;

namespace WebServer
{
    /// <summary>
    /// 信息屏(MBInfo)网关:把人数标签的值按配置的编码发送到网关地址 gd。
    /// CfList 为条目子记录(TMapCountTemp: Field=标签id, Name=网关编码)。
    /// 发送: HTTP POST gd (user, pwd, data="编码1=值1;编码2=值2")。
    /// </summary>
    public class APWelsaRiaRun
    {
        private bool Enable;
        private string Gd;
        private string User;
        private string Pwd;
        private string lastResult = "";
        private readonly ArrayList values = new ArrayList();
        private readonly object _lock = new object();

        /// <summary>
        /// 标签与网关编码的对应
        /// </summary>
        public ArrayList CfList;

        public APWelsaRiaRun(bool enable, string gd, string user, string pwd, ArrayList cfList)
        {
            SetInfo(enable, gd, user, pwd);
            CfList = cfList ?? new ArrayList();
        }

        public void SetInfo(bool enable, string gd, string user, string pwd)
        {
            Enable = enable;
            Gd = gd ?? "";
            User = user ?? "";
            Pwd = pwd ?? "";
        }

        public void Clear()
        {
            lock (_lock) values.Clear();
        }

        /// <summary>
        /// 加入一个标签值
        /// </summary>
        public void Add(string id, string value, string name)
        {
            Hashtable ht = new Hashtable();
            ht["id"] = id;
            ht["value"] = value;
            ht["name"] = name;
            lock (_lock) values.Add(ht);
        }

        /// <summary>
        /// 组成发送内容: 只发 CfList 里配置了编码的标签
        /// </summary>
        public string BuildData()
        {
            StringBuilder sb = new StringBuilder();
            lock (_lock)
            {
                // Each value takes the Name of the first CfList entry whose Field equals its id.
                // Values with no match, or an empty Name, are left out. Example: values (3,"12")
                // and (5,"7") with only 3→"A1" configured give "A1=12".
                foreach (Hashtable v in values)
                {
                    string code = "";
                    // A null CfList gives an empty data string, so Start reports "no data".
                    foreach (object o in CfList ?? new ArrayList())
                    {
                        Hashtable cf = o as Hashtable;
                        if (cf != null && APExternal.ToString(cf["Field"], "") == APExternal.ToString(v["id"], ""))
                        {
                            code = APExternal.ToString(cf["Name"], "");
                            break;
                        }
                    }
                    if (code == "") continue;
                    if (sb.Length > 0) sb.Append(';');
                    sb.Append(code).Append('=').Append(APExternal.ToString(v["value"], ""));
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// 立即发送, result 为结果说明
        /// </summary>
        public bool Start(ref string result)
        {
            string data = BuildData();
            bool ok = false;
            // The checks run in this order and the first one that applies becomes the result. In
            // these cases no request is made and false is returned.
            if (!Enable)
                result = "disabled";
            else if (!Gd.StartsWith("http://") && !Gd.StartsWith("https://"))
                result = "gateway not set";
            else if (data == "")
                result = "no data";
            else
            {
                try
                {
                    // Every field is percent-escaped, so the ';' and '=' inside data stay part of
                    // the data value.
                    string body = "user=" + Uri.EscapeDataString(User) + "&pwd=" + Uri.EscapeDataString(Pwd) + "&data=" + Uri.EscapeDataString(data);
                    HttpWebRequest req = (HttpWebRequest)WebRequest.Create(Gd);
                    req.Method = "POST";
                    req.Timeout = 10000;
                    req.ContentType = "application/x-www-form-urlencoded";
                    byte[] b = Encoding.UTF8.GetBytes(body);
                    using (Stream s = req.GetRequestStream())
                        s.Write(b, 0, b.Length);
                    using (WebResponse res = req.GetResponse())
                    using (StreamReader sr = new StreamReader(res.GetResponseStream(), Encoding.UTF8))
                        result = sr.ReadToEnd();
                    // ok is set only after the whole response body has been read. Any exception
                    // leaves ok false and puts the exception message in result.
                    ok = true;
                }
                catch (Exception ex)
                {
                    result = ex.Message;
                }
            }
            // This is recorded for every call, skipped ones included, prefixed with local time.
            lastResult = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + result;
            return ok;
        }

        /// <summary>
        /// 后台发送
        /// </summary>
        public void Send()
        {
            // The return value and result are discarded here. Only LastResult shows what happened.
            Task.Run(() =>
            {
                string result = "";
                Start(ref result);
            });
        }

        public string LastResult()
        {
            return lastResult;
        }
    }
}
