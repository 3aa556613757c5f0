namespace AcsBS
{
    /// <summary>
    /// 黑名单 → ServiceInterface
    /// </summary>
	public class DaBlcklist
    {
        /// <summary>
        /// 移出黑名单
        /// </summary>
        public string RemoveBlcklist(object id)
        {
            return ServiceInterface.GetService().RemoveBlcklist(id);
        }
    }
}
