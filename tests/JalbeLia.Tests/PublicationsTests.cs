/*
 * Each test drives the app through text commands sent to a fresh session and checks the screen
 * text each command returns, the rows in the app's SQLite files and the image folders. The helpers
 * build on each other: Open logs in and picks a survey by its place in the list, Download and
 * CreatePublication act on the publications screen Open leaves, and Answer runs respondent scripts
 * from that screen and returns to it. Server state is changed by editing or moving files in the
 * session's data folder, and is read back through the session's server store. Screen checks rely
 * on the order in which views appear in the dump.
 */
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using JalbeLia.Data.Classes;
using JalbeLia.Data.DB.DBModel;
using SQLite;
using DateTime = System.DateTime;

namespace JalbeLia.Tests;

// The publications screen and its dialogs from the device: open, download, delete, create, start answering, upload.
public class PublicationsTests : IDisposable
{
    /// <summary>
    /// xUnit creates a new instance for every test, so each test gets its own session, which
    /// Dispose ends.
    /// </summary>
    private readonly AppSession _mSession = new();

    public void Dispose() => _mSession.Dispose();

    #region helpers
    /// <summary>
    /// Expected texts come from the app's own resources, so the checks follow whatever wording the
    /// app shows.
    /// </summary>
    private static string T(string key) => JalbeLiaResources.GetStringResource(key);

    /// <summary>
    /// Respondent scripts for Answer: each runs as one Run call and must end on the confirmation
    /// screen. NoWithText sends twice, typing into view 2011 between the two sends.
    /// </summary>
    private static readonly string[] Yes = ["tap 2001", "tap sendButton_survey"];
    /// <summary>
    /// Answering with this script stores a respondent with an answer to question 202, as the
    /// refused-answers test relies on.
    /// </summary>
    private static readonly string[] NoWithText = ["tap 2002", "tap sendButton_survey", "type 2011 Bigger signs", "tap sendButton_survey"];

    // the publication rows as "icon name answers", top to bottom
    private static List<string> Rows(string screen) => Regex.Matches(screen,
            @"image=(\w+)\s+LinearLayout\s+TextView #textViewPublicationName text=""([^""]*)""[^#]*#textViewPublicationCreateDate[^#]*#textViewPublicationNrOfAnswers[^#]*#answersNumbers text=""(\d+)""")
        .Select(m => $"{m.Groups[1].Value} {m.Groups[2].Value} {m.Groups[3].Value}").ToList();

    // the screen line of a view
    private static string Line(string screen, string id) => screen.Split('\n').First(l => Regex.IsMatch(l, $"#{id}( |$)"));

    /// <summary>
    /// The session runs the commands in order and returns the screen text after the last one.
    /// </summary>
    private string Run(params string[] commands) => _mSession.Run(commands);

    // logged in as anna, the survey opened from the list
    private string Open(string survey)
    {
        // LogIn returns the survey list screen, whose names give the row index used below.
        var list = _mSession.LogIn();
        var names = Regex.Matches(list, @"#textViewSurveyInfoName text=""([^""]*)""").Select(m => m.Groups[1].Value).ToList();
        // The index is the survey's position among the listed names; a name that is not listed
        // gives -1.
        return Run($"item surveys_activity_recycleview {names.IndexOf(survey)}");
    }

    private string Download(string survey)
    {
        Open(survey);
        // Returns the publications screen after the download, with its snackbar and button states.
        return Run("tap buttonSurveyPublicationsDownloadPublicationsActivity");
    }

    /// <summary>
    /// Needs the publications screen of a downloaded survey, since the create button stays disabled
    /// before download.
    /// </summary>
    private string CreatePublication(string name) =>
        Run("tap floatingActionButtonPublicationsActivity", $"type editTextPublicationNameCreatePublication {name}", "tap buttonCreatePublicationCreatePublication");

    // respondents answer the publication of that row, then staff come back with the PIN
    private string Answer(int row, params string[][] respondents)
    {
        // The PIN typed here is the one the confirm dialog asks for at the end.
        Run($"item recyclerViewPublicationsActivity {row}", "type editTextPinCodePublication 1234", "tap buttonStartAnsweringPublication");
        foreach (var respondent in respondents)
        {
            // A script that does not end on the confirmation screen fails the test here, before
            // the next respondent starts.
            Assert.StartsWith("Activity: ConfirmationActivity", Run(respondent));
            // The confirmation screen counts down back to the survey; six seconds covers the
            // countdown, which shows three seconds left after two.
            Run("wait 6");
        }
        // "up" opens the PIN dialog; the returned publications screen shows the new answer counts.
        return Run("up", "type editText_pinCode_ConfirmPinCodeDialog 1234", "tap button_ok_ConfirmPinCodeDialog");
    }

    /// <summary>
    /// Opens the named file in the app's database folder, reads every row of the table for TRow and
    /// closes the connection when the method returns.
    /// </summary>
    private List<TRow> Db<TRow>(string file) where TRow : new()
    {
        using var db = new SQLiteConnection(_mSession.AppFolder + PathsResources.DatabaseFolderName + file);
        return db.Table<TRow>().ToList();
    }

    /// <summary>
    /// Reads a JSON file from the server's data folder, lets the caller change the parsed node in
    /// place, then writes it back; the app sees the change on its next refresh or request.
    /// </summary>
    private void EditServerFile(string file, Action<JsonNode> edit)
    {
        var node = JsonNode.Parse(File.ReadAllText(_mSession.DataFolder + file))!;
        edit(node);
        File.WriteAllText(_mSession.DataFolder + file, node.ToJsonString());
    }

    /// <summary>
    /// First throws if no survey with that PublicId is in the array.
    /// </summary>
    private void RemoveVisitSurveyFromServer() => EditServerFile("surveys.json", n => n.AsArray().Remove(n.AsArray().First(s => (string?)s!["PublicId"] == "s-visit")));

    /// <summary>
    /// Gives the survey a newer modification time on the server, so a refresh finds the downloaded
    /// copy out of date.
    /// </summary>
    private void ChangeLastModified(string publicId) => EditServerFile("surveys.json", n => n.AsArray().First(s => (string?)s!["PublicId"] == publicId)!["DateLastModified"] = "2025-04-01 10:00:00");
    #endregion

    [Fact]
    public void OpenSurvey_ShowsItsInfoAndMergedPublications_SearchReverseAndMenusWork()
    {
        Download("Visitor feedback");
        CreatePublication("Lobby");
        // Back goes to the survey list; row 2 is this survey there.
        Run("back");
        var screen = Run("item surveys_activity_recycleview 2");
        // "d" with the app culture gives the short date the screen shows.
        string Date(int month, int day) => new DateTime(2025, month, day).ToString("d", JalbeLiaResources.AppCultureInfo);
        Assert.Contains("text=\"Visitor feedback\"", Line(screen, "textViewSurveyInfoNamePublicationsActivity"));
        Assert.Contains(T("textViewSurveyInfoDescriptionText") + "Two short questions for visitors", screen);
        Assert.Contains(T("textViewSurveyInfoDateCreatedText") + Date(2, 3), screen);
        Assert.Contains(T("textViewSurveyInfoDateLastModifiedText") + Date(2, 20), screen);
        Assert.Contains(T("textViewSurveyLastDownloadDateText") + DateTime.Now.ToString("d", JalbeLiaResources.AppCultureInfo), screen);
        // The publication made on the device is listed first with circle_green_24; the server's
        // one has editor_red_24.
        Assert.Equal(["circle_green_24 Lobby 0", "editor_red_24 Main entrance 0"], Rows(screen));

        // The search matches regardless of case: "ENTR" finds "Main entrance"; clearing it brings
        // both rows back.
        Assert.Equal(["editor_red_24 Main entrance 0"], Rows(Run("type actionItemSurveysActivitySearch ENTR")));
        Assert.Equal(2, Rows(Run("type actionItemSurveysActivitySearch")).Count);
        // The reverse menu flips the order from the one checked above.
        Assert.Equal(["editor_red_24 Main entrance 0", "circle_green_24 Lobby 0"], Rows(Run("menu actionReversePublicationListOrder")));

        // Up, back and the go-to-surveys menu all lead to the survey list, each time from a
        // freshly opened survey.
        Assert.StartsWith("Activity: SurveysActivity", Run("up"));
        Assert.StartsWith("Activity: PublicationsActivity", Run("item surveys_activity_recycleview 0"));
        Assert.StartsWith("Activity: SurveysActivity", Run("back"));
        Run("item surveys_activity_recycleview 0");
        Assert.StartsWith("Activity: SurveysActivity", Run("menu settingsItemGoToSurveysActivity"));
        Run("item surveys_activity_recycleview 0");
        Assert.StartsWith("Activity: AboutActivity", Run("menu settingsItemAbout"));
        Assert.StartsWith("Activity: PublicationsActivity", Run("up"));
        // Logging out from the publications screen ends on the login screen with a toast.
        screen = Run("menu settingsItemLogout");
        Assert.StartsWith("Activity: LoginActivity", screen);
        Assert.Contains("Toast: " + T("successfulLogout"), screen);
    }

    [Fact]
    public void Download_StoresSurveyAndAllImages_ServerChangeEnablesDownloadAgain()
    {
        var screen = Open("Patient experience");
        // Before the download, delete and create cannot be used.
        Assert.Contains("disabled", Line(screen, "buttonSurveyPublicationsDeletePublicationsActivity"));
        Assert.Contains("disabled", Line(screen, "floatingActionButtonPublicationsActivity"));

        screen = Run("tap buttonSurveyPublicationsDownloadPublicationsActivity");
        Assert.Contains("Snackbar: " + T("successfulDownloadSurvey"), screen);
        Assert.Contains("disabled", Line(screen, "buttonSurveyPublicationsDownloadPublicationsActivity"));
        Assert.DoesNotContain("disabled", Line(screen, "buttonSurveyPublicationsDeletePublicationsActivity"));
        Assert.DoesNotContain("disabled", Line(screen, "floatingActionButtonPublicationsActivity"));
        // The stored survey row is found by its ToBeKey; wrapping it in DbSurvey yields its 6
        // pages.
        Assert.Equal(6, new DbSurvey(Db<DbSurvey>("Surveys.db").Single(s => s.ToBeKey == "u-annas-patient")).Pages!.Count);
        // Status 0 is what a completed download leaves in the survey info row.
        Assert.Equal(0, Db<DbSurveyInfo>("SurveysInfo.db").Single(s => s.PublicId == "s-patient").Status);
        // Images are saved under a per-user folder with a numbered subfolder; sorting makes the
        // list comparable.
        var images = Directory.GetFiles(_mSession.AppFolder + "SurveysImages/u-anna/1/").Select(Path.GetFileName).Order().ToList();
        Assert.Equal(["101DesignObjectImage.png", "1021.png", "1022.png", "105LeftFlag.png", "105RightFlag.png", "106.png", "1071.png",
            "1080.png", "1081.png", "1083.png", "1084.png", "1090.png", "10910.png", "1095.png"], images);

        // A refresh with an unchanged server leaves download disabled; after ChangeLastModified
        // the same refresh enables it.
        Assert.Contains("disabled", Line(Run("tap swipeRefreshLayoutPublicationsActivity"), "buttonSurveyPublicationsDownloadPublicationsActivity"));
        ChangeLastModified("s-patient");
        Assert.DoesNotContain("disabled", Line(Run("tap swipeRefreshLayoutPublicationsActivity"), "buttonSurveyPublicationsDownloadPublicationsActivity"));
    }

    [Fact]
    public void Download_ImageTheServerLacks_FailureShown_SurveyStaysNotDownloadedUntilARetryWorks()
    {
        // The image is moved aside into the session folder so it can be put back for the retry.
        File.Move(_mSession.DataFolder + "images/doctor.png", _mSession.Folder + "doctor.png");
        var screen = Download("Patient experience");
        Assert.Contains("Snackbar: " + T("failedSavingSurveyImage"), screen);
        Assert.DoesNotContain(T("successfulDownloadSurvey"), screen);
        Assert.DoesNotContain("disabled", Line(screen, "buttonSurveyPublicationsDownloadPublicationsActivity"));
        Assert.Contains("disabled", Line(screen, "floatingActionButtonPublicationsActivity"));
        // With one image missing, no survey info row is stored at all, so the survey still counts
        // as not downloaded.
        Assert.Empty(Db<DbSurveyInfo>("SurveysInfo.db"));

        File.Move(_mSession.Folder + "doctor.png", _mSession.DataFolder + "images/doctor.png");
        Assert.Contains("Snackbar: " + T("successfulDownloadSurvey"), Run("tap buttonSurveyPublicationsDownloadPublicationsActivity"));
    }

    [Fact]
    public void DownloadButton_ServerChangedButAnswersWait_StaysDisabled()
    {
        Download("Visitor feedback");
        // One stored respondent is enough to keep download disabled even after the server copy
        // changes.
        Answer(0, Yes);
        ChangeLastModified("s-visit");
        Assert.Contains("disabled", Line(Run("tap swipeRefreshLayoutPublicationsActivity"), "buttonSurveyPublicationsDownloadPublicationsActivity"));
    }

    [Fact]
    public void Delete_AfterConfirmation_RemovesAnswersDevicePublicationsSurveyAndImages()
    {
        Download("Visitor feedback");
        CreatePublication("Lobby");
        Answer(0, Yes);
        // The answer shows the survey's image folder exists before the delete.
        Assert.True(Directory.Exists(_mSession.AppFolder + "SurveysImages/u-anna/2/"));

        var screen = Run("tap buttonSurveyPublicationsDeletePublicationsActivity");
        Assert.Contains($"message=\"{T("deleteSurveyConfirmText")}\"", screen);
        // Cancelling the confirmation stays on the screen and keeps the respondent.
        Assert.StartsWith("Activity: PublicationsActivity", Run("dialog negative"));
        Assert.Single(Db<DbRespondent>("Respondents.db"));

        screen = Run("tap buttonSurveyPublicationsDeletePublicationsActivity", "dialog positive");
        Assert.StartsWith("Activity: SurveysActivity", screen);
        Assert.Contains("Toast: \"Visitor feedback\" " + T("successfulDeleteSurvey"), screen);
        // Back in the list, the survey's icon is circle_red_24, as for surveys not downloaded.
        Assert.Contains("image=circle_red_24\n          LinearLayout\n            TextView #textViewSurveyInfoName text=\"Visitor feedback\"", screen);
        Assert.Empty(Db<DbRespondent>("Respondents.db"));
        Assert.Empty(Db<DbPublication>("Publications.db"));
        Assert.Empty(Db<DbSurvey>("Surveys.db"));
        Assert.DoesNotContain(Db<DbSurveyInfo>("SurveysInfo.db"), s => s.PublicId == "s-visit");
        Assert.False(Directory.Exists(_mSession.AppFolder + "SurveysImages/u-anna/2/"));
        // The style sheet header folder goes too; the header was saved when answering started.
        Assert.False(Directory.Exists(_mSession.AppFolder + PathsResources.StyleSheetHeadersFolderName));
    }

    [Fact]
    public void CreatePublication_AddsItToListAndDb_EmptyNameIsRefused()
    {
        Download("Visitor feedback");
        // With no name typed, the dialog stays open and a toast explains why.
        var screen = Run("tap floatingActionButtonPublicationsActivity", "tap buttonCreatePublicationCreatePublication");
        Assert.Contains("Dialog: CreatePublication", screen);
        Assert.Contains("Toast: " + T("emptyPublicationNameCreatePublication"), screen);

        screen = Run("type editTextPublicationNameCreatePublication Lobby", "tap buttonCreatePublicationCreatePublication");
        Assert.DoesNotContain("Dialog:", screen);
        Assert.Contains("Snackbar: \"Lobby\" " + T("successfulCreatePublication"), screen);
        Assert.Equal(["circle_green_24 Lobby 0", "editor_red_24 Main entrance 0"], Rows(screen));
        var stored = Assert.Single(Db<DbPublication>("Publications.db"));
        // A publication made on the device is stored with Status false.
        Assert.Equal(("Lobby", "s-visit", false), (stored.Name, stored.SurveyId, stored.Status));
    }

    [Fact]
    public void StartAnswering_TakesFourDigitPin_StoresItAndTheHeader_OpensSurvey()
    {
        Download("Visitor feedback");
        Run("item recyclerViewPublicationsActivity 0");
        // Three or five digits are refused with the same warning; only four are accepted.
        foreach (var pin in new[] { "123", "12345" })
            Assert.Contains("Toast: " + T("pinCodeWarning"), Run($"type editTextPinCodePublication {pin}", "tap buttonStartAnsweringPublication"));

        var screen = Run("type editTextPinCodePublication 1234", "tap buttonStartAnsweringPublication");
        Assert.StartsWith("Activity: SurveyActivity", screen);
        Assert.Contains("image=bitmap", Line(screen, "headerImageView_survey"));
        // Starting saves the header image from the server under the publication's id, byte for
        // byte.
        Assert.Equal(File.ReadAllBytes(_mSession.DataFolder + "images/header-orange.png"), File.ReadAllBytes(_mSession.AppFolder + "StyleSheetHeaders/p-entrance.png"));
        Run("up", "type editText_pinCode_ConfirmPinCodeDialog 1234", "tap button_ok_ConfirmPinCodeDialog");
        // The PIN is remembered: reopening the publication shows it filled in.
        Assert.Contains("text=\"1234\"", Line(Run("item recyclerViewPublicationsActivity 0"), "editTextPinCodePublication"));
    }

    [Fact]
    public void StartAnswering_HeaderImageTheServerLacks_FailureShown_DialogStays()
    {
        Download("Visitor feedback");
        // The header is deleted after the download, so only starting the publication needs it.
        File.Delete(_mSession.DataFolder + "images/header-orange.png");
        var screen = Run("item recyclerViewPublicationsActivity 0", "type editTextPinCodePublication 1234", "tap buttonStartAnsweringPublication");
        Assert.StartsWith("Activity: PublicationsActivity", screen);
        Assert.Contains("Dialog: Publication", screen);
        Assert.Contains("Toast: " + T("failedSavingStyleSheetHeader"), screen);
    }

    [Fact]
    public void StartAnswering_DevicePublicationHasNoHeaderButStarts_NotDownloadedSurveyCannotStart()
    {
        Download("Visitor feedback");
        CreatePublication("Lobby");
        // Row 0 is the device publication "Lobby"; the survey opens on its first page (view #2001)
        // and no header is saved.
        var screen = Run("item recyclerViewPublicationsActivity 0", "type editTextPinCodePublication 1234", "tap buttonStartAnsweringPublication");
        Assert.StartsWith("Activity: SurveyActivity", screen);
        Assert.Contains("#2001", screen);
        Assert.Empty(Directory.GetFiles(_mSession.AppFolder + PathsResources.StyleSheetHeadersFolderName));

        // "Staff survey" has not been downloaded, so its publication dialog explains this and
        // disables the start button.
        Open("Staff survey");
        screen = Run("item recyclerViewPublicationsActivity 0", "type editTextPinCodePublication 1234", "tap buttonStartAnsweringPublication");
        Assert.StartsWith("Activity: PublicationsActivity", screen);
        Assert.Contains(T("pinCodeSurveyNotDownloadedText"), screen);
        Assert.Contains("disabled", Line(screen, "buttonStartAnsweringPublication"));
    }

    [Fact]
    public void ServerGone_SurveyStillStartsWithoutHeader_UploadKeepsTheAnswers()
    {
        Download("Visitor feedback");
        // With the server stopped, the survey still starts and takes an answer, but no header file
        // is written.
        _mSession.StopServer();
        var screen = Answer(0, Yes);
        Assert.Equal(["editor_red_24 Main entrance 1"], Rows(screen));
        Assert.Empty(Directory.GetFiles(_mSession.AppFolder + PathsResources.StyleSheetHeadersFolderName));

        screen = Run("item recyclerViewPublicationsActivity 0", "tap buttonUploadAnswersPublication");
        Assert.Contains("Toast: " + T("noInternetConnection"), screen);
        // After the failed upload, the button stays usable and the respondent stays on the device.
        Assert.DoesNotContain("disabled", Line(screen, "buttonUploadAnswersPublication"));
        Assert.Single(Db<DbRespondent>("Respondents.db"));
    }

    [Fact]
    public void Upload_ServerPublication_AnswersLeaveTheDeviceAndButtonIsDisabled()
    {
        Download("Visitor feedback");
        // Two respondents give the row the count 2.
        Assert.Equal(["editor_red_24 Main entrance 2"], Rows(Answer(0, Yes, NoWithText)));

        var screen = Run("item recyclerViewPublicationsActivity 0", "tap buttonUploadAnswersPublication");
        Assert.Contains("Toast: " + T("uploadAnswerSuccessful"), screen);
        Assert.Contains("disabled", Line(screen, "buttonUploadAnswersPublication"));
        Assert.Equal(["editor_red_24 Main entrance 0"], Rows(screen));
        Assert.Empty(Db<DbRespondent>("Respondents.db"));
        // Both respondents reach the server under the publication id p-entrance.
        Assert.Equal(2, _mSession.Server.Store.Respondents["p-entrance"].Count);
    }

    [Fact]
    public void Upload_DevicePublication_IsUploadedFirstThenItsAnswers()
    {
        Download("Visitor feedback");
        CreatePublication("Lobby");
        // The id is read before the upload, since the device row is removed by it.
        var id = Db<DbPublication>("Publications.db").Single().Id!;
        Answer(0, Yes);

        var screen = Run("item recyclerViewPublicationsActivity 0", "tap buttonUploadAnswersPublication");
        // The publication toast comes before the answers toast, showing the publication is
        // uploaded first.
        Assert.Contains("Toast: " + T("deleteSurveyPublicationSuccessful") + "\nToast: " + T("uploadAnswerSuccessful"), screen);
        // "Lobby" now shows the server publication icon, and both counts are 0.
        Assert.Equal(["editor_red_24 Lobby 0", "editor_red_24 Main entrance 0"], Rows(screen));
        Assert.Equal("Lobby", _mSession.Server.Store.Publications[id].Name);
        Assert.Single(_mSession.Server.Store.Respondents[id]);
        Assert.Empty(Db<DbPublication>("Publications.db"));
        Assert.Empty(Db<DbRespondent>("Respondents.db"));
    }

    [Fact]
    public void Upload_SurveyGoneFromServer_SendsItBackWithPublicationAndAnswers()
    {
        Download("Visitor feedback");
        Answer(0, Yes);
        RemoveVisitSurveyFromServer();
        // Back goes to the survey list and the swipe refresh reloads it without the removed
        // survey.
        var screen = Run("back", "tap surveys_activity_swipe_to_refresh_layout");
        Assert.Contains("image=circle_green_24\n          LinearLayout\n            TextView #textViewSurveyInfoName text=\"Visitor feedback\"", screen);

        // Reopening the survey shows its publication still holding the one answer.
        Assert.Equal(["editor_red_24 Main entrance 1"], Rows(Run("item surveys_activity_recycleview 2")));
        screen = Run("item recyclerViewPublicationsActivity 0", "tap buttonUploadAnswersPublication");
        Assert.Contains("Toast: " + T("uploadAnswerSuccessful"), screen);
        // The survey comes back to the server in its DeletedSurveys store, found by PublicId.
        Assert.Equal("Visitor feedback", _mSession.Server.Store.DeletedSurveys["s-visit"].Name);
        Assert.Single(_mSession.Server.Store.Respondents["p-entrance"]);
        Assert.Empty(Db<DbRespondent>("Respondents.db"));
    }

    [Fact]
    public void Upload_ServerRefusesSomeAnswers_TheyStayAndTheMessageCountsThem()
    {
        Download("Visitor feedback");
        Answer(0, Yes, NoWithText);
        // The page at index 1 holds question 202, which only the NoWithText respondent answered.
        EditServerFile("surveys/s-visit.json", n => n["Pages"]!.AsArray().RemoveAt(1)); // question 202 is gone

        var screen = Run("item recyclerViewPublicationsActivity 0", "tap buttonUploadAnswersPublication");
        // The number in brackets counts the respondents the server refused.
        Assert.Contains("Toast: [1]" + T("failedUploadPublicationAnswers"), screen);
        Assert.Equal(["editor_red_24 Main entrance 1"], Rows(screen));
        // The refused respondent stays on the device, the accepted one is on the server.
        Assert.Contains("\"QuestionId\":202", Assert.Single(Db<DbRespondent>("Respondents.db")).QuestionsAsJson);
        Assert.Single(_mSession.Server.Store.Respondents["p-entrance"]);
    }
}
