/*
 * Runs one survey session: it loads the selected survey from the database and shows one page at a
 * time. On each page change it reads the answers back out of the view tree, checks required
 * questions and applies page-jump rules. On the last page it writes the publication and the
 * respondent's answers to the database, then opens the confirmation screen. Answers are kept per
 * page index in _mSurveyQuestionsAnswersList, while _mVisitedPages and _mLastSwitchGoTo record the
 * path taken so that Previous can undo it. Widget handlers keep radio buttons, check boxes and
 * sliders consistent, mostly using view Tags as state flags. A 30-second timer counts idle
 * seconds, shows a warning, and restarts the activity when no interaction arrives.
 */
using Android.Animation;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Text;
using Android.Text.Method;
using Android.Views;
using Android.Views.InputMethods;
using Android.Webkit;
using Android.Widget;
using AndroidX.AppCompat.App;
using AndroidX.AppCompat.Widget;
using AndroidX.Core.Content;
using AndroidX.Core.Text;
using JalbeLia.Android.Activities;
using JalbeLia.Data.Classes;
using JalbeLia.Data.DB;
using JalbeLia.Data.DB.DBModel;
using JalbeLia.Data.Model;
using JalbeLia.Droid.Dialogs;
using JalbeLia.Droid.JalbeLiaLogFile;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Timers;
using AlertDialog = AndroidX.AppCompat.App.AlertDialog;
using Answer = JalbeLia.Data.DB.DBModel.Answer;
using Console = System.Console;
using Environment = System.Environment;
using Math = System.Math;
using Orientation = Android.Widget.Orientation;
using Question = JalbeLia.Data.DB.DBModel.Question;
using String = System.String;
using Timer = System.Timers.Timer;
using Toolbar = AndroidX.AppCompat.Widget.Toolbar;
namespace JalbeLia.Droid.Activities
{
    [Activity(ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize)]
    public partial class SurveyActivity : BaseActivity
    {
        private ImageView _mHeaderImageView;
        private LinearLayout _mQuestionsLinearLayout;
        private Button _mPreviousButton, _mNextSendButton;
        private ProgressBar _mProgressBar;
        private ScrollView _mQuestionScrollView;
        private TextView _mCopyRight;
        private Timer _mTimer;
        private AlertDialog _mIdleAlertDialog;
        private AlertDialog _mQuestionIsRquiredAlertDialog;
        /// <summary>
        /// Idle time in seconds, grown in steps of 30 by OnTimedEvent and reset to 0 by
        /// OnUserInteraction, OnResume, OpenConfirmPinCode and the buttons of both alert dialogs.
        /// </summary>
        private int _mLastUserInteractionTime;


        /// <summary>
        /// Stack of page indices the user has left through Next or Send; PreviousButtonClick pops
        /// the top entry to find the page to return to.
        /// </summary>
        private List<int> _mVisitedPages = new List<int>();
        /// <summary>
        /// Page index to jump to on the next Next press. -1 means no jump is pending, and 999 is
        /// kept unconverted by SetSwitchFlowIndex and makes NextSendButtonClick send the survey.
        /// </summary>
        private int _mPageSwitchGoTo = -1;
        /// <summary>
        /// Second jump target, used only once _mPageSwitchGoTo has been spent (is -1). 999 here
        /// also triggers sending, and -1 means nothing is pending.
        /// </summary>
        private int _mPageSwitchThenGoTo = -1;

        /// <summary>
        /// Survey loaded in OnCreate; its Pages list defines the page order that every index field
        /// in this class refers to.
        /// </summary>
        private DbSurvey _mDbSurvey;
        /// <summary>
        /// Zero-based index into _mDbSurvey.Pages; the same index addresses _mPagesLinearLayouts
        /// and _mSurveyQuestionsAnswersList.
        /// </summary>
        private int _mCurrentPageIndex;
        /// <summary>
        /// Stack of earlier (GoTo, ThenGoTo) pairs. SetSwitchFlowIndex pushes the old pair before
        /// it overwrites the targets, and PreviousButtonClick or a failed validation pops it to
        /// restore them.
        /// </summary>
        private List<KeyValuePair<int, int>> _mLastSwitchGoTo;
        /// <summary>
        /// Set once SetSwitchFlowIndex records a jump during a validation pass. Later alternatives
        /// in the same pass are then skipped, so the first selected switch wins, and the end of
        /// IsRequiredQuestionsAnswered can undo the jump if the page fails.
        /// </summary>
        private bool _mLockPageSwitch;

        private const float QuestionNameTextSize = 20.0f;
        private const float AlternativeNameTextSize = 18.0f;
        private const int QuestionsSpacePadding = 50;
        private const int AlternativePadding = 10;

        /// <summary>
        /// One slot per page, each holding a detached container with that page's question views.
        /// AddQuestionsLinearLayoutToPagesLinearLayoutsList fills a slot when the page is left;
        /// slots stay null until then.
        /// </summary>
        private List<LinearLayout> _mPagesLinearLayouts;
        /// <summary>
        /// Non-cancelable dialog shown while the publication and answers are written to the
        /// database; both save paths reuse it.
        /// </summary>
        private AlertDialog _mProgressDialogSurveyActivity;

        private int _mQuestionNumber = 1;
        private const int EditTextMultiLineHeight = 250;
        private float _mScaleX = 1.5f, _mScaleY = 1.5f;

        // To save the current page answers in case of users changes the answers if he / she moves to the back page
        // for example ExclusiveAlternative and FreetextAsComment etc...
        private List<List<Question>> _mSurveyQuestionsAnswersList;

        // In case of users moving to back pages of the survey, the vertical seek bar graphics will be updated
        private List<VerticalSeekBar> _mCurrentPageVerticalSeekBar;

        /// <summary>
        /// Builds the screen. It binds views, sets up the toolbar, dialogs and header image, loads
        /// the survey, sizes the per-page lists to the page count, shows page 0, wires the buttons
        /// and starts the idle timer. The survey and publication are chosen by
        /// IndexResources.SurveyIndex and IndexResources.PublicationIndex.
        /// </summary>
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // We need to use it in case of re-design
            SetContentView(Resource.Layout.activity_survey);

            var toolbar = FindViewById<Toolbar>(Resource.Id.toolbar_survey);
            _mHeaderImageView = FindViewById<ImageView>(Resource.Id.headerImageView_survey);
            _mQuestionsLinearLayout = FindViewById<LinearLayout>(Resource.Id.questionsLinearLayout_survey);
            _mPreviousButton = FindViewById<Button>(Resource.Id.previousButton_survey);
            _mNextSendButton = FindViewById<Button>(Resource.Id.sendButton_survey);
            _mProgressBar = FindViewById<ProgressBar>(Resource.Id.progressBar_survey);
            _mQuestionScrollView = FindViewById<ScrollView>(Resource.Id.questionScrollView_survey);
            _mCopyRight = FindViewById<TextView>(Resource.Id.copyRight_survey);

            _mQuestionsLinearLayout?.SetBackgroundColor(new Color(ContextCompat.GetColor(this, Resource.Color.JalbeLiaWhite)));

            // The toolbar has its logo removed and the action bar title cleared below, so only the
            // up arrow remains; pressing it goes to OnSupportNavigateUp, which opens the PIN
            // dialog.
            if (toolbar != null)
            {
                toolbar.Logo = null;
                SetSupportActionBar(toolbar);
            }

            if (SupportActionBar != null)
            {
                SupportActionBar.Title = null;
                SupportActionBar.SetDisplayHomeAsUpEnabled(true);
            }

            // Created once and reused by NextSendButtonClick and
            // CheckForMultipleSwitchPageRules(true). SetCancelable(false) stops the back key or an
            // outside touch from closing it while data is being written.
            _mProgressDialogSurveyActivity = new AlertDialog.Builder(this).Create();
            _mProgressDialogSurveyActivity.SetCancelable(false);
            _mProgressDialogSurveyActivity.SetMessage(
                JalbeLiaResources.GetStringResource("savingAnswersIntoDb"));

            if (_mCopyRight != null)
            {
                // The two strings are joined with a space and parsed as HTML in legacy mode, so
                // markup in them renders; LinkMovementMethod makes any links in the result
                // clickable.
                _mCopyRight.TextFormatted = HtmlCompat.FromHtml(JalbeLiaResources.GetStringResource("copyRight") + " " +
                                      JalbeLiaResources.GetStringResource("footerPrivacyText"), HtmlCompat.FromHtmlModeLegacy);
                _mCopyRight.MovementMethod = LinkMovementMethod.Instance;
            }

            try
            {
                // The header path is the style-sheet folder plus the selected publication's Id
                // plus ".png". DecodeFile returns null when the file is missing or unreadable, and
                // the is { } pattern then skips scaling and leaves the view unchanged.
                if (BitmapFactory.DecodeFile(PathsResources.StyleSheetHeaderPath +
                                                     Publications.PublicationsList?[IndexResources.PublicationIndex]
                                                         .Id + ".png") is { } headerImage)
                {
                    _mHeaderImageView?.SetImageBitmap(Bitmap.CreateScaledBitmap(headerImage,
                        2 * headerImage.Width, 2 * headerImage.Height,
                        true));
                    // The scaled copy has doubled width and height, so it is a separate bitmap and
                    // the decoded original can be recycled at once.
                    headerImage.Recycle();
                }
            }
            catch
            {
                // Any exception while building the path or decoding, for example a bad publication
                // index, falls back to the bundled logo and writes a log line.
                _mHeaderImageView?.SetImageResource(Resource.Drawable.JalbeLiaLogo_250x376);
                JalbeLiaLogFile.JalbeLiaLogFile.SaveToJalbeLiaLogFile("Error while loading the style sheet header and set the image view survey activity");
            }

            _mPreviousButton.Text = JalbeLiaResources.GetStringResource("previousButtonText");

            // Both alert dialogs must exist before the timer starts below, because OnTimedEvent
            // and NextSendButtonClick call them directly.
            InitAlertDialogs();

            try
            {
                // The survey is fetched by the selected survey's ToBeKey and wrapped in a new
                // DbSurvey. If anything throws, a toast and a log entry follow and Finish is
                // called; Finish only requests the close, so the rest of OnCreate still runs.
                _mDbSurvey = new DbSurvey(
                    DbFunctions.Get(DbFunctions.DbTypes.Survey,
                        SurveysInfo.SurveysInfoList[IndexResources.SurveyIndex].ToBeKey) as DbSurvey, true);
            }
            catch
            {
                ShowToast(JalbeLiaResources.GetStringResource("unsuccessfulSurveyLoadingFromDB"), ToastLength.Long);
                JalbeLiaLogFile.JalbeLiaLogFile.SaveToJalbeLiaLogFile("Error while loading the survey object from DB! survey activity");
                Finish();
            }

            // A second guard for a lookup that returned null instead of throwing. The page setup
            // below is skipped in that case by the _mDbSurvey?.Pages test.
            if (_mDbSurvey == null)
            {
                ShowToast(JalbeLiaResources.GetStringResource("unsuccessfulSurveyLoadingFromDB"), ToastLength.Long);
                JalbeLiaLogFile.JalbeLiaLogFile.SaveToJalbeLiaLogFile("_mDbSurvey == null! survey activity");
                Finish();
            }

            // Each new activity instance starts with an empty navigation history.
            _mVisitedPages = new List<int>();

            // All page-dependent setup runs only when a survey with a page list is loaded, which
            // keeps the Pages.Count reads below from running on null.
            if (_mProgressBar != null && _mDbSurvey?.Pages != null)
            {
                // Progress is one-based against the page count, so page index 0 of a four-page
                // survey shows 1 of 4.
                _mProgressBar.Max = _mDbSurvey.Pages.Count;
                _mProgressBar.Progress = _mCurrentPageIndex + 1;

                // A list created with a capacity still has Count 0, so it is padded with nulls;
                // after that, every page index can be assigned directly with the indexer.
                _mPagesLinearLayouts = new List<LinearLayout>(_mDbSurvey.Pages.Count);

                for (var i = 0; i < _mDbSurvey.Pages.Count; i++)
                {
                    _mPagesLinearLayouts.Add(null);
                }

                // Same padding for answers. A null slot means the page has not been saved yet or
                // was cleared by PreviousButtonClick; SaveAnswersIntoDb and
                // CheckForMultipleSwitchPageRules treat it as "no answers".
                _mSurveyQuestionsAnswersList = new List<List<Question>>(_mDbSurvey.Pages.Count);

                for (var i = 0; i < _mDbSurvey.Pages.Count; i++)
                {
                    _mSurveyQuestionsAnswersList.Add(null);
                }

                // Empty stack: before any jump is recorded, Previous leaves both switch targets as
                // they are.
                _mLastSwitchGoTo = new List<KeyValuePair<int, int>>();

                // InitQuestions runs here for page 0; NextSendButtonClick and PreviousButtonClick
                // call it again after each change of _mCurrentPageIndex.
                InitQuestions();

                if (_mPreviousButton != null)
                {
                    // The handlers are attached exactly once per activity instance, which keeps a
                    // single click from firing them twice.
                    _mPreviousButton.Click += PreviousButtonClick;
                }

                if (_mNextSendButton != null)
                {
                    _mNextSendButton.Click += NextSendButtonClick;
                }

                /* È necessario che ogni tot (admg 300 sec) richiamiamo l'evento che verifica lo stato dell'app.
                In nessun caso l'app deve essere bloccata, se l'utente non fa nessuna interazione per un pò di tempo senza
                aver salvato il questionario l'app deve andare in idle. */
                _mTimer = new Timer {Interval = 30000};
                // The interval is in milliseconds, so Elapsed fires every 30 seconds; OnTimedEvent
                // adds 30 per tick, which keeps _mLastUserInteractionTime in seconds.
                // System.Timers.Timer raises Elapsed on a thread-pool thread, not the UI thread.
                _mTimer.Elapsed += OnTimedEvent;
                _mTimer.Start();

                // A survey with fewer than two pages has nothing to show progress for, so the bar
                // is hidden but keeps its space.
                if (_mDbSurvey.Pages.Count < 2)
                {
                    _mProgressBar.Visibility = ViewStates.Invisible;
                }
            }

            // Logs the chosen survey and publication by name and id. These lines index the static
            // lists directly and run whether or not the survey loaded.
            JalbeLiaLogFile.JalbeLiaLogFile.SaveToJalbeLiaLogFile("Selected survey name + PublicId Survey activity = " +
                                   SurveysInfo.SurveysInfoList[IndexResources.SurveyIndex].Name + " ## [" +
                                   SurveysInfo.SurveysInfoList[IndexResources.SurveyIndex].PublicId + "]");
            JalbeLiaLogFile.JalbeLiaLogFile.SaveToJalbeLiaLogFile("Selected publication name + Id Survey activity = " +
                                   Publications.PublicationsList[IndexResources.PublicationIndex].Name + " ## [" +
                                   Publications.PublicationsList[IndexResources.PublicationIndex].Id + "]");
        }

        /// <summary>
        /// Handles the Next/Send button. It hides the keyboard, saves the page's answers and
        /// validates them. It then either saves everything and opens the confirmation screen, or
        /// moves forward, honoring pending jump targets and the next page's display rules.
        /// </summary>
        private void NextSendButtonClick(object sender, EventArgs e)
        {
            HideKeyboard();
            // The order matters: IsRequiredQuestionsAnswered reads
            // _mSurveyQuestionsAnswersList[_mCurrentPageIndex], which this call has just replaced.
            // The validation also records jump targets, so it must run before the condition below
            // reads them.
            SaveCurrentPageAnswers();
            // answer[0] lists missing required questions and answer[1] lists free-text values that
            // failed their pattern; each holds "EveryThingOk" when there is nothing to report.
            var answer = IsRequiredQuestionsAnswered();
            // Send when there are no pages, when this is the last page, or when a 999 jump is due.
            // A 999 jump is due when GoTo is 999, or GoTo is spent (-1) and ThenGoTo is 999.
            // Example: an alternative with GoTo to page 3 and ThenGoTo 999 first moves to page 3;
            // pressing Next there then sends.
            if (_mDbSurvey?.Pages == null || _mCurrentPageIndex == _mDbSurvey.Pages.Count - 1 ||
                ((_mPageSwitchGoTo == -1 && _mPageSwitchThenGoTo == 999) || _mPageSwitchGoTo == 999))
            {
                // Both lists must be clean before anything is written; otherwise one of the two
                // dialog branches below reports the problem and the user stays on the page.
                if (answer[0] == "EveryThingOk" && answer[1] == "EveryThingOk")
                {
                    if (_mProgressDialogSurveyActivity != null)
                    {
                        _mProgressDialogSurveyActivity.Show();

                        // To avoid ending the current activity when survey data is saving into DB
                        _mTimer?.Stop();

                        // The current page's views are moved into their slot and the page is
                        // pushed onto the history, so the stored state matches what the forward
                        // path would leave.
                        AddQuestionsLinearLayoutToPagesLinearLayoutsList();

                        _mVisitedPages.Add(_mCurrentPageIndex);

                        // The publication is written first, and the answers are written only if
                        // that returned "Ok". Both helpers return "Ok" on success and otherwise an
                        // error text that is shown or logged.
                        var saveCurrentPublicationInfo = SaveCurrentPublication();
                        if (saveCurrentPublicationInfo == "Ok")
                        {
                            var saveAnswersInfo = SaveAnswersIntoDb();
                            if (saveAnswersInfo == "Ok")
                            {
                                // Finish after starting the confirmation screen removes this
                                // activity, so the back key cannot return to a sent survey.
                                StartActivity(typeof(ConfirmationActivity));
                                Finish();
                            }
                            else
                            {
                                ShowToast(saveAnswersInfo, ToastLength.Long);
                                // On a failed save the timer is restarted, because it was stopped
                                // above to keep the idle restart from firing during the write, and
                                // the user stays on the page.
                                _mTimer?.Start();
                                JalbeLiaLogFile.JalbeLiaLogFile.SaveToJalbeLiaLogFile("Error while inserting an answer object into DB! survey activity - NextSendButtonClick error = " +
                                                       saveAnswersInfo);
                            }
                        }
                        else
                        {
                            ShowToast(JalbeLiaResources.GetStringResource("failedSavePublication"), ToastLength.Long);
                            _mTimer?.Start();
                            JalbeLiaLogFile.JalbeLiaLogFile.SaveToJalbeLiaLogFile(
                                "Error while inserting or updating the current publication into DB! survey activity - NextSendButtonClick error = " +
                                saveCurrentPublicationInfo);
                        }

                        // Runs on success and failure alike, so the blocking dialog never stays
                        // up.
                        _mProgressDialogSurveyActivity.Dismiss();
                    }
                }
                else if (answer[0] != "EveryThingOk")
                {
                    // "{0}{1}{1}{2}" gives the header text, two line breaks, then the bullet list
                    // of missing questions.
                    _mQuestionIsRquiredAlertDialog?.SetMessage(string.Format("{0}{1}{1}{2}",
                        JalbeLiaResources.GetStringResource("questionIsRquiredAlertDialogMessage"), Environment.NewLine,
                        answer[0]));
                    _mQuestionIsRquiredAlertDialog?.Show();
                }
                else if (answer[1] != "EveryThingOk")
                {
                    // Pattern failures are shown as their own bullet list with no header line.
                    _mQuestionIsRquiredAlertDialog?.SetMessage(answer[1]);
                    _mQuestionIsRquiredAlertDialog?.Show();
                }
            }
            else
            {
                if (answer[0] == "EveryThingOk" && answer[1] == "EveryThingOk")
                {
                    // Forward move: the page's views are stashed and the page index is pushed
                    // before the index changes, so Previous can come back here.
                    AddQuestionsLinearLayoutToPagesLinearLayoutsList();

                    _mVisitedPages.Add(_mCurrentPageIndex);

                    // The target is picked in this order: a pending ThenGoTo once GoTo is spent,
                    // then GoTo, then the next page. Each used target is reset to -1 so it fires
                    // once. Example from page 0 with GoTo 2 and ThenGoTo 5: Next goes to 2, and
                    // the following Next goes to 5 unless page 2 recorded its own jump.
                    if (_mPageSwitchGoTo == -1 && _mPageSwitchThenGoTo != -1)
                    {
                        _mCurrentPageIndex = _mPageSwitchThenGoTo;
                        _mPageSwitchThenGoTo = -1;
                    }
                    else if (_mPageSwitchGoTo != -1)
                    {
                        _mCurrentPageIndex = _mPageSwitchGoTo;
                        _mPageSwitchGoTo = -1;
                    }
                    else
                    {
                        _mCurrentPageIndex++;
                    }

                    // Applies the display rules of the page just reached; a page whose rules fail
                    // is skipped, and skipping past the last page sends the survey.
                    CheckForMultipleSwitchPageRules();

                    // Scrolls the container to the top before the next page is built, so the new
                    // page opens at its first question.
                    _mQuestionScrollView?.FullScroll(FocusSearchDirection.Up);
                    InitQuestions();
                }
                else if (_mQuestionIsRquiredAlertDialog != null)
                {
                    if (answer[0] != "EveryThingOk")
                    {
                        _mQuestionIsRquiredAlertDialog.SetMessage(JalbeLiaResources.GetStringResource("questionIsRquiredAlertDialogMessage") + Environment.NewLine + Environment.NewLine +
                            answer[0]);
                        _mQuestionIsRquiredAlertDialog.Show();
                    }
                    else if (answer[1] != "EveryThingOk")
                    {
                        _mQuestionIsRquiredAlertDialog.SetMessage(answer[1]);
                        _mQuestionIsRquiredAlertDialog.Show();
                    }
                }
            }
        }

        /// <summary>
        /// Walks the current page's views and rebuilds its list of answered questions. The
        /// structure expected is: container, then HorizontalScrollView, then wrapper LinearLayout,
        /// then the first child whose Tag is not IgnoreTag. That child is the question
        /// LinearLayout, whose view Id is the question id and whose Tag is an int QuestionTags
        /// value. Alternatives are identified by their view Ids.
        /// </summary>
        private void SaveCurrentPageAnswers()
        {
            var questionAnswers = new List<Question>();
            if (_mQuestionsLinearLayout != null)
            {
                for (var i = 0; i < _mQuestionsLinearLayout.ChildCount; i++)
                {
                    // Only HorizontalScrollView children carry questions; any other direct child
                    // of the container is passed over.
                    if (_mQuestionsLinearLayout.GetChildAt(i) is not HorizontalScrollView horizontalScrollView)
                    {
                        continue;
                    }

                    if (horizontalScrollView.ChildCount <= 0)
                    {
                        continue;
                    }

                    LinearLayout questionParentLinearLayout = null;
                    // The first wrapper child not tagged IgnoreTag is taken as the question
                    // container. The as cast yields null when that child is not a LinearLayout,
                    // and the question is then skipped below.
                    if (horizontalScrollView.GetChildAt(0) is LinearLayout questionOptionalNumberQuestionParentLinearLayout && 
                        questionOptionalNumberQuestionParentLinearLayout.ChildCount > 0)
                    {
                        for (var j = 0; j < questionOptionalNumberQuestionParentLinearLayout.ChildCount; j++)
                        {
                            if (!questionOptionalNumberQuestionParentLinearLayout.GetChildAt(j).Tag.Equals(IgnoreTag))
                            {
                                questionParentLinearLayout = questionOptionalNumberQuestionParentLinearLayout.GetChildAt(j) as LinearLayout;
                                break;
                            }
                        }
                    }

                    // Questions with no container, no children or no Tag produce no entry.
                    if (questionParentLinearLayout == null || questionParentLinearLayout.ChildCount <= 0 ||
                        questionParentLinearLayout.Tag.Equals(null))
                    {
                        continue;
                    }

                    // The Tag holds a boxed int, so it is unboxed to int before the cast to
                    // QuestionTags.
                    var questionType = (QuestionTags) (int) questionParentLinearLayout.Tag;
                    var answers = new List<Answer>();
                    string questionTypeText = null;
                    switch (questionType)
                    {
                        // Each alternative row has its RadioButton as child 0 and may have an
                        // EditText as its last child; the RadioButton's view Id becomes the
                        // alternative id. Only the first checked row is read, because the loop
                        // stops there.
                        case QuestionTags.SingleChoice:
                            questionTypeText = QuestionType.SingleChoice.ToString();
                            for (var j = 0; j < questionParentLinearLayout.ChildCount; j++)
                            {
                                if (questionParentLinearLayout.GetChildAt(j) is LinearLayout alternativeLinearLayout)
                                {
                                    if (alternativeLinearLayout.GetChildAt(0)?.GetType() == typeof(RadioButton))
                                    {
                                        if (alternativeLinearLayout.GetChildAt(0) is RadioButton questionAlternative)
                                        {
                                            if (questionAlternative.Checked)
                                            {
                                                if (alternativeLinearLayout.ChildCount > 1)
                                                {
                                                    if (alternativeLinearLayout.GetChildAt(alternativeLinearLayout.ChildCount - 1) is EditText questionFreeTextQuestion)
                                                    {
                                                        if (string.IsNullOrEmpty(questionFreeTextQuestion.Text) ||
                                                            string.IsNullOrWhiteSpace(questionFreeTextQuestion.Text))
                                                        {
                                                            // A checked alternative whose own text box is blank
                                                            // records nothing. The question then has no entry
                                                            // and counts as unanswered in
                                                            // IsRequiredQuestionsAnswered.
                                                            break;
                                                        }

                                                        answers.Add(new Answer(questionAlternative.Id,
                                                            questionFreeTextQuestion.Text));
                                                    }
                                                    else
                                                    {
                                                        // A row with extra children but no trailing text box
                                                        // records the alternative with empty text.
                                                        answers.Add(new Answer(questionAlternative.Id, ""));
                                                    }
                                                }
                                                else
                                                {
                                                    answers.Add(new Answer(questionAlternative.Id, ""));
                                                }

                                                break;
                                            }
                                        }
                                    }
                                }
                            }

                            break;
                        // Unlike single choice, every checked box is recorded. A checked
                        // alternative with a blank text box is still kept, with empty text.
                        case QuestionTags.MultiChoice:
                            questionTypeText = QuestionType.MultiChoice.ToString();
                            for (var j = 0; j < questionParentLinearLayout.ChildCount; j++)
                            {
                                if (questionParentLinearLayout.GetChildAt(j) is LinearLayout alternativeLinearLayout &&
                                    alternativeLinearLayout.GetChildAt(0).GetType() == typeof(CheckBox))
                                {
                                    if (alternativeLinearLayout.GetChildAt(0) is CheckBox questionAlternative)
                                    {
                                        if (questionAlternative.Checked)
                                        {
                                            if (alternativeLinearLayout.ChildCount > 1)
                                            {
                                                if (alternativeLinearLayout.GetChildAt(alternativeLinearLayout.ChildCount - 1) is EditText questionFreeTextQuestion)
                                                {
                                                    // Text that is whitespace only counts as empty, so
                                                    // such an alternative is stored with "".
                                                    if (!string.IsNullOrEmpty(questionFreeTextQuestion.Text) &&
                                                        !string.IsNullOrWhiteSpace(questionFreeTextQuestion.Text))
                                                    {
                                                        answers.Add(new Answer(questionAlternative.Id,
                                                            questionFreeTextQuestion.Text));
                                                    }
                                                    else
                                                    {
                                                        answers.Add(new Answer(questionAlternative.Id, ""));
                                                    }
                                                }
                                                else
                                                {
                                                    answers.Add(new Answer(questionAlternative.Id, ""));
                                                }
                                            }
                                            else
                                            {
                                                answers.Add(new Answer(questionAlternative.Id, ""));
                                            }
                                        }
                                    }
                                }
                            }


                            break;
                        // The Spinner is the container's first child; its parent LinearLayout,
                        // whose Id is the question id, is passed on so GetAnswerFromSpinner can
                        // look the question up.
                        case QuestionTags.Dropdown:
                            questionTypeText = QuestionType.Dropdown.ToString();
                            if (questionParentLinearLayout.GetChildAt(0) is Spinner dropDownQuestion)
                            {
                                // Position 0 is treated as "nothing chosen", so alternative
                                // indices are shifted by one: position 3 maps to Alternatives[2].
                                if (dropDownQuestion.SelectedItemPosition != 0)
                                {
                                    var dropDownAnswer = GetAnswerFromSpinner(_mCurrentPageIndex,
                                        dropDownQuestion.SelectedItemPosition - 1,
                                        dropDownQuestion.Parent as LinearLayout);
                                    answers.Add(dropDownAnswer);
                                }

                                // A separate free-text box, tagged true, as the container's last
                                // child adds its own answer keyed by the box's view Id, as long as
                                // it holds non-blank text.
                                if (questionParentLinearLayout.ChildCount > 1)
                                {
                                    if (questionParentLinearLayout.GetChildAt(
                                            questionParentLinearLayout.ChildCount - 1) is EditText dropDownFreeText)
                                    {
                                        if (dropDownFreeText.Tag != null && dropDownFreeText.Tag.Equals(true) && !string.IsNullOrWhiteSpace(dropDownFreeText.Text))
                                        {
                                            answers.Add(new Answer(dropDownFreeText.Id, dropDownFreeText.Text));
                                        }
                                    }
                                }
                            }

                            break;
                        // A VAS container may start with a TextView; in that case the row of
                        // options is child 1 instead of child 0.
                        case QuestionTags.Vas:
                            questionTypeText = QuestionType.VAS.ToString();
                            var index = 0;
                            // GetType equality tests for TextView exactly, so subclasses such as
                            // EditText or Button do not shift the index.
                            if (questionParentLinearLayout?.GetChildAt(0)?.GetType() == typeof(TextView))
                            {
                                index = 1;
                            }

                            if (questionParentLinearLayout?.GetChildAt(index) is LinearLayout questionOptionLinearLayout)
                            {
                                for (var j = 0; j < questionOptionLinearLayout.ChildCount; j++)
                                {
                                    if (questionOptionLinearLayout.GetChildAt(j) is LinearLayout alternativeLinearLayout)
                                    {
                                        if (alternativeLinearLayout.GetChildAt(
                                                alternativeLinearLayout.ChildCount - 1) is RadioButton
                                            questionAlternative)
                                        {
                                            if (questionAlternative.Checked)
                                            {
                                                answers.Add(new Answer(questionAlternative.Id, ""));
                                                break;
                                            }
                                        }
                                    }
                                }
                            }

                            break;
                        // Free-text answers are added to questionAnswers directly as their own
                        // Question, so the shared answers list stays empty for this type.
                        case QuestionTags.FreeText:
                        {
                            questionTypeText = QuestionType.Freetext.ToString();
                            TableLayout freeTextTableLayout = null;
                            // The loop does not stop at the first match, so the last TableLayout
                            // child is the one that is read.
                            for (var j = 0; j < questionParentLinearLayout.ChildCount; j++)
                            {
                                if (questionParentLinearLayout.GetChildAt(j).GetType() == typeof(TableLayout))
                                {
                                    freeTextTableLayout = questionParentLinearLayout.GetChildAt(j) as TableLayout;
                                }
                            }

                            if (freeTextTableLayout != null)
                            {
                                var freeTextAnswers = new List<Answer>();
                                for (var k = 0; k < freeTextTableLayout.ChildCount; k++)
                                {
                                    if (freeTextTableLayout.GetChildAt(k) is TableRow tableRow)
                                    {
                                        // Each row's last child is the input box. Only boxes with
                                        // non-blank text give an answer, keyed by the box's view
                                        // Id, which IsRequiredQuestionsAnswered compares with the
                                        // alternative ids.
                                        var freeTextMatrixQuestion =
                                            tableRow.GetChildAt(tableRow.ChildCount - 1) as EditText;
                                        if (freeTextMatrixQuestion != null &&
                                            !string.IsNullOrEmpty(freeTextMatrixQuestion.Text) &&
                                            !string.IsNullOrWhiteSpace(freeTextMatrixQuestion.Text))
                                        {
                                            freeTextAnswers.Add(
                                                new Answer(freeTextMatrixQuestion.Id,
                                                    freeTextMatrixQuestion.Text));
                                        }
                                    }
                                }

                                if (freeTextAnswers.Count > 0)
                                {
                                    // A free-text question with every box blank gets no entry, so
                                    // IsRequiredQuestionsAnswered finds it missing.
                                    questionAnswers.Add(new Question(questionParentLinearLayout.Id, questionTypeText,
                                        freeTextAnswers));
                                }
                            }
                        }
                            break;
                        // Slider values are stored with the string "-1" as the alternative and the
                        // shown number as text. The value is recorded only when the question's
                        // CheckBox is checked; the progress handlers check it on first movement,
                        // so an untouched slider gives no answer.
                        case QuestionTags.Slider:
                            questionTypeText = QuestionType.Slider.ToString();
                            // A Tag of true marks the layout handled by
                            // QuestionSliderProgressVerticalChanged. There the CheckBox is child 0
                            // and the slider block child 1, and its first step layout holds the
                            // SeekBar at position 0 or 1.
                            if (horizontalScrollView.Tag.Equals(true))
                            {
                                if (questionParentLinearLayout.GetChildAt(0) is CheckBox sliderCheckBox)
                                {
                                    if (sliderCheckBox.Checked)
                                    {
                                        var sliderLinearLayout =
                                            questionParentLinearLayout.GetChildAt(1) as LinearLayout;
                                        var sliderStepLinearLayout = sliderLinearLayout?.GetChildAt(0) as LinearLayout;
                                        SeekBar slider = null;
                                        // The SeekBar is the step layout's first child when it
                                        // stands alone; otherwise it is the second child, after
                                        // another view.
                                        if (sliderStepLinearLayout?.GetChildAt(0)?.GetType() == typeof(SeekBar))
                                        {
                                            slider =
                                                sliderStepLinearLayout.GetChildAt(0) as SeekBar;
                                        }
                                        else
                                        {
                                            slider =
                                                sliderStepLinearLayout?.GetChildAt(1) as SeekBar;
                                        }

                                        if (slider != null)
                                        {
                                            // The SeekBar's Id holds the start value, its parent
                                            // step layout's Id holds the step, and a Tag of "True"
                                            // reverses the scale. Example: Id 10, step 5, progress
                                            // 3 gives 25; reversed with Id 100 the result is 85.
                                            answers.Add(new Answer("-1",
                                                CalculateSeekBarProgress(slider.Id,
                                                    slider.Progress,
                                                    sliderStepLinearLayout.Id,
                                                    slider.Tag.Equals(bool.TrueString))
                                                    .ToString()));
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // In the other layout, the first LinearLayout child holds the
                                // CheckBox at 0 and step layouts after it. Only that first
                                // LinearLayout is examined, because every path ends with break.
                                for (var j = 0; j < questionParentLinearLayout.ChildCount; j++)
                                {
                                    if (questionParentLinearLayout.GetChildAt(j).GetType() == typeof(LinearLayout))
                                    {
                                        if (questionParentLinearLayout.GetChildAt(j) is not LinearLayout
                                            sliderLinearLayout)
                                        {
                                            break;
                                        }

                                        if (sliderLinearLayout
                                                .GetChildAt(0) is not CheckBox sliderCheckBox ||
                                            !sliderCheckBox.Checked)
                                        {
                                            break;
                                        }

                                        // The first step layout found after the CheckBox supplies
                                        // the only slider answer for the question.
                                        for (var k = 1;
                                             k < sliderLinearLayout.ChildCount;
                                             k++)
                                        {
                                            if (sliderLinearLayout
                                                    .GetChildAt(k)
                                                    ?.GetType() != typeof(LinearLayout))
                                            {
                                                continue;
                                            }

                                            if (sliderLinearLayout
                                                    .GetChildAt(k) is not LinearLayout
                                                sliderStepLinearLayout)
                                            {
                                                break;
                                            }

                                            if (sliderStepLinearLayout
                                                    .GetChildAt(0) is not SeekBar
                                                slider)
                                            {
                                                break;
                                            }

                                            answers.Add(new Answer("-1",
                                                CalculateSeekBarProgress(slider.Id,
                                                    slider.Progress,
                                                    sliderStepLinearLayout.Id,
                                                    slider.Tag.Equals(bool.TrueString))
                                                    .ToString()));
                                            break;
                                        }

                                        break;
                                    }
                                }
                            }

                            break;
                        // Row 0 of the table is skipped as a header row, and column 0 of each row
                        // is skipped as a label. Each row records at most its first checked cell
                        // as (row view Id, "0#" + cell Id). For example, row 41 with cell 7
                        // checked gives Answer(41, "0#7"). The "0#" prefix is stripped again in
                        // CheckForMultipleSwitchPageRules and IsRequiredQuestionsAnswered.
                        case QuestionTags.SingleChoiceMatrix:
                        {
                            questionTypeText = QuestionType.SingleChoiceMatrix.ToString();
                            TableLayout singleChoiceMatrixTableLayout = null;
                            for (var j = 0; j < questionParentLinearLayout.ChildCount; j++)
                            {
                                if (questionParentLinearLayout.GetChildAt(j)?.GetType() == typeof(TableLayout))
                                {
                                    singleChoiceMatrixTableLayout = questionParentLinearLayout.GetChildAt(j) as TableLayout;
                                    break;
                                }
                            }

                            if (singleChoiceMatrixTableLayout != null)
                            {
                                // Starting at 1 assumes child 0 is not an answer row.
                                for (var k = 1; k < singleChoiceMatrixTableLayout.ChildCount; k++)
                                {
                                    if (singleChoiceMatrixTableLayout.GetChildAt(k) is TableRow tableRow)
                                    {
                                        for (var l = 1; l < tableRow.ChildCount; l++)
                                        {
                                            if (tableRow.GetChildAt(l) is RadioButton matrixAlternative &&
                                                matrixAlternative.Checked)
                                            {
                                                // A row contributes at most one answer because the
                                                // inner loop stops at its first checked cell.
                                                answers.Add(new Answer(tableRow.Id,
                                                    "0#" + matrixAlternative.Id.ToString()));
                                                break;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                            break;
                        // Same encoding as the single-choice matrix, but every checked cell of a
                        // row is recorded, so one row id can appear several times.
                        case QuestionTags.MultiChoiceMatrix:
                        {
                            questionTypeText = QuestionType.MultiChoiceMatrix.ToString();
                            TableLayout multiChoiceMatrixTableLayout = null;
                            for (var j = 0; j < questionParentLinearLayout.ChildCount; j++)
                            {
                                if (questionParentLinearLayout.GetChildAt(j).GetType() == typeof(TableLayout))
                                {
                                    multiChoiceMatrixTableLayout = questionParentLinearLayout.GetChildAt(j) as TableLayout;
                                    break;
                                }
                            }

                            if (multiChoiceMatrixTableLayout != null)
                            {
                                for (var k = 1;
                                     k < multiChoiceMatrixTableLayout.ChildCount;
                                     k++)
                                {
                                    if (multiChoiceMatrixTableLayout.GetChildAt(k) is TableRow tableRow)
                                    {
                                        // Column 0 is skipped, matching the single-choice matrix.
                                        for (var l = 1; l < tableRow.ChildCount; l++)
                                        {
                                            if (tableRow.GetChildAt(l) is CheckBox matrixAlternative &&
                                                matrixAlternative.Checked)
                                            {
                                                answers.Add(new Answer(tableRow.Id,
                                                    "0#" + matrixAlternative.Id.ToString()));
                                            }
                                        }
                                    }
                                }
                            }
                        }
                            break;
                    }

                    // A trailing comment box applies to every type except Dropdown, which reads
                    // its own box above. The question container's last child must be a
                    // LinearLayout ending in an EditText whose view Id is not -1; if that box
                    // holds non-blank text it becomes an answer keyed by that Id.
                    if (questionParentLinearLayout != null && questionParentLinearLayout.ChildCount > 1 &&
                        questionType != QuestionTags.Dropdown)
                    {
                        if (questionParentLinearLayout.GetChildAt(questionParentLinearLayout.ChildCount - 1) is
                            LinearLayout alternativeLinearLayout)
                        {
                            if (alternativeLinearLayout.GetChildAt(alternativeLinearLayout.ChildCount - 1) is EditText
                                questionFreeTextQuestion)
                            {
                                if (questionFreeTextQuestion.Id != -1 &&
                                    !string.IsNullOrEmpty(questionFreeTextQuestion.Text) &&
                                    !string.IsNullOrWhiteSpace(questionFreeTextQuestion.Text))
                                {
                                    // Matrix comments get a "1#" prefix so that they differ from
                                    // cell answers, which use "0#".
                                    if (questionType == QuestionTags.SingleChoiceMatrix ||
                                        questionType == QuestionTags.MultiChoiceMatrix)
                                    {
                                        answers.Add(new Answer(questionFreeTextQuestion.Id,
                                            "1#" + questionFreeTextQuestion.Text));
                                    }
                                    else
                                    {
                                        answers.Add(new Answer(questionFreeTextQuestion.Id,
                                            questionFreeTextQuestion.Text));
                                    }
                                }
                            }
                        }
                    }

                    // Only questions with at least one answer are stored, so an absent entry later
                    // means "unanswered".
                    if (answers.Count > 0)
                    {
                        questionAnswers.Add(new Question(questionParentLinearLayout.Id, questionTypeText, answers));
                    }
                    else
                    {
                        JalbeLiaLogFile.JalbeLiaLogFile.SaveToJalbeLiaLogFile("questionAnswers.Count = 0! saving current page answers survey activity");
                    }
                }
            }

            // The page's slot is replaced even when nothing was answered, which leaves an empty
            // list there rather than stale answers.
            _mSurveyQuestionsAnswersList[_mCurrentPageIndex] = questionAnswers;
        }

        /// <summary>
        /// With finish true it saves everything and opens the confirmation screen, the same steps
        /// as the send path of NextSendButtonClick. Otherwise it tests the current page's
        /// MultipleSwitchPageRules against the stored answers. If they hold, or the page has no
        /// rules, the page stays; if they fail, the page is skipped by moving on and testing the
        /// next page, or by sending when the page is the last one.
        /// </summary>
        private void CheckForMultipleSwitchPageRules(bool finish = false)
        {
            // Reached only by recursion below, when the last page's rules fail; the user sends
            // without seeing that page.
            if (finish)
            {
                _mProgressDialogSurveyActivity?.Show();

                // To avoid ending the current activity when survey data is saving into DB
                _mTimer?.Stop();

                // The history push here records the page being skipped as visited, just as the
                // send path in NextSendButtonClick does.
                AddQuestionsLinearLayoutToPagesLinearLayoutsList();

                _mVisitedPages.Add(_mCurrentPageIndex);

                var saveCurrentPublicationInfo = SaveCurrentPublication();
                if (saveCurrentPublicationInfo == "Ok")
                {
                    var saveAnswersInfo = SaveAnswersIntoDb();
                    if (saveAnswersInfo == "Ok")
                    {
                        StartActivity(typeof(ConfirmationActivity));
                        Finish();
                    }
                    else
                    {
                        ShowToast(saveAnswersInfo, ToastLength.Long);
                        _mTimer?.Start();
                        JalbeLiaLogFile.JalbeLiaLogFile.SaveToJalbeLiaLogFile("Error while inserting an answer object into DB! CheckForMultipleSwitchPageRules survey activity = " +
                                               saveAnswersInfo);

                    }
                }
                else
                {
                    ShowToast(JalbeLiaResources.GetStringResource("failedSavePublication"), ToastLength.Long);
                    _mTimer?.Start();
                    JalbeLiaLogFile.JalbeLiaLogFile.SaveToJalbeLiaLogFile(
                        "Error while inserting or updating the current publication into DB! CheckForMultipleSwitchPageRules survey activity = " + saveCurrentPublicationInfo);
                }

                _mProgressDialogSurveyActivity.Dismiss();
            }
            else
            {
                // The rules are read as an OR of AND groups. Once a rule fails, the following AND
                // rules are skipped. At the next rule whose Condition is not AND, the flag is
                // cleared and i-- makes the loop test that rule afresh. A passing rule that is
                // followed by OR ends the scan as a success. Example: A, AND B, OR C. If A fails,
                // B is skipped and C decides.
                var multipleMissMatchFound = false;
                if (_mDbSurvey.Pages[_mCurrentPageIndex].MultipleSwitchPageRules != null &&
                    _mDbSurvey.Pages[_mCurrentPageIndex].MultipleSwitchPageRules.Count > 0)
                {
                    // A page without rules never enters the loop, so the flag stays false and the
                    // method returns with the page shown.
                    for (var i = 0; i < _mDbSurvey.Pages[_mCurrentPageIndex].MultipleSwitchPageRules.Count; i++)
                    {
                        // While a group has failed, only the Condition of each following rule is
                        // looked at, until a rule that is not AND starts a new group.
                        if (multipleMissMatchFound)
                        {
                            if (_mDbSurvey.Pages[_mCurrentPageIndex].MultipleSwitchPageRules[i].Condition !=
                                ConditionTag.AND.ToString())
                            {
                                multipleMissMatchFound = false;
                                i--;
                            }
                        }
                        else
                        {
                            var multipleSwitchPageRule = _mDbSurvey.Pages[_mCurrentPageIndex].MultipleSwitchPageRules[i];

                            var multipleSwitchPageSortorder = multipleSwitchPageRule.PageSortorder;

                            // A rule names its source page by Sortorder; if no page has that
                            // Sortorder, the rule fails.
                            var multipleSwitchPageIndex = _mDbSurvey.Pages.FindIndex(0,
                                page => page.Sortorder == multipleSwitchPageSortorder);

                            if (multipleSwitchPageIndex != -1)
                            {
                                // A source page with no stored answers fails the rule, including a
                                // page never reached, a page skipped, or a page cleared by
                                // Previous.
                                if (_mSurveyQuestionsAnswersList[multipleSwitchPageIndex] != null &&
                                    _mSurveyQuestionsAnswersList[multipleSwitchPageIndex].Count > 0)
                                {
                                    var matchNotFound = true;
                                    var currentQuestionsList = _mSurveyQuestionsAnswersList[multipleSwitchPageIndex];
                                    if (currentQuestionsList != null)
                                    {
                                        // The stored page list contains only answered questions,
                                        // so a rule whose question is not found fails via
                                        // matchNotFound.
                                        for (var j = 0; j < currentQuestionsList.Count; j++)
                                        {
                                            if (currentQuestionsList[j].QuestionId == multipleSwitchPageRule.QuestionId)
                                            {
                                                matchNotFound = false;
                                                // Only the first non-empty criterion list is used:
                                                // Alternatives, then MatrixAlternatives, then
                                                // FreetextAlternatives, then SliderInterval. For
                                                // Alternatives, the rule holds when any listed id
                                                // equals the AlternativId of any answer. A rule with
                                                // no criteria passes as soon as its question has an
                                                // answer.
                                                if (multipleSwitchPageRule.Alternatives != null &&
                                                    multipleSwitchPageRule.Alternatives.Count > 0)
                                                {
                                                    if (currentQuestionsList[j].Answers != null &&
                                                        currentQuestionsList[j].Answers.Count > 0)
                                                    {
                                                        var missMatch = true;
                                                        for (var k = 0;
                                                             k < multipleSwitchPageRule.Alternatives.Count;
                                                             k++)
                                                        {
                                                            for (var l = 0;
                                                                 l < currentQuestionsList[j].Answers.Count;
                                                                 l++)
                                                            {
                                                                // One hit is enough; both loops stop at the first
                                                                // alternative that was chosen.
                                                                if (multipleSwitchPageRule.Alternatives[k] ==
                                                                    currentQuestionsList[j].Answers[l].AlternativId)
                                                                {
                                                                    missMatch = false;
                                                                    break;
                                                                }
                                                            }

                                                            if (!missMatch)
                                                            {
                                                                break;
                                                            }
                                                        }

                                                        if (missMatch)
                                                        {
                                                            multipleMissMatchFound = true;
                                                        }
                                                    }
                                                    else
                                                    {
                                                        multipleMissMatchFound = true;
                                                    }
                                                }
                                                else if (multipleSwitchPageRule.MatrixAlternatives != null &&
                                                         multipleSwitchPageRule.MatrixAlternatives.Count > 0)
                                                {
                                                    // Matrix criteria map a row id to a cell id. An
                                                    // answer matches when its AlternativId equals the
                                                    // row id and its text, after the two-character
                                                    // prefix, equals the cell id.
                                                    if (currentQuestionsList[j].Answers != null &&
                                                        currentQuestionsList[j].Answers.Count > 0)
                                                    {
                                                        var missMatch = true;
                                                        for (var k = 0;
                                                             k < multipleSwitchPageRule.MatrixAlternatives.Count;
                                                             k++)
                                                        {
                                                            for (var l = 0;
                                                                 l < currentQuestionsList[j].Answers.Count;
                                                                 l++)
                                                            {
                                                                if (multipleSwitchPageRule.MatrixAlternatives[k]
                                                                        .Key ==
                                                                    currentQuestionsList[j].Answers[l].AlternativId)
                                                                {
                                                                    // Remove(0, 2) drops the "0#" prefix written by
                                                                    // SaveCurrentPageAnswers: "0#7" becomes "7", which
                                                                    // is compared with the criterion value as a string.
                                                                    if (multipleSwitchPageRule.MatrixAlternatives[k]
                                                                            .Value.ToString() ==
                                                                        currentQuestionsList[j].Answers[l].Text.Remove(
                                                                            0, 2))
                                                                    {
                                                                        missMatch = false;
                                                                        break;
                                                                    }
                                                                }
                                                            }

                                                            if (!missMatch)
                                                            {
                                                                break;
                                                            }
                                                        }

                                                        if (missMatch)
                                                        {
                                                            multipleMissMatchFound = true;
                                                        }
                                                    }
                                                    else
                                                    {
                                                        multipleMissMatchFound = true;
                                                    }
                                                }
                                                else if (multipleSwitchPageRule.FreetextAlternatives != null &&
                                                         multipleSwitchPageRule.FreetextAlternatives.Count > 0)
                                                {
                                                    // Free-text criteria pair an alternative id with an
                                                    // exact text. The comparison is ordinal and
                                                    // case-sensitive, with no trimming.
                                                    if (currentQuestionsList[j].Answers != null &&
                                                        currentQuestionsList[j].Answers.Count > 0)
                                                    {
                                                        var missMatch = true;
                                                        for (var k = 0;
                                                             k < multipleSwitchPageRule.FreetextAlternatives.Count;
                                                             k++)
                                                        {
                                                            for (var l = 0;
                                                                 l < currentQuestionsList[j].Answers.Count;
                                                                 l++)
                                                            {
                                                                if (multipleSwitchPageRule.FreetextAlternatives[k]
                                                                        .Key ==
                                                                    currentQuestionsList[j].Answers[l].AlternativId)
                                                                {
                                                                    // The whole answer text must equal the criterion
                                                                    // value; a partial match does not count.
                                                                    if (multipleSwitchPageRule.FreetextAlternatives[k]
                                                                            .Value ==
                                                                        currentQuestionsList[j].Answers[l].Text)
                                                                    {
                                                                        missMatch = false;
                                                                        break;
                                                                    }
                                                                }
                                                            }

                                                            if (!missMatch)
                                                            {
                                                                break;
                                                            }
                                                        }

                                                        if (missMatch)
                                                        {
                                                            multipleMissMatchFound = true;
                                                        }
                                                    }
                                                    else
                                                    {
                                                        multipleMissMatchFound = true;
                                                    }
                                                }
                                                else if (multipleSwitchPageRule.SliderInterval != null &&
                                                         multipleSwitchPageRule.SliderInterval.Count > 0)
                                                {
                                                    // Slider criteria are inclusive ranges, with Key as
                                                    // the lower and Value as the upper bound. Slider
                                                    // answers store the shown number as text, so "15"
                                                    // passes [10, 20] and "25" fails it. Text that does
                                                    // not parse as an int never matches.
                                                    if (currentQuestionsList[j].Answers != null &&
                                                        currentQuestionsList[j].Answers.Count > 0)
                                                    {
                                                        var missMatch = true;
                                                        for (var k = 0;
                                                             k < multipleSwitchPageRule.SliderInterval.Count;
                                                             k++)
                                                        {
                                                            for (var l = 0;
                                                                 l < currentQuestionsList[j].Answers.Count;
                                                                 l++)
                                                            {
                                                                // AlternativId is not checked here, because slider
                                                                // answers carry "-1" rather than a real alternative.
                                                                if (int.TryParse(
                                                                        currentQuestionsList[j].Answers[l].Text,
                                                                        out var selectedAnswer))
                                                                {
                                                                    if (multipleSwitchPageRule.SliderInterval[k]
                                                                            .Key <=
                                                                        selectedAnswer)
                                                                    {
                                                                        if (multipleSwitchPageRule.SliderInterval[k]
                                                                                .Value >=
                                                                            selectedAnswer)
                                                                        {
                                                                            missMatch = false;
                                                                            break;
                                                                        }
                                                                    }
                                                                }
                                                            }

                                                            if (!missMatch)
                                                            {
                                                                break;
                                                            }
                                                        }

                                                        if (missMatch)
                                                        {
                                                            multipleMissMatchFound = true;
                                                        }
                                                    }
                                                    else
                                                    {
                                                        multipleMissMatchFound = true;
                                                    }
                                                }
                                            }

                                            // The page list holds each question at most once, so
                                            // the scan ends once the question is found.
                                            if (!matchNotFound)
                                            {
                                                break;
                                            }
                                        }
                                    }

                                    // The question was not answered on the source page, so the
                                    // rule fails.
                                    if (matchNotFound)
                                    {
                                        multipleMissMatchFound = true;
                                    }
                                }
                                else
                                {
                                    // No stored answers for the source page, so the rule fails.
                                    multipleMissMatchFound = true;
                                }
                            }
                            else
                            {
                                // No page has the rule's Sortorder, so the rule fails.
                                multipleMissMatchFound = true;
                            }

                            if (_mDbSurvey == null)
                            {
                                break;
                            }

                            // A passing rule followed by an OR rule settles the result: the group
                            // succeeded, so the rest need not be checked.
                            if (i + 1 < _mDbSurvey.Pages[_mCurrentPageIndex].MultipleSwitchPageRules.Count)
                            {
                                if (_mDbSurvey.Pages[_mCurrentPageIndex].MultipleSwitchPageRules[i + 1].Condition ==
                                    ConditionTag.OR.ToString() && !multipleMissMatchFound)
                                {
                                    break;
                                }
                            }
                        }
                    }
                }

                // The rules hold, so the current page is shown and the caller goes on to build it.
                if (!multipleMissMatchFound)
                {
                    return;
                }

                // Move to next page or finish
                if (_mCurrentPageIndex == _mDbSurvey.Pages.Count - 1)
                {
                    // Last page failed its rules, so the survey is sent without showing it.
                    CheckForMultipleSwitchPageRules(true);
                }
                else
                {
                    // Skipped pages are not pushed onto _mVisitedPages, so Previous from the page
                    // finally shown returns to the page where Next was pressed. The recursion is
                    // at most as deep as the number of pages left.
                    _mCurrentPageIndex++;
                    CheckForMultipleSwitchPageRules();
                }
            }
        }

        /// <summary>
        /// Inserts or updates the selected publication record and returns DbFunctions' status text;
        /// the callers treat only "Ok" as success. If PublicationsList is null, the
        /// null-conditional passes null on.
        /// </summary>
        private static string SaveCurrentPublication()
        {
            return DbFunctions.InsertOrUpdate(DbFunctions.DbTypes.Publication,
                Publications.PublicationsList?[IndexResources.PublicationIndex]);
        }

        /// <summary>
        /// Gathers the answered questions of every page, in page order, into one new DbRespondent
        /// and writes it. The status text from DbFunctions is returned unchanged, and callers
        /// compare it with "Ok".
        /// </summary>
        private string SaveAnswersIntoDb()
        {
            var respondent = new DbRespondent();

            if (_mSurveyQuestionsAnswersList != null)
            {
                for (var i = 0; i < _mSurveyQuestionsAnswersList.Count; i++)
                {
                    var questionList = _mSurveyQuestionsAnswersList[i];

                    // Null slots (pages never reached, skipped, or cleared by Previous) and empty
                    // slots add nothing.
                    if (questionList != null && questionList.Count > 0)
                    {
                        for (var j = 0; j < questionList.Count; j++)
                        {
                            respondent.Questions.Add(questionList[j]);
                        }
                    }
                }
            }
            
            // All answered pages are written in this single call; nothing is written page by page.
            return DbFunctions.InsertOrUpdate(DbFunctions.DbTypes.Respondent, respondent);
        }

        /// <summary>
        /// Turns a Spinner choice into an Answer. It finds the page question whose Id equals the
        /// Spinner's parent LinearLayout Id and takes the alternative at the index already shifted
        /// past the placeholder. It returns null, and logs, when no question matches.
        /// </summary>
        private Answer GetAnswerFromSpinner(int pageIndex, int dropDownAlternativeIndex, LinearLayout dropDownParent)
        {
            // -1 marks "question not found"; the check at the end relies on it.
            var answer = new Answer(-1, "");
            if (dropDownParent != null)
            {
                if (_mDbSurvey?.Pages != null)
                {
                    var dropDownQuestionId = dropDownParent.Id;
                    for (var l = 0; l < _mDbSurvey.Pages[pageIndex].Questions.Count; l++)
                    {
                        if (_mDbSurvey.Pages[pageIndex].Questions[l].Id == dropDownQuestionId)
                        {
                            // dropDownAlternativeIndex must be within the question's Alternatives;
                            // SaveCurrentPageAnswers passes SelectedItemPosition - 1 for positions
                            // above 0.
                            answer.AlternativId =
                                _mDbSurvey.Pages[pageIndex].Questions[l].Alternatives[dropDownAlternativeIndex].Id;
                            // A trailing text box supplies the answer text in two cases: it is
                            // tagged true, or its view Id equals the chosen alternative's id.
                            if (dropDownParent.ChildCount > 1)
                            {
                                if (dropDownParent.GetChildAt(dropDownParent.ChildCount - 1) is EditText freeTextField)
                                {
                                    if (freeTextField.Tag.Equals(true))
                                    {
                                        answer.Text = freeTextField.Text;
                                    }
                                    else
                                    {
                                        if (freeTextField.Id == _mDbSurvey.Pages[pageIndex].Questions[l]
                                            .Alternatives[dropDownAlternativeIndex].Id)
                                        {
                                            answer.Text = freeTextField.Text;
                                        }
                                    }
                                }
                            }

                            break;
                        }
                    }
                }
            }

            // -1 survives only when no question matched, in which case the caller receives null.
            if (answer.AlternativId == -1)
            {
                JalbeLiaLogFile.JalbeLiaLogFile.SaveToJalbeLiaLogFile("Could not get drop down alternative ID! survey activity");
                return null;
            }

            return answer;
        }

        /// <summary>
        /// Steps back one page. It drops the current page's answers, stashes its views, pops the
        /// previous page and its saved jump targets, rebuilds the page and scrolls to the top.
        /// After that it refreshes any vertical sliders.
        /// </summary>
        private void PreviousButtonClick(object sender, EventArgs e)
        {
            if (_mSurveyQuestionsAnswersList != null)
            {
                // Setting the slot to null makes the abandoned page count as unanswered for the
                // display rules and for SaveAnswersIntoDb.
                _mSurveyQuestionsAnswersList[_mCurrentPageIndex] = null;
            }

            HideKeyboard();

            // The views are moved out before the index changes, so they land in the slot of the
            // page being left.
            AddQuestionsLinearLayoutToPagesLinearLayoutsList();

            // Needs at least one entry; InitPreviousNextSendButton hides the button on page 0.
            _mCurrentPageIndex = _mVisitedPages[_mVisitedPages.Count - 1];
            _mVisitedPages.RemoveAt(_mVisitedPages.Count - 1);

            // One saved pair is popped per Previous press, putting back the GoTo and ThenGoTo that
            // were in force before the most recent recorded jump.
            if (_mLastSwitchGoTo.Count != 0)
            {
                _mPageSwitchGoTo = _mLastSwitchGoTo[_mLastSwitchGoTo.Count - 1].Key;
                _mPageSwitchThenGoTo = _mLastSwitchGoTo[_mLastSwitchGoTo.Count - 1].Value;
                _mLastSwitchGoTo.RemoveAt(_mLastSwitchGoTo.Count - 1);
            }

            // InitQuestions is called after the index and jump targets have been restored, so it
            // works on the restored state.
            InitQuestions();

            _mQuestionScrollView.FullScroll(FocusSearchDirection.Up);

            if (_mCurrentPageVerticalSeekBar == null || _mCurrentPageVerticalSeekBar.Count <= 0)
            {
                return;
            }

            // Task.Run followed by RunOnUiThread queues the refresh on the UI thread, so it runs
            // after this click handler returns rather than in the middle of it.
            Task.Run(() =>
            {
                RunOnUiThread(() =>
                {
                    for (var i = 0; i < _mCurrentPageVerticalSeekBar.Count; i++)
                    {
                        // Setting Progress to its own value goes through VerticalSeekBar's setter,
                        // which calls OnSizeChanged and so redraws the rotated bar with its
                        // current value.
                        _mCurrentPageVerticalSeekBar[i].Progress = _mCurrentPageVerticalSeekBar[i].Progress;
                    }

                    _mCurrentPageVerticalSeekBar = null;
                });
            });
        }

        /// <summary>
        /// Checks the current page against its stored answers and, as a side effect, records jump
        /// targets for checked single-choice and dropdown alternatives. It returns [missing,
        /// invalid]; each entry is either "EveryThingOk" or a bullet list. It reads the slot
        /// SaveCurrentPageAnswers just wrote, so it must run after that call.
        /// </summary>
        private List<string> IsRequiredQuestionsAnswered()
        {
            // "EveryThingOk" is the clean marker; the first problem replaces it with "" and each
            // problem adds a "* " line.
            var returnPageText = "EveryThingOk";
            var returnMatrixPageText = "EveryThingOk";
            // Null when the page has not been saved; every branch below treats null like an empty
            // list.
            var currentQuestionsList = _mSurveyQuestionsAnswersList[_mCurrentPageIndex];
            for (var i = 0; i < _mDbSurvey.Pages[_mCurrentPageIndex].Questions.Count; i++)
            {
                // Free-text questions are checked even when not mandatory, because single
                // alternatives can be required on their own or carry a pattern.
                if (_mDbSurvey.Pages[_mCurrentPageIndex].Questions[i].IsMandatory ||
                    _mDbSurvey.Pages[_mCurrentPageIndex].Questions[i].QuestionType ==
                    QuestionType.Freetext.ToString())
                {
                    if (_mDbSurvey.Pages[_mCurrentPageIndex].Questions[i].QuestionType ==
                        QuestionType.Freetext.ToString())
                    {
                        // For each alternative, a required one must have an answer with its id
                        // and, if a pattern is set, must match it. A non-required one is checked
                        // against its pattern only when it was filled in.
                        for (var j = 0; j < _mDbSurvey.Pages[_mCurrentPageIndex].Questions[i].Alternatives.Count; j++)
                        {
                            if (_mDbSurvey.Pages[_mCurrentPageIndex].Questions[i].Alternatives[j]
                                .IsRequiredFreetextAlternative)
                            {
                                // Check the user answers page
                                if (currentQuestionsList == null || currentQuestionsList.Count == 0)
                                {
                                    if (returnPageText == "EveryThingOk")
                                    {
                                        returnPageText = "";
                                    }

                                    // Each missing question adds "* Name" and a blank line. Two
                                    // misses give "* Q1", a blank line, "* Q2", a blank line.
                                    returnPageText += "* " +
                                        _mDbSurvey.Pages[_mCurrentPageIndex].Questions[i].Name + Environment.NewLine +
                                        Environment.NewLine;
                                }
                                else
                                {
                                    // Stored questions are looked up by QuestionId, the view Id of
                                    // the question container.
                                    var questionIndex = currentQuestionsList.FindIndex(0, question =>
                                        question.QuestionId ==
                                        _mDbSurvey.Pages[_mCurrentPageIndex].Questions[i].Id);
                                    if (questionIndex == -1)
                                    {
                                        if (returnPageText == "EveryThingOk")
                                        {
                                            returnPageText = "";
                                        }

                                        returnPageText += "* " +
                                            _mDbSurvey.Pages[_mCurrentPageIndex].Questions[i].Name + Environment.NewLine +
                                            Environment.NewLine;
                                    }
                                    else
                                    {
                                        // Free-text answers are keyed by the input box's view Id,
                                        // so a box is found by comparing that key with the
                                        // alternative id.
                                        var mandatoryMatrixFreeTextMatchFound = currentQuestionsList[questionIndex]
                                            .Answers
                                            .FirstOrDefault(item => item.AlternativId ==
                                                                    _mDbSurvey.Pages[_mCurrentPageIndex].Questions[i]
                                                                        .Alternatives[j].Id);
                                        if (mandatoryMatrixFreeTextMatchFound == null)
                                        {
                                            if (returnPageText == "EveryThingOk")
                                            {
                                                returnPageText = "";
                                            }

                                            returnPageText += "* " +
                                                _mDbSurvey.Pages[_mCurrentPageIndex].Questions[i].Name + Environment.NewLine +
                                                Environment.NewLine;
                                        }

                                        else if (
                                            !string.IsNullOrEmpty(_mDbSurvey.Pages[_mCurrentPageIndex].Questions[i]
                                                .Alternatives[j].RegExp))
                                        {
                                            // The pattern check uses Regex.IsMatch, which succeeds
                                            // on a match anywhere in the text unless the pattern
                                            // is anchored.
                                            if (!IsRegularExpressionCorrect(mandatoryMatrixFreeTextMatchFound.Text,
                                                    _mDbSurvey.Pages[_mCurrentPageIndex].Questions[i].Alternatives[j]
                                                        .RegExp))
                                            {
                                                if (returnMatrixPageText == "EveryThingOk")
                                                {
                                                    returnMatrixPageText = "";
                                                }

                                                returnMatrixPageText += "* " + _mDbSurvey.Pages[_mCurrentPageIndex]
                                                    .Questions[i].Name + Environment.NewLine +
                                                    "    - " + _mDbSurvey.Pages[_mCurrentPageIndex].Questions[i]
                                                    .Alternatives[j]
                                                    .Name + " : " +
                                                    JalbeLiaResources.GetStringResource(
                                                        "invalidExpression") + Environment.NewLine;
                                            }
                                        }
                                    }
                                }
                            }
                            else if (currentQuestionsList != null && currentQuestionsList.Count > 0)
                            {
                                // Optional boxes that were left empty have no answer and are not
                                // checked.
                                var freeTextQuestionIndex = currentQuestionsList.FindIndex(0, question =>
                                    question.QuestionId ==
                                    _mDbSurvey.Pages[_mCurrentPageIndex].Questions[i].Id);
                                if (freeTextQuestionIndex != -1)
                                {
                                    var matrixFreeTextMatchFound = currentQuestionsList[freeTextQuestionIndex]
                                        .Answers
                                        .FirstOrDefault(item => item.AlternativId ==
                                                                _mDbSurvey.Pages[_mCurrentPageIndex].Questions[i]
                                                                    .Alternatives[j].Id);
                                    // A filled optional box that breaks its pattern is reported in
                                    // the second list, under the question name and alternative
                                    // name.
                                    if (matrixFreeTextMatchFound != null &&
                                        !string.IsNullOrEmpty(_mDbSurvey.Pages[_mCurrentPageIndex].Questions[i]
                                            .Alternatives[j].RegExp) &&
                                        !IsRegularExpressionCorrect(matrixFreeTextMatchFound.Text,
                                            _mDbSurvey.Pages[_mCurrentPageIndex].Questions[i].Alternatives[j]
                                                .RegExp))
                                    {
                                        if (returnMatrixPageText == "EveryThingOk")
                                        {
                                            returnMatrixPageText = "";
                                        }

                                        returnMatrixPageText += "* " + _mDbSurvey.Pages[_mCurrentPageIndex]
                                            .Questions[i].Name + Environment.NewLine +
                                            "    - " + _mDbSurvey.Pages[_mCurrentPageIndex].Questions[i]
                                            .Alternatives[j]
                                            .Name + " : " +
                                            JalbeLiaResources.GetStringResource(
                                                "invalidExpression") + Environment.NewLine;
                                    }
                                }
                            }
                        }
                    }
                    else if (currentQuestionsList == null || currentQuestionsList.Count == 0)
                    {
                        if (returnPageText == "EveryThingOk")
                        {
                            returnPageText = "";
                        }

                        returnPageText += "* " + _mDbSurvey.Pages[_mCurrentPageIndex].Questions[i].Name +
                            Environment.NewLine + Environment.NewLine;
                    }
                    else
                    {
                        // SaveCurrentPageAnswers stores only questions that have at least one
                        // answer, so a mandatory question not found here is missing.
                        var questionIndex = currentQuestionsList.FindIndex(0,
                            question => question.QuestionId == _mDbSurvey.Pages[_mCurrentPageIndex].Questions[i].Id);

                        if (questionIndex == -1)
                        {
                            if (returnPageText == "EveryThingOk")
                            {
                                returnPageText = "";
                            }

                            returnPageText += "* " + _mDbSurvey.Pages[_mCurrentPageIndex].Questions[i].Name +
                                Environment.NewLine + Environment.NewLine;
                        }
                        else
                        {
                            int commentAlternativeId;
                            int matchCount;
                            bool isCommentAvailable;
                            // With answers present, each type gets its own completeness rule.
                            switch (_mDbSurvey.Pages[_mCurrentPageIndex].Questions[i].QuestionType)
                            {
                                case "SingleChoice":
                                case "VAS":
                                case "Dropdown":
                                case "Slider":
                                    // These types are checked only when exactly one answer exists.
                                    // With two, for example a dropdown choice plus its free text,
                                    // the question counts as answered.
                                    if (currentQuestionsList[questionIndex].Answers.Count != 1)
                                    {
                                        break;
                                    }

                                    // -2 means "no comment alternative". The scan does not stop
                                    // early, so the last alternative flagged as free-text comment
                                    // wins.
                                    commentAlternativeId = -2;
                                    for (var j = 0; j < _mDbSurvey.Pages[_mCurrentPageIndex].Questions[i].Alternatives.Count; j++)
                                    {
                                        if (_mDbSurvey.Pages[_mCurrentPageIndex].Questions[i].Alternatives[j].IsFreetextAsComment)
                                        {
                                            commentAlternativeId = _mDbSurvey.Pages[_mCurrentPageIndex].Questions[i]
                                                .Alternatives[j].Id;
                                        }
                                    }

                                    // A lone answer that is the comment alternative fails when the
                                    // question says comments do not count as answers.
                                    if (commentAlternativeId != -2 &&
                                        currentQuestionsList[questionIndex].Answers[0].AlternativId == commentAlternativeId &&
                                        _mDbSurvey.Pages[_mCurrentPageIndex].Questions[i].CommentDoNotCountAsAnswer)
                                    {
                                        if (returnPageText == "EveryThingOk")
                                        {
                                            returnPageText = "";
                                        }

                                        returnPageText += "* " + _mDbSurvey.Pages[_mCurrentPageIndex].Questions[i].Name +
                                            Environment.NewLine + Environment.NewLine;
                                    }

                                    break;
                                case "MultiChoice":
                                    // The number of picks excludes the comment alternative when
                                    // present and must lie in [Minimum, Maximum].
                                    var minimumMultipleRequired = _mDbSurvey.Pages[_mCurrentPageIndex].Questions[i].MinimumRequiredAnswers;
                                    var maximumMultipleRequired = _mDbSurvey.Pages[_mCurrentPageIndex].Questions[i].MaximumRequiredAnswers;
                                    isCommentAvailable = false;
                                    var commentMultipleAlternativeId = -2;
                                    matchCount = 0;

                                    for (var j = 0; j < _mDbSurvey.Pages[_mCurrentPageIndex].Questions[i].Alternatives.Count; j++)
                                    {
                                        if (_mDbSurvey.Pages[_mCurrentPageIndex].Questions[i].Alternatives[j].IsFreetextAsComment)
                                        {
                                            commentMultipleAlternativeId = _mDbSurvey.Pages[_mCurrentPageIndex].Questions[i]
                                                .Alternatives[j].Id;
                                        }
                                    }

                                    // If the comment alternative was picked, matchCount is one
                                    // less than the answer count; otherwise it equals the answer
                                    // count.
                                    if (commentMultipleAlternativeId != -2)
                                    {
                                        for (var k = currentQuestionsList[questionIndex].Answers.Count - 1;
                                             k >= 0;
                                             k--)
                                        {
                                            if (currentQuestionsList[questionIndex].Answers[k].AlternativId ==
                                                commentMultipleAlternativeId)
                                            {
                                                isCommentAvailable = true;
                                                matchCount = currentQuestionsList[questionIndex].Answers.Count - 1;
                                                break;
                                            }
                                        }

                                        if (!isCommentAvailable)
                                        {
                                            matchCount = currentQuestionsList[questionIndex].Answers.Count;
                                        }
                                    }
                                    else
                                    {
                                        matchCount = currentQuestionsList[questionIndex].Answers.Count;
                                    }

                                    // An in-range count passes. Example: minimum 2, maximum 3,
                                    // picks A, B and the comment gives matchCount 2, which passes.
                                    if (matchCount >= minimumMultipleRequired && matchCount <= maximumMultipleRequired)
                                    {
                                        break;
                                    }

                                    // A single pick passes when it is an exclusive alternative.
                                    // Otherwise, with a comment that counts as an answer the
                                    // question passes, and in every other case the range message
                                    // is added.
                                    if (matchCount == 1)
                                    {
                                        if (_mDbSurvey.Pages[_mCurrentPageIndex].Questions[i].Alternatives
                                                .FirstOrDefault(alternative =>
                                                    alternative.Id == currentQuestionsList[questionIndex].Answers[0]
                                                        .AlternativId && alternative.IsExclusiveAlternative) != null)
                                        {
                                            break;
                                        }

                                        if (isCommentAvailable)
                                        {
                                            if (_mDbSurvey.Pages[_mCurrentPageIndex].Questions[i]
                                                .CommentDoNotCountAsAnswer)
                                            {
                                                if (returnPageText == "EveryThingOk")
                                                {
                                                    returnPageText = "";
                                                }

                                                returnPageText += "* " + _mDbSurvey.Pages[_mCurrentPageIndex].Questions[i].Name +
                                                    Environment.NewLine + "    - " +
                                                    JalbeLiaResources.GetStringResource("multiChoiceMinMaxRequired") +
                                                    minimumMultipleRequired + " - " + maximumMultipleRequired +
                                                    Environment.NewLine;
                                            }
                                        }
                                        else
                                        {
                                            if (returnPageText == "EveryThingOk")
                                            {
                                                returnPageText = "";
                                            }

                                            returnPageText += "* " + _mDbSurvey.Pages[_mCurrentPageIndex].Questions[i].Name +
                                                Environment.NewLine + "    - " +
                                                JalbeLiaResources.GetStringResource("multiChoiceMinMaxRequired") +
                                                minimumMultipleRequired + " - " + maximumMultipleRequired +
                                                Environment.NewLine;
                                        }
                                    }
                                    else
                                    {
                                        // A count of zero or above the maximum also passes when a
                                        // comment was picked and comments count as answers;
                                        // otherwise the "min - max" message is added.
                                        if (isCommentAvailable)
                                        {
                                            if (!_mDbSurvey.Pages[_mCurrentPageIndex].Questions[i]
                                                .CommentDoNotCountAsAnswer)
                                            {
                                                break;
                                            }

                                            if (returnPageText == "EveryThingOk")
                                            {
                                                returnPageText = "";
                                            }

                                            returnPageText += "* " + _mDbSurvey.Pages[_mCurrentPageIndex].Questions[i].Name +
                                                Environment.NewLine + "    - " +
                                                JalbeLiaResources.GetStringResource("multiChoiceMinMaxRequired") +
                                                minimumMultipleRequired + " - " + maximumMultipleRequired +
                                                Environment.NewLine;

                                            break;
                                        }

                                        if (returnPageText == "EveryThingOk")
                                        {
                                            returnPageText = "";
                                        }

                                        returnPageText += "* " + _mDbSurvey.Pages[_mCurrentPageIndex].Questions[i].Name +
                                            Environment.NewLine + "    - " +
                                            JalbeLiaResources.GetStringResource("multiChoiceMinMaxRequired") +
                                            minimumMultipleRequired + " - " + maximumMultipleRequired +
                                            Environment.NewLine;
                                    }

                                    break;
                                case "SingleChoiceMatrix":
                                    isCommentAvailable = false;
                                    commentAlternativeId = -2;
                                    matchCount = 0;
                                    // top counts alternatives flagged horizontal and bottom counts
                                    // the others, leaving out the comment alternative. These
                                    // counts set how many answers the matrix needs.
                                    var top = 0;
                                    var bottom = 0;
                                    var rank = _mDbSurvey.Pages[_mCurrentPageIndex].Questions[i].Ranked;

                                    for (var j = 0; j < _mDbSurvey.Pages[_mCurrentPageIndex].Questions[i].Alternatives.Count; j++)
                                    {
                                        if (_mDbSurvey.Pages[_mCurrentPageIndex].Questions[i].Alternatives[j].IsFreetextAsComment)
                                        {
                                            commentAlternativeId = _mDbSurvey.Pages[_mCurrentPageIndex].Questions[i]
                                                .Alternatives[j].Id;
                                        }
                                        else if (_mDbSurvey.Pages[_mCurrentPageIndex].Questions[i].Alternatives[j]
                                                 .IsHorizontalAlternative)
                                        {
                                            top++;
                                        }
                                        else
                                        {
                                            bottom++;
                                        }
                                    }

                                    // The comment answer is removed from the count, as for multi
                                    // choice.
                                    if (commentAlternativeId != -2)
                                    {
                                        for (var j = currentQuestionsList[questionIndex].Answers.Count - 1;
                                             j >= 0;
                                             j--)
                                        {
                                            if (currentQuestionsList[questionIndex].Answers[j].AlternativId ==
                                                commentAlternativeId)
                                            {
                                                isCommentAvailable = true;
                                                matchCount = currentQuestionsList[questionIndex].Answers.Count - 1;
                                                break;
                                            }
                                        }

                                        if (!isCommentAvailable)
                                        {
                                            matchCount = currentQuestionsList[questionIndex].Answers.Count;
                                        }
                                    }
                                    else
                                    {
                                        matchCount = currentQuestionsList[questionIndex].Answers.Count;
                                    }

                                    // No answers apart from a comment fails, unless comments count
                                    // as answers and a comment was given.
                                    if (matchCount == 0)
                                    {
                                        if (isCommentAvailable)
                                        {
                                            if (!_mDbSurvey.Pages[_mCurrentPageIndex].Questions[i]
                                                .CommentDoNotCountAsAnswer)
                                            {
                                                break;
                                            }

                                            if (returnPageText == "EveryThingOk")
                                            {
                                                returnPageText = "";
                                            }

                                            returnPageText += "* " + _mDbSurvey.Pages[_mCurrentPageIndex].Questions[i].Name +
                                                Environment.NewLine + Environment.NewLine;
                                        }
                                        else
                                        {
                                            if (returnPageText == "EveryThingOk")
                                            {
                                                returnPageText = "";
                                            }

                                            returnPageText += "* " + _mDbSurvey.Pages[_mCurrentPageIndex].Questions[i].Name +
                                                              Environment.NewLine + Environment.NewLine;
                                        }

                                        break;
                                    }

                                    // Ranked matrices need exactly min(top, bottom) answers. With
                                    // 3 horizontal and 5 other alternatives that is 3.
                                    if (rank)
                                    {
                                        if (matchCount == Math.Min(top, bottom))
                                        {
                                            break;
                                        }

                                        if (isCommentAvailable)
                                        {
                                            if (!_mDbSurvey.Pages[_mCurrentPageIndex].Questions[i]
                                                .CommentDoNotCountAsAnswer)
                                            {
                                                break;
                                            }

                                            if (returnPageText == "EveryThingOk")
                                            {
                                                returnPageText = "";
                                            }

                                            returnPageText += "* " + _mDbSurvey.Pages[_mCurrentPageIndex].Questions[i].Name +
                                                              Environment.NewLine + Environment.NewLine;
                                        }
                                        else
                                        {
                                            if (returnPageText == "EveryThingOk")
                                            {
                                                returnPageText = "";
                                            }

                                            returnPageText += "* " + _mDbSurvey.Pages[_mCurrentPageIndex].Questions[i].Name +
                                                              Environment.NewLine + Environment.NewLine;
                                        }
                                    }
                                    else
                                    {
                                        // Unranked matrices need exactly one answer per
                                        // non-horizontal alternative: with 5 such alternatives,
                                        // exactly 5 answers.
                                        if (matchCount == bottom)
                                        {
                                            break;
                                        }

                                        if (isCommentAvailable)
                                        {
                                            if (!_mDbSurvey.Pages[_mCurrentPageIndex].Questions[i]
                                                .CommentDoNotCountAsAnswer)
                                            {
                                                break;
                                            }

                                            if (returnPageText == "EveryThingOk")
                                            {
                                                returnPageText = "";
                                            }

                                            returnPageText += "* " + _mDbSurvey.Pages[_mCurrentPageIndex].Questions[i].Name +
                                                              Environment.NewLine + Environment.NewLine;
                                        }
                                        else
                                        {
                                            if (returnPageText == "EveryThingOk")
                                            {
                                                returnPageText = "";
                                            }

                                            returnPageText += "* " + _mDbSurvey.Pages[_mCurrentPageIndex].Questions[i].Name +
                                                              Environment.NewLine + Environment.NewLine;
                                        }
                                    }

                                    break;
                                case "MultiChoiceMatrix":
                                    commentAlternativeId = -2;
                                    var minimumMatrixMultipleRequired = _mDbSurvey.Pages[_mCurrentPageIndex].Questions[i]
                                        .MinimumRequiredAnswers;
                                    var maximumMatrixMultipleRequired = _mDbSurvey.Pages[_mCurrentPageIndex].Questions[i]
                                        .MaximumRequiredAnswers;
                                    isCommentAvailable = false;
                                    // Cell ids of exclusive alternatives; a row whose only checked
                                    // cell is one of these passes whatever the minimum is.
                                    var exclusiveAlternativeIds = new List<int>();

                                    for (var j = 0; j < _mDbSurvey.Pages[_mCurrentPageIndex].Questions[i].Alternatives.Count; j++)
                                    {
                                        if (_mDbSurvey.Pages[_mCurrentPageIndex].Questions[i].Alternatives[j].IsFreetextAsComment)
                                        {
                                            commentAlternativeId = _mDbSurvey.Pages[_mCurrentPageIndex].Questions[i]
                                                .Alternatives[j].Id;
                                        }
                                        else if (_mDbSurvey.Pages[_mCurrentPageIndex].Questions[i].Alternatives[j]
                                                 .IsExclusiveAlternative)
                                        {
                                            exclusiveAlternativeIds.Add(_mDbSurvey.Pages[_mCurrentPageIndex].Questions[i]
                                                .Alternatives[j].Id);
                                        }
                                    }

                                    // Here the comment only sets isCommentAvailable; it is never
                                    // subtracted, since answers are counted per row below.
                                    if (commentAlternativeId != -2)
                                    {
                                        for (var j = currentQuestionsList[questionIndex].Answers.Count - 1;
                                             j >= 0;
                                             j--)
                                        {
                                            if (currentQuestionsList[questionIndex].Answers[j].AlternativId ==
                                                commentAlternativeId)
                                            {
                                                isCommentAvailable = true;
                                                break;
                                            }
                                        }
                                    }

                                    // Horizontal alternatives and the comment are skipped, so the
                                    // loop runs once per remaining alternative. Each row is
                                    // counted against [Minimum, Maximum].
                                    for (var j = 0;
                                         j < _mDbSurvey.Pages[_mCurrentPageIndex].Questions[i].Alternatives.Count;
                                         j++)
                                    {
                                        if ((_mDbSurvey.Pages[_mCurrentPageIndex].Questions[i].Alternatives[j].IsHorizontalAlternative ||
                                            _mDbSurvey.Pages[_mCurrentPageIndex].Questions[i].Alternatives[j].IsFreetextAsComment))
                                        {
                                            continue;
                                        }
                    
                                        // Count how many answers are valid for the current alternative
                                        var alternativeId = _mDbSurvey.Pages[_mCurrentPageIndex].Questions[i].Alternatives[j].Id;
                                        // Answers are stored under the row's view Id, so counting
                                        // answers whose AlternativId equals this alternative's id
                                        // gives the row's checked cells.
                                        var numberOfValidAnswersPerAlternative = 0;
                                        var validAnswerIdsPerAlternative = new List<int>();
                                        for (var k = 0; k < currentQuestionsList[questionIndex].Answers.Count; k++)
                                        {
                                            if (alternativeId == currentQuestionsList[questionIndex].Answers[k].AlternativId)
                                            {
                                                numberOfValidAnswersPerAlternative++;
                                                // The "0#" prefix is stripped to recover the checked
                                                // cell's id; text that does not parse adds no id.
                                                if (int.TryParse(currentQuestionsList[questionIndex].Answers[k].Text.Remove(0, 2),
                                                        out var answerId))
                                                {
                                                    validAnswerIdsPerAlternative.Add(answerId);
                                                }
                                            }
                                        }

                                        // In-range rows pass. Example: minimum 1, maximum 2, with
                                        // two checked cells the row passes; with three it falls
                                        // through to the checks below.
                                        if (numberOfValidAnswersPerAlternative >= minimumMatrixMultipleRequired &&
                                            numberOfValidAnswersPerAlternative <= maximumMatrixMultipleRequired)
                                        {
                                            continue;
                                        }

                                        // Branches ending in continue go on to check the other
                                        // rows and may add more lines. Branches ending in break
                                        // stop this question after one message.
                                        if (numberOfValidAnswersPerAlternative == 1)
                                        {
                                            if (exclusiveAlternativeIds.Count > 0)
                                            {
                                                if (exclusiveAlternativeIds.IndexOf(
                                                        validAnswerIdsPerAlternative[0]) !=
                                                    -1)
                                                {
                                                    continue;
                                                }

                                                if (isCommentAvailable)
                                                {
                                                    if (!_mDbSurvey.Pages[_mCurrentPageIndex].Questions[i]
                                                        .CommentDoNotCountAsAnswer)
                                                    {
                                                        continue;
                                                    }

                                                    if (returnPageText == "EveryThingOk")
                                                    {
                                                        returnPageText = "";
                                                    }

                                                    returnPageText +=
                                                        "* " + _mDbSurvey.Pages[_mCurrentPageIndex].Questions[i].Name +
                                                        Environment.NewLine + "    - " +
                                                        JalbeLiaResources.GetStringResource(
                                                            "multiChoiceMinMaxRequired") +
                                                        minimumMatrixMultipleRequired + " - " +
                                                        maximumMatrixMultipleRequired +
                                                        Environment.NewLine;
                                                    continue;
                                                }

                                                if (returnPageText == "EveryThingOk")
                                                {
                                                    returnPageText = "";
                                                }

                                                returnPageText += "* " +
                                                    _mDbSurvey.Pages[_mCurrentPageIndex].Questions[i].Name +
                                                    Environment.NewLine + "    - " +
                                                    JalbeLiaResources.GetStringResource("multiChoiceMinMaxRequired") +
                                                    minimumMatrixMultipleRequired + " - " + maximumMatrixMultipleRequired +
                                                    Environment.NewLine;
                                                continue;
                                            }

                                            if (isCommentAvailable)
                                            {
                                                if (!_mDbSurvey.Pages[_mCurrentPageIndex].Questions[i]
                                                    .CommentDoNotCountAsAnswer)
                                                {
                                                    continue;
                                                }

                                                if (returnPageText == "EveryThingOk")
                                                {
                                                    returnPageText = "";
                                                }

                                                returnPageText += "* " +
                                                    _mDbSurvey.Pages[_mCurrentPageIndex].Questions[i].Name +
                                                    Environment.NewLine + "    - " +
                                                    JalbeLiaResources.GetStringResource("multiChoiceMinMaxRequired") +
                                                    minimumMatrixMultipleRequired + " - " + maximumMatrixMultipleRequired +
                                                    Environment.NewLine;
                                                // A single non-exclusive pick with a comment that
                                                // does not count as an answer: one range message,
                                                // then the rows check stops.
                                                break;
                                            }

                                            if (returnPageText == "EveryThingOk")
                                            {
                                                returnPageText = "";
                                            }

                                            returnPageText += "* " +
                                                _mDbSurvey.Pages[_mCurrentPageIndex].Questions[i].Name +
                                                Environment.NewLine + "    - " +
                                                JalbeLiaResources.GetStringResource("multiChoiceMinMaxRequired") +
                                                minimumMatrixMultipleRequired + " - " +
                                                maximumMatrixMultipleRequired +
                                                Environment.NewLine;
                                            break;
                                        }

                                        if (isCommentAvailable)
                                        {
                                            if (!_mDbSurvey.Pages[_mCurrentPageIndex].Questions[i]
                                                .CommentDoNotCountAsAnswer)
                                            {
                                                continue;
                                            }

                                            if (returnPageText == "EveryThingOk")
                                            {
                                                returnPageText = "";
                                            }

                                            returnPageText += "* " +
                                                _mDbSurvey.Pages[_mCurrentPageIndex].Questions[i].Name +
                                                Environment.NewLine + "    - " +
                                                JalbeLiaResources.GetStringResource("multiChoiceMinMaxRequired") +
                                                minimumMatrixMultipleRequired + " - " + maximumMatrixMultipleRequired +
                                                Environment.NewLine;
                                            break;
                                        }

                                        if (returnPageText == "EveryThingOk")
                                        {
                                            returnPageText = "";
                                        }

                                        returnPageText += "* " +
                                            _mDbSurvey.Pages[_mCurrentPageIndex].Questions[i].Name +
                                            Environment.NewLine + "    - " +
                                            JalbeLiaResources.GetStringResource("multiChoiceMinMaxRequired") +
                                            minimumMatrixMultipleRequired + " - " + maximumMatrixMultipleRequired +
                                            Environment.NewLine;
                                        break;
                                    }

                                    break;
                            }
                        }
                    }
                }

                // Jump targets are recorded on every pass, whether or not the page is complete;
                // failed pages undo them at the end. Only SingleChoice and Dropdown questions can
                // jump.
                switch (_mDbSurvey.Pages[_mCurrentPageIndex].Questions[i].QuestionType)
                {
                    // SetSwitchFlowIndex looks up each switching alternative's RadioButton by the
                    // alternative id and records the jump only if it is checked. After one is
                    // recorded, _mLockPageSwitch blocks the rest of this pass.
                    case "SingleChoice":
                    {
                        for (var j = 0; j < _mDbSurvey.Pages[_mCurrentPageIndex].Questions[i].Alternatives.Count; j++)
                        {
                            if (_mDbSurvey.Pages[_mCurrentPageIndex].Questions[i].Alternatives[j]
                                .PageSwitchGoTo != -1 && !_mLockPageSwitch)
                            {
                                SetSwitchFlowIndex(
                                    _mDbSurvey.Pages[_mCurrentPageIndex].Questions[i].Alternatives[j].Id,
                                    _mDbSurvey.Pages[_mCurrentPageIndex].Questions[i].Alternatives[j]
                                        .PageSwitchGoTo,
                                    _mDbSurvey.Pages[_mCurrentPageIndex].Questions[i].Alternatives[j]
                                        .PageSwitchThenGoTo, true, 0);
                            }
                        }

                        break;
                    }
                    // Dropdowns are located by question id, since that is the Spinner's parent
                    // view Id, and matched by alternative index: index j is selected when the
                    // Spinner position is j + 1.
                    case "Dropdown":
                    {
                        for (var j = 0; j < _mDbSurvey.Pages[_mCurrentPageIndex].Questions[i].Alternatives.Count; j++)
                        {
                            if (_mDbSurvey.Pages[_mCurrentPageIndex].Questions[i].Alternatives[j]
                                .PageSwitchGoTo != -1 && !_mLockPageSwitch)
                            {
                                SetSwitchFlowIndex(_mDbSurvey.Pages[_mCurrentPageIndex].Questions[i].Id,
                                    _mDbSurvey.Pages[_mCurrentPageIndex].Questions[i].Alternatives[j]
                                        .PageSwitchGoTo,
                                    _mDbSurvey.Pages[_mCurrentPageIndex].Questions[i].Alternatives[j]
                                        .PageSwitchThenGoTo, false, j);
                            }
                        }

                        break;
                    }
                }
            }

            // The page stays when an answer is missing: take back the page switch recorded above
            if (_mLockPageSwitch && (returnPageText != "EveryThingOk" || returnMatrixPageText != "EveryThingOk"))
            {
                // Pops the pair SetSwitchFlowIndex pushed during this call, which puts the targets
                // back as they were. The next successful Next records the jump again.
                _mPageSwitchGoTo = _mLastSwitchGoTo[_mLastSwitchGoTo.Count - 1].Key;
                _mPageSwitchThenGoTo = _mLastSwitchGoTo[_mLastSwitchGoTo.Count - 1].Value;
                _mLastSwitchGoTo.RemoveAt(_mLastSwitchGoTo.Count - 1);
            }

            // Cleared so the next validation pass can record a jump again.
            _mLockPageSwitch = false;
            // The order matters to callers: index 0 is the missing-answer list and index 1 the
            // pattern-failure list.
            return new List<string> {returnPageText, returnMatrixPageText};
        }

        /// <summary>
        /// A null pattern counts as satisfied. Callers also skip empty patterns before calling.
        /// </summary>
        private bool IsRegularExpressionCorrect(string text, string regularExpression)
        {
            if (regularExpression == null)
            {
                return true;
            }

            // Null text is checked as "". Matching is unanchored: pattern \d+ accepts "ab12"
            // because a digit run occurs somewhere in it.
            return System.Text.RegularExpressions.Regex.IsMatch(text ?? "", regularExpression);
        }

        /// <summary>
        /// Moves every question view of the displayed page into a new detached LinearLayout stored
        /// in the current page's slot, leaving the visible container empty. The views are moved,
        /// not copied, so their checked states and typed text go with them.
        /// </summary>
        private void AddQuestionsLinearLayoutToPagesLinearLayoutsList()
        {
            #region AddQuestionsLinearLayoutToPagesLinearLayoutsList

            /* 
              * Reason: to save the answer if user goes to the back page
              */

            var copyLinearLayout = new LinearLayout(this);

            // The children are collected first because an Android view that still has a parent
            // cannot be added to another one. Removing children inside the loop would also shift
            // the indices being read.
            var questions = new List<View>();

            for (var i = 0; i < _mQuestionsLinearLayout.ChildCount; i++)
            {
                questions.Add(_mQuestionsLinearLayout.GetChildAt(i));
            }

            // Detaching every child here is what allows AddView below to accept them.
            _mQuestionsLinearLayout.RemoveAllViews();

            for (var i = 0; i < questions.Count; i++)
            {
                copyLinearLayout.AddView(questions[i]);
            }

            // Overwrites whatever was stored for this page before, such as views from an earlier
            // visit.
            _mPagesLinearLayouts[_mCurrentPageIndex] = copyLinearLayout;

            #endregion
        }

        /// <summary>
        /// When a horizontal slider's value box loses focus, the typed number is applied to the
        /// SeekBar. An in-range number sets the position; anything else resets both the box and the
        /// slider to the minimum.
        /// </summary>
        private void HorizontalSliderValueLabelFocusChange(object sender, View.FocusChangeEventArgs e)
        {
            if (e.HasFocus)
            {
                return;
            }

            if (sender is not EditText editText)
            {
                return;
            }

            if (editText.Parent is not LinearLayout parentLinearLayoutFirst)
            {
                return;
            }

            // Only the first LinearLayout sibling is used, and it must hold the SeekBar as child
            // 0; every path through the loop body ends with break or return.
            for (var i = 0; i < parentLinearLayoutFirst.ChildCount; i++)
            {
                if (parentLinearLayoutFirst.GetChildAt(i).GetType() != typeof(LinearLayout))
                {
                    continue;
                }

                if (parentLinearLayoutFirst.GetChildAt(i) is not LinearLayout parentLinearLayoutSecond)
                {
                    break;
                }

                if (parentLinearLayoutSecond.GetChildAt(0) is not SeekBar slider)
                {
                    break;
                }

                // Range from the encoded Ids. Normal: min is the SeekBar Id and max is Max * step
                // + min. Reversed: max is the SeekBar Id and min is max - Max * step. Example: Id
                // 0, Max 10, step 5 gives 0..50.
                int min, max;
                if (slider.Tag.Equals(bool.TrueString))
                {
                    max = slider.Id;
                    min = max - slider.Max * parentLinearLayoutSecond.Id;
                }
                else
                {
                    min = slider.Id;
                    max = slider.Max * parentLinearLayoutSecond.Id + min;
                }

                // Text that does not parse, such as an empty box, is handled like an out-of-range
                // value.
                if (int.TryParse(editText.Text, out var sliderLabelProgress))
                {
                    if (sliderLabelProgress >= min && sliderLabelProgress <= max)
                    {
                        // With range 0..50 and step 5, typing 23 gives position (23 - 0) / 5 = 4,
                        // because integer division truncates.
                        slider.Progress = CalculateSeekBarFakeProgress(slider.Id, sliderLabelProgress,
                            parentLinearLayoutSecond.Id, slider.Tag.Equals(bool.TrueString));
                    }
                    else
                    {
                        editText.Text = min.ToString();
                        slider.Progress = CalculateSeekBarFakeProgress(slider.Id, min, parentLinearLayoutSecond.Id,
                            slider.Tag.Equals(bool.TrueString));
                    }
                }
                else
                {
                    // Example: typing 70 into a 0..50 box, or leaving it empty, resets the text to
                    // "0" and the position to 0.
                    editText.Text = min.ToString();
                    slider.Progress = CalculateSeekBarFakeProgress(slider.Id, min, parentLinearLayoutSecond.Id,
                        slider.Tag.Equals(bool.TrueString));
                }

                break;
            }
        }

        /// <summary>
        /// Pressing Done on the soft keyboard clears the box's focus, which fires the focus-change
        /// handlers above to apply the value, and then hides the keyboard.
        /// </summary>
        private void ValueLabelEditorAction(object sender, TextView.EditorActionEventArgs e)
        {
            if (sender is EditText textBox && e.ActionId == ImeAction.Done)
            {
                textBox.ClearFocus();
                HideKeyboard();
            }
        }

        /// <summary>
        /// Same clamping as the horizontal handler, for the vertical layout. The value box's
        /// grandparent holds the step layout as child 0, and the SeekBar is child 0 when it stands
        /// alone, otherwise child 1.
        /// </summary>
        private void VerticalSliderValueLabelFocusChange(object sender, View.FocusChangeEventArgs e)
        {
            if (e.HasFocus)
            {
                return;
            }

            if (sender is not EditText editText)
            {
                return;
            }

            // The box sits one level deeper than in the horizontal layout, hence Parent.Parent.
            if (editText.Parent.Parent is not LinearLayout parentLinearLayoutFirst)
            {
                return;
            }

            if (parentLinearLayoutFirst.GetChildAt(0) is not LinearLayout parentLinearLayoutSecond)
            {
                return;
            }

            SeekBar slider;
            // Two children mean another view precedes the SeekBar, the same rule
            // SaveCurrentPageAnswers uses for this layout.
            if (parentLinearLayoutSecond.ChildCount == 1)
            {
                slider = parentLinearLayoutSecond.GetChildAt(0) as SeekBar;
            }
            else
            {
                slider = parentLinearLayoutSecond.GetChildAt(1) as SeekBar;
            }

            if (slider == null)
            {
                return;
            }

            // Same Id encoding as above: the SeekBar Id is the minimum, or the maximum when Tag is
            // "True", and the step layout Id is the step.
            int min, max;
            if (slider.Tag.Equals(bool.TrueString))
            {
                max = slider.Id;
                min = max - slider.Max * parentLinearLayoutSecond.Id;
            }
            else
            {
                min = slider.Id;
                max = slider.Max * parentLinearLayoutSecond.Id + min;
            }

            if (int.TryParse(editText.Text, out var sliderLabelProgress))
            {
                if (sliderLabelProgress >= min && sliderLabelProgress <= max)
                {
                    slider.Progress = CalculateSeekBarFakeProgress(slider.Id, sliderLabelProgress,
                        parentLinearLayoutSecond.Id, slider.Tag.Equals(bool.TrueString));
                }
                else
                {
                    editText.Text = min.ToString();
                    slider.Progress = CalculateSeekBarFakeProgress(slider.Id, min, parentLinearLayoutSecond.Id,
                        slider.Tag.Equals(bool.TrueString));
                }
            }
            else
            {
                editText.Text = min.ToString();
                slider.Progress = CalculateSeekBarFakeProgress(slider.Id, min, parentLinearLayoutSecond.Id,
                    slider.Tag.Equals(bool.TrueString));
            }
        }

        /// <summary>
        /// Inverse of CalculateSeekBarProgress: turns a shown value into a SeekBar position.
        /// Example: start 10, step 5, value 27 gives (27 - 10) / 5 = 3 with truncation, which shows
        /// back as 25. step must not be 0.
        /// </summary>
        private int CalculateSeekBarFakeProgress(int minMax, int value, int step, bool isReversed)
        {
            // Reversed scales count down from minMax: with minMax 100 and step 5, value 85 gives
            // position 3.
            return isReversed ? (minMax - value) / step : (value - minMax) / step;
        }

        /// <summary>
        /// Turns a SeekBar position into the shown value. Normal: start 10, step 5, position 3
        /// gives 25. Reversed: 100 - 3 * 5 = 85.
        /// </summary>
        private int CalculateSeekBarProgress(int minMax, int value, int step, bool isReversed)
        {
            return isReversed ? minMax - value * step : minMax + value * step;
        }

        // To solve the android:orientation="portrait" in that case when device rotates from portrait to horizontal
        public override void OnConfigurationChanged(Configuration newConfig)
        {
            // The Activity attribute handles Orientation and ScreenSize changes, so rotation
            // arrives here instead of recreating the activity. Only the WebView width of Comment
            // questions is recomputed.
            for (var i = 0; i < _mQuestionsLinearLayout.ChildCount; i++)
            {
                if (_mQuestionsLinearLayout.GetChildAt(i).GetType() != typeof(HorizontalScrollView))
                {
                    continue;
                }

                if (_mQuestionsLinearLayout.GetChildAt(i) is not HorizontalScrollView horizontalScrollView)
                {
                    continue;
                }

                if (horizontalScrollView.ChildCount <= 0)
                {
                    continue;
                }

                LinearLayout questionParentLinearLayout = null;
                // The same traversal as in SaveCurrentPageAnswers: scroll view, then wrapper, then
                // the first child not tagged IgnoreTag.
                if (horizontalScrollView.GetChildAt(0) is LinearLayout questionOptionalNumberParentLinearLayout &&
                    questionOptionalNumberParentLinearLayout.ChildCount > 0)
                {
                    for (var j = 0; j < questionOptionalNumberParentLinearLayout.ChildCount; j++)
                    {
                        if (!questionOptionalNumberParentLinearLayout.GetChildAt(j).Tag.Equals(IgnoreTag))
                        {
                            questionParentLinearLayout = questionOptionalNumberParentLinearLayout.GetChildAt(j) as LinearLayout;
                            break;
                        }
                    }
                }

                if (questionParentLinearLayout == null || questionParentLinearLayout.ChildCount <= 0 ||
                    questionParentLinearLayout.Tag.Equals(null))
                {
                    continue;
                }

                if ((QuestionTags) (int) questionParentLinearLayout.Tag != QuestionTags.Comment)
                {
                    continue;
                }

                if (questionParentLinearLayout.GetChildAt(0) is not WebView
                    commentWebView)
                {
                    continue;
                }


                if (commentWebView.LayoutParameters is not LinearLayout.LayoutParams
                    commentWebViewLayoutParams)
                {
                    continue;
                }

                // GetEditTextWidth is in dp. Example: 1080 pixels at density 2.625 gives 411, so
                // the width becomes 2 * 411 - 80 = 742. Height follows the content.
                commentWebViewLayoutParams.Width = 2 * GetEditTextWidth() - 80;
                commentWebViewLayoutParams.Height = ViewGroup.LayoutParams.WrapContent;
            }

            // The base call comes after the layout changes.
            base.OnConfigurationChanged(newConfig);
        }

        /// <summary>
        /// Keeps exclusive cells alone in their row of a multi-choice matrix. Clicks that uncheck a
        /// box are left alone. An exclusive box (Tag true) clears the whole row; any other box
        /// clears the first checked exclusive box in its row.
        /// </summary>
        private void MultiMatrixClickEvent(object sender, EventArgs e)
        {
            if (sender is not CheckBox questionAlternative || !questionAlternative.Checked)
            {
                return;
            }

            if (questionAlternative.Parent is not TableRow tableRow)
            {
                return;
            }

            // Column 0 is the row label, so clearing starts at 1. This loop also unchecks the
            // clicked box, which the line at the end checks again.
            if (questionAlternative.Tag.Equals(true))
            {
                for (var i = 1; i < tableRow.ChildCount; i++)
                {
                    if (tableRow.GetChildAt(i) is CheckBox alternativeCheckBox)
                    {
                        alternativeCheckBox.Checked = false;
                    }
                }
            }
            else
            {
                // Only the first checked exclusive box is cleared; the exclusive rule keeps at
                // most one checked in a row.
                for (var i = 1; i < tableRow.ChildCount; i++)
                {
                    if (tableRow.GetChildAt(i) is not CheckBox alternativeCheckBox ||
                        !alternativeCheckBox.Checked || !alternativeCheckBox.Tag.Equals(true))
                    {
                        continue;
                    }

                    alternativeCheckBox.Checked = false;
                    break;
                }
            }

            // Restores the clicked box, which the exclusive loop above may have unchecked.
            questionAlternative.Checked = true;
        }

        /// <summary>
        /// Manages selection for single-choice matrix cells by hand, with the cell's Tag holding
        /// whether it was selected before this click. Clicking a selected cell clears it, so an
        /// answer can be withdrawn. Otherwise the row is cleared, and if the table's Tag is true
        /// the same column is cleared in every other row; the clicked cell is then selected.
        /// </summary>
        private void SingleMatrixClickEvent(object sender, EventArgs e)
        {
            if (sender is not RadioButton questionAlternative)
            {
                return;
            }

            // Checked cannot tell a repeat click apart, because a click on an unchecked
            // RadioButton has already checked it when the handler runs; Tag holds the earlier
            // state.
            if (questionAlternative.Tag.Equals(true))
            {
                questionAlternative.Tag = false;
                questionAlternative.Checked = false;
                return;
            }

            if (questionAlternative.Parent is TableRow matrixParentRow &&
                matrixParentRow.Parent is TableLayout matrixParentTable)
            {
                // The table Tag must hold a boxed bool; true makes each column usable by only one
                // row.
                var isExclusive = (bool)matrixParentTable.Tag;
                var exclusiveIndex = -1;

                // Column 0 is the row label; every other cell in the row is cleared.
                for (var i = 1; i < matrixParentRow.ChildCount; i++)
                {
                    if (matrixParentRow.GetChildAt(i) is not RadioButton alternative)
                    {
                        continue;
                    }

                    alternative.Tag = false;
                    alternative.Checked = false;
                    if (isExclusive && questionAlternative.Id == alternative.Id)
                    {
                        exclusiveIndex = i;
                    }
                }

                // Example: choosing column 2 in row 3 clears column 2 in rows 1 and 2. Row 0 is
                // skipped as the header, and every later child is cast to TableRow.
                if (isExclusive && exclusiveIndex != -1)
                {
                    for (var i = 1; i < matrixParentTable.ChildCount; i++)
                    {
                        if (((TableRow) matrixParentTable.GetChildAt(i)).GetChildAt(exclusiveIndex) is not RadioButton alternative)
                        {
                            continue;
                        }

                        alternative.Tag = false;
                        alternative.Checked = false;
                    }
                }
            }

            // Tag is set together with Checked so the next click on this cell deselects it.
            questionAlternative.Tag = true;
            questionAlternative.Checked = true;
        }

        /// <summary>
        /// A vertical slider moved. It computes the shown value and checks the question's CheckBox
        /// so SaveCurrentPageAnswers records the value. If the slider block or the CheckBox is
        /// tagged true, it updates the image and value box that follow.
        /// </summary>
        private void QuestionSliderProgressVerticalChanged(object sender, SeekBar.ProgressChangedEventArgs e)
        {
            if (sender is not SeekBar slider)
            {
                return;
            }

            // The step comes from the SeekBar's parent view Id, as in every other slider
            // calculation.
            var sliderLabelProgress = CalculateSeekBarProgress(slider.Id, slider.Progress,
                (slider.Parent as LinearLayout).Id, slider.Tag.Equals(bool.TrueString));

            // SeekBar, then step layout, then slider block, then question container: three levels
            // up. Child 0 of the container is the CheckBox.
            if (slider.Parent.Parent.Parent is not LinearLayout parentLinearLayoutFirst)
            {
                return;
            }

            if (parentLinearLayoutFirst.GetChildAt(0) is not CheckBox sliderCheckBox)
            {
                return;
            }

            // Moving the slider counts as answering, so the CheckBox is checked automatically.
            if (!sliderCheckBox.Checked)
            {
                sliderCheckBox.Checked = true;
            }

            // The image and value updates run only when the slider block (child 1) or the CheckBox
            // is tagged true.
            if (!parentLinearLayoutFirst.GetChildAt(1).Tag.Equals(true) &&
                !sliderCheckBox.Tag.Equals(true))
            {
                return;
            }

            if (parentLinearLayoutFirst.GetChildAt(1) is not LinearLayout parentLinearLayoutSecond)
            {
                return;
            }

            if (parentLinearLayoutSecond.GetChildAt(1) is not RelativeLayout sliderImageValueRelativeLayout)
            {
                return;
            }

            for (var i = 0; i < sliderImageValueRelativeLayout.ChildCount; i++)
            {
                if (sliderImageValueRelativeLayout.GetChildAt(i).GetType() == typeof(ImageView))
                {
                    if (sliderImageValueRelativeLayout.GetChildAt(i) is not ImageView sliderImageView)
                    {
                        continue;
                    }

                    try
                    {
                        // Image name is the images folder plus the container Id plus the value,
                        // with no separator. Container 12 at value 30 reads "1230.png".
                        var image = BitmapFactory.DecodeFile(PathsResources.CurrentSurveyImagesPath +
                                                             parentLinearLayoutFirst.Id.ToString() +
                                                             sliderLabelProgress + ".png");
                        if (image != null)
                        {
                            // The image is doubled, then each side is capped at 3379 pixels with
                            // the ratio kept. Example: 2000x1000 becomes 4000x2000, then 3379 wide
                            // and 2000 * 3379 / 4000 = 1689 high.
                            var newWidth = 2 * image.Width;
                            var newHeight = 2 * image.Height;
                            if (newWidth > 3379)
                            {
                                newHeight = newHeight * 3379 / newWidth;
                                newWidth = 3379;
                            }

                            if (newHeight > 3379)
                            {
                                newWidth = newWidth * 3379 / newHeight;
                                newHeight = 3379;
                            }

                            sliderImageView.SetImageBitmap(Bitmap.CreateScaledBitmap(image, newWidth, newHeight, true));
                        }

                        // The decoded original is released once the scaled copy is set; a missing
                        // file leaves the current image in place.
                        image?.Recycle();
                    }
                    catch
                    {
                        sliderImageView.SetImageResource(-1);
                    }
                }
                else if (sliderImageValueRelativeLayout.GetChildAt(i).GetType() == typeof(EditText) &&
                         sliderImageValueRelativeLayout.GetChildAt(i).Tag.Equals(true))
                {
                    if (sliderImageValueRelativeLayout.GetChildAt(i) is not EditText sliderValue)
                    {
                        continue;
                    }

                    // The value box must be an EditText tagged true. The loop stops there, so
                    // children after it are not visited.
                    sliderValue.Text = sliderLabelProgress.ToString();
                    break;
                }
            }
        }

        /// <summary>
        /// A horizontal slider moved. It checks the question's CheckBox, swaps in the image for the
        /// new value when the slider block is tagged true, and writes the value into the trailing
        /// value box.
        /// </summary>
        private void QuestionSliderProgressChanged(object sender, SeekBar.ProgressChangedEventArgs e)
        {
            if (sender is not SeekBar slider)
            {
                return;
            }

            var sliderLabelProgress = CalculateSeekBarProgress(slider.Id, slider.Progress,
                (slider.Parent as LinearLayout).Id, slider.Tag.Equals(bool.TrueString));

            // Two levels up is the slider block, which holds the CheckBox as child 0 and the value
            // box as its last child.
            if (slider.Parent.Parent is not LinearLayout parentLinearLayoutFirst)
            {
                return;
            }

            // Moving the slider counts as answering, as in the vertical handler.
            if (parentLinearLayoutFirst.GetChildAt(0) is CheckBox sliderCheckBox && !sliderCheckBox.Checked)
            {
                sliderCheckBox.Checked = true;
            }

            // The image lives in the question container beside the slider block, as child 0 or
            // child 1, and its file is named by the container Id plus the value.
            if (parentLinearLayoutFirst.Tag.Equals(true) && parentLinearLayoutFirst.Parent is LinearLayout parentLinearLayoutSecond)
            {
                ImageView sliderImageView;
                if (parentLinearLayoutSecond.GetChildAt(0).GetType() == typeof(ImageView))
                {
                    sliderImageView = parentLinearLayoutSecond.GetChildAt(0) as ImageView;
                }
                else
                {
                    sliderImageView = parentLinearLayoutSecond.GetChildAt(1) as ImageView;
                }

                if (sliderImageView != null)
                {
                    try
                    {
                        // Same name and scaling rule as the vertical handler: container 12 at
                        // value 30 loads "1230.png".
                        var image = BitmapFactory.DecodeFile(PathsResources.CurrentSurveyImagesPath +
                                                             parentLinearLayoutSecond.Id.ToString() +
                                                             sliderLabelProgress + ".png");
                        if (image != null)
                        {
                            var newWidth = 2 * image.Width;
                            var newHeight = 2 * image.Height;
                            if (newWidth > 3379)
                            {
                                newHeight = newHeight * 3379 / newWidth;
                                newWidth = 3379;
                            }

                            if (newHeight > 3379)
                            {
                                newWidth = newWidth * 3379 / newHeight;
                                newHeight = 3379;
                            }

                            sliderImageView.SetImageBitmap(Bitmap.CreateScaledBitmap(image, newWidth,
                                newHeight, true));
                        }

                        image?.Recycle();
                    }
                    catch
                    {
                        sliderImageView.SetImageResource(-1);
                    }
                }
            }

            // The value box is the slider block's last child and must be an EditText tagged true.
            if (parentLinearLayoutFirst.GetChildAt(parentLinearLayoutFirst.ChildCount - 1).GetType() == typeof(EditText) &&
                parentLinearLayoutFirst.GetChildAt(parentLinearLayoutFirst.ChildCount - 1).Tag.Equals(true) &&
                parentLinearLayoutFirst.GetChildAt(parentLinearLayoutFirst.ChildCount - 1) is EditText sliderValue)
            {
                // The box's view Id doubles as a flag. The first progress event only sets it to 1
                // and leaves the text alone; every later event writes the new value.
                if (sliderValue.Id == 1)
                {
                    sliderValue.Text = sliderLabelProgress.ToString();
                }
                else
                {
                    sliderValue.Id = 1;
                }
            }
        }

        /// <summary>
        /// Shows the dropdown's own free-text box only when the Spinner's Tag position is selected.
        /// A Tag of 0 means no alternative opens a text box, since position 0 is the placeholder.
        /// </summary>
        private void QuestionDropDownItemSelected(object sender, AdapterView.ItemSelectedEventArgs e)
        {
            // Spinners whose Tag is 0 never touch the box.
            if (sender is not Spinner dropDown || dropDown.Tag.Equals(0))
            {
                return;
            }

            if (dropDown.Parent is not LinearLayout parentLinearLayout)
            {
                return;
            }

            if (parentLinearLayout.GetChildAt(parentLinearLayout.ChildCount - 1) is not EditText dropDownFreeText)
            {
                return;
            }

            // Example: with Tag 4, choosing position 4 shows and focuses the box, and choosing 2
            // hides it.
            if (dropDown.Tag.Equals(dropDown.SelectedItemPosition))
            {
                dropDownFreeText.Visibility = ViewStates.Visible;
                dropDownFreeText.RequestFocus();
            }
            else
            {
                // Invisible keeps the box's space in the layout.
                dropDownFreeText.Visibility = ViewStates.Invisible;
            }
        }

        /// <summary>
        /// Handles clicks on a VAS option's image, label or RadioButton. Image and label clicks are
        /// redirected to the RadioButton, which is the last child of the same option layout. The
        /// RadioButton is then toggled, and selecting one clears all the others in the row.
        /// </summary>
        private void VasQuestionAlternativeClick(object sender, EventArgs e)
        {
            // The image and the label share the RadioButton's parent, so the redirect takes that
            // parent's last child.
            if (sender is ImageView alternativeImageView)
            {
                if (alternativeImageView.Parent is LinearLayout parentLinearLayout)
                {
                    sender = parentLinearLayout.GetChildAt(parentLinearLayout.ChildCount - 1);
                }
            }
            else
            {
                if (sender is TextView alternativeName)
                {
                    if (alternativeName.Parent is LinearLayout parentLinearLayout)
                    {
                        sender = parentLinearLayout.GetChildAt(parentLinearLayout.ChildCount - 1);
                    }
                }
            }

            if (sender is not RadioButton questionAlternative)
            {
                JalbeLiaLogFile.JalbeLiaLogFile.SaveToJalbeLiaLogFile("VasQuestionAlternativeClick RadioButton questionAlternative is null! survey activity");
                return;
            }

            if (questionAlternative.Parent is not LinearLayout alternativeLinearLayout)
            {
                return;
            }

            if (alternativeLinearLayout.Parent is not LinearLayout questionOptionLinearLayout)
            {
                return;
            }

            // Tag false means it was not selected before this click: every option in the row is
            // cleared, then this one is selected. Tag is used rather than Checked because a click
            // on a RadioButton has already checked it.
            if (questionAlternative.Tag.Equals(false))
            {
                for (var i = 0; i < questionOptionLinearLayout.ChildCount; i++)
                {
                    if (questionOptionLinearLayout.GetChildAt(i) is not LinearLayout
                        eachAlternativeLinearLayout)
                    {
                        continue;
                    }

                    if (eachAlternativeLinearLayout.GetChildAt(eachAlternativeLinearLayout
                            .ChildCount - 1) is not RadioButton alternative)
                    {
                        continue;
                    }

                    alternative.Tag = false;
                    alternative.Checked = false;
                }

                questionAlternative.Tag = true;
                questionAlternative.Checked = true;
            }
            else
            {
                // A second click on the selected option clears it, so the question can be left
                // unanswered again.
                questionAlternative.Tag = false;
                questionAlternative.Checked = false;
            }
        }

        /// <summary>
        /// Clicking an alternative's label acts like clicking its control. A RadioButton goes
        /// straight to the shared handler, which toggles it by its Tag. A CheckBox has its Checked
        /// flipped first, because the shared handler reads Checked as the new state.
        /// </summary>
        private void SingleMultiChoiceAlternativeNameClick(object sender, EventArgs e)
        {
            if (sender is TextView textView)
            {
                var singleMultiChoiceItems = textView.Parent as LinearLayout;
                if (singleMultiChoiceItems != null)
                {
                    if (singleMultiChoiceItems.GetChildAt(0) is RadioButton singleChoiceQuestionAlternative)
                    {
                        SingleMultiChoiceQuestionAlternativeClick(singleChoiceQuestionAlternative, null);
                    }
                    else if (singleMultiChoiceItems.GetChildAt(0) is CheckBox
                                 multiChoiceQuestionAlternative)
                    {
                        // A real CheckBox click flips Checked before the handler runs, so the flip
                        // here imitates that for label clicks.
                        multiChoiceQuestionAlternative.Checked = !multiChoiceQuestionAlternative.Checked;
                        SingleMultiChoiceQuestionAlternativeClick(null, multiChoiceQuestionAlternative);
                    }
                }
            }
        }

        /// <summary>
        /// Click adapter for both control types. The casts select the typed overload below; a
        /// sender that is not a RadioButton must be a CheckBox, or the cast throws.
        /// </summary>
        private void SingleMultiChoiceQuestionAlternativeClick(object sender, EventArgs e)
        {
            // Passing null as the second argument still resolves to the typed overload, because
            // RadioButton matches more closely than object.
            if (sender is RadioButton)
            {
                SingleMultiChoiceQuestionAlternativeClick((RadioButton) sender, null);
            }
            else
            {
                SingleMultiChoiceQuestionAlternativeClick(null, (CheckBox) sender);
            }
        }

        // To handle single choice and multi choice view
        private void SingleMultiChoiceQuestionAlternativeClick(RadioButton radioButton, CheckBox checkBox)
        {
            // Single choice, toggled by Tag. The clicked control's row is a LinearLayout inside
            // the vertical list of rows. Rows tagged true are highlighted when selected. A
            // horizontal row whose last child is an EditText holds the alternative's free-text
            // box, which is enabled only while the alternative is selected.
            if (radioButton != null)
            {
                var questionSingleChoiceAlternative = radioButton;
                if (questionSingleChoiceAlternative.Parent is LinearLayout alternativeLinearLayointHorizontal)
                {
                    if (alternativeLinearLayointHorizontal.Parent is LinearLayout alternativeLinearLayoutVertical)
                    {
                        // Not selected before: every row in the list is cleared, losing highlight
                        // and free-text access, and then this row is selected, highlighted, and
                        // its text box enabled and focused.
                        if (questionSingleChoiceAlternative.Tag.Equals(false))
                        {
                            for (var i = 0; i < alternativeLinearLayoutVertical.ChildCount; i++)
                            {
                                if (alternativeLinearLayoutVertical.GetChildAt(i) is LinearLayout
                                    parentAlternativeLinearLayoutHorizontal)
                                {
                                    if (parentAlternativeLinearLayoutHorizontal.GetChildAt(0) is RadioButton alternative)
                                    {
                                        alternative.Tag = false;
                                        alternative.Checked = false;
                                        if (parentAlternativeLinearLayoutHorizontal.Tag.Equals(true))
                                        {
                                            parentAlternativeLinearLayoutHorizontal.Background = null;
                                        }
                                    }

                                    if (parentAlternativeLinearLayoutHorizontal.Orientation ==
                                        Orientation.Horizontal &&
                                        parentAlternativeLinearLayoutHorizontal.ChildCount > 1)
                                    {
                                        if (parentAlternativeLinearLayoutHorizontal.GetChildAt(
                                                parentAlternativeLinearLayoutHorizontal.ChildCount -
                                                1) is EditText freeText)
                                        {
                                            freeText.Enabled = false;
                                            // After a text box is disabled the list itself is made
                                            // focusable, including in touch mode.
                                            alternativeLinearLayoutVertical.Focusable = true;
                                            alternativeLinearLayoutVertical.FocusableInTouchMode = true;
                                        }
                                    }
                                }
                            }

                            // Tag follows Checked so the next click on this button deselects it.
                            questionSingleChoiceAlternative.Tag = true;
                            questionSingleChoiceAlternative.Checked = true;
                            if (alternativeLinearLayointHorizontal.Tag.Equals(true))
                            {
                                alternativeLinearLayointHorizontal.Background = ContextCompat.GetDrawable(this, Resource.Drawable.JalbeLiaDarkSkyBlue);
                            }

                            if (alternativeLinearLayointHorizontal.Orientation == Orientation.Horizontal &&
                                alternativeLinearLayointHorizontal.ChildCount > 1)
                            {
                                if (alternativeLinearLayointHorizontal.GetChildAt(
                                        alternativeLinearLayointHorizontal.ChildCount - 1) is EditText freeText)
                                {
                                    freeText.Enabled = true;
                                    freeText.RequestFocus();
                                }
                            }
                        }
                        else
                        {
                            // Already selected: a second click clears the answer, removes the
                            // highlight and disables the text box.
                            questionSingleChoiceAlternative.Tag = false;
                            questionSingleChoiceAlternative.Checked = false;
                            if (alternativeLinearLayointHorizontal.Tag.Equals(true))
                            {
                                alternativeLinearLayointHorizontal.Background = null;
                            }

                            if (alternativeLinearLayointHorizontal.Orientation == Orientation.Horizontal &&
                                alternativeLinearLayointHorizontal.ChildCount > 1)
                            {
                                if (alternativeLinearLayointHorizontal.GetChildAt(
                                        alternativeLinearLayointHorizontal.ChildCount - 1) is EditText freeText)
                                {
                                    freeText.Enabled = false;
                                    alternativeLinearLayoutVertical.Focusable = true;
                                    alternativeLinearLayoutVertical.FocusableInTouchMode = true;
                                }
                            }
                        }
                    }
                }
            }
            else
            {
                // Multi choice. Checked already holds the new state when this runs.
                if (checkBox != null)
                {
                    var questionMultiChoiceAlternative = checkBox;
                    if (questionMultiChoiceAlternative.Parent is LinearLayout alternativeLinearLayointHorizontal)
                    {
                        if (alternativeLinearLayointHorizontal.Parent is LinearLayout alternativeLinearLayoutVertical
                        )
                        {
                            // Checked on: the box's Tag marks an exclusive alternative. An
                            // exclusive box clears every other box in the list, while a normal box
                            // clears any exclusive ones.
                            if (questionMultiChoiceAlternative.Checked)
                            {
                                // The loop unchecks every box, this one included, which the
                                // assignment below checks again.
                                if (questionMultiChoiceAlternative.Tag.Equals(true))
                                {
                                    for (var i = 0; i < alternativeLinearLayoutVertical.ChildCount; i++)
                                    {
                                        if (alternativeLinearLayoutVertical.GetChildAt(i) is
                                            LinearLayout parentAlternativeLinearLayoutHorizontal)
                                        {
                                            if (parentAlternativeLinearLayoutHorizontal.GetChildAt(0) is
                                                CheckBox alternative)
                                            {
                                                alternative.Checked = false;
                                                if (parentAlternativeLinearLayoutHorizontal.Tag.Equals(true))
                                                {
                                                    parentAlternativeLinearLayoutHorizontal.Background = null;
                                                }
                                            }

                                            if (parentAlternativeLinearLayoutHorizontal.Orientation ==
                                                Orientation.Horizontal &&
                                                parentAlternativeLinearLayoutHorizontal.ChildCount > 1)
                                            {
                                                if (parentAlternativeLinearLayoutHorizontal.GetChildAt(
                                                        parentAlternativeLinearLayoutHorizontal.ChildCount -
                                                        1) is EditText freeText)
                                                {
                                                    freeText.Enabled = false;
                                                    alternativeLinearLayoutVertical.Focusable = true;
                                                    alternativeLinearLayoutVertical.FocusableInTouchMode = true;
                                                }
                                            }
                                        }
                                    }

                                    // Restores the exclusive box after the clearing loop and
                                    // highlights its row if that row is tagged true.
                                    questionMultiChoiceAlternative.Checked = true;
                                    if (alternativeLinearLayointHorizontal.Tag.Equals(true))
                                    {
                                        alternativeLinearLayointHorizontal.Background = ContextCompat.GetDrawable(this, Resource.Drawable.JalbeLiaDarkSkyBlue);
                                    }
                                }
                                else
                                {
                                    // Only boxes tagged exclusive are cleared, together with their
                                    // highlight and text boxes; other picks stay.
                                    for (var i = 0; i < alternativeLinearLayoutVertical.ChildCount; i++)
                                    {
                                        if (alternativeLinearLayoutVertical.GetChildAt(i) is
                                            LinearLayout parentAlternativeLinearLayoutHorizontal)
                                        {
                                            if (parentAlternativeLinearLayoutHorizontal.GetChildAt(0) is
                                                    CheckBox alternative &&
                                                alternative.Tag.Equals(true))
                                            {
                                                alternative.Checked = false;
                                                if (parentAlternativeLinearLayoutHorizontal.Tag.Equals(true))
                                                {
                                                    parentAlternativeLinearLayoutHorizontal.Background = null;
                                                }

                                                if (parentAlternativeLinearLayoutHorizontal.Orientation ==
                                                    Orientation.Horizontal &&
                                                    parentAlternativeLinearLayoutHorizontal.ChildCount > 1)
                                                {
                                                    if (parentAlternativeLinearLayoutHorizontal.GetChildAt(
                                                            parentAlternativeLinearLayoutHorizontal.ChildCount -
                                                            1) is EditText freeText)
                                                    {
                                                        freeText.Enabled = false;
                                                        alternativeLinearLayoutVertical.Focusable = true;
                                                        alternativeLinearLayoutVertical.FocusableInTouchMode =
                                                            true;
                                                    }
                                                }
                                            }
                                        }
                                    }

                                    if (alternativeLinearLayointHorizontal.Tag.Equals(true))
                                    {
                                        alternativeLinearLayointHorizontal.Background = ContextCompat.GetDrawable(this, Resource.Drawable.JalbeLiaDarkSkyBlue);
                                    }
                                }

                                // In both cases the selected row's text box is enabled and focused
                                // last, so focus lands on the box just opened.
                                if (alternativeLinearLayointHorizontal.Orientation == Orientation.Horizontal &&
                                    alternativeLinearLayointHorizontal.ChildCount > 1)
                                {
                                    if (alternativeLinearLayointHorizontal.GetChildAt(
                                            alternativeLinearLayointHorizontal.ChildCount - 1) is EditText freeText)
                                    {
                                        freeText.Enabled = true;
                                        freeText.RequestFocus();
                                    }
                                }
                            }
                            else
                            {
                                // Checked off: the highlight is removed and the row's text box is
                                // disabled, but its text is kept.
                                if (alternativeLinearLayointHorizontal.Tag.Equals(true))
                                {
                                    alternativeLinearLayointHorizontal.Background = null;
                                }

                                if (alternativeLinearLayointHorizontal.Orientation == Orientation.Horizontal &&
                                    alternativeLinearLayointHorizontal.ChildCount > 1)
                                {
                                    if (alternativeLinearLayointHorizontal.GetChildAt(
                                            alternativeLinearLayointHorizontal.ChildCount - 1) is EditText freeText)
                                    {
                                        freeText.Enabled = false;
                                        alternativeLinearLayoutVertical.Focusable = true;
                                        alternativeLinearLayoutVertical.FocusableInTouchMode = true;
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Records a jump when the alternative is selected. Sortorder targets become page indices,
        /// searching from the current page onward, so a target before the current page is not found
        /// and becomes -1 (no jump). 999 is passed through unchanged as the send marker. On a
        /// match, the old pair is pushed onto _mLastSwitchGoTo and the lock is set.
        /// </summary>
        private void SetSwitchFlowIndex(int id, int pageSwitchGoTo, int pageSwitchThenGoTo, bool isSingleChoice,
            int alternativeIndex)
        {
            // Example: Sortorders [10, 20, 30, 40] with current index 1: GoTo 40 becomes index 3,
            // and GoTo 10 becomes -1.
            if (pageSwitchGoTo != 999)
            {
                pageSwitchGoTo = _mDbSurvey.Pages.FindIndex(_mCurrentPageIndex,
                    p => p.Sortorder == pageSwitchGoTo);
            }

            if (pageSwitchThenGoTo != 999)
            {
                pageSwitchThenGoTo = _mDbSurvey.Pages.FindIndex(_mCurrentPageIndex,
                    p => p.Sortorder == pageSwitchThenGoTo);
            }

            // Single choice finds the RadioButton by the alternative id; dropdown finds the
            // question's LinearLayout and takes its first child as the Spinner.
            if (isSingleChoice)
            {
                try
                {
                    var questionAlternative = FindViewById<RadioButton>(id);

                    if (questionAlternative != null && questionAlternative.Checked)
                    {
                        // The previous pair is pushed before it is overwritten;
                        // PreviousButtonClick and a failed validation pop it back.
                        _mLastSwitchGoTo.Add(new KeyValuePair<int, int>(_mPageSwitchGoTo, _mPageSwitchThenGoTo));
                        _mPageSwitchGoTo = pageSwitchGoTo;
                        _mPageSwitchThenGoTo = pageSwitchThenGoTo;
                        _mLockPageSwitch = true;
                    }
                }
                catch
                {
                    JalbeLiaLogFile.JalbeLiaLogFile.SaveToJalbeLiaLogFile("Could not find radio button SetSwitchFlowIndex via its ID! survey activity");
                }
            }
            else
            {
                try
                {
                    // Position alternativeIndex + 1, because position 0 is the Spinner's
                    // placeholder.
                    var dropDownQuestionAlternative = FindViewById<LinearLayout>(id)?.GetChildAt(0) as Spinner;
                    if (dropDownQuestionAlternative != null &&
                        dropDownQuestionAlternative.SelectedItemPosition == alternativeIndex + 1)
                    {
                        _mLastSwitchGoTo.Add(new KeyValuePair<int, int>(_mPageSwitchGoTo, _mPageSwitchThenGoTo));
                        _mPageSwitchGoTo = pageSwitchGoTo;
                        _mPageSwitchThenGoTo = pageSwitchThenGoTo;
                        _mLockPageSwitch = true;
                    }
                }
                catch
                {
                    JalbeLiaLogFile.JalbeLiaLogFile.SaveToJalbeLiaLogFile("Could not find spinner SetSwitchFlowIndex via its ID! survey activity");
                }
            }
        }

        /// <summary>
        /// Screen width in dp: pixels divided by density, truncated. Example: 1080 / 2.625 gives
        /// 411.
        /// </summary>
        private int GetEditTextWidth()
        {
            return (int) (Resources.DisplayMetrics.WidthPixels / Resources.DisplayMetrics.Density);
        }

        /// <summary>
        /// Touch listener for sliders inside a horizontally scrolling question. While the finger is
        /// down or moving it tells the enclosing HorizontalScrollView not to intercept touches, so
        /// horizontal drags move the slider instead of scrolling the question.
        /// </summary>
        private class SeekBarOnTouchListener : Java.Lang.Object, View.IOnTouchListener
            {
                /// <summary>
                /// Five levels up: step layout, slider block, question container, wrapper,
                /// HorizontalScrollView. Only the last cast is null-checked, so every level in
                /// between must exist.
                /// </summary>
                public bool OnTouch(View v, MotionEvent e)
                {
                    if (v != null)
                        if (e.Action == MotionEventActions.Down || e.Action == MotionEventActions.Move)
                        {
                            ((v.Parent.Parent.Parent.Parent.Parent as HorizontalScrollView))?.RequestDisallowInterceptTouchEvent(true);
                        }

                    // Returning false lets the SeekBar process the same event normally.
                    return false;
                }
            }

        /// <summary>
        /// Any touch or key press resets the idle count, which keeps the warning and restart in
        /// OnTimedEvent from firing while the user is active.
        /// </summary>
        public override void OnUserInteraction()
        {
            base.OnUserInteraction();
            _mLastUserInteractionTime = 0;
        }

        /// <summary>
        /// Runs every 30 seconds. From 270 idle seconds (the ninth tick) it shows the warning
        /// dialog. At 300 (the tenth tick) it stops the timer, closes the dialogs and restarts the
        /// survey, dropping any answers not yet sent.
        /// </summary>
        private void OnTimedEvent(object sender, ElapsedEventArgs e)
        {
            // Elapsed runs on a thread-pool thread while the UI thread resets the same field, so
            // the addition is done with Interlocked.
            Interlocked.Add(ref _mLastUserInteractionTime, 30);
            if (_mLastUserInteractionTime < 270)
            {
                return;
            }

            // Show must run on the UI thread; the IsShowing test keeps repeat ticks from queuing
            // more Show calls.
            if (!_mIdleAlertDialog.IsShowing)
            {
                RunOnUiThread(() => { _mIdleAlertDialog.Show(); });
            }

            // Between 270 and 299 seconds only the warning is shown, and its button resets the
            // count to 0.
            if (_mLastUserInteractionTime < 300)
            {
                return;
            }

            _mTimer.Stop();
            _mIdleAlertDialog.Dismiss();

            if (_mQuestionIsRquiredAlertDialog.IsShowing)
            {
                _mQuestionIsRquiredAlertDialog.Dismiss();
            }

            // FinishAffinity closes this activity and those below it in the task. The new
            // SurveyActivity reads the same survey and publication selection in OnCreate, so the
            // same survey starts over.
            FinishAffinity();
            StartActivity(typeof(SurveyActivity));
        }

        /// <summary>
        /// Builds both dialogs once. The idle warning cannot be cancelled and has a single button
        /// that resets the idle count. The required-question dialog gets its message per use in
        /// NextSendButtonClick, and its OK button also resets the count.
        /// </summary>
        private void InitAlertDialogs()
        {
            var idleAlertDialogBuilder = new AlertDialog.Builder(this);

            idleAlertDialogBuilder.SetTitle(JalbeLiaResources.GetStringResource("idleAlertDialogTitle"));
            idleAlertDialogBuilder.SetMessage(JalbeLiaResources.GetStringResource("idleAlertDialogMessage"));

            // The button resets the count to 0, so OnTimedEvent starts again from zero and the
            // restart at 300 seconds is postponed.
            idleAlertDialogBuilder.SetPositiveButton(JalbeLiaResources.GetStringResource("idleAlertDialogCancelRestart"),
                (senderAlert, args) =>
                {
                    // User dismissed the idle warning, restart the idle countdown
                    _mLastUserInteractionTime = 0;
                });

            idleAlertDialogBuilder.SetCancelable(false);
            _mIdleAlertDialog = idleAlertDialogBuilder.Create();

            var questionIsRquiredAlertDialogBuilder = new AlertDialog.Builder(this);

            // This dialog reuses the idle dialog's title resource; its message is set just before
            // each Show.
            questionIsRquiredAlertDialogBuilder.SetTitle(JalbeLiaResources.GetStringResource("idleAlertDialogTitle"));

            questionIsRquiredAlertDialogBuilder.SetNegativeButton("OK", (senderAlert, args) =>
            {
                // User dismissed the required question message, restart the idle countdown
                _mLastUserInteractionTime = 0;
            });

            _mQuestionIsRquiredAlertDialog = questionIsRquiredAlertDialogBuilder.Create();
        }

        /// <summary>
        /// Sets the navigation buttons for the current page. Previous is hidden on page 0, and the
        /// forward button reads "send" on the last page, which for a one-page survey is page 0.
        /// </summary>
        private void InitPreviousNextSendButton()
        {
            if (_mCurrentPageIndex == 0)
            {
                _mPreviousButton.Visibility = ViewStates.Invisible;
                _mNextSendButton.Text = JalbeLiaResources.GetStringResource(_mDbSurvey.Pages.Count == 1
                    ? "sendButtonText"
                    : "nextButtonText");
            }
            else
            {
                // Visibility is restored on any later page, so returning to page 0 and moving on
                // again shows the button.
                if (_mPreviousButton.Visibility == ViewStates.Invisible)
                    _mPreviousButton.Visibility = ViewStates.Visible;

                _mNextSendButton.Text = JalbeLiaResources.GetStringResource(
                    _mCurrentPageIndex == _mDbSurvey.Pages.Count - 1 ? "sendButtonText" : "nextButtonText");
            }
        }

        /// <summary>
        /// Coming back to the foreground counts as activity, so the idle count starts again from 0.
        /// </summary>
        protected override void OnResume()
        {
            base.OnResume();

            _mLastUserInteractionTime = 0;

            HideNavigationBar();
        }

        /// <summary>
        /// The menu item opens the PIN dialog; the base call still runs for every item.
        /// </summary>
        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            if (item.ItemId == Resource.Id.action_about_back_toSurvey)
            {
                OpenConfirmPinCode();
            }

            return base.OnOptionsItemSelected(item);
        }

        /// <summary>
        /// Opens ConfirmPinCode with this activity's timer and the activity itself, and resets the
        /// idle count so the dialog is not cut short by an idle restart already under way.
        /// </summary>
        private void OpenConfirmPinCode()
        {
            var confirmPinCodeDialog = new ConfirmPinCode(this._mTimer, this);
            confirmPinCodeDialog.Show(SupportFragmentManager, confirmPinCodeDialog.Tag);

            _mLastUserInteractionTime = 0;
        }

        /// <summary>
        /// The up arrow opens the PIN dialog; returning true marks it handled, so no default up
        /// navigation happens.
        /// </summary>
        public override bool OnSupportNavigateUp()
        {
            OpenConfirmPinCode();
            return true;
        }

        /// <summary>
        /// The body does not call the base method, so the back key does nothing; leaving goes
        /// through the up arrow or menu, both of which ask for the PIN.
        /// </summary>
        public override void OnBackPressed()
        {
        }

        /// <summary>
        /// Hides the soft keyboard for the focused view's window; exceptions are logged rather than
        /// thrown.
        /// </summary>
        private void HideKeyboard()
        {
            try
            {
                if (this.GetSystemService(InputMethodService) is InputMethodManager inputManager)
                {
                    var currentFocus = this.CurrentFocus;
                    // With nothing focused there is no window token to use, so nothing is done.
                    if (currentFocus != null)
                        inputManager.HideSoftInputFromWindow(currentFocus.WindowToken, HideSoftInputFlags.None);
                }
            }
            catch (Exception e)
            {
                JalbeLiaLogFile.JalbeLiaLogFile.SaveToJalbeLiaLogFile("Error while hiding the keyboard survey activity - HideKeyboard error = " + e.Message);
            }
        }

        /// <summary>
        /// A SeekBar drawn on its side. Measuring and sizing pass swapped width and height to the
        /// base class, drawing rotates the canvas by 90 degrees, and touches map the Y position to
        /// progress. Every value change re-runs the swapped size callback with the current size.
        /// </summary>
        private class VerticalSeekBar : SeekBar
        {
            /// <summary>
            /// Kept here because the Min getter and setter are overridden, so the base class's own
            /// minimum is not used.
            /// </summary>
            private int _min;

            public VerticalSeekBar(Context context) : base(context)
            {
            }

            /// <summary>
            /// Raising Min above the current progress moves progress up first, so progress never
            /// sits below the minimum.
            /// </summary>
            public override int Min
            {
                get => _min;
                set
                {
                    // Example: with progress 3, setting Min to 5 first sets progress to 5.
                    if (value > Progress)
                    {
                        Progress = value;
                    }

                    _min = value;
                    OnSizeChanged(Width, Height, 0, 0);
                }
            }

            /// <summary>
            /// After the base sets the value, the size callback runs again with the current size.
            /// </summary>
            public override void SetProgress(int progress, bool animate)
            {
                base.SetProgress(progress, animate);
                OnSizeChanged(Width, Height, 0, 0);
            }

            /// <summary>
            /// The getter never reports less than Min, and the setter clamps to [Min, Max].
            /// </summary>
            public override int Progress
            {
                // If the base progress is at or below Min, Min is reported.
                get => base.Progress > Min ? base.Progress : Min;
                set
                {
                    // Example: with Min 2 and Max 10, setting 0 stores 2 and setting 15 stores 10.
                    if (value <= Min)
                    {
                        base.Progress = Min;
                    }
                    else if (value >= Max)
                    {
                        base.Progress = Max;
                    }
                    else
                    {
                        base.Progress = value;
                    }

                    OnSizeChanged(Width, Height, 0, 0);
                }
            }

            /// <summary>
            /// Rotating 90 degrees about the origin turns the content so it would land outside the
            /// view; the translate by -Width in the rotated frame brings it back. Only OnDraw is
            /// called, not base.Draw.
            /// </summary>
            public override void Draw(Canvas canvas)
            {
                // Rotate then Translate: the order matters, because the translation is applied in
                // the rotated coordinates.
                canvas.Rotate(90f);
                canvas.Translate(0f, -Width);
                OnDraw(canvas);
            }

            /// <summary>
            /// The height spec is passed as the width and the width spec as the height, and the
            /// results are swapped back, so the bar takes the length of its height.
            /// </summary>
            protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
            {
                base.OnMeasure(heightMeasureSpec, widthMeasureSpec);
                SetMeasuredDimension(MeasuredHeight, MeasuredWidth);
            }

            /// <summary>
            /// The base class is given the height as width and the width as height, so it lays out
            /// a horizontal track along the view's height.
            /// </summary>
            protected override void OnSizeChanged(int w, int h, int oldw, int oldh)
            {
                base.OnSizeChanged(h, w, oldh, oldw);
            }

            /// <summary>
            /// A disabled bar ignores touches. Down, Move and Up all set progress from the finger's
            /// Y position; every action, Cancel included, returns true, so the bar consumes the
            /// event.
            /// </summary>
            public override bool OnTouchEvent(MotionEvent e)
            {
                if (!Enabled)
                {
                    return false;
                }

                switch (e?.Action)
                {
                    case MotionEventActions.Down:
                    case MotionEventActions.Move:
                    case MotionEventActions.Up:
                        // Example: Min 0, Max 100, Height 400, touch at Y 100 gives 0 + 100 * 100
                        // / 400 = 25. Touches above or below the bar are clamped by the Progress
                        // setter.
                        Progress = Min + (int) (Max * e.GetY() / Height);
                        OnSizeChanged(Width, Height, 0, 0);
                        break;
                    case MotionEventActions.Cancel:
                        break;
                }

                // True is returned even for Cancel and unlisted actions, so the bar keeps
                // receiving the rest of the gesture.
                return true;
            }
        }

        /// <summary>
        /// Input filter that allows only text that parses as a whole number from 0 to the given
        /// maximum, inclusive.
        /// </summary>
        private class InputFilterMinMax : Java.Lang.Object, IInputFilter
        {
            private readonly int _mMax;

            public InputFilterMinMax(int max)
            {
                _mMax = max;
            }

            /// <summary>
            /// Builds the text the edit would produce: the existing text up to dstart, the new
            /// slice, then the existing text from dend on. That result is parsed and checked
            /// against the range.
            /// </summary>
            public Java.Lang.ICharSequence FilterFormatted(Java.Lang.ICharSequence source, int start, int end,
                ISpanned dest, int dstart, int dend)
            {
                try
                {
                    // Example with max 100: "10" plus a typed "5" gives "105", which is refused,
                    // while "1" plus "0" gives "10", which is accepted. A lone "-" or any letter
                    // fails to parse and is refused.
                    var input = int.Parse(dest.ToString()[..dstart] + source.ToString()[start..end] + dest.ToString()[dend..]);
                    if (IsInRange(_mMax, input))
                    {
                        // Returning null tells Android to accept the source text unchanged.
                        return null;
                    }
                }
                catch
                {
                    // Not a number, reject the input
                }

                // An empty replacement blocks inserted text. A deletion still goes through, since
                // it inserts nothing anyway, so the box can be emptied.
                return new Java.Lang.String("");
            }

            /// <summary>
            /// Both ends are inclusive: 0 and max are allowed, and negative numbers are not.
            /// </summary>
            private static bool IsInRange(int max, int value)
            {
                return value >= 0 && value <= max;
            }
        }
    }
}
