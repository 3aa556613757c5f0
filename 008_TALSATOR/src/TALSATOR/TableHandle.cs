/*
 * Writes a table's layout into an ini file named after m.TableName. Column and row counts,
 * alignments, widths and headers come from m.TableBase, while colours, margins, line style and
 * fonts are fixed.
 */
using System.Collections;

namespace TALSATOR
{
    public class TableHandle
    {
        public void AddTable(MSendData m, string path)
        {
            Hashtable h = m.TableBase;
            // A null TableBase writes nothing, not even the file.
            if (h == null) { return; }
            string s1 = DataHandle.ToString(h["ColCount"], "");
            string s2 = DataHandle.ToString(h["RowCount"], "");
            string[] s3 = DataHandle.ToStringArr(h["Align"]);
            string[] s4 = DataHandle.ToStringArr(h["ColWidth"]);
            string[] s5 = DataHandle.ToStringArr(h["Header"]);
            // The path is plain concatenation, so path needs its own trailing separator: "tables/"
            // with TableName "T1" gives "tables/T1.ini".
            IniHandle iniHandle = new IniHandle(path + m.TableName + ".ini");
            iniHandle.AddIni();
            iniHandle.IniWriteValue("Param", "Vertical", "1");
            iniHandle.IniWriteValue("Param", "ColCount", s1);
            iniHandle.IniWriteValue("Param", "RowCount", s2);
            iniHandle.IniWriteValue("Param", "BkColor", "0");
            iniHandle.IniWriteValue("Param", "CellMargin", "2");
            iniHandle.IniWriteValue("Param", "LineWidth", "1");
            iniHandle.IniWriteValue("Param", "LineColor", "255");
            // Array entries become keys numbered from 0, so Header {"No","Name"} writes Header0=No
            // and Header1=Name. The plain Header key written later is a separate value.
            for (int i = 0; i < s3.Length; i++)
            {
                iniHandle.IniWriteValue("Param", "Align" + i, s3[i]);
            }
            for (int i = 0; i < s4.Length; i++)
            {
                iniHandle.IniWriteValue("Param", "ColWidth" + i, s4[i]);
            }
            for (int i = 0; i < s5.Length; i++)
            {
                iniHandle.IniWriteValue("Param", "Header" + i, s5[i]);
            }
            iniHandle.IniWriteValue("Param", "DefaultRowHeight", m.TableRowHeight + "");
            iniHandle.IniWriteValue("Param", "Header", "1");
            iniHandle.IniWriteValue("HeaderFont", "Name", "隶书");
            // The header and content fonts differ in name but both use m.fontsize.
            iniHandle.IniWriteValue("HeaderFont", "Size", m.fontsize + "");
            iniHandle.IniWriteValue("HeaderFont", "Color", "255");
            iniHandle.IniWriteValue("ContentFont", "Name", "宋体");
            iniHandle.IniWriteValue("ContentFont", "Size", m.fontsize + "");
            iniHandle.IniWriteValue("ContentFont", "Color", "255");
        }
    }
}
