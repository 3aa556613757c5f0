/*
 * Plain data holders for an LED screen's settings and for the labels placed on it. String
 * properties start as empty strings, so they are null only if null is assigned explicitly.
 */
namespace WebServer
{
    /// <summary>
    /// LED屏配置（表 LedConfig）
    /// </summary>
    public class MLedConfig
    {
        public int ID { get; set; }
        public string Name { get; set; } = "";
        public string IP { get; set; } = "";
        public int Port { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
        /// <summary>
        /// Scale and Enable below both default to 1, not 0, so a new object keeps these values
        /// until loaded values overwrite them.
        /// </summary>
        public double Scale { get; set; } = 1;
        /// <summary>屏的型号（TALSATOR.LEDHandle 的 modelType）</summary>
        public int Type { get; set; }
        public int Enable { get; set; } = 1;
        public string JsonData { get; set; } = "";
        /// <summary>0 保存，2 测试发送</summary>
        public int OperationType { get; set; }
    }

    /// <summary>
    /// LED屏上的地图标签（表 LedConfigLabel）
    /// </summary>
    public class MLedConfigLabel
    {
        public int LedID { get; set; }
        public string MapOID { get; set; } = "";
        public int MoveType { get; set; }
        public int Top { get; set; }
        public int Left { get; set; }
        public string Key { get; set; } = "";
        public int Width { get; set; }
        public int Height { get; set; }
        /// <summary>
        /// FontSize defaults to 12. ColWidth is a string rather than a number, so the format of the
        /// column widths is left to whoever parses it.
        /// </summary>
        public int FontSize { get; set; } = 12;
        public string ColWidth { get; set; } = "";
        public int RowHeight { get; set; }
        public string TimeFormat { get; set; } = "";
        /// <summary>1 启用（保存），0 不保存</summary>
        public int IsEnable { get; set; }
    }
}
