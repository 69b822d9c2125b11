/*
 * Gathers the web API address strings: two absolute base addresses, one assignable base field, and
 * relative endpoint paths meant to follow a base. Everything except BaseApiUrl is const, so its
 * value is copied into each caller at build time.
 */
namespace JalbeLia.Data.API
{
    public static class Url
    {
        public const string CheckInternetAlternativeUrl = "https://google.com";
        public const string BaseApiUrlRelease = "https://survey-host.example/api/v2/";
        public const string BaseApiUrlDev = "https://dev.survey-host.example/surveyApi/v2/";
        /// <summary>
        /// Unlike the constants, this field can be set at run time, so code can choose which base
        /// address to use; nothing here assigns it.
        /// </summary>
        public static string BaseApiUrl = "";

        /// <summary>
        /// Endpoint paths have no leading slash, so they join cleanly after a base that ends in a
        /// slash, as both base constants do.
        /// </summary>
        public const string LoginAuthenticationApiUrl = "user/checkauthentication";
        public const string SurveyslistApiUrl = "survey/getmobileunitsurveylist/";
        public const string SurveyApiUrl = "survey/getmobiledevicesurvey/";
        public const string SaveSurveyPublicationApiUrl = "publication/savesurveypublication";
        public const string PublicationslistApiUrl = "publication/getsurveypublicationlist/";
        public const string StyleSheetHeaderApiUrl = "publication/getstylesheetheader/";
        public const string UploadAnswersApiUrl = "publication/saveresult/";
        public const string UploadDeletedSurveyApiUrl = "survey/savemobiledevicesurvey ";
        public const string CheckSurveyPublicationApiUrl = "mobiledevicepublication/status/";
        public const string GetSurveyLastModifiedDateApiUrl = "mobiledevicesurvey/lastmodified/";
        public const string GetVersionNameApiUrl = "mobiledeviceuser/version/";
        public const string AboutTextApiUrl = "user/aboutmobiledeviceapplication/";

        //Use this when running the app as Dev
        public const string AuthorizationDev = "<AUTHORIZATION_DEV>";

        //Use this when running the app as Release
        public const string AuthorizationRelease = "<AUTHORIZATION_RELEASE>";
    }
}
