namespace AcsSystem.APConfigHandle.ConfigModel
{
    /// <summary>
    /// 是否开启缓存最近修改 -是否开启缓存最近修改 -是否开启自动清空缓存
    /// </summary>
    public class MIsOpenCacheEmpUpdate
    {

        /// <summary>
        ///  是否开启自动清空缓存
        /// </summary>
        public int IsOpen { get; set; }


        ///<summary>
        ///  时间间隔
        ///</summary>
        public int intervalTime { get; set; }


    }
}
