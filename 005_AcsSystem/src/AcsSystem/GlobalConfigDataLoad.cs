/*
 * Registry of callbacks that Load runs in registration order. Each callback is isolated, so a
 * failing one is logged and the rest still run.
 */
using System;
using System.Collections.Generic;

namespace AcsSystem
{
    /// <summary>
    /// 配置保存后重新加载的回调
    /// </summary>
    public class GlobalConfigDataLoad
    {
        static readonly List<Action> actions = new List<Action>();

        /// <summary>
        /// Duplicates are not filtered, so an action added twice runs twice.
        /// </summary>
        public static void AddAction(Action action)
        {
            lock (actions)
                actions.Add(action);
        }

        public static void Load()
        {
            Action[] list;
            // Copying under the lock lets callbacks run without holding it. A callback may call
            // AddAction during Load, and the new action runs on the next Load.
            lock (actions)
                list = actions.ToArray();
            foreach (Action action in list)
            {
                try
                {
                    action();
                }
                catch (Exception e)
                {
                    APConfigLog.SetLog("GlobalConfigDataLoad:" + e.Message);
                }
            }
        }
    }
}
