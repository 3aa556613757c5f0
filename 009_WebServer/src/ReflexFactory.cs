/*
 * Picks the command builder for a controller type by reflection and caches it in a static
 * Hashtable keyed by the type number as a string. An enum name with two underscore-separated
 * parts, such as A_B, maps to class SealTypeB in this namespace. A missing class falls back to
 * TcpBaseData, which is also cached.
 */
using System;
using System.Collections;
using System.Reflection;

namespace WebServer
{
    public class ReflexFactory
    {
        static Hashtable SealTypeList = new Hashtable();
        public static object GetTcpBaseData(int controllerType)
        {
            object objsealtype = SealTypeList[controllerType.ToString()];
            if (objsealtype != null)
            {
                return objsealtype;
            }
            else
            {
                string tname = Enum.GetName(typeof(TControlType), controllerType);
                string[] names = tname.Split('_');
                // Names not in two parts get a new, uncached TcpBaseData on every call.
                if (names.Length == 2)
                {
                    tname = "SealType" + names[1].ToString();
                    Assembly assembly = Assembly.GetExecutingAssembly();
                    objsealtype = assembly.CreateInstance(MethodBase.GetCurrentMethod().DeclaringType.Namespace + "." + tname);
                    if (objsealtype == null)
                    {
                        objsealtype = new TcpBaseData();
                    }
                    SealTypeList[controllerType.ToString()] = objsealtype;
                    return objsealtype;

                }
                else
                {
                    return new TcpBaseData();
                }
            }
        }

    }
}
