namespace WebServer
{
    /// <summary>
    /// 门禁判断用到的常量 (TBaseCode: using static WebServer.TDoor)
    /// </summary>
    public static class TDoor
    {
        /// <summary>
        /// 软件判断权限的事件类型 (TEventType.EventID)
        /// </summary>
        public static class UserVariant
        {
            /// <summary>进门(合法刷卡,读头进)</summary>
            public const byte EnterDoor = 11;
            /// <summary>出门(合法刷卡,读头出)</summary>
            public const byte ExitDoor = 10;
            /// <summary>无此门权限(初始权限不合法)</summary>
            public const byte InvalidDoor = 55;
            /// <summary>非法卡(无此人/停用/删除)</summary>
            public const string InvalidCardNo = "1";
            /// <summary>不在有效期/时段内</summary>
            public const string InvalidTZ = "3";
            /// <summary>进门次数已到</summary>
            public const string LimitEnterDoor = "88";
            /// <summary>出门次数已到</summary>
            public const string LimitExitDoor = "89";
            /// <summary>进门反潜回(重复进)</summary>
            public const string EntryRepeat = "6";
            /// <summary>出门反潜回(重复出)</summary>
            public const string ExitRepeat = "7";
        }
    }
}
