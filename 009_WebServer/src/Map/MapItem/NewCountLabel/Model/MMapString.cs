/*
 * Holds a count label's display and behaviour settings, deserialized from the MapString JSON
 * column, with every value kept as a string. The handlers either compare these strings directly
 * ("1" flags, "in"/"out"/"all" for Field) or convert them with APExternal helpers that take
 * defaults.
 */
namespace WebServer.Map.MapItem.NewCountLabel.Model
{
    public class MMapString
    {
        public MMapString()
        {
            // A new instance starts with these defaults. Field "1" falls into the card handler's
            // default branch, which counts reader 0 the same way as "in".
            Field = "1";
            BeginValue = "0";
        }
        /// <summary>
        /// 名称
        /// </summary>
        public string Name
        {
            get;
            set;
        }

        /// <summary>
        /// 显示标签
        /// </summary>
        public string Field
        {
            get;
            set;
        }
        /// <summary>
        /// 标签启用值统计
        /// </summary>
        public string BeginValue
        {
            get;
            set;
        }

        /// <summary>
        /// 开始时间
        /// </summary>
        public string BeginTime
        {
            get;
            set;
        }
        /// <summary>
        /// 持续天数
        /// </summary>
        public string FrmToDay
        {
            get;
            set;
        }
        /// <summary>
        /// 剔除重复数据
        /// </summary>
        public string CancelSame
        {
            get;
            set;
        }
        /// <summary>
        /// 刷卡进入有效
        /// </summary>
        public string DvReCard
        {
            // The handlers test for the exact string "1". With it, an event from a reader other
            // than the counting reader skips this label entirely; otherwise the event still
            // reaches the label, and in the base handler that removes the person.
            get;
            set;
        } 
        /// <summary>
        /// 统计方式
        /// </summary>
        public string CountType
        {
            get;
            set;
        }
        /// <summary>
        /// 输出值
        /// </summary>
        public string OutValue
        {
            // The in-control handler parses this as an integer with default 10. When the distinct
            // headcount reaches it, the handler calls controllers with the forbidding branch;
            // below it, with the allowing branch.
            get;
            set;
        }
        /// <summary>
        /// 输出报警
        /// </summary>
        public string OutputAlarm
        {
            // When this converts to the integer 1, the in-control handler also switches controller
            // alarms on at the limit and off below it.
            get;
            set;
        }
        public string AlarmItem
        {
            get;
            set;
        }

        public string TagerLock
        {
            get;
            set;
        }

        

        /// <summary>
        /// 标签字体大小
        /// </summary>
        public string size
        {
            get;
            set;
        }
        /// <summary>
        /// 标签字体
        /// </summary>
        public string font
        {
            get;
            set;
        }
        /// <summary>
        /// 标签字体颜色
        /// </summary>
        public string color
        {
            get;
            set;
        }
        /// <summary>
        /// 标签样式
        /// </summary>
        public string css
        {
            get;
            set;
        }
        /// <summary>
        /// 卡钮个数
        /// </summary>
        public string Groups
        {
            // Sent to controllers as a byte. Values over 255 make the byte conversion throw, and
            // the handler catches and logs this for each controller.
            get;
            set;
        }
        /// <summary>
        /// 区域转移模式
        /// </summary>
        public string BoundaryMode
        {
            get;
            set;
        }
        /// <summary>
        /// 进出是否在同区域中
        /// </summary>
        public string IsBoundary
        {
            // The area handler checks for the exact string "1". With it, a swipe on any reader
            // other than 0 removes the person without adding them back.
            get;
            set;
        }
        /// <summary>
        /// 同部门不计数
        /// </summary>
        public string IsNotCountDept
        {
            // The base handler reads this with APExternal.ToBoolean and, when it is set, ignores
            // every person whose DeptID is non-zero.
            get;
            set;
        }

        /// <summary>
        /// 区域禁止进出时，是否同时锁死门下的人
        /// </summary>
        public string LockDepartment
        {
            // Copied to the controller's data only when the limit is reached; dropping below the
            // limit leaves the last copied value in place.
            get;
            set;
        }
    }
}
