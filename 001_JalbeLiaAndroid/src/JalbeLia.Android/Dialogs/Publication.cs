/*
 * Shows the survey and publication picked by IndexResources.SurveyIndex and
 * IndexResources.PublicationIndex in the static SurveysInfo and Publications lists, and offers two
 * actions on that entry. Start answering checks a four-character pin, saves it in shared
 * preferences, tries to download and store a style sheet header image, and then opens
 * SurveyActivity. Upload asks the API what it knows of the survey and publication, may upload a
 * local publication first, then uploads the stored answers, deletes the uploaded rows from the
 * local DB and refreshes the list row through the adapter. OnCreateView must run before either
 * click handler, because it sets every view, the preferences and the progress dialog those
 * handlers use.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Preferences;
using Android.Views;
using Android.Widget;
using AndroidX.Core.Content;
using AndroidX.Fragment.App;
using JalbeLia.Data.API;
using JalbeLia.Data.Classes;
using JalbeLia.Data.DB;
using JalbeLia.Data.DB.DBModel;
using JalbeLia.Data.Model;

namespace JalbeLia.Droid.Dialogs
{
    internal class Publication : AndroidX.Fragment.App.DialogFragment
    {
        private TextView? _mTextViewSurveyNamePublication;
        private ImageButton? _mExitImageButton;
        private TextView? _mTextViewSurveyDescriptionPublication;
        private TextView? _mTextViewPublicationNamePublication;
        private TextView? _mTextViewPublicationNrOfAnswersPublication;
        private TextView? _mTextViewPinCodeTextPublication;
        private EditText? _mEditTextPinCodePublication;
        private TextView? _mTextViewSurveyNotDownloadedTextPublication;
        private Button? _mButtonUploadAnswersPublication;
        private Button? _mButtonStartAnsweringPublication;
        /// <summary>
        /// Passed in through the constructor and used only by UpdatePublicationStatus to redraw the
        /// row at PublicationIndex after an upload.
        /// </summary>
        private readonly Adapters.RecycleViewAdapter? _mPublicationsRecycleViewAdapter;
        /// <summary>
        /// Built in OnCreateView and cannot be cancelled by the user. Each click handler shows it
        /// with its own message and dismisses it when the handler finishes.
        /// </summary>
        private AlertDialog? _mProgressDialogPublication;
        /// <summary>
        /// Shared preferences key for the saved pin. It is read once when the dialog object is
        /// constructed, and falls back to the empty GUID text when the user has no PublicId, so all
        /// such users share one saved pin.
        /// </summary>
        private readonly string _mPinCodeSharedPreferences = User.GetUserInstance().PublicId ?? Guid.Empty.ToString();
        private View? _mView;
        private ISharedPreferences? _mSharedPreferences;
        private ISharedPreferencesEditor? _mSharedPreferencesEditor;

        /// <summary>
        /// Only stores the adapter. Every view and preference field stays null until OnCreateView
        /// runs.
        /// </summary>
        public Publication(Adapters.RecycleViewAdapter mPublicationsActivityRecycleViewAdapter)
        {
            _mPublicationsRecycleViewAdapter = mPublicationsActivityRecycleViewAdapter;
        }

        /// <summary>
        /// Removes the title bar and makes the window background transparent, so only the inflated
        /// layout is visible. The title feature must be requested before the dialog gets its
        /// content.
        /// </summary>
        public override Dialog OnCreateDialog(Bundle? savedInstanceState)
        {
            var dialog = base.OnCreateDialog(savedInstanceState);
            dialog.Window?.RequestFeature(WindowFeatures.NoTitle);
            dialog.Window?.SetBackgroundDrawable(new ColorDrawable(Color.Transparent));

            return dialog;
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup? container, Bundle? savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);
            // Inflated without attaching it to the container, because the fragment attaches the
            // returned view itself.
            _mView = inflater.Inflate(Resource.Layout.dialog_publication, container, false);

            // References
            _mTextViewSurveyNamePublication = _mView.FindViewById<TextView?>(Resource.Id.textViewSurveyNamePublication);
            _mExitImageButton = _mView.FindViewById<ImageButton?>(Resource.Id.exitImageButton);
            _mTextViewSurveyDescriptionPublication = _mView.FindViewById<TextView?>(Resource.Id.textViewSurveyDescriptionPublication);
            _mTextViewPublicationNamePublication = _mView.FindViewById<TextView?>(Resource.Id.textViewPublicationNamePublication);
            _mTextViewPublicationNrOfAnswersPublication = _mView.FindViewById<TextView?>(Resource.Id.textViewPublicationNrOfAnswersPublication);
            _mTextViewPinCodeTextPublication = _mView.FindViewById<TextView?>(Resource.Id.textViewPinCodeTextPublication);
            _mEditTextPinCodePublication = _mView.FindViewById<EditText?>(Resource.Id.editTextPinCodePublication);
            _mTextViewSurveyNotDownloadedTextPublication = _mView.FindViewById<TextView?>(Resource.Id.textViewSurveyNotDownloadedTextPublication);
            _mButtonUploadAnswersPublication = _mView.FindViewById<Button?>(Resource.Id.buttonUploadAnswersPublication);
            _mButtonStartAnsweringPublication = _mView.FindViewById<Button?>(Resource.Id.buttonStartAnsweringPublication);
            
            // Texts
            _mTextViewSurveyNamePublication!.Text = JalbeLiaResources.GetStringResource("textViewSurveyInfoNameText") + SurveysInfo.SurveysInfoList[IndexResources.SurveyIndex].Name;
            // Each label is a localized prefix plus the value at the current indices. An index
            // outside the list throws here, before the dialog is shown.
            _mTextViewSurveyDescriptionPublication!.Text = JalbeLiaResources.GetStringResource("textViewSurveyInfoDescriptionText") + SurveysInfo.SurveysInfoList[IndexResources.SurveyIndex].Description;
            _mTextViewPublicationNamePublication!.Text = JalbeLiaResources.GetStringResource("textViewPublicationNameText") + Publications.PublicationsList[IndexResources.PublicationIndex].Name;
            // The count comes from the local DB, not from the NrOfAnswers field of the
            // publication.
            _mTextViewPublicationNrOfAnswersPublication!.Text = GetPublicationNrOfAnswers();
            _mTextViewPinCodeTextPublication!.Text = JalbeLiaResources.GetStringResource("textViewPinCodeText");
            // The not-downloaded notice is filled in only for surveys whose status is
            // NotDownloaded. Otherwise it is set to Gone so it takes no space in the layout.
            if (SurveysInfo.SurveysInfoList[IndexResources.SurveyIndex].Status == (int)JalbeLiaResources.SurveyInfoStatus.NotDownloaded)
                _mTextViewSurveyNotDownloadedTextPublication!.Text = JalbeLiaResources.GetStringResource("pinCodeSurveyNotDownloadedText");
            else
                _mTextViewSurveyNotDownloadedTextPublication!.Visibility = ViewStates.Gone;
            _mButtonUploadAnswersPublication!.Text = JalbeLiaResources.GetStringResource("buttonUploadAnswersPublicationActivityText");
            _mButtonStartAnsweringPublication!.Text = JalbeLiaResources.GetStringResource("buttonStartAnsweringPublicationActivityText");
            
            // Others
            _mSharedPreferences = PreferenceManager.GetDefaultSharedPreferences(Application.Context);
            // The editor is kept in a field so the start handler can save the pin without opening
            // a new one.
            _mSharedPreferencesEditor = _mSharedPreferences?.Edit();
            _mEditTextPinCodePublication!.Text = _mSharedPreferences?.GetString(_mPinCodeSharedPreferences, ""); // Read back the saved pincode
            // Focus goes to the pin box, which already holds the last saved pin or an empty
            // string.
            _mEditTextPinCodePublication.RequestFocus();
            // A survey that is not downloaded cannot be answered, so the start button is disabled
            // and given the disabled background colour.
            if (SurveysInfo.SurveysInfoList[IndexResources.SurveyIndex].Status == (int)JalbeLiaResources.SurveyInfoStatus.NotDownloaded)
            {
                _mButtonStartAnsweringPublication!.Enabled = false;
                _mButtonStartAnsweringPublication.Background = ContextCompat.GetDrawable(Application.Context, Resource.Color.buttonDisabledBg);
            }
            // When AreThereNoAnswers(false) returns true the upload button is disabled the same
            // way. An upload that succeeds with no failed sheets disables it again later.
            if (Publications.AreThereNoAnswers(false))
            {
                _mButtonUploadAnswersPublication!.Enabled = false;
                _mButtonUploadAnswersPublication.Background = ContextCompat.GetDrawable(Application.Context, Resource.Color.buttonDisabledBg);
            }

            // One dialog is created here and reused for both actions. Only its message changes
            // between them.
            AlertDialog.Builder builder = new AlertDialog.Builder(_mView.Context);
            _mProgressDialogPublication = builder.Create();
            _mProgressDialogPublication.SetCancelable(false);

            // Events
            _mButtonUploadAnswersPublication.Click += ButtonUploadPublicationAndAnswersPublicationActivityClick;
            // Handlers are attached last, after every field they read has been set.
            _mButtonStartAnsweringPublication!.Click += ButtonStartAnsweringPublicationActivityClick;
            _mExitImageButton.Click += ExitImageButtonClick;
            
            return _mView;
        }

        private void ExitImageButtonClick(object? sender, System.EventArgs e)
        {
            Dismiss();
        }

        /// <summary>
        /// Starts answering the selected publication. The survey opens on every path except a
        /// failed write of the header image, which keeps this dialog open with a toast.
        /// </summary>
        private async void ButtonStartAnsweringPublicationActivityClick(object? sender, System.EventArgs e)
        {
            // The pin must be exactly four characters and not all whitespace. For example "12 4"
            // passes, while "    " and "123" fail and only show the pinCodeWarning toast, with
            // nothing saved.
            if (!string.IsNullOrEmpty(_mEditTextPinCodePublication!.Text) && !string.IsNullOrWhiteSpace(_mEditTextPinCodePublication.Text) && _mEditTextPinCodePublication.Text.Length == 4)
            {
                _mProgressDialogPublication?.SetMessage(JalbeLiaResources.GetStringResource("downloadingStyleSheetHeaderMessage"));
                _mProgressDialogPublication?.Show();
                // The pin is saved before any network call, so it is kept even when reaching the
                // API fails. Apply writes to memory at once and to disk in the background.
                _mSharedPreferencesEditor!.PutString(_mPinCodeSharedPreferences, _mEditTextPinCodePublication.Text); // Saving the pincode
                _mSharedPreferencesEditor.Apply();
                var isApiReachableResult = await ApiFunctions.IsApiReachable();
                switch (isApiReachableResult)
                {
                    case ApiFunctions.ApiResultsType.Ok:
                        var getStyleSheetHeaderResult = await ApiFunctions.GetStyleSheetHeader();
                        // Any result other than "Ok" skips the image download and still opens the
                        // survey in the else branch.
                        if (getStyleSheetHeaderResult == "Ok")
                        {
                            // The header image is fetched from the URL that GetStyleSheetHeader
                            // stored in StyleSheetHeader.HeaderUrl.
                            var styleSheetHeaderimage = await ApiFunctions.GetImageBytes(StyleSheetHeader.HeaderUrl);
                            // BitmapFactory gives null for bytes it cannot decode. The check below
                            // treats that the same as a failed write.
                            var styleSheetHeaderbitmap = await BitmapFactory.DecodeByteArrayAsync(styleSheetHeaderimage, 0, styleSheetHeaderimage.Length);
                            // The file is named after the publication Id, so for an Id "abc" the
                            // result is StyleSheetHeaderPath + "abc.png", and a later download for
                            // the same publication overwrites it.
                            var headerStyleSheetHeaderFullPath = PathsResources.StyleSheetHeaderPath + Publications.PublicationsList[IndexResources.PublicationIndex].Id + ".png"; // file's name would be e.g publid...
                            // The folder is created before the FileStream opens, because
                            // FileMode.Create makes the file but not missing folders.
                            if (PathsResources.StyleSheetHeaderPath != null && !Directory.Exists(PathsResources.StyleSheetHeaderPath)) // If the path doesn't exist.
                                Directory.CreateDirectory(PathsResources.StyleSheetHeaderPath);
                            // The stream is disposed when this block ends, after the compress call
                            // has written the whole file.
                            await using (var fileStreamStyleSheetHeaderImage = new FileStream(headerStyleSheetHeaderFullPath, FileMode.Create))
                            {
                                // SurveyActivity is started and this dialog closed only when a
                                // bitmap exists and PNG compression into the file succeeds.
                                if (styleSheetHeaderbitmap != null && await styleSheetHeaderbitmap.CompressAsync(Bitmap.CompressFormat.Png, 100, fileStreamStyleSheetHeaderImage))
                                {
                                    _mView?.Context?.StartActivity(typeof(Activities.SurveyActivity));
                                    Dismiss();
                                }
                                else
                                {
                                    ShowToast(JalbeLiaResources.GetStringResource("failedSavingStyleSheetHeader"));
                                    JalbeLiaLogFile.JalbeLiaLogFile.SaveToJalbeLiaLogFile("Error save style sheet header image Publication dialog - ButtonStartAnsweringPublicationActivityClick");
                                }
                            }
                            // Frees the bitmap's pixel memory on both outcomes once the file
                            // stream is closed.
                            styleSheetHeaderbitmap?.Recycle();
                        }
                        else
                        {
                            // A plain "Failed" result shows no toast. Any other text is shown to
                            // the user as it is, and the survey still opens without a header.
                            if (getStyleSheetHeaderResult != "Failed")
                                ShowToast(getStyleSheetHeaderResult);
                            var publicationId = Publications.PublicationsList[IndexResources.PublicationIndex].Status ? Publications.PublicationsList[IndexResources.PublicationIndex].Id : Guid.Empty.ToString(); // If it's a local publication we don't have a valid publication id
                            JalbeLiaLogFile.JalbeLiaLogFile.SaveToJalbeLiaLogFile("Error get style sheet header publication dialog publication id = " + publicationId + "  Error = " + getStyleSheetHeaderResult);
                            _mView?.Context?.StartActivity(typeof(Activities.SurveyActivity));
                            Dismiss();
                        }
                        break;

                    // These two cases only log. Opening the survey for any result other than Ok
                    // happens after the switch.
                    case ApiFunctions.ApiResultsType.CanNotReachApi:
                        JalbeLiaLogFile.JalbeLiaLogFile.SaveToJalbeLiaLogFile("Can not reach API Publication dialog - ButtonStartAnsweringPublicationActivityClick");
                        break;

                    case ApiFunctions.ApiResultsType.NoInternetConnection:
                        JalbeLiaLogFile.JalbeLiaLogFile.SaveToJalbeLiaLogFile("There is no Internet connection Publication dialog - ButtonStartAnsweringPublicationActivityClick");
                        break;
                }

                // Covers every reachability result except Ok, including values the switch does not
                // list, so the survey opens even without the API.
                if (isApiReachableResult != ApiFunctions.ApiResultsType.Ok)
                {
                    _mView!.Context!.StartActivity(typeof(Activities.SurveyActivity));
                    Dismiss();
                }
                // Runs on every path through the valid-pin branch, even where the fragment has
                // already been dismissed.
                _mProgressDialogPublication!.Dismiss();
            }
            else
                ShowToast(JalbeLiaResources.GetStringResource("pinCodeWarning"));
        }
        
        /// <summary>
        /// Centred long toast. It uses the inflated view's context, so it only works after
        /// OnCreateView.
        /// </summary>
        private void ShowToast(string message)
        {
            var toast = Toast.MakeText(_mView!.Context, message, ToastLength.Long);
            toast?.SetGravity(GravityFlags.Center, 0, 0);
            toast?.Show();
        }

        /// <summary>
        /// Uploads the answers of the selected publication and chooses the upload route from the
        /// server's view of the survey and publication.
        /// </summary>
        private async void ButtonUploadPublicationAndAnswersPublicationActivityClick(object? sender, System.EventArgs e)
        {
            _mProgressDialogPublication!.SetMessage(JalbeLiaResources.GetStringResource("uploadToApiProgressDialogMessagePublicationActivity"));
            _mProgressDialogPublication.Show();
            var isApiReachableResult = await ApiFunctions.IsApiReachable();
            switch (isApiReachableResult)
            {
                case ApiFunctions.ApiResultsType.Ok:
                    // A null status means the API call itself failed. The progress dialog is
                    // dismissed here because the early return skips the dismiss at the end.
                    var getSurveyPublicationStatusResult = await ApiFunctions.GetSurveyPublicationStatus();
                    if (getSurveyPublicationStatusResult == null)
                    {
                        ShowToast(JalbeLiaResources.GetStringResource("failedGetSurveyPublicationStatus"));
                        _mProgressDialogPublication.Dismiss();
                        return;
                    }

                    // A missing survey takes priority whatever PublicationExist says: survey,
                    // publication and answers are uploaded together. If both exist only the
                    // answers go up. If the survey exists but the publication does not, the local
                    // publication is uploaded first and the answers follow only when that returns
                    // "Ok".
                    if (!getSurveyPublicationStatusResult.SurveyExist)
                        await UploadDeletedSurveyPublicationAnswers(true);
                    else if (getSurveyPublicationStatusResult.PublicationExist)
                        await UploadDeletedSurveyPublicationAnswers(false);
                    else
                    {
                        var uploadLocalPublication = await UploadLocalPublication();
                        switch (uploadLocalPublication)
                        {
                            case "Ok":
                                await UploadDeletedSurveyPublicationAnswers(false);
                                break;
                            // UploadLocalPublication has already shown a toast for this result, so
                            // it is only logged here.
                            case "DeleteUnsuccessful":
                                JalbeLiaLogFile.JalbeLiaLogFile.SaveToJalbeLiaLogFile("Failed to delete a local publication from DB publication dialog - ButtonUploadPublicationAndAnswersPublicationActivityClick");
                                break;
                            // Any other return value is already a message the user can read,
                            // either a localized string or a raw DB result.
                            default:
                                ShowToast(uploadLocalPublication);
                                break;
                        }
                    }
                    break;

                // Unlike the start flow, upload stops here with a toast, and nothing in the local
                // DB changes.
                case ApiFunctions.ApiResultsType.CanNotReachApi:
                    ShowToast(JalbeLiaResources.GetStringResource("canNotReachApi"));
                    JalbeLiaLogFile.JalbeLiaLogFile.SaveToJalbeLiaLogFile("Can not reach API publication dialog - ButtonUploadPublicationAndAnswersPublicationActivityClick");
                    break;

                case ApiFunctions.ApiResultsType.NoInternetConnection:
                    ShowToast(JalbeLiaResources.GetStringResource("noInternetConnection"));
                    JalbeLiaLogFile.JalbeLiaLogFile.SaveToJalbeLiaLogFile("There is no Internet connection publication dialog - ButtonUploadPublicationAndAnswersPublicationActivityClick");
                    break;
            }
            // Reached on every path except the early return for a null status.
            _mProgressDialogPublication.Dismiss();
        }

        /// <summary>
        /// Called only after answers were uploaded. A publication whose Status is already true has
        /// its saved DB row deleted. In every case the list entry is then marked true, its answer
        /// count is reloaded and its row is redrawn.
        /// </summary>
        private void UpdatePublicationStatus()
        {
            if (Publications.PublicationsList[IndexResources.PublicationIndex].Status)
            {
                var deletePublicationDbResult = DbFunctions.Delete(DbFunctions.DbTypes.Publication, Publications.PublicationsList[IndexResources.PublicationIndex]); // We want to delete the saved publication
                // A failed delete is shown and logged, but the in-memory entry is still updated
                // below.
                if (deletePublicationDbResult != DbFunctions.DbResultTypes.DeleteSuccessful.ToString())
                {
                    ShowToast(deletePublicationDbResult);
                    JalbeLiaLogFile.JalbeLiaLogFile.SaveToJalbeLiaLogFile("Error while deleting saved publication after uploading its answer publication dialog error= " + deletePublicationDbResult);
                }
            }
            
            Publications.PublicationsList[IndexResources.PublicationIndex].Status = true; // Update the publication status
            Publications.PublicationsList[IndexResources.PublicationIndex].NrOfAnswers = Publications.GetNrOfAnswers(); // Update the NrOfAnswers
            // Redraws only the row at PublicationIndex instead of the whole list.
            _mPublicationsRecycleViewAdapter!.NotifyItemChanged(IndexResources.PublicationIndex);
        }
        
        // Method with return type for uploading a publication
        private async Task<string> UploadLocalPublication()
        {
            // Returns "Ok" when the upload succeeds and the local publication row is deleted, or
            // when that row turns out to be gone or removed from several records. It returns
            // "DeleteUnsuccessful" when the delete fails, a localized message when the upload
            // fails, and the raw DB result for any other delete outcome. The caller switches on
            // these strings.
            var uploadLocalPublicationResult = await ApiFunctions.UploadLocalPublication();
            string deletePublicationDbResult;
            switch (uploadLocalPublicationResult)
            {
                case "Ok":
                    deletePublicationDbResult = DbFunctions.Delete(DbFunctions.DbTypes.Publication, Publications.PublicationsList[IndexResources.PublicationIndex]); // Because a represent a local survey with local publication which submitted successfully we delete its publication
                    if (deletePublicationDbResult == DbFunctions.DbResultTypes.DeleteSuccessful.ToString())
                    {
                        ShowToast(JalbeLiaResources.GetStringResource("deleteSurveyPublicationSuccessful"));
                        return ApiFunctions.ApiResultsType.Ok.ToString();
                    }
                    // Only the "Ok" case reaches the checks below, so deletePublicationDbResult is
                    // always assigned there.
                    break;
                
                case "Failed":
                    JalbeLiaLogFile.JalbeLiaLogFile.SaveToJalbeLiaLogFile("Failed to upload a publication publication dialog");
                    return JalbeLiaResources.GetStringResource("failedUploadSurveyPublication");
                
                default:
                    JalbeLiaLogFile.JalbeLiaLogFile.SaveToJalbeLiaLogFile("An error happened while uploading a local publication publication dialog = " + uploadLocalPublicationResult);
                    // The unknown upload result is used as the key of the string resource that is
                    // returned.
                    return JalbeLiaResources.GetStringResource(uploadLocalPublicationResult);
            }
            
            if (deletePublicationDbResult == DbFunctions.DbResultTypes.DeleteUnsuccessful.ToString())
            {
                ShowToast(JalbeLiaResources.GetStringResource("deleteSurveyPublicationUnsuccessful"));
                return DbFunctions.DbResultTypes.DeleteUnsuccessful.ToString();
            }
            
            // Treated as success, because no copy of the publication is left in the DB either way.
            if (deletePublicationDbResult == DbFunctions.DbResultTypes.ItemDeletedFromManyRecords.ToString())
            {
                ShowToast(JalbeLiaResources.GetStringResource("publicationObjectDeletedfromManyRecords"));
                JalbeLiaLogFile.JalbeLiaLogFile.SaveToJalbeLiaLogFile("The publication object has been removed from many records in the DB! publication dialog - UploadLocalPublication");
                return ApiFunctions.ApiResultsType.Ok.ToString();
            }
            
            // Also treated as success: the publication was uploaded and there is nothing left to
            // delete.
            if (deletePublicationDbResult == DbFunctions.DbResultTypes.ItemNotFoundToDelete.ToString())
            {
                ShowToast(JalbeLiaResources.GetStringResource("publicationObjectNotFoundToDelete"));
                JalbeLiaLogFile.JalbeLiaLogFile.SaveToJalbeLiaLogFile("There is no publication object in the DB to delete! publication dialog - UploadLocalPublication");
                return ApiFunctions.ApiResultsType.Ok.ToString();
            }

            // Any other delete result is logged and passed back as it is, and the caller shows it
            // as a toast.
            JalbeLiaLogFile.JalbeLiaLogFile.SaveToJalbeLiaLogFile("An error happened while deleting a publication publication dialog - UploadLocalPublication error = " + deletePublicationDbResult);
            return deletePublicationDbResult;
        }
        
        /// <summary>
        /// Uploads every stored answer sheet of the selected publication, either as a deleted
        /// survey with its publication or as plain answers. It then deletes from the DB the sheets
        /// the server reports as saved and tallies any delete problems for one summary toast.
        /// </summary>
        private async Task UploadDeletedSurveyPublicationAnswers(bool isDeletedSurvey)
        {
            // A result that is not a List of DbRespondent counts as a failed read. An empty list
            // stops the upload with its own toast.
            if (DbFunctions.GetAll(DbFunctions.DbTypes.Respondent, Publications.PublicationsList[IndexResources.PublicationIndex].Id, true) is not List<DbRespondent> respondents) 
            {
                ShowToast(JalbeLiaResources.GetStringResource("failedToGetPublicationAnswers"));
                JalbeLiaLogFile.JalbeLiaLogFile.SaveToJalbeLiaLogFile("Failed to get a publication answers from DB! publication dialog");
                return;
            }
            if (respondents.Count == 0)
            {
                ShowToast(JalbeLiaResources.GetStringResource("noAnswersInDbToUpload"));
                JalbeLiaLogFile.JalbeLiaLogFile.SaveToJalbeLiaLogFile("No answers in DB to upload! publication dialog");
                return;
            }
            var localAnswers = new Answers(respondents);
            // isDeletedSurvey picks the endpoint. Both fill the shared UploadSurveyAnswersResult
            // instance read below.
            string uploadAnswers = isDeletedSurvey ? await ApiFunctions.UploadDeletedSurvey(localAnswers) : await ApiFunctions.UploadSurveyAnswers(localAnswers); // If we want to upload the deleted survey or publication answers sheet
            switch (uploadAnswers)
            {
                case "Ok":
                    // For a deleted survey the three server flags are checked in order:
                    // ObjectRecieved, SurveySaved, PublicationSaved. The first false one shows its
                    // toast and breaks out of the switch, so no local rows are deleted.
                    if (isDeletedSurvey) // If we want to upload the deleted survey
                    {
                        if (!UploadSurveyAnswersResult.GetUploadSurveyAnswersResultInstance().ObjectRecieved)
                        {
                            ShowToast(JalbeLiaResources.GetStringResource("failedUploadingDeletedSurveyData"));
                            JalbeLiaLogFile.JalbeLiaLogFile.SaveToJalbeLiaLogFile("Uploading a deleted survey + current publication + its answers ObjectRecieved = false publication dialog");
                            break;
                        }
                    }
                    if (isDeletedSurvey && !UploadSurveyAnswersResult.GetUploadSurveyAnswersResultInstance().SurveySaved)
                    {
                        ShowToast(JalbeLiaResources.GetStringResource("failedSaveDeletedSurvey")); 
                        JalbeLiaLogFile.JalbeLiaLogFile.SaveToJalbeLiaLogFile("Uploading a deleted survey + current publication + its answers SurveySaved = false publication dialog");
                        break;
                    }
                    if (isDeletedSurvey && !UploadSurveyAnswersResult.GetUploadSurveyAnswersResultInstance().PublicationSaved)
                    {
                        ShowToast(JalbeLiaResources.GetStringResource("failedUploadDeletedSurveyPublication"));
                        JalbeLiaLogFile.JalbeLiaLogFile.SaveToJalbeLiaLogFile("Uploading a deleted survey + current publication + its answers PublicationSaved = false publication dialog");
                        break;
                    }
                    
                    // These counters collect delete results that were not DeleteSuccessful, from
                    // whichever branch below runs, and feed the summary after it.
                    var upDeleteNrCounter = 0;
                    var upMultipleDeleteNrCounter = 0;
                    var upNotFoundNrCounter = 0;
                    // With no failed sheets, every respondent loaded above is deleted from the DB.
                    if (UploadSurveyAnswersResult.GetUploadSurveyAnswersResultInstance().Failed.Count == 0)
                    {
                        for (var j = 0; j < respondents.Count; j++)
                        {
                            string deleteAnswersSheetDbResult = DbFunctions.Delete(DbFunctions.DbTypes.Respondent, respondents[j]); // We want to delete a sent answers sheet
                            if (deleteAnswersSheetDbResult != DbFunctions.DbResultTypes.DeleteSuccessful.ToString())
                            {
                                if (deleteAnswersSheetDbResult == DbFunctions.DbResultTypes.DeleteUnsuccessful.ToString())
                                    upDeleteNrCounter++;
                                else
                                {
                                    if (deleteAnswersSheetDbResult == DbFunctions.DbResultTypes.ItemDeletedFromManyRecords.ToString())
                                        upMultipleDeleteNrCounter++;
                                    else
                                    {
                                        if (deleteAnswersSheetDbResult == DbFunctions.DbResultTypes.ItemNotFoundToDelete.ToString())
                                            upNotFoundNrCounter++;
                                        else
                                        {
                                            ShowToast(deleteAnswersSheetDbResult);
                                            JalbeLiaLogFile.JalbeLiaLogFile.SaveToJalbeLiaLogFile("An error happened while trying to delete a respondent object from DB! publication dialog");
                                            // Leaves only the for loop, so the rest of the rows
                                            // stay in the DB, but the success toast and the status
                                            // update below still run.
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                        
                        ShowToast(JalbeLiaResources.GetStringResource("uploadAnswerSuccessful"));
                        // Disabled after a full upload even when some deletes reported problems.
                        _mButtonUploadAnswersPublication!.Enabled = false;
                        _mButtonUploadAnswersPublication.Background = ContextCompat.GetDrawable(Application.Context, Resource.Color.buttonDisabledBg);
                        UpdatePublicationStatus();
                    }
                    else
                    {
                        // With failures, the count goes in brackets before the message, for
                        // example "[2]" when two sheets failed.
                        ShowToast("[" + UploadSurveyAnswersResult.GetUploadSurveyAnswersResultInstance().Failed.Count + "]" + JalbeLiaResources.GetStringResource("failedUploadPublicationAnswers"));
                        JalbeLiaLogFile.JalbeLiaLogFile.SaveToJalbeLiaLogFile("[" + UploadSurveyAnswersResult.GetUploadSurveyAnswersResultInstance().Failed.Count + "] failed upload publication's answers publication dialog");

                        // Only the sheets listed in Saved are rebuilt as DbRespondent objects and
                        // deleted, so failed sheets stay in the DB for a later upload and the
                        // upload button stays enabled.
                        for (var r = 0; r < UploadSurveyAnswersResult.GetUploadSurveyAnswersResultInstance().Saved.Count; r++)
                        {
                            var deleteAnswersSheetDbResult = DbFunctions.Delete(DbFunctions.DbTypes.Respondent,
                                localAnswers.CreateDbRespondentObject(UploadSurveyAnswersResult.GetUploadSurveyAnswersResultInstance().Saved[r])); // We want to delete a successful uploaded respondent object
                            if (deleteAnswersSheetDbResult != DbFunctions.DbResultTypes.DeleteSuccessful.ToString())
                            {
                                if (deleteAnswersSheetDbResult == DbFunctions.DbResultTypes.DeleteUnsuccessful.ToString())
                                    upDeleteNrCounter++;
                                else
                                {
                                    if (deleteAnswersSheetDbResult == DbFunctions.DbResultTypes.ItemDeletedFromManyRecords.ToString())
                                        upMultipleDeleteNrCounter++;
                                    else
                                    {
                                        if (deleteAnswersSheetDbResult == DbFunctions.DbResultTypes.ItemNotFoundToDelete
                                                .ToString())
                                            upNotFoundNrCounter++;
                                        else
                                        {
                                            ShowToast(deleteAnswersSheetDbResult);
                                            JalbeLiaLogFile.JalbeLiaLogFile.SaveToJalbeLiaLogFile("An error happened while trying to delete a sucessful uploaded respondent object to API from DB! publication dialog");
                                            // Stops deleting the rest of the saved sheets, but the
                                            // publication status is still updated below.
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                        
                        UpdatePublicationStatus();
                    }
                    // Runs after either branch. For example one failed delete and two not found
                    // give a text that starts with the success message and the "but" string,
                    // followed by a "[1]" line and a "[2]" line.
                    if (upDeleteNrCounter != 0 || upMultipleDeleteNrCounter != 0 ||
                        upNotFoundNrCounter != 0)
                    {
                        StringBuilder stringDeleteResults = new StringBuilder(JalbeLiaResources.GetStringResource("uploadAnswerSuccessful")).Append(JalbeLiaResources.GetStringResource("but"));
                        if (upDeleteNrCounter != 0)
                            stringDeleteResults.Append("[" + upDeleteNrCounter + "]" + JalbeLiaResources.GetStringResource("deletePublicationAnswerUnsuccessful")).AppendLine();
                        if (upMultipleDeleteNrCounter != 0)
                            stringDeleteResults.AppendLine("[" + upMultipleDeleteNrCounter + "]" + JalbeLiaResources.GetStringResource("respondentObjectDeletedfromManyRecords")).AppendLine();
                        if (upNotFoundNrCounter != 0)
                            stringDeleteResults.AppendLine("[" + upNotFoundNrCounter + "]" + JalbeLiaResources.GetStringResource("respondentObjectNotFoundToDelete")).AppendLine();
                        ShowToast(stringDeleteResults.ToString());
                        JalbeLiaLogFile.JalbeLiaLogFile.SaveToJalbeLiaLogFile("There is at least failed on delete answer or warning while trying to delete from the DB! publication dialog = " + stringDeleteResults);
                    }
                    break;
                
                // Nothing is deleted locally, so the same sheets can be uploaded again.
                case "Failed":
                    ShowToast(JalbeLiaResources.GetStringResource("failedUploadPublicationAnswers"));
                    JalbeLiaLogFile.JalbeLiaLogFile.SaveToJalbeLiaLogFile("Failed to upload a publication's answers publication dialog");
                    break;
                
                default:
                    // Any other result string is shown to the user as it is.
                    ShowToast(uploadAnswers);
                    JalbeLiaLogFile.JalbeLiaLogFile.SaveToJalbeLiaLogFile("An error happened while uploading a publication's answers publication dialog");
                    break;
            }
        }
        
        /// <summary>
        /// The value GetAll returns when its last argument is false is turned into a number with
        /// Convert.ToInt64 and appended to the label. For example 3 gives the prefix followed by
        /// "3", and a null value gives "0".
        /// </summary>
        private string GetPublicationNrOfAnswers()
        {
            return JalbeLiaResources.GetStringResource("textViewPublicationNrOfAnswersDevice") + Convert.ToInt64(DbFunctions.GetAll(DbFunctions.DbTypes.Respondent, Publications.PublicationsList[IndexResources.PublicationIndex].Id, false));
        }
    }
}
