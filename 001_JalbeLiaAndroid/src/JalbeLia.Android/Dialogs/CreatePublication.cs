/*
 * Shows a dialog that asks for a publication name and passes it to subscribers through an event.
 * OnCreateDialog removes the title bar and clears the window background, OnCreateView inflates the
 * layout, fills its texts from JalbeLiaResources and wires both buttons, and OnResume sizes the
 * window. The create button raises CreatePublicationEventHandler and closes the dialog only when
 * the name is not blank; otherwise it shows a toast, logs the case and leaves the dialog open. A
 * caller must subscribe before the user taps create, or the entered name is lost.
 */
using System;
using Android.App;
using Android.Content;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.Fragment.App;
using JalbeLia.Data.Classes;

namespace JalbeLia.Droid.Dialogs
{
    public class CreatePublication : DialogFragment
    {
        private TextView _mTextViewCreatePublicationTitleCreatePublication;
        private Google.Android.Material.TextField.TextInputLayout _mTextInputLayoutPublicationNameCreatePublication;
        private EditText _mEditTextPublicationNameCreatePublication;
        private Button _mButtonCreatePublicationCreatePublication;
        private Button _mButtonCancelCreatePublicationCreatePublication;
                
        /// <summary>
        /// Kept after inflation so the click handler can reach a Context for its toast.
        /// </summary>
        private global::Android.Views.View _mView;

        /// <summary>
        /// Raised only for a name that is not blank, and before the dialog is dismissed.
        /// </summary>
        public event EventHandler<CreatePublicationEvent> CreatePublicationEventHandler;

        public override global::Android.Views.View OnCreateView(global::Android.Views.LayoutInflater inflater, global::Android.Views.ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);
            _mView = inflater.Inflate(Resource.Layout.CreatePublication, container, false);

            _mTextViewCreatePublicationTitleCreatePublication = _mView.FindViewById<TextView>(Resource.Id.textViewCreatePublicationTitleCreatePublication);
            _mTextInputLayoutPublicationNameCreatePublication = _mView.FindViewById<Google.Android.Material.TextField.TextInputLayout>(Resource.Id.textInputLayoutPublicationNameCreatePublication);
            _mEditTextPublicationNameCreatePublication = _mView.FindViewById<EditText>(Resource.Id.editTextPublicationNameCreatePublication);
            _mButtonCreatePublicationCreatePublication = _mView.FindViewById<Button>(Resource.Id.buttonCreatePublicationCreatePublication);
            _mButtonCancelCreatePublicationCreatePublication = _mView.FindViewById<Button>(Resource.Id.buttonCancelCreatePublicationCreatePublication);

            _mTextViewCreatePublicationTitleCreatePublication.Text = JalbeLiaResources.GetStringResource("textViewCreatePublicationTitleCreatePublication");
            _mTextInputLayoutPublicationNameCreatePublication.Hint = JalbeLiaResources.GetStringResource("textViewPublicationNameText");
            _mButtonCreatePublicationCreatePublication.Text = JalbeLiaResources.GetStringResource("_buttonCreatePublicationCreatePublicationText");
            _mButtonCancelCreatePublicationCreatePublication.Text = JalbeLiaResources.GetStringResource("_buttonCancelCreatePublicationCreatePublicationText");
            // Handlers are attached to the freshly inflated buttons each time the view is created.
            _mButtonCreatePublicationCreatePublication.Click += ButtonCreatePublicationCreatePublicationClick;
            _mButtonCancelCreatePublicationCreatePublication.Click += _mButtonCancelCreatePublicationCreatePublicationClick;

            return _mView;
        }

        /// <summary>
        /// Runs on every resume, so the size is reapplied each time; on a 1080-pixel-wide screen
        /// the width becomes 2160 / 3 = 720 pixels, with integer division dropping any remainder,
        /// and the height follows the content.
        /// </summary>
        public override void OnResume()
        {
            //Set the with of the dialog to the 2/3 of the with of screen
            Dialog?.Window?.SetLayout((2 * Resources.DisplayMetrics.WidthPixels) / 3, ViewGroup.LayoutParams.WrapContent);
            base.OnResume();
        }

        public override Dialog OnCreateDialog(Bundle savedInstanceState)
        {
            Dialog mDialog = base.OnCreateDialog(savedInstanceState);
            // The title feature has to be requested before any content is set on the window, which
            // is why it is done here and not in OnCreateView.
            mDialog.Window?.RequestFeature(WindowFeatures.NoTitle);
            if (mDialog.Window is { } dialogWindow)
            {
                // Replaces the default window background, so only what the inflated layout draws
                // is visible.
                dialogWindow.SetBackgroundDrawable(new ColorDrawable(global::Android.Graphics.Color.Transparent));
            }

            return mDialog;
        }

        private void ButtonCreatePublicationCreatePublicationClick(object sender, EventArgs e)
        {
            // A name of only spaces such as "   " passes the first test but fails the second, so
            // it goes to the else branch.
            if ((!string.IsNullOrEmpty(_mEditTextPublicationNameCreatePublication?.Text)) && (!string.IsNullOrWhiteSpace(_mEditTextPublicationNameCreatePublication.Text)))
            {
                // The text is passed as typed, without trimming, so " Notes " keeps its spaces.
                this.CreatePublicationEventHandler?.Invoke(this, new CreatePublicationEvent(_mEditTextPublicationNameCreatePublication.Text));
                Dismiss();
            }
            else
            {
                
                Toast.MakeText(_mView.Context, JalbeLiaResources.GetStringResource("emptyPublicationNameCreatePublication"), ToastLength.Long).Show();
                JalbeLiaLogFile.JalbeLiaLogFile.SaveToJalbeLiaLogFile("Publication name is empty create publication dialog - ButtonCreatePublicationCreatePublicationClick");
            }
        }
        private void _mButtonCancelCreatePublicationCreatePublicationClick(object sender, EventArgs e)
        {
            Dismiss();
        }


    }

    /// <summary>
    /// Carries the entered name from the dialog to its subscribers.
    /// </summary>
    public class CreatePublicationEvent : EventArgs
    {
        public string PublicationName { get; set; }

        public CreatePublicationEvent(string publicationName)
        {
            PublicationName = publicationName;
        }
    }
}
