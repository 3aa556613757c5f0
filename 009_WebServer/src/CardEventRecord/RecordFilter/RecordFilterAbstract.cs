using WebServer.CardEventRecord.Model;

namespace WebServer.CardEventRecord.RecordFilter
{
    /// <summary>
    /// 记录过滤抽象类
    /// </summary>
    public abstract class RecordFilterAbstract
    {
        /// <summary>
        /// 是否满足过滤条件，如果满足则需要过滤
        /// </summary>
        /// <param name="mte"></param>
        /// <returns></returns>
        public abstract bool IsFilter(MTEvent mte);
    }
}
