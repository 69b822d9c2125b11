/*
 * Tests the data layer without the app screens, on a SQLite database created in a fresh temporary
 * folder for each test. The constructor points the static database path into that folder, creates
 * the tables, sets a current user and the app culture, and resets the static survey and
 * publication lists and indexes, which would otherwise carry state from one test to the next.
 * Tests store rows through DbFunctions, build the in-memory lists from server-shaped model
 * objects, merge them with the stored rows and check statuses, counts and the result strings
 * DbFunctions returns. Stored surveys and survey infos are read back under the current user's
 * public id followed by the survey id, as with user1s1.
 */
using System.Globalization;
using System.Text.RegularExpressions;
using JalbeLia.Data.Classes;
using JalbeLia.Data.DB;
using JalbeLia.Data.DB.DBModel;
using JalbeLia.Data.Model;
using DbQuestion = JalbeLia.Data.DB.DBModel.Question;
using Question = JalbeLia.Data.Model.Question;

namespace JalbeLia.Tests;

// The data layer on a real SQLite database in a fresh temporary folder per test.
public class DataLayerTests : IDisposable
{
    /// <summary>
    /// Root of this test's database and files; Dispose deletes it.
    /// </summary>
    private readonly string _mFolder;

    public DataLayerTests()
    {
        _mFolder = Path.Combine(Path.GetTempPath(), "JalbeLiaTests", Guid.NewGuid().ToString("N")) + "/";
        // The static database path is pointed into this test's folder before the tables are
        // created there.
        PathsResources.DbPath = _mFolder + PathsResources.DatabaseFolderName;
        Directory.CreateDirectory(PathsResources.DbPath);
        DbFunctions.CreateTables(PathsResources.DbPath);
        // The new object is discarded: building a User from another makes it the current user, as
        // the later switch to user2 in the first test shows by hiding user1's rows.
        _ = new User(new User { FirstName = "Anna", LastName = "Berg", Email = "anna@test", PublicId = "user1" });
        // The date tests depend on both values: the original culture name picks the date pattern,
        // AppCultureInfo formats the short dates.
        JalbeLiaResources.OrginalAppCultureInfoName = "en-US";
        JalbeLiaResources.AppCultureInfo = new CultureInfo("en-US");
        // Resets the static lists: an empty survey list, and publications rebuilt by the compare
        // on the empty database.
        SurveysInfo.CreateDbSurveyInfoList([]);
        Publications.PublicationsList = null;
        Publications.CompareWithDbAndUpdatePublicationsList();
        // Index 0 makes the first entry of each list the current survey and publication.
        IndexResources.SurveyIndex = 0;
        IndexResources.PublicationIndex = 0;
    }

    public void Dispose()
    {
        // A file still in use would make the delete throw; the folder is then left behind rather
        // than failing the test.
        try { Directory.Delete(_mFolder, true); } catch (IOException) { }
    }

    /// <summary>
    /// Server-shaped survey info with a fixed Id and creation date; only public id, name and
    /// modified date vary.
    /// </summary>
    private static SurveyInfo Info(string publicId, string name, string modified = "2024-05-01") =>
        new() { Id = 1, PublicId = publicId, Name = name, DateCreated = "2024-01-01", DateLastModified = modified };

    /// <summary>
    /// Status values used in these tests: 0 for a survey stored and on the server, -1 for one left
    /// only on the device, 1 for one only on the server.
    /// </summary>
    private static DbSurveyInfo StoredInfo(string publicId, string name, int status)
    {
        var info = new DbSurveyInfo(Info(publicId, name)) { Status = status };
        Assert.Equal("Ok", DbFunctions.InsertOrUpdate(DbFunctions.DbTypes.SurveyInfo, info));
        return info;
    }

    /// <summary>
    /// ToBeKey is the user id followed by the survey id, the key Get uses; the fixed download time
    /// feeds the last-download-date test.
    /// </summary>
    private static DbSurvey StoredSurvey(string surveyPublicId, string modified, params Page[] pages)
    {
        var survey = new DbSurvey
        {
            Id = surveyPublicId, Name = "S", ToBeKey = "user1" + surveyPublicId, UserPublicId = "user1",
            DateLastModified = modified, LastDownloadDate = "2024-06-02 10:11:12", Pages = [.. pages]
        };
        Assert.Equal("Ok", DbFunctions.InsertOrUpdate(DbFunctions.DbTypes.Survey, survey));
        return survey;
    }

    /// <summary>
    /// Each call stores a new respondent with one free-text question answered with alternative 3,
    /// even for the same publication id.
    /// </summary>
    private static DbRespondent StoredRespondent(string publicationId, string text = "yes")
    {
        var respondent = new DbRespondent
        {
            PublicationId = publicationId,
            Questions = [new DbQuestion(7, "Freetext", new Answer(3, text))]
        };
        Assert.Equal("Ok", DbFunctions.InsertOrUpdate(DbFunctions.DbTypes.Respondent, respondent));
        return respondent;
    }

    /// <summary>
    /// GetAll returns object; the list is read through IList, so this is used only where GetAll
    /// returns a list, not the count it gives for respondents of one publication.
    /// </summary>
    private static int Count(DbFunctions.DbTypes type) => ((System.Collections.IList)DbFunctions.GetAll(type)!).Count;

    #region DbFunctions

    [Fact]
    public void SurveyInfo_InsertUpdateGetDelete_KeepStatusAndReportResults()
    {
        var info = StoredInfo("s1", "Health", 0);
        // The row is read back under user1s1, the current user's id followed by the survey id.
        Assert.Equal(0, ((DbSurveyInfo)DbFunctions.Get(DbFunctions.DbTypes.SurveyInfo, "user1s1")!).Status);

        info.Status = -1;
        info.Name = "Health 2";
        // The same key makes the second insert update the row: status and name change, no second
        // row appears.
        Assert.Equal("Ok", DbFunctions.InsertOrUpdate(DbFunctions.DbTypes.SurveyInfo, info));
        var stored = (DbSurveyInfo)DbFunctions.Get(DbFunctions.DbTypes.SurveyInfo, "user1s1")!;
        Assert.Equal((-1, "Health 2"), (stored.Status, stored.Name));

        _ = new User(new User { FirstName = "Bo", LastName = "Ek", Email = "bo@test", PublicId = "user2" });
        // With another user current the row is hidden; switching back shows it again.
        Assert.Equal(0, Count(DbFunctions.DbTypes.SurveyInfo));
        _ = new User(new User { FirstName = "Anna", LastName = "Berg", Email = "anna@test", PublicId = "user1" });
        Assert.Equal(1, Count(DbFunctions.DbTypes.SurveyInfo));

        Assert.Equal("DeleteSuccessful", DbFunctions.Delete(DbFunctions.DbTypes.SurveyInfo, info));
        // A second delete finds nothing and reports it instead of throwing.
        Assert.Equal("ItemNotFoundToDelete", DbFunctions.Delete(DbFunctions.DbTypes.SurveyInfo, info));
        // A null item is not stored; the result names the type that failed.
        Assert.Equal("UpdateFailed : SurveyInfo", DbFunctions.InsertOrUpdate(DbFunctions.DbTypes.SurveyInfo, null));
    }

    [Fact]
    public void Survey_IsStoredWithPagesAsJsonAndReadBackWithPages()
    {
        var page = new Page { Sortorder = 1, Questions = [new Question { Id = 5, Name = "Age?", QuestionType = "Freetext" }] };
        var survey = StoredSurvey("s1", "2024-05-01", page);

        var stored = (DbSurvey)DbFunctions.Get(DbFunctions.DbTypes.Survey, "user1s1")!;
        // Get returns the row with Pages null: pages are kept only as JSON in the database.
        Assert.Null(stored.Pages);
        // This constructor reads PagesAsJson back into Pages.
        var read = new DbSurvey(stored, true);
        Assert.Equal("Age?", Assert.Single(Assert.Single(read.Pages!).Questions!).Name);
        Assert.Equal("2024-05-01", read.DateLastModified);

        survey.DateLastModified = "2024-07-01";
        survey.Pages = null;
        // Pages is null here, so the JSON from the stored row is set by hand to keep the page in
        // the update.
        survey.PagesAsJson = stored.PagesAsJson;
        Assert.Equal("Ok", DbFunctions.InsertOrUpdate(DbFunctions.DbTypes.Survey, survey));
        stored = (DbSurvey)DbFunctions.Get(DbFunctions.DbTypes.Survey, "user1s1")!;
        Assert.Equal("2024-07-01", stored.DateLastModified);
        Assert.Single(new DbSurvey(stored, true).Pages!);

        Assert.Equal("DeleteSuccessful", DbFunctions.Delete(DbFunctions.DbTypes.Survey, stored));
        Assert.Null(DbFunctions.Get(DbFunctions.DbTypes.Survey, "user1s1"));
    }

    [Fact]
    public void Publication_InsertUpdateGetAllDelete_PerCurrentSurvey()
    {
        SurveysInfo.SurveysInfoList = [new DbSurveyInfo(Info("s1", "A")), new DbSurveyInfo(Info("s2", "B"))];
        // A publication made from a name alone belongs to the current survey, s1 at index 0, and
        // has status false.
        var local = new DbPublication("Ward 1");
        Assert.Equal("Ok", DbFunctions.InsertOrUpdate(DbFunctions.DbTypes.Publication, local));
        local.Name = "Ward 2";
        // The second insert updates the same row, so a single publication is stored.
        Assert.Equal("Ok", DbFunctions.InsertOrUpdate(DbFunctions.DbTypes.Publication, local));

        var stored = Assert.Single((List<DbPublication>)DbFunctions.GetAll(DbFunctions.DbTypes.Publication)!);
        Assert.Equal(("Ward 2", false, "s1"), (stored.Name, stored.Status, stored.SurveyId));
        IndexResources.SurveyIndex = 1;
        // GetAll returns only publications of the current survey, so moving the index to s2 finds
        // none.
        Assert.Equal(0, Count(DbFunctions.DbTypes.Publication));

        Assert.Equal("DeleteSuccessful", DbFunctions.Delete(DbFunctions.DbTypes.Publication, local));
        Assert.Null(DbFunctions.Get(DbFunctions.DbTypes.Publication, local.ToBeKey!));
    }

    [Fact]
    public void Respondent_IsInsertedOnceCountedPerPublicationAndDeleted()
    {
        SurveysInfo.SurveysInfoList = [new DbSurveyInfo(Info("s1", "A"))];
        Publications.PublicationsList = [new DbPublication("P")];
        var first = StoredRespondent("p1");
        StoredRespondent("p1");
        StoredRespondent("p2");

        // A stored respondent cannot be updated: inserting it again is refused with this result.
        Assert.Equal("NotAllowedToUpdateAnswerObject", DbFunctions.InsertOrUpdate(DbFunctions.DbTypes.Respondent, first));
        // With a publication id GetAll returns the number of respondents for it, here 2 of the 3
        // stored.
        Assert.Equal(2, DbFunctions.GetAll(DbFunctions.DbTypes.Respondent, "p1"));
        Assert.Equal(3, Count(DbFunctions.DbTypes.Respondent));
        // The third argument makes GetAll return the respondents themselves, with their questions
        // stored as JSON.
        var stored = Assert.IsType<List<DbRespondent>>(DbFunctions.GetAll(DbFunctions.DbTypes.Respondent, "p2", true));
        Assert.Contains("\"Text\":\"yes\"", Assert.Single(stored).QuestionsAsJson);

        Assert.Equal("DeleteSuccessful", DbFunctions.Delete(DbFunctions.DbTypes.Respondent, first));
        Assert.Equal("ItemNotFoundToDelete", DbFunctions.Delete(DbFunctions.DbTypes.Respondent, first));
        // Deleting one of p1's two respondents leaves a count of 1.
        Assert.Equal(1, DbFunctions.GetAll(DbFunctions.DbTypes.Respondent, "p1"));
    }

    #endregion

    #region Surveys list

    [Fact]
    public void CompareWithDb_MarksSurveysOnlyOnDeviceAndBackOnServer()
    {
        StoredInfo("s1", "Back", -1);
        StoredInfo("s2", "Live", 0);
        StoredInfo("s3", "Gone", 0);

        SurveysInfo.CreateDbSurveyInfoList([Info("s4", "New"), Info("s2", "Live"), Info("s1", "Back")]);
        // The merge compares the server list with the stored rows, updates statuses in the list
        // and in the database, and sorts by name.
        SurveysInfo.CompareWithDbAndUpdateSurveysInfoList();

        // s1 is back on the server and returns to 0, s3 is gone and becomes -1, s2 stays 0, and s4
        // exists only on the server and gets 1.
        Assert.Equal(["Back 0", "Gone -1", "Live 0", "New 1"], SurveysInfo.SurveysInfoList.Select(s => $"{s.Name} {s.Status}"));
        Assert.Equal(0, ((DbSurveyInfo)DbFunctions.Get(DbFunctions.DbTypes.SurveyInfo, "user1s1")!).Status);
        Assert.Equal(-1, ((DbSurveyInfo)DbFunctions.Get(DbFunctions.DbTypes.SurveyInfo, "user1s3")!).Status);
    }

    [Fact]
    public async Task SurveysSearch_FindsAndKeepsSurveysOnlyOnDevice()
    {
        StoredInfo("s3", "Gone survey", 0);
        SurveysInfo.CreateDbSurveyInfoList([Info("s2", "Live survey"), Info("s1", "Another")]);
        SurveysInfo.CompareWithDbAndUpdateSurveysInfoList();

        // Case does not matter, and the survey that is only on the device is found too.
        await SurveysInfo.FilterSurveysInfoList("SURVEY");
        Assert.Equal(["Gone survey", "Live survey"], SurveysInfo.SurveysInfoList.Select(s => s.Name));
        // An empty filter brings back the full list, sorted by name.
        await SurveysInfo.FilterSurveysInfoList("");
        Assert.Equal(["Another", "Gone survey", "Live survey"], SurveysInfo.SurveysInfoList.Select(s => s.Name));
    }

    [Fact]
    public void DeleteCurrentSurvey_RemovesSurveyLocalPublicationsAndAnswers()
    {
        var info = StoredInfo("s1", "A", 0);
        StoredSurvey("s1", "2024-05-01");
        SurveysInfo.SurveysInfoList = [info];
        var local = new DbPublication("Local");
        DbFunctions.InsertOrUpdate(DbFunctions.DbTypes.Publication, local);
        Publications.CreateDbPublicationsList([new Publication { Id = "p1", Name = "Server", SurveyId = "s1", CreateDate = "2024-01-02" }]);
        // The server publication joins the list through the merge, so both kinds are attached to
        // the current survey.
        Publications.CompareWithDbAndUpdatePublicationsList();
        StoredRespondent(local.Id!);
        StoredRespondent("p1");

        // Deleting the current survey removes its stored survey, its info row, both publications
        // and every answer of theirs.
        Assert.Equal("Ok", SurveysInfo.DeleteCurrentSurvey());
        Assert.Equal(0, Count(DbFunctions.DbTypes.Respondent));
        Assert.Equal(0, Count(DbFunctions.DbTypes.Publication));
        Assert.Null(DbFunctions.Get(DbFunctions.DbTypes.Survey, "user1s1"));
        Assert.Null(DbFunctions.Get(DbFunctions.DbTypes.SurveyInfo, "user1s1"));

        SurveysInfo.SurveysInfoList = [new DbSurveyInfo(Info("s2", "Not downloaded"))];
        // With no survey stored for the current entry the delete reports Failed.
        Assert.Equal("Failed", SurveysInfo.DeleteCurrentSurvey());
    }

    #endregion

    #region Publications list

    [Fact]
    public async Task PublicationsList_AddsDevicePublicationsWithAnswerCountsAndSearches()
    {
        SurveysInfo.SurveysInfoList = [new DbSurveyInfo(Info("s1", "A"))];
        var local = new DbPublication("Local ward");
        DbFunctions.InsertOrUpdate(DbFunctions.DbTypes.Publication, local);
        var server = new Publication { Id = "p1", Name = "Server ward", SurveyId = "s1", CreateDate = "2024-01-02" };
        DbFunctions.InsertOrUpdate(DbFunctions.DbTypes.Publication, new DbPublication(server, 0));
        Publications.PublicationsList = [local];
        StoredRespondent(local.Id!);
        StoredRespondent("p1");
        StoredRespondent("p1");

        Publications.CreateDbPublicationsList([server, new Publication { Id = "p2", Name = "Clinic", SurveyId = "s1", CreateDate = "2024-01-03" }]);
        Publications.CompareWithDbAndUpdatePublicationsList();
        // Merged list sorted by name: server publications have status true, the local one false,
        // and NrOfAnswers counts the respondents stored under each publication id.
        Assert.Equal(["Clinic True 0", "Local ward False 1", "Server ward True 2"],
            Publications.PublicationsList!.Select(p => $"{p.Name} {p.Status} {p.NrOfAnswers}"));

        // Filtering by part of the name, regardless of case, keeps the two wards.
        await Publications.FilterPublicationsInfoList("WARD");
        Assert.Equal(2, Publications.PublicationsList!.Count);
        // Added while filtered, yet the cleared filter shows it, so AddToList adds to the full
        // list and not only to the filtered view.
        Publications.AddToList(new DbPublication("New"));
        await Publications.FilterPublicationsInfoList("");
        Assert.Equal(["Clinic", "Local ward", "New", "Server ward"], Publications.PublicationsList!.Select(p => p.Name));
    }

    [Fact]
    public void StoredSurvey_DecidesDownloadButtonAndLastDownloadDate()
    {
        var info = StoredInfo("s1", "A", 0);
        SurveysInfo.SurveysInfoList = [info];
        StoredSurvey("s1", "2024-05-01");
        // Same modified date on the stored survey and its info, so there is nothing new to
        // download.
        Assert.False(Publications.EnableDownloadButton());
        // The stored download time is shown as its day in the culture's short date pattern, with
        // the time dropped.
        Assert.Equal("Last downloaded: " + new System.DateTime(2024, 6, 2).ToString("d", JalbeLiaResources.AppCultureInfo), Publications.GetLastDownloadDate());

        info.DateLastModified = "2024-08-01";
        // A later modified date on the survey info enables the download button.
        Assert.True(Publications.EnableDownloadButton());
        info.Status = 1;
        // Status 1 marks a survey not downloaded, so the label has no date.
        Assert.Equal("Last downloaded: ", Publications.GetLastDownloadDate());

        // The cached survey is cleared so the date has to be looked up, and no survey is stored
        // for s9.
        Publications.DbSurveyInstance = null;
        info.Status = 0;
        SurveysInfo.SurveysInfoList = [StoredInfo("s9", "Missing", 0)];
        Assert.Equal("GetObjectFailed", Publications.GetLastDownloadDate());
    }

    #endregion

    #region Survey and answers

    [Fact]
    public void GetImagesUrlIdsList_CollectsEveryImageAndPointsCommentsToLocalFiles()
    {
        Question Q(int id, string type, string? mode = null) => new() { Id = id, QuestionType = type, QuestionMode = mode! };
        var single = Q(1, "SingleChoice", "ShowImage");
        single.Alternatives = [new Alternative { Id = 11, ImageUrl = "u/a11" }, new Alternative { Id = 12 }];
        var boxText = Q(2, "MultiChoice", "ShowBoxAndText");
        boxText.Alternatives = [new Alternative { Id = 21, ImageUrl = "u/a21" }];
        var image = Q(3, "Image");
        image.ImageUrl = "u/q3";
        var vas = Q(4, "VAS", "ShowImage");
        vas.LeftFlagImageUrl = "u/l";
        vas.RightFlagImageUrl = "u/r";
        vas.Alternatives = [new Alternative { Id = 41, ImageUrl = "u/a41" }];
        var slider = Q(5, "Slider");
        slider.Slider = new SliderValues { MinValue = 10, StepValue = 5, Images = ["u/s0", "", "u/s2"] };
        var comment = Q(6, "Comment");
        comment.Name = "<p>Look <img src=\"u/c1\" alt=\"x\"> and <IMG SRC='u/c2' /></p>";
        comment.DesignObject = new Design { ImageUrl = "u/d6" };
        var survey = new Survey { Id = "s1", Pages = [new Page { Questions = [single, boxText, image] }, new Page { Questions = [vas, slider, comment] }] };

        // The second argument makes the method also rewrite image tags in comment texts to local
        // files under the given folder.
        var images = survey.GetImagesUrlIdsList("/imgs/", true);

        // Keys are image URLs, values the local names: alternative ids (12 has no image, and
        // ShowBoxAndText leaves out 21), the question id, flag suffixes, and for slider question 5
        // its id followed by MinValue plus index times StepValue, so 10+0*5 gives 510 and 10+2*5
        // gives 520, while the empty slot becomes IgnoreImage; comment images take the id followed
        // by their place, 61 and 62, found with tag and attribute in any case.
        Assert.Equal(["u/a11=11", "u/q3=3", "u/l=4LeftFlag", "u/r=4RightFlag", "u/a41=41", "u/s0=510",
            "IgnoreImage=IgnoreImage", "u/s2=520", "u/c1=61", "u/c2=62", "u/d6=6DesignObjectImage"], images.Select(i => $"{i.Key}={i.Value}"));
        Assert.Equal("<p>Look <img src=\"file:///imgs/61.png\" alt=\"x\"> and <IMG SRC='file:///imgs/62.png' /></p>", comment.Name);
    }

    [Fact]
    public void DecodeHtml_DecodesQuestionAndAlternativeTexts()
    {
        var question = new Question
        {
            Name = "Caf&eacute; &amp; bar?", LeftFlag = "&lt;low", RightFlag = "high&gt;", DefaultDropDownText = "&quot;pick&quot;",
            Alternatives = [new Alternative { Name = "Yes &#38; no" }]
        };
        // Named and numeric entities are both decoded in question texts, flag texts, the drop-down
        // default and alternative names.
        new Survey { Pages = [new Page { Questions = [question] }] }.DecodeHtml();
        Assert.Equal(["Café & bar?", "<low", "high>", "\"pick\"", "Yes & no"],
            [question.Name, question.LeftFlag, question.RightFlag, question.DefaultDropDownText, question.Alternatives[0].Name]);
    }

    [Fact]
    public void Answers_FromStoredRespondents_EncodeTextsForUpload()
    {
        SurveysInfo.SurveysInfoList = [new DbSurveyInfo(Info("s1", "A"))];
        Publications.PublicationsList = [new DbPublication(new Publication { Id = "p1", Name = "P", SurveyId = "s1" }, 0)];
        var stored = StoredRespondent("p1", "<b>Tom & Jerry</b>");

        // Answers takes the user id from the current user, the survey id from the current survey,
        // and p1 from the publication in use.
        var answers = new Answers((List<DbRespondent>)DbFunctions.GetAll(DbFunctions.DbTypes.Respondent, "p1", true)!);

        Assert.Equal(("user1", "s1", "p1"), (answers.UserId, answers.SurveyId, answers.PublicationId));
        var respondent = Assert.Single(answers.Respondents);
        // Each respondent keeps its stored id and date stamp.
        Assert.Equal((stored.Id, stored.Datestamp), (respondent.Id, respondent.DateStamp));
        var answer = Assert.Single(Assert.Single(respondent.Questions).Answers!);
        // Answer texts are HTML-encoded for upload, so angle brackets and the ampersand become
        // entities, and the alternative id is kept.
        Assert.Equal((3, "&lt;b&gt;Tom &amp; Jerry&lt;/b&gt;"), (answer.AlternativId, answer.Text));
    }

    #endregion

    #region Resources and dates

    [Fact]
    public void LocalPublicationDate_IsShownInTheAppCulture()
    {
        SurveysInfo.SurveysInfoList = [new DbSurveyInfo(Info("s1", "A"))];
        var publication = new DbPublication("P");
        // A publication made on the device is dated now, shown in the short date pattern of the
        // app culture.
        Assert.Equal(System.DateTime.Now.ToString("d", JalbeLiaResources.AppCultureInfo), publication.GetDateCreated());
        // With this original culture name the dates use a day-month-year pattern with two-digit
        // parts, in the ar-SY culture, and the time is dropped.
        JalbeLiaResources.OrginalAppCultureInfoName = "ar-SA";
        Assert.Equal(new System.DateTime(2024, 2, 1).ToString("dd-MM-yyyy", new CultureInfo("ar-SY")),
            new DbSurveyInfo(Info("s1", "A")) { DateCreated = "2024-02-01T08:00:00" }.GetDateCreated());
        // A date that cannot be read comes back unchanged.
        Assert.Equal("soon", new DbSurveyInfo(Info("s1", "A")) { DateLastModified = "soon" }.GetDateLastModified());
    }

    [Fact]
    public void GetStringResource_KnowsEveryKeyTheCodeUsesAndGivesBackUnknownOnes()
    {
        var root = AppContext.BaseDirectory;
        // Walks up from the test output folder until the folder holding the solution file is
        // found.
        while (!File.Exists(Path.Combine(root, "JalbeLia.sln")))
            root = Path.GetDirectoryName(root.TrimEnd('/'))!;
        var keys = new SortedSet<string>();
        // Scans the source files whose path contains either name, and takes every quoted word
        // inside each resource lookup call, so a call choosing between keys adds all of them.
        foreach (var file in Directory.EnumerateFiles(root, "*.cs", SearchOption.AllDirectories)
                     .Where(f => f.Contains("001_JalbeLiaAndroid") || f.Contains("002_Data")))
        foreach (Match call in Regex.Matches(File.ReadAllText(file), @"GetStringResource\(([^;]*?""\w+""[^;]*?)\)\s*[;.+)},]"))
        foreach (Match key in Regex.Matches(call.Groups[1].Value, @"""(\w+)"""))
            keys.Add(key.Groups[1].Value);

        // A floor on the number of keys shows the scan really reached the source files.
        Assert.True(keys.Count >= 85, $"{keys.Count} keys found");
        // A key counts as missing when the lookup gives the key itself back, as it does for the
        // unknown text checked last.
        var missing = keys.Where(k => JalbeLiaResources.GetStringResource(k) == k).ToList();
        Assert.Empty(missing);
        Assert.Contains("YYYY", JalbeLiaResources.GetStringResource("footerText"));
        // Two # marks split this text into three parts.
        Assert.Equal(3, JalbeLiaResources.GetStringResource("confirmationSubmitAnswerText").Split('#').Length);
        Assert.Equal("Server error 500", JalbeLiaResources.GetStringResource("Server error 500"));
    }

    #endregion
}
