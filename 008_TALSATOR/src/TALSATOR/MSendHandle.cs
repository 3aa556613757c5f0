/*
 * Holds one item for the LED screen: its kind, position, font and effect settings, and the text,
 * time pattern or table data it carries. LEDSendMethod reads it to choose and fill an add call.
 */
using System;
using System.Collections;

namespace TALSATOR
{
    public class MSendData
    {
        /// <summary>
        /// 类型1,2,3:文字 4：时间 6：表格
        /// </summary>
        public int SendType = 1;
        public string id = "";
        public int index;

        public int inType = 1;
        public int outType = 1;
        public int inTypeTime;
        public int outTypeTime;
        public int stopspeed;
        public int stoptime;
        public int left;
        public int top;

        /// <summary>
        /// These defaults match the 500x500 region that LEDSendMethod adds to each root.
        /// </summary>
        public int width = 500;
        public int height = 500;

        public string fontname = "宋体";
        public int fontsize = 12;
        public int fontstyle;
        public int fontcolor = 255;

        /// <summary>
        /// 文字类型需要设置文字，时间类型可先空着
        /// </summary>
        public string strValue = "";
        public string TableName = "";
        /// <summary>
        /// 相关类型可用（年#y，月#m，日#d，时#h，分#n，秒#s）组合拼接成你想要的格式
        /// </summary>
        public string TimeFormat = "";

        /// <summary>
        /// 类型6，表格需要在这个Hashtable里面塞入相关东西
        /// “Align”：String[]，文字对齐位置
        /// “ColCount”：列数
        /// “ColWidth”：String[]，列宽
        /// “Header”：String[] ，表头
        /// “RowCount”：行数
        /// </summary>
        public Hashtable TableBase = new Hashtable();
        public int TableRowHeight = 20;

        public string LaName = "";
    }
}
