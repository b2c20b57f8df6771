using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Xml.Linq;

namespace Sony.InstallerBootstrapper
{
    /// <summary>
    /// UI strings from the WiX localization file (.wxl) embedded for the user's UI culture, and the
    /// privacy-policy documents embedded as RTF. Both live in EmbeddedAssets.
    /// </summary>
    public static class LocalizationProvider
    {
        private const string ResourcePrefix = "Sony.InstallerBootstrapper.EmbeddedAssets.";
        private const string FallbackCulture = "en-US";
        private static readonly XNamespace WxlNamespace = "http://schemas.microsoft.com/wix/2006/localization";

        private static readonly Dictionary<string, string> strings = new Dictionary<string, string>();

        /// <summary>
        /// Loads the strings of the user's UI culture; en-US is used when that culture has no file.
        /// </summary>
        public static void Initialize()
        {
            using (Stream wxl = GetAsset(CultureInfo.CurrentUICulture.Name + ".wxl") ?? GetAsset(FallbackCulture + ".wxl"))
            {
                foreach (XElement s in XDocument.Load(wxl).Root.Elements(WxlNamespace + "String"))
                {
                    strings[(string)s.Attribute("Id")] = s.Value;
                }
            }
        }

        /// <summary>
        /// Throws KeyNotFoundException for a key the loaded file does not hold.
        /// </summary>
        public static string Get(string key)
        {
            return strings[key];
        }

        public static string ProductName
        {
            get { return Get("ProductName"); }
        }

        public static string RegionCode
        {
            get { return RegionInfo.CurrentRegion.TwoLetterISORegionName; }
        }

        public static Stream GetPP()
        {
            return GetAsset("PP.rtf");
        }

        /// <summary>
        /// The document of a region category in a language, such as "PP_EU_en.rtf"; the general one
        /// where none is shipped.
        /// </summary>
        public static Stream GetNewPP(string category, string lang)
        {
            return GetAsset("PP_" + category + "_" + lang + ".rtf") ?? GetPP();
        }

        private static Stream GetAsset(string name)
        {
            return Assembly.GetExecutingAssembly().GetManifestResourceStream(ResourcePrefix + name);
        }
    }
}
