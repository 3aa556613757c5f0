using System;

namespace AcsSystem.APConfigHandle.ConfigModel
{
    public class MUpdateServer
    {
        /// <summary>
        /// 更新端口
        /// </summary>
        public int ServerPort { get; set; }
        /// <summary>
        /// 更新版本
        /// </summary>
        public string Version { get; set; }
        /// <summary>
        /// 更新服务器IP
        /// </summary>
        public string ServerIP { get; set; }
    }
}
