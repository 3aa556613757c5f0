/*
 * Holds the request bodies for batch permission setting and expiry download. Every list starts
 * empty, so an object built without those fields still has lists to loop over.
 */
using System.Collections.Generic;

namespace WebServer.ExternalData.Model
{
    /// <summary>
    /// 外部接口 SetBatchEmpAcs：批量给人员设权限
    /// </summary>
    public class MBatchEmpAcs
    {
        public List<DataItem> Data { get; set; } = new List<DataItem>();
    }

    /// <summary>
    /// 一组人员（EmpID）与权限组；AcsType "0"=AcsList 为权限组ID，"1"=权限组名称
    /// </summary>
    public class DataItem
    {
        public List<string> EmpIDList { get; set; } = new List<string>();
        public List<string> AcsList { get; set; } = new List<string>();
        /// <summary>
        /// An unset AcsType means AcsList holds permission group IDs.
        /// </summary>
        public string AcsType { get; set; } = "0";
    }

    /// <summary>
    /// 外部接口 DownloadEmpExpires：把卡号的有效期改为 Expires，下载到序列号指定的控制器
    /// </summary>
    public class MDownloadEmpExpires
    {
        public List<string> Cards { get; set; } = new List<string>();
        public List<string> Serials { get; set; } = new List<string>();
        /// <summary>
        /// Expires is kept as the raw string; nothing here checks its format.
        /// </summary>
        public string Expires { get; set; }
    }
}
