/*
 * Field-only classes for map labels. MapObj carries a label's position, size, type and display
 * style; MapData carries one label's value between steps.
 */
namespace WebServer.ExternalData.Model
{
    /// <summary>
    /// LED/大屏分组里的一个地图标签 (MapDataHandle 计算的绝对位置与显示值)
    /// </summary>
    public class MapObj
    {
        /// <summary>
        /// The text shown for the label.
        /// </summary>
        public string value;
        public int GroupID;
        public string name;
        public int top;
        public int left;
        public int width;
        public int height;
        /// <summary>1 标签 2 人数 3 移动标签 ... (MapDataHandle.GetMapType)</summary>
        public int MapType;
        public int ShowMode;
        public string Key;
        public string LabelName;
        public string FontSize;
        public string FontColor;
        public string TimeFormat;
    }

    /// <summary>
    /// 一个地图标签的显示数据 (MapDataHandle.SetOneData 的中间结果)
    /// </summary>
    public class MapData
    {
        public string MapID;
        public string UserID;
        /// <summary>
        /// Unlike MapObj.MapType, here the type is held as a string.
        /// </summary>
        public string MapType;
        public string MapObjectName;
        public string Value;
    }
}
