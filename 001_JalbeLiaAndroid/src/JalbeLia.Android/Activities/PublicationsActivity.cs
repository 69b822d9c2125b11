/*
 * Shows one survey's details and its publications list, and lets the user download the survey with
 * its images, delete it locally, create local publications, and search or reverse the list. The
 * survey is chosen through the shared IndexResources.SurveyIndex into SurveysInfo.SurveysInfoList,
 * and most handlers read that entry's Status to decide which buttons are active. OnCreate finds
 * the views and wires the handlers, then OnResume and pull-to-refresh both run
 * ConnectAndGetPublicationsList. That method checks whether the API can be reached, loads
 * publications from the API or from the database, and rebuilds the RecyclerView adapter. Outcomes
 * reach the user through ShowSnackbar or toasts, and failures are also written to the JalbeLia log
 * file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.App;
using AndroidX.AppCompat.Widget;
using Android.Content.PM;
using AndroidX.Core.Content;
using AndroidX.Fragment.App;
using AndroidX.RecyclerView.Widget;
using AndroidX.SwipeRefreshLayout.Widget;
using JalbeLia.Data.API;
using JalbeLia.Data.Classes;
using JalbeLia.Data.DB;
using JalbeLia.Data.DB.DBModel;
using JalbeLia.Data.Model;
using JalbeLia.Droid.Adapters;
using JalbeLia.Droid.Dialogs;
using JalbeLia.Droid.JalbeLiaLogFile;
using Google.Android.Material.FloatingActionButton;
using Google.Android.Material.Snackbar;
using Java.IO;
using Path = System.IO.Path;
using Object = Java.Lang.Object;
using Environment = System.Environment;
using File = Java.IO.File;
using Toolbar = AndroidX.AppCompat.Widget.Toolbar;
using SearchView = Android.Widget.SearchView;
using AlertDialog = Android.App.AlertDialog;

namespace JalbeLia.Droid.Activities
{
    /// <summary>
    /// Locked to portrait. It has no own state beyond view references: the survey, the publications
    /// and the current indexes all live in shared static holders, so other screens see every change
    /// made here.
    /// </summary>
    [Activity(ScreenOrientation = ScreenOrientation.Portrait)]
    public class PublicationsActivity : AppCompatActivity
    {
        private SwipeRefreshLayout? _mSwipeRefreshLayoutPublicationsActivity;
        private RecyclerView? _mRecyclerViewPublicationsActivity;
        private RecyclerView.LayoutManager? _mRecyclerViewLayoutManagerPublicationsActivity;
        /// <summary>
        /// Null until the first publications load finishes. It is replaced with a new instance on
        /// each load, so the create, search and reverse handlers skip their notify calls while it
        /// is null.
        /// </summary>
        private RecycleViewAdapter? _mPublicationsActivityRecycleViewAdapter;
        private FloatingActionButton? _mFloatingActionButtonPublicationsActivity;
        private TextView? _mTextViewSurveyInfoNamePublicationsActivity;
        private TextView? _mTextViewSurveyInfoDescriptionPublicationsActivity;
        private TextView? _mTextViewSurveyInfoDateCreatedPublicationsActivity;
        private TextView? _mTextViewSurveyInfoLastDateModifiedPublicationsActivity;
        private TextView? _mTextViewSurveyInfoLastDownloadDatePublicationsActivity;
        private Button? _mButtonSurveyPublicationsDownloadPublicationsActivity;
        private Button? _mButtonSurveyPublicationsDeletePublicationsActivity;
        /// <summary>
        /// Built once in OnCreate and shown only while a survey download runs. It is not
        /// cancelable, so the user cannot start a second download or leave mid-way.
        /// </summary>
        private AlertDialog? _mProgressDialogPublicationsActivity;
        /// <summary>
        /// Assigned only when the options menu is created, so it can still be null when the first
        /// load in OnResume runs.
        /// </summary>
        private SearchView? _mSearchView;

        /// <summary>
        /// Reads the shared survey entry many times, so IndexResources.SurveyIndex must already
        /// point at a valid element of SurveysInfo.SurveysInfoList before this activity starts.
        /// Handlers are attached only after all views exist, and the publications list itself is
        /// not loaded here but in OnResume.
        /// </summary>
        protected override void OnCreate(Bundle? savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            SetContentView(Resource.Layout.activity_publications);

            // Setup Toolbar Publications Activity
            var toolbarPublicationsActivity = FindViewById<Toolbar>(Resource.Id.toolbarPublicationsActivity);

            // Setup SwipeRefreshLayout Publications Activity
            _mSwipeRefreshLayoutPublicationsActivity = FindViewById<SwipeRefreshLayout>(Resource.Id.swipeRefreshLayoutPublicationsActivity);

            // Setup RecyclerView Publications Activity
            _mRecyclerViewPublicationsActivity = FindViewById<RecyclerView>(Resource.Id.recyclerViewPublicationsActivity);

            // Setup Floating Action Button Publications Activity
            _mFloatingActionButtonPublicationsActivity = FindViewById<FloatingActionButton>(Resource.Id.floatingActionButtonPublicationsActivity);

            // A TextView Section Id From XML.
            _mTextViewSurveyInfoNamePublicationsActivity = FindViewById<TextView>(Resource.Id.textViewSurveyInfoNamePublicationsActivity);
            _mTextViewSurveyInfoDescriptionPublicationsActivity = FindViewById<TextView>(Resource.Id.textViewSurveyInfoDescriptionPublicationsActivity);
            _mTextViewSurveyInfoDateCreatedPublicationsActivity = FindViewById<TextView>(Resource.Id.textViewSurveyInfoDateCreatedPublicationsActivity);
            _mTextViewSurveyInfoLastDateModifiedPublicationsActivity = FindViewById<TextView>(Resource.Id.textViewSurveyInfoLastDateModifiedPublicationsActivity);
            _mTextViewSurveyInfoLastDownloadDatePublicationsActivity = FindViewById<TextView>(Resource.Id.textViewSurveyInfoLastDownloadDatePublicationsActivity);

            // A Button Section Id From Xml.
           _mButtonSurveyPublicationsDownloadPublicationsActivity = FindViewById<Button>(Resource.Id.buttonSurveyPublicationsDownloadPublicationsActivity);
            _mButtonSurveyPublicationsDeletePublicationsActivity = FindViewById<Button>(Resource.Id.buttonSurveyPublicationsDeletePublicationsActivity);

             // The toolbar is configured and made the action bar only when the layout contains it.
             // Without it there is no up arrow and no options menu host.
             if (toolbarPublicationsActivity != null!)
            { 
                // The title is the localized welcome label followed directly by the current user's
                // first name, with no separator added here.
                toolbarPublicationsActivity.Title =  JalbeLiaResources.GetStringResource("welcomeLabelToolbar") + User.GetUserInstance().FirstName;

                // Using Font Size XML value.
                bool isLarge = Resources?.GetBoolean(Resource.Boolean.isLarge) ?? false;

                // isLarge is a boolean resource that can differ per screen size. When it is false,
                // or Resources is unavailable, the smaller title style and the mini floating
                // button are used.
                if (!isLarge)
                {
                    toolbarPublicationsActivity.SetTitleTextAppearance(this, Resource.Style.ToolbarTextAppearance);
                    _mFloatingActionButtonPublicationsActivity!.Size = FloatingActionButton.SizeMini;
                }

                SetSupportActionBar(toolbarPublicationsActivity);
                SupportActionBar?.SetDisplayHomeAsUpEnabled(true);
            }

            // SwipeRefreshLayout circle size.
            _mSwipeRefreshLayoutPublicationsActivity?.SetSize(SwipeRefreshLayout.Default);

            // RecyclerView Settings.
            _mRecyclerViewPublicationsActivity!.HasFixedSize = true;
            // A vertical linear layout. HasFixedSize tells the RecyclerView that item changes
            // never change its own size, so inserts and data resets do not remeasure it.
            _mRecyclerViewLayoutManagerPublicationsActivity = new LinearLayoutManager(this);
            _mRecyclerViewPublicationsActivity.SetLayoutManager(_mRecyclerViewLayoutManagerPublicationsActivity);

            // When Swipe Down Refresh Start Specific Color.
            _mSwipeRefreshLayoutPublicationsActivity?.SetColorSchemeColors(ContextCompat.GetColor(this, Resource.Color.principalTextColor));

            // Each info line is a localized label followed by a value from the selected survey
            // entry. The last download date comes from the database through GetLastDownloadDate,
            // not from the list entry.
            _mTextViewSurveyInfoNamePublicationsActivity!.Text = SurveysInfo.SurveysInfoList[IndexResources.SurveyIndex].Name;
            _mTextViewSurveyInfoDescriptionPublicationsActivity!.Text = JalbeLiaResources.GetStringResource("textViewSurveyInfoDescriptionText") +  SurveysInfo.SurveysInfoList[IndexResources.SurveyIndex].Description;
            _mTextViewSurveyInfoDateCreatedPublicationsActivity!.Text = JalbeLiaResources.GetStringResource("textViewSurveyInfoDateCreatedText") + SurveysInfo.SurveysInfoList[IndexResources.SurveyIndex].GetDateCreated();
            _mTextViewSurveyInfoLastDateModifiedPublicationsActivity!.Text = JalbeLiaResources.GetStringResource("textViewSurveyInfoDateLastModifiedText") + SurveysInfo.SurveysInfoList[IndexResources.SurveyIndex].GetDateLastModified();
            // When the database read fails, GetLastDownloadDate also starts SurveysActivity and
            // finishes this one, so the rest of OnCreate still runs on an activity that is already
            // closing.
            _mTextViewSurveyInfoLastDownloadDatePublicationsActivity!.Text = GetLastDownloadDate();

            _mButtonSurveyPublicationsDownloadPublicationsActivity!.Text = JalbeLiaResources.GetStringResource("buttonSurveyPublicationsDownloadPublicationsActivity");
            _mButtonSurveyPublicationsDeletePublicationsActivity!.Text = JalbeLiaResources.GetStringResource("deleteButtonText");

            // Deleting is only offered for a survey that has local data. For any other status the
            // button gets the red background to mark a destructive action.
            if (SurveysInfo.SurveysInfoList[IndexResources.SurveyIndex].Status == (int)JalbeLiaResources.SurveyInfoStatus.NotDownloaded)
            {
                _mButtonSurveyPublicationsDeletePublicationsActivity.Enabled = false;
            }
            else
            {
                _mButtonSurveyPublicationsDeletePublicationsActivity.Enabled = true;
                _mButtonSurveyPublicationsDeletePublicationsActivity.Background = ContextCompat.GetDrawable(this, Resource.Drawable.shape_rectangle_red_backgdrop);
            }

            // Progress dialog publications activity.
            var builder = new AlertDialog.Builder(this);
            // A plain AlertDialog with only a message, which stands in as a progress indicator
            // during downloads.
            _mProgressDialogPublicationsActivity = builder.Create();
            _mProgressDialogPublicationsActivity?.SetMessage(JalbeLiaResources.GetStringResource("downloadSurveyPublicationsProgressDialogMessagePublicationsActivity"));
            _mProgressDialogPublicationsActivity?.SetCancelable(false);

            // Check for is survey not downloaded and disables add publication floating button.
            if (SurveysInfo.SurveysInfoList[IndexResources.SurveyIndex].Status == (int)JalbeLiaResources.SurveyInfoStatus.NotDownloaded)
            {
                // A survey that was not downloaded cannot take new publications. The floating
                // button is disabled and tinted with preferencesColor; API levels below 21 get a
                // multiply color filter on the background instead of a tint list.
                if (_mFloatingActionButtonPublicationsActivity != null!)
                {
                    _mFloatingActionButtonPublicationsActivity.Enabled = false;
                    // Api < 21.
                    if ((int)Build.VERSION.SdkInt < 21 && PorterDuff.Mode.Multiply != null)
                        _mFloatingActionButtonPublicationsActivity.Background?.SetColorFilter(new Color(ContextCompat.GetColor(this, Resource.Color.preferencesColor)), PorterDuff.Mode.Multiply);
                    // Api >= 21.
                    else
                        _mFloatingActionButtonPublicationsActivity.BackgroundTintList = global::Android.Content.Res.ColorStateList.ValueOf(new Color(ContextCompat.GetColor(this, Resource.Color.preferencesColor)));
                }
            }

            // An Event Section.
            // When Swipe Down Refresh Start.
            _mSwipeRefreshLayoutPublicationsActivity!.Refresh += SwipeRefreshLayoutPublicationsActivityRefresh;
            // The download handler is async void. Any exception thrown after its first await is
            // not caught here.
            _mFloatingActionButtonPublicationsActivity!.Click += FloatingActionButtonPublicationsActivityClick;
            _mButtonSurveyPublicationsDownloadPublicationsActivity!.Click += ButtonSurveyDownloadPublicationsActivityClick;
            _mButtonSurveyPublicationsDeletePublicationsActivity!.Click += ButtonSurveyPublicationsDeletePublicationsActivityClick;

            // Setup Current Survey Images Path + User Public Id + Survey Id => Example .../SurveysImages/3452345/123412341/
            PathsResources.CurrentSurveyImagesPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "SurveysImages/",
                                                       User.GetUserInstance().PublicId + "/" + SurveysInfo.SurveysInfoList[IndexResources.SurveyIndex].Id + "/");
        }

        /// <summary>
        /// Returns whatever Publications.GetLastDownloadDate yields, so the caller always gets a
        /// string for the TextView. The GetObjectFailed enum name signals a database failure. In
        /// that case the error is logged, a toast is shown and the user is sent back to
        /// SurveysActivity, yet the same marker string is still returned and displayed.
        /// </summary>
        private string GetLastDownloadDate()
        {
            var result = Publications.GetLastDownloadDate();
            var dbSurveyNullObject = DbFunctions.DbResultTypes.GetObjectFailed.ToString();

            if (result.Equals(dbSurveyNullObject))
            {
                JalbeLiaLogFile.JalbeLiaLogFile.SaveToJalbeLiaLogFile("Error get _mDbSurvey object from DB! publications activity - GetLastDownloadDate");
                Toast.MakeText(ApplicationContext, JalbeLiaResources.GetStringResource("unsuccessfulSurveyLoadingFromDB"), ToastLength.Long).Show();
                StartActivity(typeof(SurveysActivity));
                Finish();
            }

            return result;
        }

        /// <summary>
        /// Only asks for confirmation; nothing is deleted unless the positive button is pressed.
        /// The negative handler is empty because the dialog closes itself on any button.
        /// </summary>
        private void ButtonSurveyPublicationsDeletePublicationsActivityClick(object? sender, EventArgs e)
        {
            var builder = new AlertDialog.Builder(this);
            builder.SetTitle(JalbeLiaResources.GetStringResource("idleAlertDialogTitle"));
            builder.SetMessage(JalbeLiaResources.GetStringResource("deleteSurveyConfirmText"));
            builder.SetPositiveButton(JalbeLiaResources.GetStringResource("deleteButtonText"), (senderAlert, args) =>
            {
                DeleteCurrentSurveyAndShowResult();
            });
            builder.SetNegativeButton(JalbeLiaResources.GetStringResource("_buttonCancelCreatePublicationCreatePublicationText"), (senderAlert, args) =>
            {
                // Cancel Dialog.
            });

            var dialog = builder.Create();
            // GetButton returns a button only after Show has run, so the warning color is applied
            // after showing the dialog.
            dialog?.Show();

            var button = dialog?.GetButton((int)DialogButtonType.Positive);

            if (button != null!)
                button.SetTextColor(new Color(ContextCompat.GetColor(this, Resource.Color.warningColor)));
        }

        /// <summary>
        /// Deletes the survey's local data through SurveysInfo.DeleteCurrentSurvey and reacts to
        /// its string result. "Ok" goes on to remove the images and style sheet folders, drop the
        /// entry from the list and go back to SurveysActivity. "Failed" and any other string stay
        /// on this screen with a snackbar and a log entry.
        /// </summary>
        private void DeleteCurrentSurveyAndShowResult()
        {
            var deleteCurrentSurveyResult = SurveysInfo.DeleteCurrentSurvey();

            switch (deleteCurrentSurveyResult)
            {
                case "Ok":
                    try
                    {
                        // Both folders are deleted recursively. Any exception from either deletion
                        // is caught and only logged, so a failed file cleanup never blocks
                        // removing the survey from the list.
                        if (PathsResources.CurrentSurveyImagesPath != null! && Directory.Exists(PathsResources.CurrentSurveyImagesPath))
                        {
                            Directory.Delete(PathsResources.CurrentSurveyImagesPath, true);
                        }

                        // Unlike the images folder, this path is not checked for existence, so a
                        // missing folder throws and lands in the catch below.
                        if (PathsResources.StyleSheetHeaderPath != null!)
                        {
                            Directory.Delete(PathsResources.StyleSheetHeaderPath, true);
                        }
                        
                    }
                    catch
                    {
                        JalbeLiaLogFile.JalbeLiaLogFile.SaveToJalbeLiaLogFile("Delete current survey images + style sheet header error! Publications Activity = " + SurveysInfo.SurveysInfoList[IndexResources.SurveyIndex].Name);
                    }

                    break;

                case "Failed":
                    {
                        // The snackbar text is the quoted survey name followed by the name of the
                        // UnsuccessfulResponse enum value, as produced by ToString on the enum.
                        ShowSnackbar("\"" + SurveysInfo.SurveysInfoList[IndexResources.SurveyIndex].Name + "\" " + ApiFunctions.ApiResultsType.UnsuccessfulResponse);
                        JalbeLiaLogFile.JalbeLiaLogFile.SaveToJalbeLiaLogFile("Delete current survey failed, it is not downloaded! Publications Activity = " + SurveysInfo.SurveysInfoList[IndexResources.SurveyIndex].Name);
                        return;
                    }

                default:
                    ShowSnackbar("\"" + SurveysInfo.SurveysInfoList[IndexResources.SurveyIndex].Name + "\" " + deleteCurrentSurveyResult);
                    JalbeLiaLogFile.JalbeLiaLogFile.SaveToJalbeLiaLogFile("Delete current survey failed, publications Activity = " + SurveysInfo.SurveysInfoList[IndexResources.SurveyIndex].Name + " ## Error = " + deleteCurrentSurveyResult);
                    return;
            }

            // The name is read before RemoveAt, because afterwards the same index refers to a
            // different entry or is out of range. SurveyIndex itself is not changed here.
            var deleteSurveySurveyName = SurveysInfo.SurveysInfoList[IndexResources.SurveyIndex].Name;
            SurveysInfo.SurveysInfoList.RemoveAt(IndexResources.SurveyIndex);
            Toast.MakeText(ApplicationContext, "\"" + deleteSurveySurveyName + "\" " + JalbeLiaResources.GetStringResource("successfulDeleteSurvey"), ToastLength.Long)?.Show();
            StartActivity(typeof(SurveysActivity));
            Finish();
        }

        /// <summary>
        /// Downloads the selected survey from the API, stores it in the database, saves its images
        /// as PNG files and updates the UI. The progress dialog is shown first and dismissed at the
        /// end for every reachability result. A reachability value other than the three handled
        /// cases simply closes the dialog.
        /// </summary>
        private async void ButtonSurveyDownloadPublicationsActivityClick(object? sender, EventArgs e)
        {
            _mProgressDialogPublicationsActivity?.Show();

            var isApiReachableResult = await ApiFunctions.IsApiReachable();

            switch (isApiReachableResult)
            {
                case ApiFunctions.ApiResultsType.Ok:
                    {
                        var surveyPublicId = SurveysInfo.SurveysInfoList[IndexResources.SurveyIndex].PublicId;

                        // With no public id there is nothing to request. The code then skips
                        // straight to the status check below with the status unchanged.
                        if (surveyPublicId != null)
                        {
                            var getSurveyResult = await ApiFunctions.GetSurvey(surveyPublicId);

                            // GetSurvey returns either an error message string or a Survey object,
                            // so the runtime type decides the branch.
                            switch (getSurveyResult)
                            {
                                case string:
                                    ShowSnackbar((string)getSurveyResult);
                                    JalbeLiaLogFile.JalbeLiaLogFile.SaveToJalbeLiaLogFile("Error get survey from API publications activity error = " + (string)getSurveyResult);
                                    break;
                                default:
                                    {
                                        var survey = getSurveyResult as Survey;
                                        survey?.DecodeHtml();
                                        PathsResources.CurrentSurveyImagesPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "SurveysImages/",
                                                                          User.GetUserInstance().PublicId + "/" + SurveysInfo.SurveysInfoList[IndexResources.SurveyIndex].Id + "/");

                                        // A survey that was downloaded before has its old images
                                        // folder removed first, so images that are no longer part
                                        // of the survey do not stay behind. A deletion error is
                                        // logged and the download continues.
                                        if (SurveysInfo.SurveysInfoList[IndexResources.SurveyIndex].Status != (int)JalbeLiaResources.SurveyInfoStatus.NotDownloaded)
                                        {
                                            try
                                            {
                                                Directory.Delete(PathsResources.CurrentSurveyImagesPath, true);
                                            }
                                            catch (Exception exception)
                                            {
                                                JalbeLiaLogFile.JalbeLiaLogFile.SaveToJalbeLiaLogFile("Delete current survey images error! publications view controller " + SurveysInfo.SurveysInfoList[IndexResources.SurveyIndex].Name + " ## error = " + exception.Message);
                                            }
                                        }

                                        if (!Directory.Exists(PathsResources.CurrentSurveyImagesPath))
                                        {
                                            Directory.CreateDirectory(PathsResources.CurrentSurveyImagesPath);
                                        }

                                        // The list pairs an image URL (Key) with the file id to
                                        // save it under (Value). A null survey gives an empty
                                        // list, so no images are fetched.
                                        List<KeyValuePair<string, string>> imagesUrlsIds = survey?.GetImagesUrlIdsList(PathsResources.CurrentSurveyImagesPath, true) ?? new List<KeyValuePair<string, string>>();

                                        // The survey row is written before any image is fetched.
                                        // When images fail later, this row stays in the database
                                        // while the list entry is marked NotDownloaded.
                                        var insertOrUpdateSurveyResult = DbFunctions.InsertOrUpdate(DbFunctions.DbTypes.Survey, new DbSurvey(survey!));

                                        if (insertOrUpdateSurveyResult == "Ok")
                                        {
                                            var imagesSaved = true;
                                            // Contains images_url? Save TO Directory.
                                            if (imagesUrlsIds.Count != 0)
                                            {
                                                for (var i = 0; i < imagesUrlsIds.Count; i++)
                                                {
                                                    // Entries whose key equals the IgnoreImage enum name
                                                    // mark images to skip; only the others are
                                                    // downloaded.
                                                    if (imagesUrlsIds[i].Key != ApiFunctions.ApiResultsType.IgnoreImage.ToString())
                                                    {
                                                        var getImageBytes = await ApiFunctions.GetImageBytes(imagesUrlsIds[i].Key);
                                                        var bitmap = await BitmapFactory.DecodeByteArrayAsync(getImageBytes, 0, getImageBytes.Length);
                                                        var fileName = PathsResources.CurrentSurveyImagesPath + imagesUrlsIds[i].Value + ".png";

                                                        // The stream is disposed at the end of each loop
                                                        // iteration, including when the loop breaks below.
                                                        // FileMode.Create overwrites an existing file with
                                                        // the same id.
                                                        await using var outStreamNotThumbnail = new FileStream(fileName!, FileMode.Create);

                                                        // A failed decode or a failed PNG compression stops
                                                        // the whole image loop at the first bad image.
                                                        // Quality 100 has no effect on PNG, which is
                                                        // lossless.
                                                        if (bitmap == null || !await bitmap.CompressAsync(Bitmap.CompressFormat.Png!, 100, outStreamNotThumbnail))
                                                        {
                                                            ShowSnackbar(JalbeLiaResources.GetStringResource("failedSavingSurveyImage"));
                                                            JalbeLiaLogFile.JalbeLiaLogFile.SaveToJalbeLiaLogFile("Error save survey's question image or alternative image publications activity - ButtonSurveyDownloadPublicationsActivityClick");
                                                            imagesSaved = false;
                                                            break;
                                                        }

                                                        // Frees the bitmap's pixel memory right after it is
                                                        // written, so a survey with many images does not
                                                        // keep them all in memory.
                                                        bitmap.Recycle();
                                                    }
                                                }
                                            }

                                            if (!imagesSaved)
                                            {
                                                SurveysInfo.SurveysInfoList[IndexResources.SurveyIndex].Status = (int)JalbeLiaResources.SurveyInfoStatus.NotDownloaded;
                                                // This break leaves the inner switch, and the
                                                // NotDownloaded status then makes the check below
                                                // skip every UI update.
                                                break;
                                            }

                                            SurveysInfo.SurveysInfoList[IndexResources.SurveyIndex].Status = (int)JalbeLiaResources.SurveyInfoStatus.Downloaded;

                                            // The Downloaded status is set before it is saved;
                                            // when saving fails it is set back, so the in-memory
                                            // entry matches the database.
                                            var insertOrUpdateResult = DbFunctions.InsertOrUpdate(DbFunctions.DbTypes.SurveyInfo, SurveysInfo.SurveysInfoList[IndexResources.SurveyIndex]);

                                            if (insertOrUpdateResult == "Ok")
                                            {
                                                ShowSnackbar(JalbeLiaResources.GetStringResource("successfulDownloadSurvey"));
                                            }
                                            else
                                            {
                                                SurveysInfo.SurveysInfoList[IndexResources.SurveyIndex].Status = (int)JalbeLiaResources.SurveyInfoStatus.NotDownloaded;
                                                ShowSnackbar(insertOrUpdateResult);
                                                JalbeLiaLogFile.JalbeLiaLogFile.SaveToJalbeLiaLogFile("Error insert or update survey info object into DB publications activity - ButtonSurveyDownloadPublicationsActivityClick error= " + insertOrUpdateResult);
                                            }
                                        }
                                        else
                                        {
                                            ShowSnackbar(insertOrUpdateSurveyResult);
                                            JalbeLiaLogFile.JalbeLiaLogFile.SaveToJalbeLiaLogFile("Error insert or update survey object into DB publications activity = " + insertOrUpdateSurveyResult);
                                        }

                                        break;
                                    }
                            }
                        }

                        // Decides from the entry's status alone, not from whether this attempt
                        // succeeded. A survey that was already downloaded therefore also gets the
                        // UI refresh below after a failed GetSurvey.
                        if (SurveysInfo.SurveysInfoList[IndexResources.SurveyIndex].Status == (int)JalbeLiaResources.SurveyInfoStatus.NotDownloaded || _mFloatingActionButtonPublicationsActivity == null!)
                            break;

                        // After a download new publications may be added, so the floating button
                        // is enabled again and tinted with principalTextColor.
                        if (_mFloatingActionButtonPublicationsActivity != null!)
                        {
                            _mFloatingActionButtonPublicationsActivity.Enabled = true;
                            // Api < 21.
                            if ((int)Build.VERSION.SdkInt < 21 && PorterDuff.Mode.Multiply != null)
                                _mFloatingActionButtonPublicationsActivity.Background?.SetColorFilter(new Color(ContextCompat.GetColor(this, Resource.Color.principalTextColor)), PorterDuff.Mode.Multiply);
                            // Api >= 21.
                            else
                                _mFloatingActionButtonPublicationsActivity.BackgroundTintList = global::Android.Content.Res.ColorStateList.ValueOf(new Color(ContextCompat.GetColor(this, Resource.Color.principalTextColor)));
                        }

                        if (_mTextViewSurveyInfoLastDownloadDatePublicationsActivity != null!)
                            _mTextViewSurveyInfoLastDownloadDatePublicationsActivity!.Text = GetLastDownloadDate();

                        if (_mButtonSurveyPublicationsDownloadPublicationsActivity != null!)
                        {
                            // The download button is turned off and greyed, and the delete button
                            // turned on, so the screen matches a downloaded survey without
                            // reloading.
                            _mButtonSurveyPublicationsDownloadPublicationsActivity.Enabled = false;
                            _mButtonSurveyPublicationsDownloadPublicationsActivity.Background = ContextCompat.GetDrawable(this, Resource.Drawable.shape_rectangle_softgray_backgdrop);
                        }

                        if (_mButtonSurveyPublicationsDeletePublicationsActivity != null!)
                        {
                            _mButtonSurveyPublicationsDeletePublicationsActivity.Enabled = true;
                            _mButtonSurveyPublicationsDeletePublicationsActivity.Background = ContextCompat.GetDrawable(this, Resource.Drawable.shape_rectangle_red_backgdrop);
                        }

                        // Cleared only after GetLastDownloadDate has run above, so the stored
                        // survey instance is no longer held once the download finishes.
                        Publications.DbSurveyInstance = null;
                    }
                    break;
                case ApiFunctions.ApiResultsType.CanNotReachApi:
                    ShowSnackbar(JalbeLiaResources.GetStringResource("canNotReachApi"));
                    JalbeLiaLogFile.JalbeLiaLogFile.SaveToJalbeLiaLogFile("Can not reach API publications activity");
                    break;
                case ApiFunctions.ApiResultsType.NoInternetConnection:
                    ShowSnackbar(JalbeLiaResources.GetStringResource("noInternetConnection"));
                    JalbeLiaLogFile.JalbeLiaLogFile.SaveToJalbeLiaLogFile("There is no Internet connection publications activity");
                    break;
            }

            _mProgressDialogPublicationsActivity?.Dismiss();
        }

        /// <summary>
        /// Opens the create-publication dialog fragment. The completion handler is attached after
        /// Show, which works because the event is raised later, when the user confirms.
        /// </summary>
        private void FloatingActionButtonPublicationsActivityClick(object? sender, EventArgs e)
        {
            var createPublication = new CreatePublication();
            createPublication.Show(SupportFragmentManager, createPublication.Tag);
            createPublication.CreatePublicationEventHandler += CreatePublicationCompleted;
        }

        /// <summary>
        /// Saves a new local publication to the database first and touches the in-memory list only
        /// when that save returns "Ok".
        /// </summary>
        private void CreatePublicationCompleted(object? sender, CreatePublicationEvent e)
        {
            var dbPublication = new DbPublication(e.PublicationName!);
            var insertOrUpdateResult = DbFunctions.InsertOrUpdate(DbFunctions.DbTypes.Publication, dbPublication);

            if (insertOrUpdateResult == "Ok")
            {
                Publications.AddToList(dbPublication);
                // The list is sorted before IndexOf, so the insert notification uses the item's
                // final position after sorting rather than the end of the list.
                Publications.SortPublicationsList();

                if (Publications.PublicationsList != null!)
                {
                    _mPublicationsActivityRecycleViewAdapter?.NotifyItemInserted(Publications.PublicationsList.IndexOf(dbPublication));
                }

                ShowSnackbar("\"" + e.PublicationName + "\" " + JalbeLiaResources.GetStringResource("successfulCreatePublication"));
            }
            else
            {
                ShowSnackbar(insertOrUpdateResult);
                JalbeLiaLogFile.JalbeLiaLogFile.SaveToJalbeLiaLogFile("Error insert a new created local publication publications activity = " + insertOrUpdateResult);
            }
        }

        //When The Designated Pull-To-Refresh Action Has Been Triggered.
        private async void SwipeRefreshLayoutPublicationsActivityRefresh(object? sender, EventArgs e)
        {
            // ConnectAndGetPublicationsList always returns false, so this assignment stops the
            // refresh spinner once loading finishes.
            if (_mSwipeRefreshLayoutPublicationsActivity != null!)
                _mSwipeRefreshLayoutPublicationsActivity.Refreshing = await ConnectAndGetPublicationsList();
        }

        /// <summary>
        /// Reloads the publications list and the button states, and always returns false for the
        /// Refreshing flag. The floating and download buttons are disabled during the load. If the
        /// floating button is missing, the whole load is skipped and only the download button check
        /// at the end runs.
        /// </summary>
        private async Task<bool> ConnectAndGetPublicationsList()
        {
            if (_mFloatingActionButtonPublicationsActivity != null!)
            {
                _mFloatingActionButtonPublicationsActivity.Enabled = false;
                // Api < 21.
                if ((int)Build.VERSION.SdkInt < 21 && PorterDuff.Mode.Multiply != null)
                    _mFloatingActionButtonPublicationsActivity.Background?.SetColorFilter(new Color(ContextCompat.GetColor(this, Resource.Color.preferencesColor)), PorterDuff.Mode.Multiply);
                // Api >= 21.
                else
                    _mFloatingActionButtonPublicationsActivity.BackgroundTintList = global::Android.Content.Res.ColorStateList.ValueOf(new Color(ContextCompat.GetColor(this, Resource.Color.preferencesColor)));

                if (_mButtonSurveyPublicationsDownloadPublicationsActivity != null!)
                {
                    _mButtonSurveyPublicationsDownloadPublicationsActivity.Enabled = false;
                    _mButtonSurveyPublicationsDownloadPublicationsActivity.Background = ContextCompat.GetDrawable(this, Resource.Drawable.shape_rectangle_softgray_backgdrop);
                }

                var isApiReachableResult = await ApiFunctions.IsApiReachable();

                switch (isApiReachableResult)
                {
                    case ApiFunctions.ApiResultsType.Ok:
                        // Setting an empty query with submit true runs the filter with an empty
                        // string before the list is reloaded. Collapsing closes the search field.
                        if (_mSearchView != null! && _mPublicationsActivityRecycleViewAdapter != null!)
                        {
                            _mSearchView.SetQuery("", true);
                            _mSearchView.OnActionViewCollapsed();
                        }

                        // A survey that exists only locally has no server copy, so its last
                        // modified date is not requested.
                        if (SurveysInfo.SurveysInfoList[IndexResources.SurveyIndex].Status != (int)JalbeLiaResources.SurveyInfoStatus.OnlyLocal)
                        {
                            // Gets Survey Last Modified Date From Api For The Current Survey
                            var apiSurveyLastModifiedDateResult = await ApiFunctions.GetSurveyLastModifiedDate();        
                            if (apiSurveyLastModifiedDateResult == ApiFunctions.ApiResultsType.UnsuccessfulResponse)
                                JalbeLiaLogFile.JalbeLiaLogFile.SaveToJalbeLiaLogFile("Error Get Survey Last Modified Date publications activity");
                        }

                        // When this call fails while the API is reachable, no new adapter is built
                        // and the list keeps its previous adapter and contents.
                        var getPublicationsResult = await ApiFunctions.GetPublicationsList();

                        if (getPublicationsResult == "Ok")
                        {
                            Publications.CompareWithDbAndUpdatePublicationsList();
                            // A new adapter is created each time instead of notifying the old one.
                            // The click handler must be attached again, since it belongs to the
                            // old instance.
                            _mPublicationsActivityRecycleViewAdapter = new RecycleViewAdapter(RecycleViewAdapter.RecycleViewAdapterType.PublicationsList);
                            _mPublicationsActivityRecycleViewAdapter.RecycleViewAdapterClick += RecycleViewPublicationsActivityClick;
                            _mRecyclerViewPublicationsActivity?.SetAdapter(_mPublicationsActivityRecycleViewAdapter);
                        }
                        else
                        {
                            ShowSnackbar(getPublicationsResult);
                            JalbeLiaLogFile.JalbeLiaLogFile.SaveToJalbeLiaLogFile("Error get publications list publications activity");
                        }

                        break;
                    case ApiFunctions.ApiResultsType.CanNotReachApi:
                        ShowSnackbar(JalbeLiaResources.GetStringResource("canNotReachApi"));
                        JalbeLiaLogFile.JalbeLiaLogFile.SaveToJalbeLiaLogFile("Can not reach API publications activity");
                        break;
                    case ApiFunctions.ApiResultsType.NoInternetConnection:
                        ShowSnackbar(JalbeLiaResources.GetStringResource("noInternetConnection"));
                        JalbeLiaLogFile.JalbeLiaLogFile.SaveToJalbeLiaLogFile("There is no Internet connection publications activity");
                        break;
                }

                // Offline fallback: the publications list is ensured to exist and then merged with
                // the database through the same compare step, so the screen still shows stored
                // publications.
                if (isApiReachableResult != ApiFunctions.ApiResultsType.Ok)
                {
                    //Try To Load From Db
                    if (Publications.PublicationsList == null!)
                    {
                        Publications.PublicationsList = new List<DbPublication>();
                    }

                    Publications.CompareWithDbAndUpdatePublicationsList();
                    _mPublicationsActivityRecycleViewAdapter = new RecycleViewAdapter(RecycleViewAdapter.RecycleViewAdapterType.PublicationsList);
                    _mPublicationsActivityRecycleViewAdapter.RecycleViewAdapterClick += RecycleViewPublicationsActivityClick;
                    _mRecyclerViewPublicationsActivity?.SetAdapter(_mPublicationsActivityRecycleViewAdapter);
                }

                // Re-enables the floating button only for a downloaded survey. For a NotDownloaded
                // survey it stays disabled and grey from the start of this method.
                if (SurveysInfo.SurveysInfoList[IndexResources.SurveyIndex].Status != (int)JalbeLiaResources.SurveyInfoStatus.NotDownloaded)
                {
                    _mFloatingActionButtonPublicationsActivity.Enabled = true;
                    // Api < 21.
                    if ((int)Build.VERSION.SdkInt < 21 && PorterDuff.Mode.Multiply != null)
                        _mFloatingActionButtonPublicationsActivity.Background?.SetColorFilter(new Color(ContextCompat.GetColor(this, Resource.Color.principalTextColor)), PorterDuff.Mode.Multiply);
                    // Api >= 21.
                    else
                        _mFloatingActionButtonPublicationsActivity.BackgroundTintList = global::Android.Content.Res.ColorStateList.ValueOf(new Color(ContextCompat.GetColor(this, Resource.Color.principalTextColor)));
                }
            }

            // Runs after the loading branch, so the download button ends up orange and enabled
            // only when Publications.EnableDownloadButton() allows it, and otherwise stays as set
            // above.
            if (Publications.EnableDownloadButton() && _mButtonSurveyPublicationsDownloadPublicationsActivity != null!)
            {
                _mButtonSurveyPublicationsDownloadPublicationsActivity.Enabled = true;
                _mButtonSurveyPublicationsDownloadPublicationsActivity.Background = ContextCompat.GetDrawable(this, Resource.Drawable.shape_rectangle_orange_backgdrop);
            }

            return false;
        }

        /// <summary>
        /// Taps are ignored while a refresh runs, since the adapter may be replaced at that moment.
        /// The tapped position is stored in the shared PublicationIndex for the Publication dialog,
        /// which also gets the current adapter.
        /// </summary>
        private void RecycleViewPublicationsActivityClick(object? sender, int position)
        {
            if (_mSwipeRefreshLayoutPublicationsActivity is { Refreshing: true })
                return;

            IndexResources.PublicationIndex = position;
            var publication = new Dialogs.Publication(_mPublicationsActivityRecycleViewAdapter);
            publication.Show(SupportFragmentManager, publication.Tag);
        }

        /// <summary>
        /// Runs after OnCreate and on every return to this screen, so the list is reloaded each
        /// time the activity comes back to the front. Refreshing is set to true first so the
        /// spinner shows during the load.
        /// </summary>
        protected override async void OnResume()
        {
            base.OnResume();

            if (_mSwipeRefreshLayoutPublicationsActivity != null!)
            {
                _mSwipeRefreshLayoutPublicationsActivity.Refreshing = true;
                _mSwipeRefreshLayoutPublicationsActivity.Refreshing = await ConnectAndGetPublicationsList();
            }
        }

        //*** Toolbar Menu ***
        // Create a Toolbar Menu.
        public override bool OnCreateOptionsMenu (IMenu? menu)
        {
            // Items 0 and 1 are retitled by position, so the order of main_menu must keep About
            // first and Logout second.
            if (menu != null!)
            {
                MenuInflater.Inflate(Resource.Menu.main_menu, menu); // Call the method with passing menu and inflator

                // settings menu item "About".
                var itemFirst = menu.GetItem(0);
                itemFirst?.SetTitle(JalbeLiaResources.GetStringResource("aboutItemAppMenuTitle"));

                // settings menu item "logout".
                var itemSecond = menu.GetItem(1);
                itemSecond?.SetTitle(JalbeLiaResources.GetStringResource("logoutItemAppMenuTitle"));

                //SearchView
                var itemThird = menu.FindItem(Resource.Id.actionItemSurveysActivitySearch);
                // The action view is a Java object, so JavaCast is needed to get the managed
                // SearchView wrapper.
                _mSearchView = itemThird?.ActionView.JavaCast<SearchView>();

                if (_mSearchView != null!)
                    _mSearchView.QueryTextChange += SearchViewOnQueryTextChange;
            }

            return base.OnCreateOptionsMenu(menu); // (only shows, in case 'Handled = false')
        }

        /// <summary>
        /// Filters the shared publications list with the current query, then asks the adapter to
        /// redraw. The notify call is posted back to the UI thread, since a RecyclerView adapter
        /// must be notified there.
        /// </summary>
        private async void SearchViewOnQueryTextChange(object? sender, SearchView.QueryTextChangeEventArgs queryTextChangeEventArgs)
        {
            if (sender is SearchView searchView)
            {
                await Publications.FilterPublicationsInfoList(searchView.Query);

                await Task.Factory.StartNew(() =>
                {
                    RunOnUiThread(() =>
                    {
                        _mPublicationsActivityRecycleViewAdapter?.NotifyDataSetChanged();
                    });

                });
            }
        }

        // "SurveysActivity" settings menu items.
        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            // The ids not listed here fall through to the base call unchanged. Logout only opens
            // LoginActivity, shows a toast and finishes this screen; no session data is cleared in
            // this method.
            switch (item.ItemId)
            {
                case Resource.Id.settingsItemAbout:
                    StartActivity(typeof(AboutActivity));
                    break;
                case Resource.Id.settingsItemLogout:
                    StartActivity(typeof(JalbeLia.Android.Activities.LoginActivity));
                    Toast.MakeText(ApplicationContext, JalbeLiaResources.GetStringResource("successfulLogout"), ToastLength.Long)?.Show();
                    Finish();
                    break;
                case Resource.Id.settingsItemGoToSurveysActivity:
                    StartActivity(typeof(SurveysActivity));
                    Finish();
                    break;
                case Resource.Id.actionReversePublicationListOrder:
                    {
                        // Reverses the shared list in place. NotifyDataSetChanged redraws every
                        // row, because every position changes.
                        Publications.ReversePublicationsList();
                        _mPublicationsActivityRecycleViewAdapter?.NotifyDataSetChanged();
                        break;
                    }
            }

            return base.OnOptionsItemSelected(item);
        }

        /// <summary>
        /// Back does not return to the previous activity on the stack: it always opens
        /// SurveysActivity and finishes this one.
        /// </summary>
        public override void OnBackPressed()
        {
            base.StartActivity(typeof(SurveysActivity));
            Finish();
        }

        //Show Snack Bar.
        private void ShowSnackbar(string message)
        {
            // The snackbar is anchored on the main LinearLayout. When that layout is missing the
            // message is silently dropped.
            var mainLayoutPublicationsActivity = FindViewById<LinearLayout>(Resource.Id.linearLayoutPublicationsActivityMain);

            if (mainLayoutPublicationsActivity == null!)
                return;

            var snack = Snackbar.Make(mainLayoutPublicationsActivity, message, BaseTransientBottomBar.LengthLong);
            snack.View.SetBackgroundColor(new Color(ContextCompat.GetColor(this, Resource.Color.principalTextColor)));
            snack.SetActionTextColor(ContextCompat.GetColor(this, Resource.Color.principalBackgroundColor));

            if (Resources != null!)
            {
                // The 50 dp minimum height is converted to pixels with the screen density, for
                // example 50 × 3.0 = 150 px on a density of 3.0. The cast to int drops any
                // fraction.
                var minHeight = 50;
                var minHeightInPixels = (int)global::Android.Util.TypedValue.ApplyDimension(global::Android.Util.ComplexUnitType.Dip, minHeight, Resources.DisplayMetrics);
                var snackBarView = (Google.Android.Material.Snackbar.Snackbar.SnackbarLayout)snack.View;
                snackBarView.SetMinimumHeight(minHeightInPixels);
                var snackTextView = (TextView?)snackBarView.FindViewById(Resource.Id.snackbar_text);

                if (snackTextView != null!)
                {
                    snackTextView.SetMinimumHeight(minHeightInPixels);
                    // The text view gets the same minimum height and is centered vertically, so
                    // short messages sit in the middle of the taller bar.
                    snackTextView.Gravity = GravityFlags.CenterVertical;
                }
            }

            snack.Show();
        }

        public override bool OnSupportNavigateUp()
        {
            // The toolbar up arrow follows the same path as Back, so both lead to SurveysActivity.
            OnBackPressed();
            return true;
        }
    }
}
