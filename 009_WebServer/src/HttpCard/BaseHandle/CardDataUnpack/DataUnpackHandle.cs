/*
 * Chooses which BaseDataUnpack to use from the HttpCardCustomized ObjName setting. An empty name
 * gives the base class. Otherwise the type named this namespace plus ObjName plus "DataUnpack" is
 * created by reflection, so "PRIVEZO" gives PRIVEZODataUnpack. A missing type, a type that is not
 * a BaseDataUnpack, or an exception all fall back to the base class, and each case is logged.
 */
using AcsSystem;
using System;
using System.Reflection;
using WebServer.HttpCard.Model;

namespace WebServer.HttpCard.BaseHandle.CardDataUnpack
{
    public class DataUnpackHandle
    {
        /// <summary>
        /// Each call creates a new instance, so the verifier fields of BaseDataUnpack are not
        /// shared between calls.
        /// </summary>
        public static BaseDataUnpack GetBaseDataUnpack()
        {
            BaseDataUnpack baseDataUnpack = null;
            string objName = GlobalAPConfig.HttpCardCustomized.DataModel.ObjName;
            if (objName == "")
            {
                baseDataUnpack = new BaseDataUnpack();
            }
            else
            {
                try
                {
                    TestLog.SetLog("DataUnpackHandle:" + objName);

                    string assemblyName = objName + "DataUnpack";
                    Assembly assembly = Assembly.GetExecutingAssembly();
                    object obj = assembly.CreateInstance(MethodBase.GetCurrentMethod().DeclaringType.Namespace + "." + assemblyName);
                    baseDataUnpack = obj as BaseDataUnpack;
                   
                    if (baseDataUnpack == null)
                    {
                        TestLog.SetLog("DataUnpackHandle:new BaseDataUnpack");
                        baseDataUnpack = new BaseDataUnpack();
                    }
                    return baseDataUnpack;
                }
                catch (Exception)
                {
                    TestLog.SetLog("DataUnpackHandle:new BaseDataUnpack");
                    baseDataUnpack = new BaseDataUnpack();
                }
            }
            return baseDataUnpack;
        }
    }
}
