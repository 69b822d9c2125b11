/*
 * Shows a confirmation message with a five-second countdown, then clears the task and starts
 * SurveyActivity again. OnCreate loads and scales a header image for the current publication and
 * starts a one-second timer. It also builds the message from a '#'-separated string resource. Each
 * timer tick decrements the shared counter and redraws the text on the UI thread. When the counter
 * reaches zero, the tick stops the timer and restarts the survey. The back button is ignored, so
 * the countdown is the only way out.
 */
using Android.App;
using Android.Content.PM;
using Android.Graphics;
using Android.OS;
using Android.Widget;
using JalbeLia.Android.Activities;
using JalbeLia.Data.Classes;
using JalbeLia.Data.Model;
using System;
using System.Text;
using System.Timers;

namespace JalbeLia.Droid.Activities;

[Activity(ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation)]
public class ConfirmationActivity : BaseActivity
{
    private TextView? _mConfirmationTextView;
    private ImageView? _mHeaderImageView;
    private System.Timers.Timer? _mTimer;

    /// <summary>
    /// Seconds left, shown in square brackets. It is decremented on every tick, and the restart
    /// happens when it reaches 0.
    /// </summary>
    private int _mRestartTime = 5;

    private StringBuilder? _mConfirmationTextString;

    protected override void OnCreate(Bundle? savedInstanceState)
    {
        base.OnCreate(savedInstanceState);

        SetContentView(Resource.Layout.activity_confirmation);

        _mConfirmationTextView = FindViewById<TextView>(Resource.Id.confirmationTextView);
        _mHeaderImageView = FindViewById<ImageView>(Resource.Id.headerImage);

        try
        {
            // The path is the header folder, then the Id of the publication at PublicationIndex,
            // then ".png". A null list gives a path ending in just ".png". A bad index throws, and
            // the catch shows the fallback drawable. A missing file makes DecodeFile return null,
            // so no image is set.
            var headerImageUri = PathsResources.StyleSheetHeaderPath + Publications.PublicationsList?[IndexResources.PublicationIndex].Id + ".png";

            var headerImageBitmap = BitmapFactory.DecodeFile(headerImageUri);

            if (headerImageBitmap != null)
            {
                // Doubles the image, then caps each side at 3379 while keeping the aspect ratio.
                // For example, a 2000x1000 file becomes 4000x2000, and the width cap turns that
                // into 3379 by 4000*... no: height 2000*3379/4000 = 1689 (integer division), width
                // 3379.
                var headerImageWidth = 2 * headerImageBitmap.Width;
                var headerImageHeight = 2 * headerImageBitmap.Height;

                if (headerImageWidth > 3379)
                {
                    headerImageHeight = headerImageHeight * 3379 / headerImageWidth;
                    headerImageWidth = 3379;
                }

                if (headerImageHeight > 3379)
                {
                    headerImageWidth = headerImageWidth * 3379 / headerImageHeight;
                    headerImageHeight = 3379;
                }

                _mHeaderImageView?.SetImageBitmap(Bitmap.CreateScaledBitmap(headerImageBitmap, headerImageWidth, headerImageHeight, true));
            }

            // The scaled copy is already in the view, so the decoded original is released here.
            headerImageBitmap?.Recycle();
        }
        catch
        {
            // Any exception while loading or scaling falls back to the bundled drawable.
            _mHeaderImageView?.SetImageResource(Resource.Drawable.noun_cool_64_519147);
        }

        // System.Timers.Timer raises Elapsed on a thread-pool thread, not the UI thread, which is
        // why the handler marshals its view update.
        _mTimer = new System.Timers.Timer
        {
            Interval = 1000
        };

        _mTimer.Elapsed += OnTimedEvent;

        _mTimer.Start();

        var confirmationSubmitAnswerText = JalbeLiaResources.GetStringResource("confirmationSubmitAnswerText").Split('#');

        _mConfirmationTextString = new StringBuilder();

        // Joins the pieces with line breaks and puts none after the last one, so "A#B" becomes
        // "A", a newline, then "B".
        for (var i = 0; i < confirmationSubmitAnswerText.Length; i++)
        {
            if (i == confirmationSubmitAnswerText.Length - 1)
                _mConfirmationTextString.Append(confirmationSubmitAnswerText[i]);
            else
                _mConfirmationTextString.Append(confirmationSubmitAnswerText[i]).AppendLine();
        }

        if (_mConfirmationTextView != null)
        {
            // The layout is the message, the seconds left in brackets such as [5], then the
            // seconds suffix resource.
            _mConfirmationTextView.Text = $"{_mConfirmationTextString}[{_mRestartTime}]{JalbeLiaResources.GetStringResource("confirmationSubmitAnswerSeconds")}";
        }
    }

    private void OnTimedEvent(object? sender, ElapsedEventArgs e)
    {
        // Runs on the timer thread. Only the text update is posted to the UI thread.
        _mRestartTime--;

        RunOnUiThread(() =>
        {
            if (_mConfirmationTextView != null)
            {
                _mConfirmationTextView.Text = $"{_mConfirmationTextString}[{_mRestartTime}]{JalbeLiaResources.GetStringResource("confirmationSubmitAnswerSeconds")}";
            }
        });

        // FinishAffinity closes this activity and those below it in the task before SurveyActivity
        // starts, so Back from the survey cannot return here.
        if (_mRestartTime == 0)
        {
            _mTimer?.Stop();

            FinishAffinity();

            StartActivity(typeof(SurveyActivity));
        }
    }

    protected override void OnResume()
    {
        base.OnResume();

        // Called on every resume, not only at creation, so it runs again whenever the activity
        // returns to the foreground.
        HideNavigationBar();
    }

    /// <summary>
    /// Empty on purpose. Swallowing Back keeps the user on this screen until the countdown restarts
    /// the survey.
    /// </summary>
    public override void OnBackPressed() { }
}
