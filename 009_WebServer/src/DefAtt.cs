/*
 * Declares LiftDoorJson, a flat settings record of door timings, duress PIN, alarm mask and
 * multi-card options, where IsSubCard and Arbitrarily hold the small coded values listed on them.
 */
namespace WebServer
{
    public class LiftDoorJson
    {
        public ushort OpenTime { get; set; }
        public ushort TalkbackOpenTime { get; set; }
        public string DuressPIN { get; set; }
        public byte AlarmMast { get; set; }
        public ushort AlertTime { get; set; }
        public byte ProhibitCardsTime { get; set; }
        public byte MCardsOpen { get; set; }
        public byte MCardsOpenInOut { get; set; }
        public byte No2InputTime { get; set; }
        /// <summary>
        /// 0 : 关闭子卡 1: 开启双卡
        /// </summary>
        public byte IsSubCard { get; set; }
        /// <summary>
        /// 0: 随机 1：固定 2：按周期轮询
        /// </summary>
        public byte Arbitrarily { get; set; }
    }
}
