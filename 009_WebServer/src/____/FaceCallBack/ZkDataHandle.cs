using AcsSystem.APConfigHandle.BaseHandle;
using AcsSystem.APConfigHandle.ControlConfigHandle.DeviceData;
using AcsSystem.APConfigHandle.ControlConfigHandle.EmployeeData;
using AcsSystem.APConfigHandle.ControlConfigHandle.VisitorData;
using AcsSystem.TcpBS;
using AcsSystem.THB.Visitor.Handle;
using System.Collections;

namespace WebServer.FaceCallBack
{
    public class ZkDataHandle : DataHandle
    {
        public override Hashtable DataToHashtable(string json)
        {
            if (string.IsNullOrEmpty(json))
            {
                return null;
            }
            Hashtable hashtable = AcsSystem.APExternal.JsonToModel<Hashtable>(json);
            Hashtable combox = new Hashtable();
            combox["ip"] = hashtable["ip"].ToString();
            combox["time"] = hashtable["time"].ToString();
            combox["id"] = hashtable["userid"].ToString();
            return combox;
        }
    }
}
