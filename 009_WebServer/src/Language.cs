/*
 * Holds one ILanguage per culture code, built once when the class is first used, and hands back
 * the one for the configured language on each read of Current. LanguageSwitch sets the database
 * language for zh-CN or en-US. It then reloads event types, unless isLoad is set, and always
 * reloads controller types.
 */
using AcsLanguage;
using AcsSystem;
using System.Collections.Generic;

namespace WebServer
{
    public class Language
    {
        /// <summary>
        /// The static initializer runs loadLanguages, which assigns list itself and returns it. It
        /// holds two entries, "zh-CN" and "en-US".
        /// </summary>
        private static Dictionary<string, ILanguage> list = loadLanguages();

        private static ILanguage _Language;

        public static ILanguage Current
        {
            get
            {
                // Each read looks up the configured code again and overwrites _Language, so a
                // value stored through the setter is replaced on the next read. Any code other
                // than the two keys throws KeyNotFoundException.
                string lan = GlobalAPConfig.Lan.DataModel.Lan;
                 _Language = list[lan];
                return _Language;
            }
            set
            {
                _Language = value;
            }
        }
        /// <summary>
        /// 语言切换
        /// </summary>
        public static void LanguageSwitch(string lan, bool isLoad = false)
        {
            // Any other code skips the database switch but still reloads the controller types, and
            // the event types too when isLoad is false.
            if (lan == "zh-CN")
            {
                DALLanguageSwitch.SqlLanguageSwitch(DALLanguageSwitch.LanguageType.zh_CN);
            }
            else if (lan == "en-US")
            {
                DALLanguageSwitch.SqlLanguageSwitch(DALLanguageSwitch.LanguageType.en_US);
            }
            // Passing isLoad true skips reloading event types.
            if(!isLoad)
            {
                MemoryTBHandle.EventType.Load();
            }
            GlobalData.txtConfigg.ControllerTy.Load();
        }

        private static Dictionary<string, ILanguage> loadLanguages()
        {
            list = new Dictionary<string, ILanguage>();
            GetLanguages();
            GetEnglishLanguages();
            return list;
        }

        private static void GetLanguages()
        {
            Dictionary<string, ILanguage> dicChineselanguage = new Dictionary<string, ILanguage>();
            list.Add("zh-CN", new Chinese__Simplified_());
        }

        private static void GetEnglishLanguages()
        {
            Dictionary<string, ILanguage> dictEnglishlanguage = new Dictionary<string, ILanguage>();
            list.Add("en-US", new English__Simplified_());
        }
    }
}
