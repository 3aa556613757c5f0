/*
 * Configuration model whose only property is a class name string.
 */
namespace AcsSystem.APConfigHandle.ConfigModel
{
    /// <summary>
    /// http通讯过滤
    /// </summary>
    public class MHttpAcsFilter
    {
        public string ClassName { get; set; }
    }
}
