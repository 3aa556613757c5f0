/*
 * Holds two pieces. FaceHttpData encodes a card record as UTF-8 JSON text instead of a binary
 * frame. HttpAcsFilter loads the configured AcsFilterBase subclass by name and asks it whether an
 * HTTP request may pass. Load must run before IsPassAcs to pick a filter; until then IsPassAcs
 * admits every request.
 */
using System.Text;
using System.Collections;
using System;
namespace WebServer
{
    public class FaceHttpData : TcpBaseData
    {
        #region 增加删除更新人员等数据
        public override byte[] AddCard(uint Index, String CardNo, string Pin, string Name, string QRCode, string ChinaCard, byte[] TZSelected, byte Status, System.DateTime StartTime, System.DateTime EnddTime, MPullPublicParam pp, Hashtable data = null)
        {
           
            Hashtable ht = new Hashtable();
            ht["Index"] = Index;
            ht["CardNo"] = CardNo;
            ht["Name"] = Name;
            ht["Status"] = Status;
            // QRCode is stored under the key photo. Pin and Phone are read from the optional data
            // table (the pin key is lowercase there) and become empty strings when data is null.
            ht["photo"] = QRCode;
            ht["China"] = ChinaCard;
            ht["StartTime"] = StartTime.ToString(AcsSystem.AcsTime.TimeLongFormat);
            ht["EnddTime"] = EnddTime.ToString(AcsSystem.AcsTime.TimeLongFormat);
            ht["Pin"] = APExternal.ToString(data != null ? data["pin"] : null, "");
            ht["Phone"] = APExternal.ToString(data != null ? data["Phone"] : null, "");
            string HttpJsonParams = APExternal.Encode(ht);
            byte[] data1 = Encoding.UTF8.GetBytes(HttpJsonParams);
            return data1;
        }

        #endregion
    }
    /// <summary>
    /// Http访问过滤
    /// </summary>
    public class HttpAcsFilter
    {
        public static AcsFilterBase acsFilterBase;
        static bool loadFailed;
        public static void Load()
        {
            try
            {
          
                loadFailed = false;
                string className = AcsSystem.GlobalAPConfig.HttpAcsFilter.DataModel.ClassName;
                // An empty class name leaves any filter from an earlier load in place. Any
                // exception sets loadFailed, which makes IsPassAcs refuse every request.
                if (className != "")
                {
                    acsFilterBase = GetObjByReflect<AcsFilterBase>(className);
                }
            }
            catch
            {
                loadFailed = true;
            }
        }
        /// <summary>
        /// 通过反射创建对象句柄
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="Name"></param>
        /// <returns></returns>
        static T GetObjByReflect<T>(string Name)
        {
            // The name is resolved inside this class's namespace, so AcsFilter1 becomes
            // WebServer.AcsFilter1. An unknown type gives null, while a type with no public
            // parameterless constructor, or one that is not a T, throws to Load.
            T t = default(T);
            try
            {
                string NamespaceStr = System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.Namespace;
                System.Type type = System.Type.GetType(NamespaceStr + "." + Name, true);
                t = (T)System.Activator.CreateInstance(type);
            }
            catch (System.TypeLoadException)
            {
                return default(T);
            }
            return t;
        }
        /// <summary>
        /// http访问过滤
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public static bool IsPassAcs(Hashtable data)
        {
            // A failed load refuses, a loaded filter decides, and with no filter the request is
            // admitted.
            if (loadFailed)
                return false;
            if (acsFilterBase != null)
                return acsFilterBase.IsPassAcs(data);
            return true;
        }
    }
}
