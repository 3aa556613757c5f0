/*
 * Base for the config nodes: GetData reads the node named NodeName from ConfigFileHandle's shared
 * table, adds any missing default keys and saves them, then runs the read hook. SetData puts new
 * data through the same fill and the write hook, saves it, and on success rebuilds the subclass
 * model and reloads the global config. Subclasses set NodeName and their defaults before calling
 * LoadData.
 */
using System.Collections;

namespace AcsSystem.APConfigHandle.BaseHandle
{
    public class APConfigBase
    {
        /// <summary>
        /// 节点名称
        /// </summary>
        protected string NodeName { get; set; }

        /// <summary>
        /// 节点数据
        /// </summary>
        protected Hashtable NodeData=new Hashtable();
        /// <summary>
        /// 默认节点数据
        /// </summary>
        protected Hashtable defaultNodeData = new Hashtable();

        public APConfigBase()
        {
        }

        protected virtual void LoadData()
        {
        }

        protected T Hashtable2Object<T>()
        {
            return DataConversion.Hashtable2Object<T>(GetData());
        }


        public System.Collections.Hashtable GetData()
        {
            NodeData = ConfigFileHandle.GetNodeData(NodeName);
            DataCheck();
            GetDataAesHandle();
            return NodeData;
        }

        public bool SetData(System.Collections.Hashtable data)
        {
            NodeData = data;
            DataCheck();
            SetDataAesHandle();
          
            var IsOk= ConfigFileHandle.SetNodeData(NodeName, NodeData);
            // On failure neither LoadData nor the global reload runs, so the models keep their old
            // values.
            if (IsOk)
            {
                LoadData();
                GlobalConfigDataLoad.Load();
            }
            return IsOk;
        }

        protected virtual void SetDataAesHandle()
        {

        }

        protected virtual void GetDataAesHandle()
        {

        }

        /// <summary>
        /// 数据检查
        /// </summary>
        private void DataCheck()
        {
            var Is_Change =false;
            // Adds only keys that are absent and saves once if any were added. For example,
            // defaults {isOpen "0", times ""} with stored {isOpen "1"} gain times "" and keep
            // isOpen "1".
            foreach (DictionaryEntry item in defaultNodeData)
            {
                if (!NodeData.ContainsKey(item.Key))
                {
                    NodeData[item.Key] = item.Value;
                    Is_Change = true;
                }
            }
            if (Is_Change)
            {
                ConfigFileHandle.SetNodeData(NodeName, NodeData);
            }
        }

    }
}
