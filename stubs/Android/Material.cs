// Stand-in of the Android host: the Material components the app uses (snackbar, floating action button, text
// input layout); a shown snackbar is kept for the device to print.
using Android.Content;
using Android.Stub;
using Android.Views;
using Android.Widget;

namespace Google.Android.Material.Snackbar
{
	public abstract class BaseTransientBottomBar : Java.Lang.Object
	{
		public const int LengthLong = 0;

		private protected BaseTransientBottomBar(View view) => View = view;

		public View View { get; }

		// the message is the layout's text view
		public void Show() => Host.Shown("Snackbar", (View as ViewGroup)?.GetChildAt(0) is TextView message ? message.Text : null);
	}

	public sealed class Snackbar : BaseTransientBottomBar
	{
		// Material's message view has the id snackbar_text
		private Snackbar(Context? context, string text) : base(new SnackbarLayout(context)) =>
			((SnackbarLayout)View).AddView(new TextView(context) { Id = AppResources.Id("id", "snackbar_text"), Text = text });

		public static Snackbar Make(View view, string text, int duration) => new(view.Context, text);

		public Snackbar SetActionTextColor(int color) => this;

		public class SnackbarLayout : FrameLayout
		{
			public SnackbarLayout(Context? context) : base(context)
			{
			}
		}
	}
}

namespace Google.Android.Material.FloatingActionButton
{
	public class FloatingActionButton : ImageButton
	{
		public const int SizeMini = 1;

		public FloatingActionButton(Context? context) : base(context)
		{
		}

		public int Size { get; set; }
	}
}

namespace Google.Android.Material.TextField
{
	public class TextInputLayout : LinearLayout
	{
		public TextInputLayout(Context? context) : base(context) => Orientation = Orientation.Vertical;

		public string? Hint { get; set; }
	}

	public class TextInputEditText : EditText
	{
		public TextInputEditText(Context? context) : base(context)
		{
		}
	}
}
