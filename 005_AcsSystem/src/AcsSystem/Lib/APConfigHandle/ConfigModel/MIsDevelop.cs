namespace AcsSystem.APConfigHandle.ConfigModel
{
    /// <summary>
    /// 是否为开发人员，开启编辑页面top
    /// </summary>
    public class MIsDevelop
    {

        /// <summary>
        /// 是否开启页面top，当开启时，编辑卡机时，编辑页面出现top左右滚动条，方便查找方法
        /// </summary>
        public bool IsDevelop { get; set; }


    }
}
