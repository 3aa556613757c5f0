/*
 * Drives the data layer against SQL Server: DataBaseTests uses a scratch table and stored
 * procedure created once in the static constructor, and SchemaSeedTests inserts rows into the
 * product schema, then reads them back through Mediator methods. Table, serial and code names
 * carry random hex suffixes so runs do not collide, and nothing created here is dropped. Some
 * checks depend on background work, so they poll with a timeout instead of asserting at once.
 */
using System;
using System.Collections;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using NorleVo;
using Xunit;

namespace Tests
{
    /// <summary>NorleVo's data layer on Mono's SqlClient against the SQL Server stand-in (started by test.sh on 127.0.0.1,14330).</summary>
    public class DataBaseTests
    {
        /// <summary>
        /// One TDataBase is shared by every test in the class.
        /// </summary>
        static readonly TDataBase db = new TDataBase();
        /// <summary>
        /// Eight hex characters of a new GUID, so each run gets its own table and procedure.
        /// </summary>
        static readonly string table = "TTest" + Guid.NewGuid().ToString("N").Substring(0, 8);

        static DataBaseTests()
        {
            db.Execute("create table " + table + " (ID int identity(1,1) primary key, Name nvarchar(50), Amount int, AddTime datetime default getdate())", null);
            db.Execute("create procedure " + table + "_Count @Min int as begin select count(*) as Num from " + table + " where Amount >= @Min end", null);
        }

        [Fact]
        public void InsertReturnsNewIdAndSelectGivesRowsWithColumnNamesAsWritten()
        {
            // The batch ends with select SCOPE_IDENTITY(), which ExecuteWithid returns as the new
            // ID; parameter keys are given here without an @ prefix.
            int id = db.ExecuteWithid("insert into " + table + "(Name, Amount) values(@Name, @Amount); select SCOPE_IDENTITY()",
                new Hashtable { { "Name", "门禁一号" }, { "Amount", 7 } });
            Assert.True(id > 0);

            // Here the key carries the @ prefix; the test relies on both forms working.
            ArrayList rows = db.Select("select ID, Name as EmpName, Amount from " + table + " where ID=@ID", new Hashtable { { "@ID", id } });
            Hashtable row = (Hashtable)Assert.Single(rows);
            // The alias EmpName, not the column Name, is the key in the returned row.
            Assert.Equal("门禁一号", row["EmpName"]);
            // Compared with an int, so Amount must come back boxed as int, not as long or decimal.
            Assert.Equal(7, row["Amount"]);
            Assert.Equal(id, row["ID"]);
        }

        [Fact]
        public void StoredProcedureAndBulkCopyAndSqlHelper()
        {
            DataTable dt = new DataTable();
            dt.Columns.Add("Name", typeof(string));
            dt.Columns.Add("Amount", typeof(int));
            dt.Rows.Add("a", 100);
            dt.Rows.Add("b", 200);
            // Only Name and Amount are supplied; ID and AddTime are left to the identity and the
            // column default.
            Assert.True(db.SqlBulkCopyByDatatable(table, dt));

            DataSet ds = db.RunProcedure(table + "_Count", new IDataParameter[] { new SqlParameter("@Min", 100) }, "t");
            // Only rows with Amount at least 100 count: a (100) and b (200). The other test's row
            // has Amount 7, so the result is 2 whichever test runs first.
            Assert.Equal(2, Convert.ToInt32(ds.Tables[0].Rows[0]["Num"]));

            // Amount over 150 leaves only b.
            DataTable byHelper = SQLHelper.QueryDataTable("select Name from " + table + " where Amount > @Amount order by Name", new Hashtable { { "Amount", 150 } });
            Assert.Equal("b", Assert.Single(byHelper.Rows.Cast<DataRow>())["Name"]);
        }

        [Fact]
        public void BadStatementIsLoggedAndGivesEmptyResult()
        {
            // A failing statement gives an empty list, not an exception.
            ArrayList rows = db.Select("select * from TNoSuchTable", null);
            Assert.Empty(rows);
            string path = AppDomain.CurrentDomain.BaseDirectory + "Log/SQLLog.txt";
            // Polls up to 50 × 100 ms, about 5 s, for the log line.
            for (int i = 0; i < 50 && !(File.Exists(path) && File.ReadAllText(path).Contains("TNoSuchTable")); i++)
                System.Threading.Thread.Sleep(100);   // SQLLog writes on the thread pool
            Assert.Contains("TNoSuchTable", File.ReadAllText(path));
        }
    }

    /// <summary>The schema and seed rows (SQL/Build) as the product's own code reads them: event names, access items, schedules, rules.</summary>
    public class SchemaSeedTests
    {
        /// <summary>
        /// Uses the same Mediator instance that MediatorServicesTests hands out.
        /// </summary>
        static WebServer.Mediator M() { return MediatorServicesTests.M(); }

        internal static int Id(string sql) { return Convert.ToInt32(WebServer.DBSys.QueryDataTable(sql + "; select @@IDENTITY").Rows[0][0]); }

        /// <summary>
        /// Same poll as ControllerTests, with a 10 s limit.
        /// </summary>
        static bool Wait(Func<bool> f) { return ControllerTests.Wait(f, 10000); }

        [Fact]
        public void AccessGroupTimeZonesReadBackAndUntickedOneIsRemoved()
        {
            // Serial is Z plus five hex characters; the control is inserted disabled.
            int ctl = Id("insert into TControl(Name, Serial, Type, Enable) values('tz-test', 'Z" + Guid.NewGuid().ToString("N").Substring(0, 5) + "', 0, 0)");
            int door = Id("insert into TDoor(ControlID, DoorName, DoorAddress) values(" + ctl + ", 'tz-door', 0)");
            int[] tz = new int[2];
            // Two time zones on the same door, with Item 0 and Item 1.
            for (int i = 0; i < 2; i++)
                tz[i] = Id("insert into TDoorTime(ControlID, DoorID, Deleted, Item, DoorTimeName) values(" + ctl + ", " + door + ", 0, " + i + ", 'tz" + i + "')");
            int acs = Id("insert into TACCESS(AccessName, UpAccessID) values('tz-group', -1)");
            // Builds the JSON array of ticked time zones, one object per chosen index with its id,
            // DoorID, Item and ControlID.
            Func<int[], string> sel = ids => WebServer.APExternal.Encode(new ArrayList(ids.Select(i => new Hashtable { ["id"] = tz[i], ["DoorID"] = door, ["Item"] = i, ["ControlID"] = ctl }).ToArray()));
            WebServer.APPage page = new WebServer.APPage("1", "", null, null, 0, 0);
            M().SaveAccessAllDoorTz(page, acs, sel(new[] { 0, 1 }), "");
            // GetAccessAllTzs returns the group's time-zone IDs joined by commas.
            Assert.Equal(tz[0] + "," + tz[1], M().GetAccessAllTzs("1", acs, ""));
            M().SaveAccessAllDoorTz(page, acs, sel(new[] { 0 }), "");
            // Saving with only index 0 ticked must remove the other zone, not keep it beside the
            // new list.
            Assert.Equal(tz[0].ToString(), M().GetAccessAllTzs("1", acs, ""));
        }

        /// <summary>
        /// Makes a time stand with a single field whose times sit on a fixed base date; only the
        /// first of the three Enable flags is on.
        /// </summary>
        static int Shift(string from, string to)
        {
            int ts = Id("insert into TKQTimeStand(TimeStandName) values('shift')");
            WebServer.DBSys.Execute("insert into TKQTimeField(TimeStandID, Item, FieldName, FrmTime1, ToTime1, Enable1, Enable2, Enable3) values(" + ts + ", 1, 'day', '1900-01-01 " + from + "', '1900-01-01 " + to + "', 1, 0, 0)", new Hashtable());
            return ts;
        }

        /// <summary>
        /// kqObject picks what the schedule covers; these tests use 0 with id 0 for everyone, 2
        /// with a department ID and 4 with an employee ID.
        /// </summary>
        static void Schedule(int kqObject, int id, int timeStand, string from, string to)
        {
            M().AddTimeSystem(WebServer.APExternal.Encode(new Hashtable { ["choiceType"] = kqObject, ["choiceID"] = id, ["FrmTime"] = from, ["ToTime"] = to,
                ["TimeStandID"] = timeStand, ["IndexFirst"] = 1, ["Only2"] = "false", ["_state"] = "added" }));
        }

        [Fact]
        public void DeptScheduleIsLabelledDeptAndCompanyScheduleAppliesToEveryone()
        {
            Schedule(2, 9001, Shift("09:00:00", "18:00:00"), "2024-03-01", "2024-03-31");
            Schedule(0, 0, Shift("13:00:00", "22:00:00"), "2024-03-01", "2024-03-31");
            // Queries one day for object 9001 in the given department and returns the first row's
            // RestSource.
            Func<int, string> rest = dept => (string)((Hashtable)((ArrayList)WebServer.APExternal.Decode(M().QueryObjectTimeSystem(WebServer.APExternal.Encode(new Hashtable {
                ["ID"] = 9001, ["JobID"] = 0, ["DeptID"] = dept, ["KQObject"] = 4, ["sTime"] = "2024-03-05", ["eTime"] = "2024-03-05" }))))[0])["RestSource"];
            // Both schedules cover the day. Department 9001 has its own, so the label is the
            // department one; 9002 has only the all-staff schedule.
            Assert.StartsWith("部门", rest(9001));
            Assert.StartsWith("全部", rest(9002));
        }

        [Fact]
        public void EmployeeWithSavedRuleGetsLateAndEarlyMinutesAndReportsAnswer()
        {
            string code = "K" + Guid.NewGuid().ToString("N").Substring(0, 6);
            // The random code is reused as EmployeeCode, CardNo and the rule's PoName, so each
            // lookup below finds only this employee.
            int emp = Id("insert into TEmployee(EmployeeCode, EmployeeName, CardNo, DeptID, JobID, EmpEnable, Deleted) values('" + code + "', 'kq', '" + code + "', 0, 0, 1, 0)");
            Schedule(4, emp, Shift("09:00:00", "18:00:00"), "2025-03-01", "2025-03-31");
            // Grace of 5 minutes for lateness (CD_MM) and 10 for leaving early (ZT_MM); the 99
            // values and the zero fields set below keep the other rules out of the result.
            Hashtable rule = new Hashtable { ["KQPoID"] = "", ["PoName"] = code, ["KQObject"] = 4, ["ID"] = emp, ["BeginDate"] = "2025-03-01", ["EndDate"] = "2025-03-31",
                ["CD_MM"] = 5, ["ZT_MM"] = 10, ["CDAsKG_MM"] = 99, ["BeforeAsJB"] = 99, ["AfterAsJB"] = 99, ["NotWTAsJB"] = 99, ["_state"] = "added" };
            foreach (string f in new[] { "JBCD_MM", "JRCD_MM", "EvCanCD", "JBZT_MM", "JRZT_MM", "EvCanZT", "ZTAsKG_MM" }) rule[f] = 0;
            M().SavePo(WebServer.APExternal.Encode(rule));
            Assert.Contains(code, M().QueryKQPoList(emp.ToString(), "4"));
            foreach (string t in new[] { "09:20:00", "17:30:00" })
                WebServer.DBSys.Execute("insert into TEvent(EventTime, EmployeeID, EventType) values('2025-03-10 " + t + "', " + emp + ", 11)", new Hashtable());
            Func<string, string, Hashtable> range = (from, to) => new Hashtable { ["FrmTime"] = from, ["ToTime"] = to, ["EmployeeCode"] = code, ["UserID"] = "1" };
            // The calculation finishes in the background, so the next line polls for the row.
            M().BulkCopyKQInfo(WebServer.APExternal.Encode(range("2025-03-10", "2025-03-10")));
            Assert.True(Wait(() => WebServer.DBSys.QueryDataTable("SELECT * FROM TKQInfo WHERE EmployeeID=" + emp).Rows.Count == 1));
            DataRow row = WebServer.DBSys.QueryDataTable("SELECT CD, ZT FROM TKQInfo WHERE EmployeeID=" + emp).Rows[0];
            // 15 and 20 are the 20 minutes after the 09:00 start less CD_MM 5, and the 30 minutes
            // before the 18:00 end less ZT_MM 10.
            Assert.Equal(new[] { 15, 20 }, new[] { Convert.ToInt32(row["CD"]), Convert.ToInt32(row["ZT"]) });

            string query = WebServer.APExternal.Encode(new ArrayList { range("2025-03-01", "2025-03-31") });
            Hashtable info = M().QueryKQInfo(query, code, new WebServer.APPage("1", "", null, null, 0, 10));
            // The first word of FieldName names where the schedule came from; the employee-level
            // one is expected, since the schedule used KQObject 4.
            Assert.Equal("个人", ((DataTable)info["data"]).Rows.Cast<DataRow>().Single()["FieldName"].ToString().Split(' ')[0]);
            Hashtable count = M().QueryKQInfoCount(query, code, new WebServer.APPage("1", "", null, null, 0, 10));
            // The month has only this one day of data, so the late total is again 15.
            Assert.Equal(15, Convert.ToInt32(((DataTable)count["data"]).Rows.Cast<DataRow>().Single()["CD"]));

            // the monthly summary's leave table (type 6) shows the leave minutes, not the business-trip ones
            WebServer.DBSys.Execute("update TKQInfo set QJ1=30, CC1=45 where EmployeeID=" + emp, new Hashtable());
            Hashtable leave = M().QueryKQInfoSummary(query, code, "6", "1").OfType<Hashtable>().Single();
            // Column 9 of row1 must show QJ1's 30, not CC1's 45.
            Assert.Equal("30", ((ArrayList)leave["row1"])[9]);
        }
    }
}
