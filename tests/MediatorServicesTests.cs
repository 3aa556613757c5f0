// Needs the SQL Server stand-in on 127.0.0.1,14330 with the product's SQL/Build schema, as test.sh starts it.
using System;
using System.Collections;
using System.Threading;
using WebServer;
using Xunit;

namespace Tests
{
    /// <summary>Mediator's job, department and leave-request services (AcsSystem.APJob/APDept, AskRecess) over TJob/TDeptA/TKQEvect.</summary>
    public class MediatorServicesTests
    {
        static Mediator M()
        {
            Mediator m = Mediator.GetMediator();
            for (int i = 0; i < 300 && !m.Inited; i++)
                Thread.Sleep(100);                      // job/dept/askrecess are built on the Mediator thread
            Assert.True(m.Inited);
            return m;
        }

        static string Unique(string p) { return p + Guid.NewGuid().ToString("N").Substring(0, 6); }

        static Hashtable Find(string json, string field, string value)
        {
            Hashtable rs = (Hashtable)APExternal.Decode(json);
            foreach (Hashtable r in (ArrayList)rs["data"])
                if (APExternal.ToString(r[field], "") == value) return r;
            return null;
        }

        [Fact]
        public void JobSavedSearchedRenamedAndRemoved()
        {
            string name = Unique("job");
            string id = M().SaveJob(APExternal.Encode(new Hashtable { { "JobName", name } }));
            Assert.True(APExternal.ToInt(id, 0) > 0);

            Hashtable found = Find(M().SearchJobs(new APPage("", name, "", "", 0, 10)), "JobName", name);
            Assert.NotNull(found);
            Assert.Equal(id, APExternal.ToString(found["JobID"], ""));

            M().SaveJob(APExternal.Encode(new Hashtable { { "id", id }, { "JobName", name + "x" } }));
            Hashtable one = (Hashtable)APExternal.Decode(M().GetJob(id));
            Assert.Equal(name + "x", APExternal.ToString(one["JobName"], ""));

            Assert.Equal("1", M().RemoveJob(id));
            Assert.Null(Find(M().SearchJobs(new APPage("", name, "", "", 0, 10)), "JobName", name + "x"));
        }

        [Fact]
        public void DepartmentChainAddedFoundAndRemoved()
        {
            string top = Unique("top"), leaf = Unique("leaf");
            int leafID = M().AddDept(leaf, top, "", "");
            Assert.True(leafID > 0);
            Assert.Equal(leafID, M().AddDept(leaf, top, "", ""));      // found, not added twice
            Assert.Equal(leaf, M().GetDept1Name(leaf, top, "", ""));

            Hashtable row = null;
            foreach (Hashtable d in M().GetDept())
                if (APExternal.ToInt(d["DeptID"], 0) == leafID) row = d;
            Assert.NotNull(row);
            Assert.Equal(leaf, APExternal.ToString(row["DeptName1"], ""));
            Assert.Equal(top, APExternal.ToString(row["DeptName2"], ""));

            string saved = M().SaveDepartment(new ArrayList { new Hashtable { { "DeptName", leaf + "b" }, { "_state", "added" }, { "_level", 0 }, { "UpDeptID", -1 } } }, new ArrayList());
            Assert.True(APExternal.ToInt(saved, 0) > 0);
            M().SaveDepartment(new ArrayList(), leafID + "," + saved);
            Assert.DoesNotContain("\"" + leaf + "\"", M().GetDeptAll());
            Assert.DoesNotContain(leaf + "b", M().GetDeptAll());
        }

        [Fact]
        public void LeaveRequestSavedReviewedAndRemoved()
        {
            string name = Unique("emp");
            Hashtable emp = new Hashtable { { "EmpID", Guid.NewGuid().ToString() }, { "Code", name }, { "Name", name } };
            int employeeID = DBSys.ExecuteWithid("insert into TEmployee (EmpID,EmployeeCode,EmployeeName) values(@EmpID,@Code,@Name) select @@IDENTITY", emp);
            Assert.True(employeeID > 0);

            M().SaveAskRecess(APExternal.Encode(new Hashtable {
                { "EmployeeID", employeeID.ToString() }, { "FrmTime", "2026-03-02 09:00:00" }, { "ToTime", "2026-03-02 18:00:00" }, { "Source", "sick" } }));
            Hashtable rec = Find(M().SearchRecess(new APPage("1", name, "", "", 0, 10)), "EmployeeName", name);
            Assert.NotNull(rec);
            string id = APExternal.ToString(rec["id"], "");
            Assert.Equal("0", APExternal.ToString(rec["IsPass"], ""));

            M().ReviewRecess("1", id);
            Hashtable one = (Hashtable)((ArrayList)APExternal.Decode(M().SearchAskRecess(id)))[0];
            Assert.Equal("1", APExternal.ToString(one["IsPass"], ""));
            Assert.Equal("1", APExternal.ToString(one["UserID"], ""));

            M().ReviewRecessNG("1", id);
            one = (Hashtable)((ArrayList)APExternal.Decode(M().SearchAskRecess(id)))[0];
            Assert.Equal("2", APExternal.ToString(one["IsPass"], ""));

            M().UnReviewRecess("1", id);
            one = (Hashtable)((ArrayList)APExternal.Decode(M().SearchAskRecess(id)))[0];
            Assert.Equal("0", APExternal.ToString(one["IsPass"], ""));
            Assert.Null(Find(M().GetEvect(new APPage("1", name, "", "", 0, 10)), "EmployeeName", name));   // not a business trip

            M().RemoveAskRecess(id);
            Assert.Equal("", M().SearchAskRecess(id));      // no rows: APSystem.Encode gives "" for []
        }
    }
}
