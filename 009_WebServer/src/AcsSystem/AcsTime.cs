namespace AcsSystem
{
    /// <summary>
    /// 系统时间格式（界面、日志与 SQL 中统一使用）
    /// </summary>
    public static class AcsTime
    {
        /// <summary>
        /// 长时间格式：yyyy-MM-dd HH:mm:ss
        /// </summary>
        public static string TimeLongFormat = "yyyy-MM-dd HH:mm:ss";

        /// <summary>
        /// 短日期格式：yyyy-MM-dd
        /// </summary>
        public static string TimeShortFormat = "yyyy-MM-dd";

        /// <summary>
        /// 与 TimeShortFormat 对应的 SQL Server CONVERT 样式号（23 = yyyy-mm-dd），拼入 CONVERT(varchar(10), 字段, 样式)
        /// </summary>
        public static string SqlShortFormatType = "23";
    }
}
