/*
 * Builds the shared antistatic test list that every report subclass summarises.
 * GetAntistaticListAll fills defaults into the caller's parameter table, asks DAAntistatic for the
 * raw table, and drops rows without an employee code. It then adds Hand, DHand, LeftShoes,
 * RightShoes and TestResult columns, fills them per row from the ESDResistance and ESDResult
 * fields, and filters by the requested result. Subclasses override GetAntistaticList and build
 * their summaries from this table with the protected helpers.
 */
using AcsLanguage;
using AcsSystem;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Web;

namespace WebServer
{
    public abstract class AntistaticListBase
    {
        /// <summary>
        /// Each subclass returns a Hashtable whose "data" entry holds its own table.
        /// </summary>
        public abstract Hashtable GetAntistaticList(Hashtable param);

        /// <summary>
        /// Shared data-access object; subclasses also call it directly for employee lists.
        /// </summary>
        protected DAAntistatic dAAntistatic = new DAAntistatic();

        /// <summary>
        /// SetParam runs first and writes into the caller's Hashtable, so later reads such as
        /// param["inResult"] and SetCountWhere's filter checks never see a missing key.
        /// </summary>
        protected Hashtable GetAntistaticListAll(Hashtable param)
        {
            SetParam(param);
            Hashtable hashtable = this.dAAntistatic.GetAntistaticTable(param);
            DataTable dataTable = hashtable["data"] as DataTable;
            dataTable = (hashtable["data"] as DataTable);
            // Rows with an empty or missing EmployeeCode are removed before any ESD parsing.
            EnumerableRowCollection<DataRow> source = from t in dataTable.AsEnumerable()
                                                      where APExternal.ToString(t["EmployeeCode"], "") != ""
                                                      select t;
            dataTable = APSystem.LinqDataToDataTable(source, dataTable);
            // The five result columns and the result filter are only applied when rows remain, so
            // an empty result comes back without the Hand, DHand, LeftShoes, RightShoes and
            // TestResult columns.
            if (dataTable.Rows.Count > 0)
            {
                dataTable.Columns.Add("Hand", Type.GetType("System.String"));
                dataTable.Columns.Add("DHand", Type.GetType("System.String"));
                dataTable.Columns.Add("LeftShoes", Type.GetType("System.String"));
                dataTable.Columns.Add("RightShoes", Type.GetType("System.String"));
                dataTable.Columns.Add("TestResult", Type.GetType("System.String"));
                // Values must be set before ResultScreen, which filters on the TestResult column
                // filled here.
                dataTable.AsEnumerable().ToList().ForEach(delegate (DataRow t)
                {
                    SetESDValues(t);
                    SetESDTestResult(t);
                });
                dataTable = ResultScreen(dataTable, param["inResult"].ToString());
                hashtable["data"] = dataTable;
            }
            return hashtable;
        }

        /// <summary>
        /// Each filter key falls back to "-1", which later code treats as "no filter". The time
        /// range falls back to today's whole day.
        /// </summary>
        private void SetParam(Hashtable param)
        {
            param["STime"] = APExternal.ToString(param["STime"], DateTime.Now.ToString(AcsTime.TimeShortFormat) + " 00:00:00");
            param["ETime"] = APExternal.ToString(param["ETime"], DateTime.Now.ToString(AcsTime.TimeShortFormat) + " 23:59:59");
            param["inAccess"] = APExternal.ToString(param["inAccess"], "-1");
            param["inDoor"] = APExternal.ToString(param["inDoor"], "-1");
            param["inControl"] = APExternal.ToString(param["inControl"], "-1");
            param["inDept"] = APExternal.ToString(param["inDept"], "-1");
            param["inJob"] = APExternal.ToString(param["inJob"], "-1");
            param["inMode"] = APExternal.ToString(param["inMode"], "-1");
            param["inResult"] = APExternal.ToString(param["inResult"], "-1");
            param["inESDEvent"] = APExternal.ToString(param["inESDEvent"], "-1");
        }

        /// <summary>
        /// Copies the four resistance readings parsed from ESDResistance into their own columns,
        /// blanking any reading equal to "0". If parsing throws, the exception is swallowed and the
        /// columns stay DBNull.
        /// </summary>
        private void SetESDValues(DataRow dr)
        {
            try
            {
                string value = dr["ESDResistance"].ToString();
                Hashtable hashtable = value.ToHashtable();
                if (hashtable.Count > 0)
                {
                    dr["Hand"] = (APExternal.ToString(hashtable["Hand"], "") == "0") ? "" : hashtable["Hand"];
                    dr["DHand"] = (APExternal.ToString(hashtable["DHand"], "") == "0") ? "" : hashtable["DHand"];
                    dr["LeftShoes"] = (APExternal.ToString(hashtable["LeftShoes"], "") == "0") ? "" : hashtable["LeftShoes"];
                    dr["RightShoes"] = (APExternal.ToString(hashtable["RightShoes"], "") == "0") ? "" : hashtable["RightShoes"];
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Sets TestResult to "PASS" or "NG" from the ESDResult readings. A row whose ESDResult
        /// parses to no entries is "NG". If anything throws, the exception is swallowed and
        /// TestResult stays DBNull, so that row matches neither filter in ResultScreen.
        /// </summary>
        private void SetESDTestResult(DataRow dr)
        {
            try
            {
                string value = dr["ESDResult"].ToString();
                Hashtable hashtable = value.ToHashtable();
                if (hashtable.Count > 0)
                {
                    bool flag = true;
                    int num = APExternal.ToInt(hashtable["Hand"], 0);
                    int num2 = APExternal.ToInt(hashtable["DHand"], 0);
                    int num3 = APExternal.ToInt(hashtable["LeftShoes"], 0);
                    int num4 = APExternal.ToInt(hashtable["RightShoes"], 0);
                    int num5 = APExternal.ToInt(dr["ESDMode"], -1);
                    // EventType "77" is always NG, whatever the readings are.
                    if (APExternal.ToString(dr["EventType"], "") == "77")
                    {
                        flag = false;
                    }
                    else
                    {
                        // The expected string for the row's ESDMode (-1 when unreadable) must
                        // equal the four readings joined in the order
                        // Hand,DHand,LeftShoes,RightShoes. For example, readings 1,1,0,0 give
                        // "1,1,0,0", which must match exactly. Missing readings count as 0.
                        string eSDModeTestValue = DALESDMode.GetESDModeTestValue(num5);
                        string value2 = $"{num},{num2},{num3},{num4}";
                        flag = (eSDModeTestValue == value2);
                    }
                    dr["TestResult"] = (flag ? "PASS" : "NG");
                }
                else
                {
                    dr["TestResult"] = "NG";
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Returns 0 for null or for any value int.Parse rejects, so callers get 0 rather than an
        /// exception.
        /// </summary>
        protected int GetInt(object o)
        {
            try
            {
                if (o != null)
                {
                    return int.Parse(o.ToString());
                }
            }
            catch
            {
            }
            return 0;
        }

        /// <summary>
        /// 实体类转换成DataTable
        /// </summary>
        /// <typeparam name="T">实体类名</typeparam>
        /// <param name="varlist">实体类列表</param>
        /// <returns></returns>
        protected DataTable ConvertToDataTable<T>(IEnumerable<T> varlist)
        {
            // Columns come from the public properties of the first element's runtime type. Every
            // later element is read with those same properties, so all elements must share that
            // type. A null or empty input returns a table with no columns.
            DataTable dtReturn = new DataTable();

            // column names 
            PropertyInfo[] oProps = null;

            if (varlist == null) return dtReturn;

            foreach (T rec in varlist)
            {
                // Use reflection to get property names, to create table, Only first time, others will follow 
                if (oProps == null)
                {
                    oProps = ((Type)rec.GetType()).GetProperties();
                    foreach (PropertyInfo pi in oProps)
                    {
                        Type colType = pi.PropertyType;
                        // Nullable<T> properties become columns of T, since DataColumn cannot take
                        // a Nullable type. Null values are stored as DBNull instead.
                        if ((colType.IsGenericType) && (colType.GetGenericTypeDefinition() == typeof(Nullable<>)))
                        {
                            colType = colType.GetGenericArguments()[0];
                        }
                        dtReturn.Columns.Add(new DataColumn(pi.Name, colType));
                    }
                }

                DataRow dr = dtReturn.NewRow();

                foreach (PropertyInfo pi in oProps)
                {
                    dr[pi.Name] = pi.GetValue(rec, null) == null ? DBNull.Value : pi.GetValue
                    (rec, null);
                }
                dtReturn.Rows.Add(dr);
            }
            return dtReturn;
        }

        /// <summary>
        /// 获得分组表
        /// </summary>
        /// <returns></returns>
        protected DataTable GetCountTable()
        {
            // Holds the six descriptive columns of a summary row. Subclasses add their own count
            // columns.
            DataTable dataTable = new DataTable();
            dataTable.Columns.Add("AccessName", Type.GetType("System.String"));
            dataTable.Columns.Add("DoorName", Type.GetType("System.String"));
            dataTable.Columns.Add("ControlName", Type.GetType("System.String"));
            dataTable.Columns.Add("DeptName", Type.GetType("System.String"));
            dataTable.Columns.Add("JobName", Type.GetType("System.String"));
            dataTable.Columns.Add("TestRange", Type.GetType("System.String"));
            return dataTable;
        }
        /// <summary>
        /// Copies the descriptive names from a sample data row into a summary row. Any filter left
        /// at "-1" shows the localized "All" text instead. param must already hold all six filter
        /// keys, as set by SetParam.
        /// </summary>
        protected void SetCountWhere(DataRow dr, DataRow datadr, Hashtable param)
        {
            dr["AccessName"] = datadr["AccessName"];
            dr["DoorName"] = datadr["DoorName"];
            dr["ControlName"] = datadr["ControlName"];
            dr["DeptName"] = datadr["DeptName"];
            dr["JobName"] = datadr["JobName"];
            dr["TestRange"] = datadr["TestRange"];
            string backstageString = ChangeLang.GetBackstageString("All", "DAAntistatic", "");
            if (param["inAccess"].ToString() == "-1")
            {
                dr["AccessName"] = backstageString;
            }
            if (param["inDoor"].ToString() == "-1")
            {
                dr["DoorName"] = backstageString;
            }
            if (param["inControl"].ToString() == "-1")
            {
                dr["ControlName"] = backstageString;
            }
            if (param["inDept"].ToString() == "-1")
            {
                dr["DeptName"] = backstageString;
            }
            if (param["inJob"].ToString() == "-1")
            {
                dr["JobName"] = backstageString;
            }
            if (param["inMode"].ToString() == "-1")
            {
                dr["TestRange"] = backstageString;
            }
        }
        /// <summary>
        /// 结果筛选
        /// </summary>
        /// <param name="data"></param>
        /// <param name="type"></param>
        /// <returns></returns>
        private DataTable ResultScreen(DataTable data, string type)
        {
            // "1" keeps PASS rows and "2" keeps NG rows. "-1" and any other code return the table
            // unchanged.
            if (type == "-1") return data;
            string strtype = "";
            switch (type)
            {
                case "1": strtype = "PASS"; break;
                case "2": strtype = "NG"; break;
            }
            if (strtype != "")
            {
                List<DataRow> rows = (from t in data.AsEnumerable()
                                      where t["TestResult"].ToString() == strtype
                                      select t).ToList();
                // An empty match returns a schema-only clone, because CopyToDataTable throws on an
                // empty sequence.
                data = rows.Count > 0 ? rows.CopyToDataTable() : data.Clone();
            }
            return data;
        }
    }
}
