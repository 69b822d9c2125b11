/*
 * Each test answers the downloaded survey through a fresh session: StartSurvey logs in, downloads
 * the first survey, opens its first publication with the PIN and starts it, and Next, Page and
 * ToSliderPage move through its pages and read which questions are shown. Respondents reads every
 * stored respondent through DbFunctions and flattens each one's questions and answers into one
 * string, so a test compares whole answer sets at once. The jobs tests follow the answering flow:
 * validation on Next, page jumps and Previous, the idle restart and leaving with the PIN. The
 * rules tests cover combined page rules, exclusive alternatives, matrices, image scaling and typed
 * slider values.
 */
using System.Buffers.Binary;
using System.Text.RegularExpressions;
using JalbeLia.Data.Classes;
using JalbeLia.Data.DB;
using JalbeLia.Data.DB.DBModel;
using Newtonsoft.Json;

namespace JalbeLia.Tests;

// A respondent answers the server replacement's survey "Patient experience" (s-patient) on the device: pages 0 to 5 hold
// the questions 101-102 (SingleChoice, Dropdown), 103-104 (MultiChoice, Freetext), 105-107 (VAS, Image, Comment),
// 108-109 (horizontal and vertical reversed Slider), 110 (SingleChoiceMatrix), 111 (MultiChoiceMatrix).
public class SurveyTests : IDisposable
{
    /// <summary>
    /// xUnit creates a new instance for every test, so each test gets its own session, which
    /// Dispose ends.
    /// </summary>
    private readonly AppSession _mSession = new();

    public void Dispose() => _mSession.Dispose();

    #region helpers
    private static string T(string key) => JalbeLiaResources.GetStringResource(key);

    // logged in, the survey downloaded, the publication "Ward 1 spring" opened with the PIN 1234 and the survey started
    private string StartSurvey()
    {
        _mSession.LogIn();
        // Row 0 of the survey list and row 0 of its publications are the ones the file's own
        // opening comment names.
        return _mSession.Run("item surveys_activity_recycleview 0", "tap buttonSurveyPublicationsDownloadPublicationsActivity",
            "item recyclerViewPublicationsActivity 0", "type editTextPinCodePublication 1234", "tap buttonStartAnsweringPublication");
    }

    private string Run(params string[] commands) => _mSession.Run(commands);

    /// <summary>
    /// On the last page the same button sends the survey and leads to the confirmation screen.
    /// </summary>
    private string Next() => Run("tap sendButton_survey");

    // the questions of the page shown, e.g. "108 109"
    private static string Page(string screen) => string.Join(" ", Regex.Matches(screen, @"^\s+LinearLayout #(1\d\d)$", RegexOptions.Multiline).Select(m => m.Groups[1].Value));

    // pages 0 to 2 answered (by car, ward 1, ...), the slider page shown
    private string ToSliderPage() => Run("tap 1001", "select 102 1", "tap sendButton_survey", "tap 1021",
        "type 104/1031 Anna", "tap sendButton_survey", "tap 1043", "tap sendButton_survey");

    // every respondent stored on the device: "question type: alternative=text, ...; ..."
    private static List<string> Respondents() => ((List<DbRespondent>)DbFunctions.GetAll(DbFunctions.DbTypes.Respondent)!)
        .Select(r => string.Join("; ", JsonConvert.DeserializeObject<List<Question>>(r.QuestionsAsJson!)!
            .Select(q => $"{q.QuestionId} {q.QuestionType}: " + string.Join(", ", q.Answers.Select(a => $"{a.AlternativId}={a.Text}"))))).ToList();

    /// <summary>
    /// The required-answers dialog uses the idle dialog's title; each given text must also appear
    /// in the screen.
    /// </summary>
    private static void AssertRequiredDialog(string screen, params string[] texts)
    {
        Assert.Contains($"Alert dialog: title=\"{T("idleAlertDialogTitle")}\"", screen);
        foreach (var text in texts) Assert.Contains(text, screen);
    }
    #endregion

    #region jobs
    [Fact]
    public void AnswerSurvey_EveryTypeTakesAnAnswer_SendStoresOneRespondent_ConfirmationCountsDownToTheSurveyAgain()
    {
        var screen = StartSurvey();
        Assert.Equal("101 102", Page(screen));
        Assert.Contains("TextView text=\"1. How did you come to the hospital? *\"", screen);
        // The dropdown starts on its prompt, entry 0 of 4.
        Assert.Contains("Spinner #102 selected=0 \"Choose a ward\" of 4", screen);

        // Choosing ward 3 focuses the text field of alternative 1013, so the next typing into 102
        // fills that field.
        screen = Run("tap 1002", "type 1005 Fine trip", "select 102 3");
        Assert.Contains("EditText #1013 text=\"\" focused", screen);
        Run("type 102 Ward 9");

        screen = Next();
        // The alternatives of question 103 carry images, shown as bitmaps after each checkbox.
        Assert.Matches(@"CheckBox #1021 unchecked\s+ImageView image=bitmap", screen);
        Run("tap 1021", "tap 1024", "type 103 Walked", "type 1026 Nice staff", "type 104/1031 Anna", "type 104/1032 12345");

        screen = Next();
        Assert.Equal("105 106 107", Page(screen));
        Assert.Contains("TextView text=\"6 Don't know\"", screen);
        // Question 106's image is shown as a 12x8 bitmap.
        Assert.Matches(@"LinearLayout #106\s+ImageView image=bitmap 12x8", screen);
        Assert.Contains("WebView html=\"Thank you so far!", screen);
        Run("tap 1046");

        Next();
        // Seeking slider 108 to 4 shows 4 in its field; slider 109 is reversed, so position 0
        // shows 10.
        screen = Run("seek 108 4", "seek 109 0");
        Assert.Contains("EditText #1 text=\"4\"", screen);
        Assert.Contains("EditText text=\"10\"", screen);

        screen = Next();
        Assert.Equal("110", Page(screen));
        Run("tap 1055/1051", "tap 1056/1053", "tap 1057/1054", "type 1058 Kind");

        screen = Next();
        Assert.Contains($"Button #sendButton_survey text=\"{T("sendButtonText")}\"", screen);
        Run("tap 1065/1061", "tap 1065/1062", "tap 1066/1064");

        screen = Next();
        Assert.StartsWith("Activity: ConfirmationActivity", screen);
        // One respondent holds every answer: text alternatives keep their text, sliders use -1 as
        // alternative id, and matrix answers read as a row id with "0#" and the chosen column or
        // "1#" and typed text.
        Assert.Equal(["101 SingleChoice: 1002=, 1005=Fine trip; 102 Dropdown: 1013=Ward 9; 103 MultiChoice: 1021=, 1024=Walked, 1026=Nice staff; " +
                      "104 Freetext: 1031=Anna, 1032=12345; 105 VAS: 1046=; 108 Slider: -1=4; 109 Slider: -1=10; " +
                      "110 SingleChoiceMatrix: 1055=0#1051, 1056=0#1053, 1057=0#1054, 1058=1#Kind; 111 MultiChoiceMatrix: 1065=0#1061, 1065=0#1062, 1066=0#1064"],
            Respondents());

        // Two seconds in, the countdown shows 3 left; after six in all the survey is back on its
        // first page with nothing checked.
        Assert.Contains("The survey restarts in [3] seconds", Run("wait 2"));
        screen = Run("wait 4");
        Assert.StartsWith("Activity: SurveyActivity", screen);
        Assert.Contains("progress=1/6", screen);
        Assert.Contains("RadioButton #1002 unchecked", screen);
    }

    [Fact]
    public void Next_UnansweredMandatory_MultiChoiceOverMax_PostcodeFailingRegExp_ShowTheRequiredDialogAndStay()
    {
        StartSurvey();
        var screen = Next();
        // Both mandatory questions of the first page are listed in one dialog.
        AssertRequiredDialog(screen, T("questionIsRquiredAlertDialogMessage"), "* How did you come to the hospital?", "* Which ward did you visit?");
        Assert.Contains("progress=1/6", screen);

        Run("dialog negative", "tap 1001", "select 102 1", "tap sendButton_survey");
        // Four checked alternatives exceed the maximum 3; the reported range is "1 - 3".
        screen = Run("tap 1021", "tap 1022", "tap 1023", "tap 1024", "type 104/1031 Anna", "type 104/1032 123", "tap sendButton_survey");
        AssertRequiredDialog(screen, "* What did you do during your visit?\\n    - " + T("multiChoiceMinMaxRequired") + "1 - 3");
        Assert.Contains("progress=2/6", screen);

        // Unchecking 1024 clears that error, leaving the 3-digit postcode, which fails the
        // expression check.
        screen = Run("dialog negative", "tap 1024", "tap sendButton_survey");
        AssertRequiredDialog(screen, "* Your contact details\\n    - Postcode (5 digits) : " + T("invalidExpression"));
        Assert.Contains("progress=2/6", screen);

        screen = Run("dialog negative", "type 104/1032 12345", "tap sendButton_survey");
        Assert.Equal("105 106 107", Page(screen));
    }

    [Fact]
    public void Next_FollowsGoToAndThenGoTo_PreviousReturnsToThePageShownBeforeWithItsAnswers()
    {
        StartSurvey();
        // "Skip to the waiting time": go to the page of sortorder 4 (the sliders), then (999) send
        var screen = Run("tap 1004", "select 102 2", "type 1005 In a hurry", "tap sendButton_survey");
        Assert.Equal("108 109", Page(screen));
        Run("seek 108 1");

        // Previous goes back to the page shown before the jump, not to page 3, with its answers
        // still set.
        screen = Run("tap previousButton_survey");
        Assert.Equal("101 102", Page(screen));
        Assert.Contains("RadioButton #1004 checked", screen);
        Assert.Contains("Spinner #102 selected=2 \"Ward 2\" of 4", screen);
        Assert.Contains("EditText #1005 text=\"In a hurry\"", screen);

        screen = Next();
        Assert.Contains("EditText #1 text=\"1\"", screen);
        Assert.StartsWith("Activity: ConfirmationActivity", Next());
        // Only visited pages appear in the respondent; ward 2 is stored as alternative 1012.
        Assert.Equal(["101 SingleChoice: 1004=, 1005=In a hurry; 102 Dropdown: 1012=; 108 Slider: -1=1"], Respondents());
    }

    [Fact]
    public void Idle_AfterTheIdleTimeWithoutATouch_IdleDialogShowsAndTheSurveyRestarts()
    {
        StartSurvey();
        Run("tap 1001");
        // the idle timer ticks every 30 s: the dialog from 270 s without a touch, the restart at 300 s
        var screen = Run("wait 275");
        Assert.Contains($"Alert dialog: title=\"{T("idleAlertDialogTitle")}\" message=\"{T("idleAlertDialogMessage")}\"", screen);
        // The dialog shows over the page without clearing the answer.
        Assert.Contains("RadioButton #1001 checked", screen);

        // Thirty more seconds reach the restart, which closes the dialog and clears the answers.
        screen = Run("wait 30");
        Assert.StartsWith("Activity: SurveyActivity", screen);
        Assert.DoesNotContain("Alert dialog", screen);
        Assert.Contains("RadioButton #1001 unchecked", screen);
    }

    [Fact]
    public void LeaveSurvey_BackDoesNothing_UpAsksThePin_WrongPinStays_PublicationPinOpensThePublications()
    {
        var survey = StartSurvey();
        // Back leaves the screen exactly as it was.
        Assert.Equal(survey, Run("back"));

        var screen = Run("up");
        Assert.Contains("Dialog: ConfirmPinCode", screen);
        // A wrong PIN keeps the dialog open with a toast.
        screen = Run("type editText_pinCode_ConfirmPinCodeDialog 9999", "tap button_ok_ConfirmPinCodeDialog");
        Assert.Contains("Dialog: ConfirmPinCode", screen);
        Assert.Contains("Toast: " + T("pinCodeWrong"), screen);

        screen = Run("type editText_pinCode_ConfirmPinCodeDialog 1234", "tap button_ok_ConfirmPinCodeDialog");
        Assert.StartsWith("Activity: PublicationsActivity", screen);
        Assert.DoesNotContain("ConfirmPinCode", screen);
    }
    #endregion

    #region rules
    [Fact]
    public void MultipleSwitchPageRules_TwoRulesJoinedByAnd_PageShownOnlyWhenBothHold()
    {
        // page 4 (question 110): question 101 answered by car or bus AND question 108 between 1 and 4
        StartSurvey();
        ToSliderPage();
        // Slider value 0 is outside 1 to 4, so page 4 is skipped and question 111 follows.
        Assert.Equal("111", Page(Run("seek 108 0", "tap sendButton_survey")));

        Run("tap previousButton_survey");
        // Value 3 satisfies both rules, so question 110 is shown.
        Assert.Equal("110", Page(Run("seek 108 3", "tap sendButton_survey")));

        Run("tap previousButton_survey", "tap previousButton_survey", "tap previousButton_survey", "tap previousButton_survey");
        // Four Previous taps reach the first page; choosing taxi (1003) breaks the first rule, and
        // three sends pass pages 1 to 3 with their kept answers.
        Run("tap 1003", "type 101 Taxi", "tap sendButton_survey", "tap sendButton_survey", "tap sendButton_survey");
        // The slider still holds 3, but taxi fails the AND, so page 4 is skipped.
        Assert.Equal("111", Page(Next()));
    }

    [Fact]
    public void Next_RefusedWhileAJumpIsChosen_TheJumpIsNotKept()
    {
        // "Skip to the waiting time" chosen, the ward missing: Next is refused twice
        StartSurvey();
        // Once the ward is chosen, the jump still chosen applies and the slider page follows.
        Run("tap 1004", "tap sendButton_survey", "dialog negative", "tap sendButton_survey", "dialog negative");
        Assert.Equal("108 109", Page(Run("select 102 1", "tap sendButton_survey")));
        // Changing to 1001 on the first page drops the jump, so Next goes to the following page.
        Assert.Equal("103 104", Page(Run("tap previousButton_survey", "tap 1001", "tap sendButton_survey")));

        // chosen, refused, then "By car" chosen instead
        StartSurvey();
        // The jump refused earlier is not applied once "By car" replaces it.
        Assert.Equal("103 104", Page(Run("tap 1004", "tap sendButton_survey", "dialog negative", "tap 1001", "select 102 1", "tap sendButton_survey")));
    }

    [Fact]
    public void Dropdown_AlternativeWithPageSwitch_GoesToItsPage()
    {
        StartSurvey();
        // Ward 2 in the dropdown carries a page switch to the page with questions 105 to 107.
        Assert.Equal("105 106 107", Page(Run("tap 1002", "select 102 2", "tap sendButton_survey")));
    }

    [Fact]
    public void ExclusiveAlternatives_ClearTheOthers_AndAreClearedByThem()
    {
        StartSurvey();
        Run("tap 1001", "select 102 1", "tap sendButton_survey");
        // Tapping 1025 unchecks 1021 and 1024 and disables the text typed for 1024.
        var screen = Run("tap 1021", "tap 1024", "type 103 Walked", "tap 1025");
        Assert.Contains("CheckBox #1021 unchecked", screen);
        Assert.Contains("EditText text=\"Walked\" disabled", screen);
        // Checking 1022 in turn unchecks the exclusive 1025.
        screen = Run("tap 1022");
        Assert.Contains("CheckBox #1025 unchecked", screen);
        Assert.Contains("CheckBox #1022 checked", screen);

        Run("type 104/1031 Anna", "tap sendButton_survey", "tap 1043", "tap sendButton_survey", "seek 108 3", "tap sendButton_survey",
            "tap 1055/1051", "tap 1056/1051", "tap 1057/1051", "tap sendButton_survey");
        // In matrix row 1065, column 1064 behaves as exclusive: checking it clears 1061 and 1062.
        screen = Run("tap 1065/1061", "tap 1065/1062", "tap 1065/1064");
        Assert.Matches(@"TableRow #1065\s+TextView text=""This visit""\s+CheckBox #1061 unchecked\s+CheckBox #1062 unchecked\s+CheckBox #1063 unchecked\s+CheckBox #1064 checked", screen);
        // Checking 1063 in turn clears 1064.
        screen = Run("tap 1065/1063");
        Assert.Matches(@"CheckBox #1063 checked\s+CheckBox #1064 unchecked", screen);
    }

    [Fact]
    public void Matrices_EveryRowNeedsAnAnswer_SingleChoiceRetapClears_MultiChoiceRowOverMaxIsRequired()
    {
        StartSurvey();
        ToSliderPage();
        Run("seek 108 3", "tap sendButton_survey");
        // Tapping a checked radio in the single choice matrix clears it again.
        var screen = Run("tap 1055/1052", "tap 1055/1052");
        Assert.DoesNotContain("RadioButton #1052 checked", screen);
        // Rows 1056 and 1057 are still empty, so the matrix question is reported as required.
        screen = Run("tap 1055/1053", "tap sendButton_survey");
        AssertRequiredDialog(screen, "* How did the staff treat you?");

        Run("dialog negative", "tap 1056/1051", "tap 1057/1051", "tap sendButton_survey");
        // Three checks in row 1065 exceed the maximum 2; unchecking 1063 lets the survey be sent.
        screen = Run("tap 1065/1061", "tap 1065/1062", "tap 1065/1063", "tap 1066/1061", "tap sendButton_survey");
        AssertRequiredDialog(screen, "* What did you use, and when?\\n    - " + T("multiChoiceMinMaxRequired") + "1 - 2");
        Assert.StartsWith("Activity: ConfirmationActivity", Run("dialog negative", "tap 1065/1063", "tap sendButton_survey"));
    }

    [Fact]
    public void LargeImages_ShownAtMost3379PixelsOnTheLongerSide_InProportion()
    {
        foreach (var file in Directory.GetFiles(_mSession.DataFolder + "images"))
        {
            var png = File.ReadAllBytes(file);
            // Every image now claims 2000x500, ratio 4:1, so scaled to 3379 on the long side it
            // becomes 3379x844 (3379 / 4 = 844.75, cut to 844).
            BinaryPrimitives.WriteInt32BigEndian(png.AsSpan(16), 2000); // the PNG header's width and height
            BinaryPrimitives.WriteInt32BigEndian(png.AsSpan(20), 500);
            File.WriteAllBytes(file, png);
        }
        StartSurvey();
        // Choosing 1004 jumps straight to the slider page, whose vertical slider shows a scaled
        // image.
        Assert.Contains("ImageView image=bitmap 3379x844", Run("tap 1004", "select 102 1", "tap sendButton_survey", "seek 109 2"));
        // The header image is scaled the same way.
        Assert.Contains("ImageView #headerImage image=bitmap 3379x844", Run("seek 108 1", "tap sendButton_survey"));
        // Waiting out the confirmation countdown restarts the survey for the next path.
        Run("wait 6");
        // This time the ordinary path leads to question 106, whose image is scaled too.
        Assert.Matches(@"LinearLayout #106\s+ImageView image=bitmap 3379x844", Run("tap 1001", "select 102 1", "tap sendButton_survey", "tap 1021", "type 104/1031 Anna", "tap sendButton_survey"));
    }

    [Fact]
    public void SliderValueTyped_InRangeMovesTheSlider_OutOfRangeFallsBackToTheMinimum()
    {
        StartSurvey();
        ToSliderPage();
        var screen = Run("type 108 3");
        // Typing a value in range moves the seek bar, and the question counts as answered.
        Assert.Contains("SeekBar #0 progress=3/4", screen);
        Assert.Matches(@"LinearLayout #108\s+LinearLayout\s+CheckBox checked", screen);
        // 9 is over the maximum 4: the field refuses it and falls back to the minimum
        screen = Run("type 108 9");
        Assert.Contains("SeekBar #0 progress=0/4", screen);
        // Both the bar and the field show the minimum 0 afterwards.
        Assert.Contains("EditText #1 text=\"0\"", screen);
        // the reversed vertical slider: 0 at the bottom is its maximum 10
        screen = Run("type 109 0");
        Assert.Contains("VerticalSeekBar #10 progress=2/2", screen);
    }
    #endregion
}
