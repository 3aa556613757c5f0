namespace AcsSystem.APConfigHandle.BaseHandle
{

    /// <summary>
    /// http定制化接口定制对象
    /// </summary>
    public class MHttpCardCustomized
    {
        /// <summary>
        /// 定制化文件
        /// </summary>
        public string ObjName { get; set; }


    }
}
