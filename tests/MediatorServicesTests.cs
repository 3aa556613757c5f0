// Needs the SQL Server stand-in on 127.0.0.1,14330 with the product's SQL/Build schema, as test.sh starts it
// (and the ProjectData/EmpPhoto folder test.sh makes beside tests.dll, as start.sh does in the site).
using System;
using System.Collections;
using System.Data;
using System.IO;
using System.Linq;
using System.Threading;
using WebServer;
using Xunit;

namespace Tests
{
    /// <summary>Mediator's job, department, leave-request (AcsSystem.APJob/APDept, AskRecess) and employee services over TJob/TDeptA/TKQEvect/TEmployee.</summary>
    public class MediatorServicesTests
    {
        /// <summary>
        /// Returns the single Mediator once its Inited flag is set. It polls every 100 ms up to 300
        /// times (about 30 seconds) and fails the test if the flag never comes on, so no service is
        /// called before the Mediator thread has built it.
        /// </summary>
        internal static Mediator M()
        {
            Mediator m = Mediator.GetMediator();
            for (int i = 0; i < 300 && !m.Inited; i++)
                Thread.Sleep(100);                      // job/dept/askrecess are built on the Mediator thread
            Assert.True(m.Inited);
            return m;
        }

        /// <summary>
        /// Appends the first six hex digits of a new GUID (format "N" has no dashes), so
        /// Unique("job") gives "job" plus six hex characters and names don't clash with rows left
        /// by earlier runs.
        /// </summary>
        static string Unique(string p) { return p + Guid.NewGuid().ToString("N").Substring(0, 6); }

        /// <summary>
        /// Decodes a paged answer whose "data" member is a list of rows and returns the first row
        /// whose field, read as a string with "" for a missing value, equals the given value. It
        /// returns null when no row matches, which the tests use to prove a row is gone.
        /// </summary>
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
            // With no "id" in the JSON, SaveJob inserts a row and answers its JobID as a string,
            // so a positive number proves the insert.
            string id = M().SaveJob(APExternal.Encode(new Hashtable { { "JobName", name } }));
            Assert.True(APExternal.ToInt(id, 0) > 0);

            // The job name goes in the second APPage argument, with 0 and 10 as the last two. The
            // matching row must carry the same JobID that the save returned.
            Hashtable found = Find(M().SearchJobs(new APPage("", name, "", "", 0, 10)), "JobName", name);
            Assert.NotNull(found);
            Assert.Equal(id, APExternal.ToString(found["JobID"], ""));

            // Passing the returned id under "id" makes SaveJob update that job instead of adding a
            // second one, as GetJob then shows.
            M().SaveJob(APExternal.Encode(new Hashtable { { "id", id }, { "JobName", name + "x" } }));
            Hashtable one = (Hashtable)APExternal.Decode(M().GetJob(id));
            Assert.Equal(name + "x", APExternal.ToString(one["JobName"], ""));

            // RemoveJob answers "1". The renamed job must then be absent from a search by its old
            // name prefix.
            Assert.Equal("1", M().RemoveJob(id));
            Assert.Null(Find(M().SearchJobs(new APPage("", name, "", "", 0, 10)), "JobName", name + "x"));
        }

        [Fact]
        public void DepartmentChainAddedFoundAndRemoved()
        {
            string top = Unique("top"), leaf = Unique("leaf");
            // The department is given by its own name first and its parent's name second; the call
            // answers a positive DeptID.
            int leafID = M().AddDept(leaf, top, "", "");
            Assert.True(leafID > 0);
            Assert.Equal(leafID, M().AddDept(leaf, top, "", ""));      // found, not added twice
            // GetDept1Name gives back the leaf's name for the same chain of names.
            Assert.Equal(leaf, M().GetDept1Name(leaf, top, "", ""));

            Hashtable row = null;
            // In each row of GetDept, DeptName1 is the department itself and DeptName2 is its
            // parent, as the asserts below check.
            foreach (Hashtable d in M().GetDept())
                if (APExternal.ToInt(d["DeptID"], 0) == leafID) row = d;
            Assert.NotNull(row);
            Assert.Equal(leaf, APExternal.ToString(row["DeptName1"], ""));
            Assert.Equal(top, APExternal.ToString(row["DeptName2"], ""));

            // One "added" row at level 0 with UpDeptID -1 and an empty removal argument;
            // SaveDepartment answers the new DeptID as a string.
            string saved = M().SaveDepartment(new ArrayList { new Hashtable { { "DeptName", leaf + "b" }, { "_state", "added" }, { "_level", 0 }, { "UpDeptID", -1 } } }, new ArrayList());
            Assert.True(APExternal.ToInt(saved, 0) > 0);
            // Nothing to add this time, and the second argument is a comma-separated ID list such
            // as "12,13", which removes both departments in one call.
            M().SaveDepartment(new ArrayList(), leafID + "," + saved);
            // The quotes stop the leaf name from matching inside the "b" name, which begins with
            // the same text.
            Assert.DoesNotContain("\"" + leaf + "\"", M().GetDeptAll());
            Assert.DoesNotContain(leaf + "b", M().GetDeptAll());
        }

        [Fact]
        public void LeaveRequestSavedReviewedAndRemoved()
        {
            string name = Unique("emp");
            // A fresh EmpID GUID, and the unique name used as both code and name, so the leave
            // search below can find exactly this person.
            Hashtable emp = new Hashtable { { "EmpID", Guid.NewGuid().ToString() }, { "Code", name }, { "Name", name } };
            // The insert is followed by select @@IDENTITY, so ExecuteWithid returns the new
            // EmployeeID.
            int employeeID = DBSys.ExecuteWithid("insert into TEmployee (EmpID,EmployeeCode,EmployeeName) values(@EmpID,@Code,@Name) select @@IDENTITY", emp);
            Assert.True(employeeID > 0);

            // A one-day leave with times passed as strings and Source "sick"; SaveAskRecess reads
            // the EmployeeID from the JSON.
            M().SaveAskRecess(APExternal.Encode(new Hashtable {
                { "EmployeeID", employeeID.ToString() }, { "FrmTime", "2026-03-02 09:00:00" }, { "ToTime", "2026-03-02 18:00:00" }, { "Source", "sick" } }));
            // The new request is found by employee name and starts with IsPass "0".
            Hashtable rec = Find(M().SearchRecess(new APPage("1", name, "", "", 0, 10)), "EmployeeName", name);
            Assert.NotNull(rec);
            string id = APExternal.ToString(rec["id"], "");
            Assert.Equal("0", APExternal.ToString(rec["IsPass"], ""));

            // Reviewing as user "1" sets IsPass to "1" and stores that user in UserID.
            // ReviewRecessNG then sets "2", and UnReviewRecess returns it to "0".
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
        /// <summary>An employee as the EditEmp page saves it (SaveEmps, one added row, no end date); returns its TEmployee row.</summary>
        internal static DataRow SaveEmp(string name, string card, string enable = "1", string access = "-1")
        {
            // Callers vary only the name, card, enable flag and ACCESSID. Both IDs are empty and
            // _state is "added", so SaveEmps creates a row, and the row is then read back by its
            // code.
            M().SaveEmps(new ArrayList { new Hashtable { { "EmployeeID", "" }, { "EmpID", "" }, { "EmployeeCode", name }, { "EmployeeName", name },
                { "CardNo", card }, { "Sex", "false" }, { "ACCESSID", access }, { "accids", "-1" }, { "RegDate", "" }, { "EndDate", "" },
                { "EmpEnable", enable }, { "isVisitor", "0" }, { "_state", "added" } } }, "");
            // Deleted=0 skips soft-deleted rows, so exactly one live row must hold the unique
            // code.
            DataTable dt = DBSys.QueryDataTable("select * from TEmployee where Deleted=0 and EmployeeCode=@Code", new Hashtable { { "Code", name } });
            Assert.Equal(1, dt.Rows.Count);
            return dt.Rows[0];
        }

        /// <summary>The SelectAcs page saves two access groups for two people, the first of whom already has one of them: both get both.</summary>
        [Fact]
        public void TwoGroupsSavedForTwoPeopleReachBoth()
        {
            // a and b are the IDs of two newly inserted TACCESS groups. The first person is saved
            // already holding a, and each card number gets its own two-digit prefix plus six
            // random digits so the tests' cards stay apart.
            int a = SchemaSeedTests.Id("insert into TACCESS(AccessName) values('" + Unique("ga") + "')"), b = SchemaSeedTests.Id("insert into TACCESS(AccessName) values('" + Unique("gb") + "')");
            string first = SaveEmp(Unique("acs"), "76" + new Random().Next(100000, 999999), "1", a.ToString())["EmployeeID"].ToString();
            string second = SaveEmp(Unique("acs"), "77" + new Random().Next(100000, 999999))["EmployeeID"].ToString();
            // Both groups go to both people with isCover "1", so the first person must end up with
            // a and b once each, not with a twice.
            M().SaveEmpAcs(APExternal.Encode(new Hashtable { ["empIDList"] = new ArrayList { new Hashtable { ["id"] = first }, new Hashtable { ["id"] = second } },
                ["arrAcsID"] = a + "," + b, ["isCover"] = "1" }));
            foreach (string id in new[] { first, second })
                Assert.Equal(new[] { a, b }, DBSys.QueryDataTable("select AccessNID from TEmpAccess where EmployeeID=" + id + " order by AccessNID").Rows.Cast<DataRow>().Select(r => Convert.ToInt32(r[0])));
        }

        [Fact]
        public void EmployeeSearchByNameFindsOnlyThatPerson()
        {
            string name = Unique("emp");
            SaveEmp(name, "71" + new Random().Next(100000, 999999));
            // A second, unrelated person shows that the name filter leaves others out, so
            // Assert.Single can hold.
            SaveEmp(Unique("other"), "72" + new Random().Next(100000, 999999));
            // The four empty strings after the page are further filters; the last one is the code
            // list used in CodeListSearchFindsCodeWithQuote.
            Hashtable rs = (Hashtable)APExternal.Decode(M().SearchEmps(new APPage("1", name, "", "", 0, 100), "", "", "", ""));
            ArrayList rows = (ArrayList)rs["data"];
            Assert.Single(rows);
            Assert.Equal(name, APExternal.ToString(((Hashtable)rows[0])["EmployeeName"], ""));
        }

        [Fact]
        public void RemovedEmployeeIsCleanedAndItsReusedRowIsCached()
        {
            MapCountHandble.LoadData();                                 // as Application_Start does
            // The person is saved disabled and then given one access row and a photo file, so
            // removal has something to clean in each place.
            DataRow gone = SaveEmp(Unique("gone"), "73" + new Random().Next(100000, 999999), "0");
            string goneID = gone["EmployeeID"].ToString();
            DBSys.Execute("insert into TEmpAccess(EmployeeID,AccessNID,Type) values(" + goneID + ",1,0)");
            // The photo sits in BaseDirectory/ProjectData/EmpPhoto under a name starting with the
            // EmployeeID; one byte is enough because only its existence is checked.
            string pic = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ProjectData", "EmpPhoto", goneID + "gone.jpg");
            File.WriteAllBytes(pic, new byte[] { 1 });
            DBSys.Execute("update TEmployee set PhotoName='" + goneID + "gone.jpg' where EmployeeID=" + goneID);
            M().RemoveEmp(goneID);
            Assert.False(File.Exists(pic));                            // its photo goes with it
            Assert.Equal(0, DBSys.QueryDataTable("select * from TEmpAccess where EmployeeID=" + goneID).Rows.Count);   // after the count labels

            string name = Unique("new");
            DataRow reused = SaveEmp(name, "74" + new Random().Next(100000, 999999));   // takes a deleted row (UpdateEmpWithPhoto)
            // The new person must be readable from the in-memory VEmployee cache under the reused
            // EmployeeID with the new name; a null row reads as "" and fails.
            Hashtable cached = MemoryTBHandle.VEmployee.GetEmpDataEmployeeID(reused["EmployeeID"].ToString());
            Assert.Equal(name, APExternal.ToString(cached?["EmployeeName"], ""));
        }

        [Fact]
        public void EmployeePhotoSavedUnderProjectData()
        {
            DataRow emp = SaveEmp(Unique("pic"), "75" + new Random().Next(100000, 999999));
            string png;
            // An 8×8 bitmap saved as PNG and wrapped in a data URL with a base64 body is the input
            // SaveEmployeePhoto is given, keyed by EmpID.
            using (var b = new System.Drawing.Bitmap(8, 8))
            using (var ms = new MemoryStream())
            {
                b.Save(ms, System.Drawing.Imaging.ImageFormat.Png);
                png = "data:image/png;base64," + Convert.ToBase64String(ms.ToArray());
            }
            M().SaveEmployeePhoto(png, emp["EmpID"].ToString(), "");
            // PhotoName must be set to a non-empty file name, and that file must exist in the same
            // EmpPhoto folder.
            string photo = DBSys.QueryDataTable("select PhotoName from TEmployee where EmployeeID=" + emp["EmployeeID"]).Rows[0][0].ToString();
            Assert.NotEqual("", photo);
            Assert.True(File.Exists(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ProjectData", "EmpPhoto", photo)));
        }

        /// <summary>The Employee page's search by a list of codes (patchEmpCode) finds a person whose code holds a quote.</summary>
        [Fact]
        public void CodeListSearchFindsCodeWithQuote()
        {
            // The code holds a single quote, such as o'n followed by six hex digits, so the
            // code-list search has to keep it as part of the value.
            string code = Unique("o'n");
            SaveEmp(code, "78" + new Random().Next(100000, 999999));
            // The name filter is empty and the code list is a JSON array of one code in the last
            // argument, so the first row returned must be that person.
            Hashtable rs = (Hashtable)APExternal.Decode(M().SearchEmps(new APPage("1", "", "", "", 0, 100), "", "", "", APExternal.Encode(new ArrayList { code })));
            Assert.Equal(code, APExternal.ToString(((Hashtable)((ArrayList)rs["data"])[0])["EmployeeCode"], ""));
        }

        /// <summary>A person added from an ID card read gets no PIN (a shared one would open PIN readers for anyone).</summary>
        [Fact]
        public void PersonAddedFromIdCardHasNoPin()
        {
            // Fourteen fixed digits plus four random ones give an 18-character number that differs
            // between runs and is used to find the row afterwards.
            string idNo = "11010119900307" + new Random().Next(1000, 9999);
            // The card is valid from today for five years; the other arguments are left empty, 0
            // or null.
            M().AddChinaCard(DateTime.Now, 0, Unique("id"), "1", "", new DateTime(1990, 3, 7), "", idNo, "", DateTime.Today, DateTime.Today.AddYears(5), null);
            // DBNull.ToString() is "", so both a NULL pin and an empty one pass.
            Assert.Equal("", DBSys.QueryDataTable("select pin from TEmployee where PersonCode=@p", new Hashtable { { "p", idNo } }).Rows[0][0].ToString());
        }

        /// <summary>The data interface (AcsDataApi GetData) answers a query that lacks its required fields with the reason, not an empty success.</summary>
        [Fact]
        public void InterfaceQueryWithoutItsFieldsGivesTheReason()
        {
            string key = Unique("key");
            // The key is stored and the key list reloaded, otherwise GetData would not know it.
            DBSys.Execute("insert into InterfaceConfig(Name,Ikey) values('test',@k)", new Hashtable { { "k", key } });
            UploadEvent.InterfaceDataHandle.LoadSetKeyList();
            // Each type is sent with only Key and Type, leaving out the fields it needs.
            foreach (string type in new[] { "Event", "QueryDoorEventLast", "GetSnapImgBase64" })
            {
                Hashtable r = (Hashtable)APExternal.Decode(UploadEvent.InterfaceDataHandle.GetData("{\"Key\":\"" + key + "\",\"Type\":\"" + type + "\"}"));
                // Each answer's Message must hold the same fixed reason text instead of an empty
                // success.
                Assert.Equal("提供的参数不全", r["Message"]);
            }
        }

        [Fact]
        public void UpdatePeopleImportSavesThem()
        {
            string code = Unique("imp");
            // M() is called only to wait for the Mediator before the static import runs.
            M();
            // No RegDate is given, so a non-null RegDate afterwards shows that the import fills it
            // in.
            BLLEmployee.ImportEmployee(new ArrayList { new Hashtable { { "EmployeeCode", code }, { "EmployeeName", code }, { "CardNo", "76" + new Random().Next(100000, 999999) } } });
            DataTable dt = DBSys.QueryDataTable("select RegDate from TEmployee where Deleted=0 and EmployeeCode='" + code + "'");
            Assert.Equal(1, dt.Rows.Count);
            Assert.NotEqual(DBNull.Value, dt.Rows[0][0]);
        }

        /// <summary>The ImportEmp2 import puts two people in same-named sub-departments of two departments each under his own.</summary>
        [Fact]
        public void ImportPutsSameNamedSubDepartmentsUnderTheirOwnParents()
        {
            string a = Unique("impA"), b = Unique("impB"), sub = Unique("sub");
            M();
            // Both people share the same sub-department name under different parents named after
            // their own codes; the import is called with two extra 0 arguments.
            BLLEmployee.ImportEmployee(new ArrayList {
                new Hashtable { { "EmployeeCode", a }, { "EmployeeName", a }, { "CardNo", "74" + new Random().Next(100000, 999999) }, { "DeptName1", a }, { "DeptName2", sub } },
                new Hashtable { { "EmployeeCode", b }, { "EmployeeName", b }, { "CardNo", "75" + new Random().Next(100000, 999999) }, { "DeptName1", b }, { "DeptName2", sub } } }, 0, 0);
            // Each person's department is joined to its parent, and the parent's name must equal
            // that person's code, so neither shares the other's sub-department.
            foreach (string code in new[] { a, b })
                Assert.Equal(code, DBSys.QueryDataTable("select up.DeptName from TEmployee e join TDeptA d on d.DeptID=e.DeptID join TDeptA up on up.DeptID=d.UpDeptID where e.EmployeeCode=@Code",
                    new Hashtable { { "Code", code } }).Rows[0][0].ToString());
        }

        /// <summary>Mediator.UpdateEmpCard(id, card, code) saves a code with letters.</summary>
        [Fact]
        public void CardAndCodeUpdateSavesALetterCode()
        {
            // The new code starts with the letter A followed by hex characters, while the card is
            // a fixed number.
            string id = SaveEmp(Unique("upd"), "79" + new Random().Next(100000, 999999))["EmployeeID"].ToString(), code = Unique("A");
            M().UpdateEmpCard(id, "3300199", code);
            Assert.Equal(code, DBSys.QueryDataTable("select EmployeeCode from TEmployee where EmployeeID=" + id).Rows[0][0].ToString());
        }
    }
}
