using System;

namespace AcsSystem.APConfigHandle.ConfigModel
{
    public class MView
    {
        /// <summary>
        /// index的首页版权文字
        /// </summary>
        public string HomePageText { get; set; }

        /// <summary>
        /// index的OEM编号
        /// </summary>
        public Int32 OEMCode { get; set; }
        /// <summary>
        /// indexd的发布商
        /// </summary>
        public string Publisher { get; set; }
        /// <summary>
        /// index的软件名称标题
        /// </summary>
        public string SoftCaption { get; set; }
    }
}
