/*
 * Rewrites the displayed event names in TEventType when the language changes. Chinese restores
 * every name from DefaultEvent, and English overwrites only the event IDs listed in the map.
 */
using System.Collections;
using System.Collections.Generic;

namespace WebServer
{
    /// <summary>
    /// 切换语言时改写数据库里的显示文字 (TEventType.Event)
    /// </summary>
    public class DALLanguageSwitch
    {
        /// <summary>
        /// Any value other than zh_CN takes the English path.
        /// </summary>
        public enum LanguageType
        {
            zh_CN,
            en_US
        }

        /// <summary>
        /// 英文事件名 (出厂中文在 DefaultEvent)
        /// </summary>
        private static readonly Dictionary<int, string> EnglishEvents = new Dictionary<int, string>
        {
            { 0, "Invalid weekday" }, { 1, "Invalid card" }, { 2, "No door right" }, { 3, "Invalid time zone" },
            { 4, "Invalid password" }, { 5, "Remote open" }, { 6, "Entry anti-passback" }, { 7, "Exit anti-passback" },
            { 10, "Valid exit" }, { 11, "Valid entry" }, { 14, "Password open" }, { 16, "Invalid time zone" },
            { 34, "Invalid QR code" }, { 35, "People limit reached" }, { 55, "No access right" }, { 76, "Door not registered" },
            { 77, "ESD test failed" }, { 87, "Test times reached" }, { 88, "Entry times reached" }, { 89, "Exit times reached" },
            { 105, "Card attribute mismatch" }, { 107, "Card age mismatch" }
        };

        /// <summary>
        /// 中文: 恢复 DefaultEvent; 英文: 已知事件换为英文名
        /// </summary>
        public static void SqlLanguageSwitch(LanguageType type)
        {
            if (type == LanguageType.zh_CN)
            {
                // This restores every row, so any user-edited names are replaced too.
                DBSys.Execute("update TEventType set Event=DefaultEvent", new Hashtable());
                return;
            }
            foreach (KeyValuePair<int, string> kv in EnglishEvents)
            {
                Hashtable hs = new Hashtable();
                hs["EventID"] = kv.Key;
                hs["Event"] = kv.Value;
                // Each entry is a separate UPDATE; an ID that is not in the table updates no row.
                DBSys.Execute("update TEventType set Event=@Event where EventID=@EventID", hs);
            }
        }
    }
}
