/*
 * Passes event notification type requests to WebServer.DALEventType. JSON arguments are decoded
 * into a Hashtable with APSystem.Decode, and the list result is encoded back to JSON with
 * APSystem.Encode.
 */
using AcsSystem;
using System.Collections;
using System.Data;


namespace AcsBS
{
    public class DaEventType
    {
        /// <summary>
        /// 获取事件通知类型列表数据
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public string QueryEventTypeList(string data)
        {
            // The as cast yields null when the text is not a JSON object, and that null is passed
            // to the data layer unchanged.
            Hashtable ht = APSystem.Decode(data) as Hashtable;
            DataTable dt = WebServer.DALEventType.QueryEventTypeList(ht);
            return APSystem.Encode(dt);
        }
        /// <summary>
        /// 修改单条事件通知类型数据
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public bool UpdateEventType(string data)
        {
            // Decodes the same way as the list query and returns the data layer's success flag.
            Hashtable ht = APSystem.Decode(data) as Hashtable;
            return WebServer.DALEventType.UpdateEventType(ht);
        }
        /// <summary>
        /// 恢复单条事件通知类型数据
        /// </summary>
        /// <param name="strEventID"></param>
        /// <returns></returns>
        public bool RestoreOneEventType(string strEventID)
        {
            return WebServer.DALEventType.RestoreOneEventType(strEventID);
        }
        /// <summary>
        /// 恢复全部事件通知类型数据
        /// </summary>
        /// <returns></returns>
        public bool RestoreAllEventType()
        {
            return WebServer.DALEventType.RestoreAllEventType();
        }
    }
}
