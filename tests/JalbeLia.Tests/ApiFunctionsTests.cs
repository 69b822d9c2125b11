/*
 * Drives the app's static ApiFunctions calls against the in-process server and checks two things:
 * their string or ApiResultsType results, and the static holders they fill (User, SurveysInfo,
 * Publications, StyleSheetHeader, UploadSurveyAnswersResult). xUnit builds a new instance for each
 * test, so the constructor points the database at this session's folder and clears the static
 * selection, and Dispose releases the session. Most tests first call OpenSurvey, which runs login,
 * survey list and publication list in the order the screens do, because later calls depend on the
 * survey and publication chosen through IndexResources. Some tests edit the copied data files
 * midway; the server reads those files on each request, so the edit takes effect at once.
 */
using System.Text.Json.Nodes;
using JalbeLia.Data.API;
using JalbeLia.Data.Classes;
using JalbeLia.Data.DB;
using JalbeLia.Data.DB.DBModel;
using JalbeLia.Data.Model;
using Newtonsoft.Json;
using SurveyApi;
using DbQuestion = JalbeLia.Data.DB.DBModel.Question;

namespace JalbeLia.Tests;

// ApiFunctions against the survey server replacement, started in-process on a loopback port with a copy of its data folder.
public class ApiFunctionsTests : IDisposable
{
    /// <summary>
    /// The folder, data folder and server all come from this one session, so each test's database,
    /// data copy and server belong to that test alone and go away together in Dispose.
    /// </summary>
    private readonly AppSession _mSession = new();
    private string _mFolder => _mSession.Folder;
    private string _mDataFolder => _mSession.DataFolder;
    private SurveyServer _mServer => _mSession.Server;

    public ApiFunctionsTests()
    {
        // The check URL points nowhere by default, so a test that also kills the API URL sees no
        // connection at all; a test that needs a live check URL sets one itself.
        Environment.SetEnvironmentVariable("JALBELIA_CHECK_URL", DeadUrl());
        PathsResources.DbPath = _mFolder + PathsResources.DatabaseFolderName;
        Directory.CreateDirectory(PathsResources.DbPath);
        DbFunctions.CreateTables(PathsResources.DbPath);
        // These holders are static and outlive a test instance, so they are reset here before
        // OpenSurvey or any upload reads them.
        Publications.PublicationsList = null;
        IndexResources.SurveyIndex = 0;
        IndexResources.PublicationIndex = 0;
    }

    public void Dispose() => _mSession.Dispose();

    #region helpers
    private static string DeadUrl() => AppSession.DeadUrl();

    // log in as anna, list her surveys, pick one and its publications, as the screens do
    private static async Task OpenSurvey(string surveyPublicId)
    {
        Assert.Equal("Ok", await ApiFunctions.UserAuthentication("anna", "anna123"));
        Assert.Equal("Ok", await ApiFunctions.GetSurveysInfoList());
        // The position in the listed surveys selects the open survey for the later calls;
        // publication index 0 is the first one the server lists, e.g. p-entrance for s-visit,
        // which is where the answer tests expect respondents to be stored.
        IndexResources.SurveyIndex = SurveysInfo.SurveysInfoList.FindIndex(s => s.PublicId == surveyPublicId);
        Assert.Equal("Ok", await ApiFunctions.GetPublicationsList());
        IndexResources.PublicationIndex = 0;
    }

    /// <summary>
    /// Builds a respondent with one SingleChoice answer and writes the same question list into
    /// QuestionsAsJson, so both forms of the answers agree.
    /// </summary>
    private static DbRespondent Respondent(int questionId, int alternativeId)
    {
        var respondent = new DbRespondent { Questions = [new DbQuestion(questionId, "SingleChoice", new Answer(alternativeId, ""))] };
        respondent.QuestionsAsJson = JsonConvert.SerializeObject(respondent.Questions);
        return respondent;
    }
    #endregion

    #region IsApiReachable
    [Fact]
    public async Task IsApiReachable_ServerAnswers_Ok()
    {
        Assert.Equal(ApiFunctions.ApiResultsType.Ok, await ApiFunctions.IsApiReachable());
        // Equality with BaseUrl shows that the app's API calls go to this test's server.
        Assert.Equal(_mServer.BaseUrl, Url.BaseApiUrl);
    }

    [Fact]
    public async Task IsApiReachable_ServerDownCheckUrlUp_CanNotReachApi()
    {
        Environment.SetEnvironmentVariable("JALBELIA_API_URL", DeadUrl());
        // The API is dead but the check URL gets an HTTP answer, so the app can tell that a
        // connection exists and that only the API cannot be reached.
        Environment.SetEnvironmentVariable("JALBELIA_CHECK_URL", _mServer.BaseUrl + "images/none.png"); // any answer, even 404, means a connection
        Assert.Equal(ApiFunctions.ApiResultsType.CanNotReachApi, await ApiFunctions.IsApiReachable());
    }

    [Fact]
    public async Task IsApiReachable_BothDown_NoInternetConnection()
    {
        Environment.SetEnvironmentVariable("JALBELIA_API_URL", DeadUrl());
        // Only the API URL changes here; the check URL is still the dead one set in the
        // constructor, which turns the result into NoInternetConnection rather than
        // CanNotReachApi.
        Assert.Equal(ApiFunctions.ApiResultsType.NoInternetConnection, await ApiFunctions.IsApiReachable());
    }
    #endregion

    #region user, about, version
    [Fact]
    public async Task UserAuthentication_RightPassword_FillsUser()
    {
        Assert.Equal("Ok", await ApiFunctions.UserAuthentication("anna", "anna123"));
        Assert.True(User.IsUserInstanceValid());
        Assert.Equal("u-anna", User.GetUserInstance().PublicId);
    }

    [Fact]
    public async Task UserAuthentication_WrongPassword_Failed()
    {
        Assert.Equal("Failed", await ApiFunctions.UserAuthentication("anna", "anna124"));
    }

    [Fact]
    public async Task GetAboutText_Swedish_FillsAboutLines()
    {
        Assert.Equal("Ok", await ApiFunctions.GetAboutText(ApiFunctions.Language.Swedish));
        var about = About.GetAboutInstance()!;
        Assert.Equal("Swedish", about.Language);
        Assert.StartsWith("JalbeLia samlar in", about.AboutTextList[0]);
    }

    [Fact]
    public async Task GetAboutText_ServerGone_StillCreatesAboutForTheFallbackText()
    {
        Environment.SetEnvironmentVariable("JALBELIA_API_URL", DeadUrl());
        // Even when the call fails, an About instance is still created, and it reports itself as
        // not valid.
        Assert.NotEqual("Ok", await ApiFunctions.GetAboutText(ApiFunctions.Language.English));
        Assert.NotNull(About.GetAboutInstance());
        Assert.False(About.IsAboutInstanceVaild());
    }

    [Fact]
    public async Task GetVersionName_FillsAppVersion()
    {
        Assert.Equal(ApiFunctions.ApiResultsType.Ok, await ApiFunctions.GetVersionName(ApiFunctions.OperatingSystem.Android, ApiFunctions.Language.English));
        Assert.Equal("1.1", AppVersion.GetAppVersionInstance()!.Version);
        Assert.StartsWith("Version 1.1", AppVersion.GetAppVersionInstance()!.Description);
    }
    #endregion

    #region surveys
    [Fact]
    public async Task GetSurveysInfoList_OnlyTheUsersSurveys()
    {
        await OpenSurvey("s-patient");
        // anna gets her three surveys in this order; erik is a known user with none assigned, so
        // his call still returns Ok with an empty list.
        Assert.Equal(["Patient experience", "Staff survey", "Visitor feedback"], SurveysInfo.SurveysInfoList.Select(s => s.Name));

        Assert.Equal("Ok", await ApiFunctions.UserAuthentication("erik", "erik456"));
        Assert.Equal("Ok", await ApiFunctions.GetSurveysInfoList());
        Assert.Empty(SurveysInfo.SurveysInfoList);
    }

    [Fact]
    public async Task GetSurvey_ImagesOnThisServer_DownloadAsPng()
    {
        var survey = Assert.IsType<Survey>(await ApiFunctions.GetSurvey("s-patient"));
        Assert.Equal(6, survey.Pages!.Count);
        // Keys are image URLs and values their ids; entries keyed by IgnoreImage are dropped so
        // that only real images are checked. The server writes its own address into the survey
        // file, so every URL starts with this test's BaseUrl.
        var images = survey.GetImagesUrlIdsList(_mFolder, true).Where(i => i.Key != ApiFunctions.ApiResultsType.IgnoreImage.ToString()).ToList();
        Assert.All(images, i => Assert.StartsWith(_mServer.BaseUrl + "images/", i.Key));
        var bytes = await ApiFunctions.GetImageBytes(images.Single(i => i.Value == "105LeftFlag").Key);
        // These are the first four bytes of the PNG signature: 0x89, then the letters P, N and G.
        Assert.Equal([0x89, (byte)'P', (byte)'N', (byte)'G'], bytes.Take(4));

        // A missing image gets a 404 from the server, and GetImageBytes turns that into an empty
        // array rather than an exception.
        Assert.Empty(await ApiFunctions.GetImageBytes(_mServer.BaseUrl + "images/none.png"));
        Assert.Equal("Failed", await ApiFunctions.GetSurvey("s-unknown"));
    }

    [Fact]
    public async Task GetSurveyLastModifiedDate_ReadsTheServersChangedDate()
    {
        await OpenSurvey("s-staff");
        var surveys = JsonNode.Parse(File.ReadAllText(_mDataFolder + "surveys.json"))!.AsArray();
        // Editing the copied surveys.json is enough, because the server reads the file again on
        // each request; GetSurveyLastModifiedDate then writes the new date into the selected
        // SurveyInfo.
        surveys.Single(s => (string?)s!["PublicId"] == "s-staff")!["DateLastModified"] = "2025-04-01 10:00:00";
        File.WriteAllText(_mDataFolder + "surveys.json", surveys.ToJsonString());

        Assert.Equal(ApiFunctions.ApiResultsType.Ok, await ApiFunctions.GetSurveyLastModifiedDate());
        Assert.Equal("2025-04-01 10:00:00", SurveysInfo.SurveysInfoList[IndexResources.SurveyIndex].DateLastModified);
    }
    #endregion

    #region publications
    [Fact]
    public async Task GetPublicationsListAndStyleSheetHeader_ServerPublication()
    {
        await OpenSurvey("s-patient");
        Assert.Equal(["p-ward1", "p-ward2"], Publications.PublicationsList!.Select(p => p.Id));
        Assert.Equal("Ok", await ApiFunctions.GetStyleSheetHeader());
        Assert.Equal(_mServer.BaseUrl + "images/header-blue.png", StyleSheetHeader.HeaderUrl);
    }

    [Fact]
    public async Task GetStyleSheetHeader_PublicationTheServerDoesNotKnow_Failed()
    {
        await OpenSurvey("s-patient");
        // A publication made locally is not one the server lists, so the header lookup finds
        // nothing and the call reports Failed.
        Publications.PublicationsList = [new DbPublication("Local")];
        Assert.Equal("Failed", await ApiFunctions.GetStyleSheetHeader());
    }

    [Fact]
    public async Task UploadLocalPublication_ServerKnowsItOnce()
    {
        await OpenSurvey("s-visit");
        Publications.PublicationsList = [new DbPublication("Side door")];
        Assert.False((await ApiFunctions.GetSurveyPublicationStatus())!.PublicationExist);

        // The first upload is accepted, and from then on the server lists the publication for the
        // survey; a second upload of the same id is refused, so that call gives Failed.
        Assert.Equal("Ok", await ApiFunctions.UploadLocalPublication());
        Assert.True((await ApiFunctions.GetSurveyPublicationStatus())!.PublicationExist);
        Assert.Equal("Failed", await ApiFunctions.UploadLocalPublication());
    }
    #endregion

    #region answers
    [Fact]
    public async Task UploadSurveyAnswers_RespondentNamingAnUnknownQuestion_IsInFailed()
    {
        await OpenSurvey("s-visit");
        var good = Respondent(201, 2001);
        var bad = Respondent(999, 2001);

        // The call as a whole is Ok even though one respondent was refused; the outcome for each
        // respondent is only in the Saved and Failed lists. Question 999 is not in s-visit, so
        // only the good respondent is stored, under the first publication, p-entrance.
        Assert.Equal("Ok", await ApiFunctions.UploadSurveyAnswers(new Answers([good, bad])));
        var result = UploadSurveyAnswersResult.GetUploadSurveyAnswersResultInstance()!;
        Assert.Equal([good.Id!], result.Saved);
        Assert.Equal([bad.Id!], result.Failed);
        Assert.Equal([good.Id!], _mServer.Store.Respondents["p-entrance"].Keys);
    }

    [Fact]
    public async Task UploadSurveyAnswers_ServerGone_ResetsTheLastResult()
    {
        await OpenSurvey("s-visit");
        Assert.Equal("Ok", await ApiFunctions.UploadSurveyAnswers(new Answers([Respondent(201, 2001)])));
        Environment.SetEnvironmentVariable("JALBELIA_API_URL", DeadUrl());

        // With the server gone the call fails, and the result instance holds no Saved ids, so the
        // ids from the earlier successful upload do not linger.
        Assert.NotEqual("Ok", await ApiFunctions.UploadSurveyAnswers(new Answers([Respondent(201, 2002)])));
        Assert.Empty(UploadSurveyAnswersResult.GetUploadSurveyAnswersResultInstance()!.Saved);
    }

    [Fact]
    public async Task UploadDeletedSurvey_SurveyGoneFromServer_SendsSurveyPublicationAndAnswers()
    {
        await OpenSurvey("s-visit");
        var survey = Assert.IsType<Survey>(await ApiFunctions.GetSurvey("s-visit"));
        // The survey is stored locally first. Once it is removed from surveys.json the server
        // reports it gone, so the upload has to carry the survey itself, which the server keeps
        // under s-visit with its two pages.
        Assert.Equal("Ok", DbFunctions.InsertOrUpdate(DbFunctions.DbTypes.Survey, new DbSurvey(survey)));
        var surveys = JsonNode.Parse(File.ReadAllText(_mDataFolder + "surveys.json"))!.AsArray();
        surveys.Remove(surveys.Single(s => (string?)s!["PublicId"] == "s-visit"));
        File.WriteAllText(_mDataFolder + "surveys.json", surveys.ToJsonString());
        Assert.False((await ApiFunctions.GetSurveyPublicationStatus())!.SurveyExist);

        var respondent = Respondent(202, 2011);
        Assert.Equal("Ok", await ApiFunctions.UploadDeletedSurvey(new Answers([respondent])));
        var result = UploadSurveyAnswersResult.GetUploadSurveyAnswersResultInstance()!;
        // All three flags set means the server received the survey, kept the publication whose
        // survey id matched, and checked the respondent against the questions of the survey it was
        // sent.
        Assert.True(result.ObjectRecieved && result.SurveySaved && result.PublicationSaved);
        Assert.Equal([respondent.Id!], result.Saved);
        Assert.Equal(2, _mServer.Store.DeletedSurveys["s-visit"].Pages!.Count);
    }
    #endregion
}
