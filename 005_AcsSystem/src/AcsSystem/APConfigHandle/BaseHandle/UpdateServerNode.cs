/*
 * Sets up the UpdateServer node with string defaults for ServerPort, Version and ServerIP, port
 * 9526 included. It then calls LoadData so that DataModel becomes an MUpdateServer produced by
 * Hashtable2Object.
 */
using AcsSystem.APConfigHandle.ConfigModel;
using System;

namespace AcsSystem.APConfigHandle.BaseHandle
{
    public class UpdateServerNode : APConfigBase
    {
        public MUpdateServer DataModel = new MUpdateServer();
        public UpdateServerNode()
        {
            NodeName = "UpdateServer";
            defaultNodeData["ServerPort"] = "9526";
            defaultNodeData["Version"] = "v1.1";
            defaultNodeData["ServerIP"] = "192.168.1.1";
            LoadData();
        }
        protected override void LoadData()
        {
            DataModel = Hashtable2Object<MUpdateServer>();
        }
    }
}
