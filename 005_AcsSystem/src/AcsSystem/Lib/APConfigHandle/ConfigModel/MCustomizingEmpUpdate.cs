namespace AcsSystem.APConfigHandle.ConfigModel
{
    /// <summary>
    /// 自定义缓存设置   （项目专用类型）
    /// </summary>
    public class MCustomizingEmpUpdate
    {
        /// <summary>
        /// 0：普通
        /// 1：定制缓存
        /// 2：定制最后添加
        /// </summary>
        public int CustomizingType { get; set; }
    }
}
