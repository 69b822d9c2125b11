using System.Globalization;
using System.Resources;

namespace JalbeLia.Data.Classes
{
    public static class JalbeLiaResources
    {
        public static bool IsReleaseMode;
        public static string? OrginalAppCultureInfoName;
        public static CultureInfo? AppCultureInfo;

        //The English texts of JalbeLiaResources.resx
        private static readonly ResourceManager _mResourceManager =
            new ResourceManager(typeof(JalbeLiaResources).FullName!, typeof(JalbeLiaResources).Assembly);

        //An unknown key (e.g. an error text from the API) is given back as it is
        public static string GetStringResource(string key)
        {
            // The lookup always uses InvariantCulture, so it reads only the neutral resource set
            // and ignores AppCultureInfo.
            return _mResourceManager.GetString(key, CultureInfo.InvariantCulture) ?? key;
        }

        /// <summary>
        /// These numbers are compared as ints against DbSurveyInfo.Status, so changing one changes
        /// how existing rows are read.
        /// </summary>
        public enum SurveyInfoStatus
        {
            OnlyLocal = -1,
            Downloaded = 0,
            NotDownloaded = 1,
        }
    }
}
