/*
 * Exports the employee import template and reads an uploaded workbook back in. The template's
 * header row lists the expected columns, and its data rows are the employees passed in.
 * ModelColumns drives the template: each entry pairs a header label with the row field that fills
 * it. ReadFirstSheet turns the first sheet into a DataTable of strings, taking its column names
 * from the first row.
 */
using System;
using System.Collections;
using System.Data;
using System.IO;
using System.Web;
using AcsBS.BLL.BLLImportExcel.Export;
using ExcelDataReader;

namespace AcsBS.BLL.BLLImportExcel
{
    /// <summary>
    /// 人员导入: 导出导入模板(含现有人员), 读取上传的 xls/xlsx(ExcelDataReader, 代替 Windows 的 OleDb ACE)
    /// </summary>
    public class ImportEmpExcelHandle
    {
        /// <summary>
        /// 导入模板列(与 EmployeeController.InitDictionary 相同)
        /// </summary>
        private static readonly string[,] ModelColumns = {
            { "工号", "EmployeeCode" }, { "姓名", "EmployeeName" }, { "照片", "PhotoName" }, { "性别", "Sex" },
            { "卡号", "CardNo" }, { "二维码", "QRCode" }, { "权限", "AccessName" }, { "状态", "EmpEnable" },
            { "有效期", "EndDate" }, { "最大次数", "MaxCardTimes" }, { "已刷次数", "CardTimesNow" },
            { "一级部门", "DeptName1" }, { "二级部门", "DeptName2" }, { "三级部门", "DeptName3" }, { "职务", "JobName" },
            { "电话", "Phone" }, { "证件", "PersonCode" }, { "地址", "Home" }, { "生日", "Birthday" }, { "ESD模式", "ESDName" } };

        /// <summary>
        /// 导出导入模板(EmployeeModel.xls), 行为当前人员
        /// </summary>
        public void ImportEmpModel(HttpResponseBase response, ArrayList list)
        {
            ArrayList cols = new ArrayList();
            // Each of the 20 entries in ModelColumns becomes a column, with the header at index 0
            // and the field at index 1. No value map is set, so cells keep their formatted raw
            // text.
            for (int i = 0; i < ModelColumns.GetLength(0); i++)
                cols.Add(ExcelExportBase.Column(ModelColumns[i, 0], ModelColumns[i, 1]));
            ExcelExportBase.Export(response, cols, list, "EmployeeModel");
        }

        /// <summary>
        /// 读取 Excel 第一张表, 首行为列名
        /// </summary>
        public static DataTable ReadFirstSheet(string path)
        {
            DataTable dt = new DataTable();
            // FileShare.ReadWrite lets the file open even while another process still has it open
            // for writing.
            using (FileStream fs = File.Open(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (IExcelDataReader reader = ExcelReaderFactory.CreateReader(fs))
            {
                bool first = true;
                // The first row read supplies the column names, and every later row is treated as
                // data.
                while (reader.Read())
                {
                    if (first)
                    {
                        for (int i = 0; i < reader.FieldCount; i++)
                        {
                            string name = Convert.ToString(reader.GetValue(i)) ?? "";
                            name = name.Trim();
                            // A blank or duplicate header is replaced by its 1-based position; for
                            // example, a second "Name" in the third cell becomes Column3.
                            if (name == "" || dt.Columns.Contains(name))
                                name = "Column" + (i + 1);
                            dt.Columns.Add(name, typeof(string));
                        }
                        first = false;
                        continue;
                    }
                    DataRow row = dt.NewRow();
                    bool empty = true;
                    // Cells beyond the header width are ignored. If a row is shorter, the
                    // remaining cells keep their DBNull default.
                    for (int i = 0; i < dt.Columns.Count && i < reader.FieldCount; i++)
                    {
                        object v = reader.GetValue(i);
                        // Dates are written in the yyyy-MM-dd HH:mm:ss pattern. Other values go
                        // through Convert.ToString, and null becomes empty text.
                        string s = v is DateTime ? ((DateTime)v).ToString("yyyy-MM-dd HH:mm:ss") : Convert.ToString(v) ?? "";
                        if (s != "") empty = false;
                        row[i] = s;
                    }
                    // Rows whose cells are all empty are skipped, so blank lines in the sheet add
                    // no rows.
                    if (!empty)
                        dt.Rows.Add(row);
                }
            }
            // An empty file gives a table with no columns and no rows.
            return dt;
        }
    }
}
