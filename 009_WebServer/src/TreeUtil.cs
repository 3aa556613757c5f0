/*
 * Helpers for flat Hashtable row sets that represent trees: CloneClear dedupes and flattens rows,
 * and DataTree links rows into parent/child nodes by id and pid.
 */
using System.Collections;
using System.Collections.Generic;

namespace WebServer
{
    /// <summary>
    /// 行集工具（树形数据）
    /// </summary>
    public static class TreeUtil
    {
        /// <summary>
        /// 复制行集（每行浅拷贝），按 field 去重（保留第一行），并去掉各行的 children
        /// </summary>
        public static ArrayList CloneClear(ArrayList list, string field)
        {
            // A null list gives an empty list; rows that are not Hashtable are skipped.
            ArrayList ret = new ArrayList();
            if (list == null) return ret;
            HashSet<string> seen = new HashSet<string>();
            foreach (object o in list)
            {
                Hashtable row = o as Hashtable;
                if (row == null) continue;
                // HashSet.Add returns false for a repeated key, so only the first row per field
                // value survives, and rows whose field converts to the same text collide.
                if (!seen.Add(APExternal.ToString(row[field], ""))) continue;
                // Clone is shallow: nested values are still shared with the source row, but
                // removing children from the copy leaves the source row intact.
                Hashtable copy = (Hashtable)row.Clone();
                copy.Remove("children");
                ret.Add(copy);
            }
            return ret;
        }
    }

    /// <summary>
    /// 由 id/pid 行集建立的树：各节点的子节点放在 childrenField 中
    /// </summary>
    public class DataTree
    {
        readonly string idField, pidField, childrenField;
        /// <summary>
        /// id → copied node; a later row with the same id replaces an earlier one.
        /// </summary>
        readonly Dictionary<string, Hashtable> nodes = new Dictionary<string, Hashtable>();
        /// <summary>
        /// pid → nodes whose parent field holds that value, including pids with no matching node,
        /// so roots are found under their own pid such as "" or "0".
        /// </summary>
        readonly Dictionary<string, ArrayList> children = new Dictionary<string, ArrayList>();

        public DataTree(string idField, string pidField, string childrenField)
        {
            this.idField = idField;
            this.pidField = pidField;
            this.childrenField = childrenField;
        }

        /// <summary>
        /// 载入行集（每行复制为节点），建立父子关系
        /// </summary>
        public void LoadList(ArrayList list)
        {
            // Reloading discards the previous tree entirely.
            nodes.Clear();
            children.Clear();
            if (list == null) return;
            foreach (object o in list)
            {
                Hashtable row = o as Hashtable;
                if (row == null) continue;
                Hashtable node = (Hashtable)row.Clone();
                node[childrenField] = new ArrayList();
                nodes[APExternal.ToString(row[idField], "")] = node;
            }
            // Second pass, so a child is linked even when it appears before its parent in the
            // list.
            foreach (Hashtable node in nodes.Values)
            {
                string pid = APExternal.ToString(node[pidField], "");
                ArrayList sub;
                if (!children.TryGetValue(pid, out sub)) children[pid] = sub = new ArrayList();
                sub.Add(node);
                Hashtable parent;
                // A node whose pid equals its own id is not added to its own children.
                if (nodes.TryGetValue(pid, out parent) && !ReferenceEquals(parent, node))
                {
                    ((ArrayList)parent[childrenField]).Add(node);
                }
            }
        }

        /// <summary>
        /// id 的直接子节点（各自带下级 children）
        /// </summary>
        public ArrayList GetChildNodes(string id)
        {
            ArrayList sub;
            // Returns a new list holding the shared node objects; changing a returned node changes
            // the tree.
            return children.TryGetValue(id ?? "", out sub) ? new ArrayList(sub) : new ArrayList();
        }

        /// <summary>
        /// id 对应的节点，不存在时为空表
        /// </summary>
        public Hashtable GetNode(string id)
        {
            Hashtable node;
            // A missing id yields a fresh empty table that is not stored in the tree.
            return nodes.TryGetValue(id ?? "", out node) ? node : new Hashtable();
        }
    }
}
