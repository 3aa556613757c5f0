// 001 AcsBS controllers driven with fake HTTP contexts. Needs the SQL Server stand-in (test.sh starts it; seed user admin/123456 in TUser).
using System;
using System.Collections;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Web;
using System.Web.Mvc;
using System.Web.Routing;
using AcsBS;
using AcsBS.Controllers;
using Xunit;

namespace Tests
{
    public class AcsBSTests
    {
        /// <summary>
        /// Session kept in a Hashtable, so a key never set reads as null. Abandon empties it just
        /// like Clear, so a logged-out context keeps nothing.
        /// </summary>
        class FakeSession : HttpSessionStateBase
        {
            readonly Hashtable items = new Hashtable();
            public override object this[string name] { get { return items[name]; } set { items[name] = value; } }
            public override void Clear() { items.Clear(); }
            public override void Abandon() { items.Clear(); }
        }
        /// <summary>
        /// Form, QueryString and the indexer all read one collection, so a value set once is seen
        /// however the controller reads it. Keys stay across calls on the same context until they
        /// are overwritten or cleared.
        /// </summary>
        class FakeRequest : HttpRequestBase
        {
            public readonly NameValueCollection Values = new NameValueCollection();
            public override string this[string key] { get { return Values[key]; } }
            public override NameValueCollection Form { get { return Values; } }
            public override NameValueCollection QueryString { get { return Values; } }
            public override string HttpMethod { get { return "POST"; } }
        }
        /// <summary>
        /// Collects everything written so tests can assert on the reply text. Clear it between
        /// calls so an assertion sees only the latest reply.
        /// </summary>
        class FakeResponse : HttpResponseBase
        {
            public readonly StringBuilder Text = new StringBuilder();
            public override void Write(string s) { Text.Append(s); }
            public override void Write(object o) { Text.Append(o); }
            public override void Clear() { Text.Clear(); }
        }
        class FakeContext : HttpContextBase
        {
            public readonly FakeSession session = new FakeSession();
            public readonly FakeRequest request = new FakeRequest();
            public readonly FakeResponse response = new FakeResponse();
            public override HttpSessionStateBase Session { get { return session; } }
            public override HttpRequestBase Request { get { return request; } }
            public override HttpResponseBase Response { get { return response; } }
        }

        /// <summary>
        /// Binds the controller to the given context, or to a new one. Passing one context to
        /// several controllers carries the login session over to them.
        /// </summary>
        static FakeContext Attach(Controller c, FakeContext ctx = null)
        {
            ctx = ctx ?? new FakeContext();
            c.ControllerContext = new ControllerContext(ctx, new RouteData(), c);
            // no HttpContext.Current: on Mono creating one outside a host swaps in the web config system for the whole
            // process (ConfigurationManager then throws), and DaLogin takes REMOTE_ADDR as "" without it
            return ctx;
        }

        /// <summary>
        /// Logs in through HomeController.LoginPost with the seed user, so the session holds
        /// exactly what the real login writes.
        /// </summary>
        static FakeContext LoggedIn()
        {
            var home = new HomeController();
            var ctx = Attach(home);
            ctx.request.Values["UserCode"] = "admin";
            ctx.request.Values["Password"] = "123456";
            home.LoginPost();
            return ctx;
        }

        [Fact]
        public void LoginSetsSession()
        {
            var ctx = LoggedIn();
            // UserID must be stored as a non-empty string, not just be present.
            Assert.False(string.IsNullOrEmpty(ctx.session["UserID"] as string));
            Assert.Equal("1", ctx.session["WebPower"]);
            Assert.NotNull(ctx.session["UserName"]);
            Assert.NotNull(ctx.session["MapID"]);
        }

        [Fact]
        public void SaveJobThenGetJobs()
        {
            var ctx = LoggedIn();
            // The random suffix keeps reruns against the same database from matching rows left by
            // earlier runs.
            string name = "Job" + System.Guid.NewGuid().ToString("N").Substring(0, 8);
            var save = new JobController();
            Attach(save, ctx);
            ctx.request.Values["method"] = "SaveJob";
            ctx.request.Values["data"] = "[{\"JobName\":\"" + name + "\",\"_state\":\"added\"}]";
            save.AjaxJob();
            // Without this the GetJobs check would also see the SaveJob reply, which may already
            // contain the name.
            ctx.response.Text.Clear();
            var get = new JobController();
            Attach(get, ctx);
            ctx.request.Values["method"] = "GetJobs";
            get.AjaxJob();
            Assert.Contains(name, ctx.response.Text.ToString());
        }

        [Fact]
        public void AjaxWithoutSessionIsRefused()
        {
            var job = new JobController();
            var ctx = Attach(job);
            ctx.request.Values["method"] = "GetJobs";
            // The context has no session values, so the controller must answer with error -1.
            job.AjaxJob();
            // Spaces are removed so the check holds whether or not the JSON puts a space after the
            // colon.
            Assert.Contains("\"error\":-1", ctx.response.Text.ToString().Replace(" ", ""));
            // Calling MethodInvoke.MInvoke directly on this session-less controller must also
            // return false.
            Assert.False(MethodInvoke.MInvoke(job, "", "", "GetJobs", ctx.response, true));
        }

        [Fact]
        public void FaceDataApiAcceptsPush()
        {
            var api = new AcsFaceDataApiController();
            // The request is only handed to the controller, which reads its body from it; nothing
            // is sent to this URL.
            api.Request = new HttpRequestMessage(HttpMethod.Post, "http://127.0.0.1:9527/api/AcsFaceDataApi/upRecord")
            {
                Content = new StringContent("{\"deviceKey\":\"T1\",\"personId\":\"1\",\"time\":\"1700000000000\",\"type\":\"face_0\"}")
            };
            var reply = api.upRecord();
            Assert.Equal("succ", reply.Content.ReadAsStringAsync().Result);
        }

        [Fact]
        public void LedConfigSavedIsReadBack()
        {
            var ctx = LoggedIn();
            string name = "Led" + Guid.NewGuid().ToString("N").Substring(0, 8);
            var led = new LedConfigController();
            Attach(led, ctx);
            ctx.request.Values["method"] = "AddLedConfig";
            ctx.request.Values["data"] = "{\"actionType\":\"add\",\"OperationType\":0,\"Name\":\"" + name
                + "\",\"IP\":\"127.0.0.1\",\"Port\":5005,\"Width\":128,\"Height\":64,\"Scale\":1,\"Type\":2,\"Enable\":0}";
            led.Ajax();
            // AddLedConfig must answer exactly "1".
            Assert.Equal("1", ctx.response.Text.ToString());
            ctx.response.Text.Clear();
            ctx.request.Values["method"] = "QueryAllLedConfig";
            led.Ajax();
            // The name is unique, so Single picks the row just added and fails if it is missing or
            // appears twice.
            var row = ((ArrayList)AcsSystem.APJson.Decode(ctx.response.Text.ToString())).Cast<Hashtable>().Single(r => (string)r["Name"] == name);
            Assert.Equal("127.0.0.1", row["IP"]);
            // The decoded number's type is not fixed, so it is compared after Convert.ToInt32.
            Assert.Equal(128, Convert.ToInt32(row["Width"]));
            Assert.Equal(2, Convert.ToInt32(row["Type"]));
            ctx.response.Text.Clear();
            ctx.request.Values["method"] = "DeleteLedConfig";
            // The ID read back deletes the test row, so rows do not pile up across runs.
            ctx.request.Values["id"] = row["ID"].ToString();
            led.Ajax();
            Assert.Equal("1", ctx.response.Text.ToString());
        }

        /// <summary>
        /// Fields are name/value pairs: ("GetAction", "Action", "PX") sends method=GetAction and
        /// Action=PX. Request values are cleared first so keys from an earlier call do not leak in.
        /// </summary>
        static string Config(FakeContext ctx, string method, params string[] fields)
        {
            var cfg = new ConfigController();
            Attach(cfg, ctx);
            ctx.request.Values.Clear();
            ctx.request.Values["method"] = method;
            // i + 1 < Length drops an unpaired trailing name.
            for (int i = 0; i + 1 < fields.Length; i += 2)
                ctx.request.Values[fields[i]] = fields[i + 1];
            ctx.response.Text.Clear();
            cfg.AjaxConfig();
            return ctx.response.Text.ToString();
        }

        [Fact]
        public void PXConfigSavedIsReadBack()
        {
            var ctx = LoggedIn();
            // Next's upper bound is exclusive, so this gives 10..98, always two digits.
            string px = new Random().Next(10, 99).ToString();
            Config(ctx, "SetAction", "Action", "PX", "data", "{\"px\":\"" + px + "\"}");
            Assert.Equal(px, ((Hashtable)AcsSystem.APJson.Decode(Config(ctx, "GetAction", "Action", "PX")))["px"]);
        }

        [Fact]
        public void UploadModelSavedIsReadBack()
        {
            var ctx = LoggedIn();
            string user = "gw" + Guid.NewGuid().ToString("N").Substring(0, 8);
            Config(ctx, "SetUploadConfigModel", "FolderName", "Add", "ID", "0",
                "data", "{\"UserName\":\"" + user + "\",\"Address\":\"http://127.0.0.1:9/up\",\"Parameter\":[{\"Key\":\"CardNo\",\"Value\":\"CardNo\"}]}");
            var list = (ArrayList)((Hashtable)AcsSystem.APJson.Decode(Config(ctx, "GetUploadConfig")))["list"];
            string folder = list.Cast<Hashtable>().Single(h => (string)h["UserName"] == user)["FolderName"].ToString();
            // The finally block removes the created folder even when the assertion fails.
            try
            {
                var model = (Hashtable)AcsSystem.APJson.Decode(Config(ctx, "GetUploadConfigModel", "FolderName", folder));
                Assert.Equal("http://127.0.0.1:9/up", model["Address"]);
            }
            finally
            {
                Directory.Delete(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "UploadModel", folder), true);
            }
        }

        [Fact]
        public void MachineCodeIsAnswered()
        {
            // Checks only that the reply has no "error" key, not what the code is.
            Assert.DoesNotContain("\"error\"", Config(LoggedIn(), "GetMechineCode"));
        }

        [Fact]
        public void HolidayPageEditUpdatesInPlace()
        {
            var ctx = LoggedIn();
            // row is left open. Each save appends HolidayID, HolidayNote and _state, then closes
            // the object.
            string name = "Hol" + Guid.NewGuid().ToString("N").Substring(0, 8), row = "{\"HolidayName\":\"" + name
                + "\",\"FrmTime\":\"2026-01-01\",\"ToTime\":\"2026-01-02\",\"Group\":\"0\",\"ISEnableKQ\":\"1\",\"ISEnableAC\":\"0\",";
            var att = new AttendanceController();
            Attach(att, ctx);
            // Saves data, then reloads the whole list and keeps only this test's rows.
            Func<string, Hashtable[]> save = data =>
            {
                ctx.request.Values["method"] = "SaveHoliday";
                ctx.request.Values["data"] = data;
                att.AjaxAttendance();
                ctx.response.Text.Clear();
                ctx.request.Values["method"] = "GetHolidayList";
                att.AjaxAttendance();
                return ((ArrayList)AcsSystem.APJson.Decode(ctx.response.Text.ToString())).Cast<Hashtable>().Where(r => (string)r["HolidayName"] == name).ToArray();
            };
            // Single asserts the add created exactly one row and yields its new ID.
            var id = save("[" + row + "\"HolidayID\":\"\",\"HolidayNote\":\"\",\"_state\":\"add\"}]").Single()["HolidayID"];
            // Same ID with "edit". Assert.Single below proves the row was updated in place, not
            // added a second time.
            var edited = save("[" + row + "\"HolidayID\":\"" + id + "\",\"HolidayNote\":\"edited\",\"_state\":\"edit\"}]");
            Assert.Equal("edited", Assert.Single(edited)["HolidayNote"]);
        }

        [Fact]
        public void WeChatBindIsReadBack()
        {
            var ctx = LoggedIn();
            string emp = Guid.NewGuid().ToString(), open = "o+" + Guid.NewGuid().ToString("N").Substring(0, 8);
            // The bind below refers to this OpenID, so the WXUser row must exist first.
            WebServer.DBSys.Execute("insert into WXUser(OpenID,NickName) values(@OpenID,'t')", new Hashtable { { "OpenID", open } });
            var c = new EmployeeController();
            Attach(c, ctx);
            ctx.request.Values["method"] = "BindWeChatID";
            ctx.request.Values["emp"] = emp;
            ctx.request.Values["WechatEmp"] = "[{\"OpenID\":\"" + open + "\"}]";
            c.AjaxEmployee();
            Assert.Equal("1", ctx.response.Text.ToString());
            ctx.response.Text.Clear();
            ctx.request.Values["method"] = "GetBindEmp";
            ctx.request.Values["empid"] = emp;
            c.AjaxEmployee();
            Assert.Contains(open, ctx.response.Text.ToString());
        }
    }
}
