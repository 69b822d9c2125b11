/*
 * A dialog fragment that offers an app update. OnCreateDialog strips the title and background.
 * OnCreateView inflates the layout, fills texts from string resources and the AppVersion
 * singleton's Description, and wires two buttons. Update opens the store listing, then dismisses
 * the dialog and ends the process. Skip dismisses the dialog, but first, if the box is checked, it
 * stores the offered Version under "IgnoreVersionKey" in the default shared preferences. OnResume
 * sizes the window according to the device type.
 */
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.Fragment.App;
using AndroidX.Preference;
using JalbeLia.Data.Classes;
using JalbeLia.Data.Model;
using System;

namespace JalbeLia.Droid.Dialogs;

internal class UpdateApp : DialogFragment
{
    private TextView _mUpdateTitle;
    private TextView _mUpdateMessage;
    private TextView _mIgnoreText;
    private CheckBox _mIgnoreCheckBox;
    private Button _mSkipButton;
    private Button _mUpdateButton;
    private View _mView;
    private ISharedPreferences _mSharedPreferences;
    private ISharedPreferencesEditor _mSharedPreferencesEditor;

    public override Dialog OnCreateDialog(Bundle savedInstanceState)
    {
        var dialog = base.OnCreateDialog(savedInstanceState);

        // Window features have to be requested before the dialog's content is set, and the
        // fragment sets that content later.
        _ = dialog.Window?.RequestFeature(WindowFeatures.NoTitle);
        // A transparent window background means only the inflated layout draws a background.
        dialog.Window?.SetBackgroundDrawable(new ColorDrawable(Color.Transparent));

        return dialog;
    }

    public override View? OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
    {
        // The base view is discarded and replaced by the custom layout.
        _ = base.OnCreateView(inflater, container, savedInstanceState);

        _mView = inflater.Inflate(Resource.Layout.update_app, container, false);

        if (_mView != null)
        {
            _mUpdateTitle = _mView.FindViewById<TextView>(Resource.Id.updateAppTitle);
            _mUpdateMessage = _mView.FindViewById<TextView>(Resource.Id.updateAppMessage);
            _mIgnoreText = _mView.FindViewById<TextView>(Resource.Id.updateAppIgnoreText);
            _mIgnoreCheckBox = _mView.FindViewById<CheckBox>(Resource.Id.updateAppIgnoreCheckBox);
            _mSkipButton = _mView.FindViewById<Button>(Resource.Id.updateAppSkipButton);
            _mUpdateButton = _mView.FindViewById<Button>(Resource.Id.updateAppUpdateButton);

            // These fields are assigned only when inflation succeeds. The click handlers rely on
            // them being set.
            _mUpdateTitle.Text = JalbeLiaResources.GetStringResource("updateAppTitle");
            _mUpdateMessage.Text = AppVersion.GetAppVersionInstance().Description;
            _mIgnoreText.Text = JalbeLiaResources.GetStringResource("updateAppIgnoreText");
            _mSkipButton.Text = JalbeLiaResources.GetStringResource("skipButtonText");
            _mUpdateButton.Text = JalbeLiaResources.GetStringResource("updateButtonText");

            // Uses the application context's default preferences, which is where the ignored
            // version is written.
            _mSharedPreferences = PreferenceManager.GetDefaultSharedPreferences(global::Android.App.Application.Context);
            _mSharedPreferencesEditor = _mSharedPreferences.Edit();

            _mSkipButton.Click += SkipButtonClick;
            _mUpdateButton.Click += UpdateButtonClick;
        }

        return _mView;
    }

    private void UpdateButtonClick(object? sender, EventArgs e)
    {
        // This app's own package name, or an empty string if the view has no Context.
        var appPackageName = _mView.Context?.PackageName ?? "";

        try
        {
            var intent = new Intent(Intent.ActionView, global::Android.Net.Uri.Parse("market://details?id=" + appPackageName));
            // NewTask is needed because the activity is started from the application context
            // rather than an activity.
            _ = intent.AddFlags(ActivityFlags.NewTask);
            global::Android.App.Application.Context.StartActivity(intent);
        }
        catch
        {
            var intent = new Intent(Intent.ActionView, global::Android.Net.Uri.Parse("https://play.google.com/store/apps/details?id=" + appPackageName));
            _ = intent.AddFlags(ActivityFlags.NewTask);
            global::Android.App.Application.Context.StartActivity(intent);
        }

        Dismiss();

        // Ends the whole process right after the store opens, so no code after this runs.
        System.Environment.Exit(0);
    }

    private void SkipButtonClick(object? sender, EventArgs e)
    {
        // When unchecked, Skip leaves the preference untouched and only closes the dialog.
        if (_mIgnoreCheckBox.Checked)
        {
            // Apply writes asynchronously, before Dismiss returns control.
            _mSharedPreferencesEditor?.PutString("IgnoreVersionKey", AppVersion.GetAppVersionInstance().Version);
            _mSharedPreferencesEditor?.Apply();
        }

        Dismiss();
    }

    public override void OnResume()
    {
        // On tablets the width is the pixel width divided by density, applied as pixels. For
        // example, a 1600 px screen at density 2.0 gives an 800 px dialog, half the screen. Phones
        // use the full width. Height always wraps the content.
        if (Resources.GetBoolean(Resource.Boolean.isTablet))
        {
            Dialog.Window.SetLayout((int)(Resources.DisplayMetrics.WidthPixels / Resources.DisplayMetrics.Density), WindowManagerLayoutParams.WrapContent);
        }
        else
        {
            Dialog.Window.SetLayout(WindowManagerLayoutParams.MatchParent, WindowManagerLayoutParams.WrapContent);
        }

        // The layout is set first, then the base OnResume runs.
        base.OnResume();
    }
}
