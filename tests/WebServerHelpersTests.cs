// Needs the SQL Server stand-in (connection string "SQL"), as test.sh starts it.
using System.Collections;
using System.Data;
using System.Data.SqlClient;
using WebServer;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Each test restores what it changes: inserted employees are deleted and the static CardFormat
    /// is put back, since other tests share both.
    /// </summary>
    public class WebServerHelpersTests
    {
        /// <summary>
        /// DBSys over NorleVo.TDataBase: Execute/Select take @-parameters from a Hashtable (key with or without "@"),
        /// Query takes null, a Hashtable or SqlParameter[].
        /// </summary>
        [Fact]
        public void DBSys_SelectAndQuery_WithParameters()
        {
            // An "H" plus eight random hex characters keeps EmpID unique per run; the finally
            // block deletes by it.
            string empId = "H" + System.Guid.NewGuid().ToString("N").Substring(0, 8);
            Hashtable args = new Hashtable();
            args["EmpID"] = empId;
            // One key carries "@" and the others don't, so both key forms are checked in a single
            // statement.
            args["@EmployeeCode"] = "C-" + empId;
            args["EmployeeName"] = "Helper Test";
            Assert.True(DBSys.Execute("insert into TEmployee(EmpID,EmployeeCode,EmployeeName,CardNo,Deleted,EmpEnable) values(@EmpID,@EmployeeCode,@EmployeeName,'12345678',0,1)", args));
            try
            {
                ArrayList rows = DBSys.Select("select EmpID,EmployeeName from TEmployee where EmpID=@EmpID and EmployeeCode=@EmployeeCode", args);
                Assert.Single(rows);
                Assert.Equal("Helper Test", APExternal.ToString(((Hashtable)rows[0])["EmployeeName"], ""));
                // A filter that matches nothing gives an empty ArrayList, not null.
                Assert.Empty(DBSys.Select("select EmpID from TEmployee where EmpID=@EmpID", new Hashtable { { "EmpID", "no-such-emp" } }));

                DataSet byHash = DBSys.Query("select EmployeeName from TEmployee where EmpID=@EmpID", args);
                Assert.Equal("Helper Test", byHash.Tables[0].Rows[0][0].ToString());
                DataSet byParams = DBSys.Query("select EmployeeName from TEmployee where EmpID=@EmpID", new[] { new SqlParameter("@EmpID", empId) });
                Assert.Equal("Helper Test", byParams.Tables[0].Rows[0][0].ToString());
                // count(*) always yields one row, so this checks only that null parameters are
                // accepted.
                Assert.True(DBSys.Query("select count(*) from TEmployee", null).Tables[0].Rows.Count == 1);
            }
            finally
            {
                DBSys.Execute("delete from TEmployee where EmpID=@EmpID", args);
            }
        }

        /// <summary>
        /// Card numbers are stored as decimal; CardNoFormat "1" shows 8 hex digits (WG34), "2" 8 decimal digits
        /// (3 facility + 5 number), "3" Wiegand 26 "facility,number"; GetWG34CardNo turns any shown form back.
        /// </summary>
        [Fact]
        public void DBSys_WG34Card_AndCardNoFormat()
        {
            // CardFormat is static and shared, so it is saved here and restored in finally.
            string old = DBSys.CardFormat;
            try
            {
                DBSys.SetCardFormat("{\"CardNoFormat\":1}");
                Assert.Equal("1", DBSys.CardFormat);
                // 12345678 is 0xBC614E, padded to eight hex digits.
                Assert.Equal("00BC614E", DBSys.Card2ShowStr("12345678"));
                Assert.Equal("12345678", DBSys.GetWG34CardNo("00BC614E"));
                Assert.Equal("12345678", DBSys.GetWG34CardNo("00bc614e"));
                // Wiegand 26 form: 188 × 65536 + 24910 = 12320768 + 24910 = 12345678.
                Assert.Equal("12345678", DBSys.GetWG34CardNo("188,24910"));
                // The largest 32-bit value in decimal comes back unchanged.
                Assert.Equal("4294967295", DBSys.GetWG34CardNo("4294967295"));
                Assert.Equal("", DBSys.GetWG34CardNo("张三"));
                Assert.Equal("", DBSys.GetWG34CardNo(""));

                ArrayList list = new ArrayList { new Hashtable { { "CardNo", "12345678" } }, new Hashtable { { "CardNo", "" } } };
                // Rows are changed in place; an empty CardNo stays empty.
                DBSys.CardFormatArrayList(list, "CardNo");
                Assert.Equal("00BC614E", ((Hashtable)list[0])["CardNo"]);
                Assert.Equal("", ((Hashtable)list[1])["CardNo"]);

                DBSys.CardFormat = "2";
                // Facility 188 followed by the five-digit number 24910.
                Assert.Equal("18824910", DBSys.Card2ShowStr("12345678"));
                Assert.Equal("12345678", DBSys.GetWG34CardNo("18824910"));
                DBSys.CardFormat = "3";
                Assert.Equal("188,24910", DBSys.Card2ShowStr("12345678"));

                // Format "0" leaves the stored decimal as it is, and a DataTable is taken as well
                // as an ArrayList.
                DBSys.CardFormat = "0";
                DataTable dt = new DataTable();
                dt.Columns.Add("CardNo", typeof(string));
                dt.Rows.Add("12345678");
                DBSys.CardFormatArrayList(dt, "CardNo");
                Assert.Equal("12345678", dt.Rows[0][0]);
                Assert.Contains("CardNo like '%00BC614E%'", DBSys.GetCardQuery("00BC614E"));
                // A "HexCard" sort is mapped to the CardNo column.
                Assert.Equal("CardNo", DBSys.GetCardOrder("HexCard"));
            }
            finally
            {
                DBSys.CardFormat = old;
            }
        }

        /// <summary>
        /// APPage from request values (index from 0) pages rows with DBUtil.GetSelectRs: {"total": all rows, "data": one page}.
        /// </summary>
        [Fact]
        public void APPage_PagingWithGetSelectRs()
        {
            ArrayList rows = new ArrayList();
            DataTable dt = new DataTable();
            dt.Columns.Add("id", typeof(int));
            for (int i = 0; i < 25; i++)
            {
                rows.Add(new Hashtable { { "id", i } });
                dt.Rows.Add(i);
            }
            APPage page = new APPage("1", "key", "Name", "desc", "1", "10", null, null, null, null);
            Assert.Equal(1, page.Index);
            Assert.Equal(10, page.Size);
            Assert.Equal("key", page.Key);

            Hashtable rs = DBUtil.GetSelectRs(rows, page);
            Assert.Equal(25, rs["total"]);
            ArrayList data = (ArrayList)rs["data"];
            Assert.Equal(10, data.Count);
            // Index is zero-based: page 1 of size 10 holds rows 10–19.
            Assert.Equal(10, ((Hashtable)data[0])["id"]);

            page.Index = 2;
            // Page 2 holds the last 5 rows, 20–24; given a DataTable, the page comes back as a
            // DataTable.
            DataTable last = (DataTable)DBUtil.GetSelectRs(dt, page)["data"];
            Assert.Equal(5, last.Rows.Count);
            Assert.Equal(20, last.Rows[0]["id"]);

            // Size 0 returns every row.
            page.Size = 0;
            Assert.Equal(25, ((ArrayList)DBUtil.GetSelectRs(rows, page)["data"]).Count);

            // The page's sort field and direction are used when the field is plain.
            Assert.Equal("select * from T order by Name desc", DBUtil.GetsortOrder("select * from T", page, "id"));
            page.Sortfield = "Name;drop table T";
            // With no sort field set, the default "id" is used, ascending.
            Assert.Equal("select * from T order by id asc", DBUtil.GetsortOrder("select * from T", new APPage(), "id"));
            // A sort field containing ";" falls back to the default "id" but keeps the page's
            // "desc".
            Assert.Equal("select * from T order by id desc", DBUtil.GetsortOrder("select * from T", page, "id"));
        }
    }
}
