/*
 * Holds the localized texts for face-device messages. Each field is looked up once, from the
 * FaceLan node, when the class is first used, with an empty string as the default.
 */
using AcsLanguage;

namespace WebServer.Controller
{
    public class FaceLan
    {
        /// <summary>
        /// Static initializers run in textual order, so this field must stay above the lookups that
        /// use it.
        /// </summary>
        private static string NodeName = "FaceLan";

        /// <summary>
        /// Values are fixed once the type is initialized, so a later language change is not
        /// reflected in these fields.
        /// </summary>
        public static string lan_CardNo = AcsLanguage.ChangeLang.GetBackstageString("lan_CardNo", NodeName, "");
        public static string lan_EmpName = AcsLanguage.ChangeLang.GetBackstageString("lan_EmpName", NodeName, "");
        public static string lan_Serial = AcsLanguage.ChangeLang.GetBackstageString("lan_Serial", NodeName, "");
        public static string tip1 = AcsLanguage.ChangeLang.GetBackstageString("tip1", NodeName, "");
        public static string tip2 = AcsLanguage.ChangeLang.GetBackstageString("tip2", NodeName, "");
        public static string tip3 = AcsLanguage.ChangeLang.GetBackstageString("tip3", NodeName, "");
        public static string tip4 = AcsLanguage.ChangeLang.GetBackstageString("tip4", NodeName, "");
        public static string tip5 = AcsLanguage.ChangeLang.GetBackstageString("tip5", NodeName, "");
        public static string tip6 = AcsLanguage.ChangeLang.GetBackstageString("tip6", NodeName, "");
        public static string tip7 = AcsLanguage.ChangeLang.GetBackstageString("tip7", NodeName, "");
        public static string tip8 = AcsLanguage.ChangeLang.GetBackstageString("tip8", NodeName, "");
    }
}
