/*
 * Runs an optional customer-specific action after an employee is added or changed. On the first
 * call it reads the configured name once and creates the matching subclass by reflection. Every
 * later call passes EmpID and type on to that instance, or does nothing when there is none.
 */
using System;
using System.Reflection;

namespace WebServer.BaseTask.CustomizedTask.EmpUpdate
{
    /// <summary>
    /// 人员新增/修改后的定制任务：Ap.config 的 CustomizedEmpUpdate 节点名（ObjName）选择本命名空间下的
    /// 子类 "{ObjName}EmpUpdateTask"；未定制时不做任何事
    /// </summary>
    public abstract class BaseCustomizingEmpUpdateTask
    {
        private static BaseCustomizingEmpUpdateTask current;
        private static bool loaded;

        /// <summary>
        /// 执行一个人员（EmpID）的定制任务，type：0 新增，1 修改
        /// </summary>
        public static void TaskExecute(string EmpID, int type)
        {
            try
            {
                // loaded is set before the lookup, so a missing class or a failed CreateInstance
                // is never retried; current stays null and later calls do nothing.
                if (!loaded)
                {
                    loaded = true;
                    string name = System.Configuration.ConfigurationManager.AppSettings["CustomizedEmpUpdate"] ?? "";
                    if (name != "")
                    {
                        // For example, the name "Demo" resolves to
                        // WebServer.BaseTask.CustomizedTask.EmpUpdate.DemoEmpUpdateTask. If the
                        // type is not found, or is not a subclass, the result is null.
                        current = Assembly.GetExecutingAssembly().CreateInstance(
                            typeof(BaseCustomizingEmpUpdateTask).Namespace + "." + name + "EmpUpdateTask") as BaseCustomizingEmpUpdateTask;
                    }
                }
                if (current != null) current.Execute(EmpID, type);
            }
            catch (Exception ex)
            {
                // Errors are logged and not rethrown, so the employee save that triggered the task
                // is not interrupted.
                WebServerLog.SetLog("BaseCustomizingEmpUpdateTask:" + ex.Message);
            }
        }

        protected abstract void Execute(string EmpID, int type);
    }
}
