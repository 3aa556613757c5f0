/*
 * Sets up the BackupDB node with OpenBackup "0" and empty times, interval and path. LoadData runs
 * last in the constructor, after the node name and defaults are in place, so DataModel becomes an
 * MBackupDB.
 */
using AcsSystem.APConfigHandle.ConfigModel;

namespace AcsSystem.APConfigHandle.BaseHandle
{
    public class BackupDBNode : APConfigBase
    {
        public MBackupDB DataModel = new MBackupDB();
        public BackupDBNode()
        {
            NodeName = "BackupDB";
            defaultNodeData["OpenBackup"] = "0";
            defaultNodeData["times"] = "";
            defaultNodeData["interval"] = "";
            defaultNodeData["path"] = "";
            LoadData();
        }
        protected override void LoadData()
        {
            DataModel = Hashtable2Object<MBackupDB>();
        }

    }
}
