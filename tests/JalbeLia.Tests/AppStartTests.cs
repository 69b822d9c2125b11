/*
 * Drives the app end to end through AppSession: each test gets its own server on a loopback port
 * with a copied data folder and its own app folder, sends device commands and asserts on the
 * screen text that comes back. Some tests rewrite the server's JSON files in the copied data
 * folder before or between commands, or take the server or API away by pointing the environment
 * URLs at dead ports. Commands that end the process run in a child device process instead of in
 * this one. Texts the app shows are compared through the resource lookup, so changed wording in
 * the resources does not break them.
 */
using System.Diagnostics;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using JalbeLia.Data.Classes;
using JalbeLia.Data.DB;
using JalbeLia.Data.DB.DBModel;

namespace JalbeLia.Tests;

// The first screens from the device: log in, the update prompt, the survey list, About, log out and the exit dialog.
public class AppStartTests : IDisposable
{
    /// <summary>
    /// xUnit builds a new instance of the class for each test, so each test gets a fresh server,
    /// data copy and app folder, and Dispose removes them again.
    /// </summary>
    private readonly AppSession _mSession = new();

    public void Dispose() => _mSession.Dispose();

    #region helpers
    /// <summary>
    /// An unknown key comes back unchanged from the lookup, so a misspelt key here makes the
    /// assertion fail against the real screen text.
    /// </summary>
    private static string T(string key) => JalbeLiaResources.GetStringResource(key);

    // the survey rows as "icon name", top to bottom
    private static List<string> Rows(string screen) => Regex.Matches(screen, @"image=(\w+)\s+LinearLayout\s+TextView #textViewSurveyInfoName text=""([^""]*)""")
        .Select(m => m.Groups[1].Value + " " + m.Groups[2].Value).ToList();

    /// <summary>
    /// Unlike AppSession.LogIn this neither restarts the app nor skips the update prompt, so it
    /// works on a login screen that is already showing; only the screen after the tap comes back.
    /// </summary>
    private string LoginWith(string user, string password) => _mSession.Run($"type editText_username_loginActivity {user}", $"type editText_password_loginActivity {password}", "tap button_login_loginActivity");

    /// <summary>
    /// Works on the session's copy, so the shared default data folder stays as it was; the refresh
    /// test shows the server reads the changed file on its next request.
    /// </summary>
    private void EditServerSurveyList(Action<JsonArray> edit)
    {
        var file = _mSession.DataFolder + "surveys.json";
        // The file has to hold a JSON array at its top level, or AsArray throws.
        var surveys = JsonNode.Parse(File.ReadAllText(file))!.AsArray();
        edit(surveys);
        // Written back as compact JSON; the original layout of the file is not kept.
        File.WriteAllText(file, surveys.ToJsonString());
    }

    // the built device in a child process, for what ends the process: its output for those commands
    private string RunDeviceProcess(string commands)
    {
        // Falls back to dotnet on the PATH when the variable is unset; the child inherits this
        // process's environment, so it reaches the same server through the URLs AppSession set,
        // and --data gives it the same app folder.
        var start = new ProcessStartInfo(Environment.GetEnvironmentVariable("DOTNET_HOST_PATH") ?? "dotnet")
        {
            ArgumentList = { Path.Combine(AppContext.BaseDirectory, "Device.dll"), "--data", _mSession.AppFolder },
            RedirectStandardInput = true,
            RedirectStandardOutput = true
        };
        using var device = Process.Start(start)!;
        device.StandardInput.Write(commands);
        // Closing stdin ends the command stream, so the child sees the end of its input after the
        // last command instead of waiting for more.
        device.StandardInput.Close();
        // All output is read before waiting, so a child that fills the pipe cannot block the wait.
        var output = device.StandardOutput.ReadToEnd();
        // Fails the test after 60 seconds rather than hanging the run on a child that never exits.
        Assert.True(device.WaitForExit(60_000));
        return output;
    }
    #endregion

    [Fact]
    public void LogIn_EmptyFieldOrWrongPasswordStays_RightOneOpensSurveyListWithFirstName()
    {
        _mSession.Start();
        // The first screen carries the update prompt, because the served version file announces a
        // newer version, so it is skipped before the login fields are used.
        _mSession.Run("tap updateAppSkipButton");

        // Only the username is typed, so the empty password gives the empty-field snackbar.
        var screen = _mSession.Run("type editText_username_loginActivity anna", "tap button_login_loginActivity");
        Assert.Contains("Snackbar: " + T("emptyUsernameOrPassword"), screen);
        screen = LoginWith("anna", "wrong");
        Assert.StartsWith("Activity: LoginActivity", screen);
        Assert.Contains("Snackbar: " + T("unsuccessfulLoginingin"), screen);

        screen = LoginWith("anna", "anna123");
        Assert.StartsWith("Activity: SurveysActivity", screen);
        // The toolbar title is the welcome text followed directly by the first name the server
        // returns for the user.
        Assert.Contains("Title: \"" + T("welcomeLabelToolbar") + "Anna\"", screen);
    }

    [Fact]
    public void LogIn_ServerDown_TellsWhetherTheApiOrTheInternetIsAway()
    {
        _mSession.Start();
        _mSession.Run("tap updateAppSkipButton");

        // Only the API URL goes dead while the check URL still answers, which is what makes the
        // app blame the API instead of the connection.
        _mSession.StopApi();
        var screen = LoginWith("anna", "anna123");
        Assert.StartsWith("Activity: LoginActivity", screen);
        Assert.Contains("Snackbar: " + T("canNotReachApi"), screen);

        // Now both URLs are dead, so the connectivity check fails as well and the message changes;
        // only the login button is tapped again.
        _mSession.StopServer();
        Assert.Contains("Snackbar: " + T("noInternetConnection"), _mSession.Run("tap button_login_loginActivity"));
    }

    [Fact]
    public void UpdatePrompt_ShowsServerDescription_SkipWithIgnoreTickedKeepsItAwayAtNextStart()
    {
        // Start restarts the app in the same app folder, so preferences written by earlier steps
        // are read again at each start.
        var screen = _mSession.Start();
        Assert.Contains("Dialog: UpdateApp", screen);
        Assert.Contains("#updateAppMessage text=\"Version 1.1 uploads answers faster and fixes the page switches.\"", screen);

        _mSession.Run("tap updateAppSkipButton");
        // Skipping without the box ticked stores nothing, so the restart shows the prompt again.
        Assert.Contains("Dialog: UpdateApp", _mSession.Start());

        screen = _mSession.Run("tap updateAppIgnoreCheckBox", "tap updateAppSkipButton");
        Assert.DoesNotContain("Dialog: UpdateApp", screen);
        // Ticking the box before skipping stores the offered version as IgnoreVersionKey in the
        // app's shared preferences file, which the next start checks.
        Assert.Contains("<string name=\"IgnoreVersionKey\">1.1</string>", File.ReadAllText(_mSession.AppFolder + "shared_prefs/jalbelia.droid_preferences.xml"));
        Assert.DoesNotContain("Dialog: UpdateApp", _mSession.Start());
    }

    // Update ends the process (System.Environment.Exit)
    [Fact]
    public void UpdatePrompt_UpdateOpensStoreLinkAndEndsTheApp()
    {
        // The trailing screen command is a probe: had the app kept running after the update tap,
        // its output would echo it.
        var output = RunDeviceProcess("tap updateAppUpdateButton\nscreen\n");

        Assert.Contains("Dialog: UpdateApp", output);
        // The update tap sends a VIEW intent with a market URI for the app's package id before the
        // process ends.
        Assert.Contains("Intent: android.intent.action.VIEW market://details?id=jalbelia.droid", output);
        Assert.DoesNotContain("> screen", output);
    }

    // a failed update check (here a version number the app cannot read) would end the app from a worker thread
    [Fact]
    public void UpdateCheck_ServerVersionTheAppCannotRead_IsLoggedAndLoginGoesOn()
    {
        // Turns the served version string into one with three parts, which the app fails to read
        // with a FormatException, as the log assertion shows; the child process keeps any crash
        // away from the test host.
        File.WriteAllText(_mSession.DataFolder + "version.json", File.ReadAllText(_mSession.DataFolder + "version.json").Replace("\"1.1\"", "\"1.1.0\""));
        // No prompt to skip: with the check failed, the login fields are used straight after
        // start.
        var output = RunDeviceProcess("type editText_username_loginActivity anna\ntype editText_password_loginActivity anna123\ntap button_login_loginActivity\n");

        Assert.DoesNotContain("Dialog: UpdateApp", output);
        Assert.Contains("Activity: SurveysActivity", output);
        Assert.Contains("Error CheckAppUpdate login activity = System.FormatException", File.ReadAllText(_mSession.AppFolder + "JalbeLia/JalbeLiaLog.txt"));
    }

    [Fact]
    public void SurveyList_MergesDeviceSurveys_PullToRefreshReloads_ServerDownKeepsThem()
    {
        _mSession.Start();
        // Both rows are written with status 0 under the key user public id plus survey id; one
        // survey is also on the server, the other only on the device.
        foreach (var (id, name) in new[] { ("s-visit", "Visitor feedback"), ("s-old", "Old survey") })
            DbFunctions.InsertOrUpdate(DbFunctions.DbTypes.SurveyInfo, new DbSurveyInfo { Id = 9, PublicId = id, Name = name, DateCreated = "2025-01-01", DateLastModified = "2025-01-01 10:00:00", Status = 0, UserPublicId = "u-anna", ToBeKey = "u-anna" + id });

        var screen = _mSession.LogIn();
        // Rows come sorted by name; the icons show green for the survey only on the device, orange
        // for the one stored and also on the server, red for server surveys not stored.
        Assert.Equal(["circle_green_24 Old survey", "circle_red_24 Patient experience", "circle_red_24 Staff survey", "circle_orange_24 Visitor feedback"], Rows(screen));
        // Merging at login also marks the device-only survey with status -1 in the database.
        Assert.Equal(-1, (DbFunctions.Get(DbFunctions.DbTypes.SurveyInfo, "u-annas-old") as DbSurveyInfo)?.Status);

        EditServerSurveyList(surveys => surveys.Remove(surveys.First(s => (string?)s!["Name"] == "Staff survey")));
        // Pull-to-refresh reloads the server list, so the removed survey drops while both stored
        // surveys stay.
        screen = _mSession.Run("tap surveys_activity_swipe_to_refresh_layout");
        Assert.Equal(["circle_green_24 Old survey", "circle_red_24 Patient experience", "circle_orange_24 Visitor feedback"], Rows(screen));

        _mSession.StopServer();
        // With the server gone the refresh fails, shows the no-connection snackbar and keeps the
        // last list.
        screen = _mSession.Run("tap surveys_activity_swipe_to_refresh_layout");
        Assert.Contains("Snackbar: " + T("noInternetConnection"), screen);
        Assert.Equal(["circle_green_24 Old survey", "circle_red_24 Patient experience", "circle_orange_24 Visitor feedback"], Rows(screen));
    }

    [Fact]
    public void SurveyList_SearchByName_ClearingBringsAllBack_SortReverses()
    {
        _mSession.LogIn();

        // Search matches a part of the name regardless of case.
        Assert.Equal(["circle_red_24 Visitor feedback"], Rows(_mSession.Run("type search_view VIS")));
        // Typing nothing clears the filter and brings back all three server surveys.
        Assert.Equal(3, Rows(_mSession.Run("type search_view")).Count);
        // The sort menu turns the default name order around.
        Assert.Equal(["circle_red_24 Visitor feedback", "circle_red_24 Staff survey", "circle_red_24 Patient experience"], Rows(_mSession.Run("menu sortItemAppMenu")));
    }

    [Fact]
    public void SurveyList_ServerListFailsAtFirstLoad_ErrorShown_SortAndSearchLeaveTheEmptyList()
    {
        // A null modified date on the first server survey makes the whole list load fail with the
        // literal "Failed" snackbar, so the list starts empty.
        EditServerSurveyList(surveys => surveys[0]!["DateLastModified"] = null);
        var screen = _mSession.LogIn();
        Assert.Contains("Snackbar: Failed", screen);
        // Sorting and searching then work on the empty list without an error.
        Assert.Contains("rows=0", _mSession.Run("menu sortItemAppMenu"));
        Assert.Contains("rows=0", _mSession.Run("type search_view Staff"));
    }

    [Fact]
    public void About_ShowsTextFetchedAtLogin_OrTheFallbackLineWhenThatFailed()
    {
        _mSession.LogIn();
        var screen = _mSession.Run("menu aboutItemAppMenu");
        Assert.StartsWith("Activity: AboutActivity", screen);
        // Each paragraph of the fetched text shows as its own row.
        Assert.Contains("#textViewAboutText text=\"JalbeLia collects survey answers on this tablet.\"", screen);
        Assert.Contains("#textViewAboutText text=\"Answers stay on the device until you upload them.\"", screen);
        Assert.StartsWith("Activity: SurveysActivity", _mSession.Run("up"));

        // An empty object in about.json makes the fetch fail; the text is fetched at login, so the
        // test logs in again before opening About.
        File.WriteAllText(_mSession.DataFolder + "about.json", "{}");
        _mSession.LogIn();
        screen = _mSession.Run("menu aboutItemAppMenu");
        // After a failed fetch About shows a single row with the fallback text.
        Assert.Contains("rows=1", screen);
        Assert.Contains("#textViewAboutText text=\"" + T("unsuccessfulFetchAboutText") + "\"", screen);
    }

    [Fact]
    public void LogOut_GoesToLoginWithToast_BackOnLoginOrSurveyListAsksToExit()
    {
        _mSession.LogIn();
        var exitDialog = $"Alert dialog: title=\"{T("exitAlertDialogTitle")}\" message=\"{T("exitAlertDialogMessage")}\"";
        // Back on the survey list asks to exit, and the negative button keeps the list.
        Assert.Contains(exitDialog, _mSession.Run("back"));
        Assert.StartsWith("Activity: SurveysActivity", _mSession.Run("dialog negative"));

        var screen = _mSession.Run("menu logoutItemAppMenu");
        Assert.StartsWith("Activity: LoginActivity", screen);
        Assert.Contains("Toast: " + T("successfulLogout"), screen);
        // Logging out empties the username field.
        Assert.Contains("#editText_username_loginActivity text=\"\"", screen);

        // The login screen after logout shows the update prompt again, which has to be skipped
        // before back reaches the login screen itself.
        _mSession.Run("tap updateAppSkipButton");
        Assert.Contains(exitDialog, _mSession.Run("back"));
    }
}
