// Replacement of the survey server: serves the endpoints of JalbeLia.Data.API.Url from the files of a data folder
// (read on every request) and keeps what the app uploads in memory.
// dotnet run --project stubs/SurveyApi -- --urls http://127.0.0.1:5080 [--data DIR]
using System.Collections.Concurrent;
using System.Reflection;
using System.Text.Json;
using JalbeLia.Data.API;
using JalbeLia.Data.Model;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;

var dataIndex = Array.IndexOf(args, "--data");
SurveyApi.SurveyServer.Build(args, dataIndex >= 0 ? args[dataIndex + 1] : SurveyApi.SurveyServer.DefaultDataFolder, new SurveyApi.SurveyStore()).Run();

namespace SurveyApi
{
    #region data files and request bodies
    public record UserEntry(string Username, string Password, string FirstName, string LastName, string Email, string PublicId);
    public class SurveyEntry : SurveyInfo { public List<string> Users { get; set; } = []; }
    public class PublicationEntry : Publication { public string? Header { get; set; } }
    public record VersionEntry(string Version, string LastModifiedDate, Dictionary<string, string> Description);
    public record PublicationBody(string? Id, string? Name, string? SurveyId, string? CreateDate, string? UserId);
    public record AnswersBody(List<Respondent>? Respondents, string? UserId, string? SurveyId, string? PublicationId);
    public record DeletedSurveyBody(Survey? Survey, PublicationBody? Publication, AnswersBody? Result);
    #endregion

    // What the app uploaded: publications, the respondents saved per publication id, and the deleted surveys sent back
    public class SurveyStore
    {
        public ConcurrentDictionary<string, PublicationBody> Publications { get; } = new();
        public ConcurrentDictionary<string, ConcurrentDictionary<string, Respondent>> Respondents { get; } = new();
        public ConcurrentDictionary<string, Survey> DeletedSurveys { get; } = new();
    }

    // The running server; Start is what tests call, Program calls Build with the same arguments
    public sealed class SurveyServer : IAsyncDisposable, IDisposable
    {
        private readonly WebApplication _mApp;
        public string BaseUrl { get; }
        public SurveyStore Store { get; }

        public static string DefaultDataFolder => typeof(SurveyServer).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>()
            .First(a => a.Key == "DataFolder").Value!;

        private SurveyServer(WebApplication app, SurveyStore store)
        {
            _mApp = app;
            Store = store;
            BaseUrl = app.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>()!.Addresses.First().TrimEnd('/') + "/";
        }

        // url e.g. http://127.0.0.1:0 (a free port); BaseUrl tells the one taken
        public static SurveyServer Start(string url, string dataFolder)
        {
            var store = new SurveyStore();
            var app = Build(["--urls", url], dataFolder, store);
            app.StartAsync().GetAwaiter().GetResult();
            return new SurveyServer(app, store);
        }

        public void Dispose() => DisposeAsync().AsTask().GetAwaiter().GetResult();

        public async ValueTask DisposeAsync()
        {
            await _mApp.StopAsync();
            await _mApp.DisposeAsync();
        }

        public static WebApplication Build(string[] args, string dataFolder, SurveyStore store)
        {
            var builder = WebApplication.CreateBuilder(args);
            builder.Logging.ClearProviders();
            builder.Services.ConfigureHttpJsonOptions(o => o.SerializerOptions.PropertyNamingPolicy = null);
            var app = builder.Build();
            new Endpoints(dataFolder, store).Map(app);
            return app;
        }
    }

    public class Endpoints(string dataFolder, SurveyStore store)
    {
        private static readonly JsonSerializerOptions _mJsonOptions = new();

        #region data folder
        private T Read<T>(string file) => JsonSerializer.Deserialize<T>(File.ReadAllText(Path.Combine(dataFolder, file)), _mJsonOptions)!;
        private List<SurveyEntry> Surveys() => Read<List<SurveyEntry>>("surveys.json");
        private List<PublicationEntry> PublicationEntries() => Read<List<PublicationEntry>>("publications.json");
        private string SurveyFile(string publicId) => Path.Combine(dataFolder, "surveys", Path.GetFileName(publicId) + ".json");
        private static string BaseUrl(HttpRequest request) => $"{request.Scheme}://{request.Host}{request.PathBase}/";

        // the server's publications of a survey and those uploaded for it (once, even when sent back with a deleted survey)
        private List<Publication> PublicationsOf(string surveyId) =>
        [
            .. PublicationEntries().Where(p => p.SurveyId == surveyId).Select(p => new Publication { Id = p.Id, Name = p.Name, SurveyId = p.SurveyId, CreateDate = p.CreateDate }),
            .. store.Publications.Values.Where(p => p.SurveyId == surveyId && PublicationEntries().All(e => e.Id != p.Id)).Select(p => new Publication { Id = p.Id, Name = p.Name, SurveyId = p.SurveyId, CreateDate = p.CreateDate })
        ];

        private Survey? SurveyOf(string? publicId) => publicId != null && File.Exists(SurveyFile(publicId))
            ? JsonSerializer.Deserialize<Survey>(File.ReadAllText(SurveyFile(publicId)), _mJsonOptions) : null;
        #endregion

        public void Map(WebApplication app)
        {
            app.MapGet("/", () => "JalbeLia survey server replacement");
            app.MapGet("/images/{name}", (string name) =>
            {
                var file = Path.Combine(dataFolder, "images", Path.GetFileName(name));
                return File.Exists(file) ? Results.File(File.ReadAllBytes(file), "image/png") : Results.NotFound();
            });

            app.MapPost("/" + Url.LoginAuthenticationApiUrl, (LoginUser login) =>
            {
                var user = Read<List<UserEntry>>("users.json").FirstOrDefault(u => u.Username == login.Username && u.Password == login.Password);
                return user == null ? Results.Unauthorized()
                    : Results.Json(new User { FirstName = user.FirstName, LastName = user.LastName, Email = user.Email, PublicId = user.PublicId });
            });
            app.MapGet("/" + Url.AboutTextApiUrl + "{language}", (string language) =>
                Read<Dictionary<string, JsonElement>>("about.json").TryGetValue(language, out var about) ? Results.Json(about) : Results.NotFound());
            app.MapGet("/" + Url.GetVersionNameApiUrl + "{os}/{language}", (string os, string language) =>
                Read<Dictionary<string, VersionEntry>>("version.json").TryGetValue(os, out var v) && v.Description.TryGetValue(language, out var description)
                    ? Results.Json(new AppVersion { Operative = os, Version = v.Version, LastModifiedDate = v.LastModifiedDate, Description = description })
                    : Results.NotFound());

            app.MapGet("/" + Url.SurveyslistApiUrl + "{userPublicId}", (string userPublicId) =>
                Read<List<UserEntry>>("users.json").All(u => u.PublicId != userPublicId) ? Results.NotFound()
                    : Results.Json(Surveys().Where(s => s.Users.Contains(userPublicId)).Select(s => new SurveyInfo
                        { DateCreated = s.DateCreated, Id = s.Id, Name = s.Name, Description = s.Description, PublicId = s.PublicId, DateLastModified = s.DateLastModified })));
            app.MapGet("/" + Url.SurveyApiUrl + "{publicId}", (string publicId, HttpRequest request) =>
                File.Exists(SurveyFile(publicId)) // image URLs are written {server}images/x.png in the files
                    ? Results.Text(File.ReadAllText(SurveyFile(publicId)).Replace("{server}", BaseUrl(request)), "application/json")
                    : Results.NotFound());
            app.MapGet("/" + Url.GetSurveyLastModifiedDateApiUrl + "{publicId}", (string publicId) =>
                Surveys().FirstOrDefault(s => s.PublicId == publicId) is { } survey ? Results.Json(survey.DateLastModified) : Results.NotFound());

            app.MapGet("/" + Url.PublicationslistApiUrl + "{surveyId}", (string surveyId) => Results.Json(PublicationsOf(surveyId))); // none for a survey it no longer has
            app.MapGet("/" + Url.StyleSheetHeaderApiUrl + "{publicationId}", (string publicationId, HttpRequest request) =>
                PublicationEntries().FirstOrDefault(p => p.Id == publicationId && !string.IsNullOrEmpty(p.Header)) is { } publication
                    ? Results.Json(BaseUrl(request) + publication.Header) : Results.NotFound());
            app.MapGet("/" + Url.CheckSurveyPublicationApiUrl + "{surveyId}/{publicationId}", (string surveyId, string publicationId) =>
                Results.Json(new SurveyPublicationStatus
                {
                    SurveyExist = Surveys().Any(s => s.PublicId == surveyId),
                    PublicationExist = PublicationsOf(surveyId).Any(p => p.Id == publicationId)
                }));
            app.MapPost("/" + Url.SaveSurveyPublicationApiUrl, (PublicationBody publication) => Results.Json(SavePublication(publication)));

            app.MapPost("/" + Url.UploadAnswersApiUrl, (AnswersBody answers) =>
            {
                var surveyKnown = Surveys().Any(s => s.PublicId == answers.SurveyId && s.Users.Contains(answers.UserId ?? ""));
                var publicationKnown = surveyKnown && PublicationsOf(answers.SurveyId!).Any(p => p.Id == answers.PublicationId);
                var result = SaveRespondents(answers, publicationKnown ? SurveyOf(answers.SurveyId) : null);
                result.SurveySaved = surveyKnown;
                result.PublicationSaved = publicationKnown;
                return Results.Json(result);
            });
            app.MapPost("/" + Url.UploadDeletedSurveyApiUrl.Trim(), (DeletedSurveyBody deleted) =>
            {
                var survey = deleted.Survey;
                var surveySaved = survey is { Id.Length: > 0, Pages: not null } && deleted.Result?.SurveyId != null;
                if (surveySaved)
                    store.DeletedSurveys[deleted.Result!.SurveyId!] = survey!;
                var publicationSaved = surveySaved && deleted.Publication?.Id != null && deleted.Publication.SurveyId == deleted.Result!.SurveyId;
                if (publicationSaved)
                    store.Publications[deleted.Publication!.Id!] = deleted.Publication;
                var result = SaveRespondents(deleted.Result ?? new AnswersBody(null, null, null, null), publicationSaved ? survey : null);
                result.ObjectRecieved = survey != null && deleted.Result != null;
                result.SurveySaved = surveySaved;
                result.PublicationSaved = publicationSaved;
                return Results.Json(result);
            });
        }

        // a publication is saved once, for a survey its user has
        private bool SavePublication(PublicationBody publication) =>
            !string.IsNullOrEmpty(publication.Id) && !string.IsNullOrEmpty(publication.Name) && !string.IsNullOrEmpty(publication.CreateDate)
            && Surveys().Any(s => s.PublicId == publication.SurveyId && s.Users.Contains(publication.UserId ?? ""))
            && PublicationsOf(publication.SurveyId!).All(p => p.Id != publication.Id) && store.Publications.TryAdd(publication.Id, publication);

        // Refusal rule: a respondent is Failed when its publication or survey is unknown, or an answer names a question the survey does not have
        private UploadSurveyAnswersResult SaveRespondents(AnswersBody answers, Survey? survey)
        {
            var questionIds = survey?.Pages?.SelectMany(p => p.Questions ?? []).Select(q => q.Id).ToHashSet() ?? [];
            var result = new UploadSurveyAnswersResult { ObjectRecieved = true };
            foreach (var respondent in answers.Respondents ?? [])
            {
                var saved = survey != null && respondent.Id != null && respondent.Questions.All(q => questionIds.Contains(q.QuestionId));
                if (saved)
                    store.Respondents.GetOrAdd(answers.PublicationId!, _ => new())[respondent.Id!] = respondent;
                (saved ? result.Saved : result.Failed).Add(respondent.Id ?? "");
            }

            return result;
        }
    }
}
