/*
 * Copies the language section named by NodeName into ViewData, one entry per key, and stores the
 * current language under "Lan". An empty name or an empty section leaves ViewData untouched.
 */
namespace AcsBS
{
    using AcsLanguage;
    using System;
    using System.Collections.Generic;
    using System.Web.Mvc;
    using static AcsSystem.GlobalAPConfig;


    public class LanHandel
    {
        public static void SetData(ViewDataDictionary ViewData, string NodeName)
        {
            if (String.IsNullOrEmpty(NodeName))
            {
                return;
            }
            Dictionary<string, string> data = ChangeLang.GetSectionData(NodeName);
            if (data == null || data.Count == 0)
            {
                return;
            }
            ViewData["Lan"] = Lan.DataModel.Lan;
            foreach (var item in data)
            {
                // Section keys are written after "Lan", so a key of the same name overwrites it.
                ViewData[item.Key] = item.Value;
            }

        }
    }
}
