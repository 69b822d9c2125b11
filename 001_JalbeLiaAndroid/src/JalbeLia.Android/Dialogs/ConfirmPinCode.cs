/*
 * Dialog that asks for a four-digit PIN. If it matches the value stored in the default shared
 * preferences under the current user's public id, it stops the given timer and opens the
 * publications screen. The constructor that takes a timer and a SurveyActivity supplies that timer
 * and the activity whose focused view the keyboard is hidden from. The view is built in
 * OnCreateView, which also shows the keyboard and wires the buttons; the dialog size is set on
 * each resume.
 */
using AndroidX.AppCompat.App;
using Android.App;
using Android.Content;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Preferences;
using Android.Text;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using AndroidX.AppCompat.Widget;
using AndroidX.Core.Content.Res;
using Fragment = AndroidX.Fragment.App.Fragment;
using DialogFragment = AndroidX.Fragment.App.DialogFragment;
using JalbeLia.Android;
using JalbeLia.Data.API;
using JalbeLia.Data.Classes;
using JalbeLia.Data.Model;
using JalbeLia.Droid.Activities;
using JalbeLia.Droid.JalbeLiaLogFile;
using Object = Java.Lang.Object;
using Color = Android.Graphics.Color;
using Timer = System.Timers.Timer;

namespace JalbeLia.Droid.Dialogs;

internal class ConfirmPinCode: DialogFragment
{
	#region declarations
	/// <summary>
	/// This is the key, not the PIN: the stored PIN is looked up under the user's public id, which
	/// is read once when the dialog is constructed.
	/// </summary>
	private readonly string _mPinCodeSharedPreferences = User.GetUserInstance().PublicId;
	private TextView? _mTextViewPinCodeText;
	private EditText? _mEditTextPinCode;
	private Button? _mButtonOk;
	private Button? _mButtonCancel;
	private View? _mView;
	private ISharedPreferences? _mSharedPreferences;
	private readonly Timer? _mTimer;
	private readonly SurveyActivity _mSurveyActivity;
	#endregion
	#region constructor
	public ConfirmPinCode(){}
	public ConfirmPinCode(Timer timer,SurveyActivity surveyActivity)
	{
		_mTimer = timer;
		_mSurveyActivity = surveyActivity;
	}
	#endregion
	#region create properties
	/// <summary>
	/// Drops the title bar and makes the window background transparent, so only the inflated
	/// layout's own background shows.
	/// </summary>
	public override Dialog OnCreateDialog(Bundle? savedInstanceState)
	{
		var dialog= base.OnCreateDialog(savedInstanceState);
		dialog.Window?.RequestFeature(WindowFeatures.NoTitle);
		dialog.Window?.SetBackgroundDrawable(new ColorDrawable(Color.Transparent));
		return dialog;
	}
	#endregion
	#region create view
	public override View? OnCreateView(LayoutInflater inflater, ViewGroup? container, Bundle? savedInstanceState)
	{
		base.OnCreateView(inflater, container, savedInstanceState);
		//get view
		_mView = inflater.Inflate(Resource.Layout.dialog_confirmPinCode, container, false);
		//get resources
		_mTextViewPinCodeText = _mView?.FindViewById<TextView>(Resource.Id.textView_pinCodeText_ConfirmPinCodeDialog);
		_mEditTextPinCode = _mView?.FindViewById<EditText>(Resource.Id.editText_pinCode_ConfirmPinCodeDialog);
		_mButtonOk = _mView?.FindViewById<Button>(Resource.Id.button_ok_ConfirmPinCodeDialog);
		_mButtonCancel = _mView?.FindViewById<Button>(Resource.Id.button_cancel_ConfirmPinCodeDialog);
		// Texts, preferences, focus and click handlers are set only when all four views are found;
		// otherwise the view is returned unwired.
		if (_mTextViewPinCodeText != null)
		{
			if (_mButtonCancel != null)
			{
				if (_mButtonOk != null)
				{
					if (_mEditTextPinCode != null)
					{
						_mTextViewPinCodeText.Text= JalbeLiaResources.GetStringResource("textViewPinCodeText");
						_mButtonOk.Text = "OK";
						_mButtonCancel.Text = JalbeLiaResources.GetStringResource("_buttonCancelCreatePublicationCreatePublicationText");
						//shared preferences
						_mSharedPreferences = PreferenceManager.GetDefaultSharedPreferences(Application.Context);
						//focus on edit text
						_mEditTextPinCode.RequestFocus();
						ShowKeyboard();
						//events
						_mButtonOk.Click += ButtonOkClick;
						_mButtonCancel.Click += ButtonCancelClick;
					}
				}
			}
		}

		return _mView;
	}
	#endregion
	#region button events
	private void ButtonCancelClick(object? sender, EventArgs e)
	{
		HideKeyboard();
		Dismiss();
	}
	private void ButtonOkClick(object? sender, EventArgs e)
	{
		// Only non-blank input of exactly four characters is compared. A value missing from
		// preferences reads as empty and cannot match.
		if (!String.IsNullOrEmpty(_mEditTextPinCode?.Text) && !String.IsNullOrWhiteSpace(_mEditTextPinCode.Text) && _mEditTextPinCode.Text.Length ==4)
		{
			if (_mEditTextPinCode.Text.Equals(_mSharedPreferences.GetString(_mPinCodeSharedPreferences,"")))
			{
				_mTimer?.Stop();
				HideKeyboard();
				// Starting from the view's context launches PublicationsActivity from the hosting
				// activity.
				_mView?.Context?.StartActivity(typeof(PublicationsActivity));
				Dismiss();
			}
			else
			{
				Toast? toast=Toast.MakeText(Application.Context, JalbeLiaResources.GetStringResource("pinCodeWrong"), ToastLength.Long);
				toast?.SetGravity(GravityFlags.CenterHorizontal | GravityFlags.CenterVertical, 0, 0);
				toast?.Show();
			}
		}
		else
		{
			// Input that is too short, blank or empty gets the same wrong-PIN toast as a mismatch.
			Toast? toast = Toast.MakeText(Application.Context, JalbeLiaResources.GetStringResource("pinCodeWrong"), ToastLength.Long);
			toast?.SetGravity(GravityFlags.CenterHorizontal | GravityFlags.CenterVertical, 0, 0);
			toast?.Show();
		}
	}
	#endregion
	#region other events
	public override void OnResume()
	{
		// On tablets the width is the screen width divided by density, e.g. 1600 px at density 2.0
		// gives 800 px; phones use the full parent width. Height always wraps the content.
		if (Resources.GetBoolean(Resource.Boolean.isTablet))
		{
			if (Resources.DisplayMetrics != null)
			{
				if (Dialog?.Window != null) Dialog.Window.SetLayout((int) (Resources.DisplayMetrics.WidthPixels / Resources.DisplayMetrics.Density), ViewGroup.LayoutParams.WrapContent);
			}
		}
		else
		{
			if (Dialog?.Window != null) Dialog.Window.SetLayout(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
		}
		base.OnResume();
	}
	/// <summary>
	/// The keyboard is hidden on every dismissal, including the OK path, which has already hidden
	/// it.
	/// </summary>
	public override void OnDismiss(IDialogInterface dialog)
	{
		HideKeyboard();
		base.OnDismiss(dialog);
	}
	#endregion
	#region keyboard
	private void ShowKeyboard()
	{
		if (_mView != null && _mView.Context?.GetSystemService(Context.InputMethodService) is InputMethodManager inputManager)
		{
			var view = Activity?.CurrentFocus;
			if (view != null) inputManager?.ShowSoftInput(view, 0);
		}
	}
	private void HideKeyboard()
	{
		if (_mView != null && _mView.Context?.GetSystemService(Context.InputMethodService) is InputMethodManager inputManager)
		{
			// Uses the survey activity's focused view rather than this dialog's, so nothing
			// happens if that activity has no focus.
			var view = _mSurveyActivity?.CurrentFocus;
			if (view != null) inputManager?.HideSoftInputFromWindow(view.WindowToken, HideSoftInputFlags.None);
		}
	}
	#endregion
}
