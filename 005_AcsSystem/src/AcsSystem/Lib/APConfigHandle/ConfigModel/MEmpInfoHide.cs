namespace AcsSystem.APConfigHandle.ConfigModel
{
    /// <summary>
    /// 人员信息隐藏
    /// </summary>
    public class MEmpInfoHide
    {
        /// <summary>
        /// 卡号
        /// </summary>
        public int CardNo { get; set; }

        /// <summary>
        /// 二维码
        /// </summary>
        public int QRCode { get; set; }

        /// <summary>
        /// 人员编号
        /// </summary>
        public int PersonCode { get; set; }
    }
}
