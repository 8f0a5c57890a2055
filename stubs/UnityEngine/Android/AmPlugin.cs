// Stand-in for com.renranix.plugin.AmPlugin: the clock format follows the phone's locale (STUB_LANGUAGE, STUB_COUNTRY).
using System.Globalization;

namespace UnityEngine.Java
{
    [JavaClass("com.renranix.plugin.AmPlugin")]
    internal class AmPlugin
    {
        public bool Is24HourFormat()
        {
            Locale locale = Locale.getDefault();
            try
            {
                return new CultureInfo(locale.getLanguage() + "-" + locale.getCountry()).DateTimeFormat.ShortTimePattern.Contains("H");
            }
            catch (CultureNotFoundException)
            {
                return true;
            }
        }
    }
}
