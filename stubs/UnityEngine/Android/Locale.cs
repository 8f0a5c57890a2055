// Stand-in for java.util.Locale: the phone's locale comes from the settings STUB_LANGUAGE and STUB_COUNTRY.
namespace UnityEngine.Java
{
    [JavaClass("java.util.Locale")]
    internal class Locale
    {
        private readonly string language;
        private readonly string country;

        public Locale(string language, string country)
        {
            this.language = language.ToLowerInvariant();
            this.country = country.ToUpperInvariant();
        }

        public static Locale getDefault()
        {
            // Makes a new Locale from the two settings at each call, where Java answers the
            // default locale the runtime keeps.
            return new Locale(AndroidBridge.Setting("STUB_LANGUAGE", "en"), AndroidBridge.Setting("STUB_COUNTRY", "US"));
        }

        public string getLanguage()
        {
            return language;
        }

        public string getCountry()
        {
            return country;
        }
    }
}
