/*
 * Wraps the JalbeLia HTTP API for the data layer. Most calls go through RequestAsync, which
 * resolves the base URL again, adds the Authorization header, sends JSON and reduces the reply to
 * a (Result, Body) pair. The public methods then deserialize the body, hand it to static holders
 * such as User, About, SurveysInfo, Publications or UploadSurveyAnswersResult, and check validity
 * afterwards. Many URLs and payloads read the items selected by IndexResources.SurveyIndex and
 * PublicationIndex, so those lists must be filled and the indexes set before such calls run.
 */
using System.Net;
using System.Text;
using JalbeLia.Data.Classes;
using JalbeLia.Data.DB;
using JalbeLia.Data.DB.DBModel;
using JalbeLia.Data.Model;
using Newtonsoft.Json;

namespace JalbeLia.Data.API
{
    public static class ApiFunctions
    {
        /// <summary>
        /// Methods that return a string compare it with these names through ToString, so "Ok" means
        /// ApiResultsType.Ok and any other text is a failure or a message to show.
        /// </summary>
        public enum ApiResultsType { Ok, Failed, CanNotReachApi, NoInternetConnection, UnsuccessfulResponse, IgnoreImage }
        public enum Language { English, Swedish }
        public enum OperatingSystem { Android }

        /// <summary>
        /// One client is shared by every call, and its 30-second timeout covers all requests;
        /// reachability checks cut theirs to the 10 seconds below with a cancellation token.
        /// </summary>
        private static readonly HttpClient _mHttpClient = new() { Timeout = TimeSpan.FromSeconds(30) };
        private static readonly TimeSpan _mReachableTimeout = TimeSpan.FromSeconds(10);

        #region helpers
        /// <summary>
        /// Runs before each request, so a change to JALBELIA_API_URL takes effect on the next call.
        /// A missing or empty variable falls back to the release or dev URL by build mode, and
        /// Url.BaseApiUrl is overwritten every time.
        /// </summary>
        private static string SetBaseApiUrl()
        {
            var apiUrl = System.Environment.GetEnvironmentVariable("JALBELIA_API_URL");
            Url.BaseApiUrl = !string.IsNullOrEmpty(apiUrl) ? apiUrl : JalbeLiaResources.IsReleaseMode ? Url.BaseApiUrlRelease : Url.BaseApiUrlDev;
            return Url.BaseApiUrl;
        }

        private static HttpRequestMessage CreateRequest(HttpMethod method, string url)
        {
            var request = new HttpRequestMessage(method, url);
            request.Headers.TryAddWithoutValidation("Authorization", JalbeLiaResources.IsReleaseMode ? Url.AuthorizationRelease : Url.AuthorizationDev);
            return request;
        }

        // "Ok" and the body, "Failed" for a refusal (401/404), else a message to show
        private static async Task<(string Result, string Body)> RequestAsync(HttpMethod method, string apiUrl, object? content = null)
        {
            try
            {
                using var request = CreateRequest(method, SetBaseApiUrl() + apiUrl);
                if (content != null)
                    request.Content = new StringContent(JsonConvert.SerializeObject(content), Encoding.UTF8, "application/json");
                using var response = await _mHttpClient.SendAsync(request);
                if (response.IsSuccessStatusCode)
                    return (ApiResultsType.Ok.ToString(), await response.Content.ReadAsStringAsync());
                // For example, 401 or 404 yields "Failed", while 500 yields the localized
                // canNotReachApi text; the body is empty in both cases.
                return (response.StatusCode is HttpStatusCode.Unauthorized or HttpStatusCode.NotFound
                    ? ApiResultsType.Failed.ToString() : JalbeLiaResources.GetStringResource("canNotReachApi"), "");
            }
            catch (Exception e)
            {
                // Any thrown error, including the client timeout or a DNS failure, becomes its
                // message as Result, so callers see it as just another non-Ok string.
                return (e.Message, "");
            }
        }

        /// <summary>
        /// Malformed JSON gives default instead of throwing: null for classes and lists, false for
        /// bool. The callers turn that into Failed.
        /// </summary>
        private static T? Deserialize<T>(string body)
        {
            try
            {
                return JsonConvert.DeserializeObject<T>(body);
            }
            catch
            {
                return default;
            }
        }

        /// <summary>
        /// With successOnly false, any HTTP reply, even 500, counts as an answer; only an exception
        /// or the 10-second cancellation gives false.
        /// </summary>
        private static async Task<bool> AnswersAsync(string url, bool successOnly)
        {
            try
            {
                using var request = CreateRequest(HttpMethod.Get, url);
                using var cancellation = new CancellationTokenSource(_mReachableTimeout);
                using var response = await _mHttpClient.SendAsync(request, cancellation.Token);
                return !successOnly || response.IsSuccessStatusCode;
            }
            catch
            {
                return false;
            }
        }
        #endregion

        #region connection and user
        /// <summary>
        /// Tells three cases apart. Ok means the API base URL returned success. CanNotReachApi
        /// means it did not, but the JALBELIA_CHECK_URL or built-in alternative answered at all.
        /// NoInternetConnection means nothing answered.
        /// </summary>
        public static async Task<ApiResultsType> IsApiReachable()
        {
            if (await AnswersAsync(SetBaseApiUrl(), true))
                return ApiResultsType.Ok;
            var checkUrl = System.Environment.GetEnvironmentVariable("JALBELIA_CHECK_URL");
            return await AnswersAsync(!string.IsNullOrEmpty(checkUrl) ? checkUrl : Url.CheckInternetAlternativeUrl, false)
                ? ApiResultsType.CanNotReachApi : ApiResultsType.NoInternetConnection;
        }

        public static async Task<string> UserAuthentication(string username, string password)
        {
            var (result, body) = await RequestAsync(HttpMethod.Post, Url.LoginAuthenticationApiUrl, new LoginUser { Username = username, Password = password });
            if (result != ApiResultsType.Ok.ToString())
                return result;
            // The new object is not kept; the check below reads User's static instance. A body
            // that fails to parse passes null to the constructor, and the check decides.
            new User(Deserialize<User>(body));
            return User.IsUserInstanceValid() ? result : ApiResultsType.Failed.ToString();
        }

        public static async Task<string> GetAboutText(Language language)
        {
            var (result, body) = await RequestAsync(HttpMethod.Get, Url.AboutTextApiUrl + language);
            // About's constructor runs even when the request failed, then with null, before the
            // failure text is returned; the URL ends in the enum name, e.g. English.
            new About(result == ApiResultsType.Ok.ToString() ? Deserialize<About>(body) : null, language);
            if (result != ApiResultsType.Ok.ToString())
                return result;
            return About.IsAboutInstanceVaild() ? result : ApiResultsType.Failed.ToString();
        }

        public static async Task<ApiResultsType> GetVersionName(OperatingSystem operatingSystem, Language language)
        {
            // The URL ends in two enum names, e.g. Android/Swedish; any failure, even one with its
            // own message, collapses to Failed.
            var (result, body) = await RequestAsync(HttpMethod.Get, Url.GetVersionNameApiUrl + operatingSystem + "/" + language);
            if (result != ApiResultsType.Ok.ToString())
                return ApiResultsType.Failed;
            new AppVersion(Deserialize<AppVersion>(body));
            return AppVersion.IsAppVersionInstanceVaild() ? ApiResultsType.Ok : ApiResultsType.Failed;
        }
        #endregion

        #region surveys
        public static async Task<string> GetSurveysInfoList()
        {
            // Needs an authenticated user, since the user's PublicId is part of the URL; a list
            // that doesn't parse is rejected before the holder is filled.
            var (result, body) = await RequestAsync(HttpMethod.Get, Url.SurveyslistApiUrl + User.GetUserInstance().PublicId);
            if (result != ApiResultsType.Ok.ToString())
                return result;
            var surveysInfo = Deserialize<List<SurveyInfo>>(body);
            if (surveysInfo == null)
                return ApiResultsType.Failed.ToString();
            SurveysInfo.CreateDbSurveyInfoList(surveysInfo);
            return SurveysInfo.IsSurveysListValid() ? result : ApiResultsType.Failed.ToString();
        }

        /// <summary>
        /// Returns a Survey on success and a result string otherwise, so callers must test the type
        /// of what they get.
        /// </summary>
        public static async Task<object> GetSurvey(string surveyPublicId)
        {
            var (result, body) = await RequestAsync(HttpMethod.Get, Url.SurveyApiUrl + surveyPublicId);
            if (result != ApiResultsType.Ok.ToString())
                return result;
            var survey = Deserialize<Survey>(body);
            return survey != null && survey.IsSurveyObjectValid() ? survey : ApiResultsType.Failed.ToString();
        }

        /// <summary>
        /// Unlike the other calls, it takes a full URL and sends no Authorization header; a failed
        /// status or any error gives an empty array, never null.
        /// </summary>
        public static async Task<byte[]> GetImageBytes(string url)
        {
            try
            {
                using var response = await _mHttpClient.GetAsync(url);
                return response.IsSuccessStatusCode ? await response.Content.ReadAsByteArrayAsync() : [];
            }
            catch
            {
                return [];
            }
        }

        public static async Task<ApiResultsType> GetSurveyLastModifiedDate()
        {
            var (result, body) = await RequestAsync(HttpMethod.Get, Url.GetSurveyLastModifiedDateApiUrl + SurveysInfo.SurveysInfoList[IndexResources.SurveyIndex].PublicId);
            // The body is a JSON string literal. A failed request, an unparseable body or an empty
            // string all give UnsuccessfulResponse and leave the stored date as it was.
            var dateLastModified = result == ApiResultsType.Ok.ToString() ? Deserialize<string>(body) : null;
            if (string.IsNullOrEmpty(dateLastModified))
                return ApiResultsType.UnsuccessfulResponse;
            // Writes into the SurveysInfoList item at SurveyIndex, which the DbSurvey constructor
            // later copies as DateLastModified.
            SurveysInfo.SurveysInfoList[IndexResources.SurveyIndex].DateLastModified = dateLastModified;
            return ApiResultsType.Ok;
        }
        #endregion

        #region publications
        public static async Task<string> GetPublicationsList()
        {
            var (result, body) = await RequestAsync(HttpMethod.Get, Url.PublicationslistApiUrl + SurveysInfo.SurveysInfoList[IndexResources.SurveyIndex].PublicId);
            if (result != ApiResultsType.Ok.ToString())
                return result;
            var publications = Deserialize<List<Publication>>(body);
            if (publications == null)
                return ApiResultsType.Failed.ToString();
            Publications.CreateDbPublicationsList(publications);
            return Publications.IsPublicationsListItemsValid() ? result : ApiResultsType.Failed.ToString();
        }

        public static async Task<string> GetStyleSheetHeader()
        {
            // The body goes to StyleSheetHeader.Copy as raw text, not deserialized; with a null
            // PublicationsList the id part of the URL is empty.
            var (result, body) = await RequestAsync(HttpMethod.Get, Url.StyleSheetHeaderApiUrl + Publications.PublicationsList?[IndexResources.PublicationIndex].Id);
            if (result != ApiResultsType.Ok.ToString())
                return result;
            StyleSheetHeader.Copy(body);
            return StyleSheetHeader.IsStyleSheetHeaderObjectValid() ? result : ApiResultsType.Failed.ToString();
        }

        public static async Task<SurveyPublicationStatus?> GetSurveyPublicationStatus()
        {
            var (result, body) = await RequestAsync(HttpMethod.Get, Url.CheckSurveyPublicationApiUrl + SurveysInfo.SurveysInfoList[IndexResources.SurveyIndex].PublicId
                                                                   + "/" + Publications.PublicationsList?[IndexResources.PublicationIndex].Id);
            return result == ApiResultsType.Ok.ToString() ? Deserialize<SurveyPublicationStatus>(body) : null;
        }

        public static async Task<string> UploadLocalPublication()
        {
            var (result, body) = await RequestAsync(HttpMethod.Post, Url.SaveSurveyPublicationApiUrl,
                new SaveSurveyPublication(Publications.PublicationsList![IndexResources.PublicationIndex]));
            if (result != ApiResultsType.Ok.ToString())
                return result;
            // The server answers with a JSON boolean; false and an unparseable body both give
            // Failed.
            return Deserialize<bool>(body) ? result : ApiResultsType.Failed.ToString();
        }
        #endregion

        #region answers
        public static Task<string> UploadSurveyAnswers(Answers answers)
        {
            return UploadAsync(Url.UploadAnswersApiUrl, answers);
        }

        public static Task<string> UploadDeletedSurvey(Answers answers)
        {
            try
            {
                // Reads the stored survey by its user-plus-survey key and rebuilds Pages from
                // PagesAsJson. If Get yields null or something other than a DbSurvey, the cast
                // gives null, the copy constructor throws, and the catch below handles it.
                var dbSurvey = new DbSurvey(DbFunctions.Get(DbFunctions.DbTypes.Survey, SurveysInfo.SurveysInfoList[IndexResources.SurveyIndex].ToBeKey) as DbSurvey, true);
                return UploadAsync(Url.UploadDeletedSurveyApiUrl,
                    new DeletedSurvey(new Survey(dbSurvey), new SaveSurveyPublication(Publications.PublicationsList![IndexResources.PublicationIndex]), answers));
            }
            catch (Exception e)
            {
                // Only errors while building the payload are caught here; the holder gets null as
                // UploadAsync gives it on failure, and the message returns as a completed task.
                new UploadSurveyAnswersResult(null);
                return Task.FromResult(e.Message);
            }
        }

        private static async Task<string> UploadAsync(string apiUrl, object content)
        {
            var (result, body) = await RequestAsync(HttpMethod.Post, apiUrl, content);
            // The holder's constructor runs on every call, with null on any failure; Ok is
            // returned only when the body parsed.
            var uploadSurveyAnswersResult = result == ApiResultsType.Ok.ToString() ? Deserialize<UploadSurveyAnswersResult>(body) : null;
            new UploadSurveyAnswersResult(uploadSurveyAnswersResult);
            if (result != ApiResultsType.Ok.ToString())
                return result;
            return uploadSurveyAnswersResult != null ? result : ApiResultsType.Failed.ToString();
        }
        #endregion
    }
}
