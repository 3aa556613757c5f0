/*
 * Defines the fixed column lists for exporting employee and controller lists and passes them, with
 * the caller's rows, to ExcelExportBase.Export. Columns that have a third argument translate raw
 * values into display labels. Each map lists both True/False and 1/0 keys, so it matches whether
 * the value arrives as text or as a bool formatted to 1 or 0.
 */
using System.Collections;
using System.Web;
using AcsBS.BLL.BLLImportExcel.Export;

namespace AcsBS.BLL.BLLImportExcel
{
    /// <summary>
    /// 人员列表导出 Excel
    /// </summary>
    public class EmployeeListExportExcel
    {
        public void ExportExcel(HttpResponseBase response, ArrayList list, string title)
        {
            ArrayList cols = new ArrayList();
            cols.Add(ExcelExportBase.Column("工号", "EmployeeCode"));
            cols.Add(ExcelExportBase.Column("姓名", "EmployeeName"));
            // Sex is mapped to display labels. Values not in the map, such as empty text, pass
            // through unchanged.
            cols.Add(ExcelExportBase.Column("性别", "Sex", "False:男,True:女,0:男,1:女"));
            cols.Add(ExcelExportBase.Column("部门", "DeptName"));
            cols.Add(ExcelExportBase.Column("职务", "JobName"));
            cols.Add(ExcelExportBase.Column("卡号", "CardNo"));
            cols.Add(ExcelExportBase.Column("权限", "AccessName"));
            cols.Add(ExcelExportBase.Column("电话", "Phone"));
            cols.Add(ExcelExportBase.Column("证件", "PersonCode"));
            cols.Add(ExcelExportBase.Column("有效期", "EndDate"));
            // The status flag is mapped to enabled/disabled labels with the same dual keys.
            cols.Add(ExcelExportBase.Column("状态", "EmpEnable", "True:启用,False:停用,1:启用,0:停用"));
            ExcelExportBase.Export(response, cols, list, title);
        }
    }

    /// <summary>
    /// 控制器列表导出 Excel
    /// </summary>
    public class ControllerListExportExcel
    {
        public void ExportExcel(HttpResponseBase response, ArrayList list, string title)
        {
            ArrayList cols = new ArrayList();
            cols.Add(ExcelExportBase.Column("序列号", "Serial"));
            cols.Add(ExcelExportBase.Column("名称", "Name"));
            cols.Add(ExcelExportBase.Column("类型", "Type"));
            cols.Add(ExcelExportBase.Column("区域", "AreaName"));
            cols.Add(ExcelExportBase.Column("IP", "IP"));
            cols.Add(ExcelExportBase.Column("端口", "port"));
            // Enable is mapped to yes/no labels in the same way.
            cols.Add(ExcelExportBase.Column("启用", "Enable", "True:是,False:否,1:是,0:否"));
            ExcelExportBase.Export(response, cols, list, title);
        }
    }
}
