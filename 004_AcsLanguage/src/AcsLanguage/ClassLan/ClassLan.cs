/*
 * Binds one section name to ChangeLang lookups; GetValue returns the stored value for the given
 * key, or defaultValue when that value is absent or empty.
 */
namespace AcsLanguage
{
    public class ClassLan
    {
        string ClassName;

        public ClassLan(string strClassName)
        {
            ClassName = strClassName;
        }

        public string GetValue(string strPramName, string defaultValue = "")
        {
            string value = ChangeLang.GetBackstageString(strPramName, ClassName, "");

            if (!string.IsNullOrEmpty(value))
            {
                return value;
            }
            return defaultValue;
        }


    }
}
