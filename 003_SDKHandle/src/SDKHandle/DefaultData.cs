namespace ACSHKFACE.SDKHandle
{
    /// <summary>
    /// 默认参数
    /// </summary>
    public class DefaultData
    {
        /// <summary>
        /// 卡参数修改项: 卡有效、有效期、卡类型、门权限、首卡、最大刷卡次数、卡权限计划、已刷卡次数、工号、姓名
        /// </summary>
        public static uint dwModifyParamType = 0x1 | 0x2 | 0x4 | 0x8 | 0x10 | 0x20 | 0x100 | 0x200 | 0x400 | 0x800;
    }
}
