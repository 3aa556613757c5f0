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
        static readonly TDataBase db = new TDataBase();
        static readonly string table = "TTest" + Guid.NewGuid().ToString("N").Substring(0, 8);

        static DataBaseTests()
        {
            db.Execute("create table " + table + " (ID int identity(1,1) primary key, Name nvarchar(50), Amount int, AddTime datetime default getdate())", null);
            db.Execute("create procedure " + table + "_Count @Min int as begin select count(*) as Num from " + table + " where Amount >= @Min end", null);
        }

        [Fact]
        public void InsertReturnsNewIdAndSelectGivesRowsWithColumnNamesAsWritten()
        {
            int id = db.ExecuteWithid("insert into " + table + "(Name, Amount) values(@Name, @Amount); select SCOPE_IDENTITY()",
                new Hashtable { { "Name", "门禁一号" }, { "Amount", 7 } });
            Assert.True(id > 0);

            ArrayList rows = db.Select("select ID, Name as EmpName, Amount from " + table + " where ID=@ID", new Hashtable { { "@ID", id } });
            Hashtable row = (Hashtable)Assert.Single(rows);
            Assert.Equal("门禁一号", row["EmpName"]);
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
            Assert.True(db.SqlBulkCopyByDatatable(table, dt));

            DataSet ds = db.RunProcedure(table + "_Count", new IDataParameter[] { new SqlParameter("@Min", 100) }, "t");
            Assert.Equal(2, Convert.ToInt32(ds.Tables[0].Rows[0]["Num"]));

            DataTable byHelper = SQLHelper.QueryDataTable("select Name from " + table + " where Amount > @Amount order by Name", new Hashtable { { "Amount", 150 } });
            Assert.Equal("b", Assert.Single(byHelper.Rows.Cast<DataRow>())["Name"]);
        }

        [Fact]
        public void StoredAndComparedValuesFollowTheColumnType()
        {
            string t = table + "_Typed";
            db.Execute("create table " + t + " (ID int identity(1,1) primary key, Day datetime, Flag bit, Note nvarchar(20))", null);
            DataTable dt = new DataTable();
            dt.Columns.Add("Day", typeof(DateTime));
            dt.Columns.Add("Flag", typeof(bool));
            dt.Columns.Add("Note", typeof(string));
            dt.Rows.Add(new DateTime(2026, 12, 8), false, "");
            Assert.True(db.SqlBulkCopyByDatatable(t, dt));
            db.Execute("insert into " + t + "(Day, Flag, Note) values(@Day, @Flag, '7')", new Hashtable { { "Day", "" }, { "Flag", "false" } });
            db.Execute("update " + t + " set Flag=@Flag where Day=@Day", new Hashtable { { "Day", "2026-12-08" }, { "Flag", "true" } });

            ArrayList rows = db.Select("select Day, CONVERT(INT, Flag) as F from " + t + " where Day=@Day or Day=''", new Hashtable { { "Day", "2026-12-08 00:00:00" } });
            Assert.Equal(2, rows.Count);
            Assert.Equal(new DateTime(2026, 12, 8), ((Hashtable)rows[0])["Day"]);
            Assert.Equal(1, ((Hashtable)rows[0])["F"]);
            Assert.Equal(new DateTime(1900, 1, 1), ((Hashtable)rows[1])["Day"]);
            Assert.Equal(0, ((Hashtable)rows[1])["F"]);
            Assert.Equal(7L, Convert.ToInt64(((Hashtable)Assert.Single(db.Select("select MAX(CAST(Note AS BIGINT)) as N from " + t, null)))["N"]));
        }

        [Fact]
        public void BadStatementIsLoggedAndGivesEmptyResult()
        {
            ArrayList rows = db.Select("select * from TNoSuchTable", null);
            Assert.Empty(rows);
            string path = AppDomain.CurrentDomain.BaseDirectory + "Log/SQLLog.txt";
            for (int i = 0; i < 50 && !(File.Exists(path) && File.ReadAllText(path).Contains("TNoSuchTable")); i++)
                System.Threading.Thread.Sleep(100);   // SQLLog writes on the thread pool
            Assert.Contains("TNoSuchTable", File.ReadAllText(path));
        }
    }
}
