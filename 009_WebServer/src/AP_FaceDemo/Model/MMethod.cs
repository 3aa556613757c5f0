/*
 * Holds the protocol version and the method-name strings as static properties with private
 * setters, so only this class assigns them. The static constructor sets every value once, before
 * the class is first used. Each of the eighteen method names joins a Get or Set verb to an
 * operation with a dot, as in "Set.OpenDoor"; four are Get names and fourteen are Set names.
 */
namespace AP_FaceDemo.Model
{
    public static class MMethod
    {
        /// <summary>
        /// Runs once before any property is first read, so callers never see an unset name.
        /// </summary>
        static MMethod()
        {
            //传输协议版本
            Ver = "1.1";

            //心跳状态
            GetState = "Get.State";

            //设置IP配置信息
            SetIPConfig = "Set.IPConfig";

            //设置基础配置信息
            SetBaseConfig = "Set.BaseConfig";

            //获取基础配置信息
            GetBaseConfig = "Get.BaseConfig";

            //设置系统时间
            SetSystemTime = "Set.SystemTime";

            //设置秘钥
            SetSecretKey = "Set.SecretKey";

            //设置心跳接口URL
            SetHeartBeatURL = "Set.HeartBeatURL";

            //设置平台拉取信息接口URL
            SetQueryInfoURL = "Set.QueryInfoURL";

            //设置识别记录同步接口URL
            SetRecordURL = "Set.RecordURL";

            //设置设备重启
            SetDeviceRestart = "Set.DeviceRestart";

            //设置设备恢复出厂
            SetDeviceReset = "Set.DeviceReset";

            //设置开门
            SetOpenDoor = "Set.OpenDoor";

            //设置平台拉取信息时间间隔
            SetInfoAutoTime = "Set.InfoAutoTime";

            //设置通行人员信息
            SetAddPerson = "Set.AddPerson";
            //设置删除人员信息
            SetDeletePerson = "Set.DeletePerson";

            //设置获取人员库列表
            GetPagingPerson = "Get.PagingPerson";

            //设置获取人员信息
            GetPerson = "Get.Person";

            //设置识别记录同步模式
            SetRecord = "Set.Record";
        }

        #region 传输协议版本
        /// <summary>
        /// Ver is the protocol version, not a method name, so it does not follow the
        /// verb-dot-operation form.
        /// </summary>
        public static string Ver { get; private set; }
        #endregion

        #region 心跳状态
        public static string GetState { get; private set; }
        #endregion

        #region 设置IP配置信息
        public static string SetIPConfig { get; private set; }
        #endregion

        #region 设置基础配置信息
        public static string SetBaseConfig { get; private set; }
        #endregion

        #region 获取基础配置信息
        public static string GetBaseConfig { get; private set; }
        #endregion

        #region 设置系统时间
        public static string SetSystemTime { get; private set; }
        #endregion

        #region 设置秘钥
        public static string SetSecretKey { get; private set; }
        #endregion

        #region 设置心跳接口URL
        public static string SetHeartBeatURL { get; private set; }
        #endregion

        #region 设置平台拉取信息接口URL
        public static string SetQueryInfoURL { get; private set; }
        #endregion

        #region 设置识别记录同步接口URL
        /// <summary>
        /// "Set.RecordURL" here and "Set.Record" under SetRecord are distinct strings despite their
        /// similar property names.
        /// </summary>
        public static string SetRecordURL { get; private set; }
        #endregion

        #region 设置设备重启
        public static string SetDeviceRestart { get; private set; }
        #endregion

        #region 设置设备恢复出厂
        /// <summary>
        /// "Set.DeviceReset" and "Set.DeviceRestart" differ by only a few letters, so edits must
        /// keep the two apart.
        /// </summary>
        public static string SetDeviceReset { get; private set; }
        #endregion

        #region 设置开门
        public static string SetOpenDoor { get; private set; }
        #endregion

        #region 设置平台拉取信息时间间隔
        public static string SetInfoAutoTime { get; private set; }
        #endregion

        #region 设置通行人员信息
        public static string SetAddPerson { get; private set; }
        #endregion

        #region 设置删除人员信息
        public static string SetDeletePerson { get; private set; }
        #endregion

        #region 设置获取人员库列表
        public static string GetPagingPerson { get; private set; }
        #endregion

        #region 设置获取人员信息
        public static string GetPerson { get; private set; }
        #endregion

        #region 设置识别记录同步模式
        public static string SetRecord { get; private set; }
        #endregion
    }
}
