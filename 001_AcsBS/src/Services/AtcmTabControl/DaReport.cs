using System.Collections;
using System.Web;
using AcsBS.BLL.BLLImportExcel.Export;

namespace AcsBS
{
    /// <summary>
    /// 报表: 列表导出 Excel(NPOI)
    /// </summary>
	public class DaReport
    {
        /// <summary>
        /// 导出 Excel 到响应
        /// </summary>
        /// <param name="Response">输出</param>
        /// <param name="headers">列 Hashtable{header,field,value}</param>
        /// <param name="rows">行 Hashtable</param>
        /// <param name="title">文件名/表名</param>
        public void ExportExcel(HttpResponseBase Response, ArrayList headers, ArrayList rows, string title)
        {
            ExcelExportBase.Export(Response, headers, rows, title);
        }
    }
}
