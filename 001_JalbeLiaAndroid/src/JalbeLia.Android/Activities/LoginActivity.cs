/*
 * Launcher screen that prepares storage paths and the UI culture, then signs the user in against
 * the API. OnCreate must run SetPaths before any logging so that the log file path exists. It then
 * resolves a culture, fills the localized texts and starts an update check in the background. The
 * login button checks both fields, shows a blocking progress dialog, checks that the API is
 * reachable, authenticates, fetches the about text and opens the surveys screen. Errors are shown
 * in a styled snackbar and written to the log file.
 */
using Android.App;
using JalbeLia.Data.DB;
using JalbeLia.Data.Model;
using JalbeLia.Data.API;
using JalbeLia.Data.Classes;
using JalbeLia.Droid.JalbeLiaLogFile;
using AndroidX.Core.Content;
using AndroidX.Core.Text;
using Google.Android.Material.Snackbar;
using Google.Android.Material.TextField;
using JalbeLia.Droid.Dialogs;
using System.Globalization;
using Android.Content;
using Android.Content.PM;
using Android.Media;
using Android.OS;
using Android.Text;
using Android.Text.Method;
using Android.Util;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using AndroidX.Preference;
using Color = Android.Graphics.Color;
using Timer = System.Timers.Timer;

namespace JalbeLia.Android.Activities;

[Activity(MainLauncher = true, ScreenOrientation = ScreenOrientation.Portrait)]
public class LoginActivity : AndroidX.AppCompat.App.AppCompatActivity
{
	#region declarations
	/// <summary>
	/// Static, so the resolved culture outlives this activity instance; it is also handed to
	/// JalbeLiaResources.AppCultureInfo.
	/// </summary>
	private static CultureInfo? _mCultureInfoLoginActivity;
	private TextInputLayout? _mTextInputLayoutUsernameLoginActivity;
	private TextInputLayout? _mTextInputLayoutPasswordLoginActivity;
	private EditText? _mEditTextUsernameLoginActivity;
	private EditText? _mEditTextPasswordLoginActivity;
	private Button? _mButtonLoginLoginActivity;
	private TextView? _mTextViewPrivacyFooterLoginActivity;
	private TextView? _mTextViewFooterLoginActivity;
	/// <summary>
	/// Built with no buttons and made non-cancelable, so it blocks input while the API calls run.
	/// </summary>
	private AlertDialog? _mProgressDialogLoginActivity;
	private ISharedPreferences? _mSharedPreferences;
	#endregion
	#region dialog
	protected override void OnCreate(Bundle? savedInstanceState)
	{
		base.OnCreate(savedInstanceState);
		JalbeLiaResources.IsReleaseMode = true;
		// Paths must be set before the first log write below, because the logger skips writing
		// while its path is null.
		SetPaths();
		SetContentView(Resource.Layout.activity_login);
		//get app default local language
		try
		{
			// Android-style names with an underscore are turned into hyphen form, e.g. en_US
			// becomes en-US, so CultureInfo can parse them.
			JalbeLiaResources.OrginalAppCultureInfoName = CultureInfo.CurrentUICulture.Name.Replace('_', '-');
			_mCultureInfoLoginActivity = new CultureInfo(JalbeLiaResources.OrginalAppCultureInfoName);
			JalbeLiaLogFile.SaveToJalbeLiaLogFile($"System local language login activity = {JalbeLiaResources.OrginalAppCultureInfoName}");
		}
		catch
		{
			// If the name still cannot be used, any name containing sv falls back to sv-SE and
			// every other name to en-US.
			if (JalbeLiaResources.OrginalAppCultureInfoName != null && JalbeLiaResources.OrginalAppCultureInfoName.Contains("sv"))
			{
				_mCultureInfoLoginActivity = new CultureInfo("sv-SE");
			}
			else
			{
				_mCultureInfoLoginActivity = new CultureInfo("en-US");
			}
			JalbeLiaLogFile.SaveToJalbeLiaLogFile($"Custom lnaguage local login activity = {_mCultureInfoLoginActivity}");
		}
		//set culture properties for classes and resources
		JalbeLiaResources.AppCultureInfo = _mCultureInfoLoginActivity;
		//get resources
		_mTextInputLayoutUsernameLoginActivity = FindViewById<TextInputLayout>(Resource.Id.textInputLayout_username_loginActivity);
		_mTextInputLayoutPasswordLoginActivity = FindViewById<TextInputLayout>(Resource.Id.textInputLayout_password_loginActivity);
		_mEditTextUsernameLoginActivity = FindViewById<EditText>(Resource.Id.editText_username_loginActivity);
		_mEditTextPasswordLoginActivity = FindViewById<EditText>(Resource.Id.editText_password_loginActivity);
		_mButtonLoginLoginActivity = FindViewById<Button>(Resource.Id.button_login_loginActivity);
		_mTextViewPrivacyFooterLoginActivity = FindViewById<TextView>(Resource.Id.textView_privacyFooter_loginActivity);
		_mTextViewFooterLoginActivity = FindViewById<TextView>(Resource.Id.textView_footer_loginActivity);
		// Lets links inside the HTML footer texts be tapped.
		_mTextViewFooterLoginActivity.MovementMethod = LinkMovementMethod.Instance;
		_mTextViewPrivacyFooterLoginActivity.MovementMethod = LinkMovementMethod.Instance;
		_mTextInputLayoutUsernameLoginActivity.Hint = JalbeLiaResources.GetStringResource("_editTextUsernameHint");
		_mEditTextUsernameLoginActivity.Hint = JalbeLiaResources.GetStringResource("_editTextUsernameHint");
		_mTextInputLayoutPasswordLoginActivity.Hint = JalbeLiaResources.GetStringResource("_editTextPasswordHint");
		_mEditTextPasswordLoginActivity.Hint = JalbeLiaResources.GetStringResource("_editTextPasswordHint");
		_mButtonLoginLoginActivity.Text = JalbeLiaResources.GetStringResource("_buttonLoginText");
		//privacy
		_mTextViewPrivacyFooterLoginActivity.SetText(HtmlCompat.FromHtml(JalbeLiaResources.GetStringResource("footerPrivacyText"), HtmlCompat.FromHtmlModeLegacy), TextView.BufferType.Spannable);
		//footer
		_mTextViewFooterLoginActivity.SetText(HtmlCompat.FromHtml(JalbeLiaResources.GetStringResource($"footerText").Replace("YYYY", Data.Classes.DateTime.GetYear()),HtmlCompat.FromHtmlModeLegacy), TextView.BufferType.Spannable);
		//change text size depending on phone of tablet
		bool isTablet = Resources.GetBoolean(Resource.Boolean.isTablet);
		var textSize = _mButtonLoginLoginActivity.TextSize;
		// Footer text is scaled from the button's pixel size: a 48 px button gives 36 px on a
		// tablet and 24 px on a phone.
		switch (isTablet)
		{
			case true:
			{
				textSize = 3 * _mButtonLoginLoginActivity.TextSize / 4;
				break;
			}
			default:
			{
				textSize = _mButtonLoginLoginActivity.TextSize / 2;
				break;
			}
		}
		// Px is used because TextSize already returns pixels; passing the value as sp would scale
		// it twice.
		_mTextViewFooterLoginActivity.SetTextSize(ComplexUnitType.Px, textSize);
		_mTextViewPrivacyFooterLoginActivity.SetTextSize(ComplexUnitType.Px, textSize);
		//check for app update
		Task.Run(async () =>
		{
			// Runs off the UI thread, and errors are only logged, so a failed update check does
			// not stop the screen from loading.
			try
			{
				await CheckAppUpdate();
			}
			catch (Exception ex)
			{
				JalbeLiaLogFile.SaveToJalbeLiaLogFile($"Error CheckAppUpdate login activity = {ex}");
			}
		});
		//dialog
		var alertDialogBuilder = new global::Android.App.AlertDialog.Builder(this);
		_mProgressDialogLoginActivity = alertDialogBuilder.Create();
		_mProgressDialogLoginActivity?.SetMessage(JalbeLiaResources.GetStringResource("connectingToApiProgressDialogMessage"));
		_mProgressDialogLoginActivity?.SetCancelable(false);
		//events
		_mButtonLoginLoginActivity.Click += ButtonLoginClickLoginActivity;
	}
	#endregion
	#region check app update
	/// <summary>
	/// Shows the non-cancelable update dialog when the installed version name is lower than the
	/// version held by AppVersion. It is skipped if the user has stored that same version under
	/// IgnoreVersionKey. Nothing happens if the API is unreachable or the version request fails.
	/// </summary>
	private async Task CheckAppUpdate()
	{
		var checkResult = await ApiFunctions.IsApiReachable();
		if (checkResult != ApiFunctions.ApiResultsType.Ok) return;
		// Language is chosen from the current UI culture name: a name containing sv asks for
		// Swedish, every other name for English.
		var getVersionNameResult = await ApiFunctions.GetVersionName(ApiFunctions.OperatingSystem.Android, CultureInfo.CurrentUICulture.Name.Contains("sv") ? ApiFunctions.Language.Swedish : ApiFunctions.Language.English);
		if (getVersionNameResult == ApiFunctions.ApiResultsType.Failed)
		{
			JalbeLiaLogFile.SaveToJalbeLiaLogFile($"Error get version name login activity");
			return;
		}
		// Both versions are parsed as invariant-culture floats, and missing values become 0. For
		// example, installed 1.2 with latest 1.3 means an update is offered.
		var result = float.Parse(PackageManager?.GetPackageInfo(PackageName ?? "", 0)?.VersionName ?? "0",CultureInfo.InvariantCulture.NumberFormat);
		if (result < float.Parse(AppVersion.GetAppVersionInstance().Version ?? "0",CultureInfo.InvariantCulture.NumberFormat))
		{
			_mSharedPreferences = PreferenceManager.GetDefaultSharedPreferences(Application.Context);
			string ignoreVersion = _mSharedPreferences?.GetString("IgnoreVersionKey", "") ?? "";
			// With an ignored version stored, the dialog appears only if it differs from the
			// latest. Ignoring 1.3 while 1.3 is latest shows nothing; ignoring 1.2 shows the
			// dialog.
			if (!string.IsNullOrEmpty(ignoreVersion))
			{
				float ignore = float.Parse(ignoreVersion,CultureInfo.InvariantCulture.NumberFormat);
				if (!ignore.Equals(float.Parse(AppVersion.GetAppVersionInstance().Version ?? "0",CultureInfo.InvariantCulture.NumberFormat)))
				{
					var updateAppFragment = new UpdateApp { Cancelable = false };
					// This method runs on a thread-pool thread, so the fragment has to be shown
					// through RunOnUiThread.
					RunOnUiThread(() => updateAppFragment.Show(SupportFragmentManager, updateAppFragment.Tag));
				}
			}
			else
			{
				var updateAppFragment = new UpdateApp { Cancelable = false };
				RunOnUiThread(() => updateAppFragment.Show(SupportFragmentManager, updateAppFragment.Tag));
			}
		}
	}
	#endregion
	#region touch events
	/// <summary>
	/// Touches that reach the activity, meaning ones no view handled, close the soft keyboard
	/// before normal handling.
	/// </summary>
	public override bool OnTouchEvent(MotionEvent? e)
	{
		HideKeyboard();
		return base.OnTouchEvent(e);
	}
	#endregion
	#region keyboard events
	private void HideKeyboard()
	{
		// Hides the soft keyboard using the window token of each input layout that was found.
		if (GetSystemService(InputMethodService) is InputMethodManager inputManager)
		{
			if (_mTextInputLayoutUsernameLoginActivity != null) inputManager?.HideSoftInputFromWindow(_mTextInputLayoutUsernameLoginActivity.WindowToken, HideSoftInputFlags.None);
			if (_mTextInputLayoutPasswordLoginActivity != null) inputManager?.HideSoftInputFromWindow(_mTextInputLayoutPasswordLoginActivity.WindowToken, HideSoftInputFlags.None);
		}
	}
	#endregion
	#region os specific methods
	/// <summary>
	/// Creates the database, style sheet header and log folders under the MyDocuments folder and
	/// stores their paths in PathsResources for other code. Database tables are created right after
	/// their folder exists.
	/// </summary>
	private void SetPaths()
	{
		//database
		PathsResources.DbPath = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments), "Database/");
		if (!Directory.Exists(PathsResources.DbPath))
		{
			Directory.CreateDirectory(PathsResources.DbPath);
		}
		DbFunctions.CreateTables(PathsResources.DbPath);
		//style sheet headers
		PathsResources.StyleSheetHeaderPath = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments), "StyleSheetHeaders/");
		if (!Directory.Exists(PathsResources.StyleSheetHeaderPath))
		{
			Directory.CreateDirectory(PathsResources.StyleSheetHeaderPath);
		}
		//jalbelia log file
		PathsResources.JalbeLiaLogFilePath = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments), "JalbeLia","JalbeLiaLog.txt");
		if (!Directory.Exists(Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments), "JalbeLia")))
		{
			Directory.CreateDirectory(Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments), "JalbeLia"));	
		}
		// Registers the log file path with the media scanner so that it is indexed in the media
		// store.
		MediaScannerConnection.ScanFile(this, new[] {PathsResources.JalbeLiaLogFilePath}, null, null);
	}
	#endregion
	#region button events
	/// <summary>
	/// Needs both fields to be non-empty; otherwise it falls through to the empty-field snackbar.
	/// The progress dialog stays up for the whole API sequence and is dismissed once the
	/// reachability switch ends.
	/// </summary>
	private async void ButtonLoginClickLoginActivity(object? sender, EventArgs e)
	{
		HideKeyboard();
		if (!string.IsNullOrEmpty(_mEditTextUsernameLoginActivity?.Text))
		{
			if (!string.IsNullOrEmpty(_mEditTextPasswordLoginActivity?.Text))
			{
				_mProgressDialogLoginActivity?.Show();
				var isApiReachableResult= await ApiFunctions.IsApiReachable();
				switch (isApiReachableResult)
				{
					case ApiFunctions.ApiResultsType.Ok:
					{
						// The result is Ok on success and Failed for wrong credentials; any other
						// string is treated as an error message and shown as it is.
						var userAuthenticationResult = await ApiFunctions.UserAuthentication(_mEditTextUsernameLoginActivity.Text,_mEditTextPasswordLoginActivity.Text);
						switch (userAuthenticationResult)
						{
							case "Ok":
								var language = CultureInfo.CurrentUICulture.Name.Contains("sv") ? ApiFunctions.Language.Swedish : ApiFunctions.Language.English;
								//about text
								var aboutTextResult = await ApiFunctions.GetAboutText(language);
								// A missing about text does not block login: the list is replaced
								// by a single fallback message and the user still moves on.
								if (aboutTextResult != "Ok")
								{
									About.GetAboutInstance().AboutTextList=new List<string>{JalbeLiaResources.GetStringResource("unsuccessfulFetchAboutText")};
									ShowSnackbar(aboutTextResult);
									JalbeLiaLogFile.SaveToJalbeLiaLogFile($"Failed to get about text from the API login activity = {aboutTextResult}");
								}
								StartActivity(typeof(Droid.Activities.SurveysActivity));
								// Finish removes the login screen from the back stack, so going
								// back from the surveys screen does not return here.
								Finish();
								break;
							case "Failed":
								ShowSnackbar(JalbeLiaResources.GetStringResource("unsuccessfulLoginingin"));
								JalbeLiaLogFile.SaveToJalbeLiaLogFile($"Wrong username or password login activity");
								break;
							default:
								ShowSnackbar(userAuthenticationResult);
								JalbeLiaLogFile.SaveToJalbeLiaLogFile($"Error login authentication login activity = {userAuthenticationResult}");
								break;
						}

						break;
					}
					case ApiFunctions.ApiResultsType.CanNotReachApi:
						ShowSnackbar(JalbeLiaResources.GetStringResource("canNotReachApi"));
						JalbeLiaLogFile.SaveToJalbeLiaLogFile($"Can not reach API login activity");
						break;
					case ApiFunctions.ApiResultsType.NoInternetConnection:
						ShowSnackbar(JalbeLiaResources.GetStringResource("noInternetConnection"));
						JalbeLiaLogFile.SaveToJalbeLiaLogFile($"There is no Internet connection login activity");
						break;
				}
				_mProgressDialogLoginActivity?.Dismiss();
				// Returns so that a completed attempt does not also report an empty username or
				// password.
				return;
			}
		}
		ShowSnackbar(JalbeLiaResources.GetStringResource("emptyUsernameOrPassword"));
		JalbeLiaLogFile.SaveToJalbeLiaLogFile($"Empty username or password login activity");
	}
	#endregion
	#region system events
	/// <summary>
	/// Back asks for confirmation. Yes finishes the activity and ends the process with exit code 0;
	/// no just closes the dialog.
	/// </summary>
	public override void OnBackPressed()
	{
		var builder = new global::Android.App.AlertDialog.Builder(this);
		builder.SetTitle(JalbeLiaResources.GetStringResource("exitAlertDialogTitle"));
		builder.SetMessage(JalbeLiaResources.GetStringResource("exitAlertDialogMessage"));
		builder.SetPositiveButton(JalbeLiaResources.GetStringResource("exitAlertDialogYES"), (senderAlert, args) =>
		{
			Finish();
			System.Environment.Exit(0);
		});
		builder.SetNegativeButton(JalbeLiaResources.GetStringResource("exitAlertDialogNO"), (senderAlert, args) =>
		{
		});
		var alert = builder.Create();
		alert?.Show();
	}
	#endregion
	#region snackbar
	private void ShowSnackbar(string message)
	{
		// Uses the login layout's root RelativeLayout as the anchor and throws if it is absent.
		var rootview = FindViewById<RelativeLayout>(Resource.Id.relativeLayout_loginActivity) ?? throw new InvalidOperationException();
		var snackbar = Snackbar.Make(rootview, message, Snackbar.LengthLong);
		snackbar.View.SetBackgroundColor(new Color(ContextCompat.GetColor(this,Resource.Color.snackBarColor)));
		snackbar.SetActionTextColor(ContextCompat.GetColor(this, Resource.Color.snackBarTextColor));
		if (Resources != null)
		{
			int dp = 50;
			// 50 dp is converted to pixels for the current density, e.g. 100 px at density 2.0.
			// That value is the minimum height for both the bar and its text, and the text is
			// centred vertically.
			var px = (int)TypedValue.ApplyDimension(ComplexUnitType.Dip, dp, Resources.DisplayMetrics);
			var snackbarLayout = (Snackbar.SnackbarLayout)snackbar.View;
			snackbarLayout.SetMinimumHeight(px);
			var textView = snackbarLayout.FindViewById<TextView>(Resource.Id.snackbar_text);
			if (textView != null)
			{
				textView.SetMinimumHeight(px);
				textView.Gravity = GravityFlags.CenterVertical;
			}
		}
		snackbar.Show();
	}
	#endregion
}
