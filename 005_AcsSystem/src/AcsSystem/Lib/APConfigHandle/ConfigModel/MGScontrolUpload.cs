namespace AcsSystem.APConfigHandle.ConfigModel
{
    /// <summary>
    /// 广视门禁上传人员上传控制
    /// </summary>
    public class MGScontrolUpload
    {
        /// <summary>
        /// 开启上传人员图片，备注或名字
        /// </summary>
        public string isOpen { get; set; }


    }
}
