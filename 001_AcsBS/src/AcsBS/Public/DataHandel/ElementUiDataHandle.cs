/*
 * Turns a flat JSON array of records into nested TreeNode objects for an Element UI tree. ToTree
 * reads the id, parent id and label fields named by the caller, and picks the node whose id equals
 * allPid as the root. BulidTreeByRecursive then hangs under that root every node whose pid chain
 * leads to it.
 */
namespace AcsBS
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using System.Web;
    public class ElementUiDataHandle
    {
        /// <summary>
        /// TreeNode对象
        /// </summary>
        public class TreeNode
        {
            public TreeNode()
            {
                // Every constructor starts children as an empty list, so leaf nodes encode with an
                // empty children array rather than null.
                this.children = new List<TreeNode>();
            }
            public TreeNode(int id, String name, int parentId)
            {
                this.id = id;
                this.label = name;
                this.pid = parentId;
                this.children = new List<TreeNode>();
            }
            public TreeNode(int id, String name, TreeNode parent)
            {
                this.id = id;
                this.label = name;
                this.pid = parent.id;
                this.children = new List<TreeNode>();
            }

            /// <summary>
            /// 节点id
            /// </summary>
            public int id { get; set; }

            /// <summary>
            /// 节点父id
            /// </summary>
            public int pid { get; set; }

            /// <summary>
            /// 节点
            /// </summary>
            public string label { get; set; }

            /// <summary>
            /// 子节点
            /// </summary>
            public List<TreeNode> children { get; set; }
        }
        /// <summary>
        /// 递归造树
        /// </summary>
        /// <param name="treeNodes">要处理的list数据</param>
        /// <param name="resps">反递归没用，所以这个参数可有可无，但参数要占位</param>
        /// <param name="pID">传入1开始递归</param>
        /// <returns></returns>
        public static List<TreeNode> BulidTreeByRecursive(List<TreeNode> treeNodes, List<TreeNode> resps, int pID)
        {
            resps = new List<TreeNode>();
            // Each level scans the whole input, so the work grows with the square of the node
            // count. The pid links must form no cycle: a node whose pid equals its own id becomes
            // its own child and recurses until the stack overflows.
            List<TreeNode> nodes = treeNodes.Where(c => c.pid == pID).ToList();
            for (var i = 0; i < nodes.Count; i++)
            {
                TreeNode tree = new TreeNode();
                tree.id = nodes[i].id;
                tree.pid = nodes[i].pid;
                tree.label = nodes[i].label;
                tree.children = BulidTreeByRecursive(treeNodes, resps, tree.id);

                resps.Add(tree);
            }

            return resps;
        }
        /// <param name="json"></param>
        /// <param name="pid">父ID字段名</param>
        /// <param name="id">自己ID字段名</param>
        /// <param name="name">显示名字段名</param>
        /// <param name="allPid">总父ID</param>
        /// <returns></returns>
        public static string ToTree(string json,string pid,string id,string name,int allPid=-1)
        {
            ArrayList al = APExternal.ToArrayList(json);
            var list = new List<TreeNode>();
            var topList = new List<TreeNode>();
            foreach (Hashtable hashtable in al)
            {
                TreeNode node = new TreeNode();
                // id and pid go through int.Parse, so a missing or non-numeric field throws.
                node.id = int.Parse(hashtable[id].ToString());
                node.label = APExternal.ToString(hashtable[name],"");
                node.pid = int.Parse(hashtable[pid].ToString());
                list.Add(node);
                // Example: records {id 1, pid 0, A} and {id 2, pid 1, B} with allPid 1 make A the
                // root and B its only child.
                if (node.id == allPid)
                {
                    topList.Add(node);
                }
            }
            var list1 = BulidTreeByRecursive(list, new List<TreeNode>(), allPid);

            // At least one record must have an id equal to allPid, or this index throws. When
            // several do, only the first gets the children, though all of them are encoded.
            topList[0].children = list1;
            return APExternal.Encode(topList);

        }

        
    }
}
