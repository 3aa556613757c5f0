/*
 * Exposes each message text as a read-only string property backed by a key in the Language section
 * of zh-CN/zh-CN.ini in the application directory. Every getter calls LIniFile.GetString with its
 * key, so each access reads the file again through the Windows API. Nothing is cached, and an edit
 * to the file shows on the next read. A missing file or key gives an empty string rather than an
 * error. A subclass changes only the file, by replacing ResourceManager in its constructor.
 */
using System;
using System.Text;

namespace AcsLanguage
{
    public class Chinese__Simplified_ : ILanguage
    {
        /// <summary>
        /// Public and reassignable: English__Simplified_ replaces it in its constructor, and any
        /// holder of the object can point every property at another file.
        /// </summary>
        public LIniFile ResourceManager;

        /// <summary>
        /// Only sets up the reader; nothing is read until a property is accessed, and a missing
        /// file is not detected here.
        /// </summary>
        public Chinese__Simplified_()
        {
            // This file sits in a zh-CN folder in the application directory, apart from the INI
            // folder that ChangeLang reads, so the two lookup paths use separate files.
            string fileName = AppDomain.CurrentDomain.BaseDirectory + "zh-CN//zh-CN.ini";
            ResourceManager = new LIniFile(fileName);
        }

        #region 信息显示
        /// <summary>
        /// Reading AllData twice reads the file twice, and an absent AllData key returns an empty
        /// string both times.
        /// </summary>
        public string AllData { get { return ResourceManager.GetString("AllData"); } }
        /// <summary>
        /// Area, controller, department, job, user and video keys follow a Subject_Action naming
        /// pattern. Each key string must match its INI entry, and the Windows profile API compares
        /// key names without regard to case.
        /// </summary>
        public string Area_Add { get { return ResourceManager.GetString("Area_Add"); } }
        public string Area_Del { get { return ResourceManager.GetString("Area_Del"); } }
        public string Area_Edit { get { return ResourceManager.GetString("Area_Edit"); } }
        public string Asc_Del { get { return ResourceManager.GetString("Asc_Del"); } }
        /// <summary>
        /// The Auth_Fun keys carry three-digit numbers with gaps: 000 to 008, 016 to 025, 032 to
        /// 036, 048, 064, 065, 080 to 086, 096 to 104, 112, and 128 to 130. Only these numbers have
        /// properties, so a new one needs both a getter here and a matching INI key.
        /// </summary>
        public string Auth_Fun000 { get { return ResourceManager.GetString("Auth_Fun000"); } }
        public string Auth_Fun001 { get { return ResourceManager.GetString("Auth_Fun001"); } }
        public string Auth_Fun002 { get { return ResourceManager.GetString("Auth_Fun002"); } }
        public string Auth_Fun003 { get { return ResourceManager.GetString("Auth_Fun003"); } }
        public string Auth_Fun004 { get { return ResourceManager.GetString("Auth_Fun004"); } }
        public string Auth_Fun005 { get { return ResourceManager.GetString("Auth_Fun005"); } }
        public string Auth_Fun006 { get { return ResourceManager.GetString("Auth_Fun006"); } }
        public string Auth_Fun007 { get { return ResourceManager.GetString("Auth_Fun007"); } }
        public string Auth_Fun008 { get { return ResourceManager.GetString("Auth_Fun008"); } }
        public string Auth_Fun016 { get { return ResourceManager.GetString("Auth_Fun016"); } }
        public string Auth_Fun017 { get { return ResourceManager.GetString("Auth_Fun017"); } }
        public string Auth_Fun018 { get { return ResourceManager.GetString("Auth_Fun018"); } }
        public string Auth_Fun019 { get { return ResourceManager.GetString("Auth_Fun019"); } }
        public string Auth_Fun020 { get { return ResourceManager.GetString("Auth_Fun020"); } }
        public string Auth_Fun021 { get { return ResourceManager.GetString("Auth_Fun021"); } }
        public string Auth_Fun022 { get { return ResourceManager.GetString("Auth_Fun022"); } }
        public string Auth_Fun023 { get { return ResourceManager.GetString("Auth_Fun023"); } }
        public string Auth_Fun024 { get { return ResourceManager.GetString("Auth_Fun024"); } }
        public string Auth_Fun025 { get { return ResourceManager.GetString("Auth_Fun025"); } }
        public string Auth_Fun032 { get { return ResourceManager.GetString("Auth_Fun032"); } }
        public string Auth_Fun033 { get { return ResourceManager.GetString("Auth_Fun033"); } }
        public string Auth_Fun034 { get { return ResourceManager.GetString("Auth_Fun034"); } }
        public string Auth_Fun035 { get { return ResourceManager.GetString("Auth_Fun035"); } }
        public string Auth_Fun036 { get { return ResourceManager.GetString("Auth_Fun036"); } }
        public string Auth_Fun048 { get { return ResourceManager.GetString("Auth_Fun048"); } }
        public string Auth_Fun064 { get { return ResourceManager.GetString("Auth_Fun064"); } }
        public string Auth_Fun065 { get { return ResourceManager.GetString("Auth_Fun065"); } }
        public string Auth_Fun080 { get { return ResourceManager.GetString("Auth_Fun080"); } }
        public string Auth_Fun081 { get { return ResourceManager.GetString("Auth_Fun081"); } }
        public string Auth_Fun082 { get { return ResourceManager.GetString("Auth_Fun082"); } }
        public string Auth_Fun083 { get { return ResourceManager.GetString("Auth_Fun083"); } }
        public string Auth_Fun084 { get { return ResourceManager.GetString("Auth_Fun084"); } }
        public string Auth_Fun085 { get { return ResourceManager.GetString("Auth_Fun085"); } }
        public string Auth_Fun086 { get { return ResourceManager.GetString("Auth_Fun086"); } }
        public string Auth_Fun096 { get { return ResourceManager.GetString("Auth_Fun096"); } }
        public string Auth_Fun097 { get { return ResourceManager.GetString("Auth_Fun097"); } }
        public string Auth_Fun098 { get { return ResourceManager.GetString("Auth_Fun098"); } }
        public string Auth_Fun099 { get { return ResourceManager.GetString("Auth_Fun099"); } }
        public string Auth_Fun100 { get { return ResourceManager.GetString("Auth_Fun100"); } }
        public string Auth_Fun101 { get { return ResourceManager.GetString("Auth_Fun101"); } }
        public string Auth_Fun102 { get { return ResourceManager.GetString("Auth_Fun102"); } }
        public string Auth_Fun103 { get { return ResourceManager.GetString("Auth_Fun103"); } }
        public string Auth_Fun104 { get { return ResourceManager.GetString("Auth_Fun104"); } }
        public string Auth_Fun112 { get { return ResourceManager.GetString("Auth_Fun112"); } }
        public string Auth_Fun128 { get { return ResourceManager.GetString("Auth_Fun128"); } }
        public string Auth_Fun129 { get { return ResourceManager.GetString("Auth_Fun129"); } }
        public string Auth_Fun130 { get { return ResourceManager.GetString("Auth_Fun130"); } }
        /// <summary>
        /// An absent Card_NotExist key returns an empty string, which callers cannot tell apart
        /// from an entry deliberately left empty.
        /// </summary>
        public string Card_NotExist { get { return ResourceManager.GetString("Card_NotExist"); } }
        public string Cntrl_Add { get { return ResourceManager.GetString("Cntrl_Add"); } }
        public string Cntrl_Del { get { return ResourceManager.GetString("Cntrl_Del"); } }
        public string Cntrl_Edit { get { return ResourceManager.GetString("Cntrl_Edit"); } }
        public string Cntrl_NotExist { get { return ResourceManager.GetString("Cntrl_NotExist"); } }
        public string Cntrl_SameSerial { get { return ResourceManager.GetString("Cntrl_SameSerial"); } }
        public string Dept_Add { get { return ResourceManager.GetString("Dept_Add"); } }
        public string Dept_Del { get { return ResourceManager.GetString("Dept_Del"); } }
        public string Dept_Edit { get { return ResourceManager.GetString("Dept_Edit"); } }
        public string Door_Edit { get { return ResourceManager.GetString("Door_Edit"); } }
        /// <summary>
        /// Each Down_ key is read on its own, so a file lacking some of them gives empty strings
        /// for just those properties.
        /// </summary>
        public string Down_Controller { get { return ResourceManager.GetString("Down_Controller"); } }
        public string Down_DoorData { get { return ResourceManager.GetString("Down_DoorData"); } }
        public string Down_OneCard { get { return ResourceManager.GetString("Down_OneCard"); } }
        public string Down_Ready { get { return ResourceManager.GetString("Down_Ready"); } }
        public string Down_RemoveTZ { get { return ResourceManager.GetString("Down_RemoveTZ"); } }
        public string Down_TZData { get { return ResourceManager.GetString("Down_TZData"); } }
        public string Down_UpdateTime { get { return ResourceManager.GetString("Down_UpdateTime"); } }
        public string Emp_Add { get { return ResourceManager.GetString("Emp_Add"); } }
        public string Emp_Edit { get { return ResourceManager.GetString("Emp_Edit"); } }
        public string Emp_SameCard { get { return ResourceManager.GetString("Emp_SameCard"); } }
        public string Emp_SameCode { get { return ResourceManager.GetString("Emp_SameCode"); } }
        public string Emp_SamePerCode { get { return ResourceManager.GetString("Emp_SamePerCode"); } }
        /// <summary>
        /// Like every getter, Export2Excel needs the file present at each call; if the file is
        /// removed while the program runs, all properties return empty strings.
        /// </summary>
        public string Export2Excel { get { return ResourceManager.GetString("Export2Excel"); } }
        public string Job_Add { get { return ResourceManager.GetString("Job_Add"); } }
        public string Job_Del { get { return ResourceManager.GetString("Job_Del"); } }
        public string Job_Edit { get { return ResourceManager.GetString("Job_Edit"); } }
        /// <summary>
        /// The sms_ keys are listed in string order, with sms_10 before sms_2; the order has no
        /// effect, because each getter names its key directly.
        /// </summary>
        public string sms_0 { get { return ResourceManager.GetString("sms_0"); } }
        public string sms_1 { get { return ResourceManager.GetString("sms_1"); } }
        public string sms_10 { get { return ResourceManager.GetString("sms_10"); } }
        public string sms_11 { get { return ResourceManager.GetString("sms_11"); } }
        public string sms_12 { get { return ResourceManager.GetString("sms_12"); } }
        public string sms_2 { get { return ResourceManager.GetString("sms_2"); } }
        public string sms_3 { get { return ResourceManager.GetString("sms_3"); } }
        public string sms_4 { get { return ResourceManager.GetString("sms_4"); } }
        public string sms_5 { get { return ResourceManager.GetString("sms_5"); } }
        public string sms_6 { get { return ResourceManager.GetString("sms_6"); } }
        public string sms_7 { get { return ResourceManager.GetString("sms_7"); } }
        public string sms_8 { get { return ResourceManager.GetString("sms_8"); } }
        public string sms_9 { get { return ResourceManager.GetString("sms_9"); } }
        /// <summary>
        /// SMS_Event1 and the lowercase sms_ keys differ only in case and suffix, and the profile
        /// API ignores case, so only the suffix tells them apart in the file.
        /// </summary>
        public string SMS_Event1 { get { return ResourceManager.GetString("SMS_Event1"); } }
        public string SMS_Event2 { get { return ResourceManager.GetString("SMS_Event2"); } }
        public string SoftwareName { get { return ResourceManager.GetString("SoftwareName"); } }
        public string Str_Fail { get { return ResourceManager.GetString("Str_Fail"); } }
        public string Str_Success { get { return ResourceManager.GetString("Str_Success"); } }
        /// <summary>
        /// No getter formats or combines values; the text is returned exactly as stored.
        /// </summary>
        public string Sys_IsRunning { get { return ResourceManager.GetString("Sys_IsRunning"); } }
        public string Sys_RunDataNum { get { return ResourceManager.GetString("Sys_RunDataNum"); } }
        public string Sys_ServerNotExist { get { return ResourceManager.GetString("Sys_ServerNotExist"); } }
        public string T2_DataAnyIsRun { get { return ResourceManager.GetString("T2_DataAnyIsRun"); } }
        public string TZ_Edit { get { return ResourceManager.GetString("TZ_Edit"); } }
        public string TZ_Name { get { return ResourceManager.GetString("TZ_Name"); } }
        /// <summary>
        /// This property reads the key spelled Uesr_NotLogin, so the INI file must use that
        /// spelling for User_NotLogin to return text.
        /// </summary>
        public string User_NotLogin { get { return ResourceManager.GetString("Uesr_NotLogin"); } }
        public string User_Add { get { return ResourceManager.GetString("User_Add"); } }
        public string User_Del { get { return ResourceManager.GetString("User_Del"); } }
        public string User_Edit { get { return ResourceManager.GetString("User_Edit"); } }
        public string User_EditArea { get { return ResourceManager.GetString("User_EditArea"); } }
        public string User_EditAuthority { get { return ResourceManager.GetString("User_EditAuthority"); } }
        public string User_EditDept { get { return ResourceManager.GetString("User_EditDept"); } }
        public string User_EditPIN { get { return ResourceManager.GetString("User_EditPIN"); } }
        public string User_Exist { get { return ResourceManager.GetString("User_Exist"); } }
        public string User_Login { get { return ResourceManager.GetString("User_Login"); } }
        public string User_LoginFail { get { return ResourceManager.GetString("User_LoginFail"); } }
        public string User_NoAuthority { get { return ResourceManager.GetString("User_NoAuthority"); } }
        public string Video_Add { get { return ResourceManager.GetString("Video_Add"); } }
        public string Video_Del { get { return ResourceManager.GetString("Video_Del"); } }
        public string Video_Edit { get { return ResourceManager.GetString("Video_Edit"); } }
        public string Video_Exist { get { return ResourceManager.GetString("Video_Exist"); } }
        public string Video_SameIP { get { return ResourceManager.GetString("Video_SameIP"); } }
        public string weath_1 { get { return ResourceManager.GetString("weath_1"); } }
        public string weath_2 { get { return ResourceManager.GetString("weath_2"); } }
        public string WeiXin_1 { get { return ResourceManager.GetString("WeiXin_1"); } }
        public string WeiXin_2 { get { return ResourceManager.GetString("WeiXin_2"); } }

        /// <summary>
        /// The keys from here on follow no prefix pattern and are looked up by their bare names,
        /// such as In and Out.
        /// </summary>
        public string DelHoliday { get { return ResourceManager.GetString("DelHoliday"); } }
        public string AddHoliday { get { return ResourceManager.GetString("AddHoliday"); } }
        public string DownloadFailed { get { return ResourceManager.GetString("DownloadFailed"); } }
        public string Startdownload { get { return ResourceManager.GetString("Startdownload"); } }
        public string EndOfDownload { get { return ResourceManager.GetString("EndOfDownload"); } }
        public string In { get { return ResourceManager.GetString("In"); } }
        public string Out { get { return ResourceManager.GetString("Out"); } }
        public string Name { get { return ResourceManager.GetString("Name"); } }
        public string Serial { get { return ResourceManager.GetString("Serial"); } }
        /// <summary>
        /// AlarmMessage1 to AlarmMessage4 are four separate keys rather than an indexed list, so a
        /// fifth would need its own getter.
        /// </summary>
        public string AlarmMessage1 { get { return ResourceManager.GetString("AlarmMessage1"); } }
        public string AlarmMessage2 { get { return ResourceManager.GetString("AlarmMessage2"); } }
        public string AlarmMessage3 { get { return ResourceManager.GetString("AlarmMessage3"); } }
        public string AlarmMessage4 { get { return ResourceManager.GetString("AlarmMessage4"); } }
        public string UsersOverLimit { get { return ResourceManager.GetString("UsersOverLimit"); } }
        public string Company { get { return ResourceManager.GetString("Company"); } }
        public string CompanyStrategy { get { return ResourceManager.GetString("CompanyStrategy"); } }
        /// <summary>
        /// Yes and No are plain keys too; an absent entry gives an empty string, not a fallback
        /// word.
        /// </summary>
        public string Yes { get { return ResourceManager.GetString("Yes"); } }
        public string No { get { return ResourceManager.GetString("No"); } }

        public string Cancellation { get { return ResourceManager.GetString("Cancellation"); } }
        public string Normal { get { return ResourceManager.GetString("Normal"); } }
        public string VisitorName { get { return ResourceManager.GetString("VisitorName"); } }
        #endregion

        #region 错误信息
        /// <summary>
        /// The error texts come from the same Language section as the display texts; the regions
        /// group only the code, not the file.
        /// </summary>
        public string CardError { get { return ResourceManager.GetString("CardError"); } }         
        public string PersonCodeError { get { return ResourceManager.GetString("PersonCodeError"); } }          
        public string BlackError { get { return ResourceManager.GetString("BlackError"); } }           
        public string ManyError { get { return ResourceManager.GetString("ManyError"); } }         
        public string EmpCodeError { get { return ResourceManager.GetString("EmpCodeError"); } }      
        #endregion

        /// <summary>
        /// Returns an empty string instead of the type name, for this class and
        /// English__Simplified_ alike.
        /// </summary>
        public override string ToString()
        {
            return "";
        }

        /// <summary>
        /// 是否默认语言
        /// </summary>
        public bool IsDefault
        {
            // Fixed to true and not overridden by English__Simplified_, so an instance of either
            // class reports true.
            get
            {
                return true;
            }
        }
    }
}
