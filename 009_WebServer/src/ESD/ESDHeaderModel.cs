/*
 * Holds fixed column definitions for ESD and attendance reports. There are six lists, each an
 * ordered set of Hashtables with header (display text), field (data column name) and value keys.
 * The static constructor fills every list once, on first use of the class, and each getter hands
 * out that same list. Static field initializers run before the constructor body, so the lists
 * declared below already exist when it adds to them.
 */
using System.Collections;

namespace WebServer.ESD
{
    /// <summary>
    /// ESD标题
    /// </summary>
    public static class ESDHeaderModel
    {
        /// <summary>
        /// 构造函数
        /// </summary>
        static ESDHeaderModel()
        {
            // Add order is the column order of the detailed event report (17 columns). It runs
            // from event time and location through employee data to the four ESD readings, the
            // mode and the result.
            Detailed.Add(GetHeader("时间", "EventTime"));
            Detailed.Add(GetHeader("位置", "DoorName"));
            Detailed.Add(GetHeader("设备", "ControlName"));
            Detailed.Add(GetHeader("事件", "Event"));
            Detailed.Add(GetHeader("工号", "EmployeeCode"));
            Detailed.Add(GetHeader("姓名", "EmployeeName"));
            Detailed.Add(GetHeader("性别", "Sex"));
            Detailed.Add(GetHeader("卡号", "CardNo"));
            Detailed.Add(GetHeader("权限", "AccessName"));
            Detailed.Add(GetHeader("部门", "DeptName"));
            Detailed.Add(GetHeader("职务", "JobName"));
            Detailed.Add(GetHeader("手腕值(M)", "Hand"));
            Detailed.Add(GetHeader("D手腕值(M)", "DHand"));
            Detailed.Add(GetHeader("左鞋值(M)", "LeftShoes"));
            Detailed.Add(GetHeader("右鞋值(M)", "RightShoes"));
            Detailed.Add(GetHeader("ESD模式", "TestRange"));
            Detailed.Add(GetHeader("测试结果", "TestResult"));


            // The pass-count report (9 columns) groups by access, door, device, department, job
            // and ESD mode. It then gives total, tested and untested head counts.
            NumberQualified.Add(GetHeader("权限", "AccessName"));
            NumberQualified.Add(GetHeader("位置", "DoorName"));
            NumberQualified.Add(GetHeader("设备", "ControlName"));
            NumberQualified.Add(GetHeader("部门", "DeptName"));
            NumberQualified.Add(GetHeader("职务", "JobName"));
            NumberQualified.Add(GetHeader("ESD模式", "TestRange"));
            NumberQualified.Add(GetHeader("总人数", "CountTestNumber"));
            NumberQualified.Add(GetHeader("已刷卡人数", "TestNumber"));
            NumberQualified.Add(GetHeader("未刷卡人数", "NoTestNumber"));


            // The untested-staff list (8 columns) reads the ESD mode from field ESDName, where the
            // other ESD reports use TestRange.
            NoTestNumber.Add(GetHeader("权限", "AccessName"));
            NoTestNumber.Add(GetHeader("部门", "DeptName"));
            NoTestNumber.Add(GetHeader("职务", "JobName"));
            NoTestNumber.Add(GetHeader("ESD模式", "ESDName"));
            NoTestNumber.Add(GetHeader("工号", "EmployeeCode"));
            NoTestNumber.Add(GetHeader("姓名", "EmployeeName"));
            NoTestNumber.Add(GetHeader("性别", "Sex"));
            NoTestNumber.Add(GetHeader("卡号", "CardNo"));

            // The swipe-count report (10 columns) lists each employee with total swipes, entry
            // swipes, passed entry tests and exit swipes.
            CardTestCount.Add(GetHeader("部门", "DeptName"));
            CardTestCount.Add(GetHeader("职务", "JobName"));
            CardTestCount.Add(GetHeader("工号", "EmployeeCode"));
            CardTestCount.Add(GetHeader("姓名", "EmployeeName"));
            CardTestCount.Add(GetHeader("性别", "Sex"));
            CardTestCount.Add(GetHeader("卡号", "CardNo"));
            CardTestCount.Add(GetHeader("刷卡次数", "CardCount"));
            CardTestCount.Add(GetHeader("进门刷卡次数", "InNumber"));
            CardTestCount.Add(GetHeader("进门测试通过次数", "PASSNumber"));
            CardTestCount.Add(GetHeader("出门刷卡次数", "OutNumber"));



            // The test summary (10 columns) shares its first six grouping fields with the
            // pass-count report. It adds test, OK and NG counts, and the pass-rate field
            // TestResult.
            Qualified.Add(GetHeader("权限", "AccessName"));
            Qualified.Add(GetHeader("位置", "DoorName"));
            Qualified.Add(GetHeader("设备", "ControlName"));
            Qualified.Add(GetHeader("部门", "DeptName"));
            Qualified.Add(GetHeader("职务", "JobName"));
            Qualified.Add(GetHeader("ESD模式", "TestRange"));
            Qualified.Add(GetHeader("测试人次", "TestNumber"));
            Qualified.Add(GetHeader("OK人次", "PASSNumber"));
            Qualified.Add(GetHeader("NG人次", "NGNumber"));
            Qualified.Add(GetHeader("合格率", "TestResult"));



            // The attendance detail (32 columns) covers employee data, up to three scheduled
            // periods and three clock times, and late, early-leave, absence and overtime values
            // with their counts. It ends with leave and trip approval and a note.
            KQDetailed.Add(GetHeader("编号", "EmployeeID"));
            KQDetailed.Add(GetHeader("工号", "EmployeeCode"));
            KQDetailed.Add(GetHeader("姓名", "EmployeeName"));
            KQDetailed.Add(GetHeader("工作时间", "WorkTime"));
            KQDetailed.Add(GetHeader("英文名", "EnglishName"));
            KQDetailed.Add(GetHeader("部门", "DeptName"));
            KQDetailed.Add(GetHeader("职位", "JobName"));
            KQDetailed.Add(GetHeader("状态", "strEmpEnable"));
            KQDetailed.Add(GetHeader("日期", "KQDate"));
            KQDetailed.Add(GetHeader("星期", "week"));
            KQDetailed.Add(GetHeader("时间段1", "Time1"));
            KQDetailed.Add(GetHeader("时间段2", "Time2"));
            KQDetailed.Add(GetHeader("时间段3", "Time3"));
            KQDetailed.Add(GetHeader("设置", "strTimeisAuto"));
            KQDetailed.Add(GetHeader("来源", "FieldName"));
            KQDetailed.Add(GetHeader("考核规则", "KQPoName"));
            KQDetailed.Add(GetHeader("打卡时间1", "clock1"));
            KQDetailed.Add(GetHeader("打卡时间2", "clock2"));
            KQDetailed.Add(GetHeader("打卡时间3", "clock3"));
            KQDetailed.Add(GetHeader("迟到", "CD"));
            KQDetailed.Add(GetHeader("早退", "ZT"));
            KQDetailed.Add(GetHeader("旷工", "KG"));
            KQDetailed.Add(GetHeader("迟到次数", "CDNum"));
            KQDetailed.Add(GetHeader("早退次数", "ZTNum"));
            KQDetailed.Add(GetHeader("旷工次数", "KGNum"));
            KQDetailed.Add(GetHeader("加班", "JB"));
            KQDetailed.Add(GetHeader("加班次数", "JBNum"));
            KQDetailed.Add(GetHeader("请假事由", "RecessSource"));
            KQDetailed.Add(GetHeader("请假批准", "isKQRecess"));
            KQDetailed.Add(GetHeader("出差", "CHC"));
            KQDetailed.Add(GetHeader("出差批准", "isKQEvect"));
            KQDetailed.Add(GetHeader("注释", "Note"));


        }

        /// <summary>
        /// 获取表头
        /// </summary>
        private static Hashtable GetHeader(string header, string field, string value = "")
        {
            // The constructor never passes value, so every header carries an empty value.
            var m = new Hashtable();
            m["header"] = header;
            m["field"] = field;
            m["value"] = value;
            return m;
        }

        /// <summary>
        /// Each list below is returned by reference. A caller that adds, removes or edits entries
        /// changes the headers every later caller sees.
        /// </summary>
        private static ArrayList Detailed = new ArrayList();
        private static ArrayList NumberQualified = new ArrayList();
        private static ArrayList NoTestNumber = new ArrayList();
        private static ArrayList CardTestCount = new ArrayList();
        private static ArrayList Qualified = new ArrayList();
        private static ArrayList KQDetailed = new ArrayList();

        /// <summary>
        /// 获取详细的报表列头
        /// </summary>
        public static ArrayList GetDetailed()
        {
            return Detailed;
        }

        /// <summary>
        /// 获取合格率的报表列头
        /// </summary>
        public static ArrayList GetNumberQualified()
        {
            return NumberQualified;
        }


        /// <summary>
        /// 未刷卡人数
        /// </summary>
        public static ArrayList GetNoTestNumber()
        {
            return NoTestNumber;
        }

        /// <summary>
        /// 刷卡次数
        /// </summary>
        public static ArrayList GetCardTestCount()
        {
            return CardTestCount;
        }


        /// <summary>
        /// 测试人次统汇总
        /// </summary>
        public static ArrayList GetQualified()
        {
            return Qualified;
        }


        /// <summary>
        /// ESD考勤统计
        /// </summary>
        public static ArrayList GetKQDetailed()
        {
            return KQDetailed;
        }

    }
}
