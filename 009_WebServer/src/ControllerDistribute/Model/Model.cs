using System.Collections.Generic;


/// <summary>
/// 拉取模块相关的model集合
/// </summary>
namespace WebServer.ControllerDistribute.Model
{
    /// <summary>
    /// Commands queued for one controller, identified by both ControlID and Serial.
    /// </summary>
    public class GroupsTask
    {
        public int ControlID { get; set; }
        public string Serial { get; set; }

        /// <summary>
        /// Each entry pairs a reply pointer ID with the raw command bytes.
        /// </summary>
        public List<PullCmd> List { get; set; }
    }


    /// <summary>
    /// 任务指令List
    /// </summary>
    public class PullCmd
    {
        /// <summary>
        /// 应答指令指针
        /// </summary>
        public uint ID { get; set; }

        /// <summary>
        /// 对应的指令内容
        /// </summary>
        public byte[] CmdHex { get; set; }
    }
}
