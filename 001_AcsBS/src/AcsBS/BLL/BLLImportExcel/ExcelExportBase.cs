/*
 * Builds an .xls workbook in memory from column descriptors and Hashtable rows, then streams it to
 * the HTTP response as a download. A column is a Hashtable with a header, a field and an optional
 * value map, and Column creates one. BuildWorkbook writes a bold header row, then one line for
 * each row, and WriteResponse serializes the workbook into the response. Export runs those two
 * steps in order. Each cell value is first formatted to text and then, if the column has a map,
 * translated through it.
 */
using System;
using System.Collections;
using System.IO;
using System.Web;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;

namespace AcsBS.BLL.BLLImportExcel.Export
{
    /// <summary>
    /// Excel 导出(NPOI, .xls): 表头列 {header,field,value} + Hashtable 行 → 下载
    /// </summary>
    public class ExcelExportBase
    {
        /// <summary>
        /// 建工作簿: columns 为 Hashtable{header,field,value}(value 非空时为 "原值:显示值,..." 的转换表)
        /// </summary>
        public static HSSFWorkbook BuildWorkbook(ArrayList columns, ArrayList rows, string title)
        {
            HSSFWorkbook book = new HSSFWorkbook();
            // The title is cleaned before use, because Excel rejects some characters in sheet
            // names and names longer than 31 characters.
            ISheet sheet = book.CreateSheet(SafeSheetName(title));
            IRow head = sheet.CreateRow(0);
            // A single bold style is created once and shared by every header cell.
            ICellStyle bold = book.CreateCellStyle();
            IFont font = book.CreateFont();
            font.IsBold = true;
            bold.SetFont(font);
            columns = columns ?? new ArrayList();
            for (int c = 0; c < columns.Count; c++)
            {
                Hashtable col = APExternal.ToHashtable(columns[c]);
                ICell cell = head.CreateCell(c);
                cell.SetCellValue(APExternal.ToString(col["header"], ""));
                cell.CellStyle = bold;
            }
            // Data starts at row 1, under the header. r advances only for rows that are actually
            // written, so non-Hashtable entries leave no blank line.
            int r = 1;
            foreach (object o in rows ?? new ArrayList())
            {
                Hashtable row = o as Hashtable;
                if (row == null)
                    continue;
                IRow line = sheet.CreateRow(r++);
                for (int c = 0; c < columns.Count; c++)
                {
                    Hashtable col = APExternal.ToHashtable(columns[c]);
                    string field = APExternal.ToString(col["field"], "");
                    // The value is read from the row by field name. A missing key gives null,
                    // which FormatValue turns into an empty cell.
                    string text = FormatValue(row[field]);
                    string map = APExternal.ToString(col["value"], "");
                    // The map is applied to text that is already formatted. A bool has become "1"
                    // or "0" by this point, so it matches only 1/0 keys, while True/False keys
                    // match values that arrive as those strings.
                    if (map != "")
                        text = MapValue(map, text);
                    line.CreateCell(c).SetCellValue(text);
                }
            }
            // Each column gets a fixed width of 18 characters (the unit is 1/256 of a character),
            // and only the first 60 columns are sized.
            for (int c = 0; c < columns.Count && c < 60; c++)
                sheet.SetColumnWidth(c, 18 * 256);
            return book;
        }

        /// <summary>
        /// 把工作簿写到响应(附件 title.xls)
        /// </summary>
        public static void WriteResponse(HttpResponseBase response, HSSFWorkbook book, string title)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                // The workbook is written to a buffer first, so the whole byte array can be sent
                // in one BinaryWrite after the response is cleared.
                book.Write(ms);
                response.Clear();
                response.ContentType = "application/vnd.ms-excel";
                // Without a title, the file name is the current local time as 14 digits.
                string name = string.IsNullOrEmpty(title) ? DateTime.Now.ToString("yyyyMMddHHmmss") : title;
                // The file name is URL-encoded as UTF-8 so that non-ASCII titles survive in the
                // header.
                response.AddHeader("Content-Disposition", "attachment; filename=" + HttpUtility.UrlEncode(name + ".xls", System.Text.Encoding.UTF8));
                response.BinaryWrite(ms.ToArray());
            }
        }

        /// <summary>
        /// 导出: 表头 + 行
        /// </summary>
        public static void Export(HttpResponseBase response, ArrayList columns, ArrayList rows, string title)
        {
            WriteResponse(response, BuildWorkbook(columns, rows, title), title);
        }

        /// <summary>
        /// 表头项 {header,field,value}
        /// </summary>
        public static Hashtable Column(string header, string field, string value = "")
        {
            Hashtable h = new Hashtable();
            h["header"] = header;
            h["field"] = field;
            h["value"] = value;
            return h;
        }

        private static string FormatValue(object v)
        {
            // Null and DBNull become empty text. Dates use a fixed pattern, bools become 1 or 0,
            // and any other value uses its ToString.
            if (v == null || v is DBNull)
                return "";
            if (v is DateTime)
                return ((DateTime)v).ToString("yyyy-MM-dd HH:mm:ss");
            if (v is bool)
                return (bool)v ? "1" : "0";
            return v.ToString();
        }

        private static string MapValue(string map, string text)
        {
            // Pairs may be separated by commas or semicolons, and the first pair whose key equals
            // the text wins. For example, map "0:A,1:B" turns "1" into "B", and "2" matches
            // nothing, so it is returned unchanged.
            foreach (string pair in map.Split(',', ';'))
            {
                int i = pair.IndexOf(':');
                // The check i > 0 skips pairs with no colon or with an empty key. Keys are
                // trimmed, but the comparison is case-sensitive.
                if (i > 0 && pair.Substring(0, i).Trim() == text)
                    return pair.Substring(i + 1).Trim();
            }
            return text;
        }

        private static string SafeSheetName(string title)
        {
            string s = string.IsNullOrEmpty(title) ? "Sheet1" : title;
            foreach (char ch in new[] { '\\', '/', '?', '*', '[', ']', ':' })
                s = s.Replace(ch, '_');
            // Titles longer than 31 characters are cut to 31, because Excel limits sheet names to
            // that length.
            return s.Length > 31 ? s.Substring(0, 31) : s;
        }
    }
}
