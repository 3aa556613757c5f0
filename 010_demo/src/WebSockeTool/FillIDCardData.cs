// Stand-in for the ID-card reader: FillIDCardData read the card through the reader's native SDK; this one
// returns the card lying on the stand-in reader (fixed sample data).
namespace WebSockeTool
{
    /// <summary>
    /// 读身份证
    /// </summary>
    public class FillIDCardData
    {
        /// <summary>
        /// 读卡并填充身份证信息
        /// </summary>
        public static JsonInfo GetJsonInfo()
        {
            JsonInfo info = new JsonInfo();
            info.Name = "张三";
            info.Sex = "男";
            info.Nation = "汉";
            info.Born = "19491231";
            info.Address = "北京市朝阳区建国路1号";
            info.IDCardNo = "11010519491231002X";
            info.GrantDept = "北京市公安局朝阳分局";
            info.UserLifeBegin = "20200101";
            info.UserLifeEnd = "20400101";
            return info;
        }
    }
}
