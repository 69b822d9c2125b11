// Stand-in of the Android host: the widgets. They keep their state (text, checked, progress, selection, ...) and
// fire their events as on a device; the internal *ByUser methods are what the device's user does to them.
using Android.Content;
using Android.Graphics;
using Android.Stub;
using Android.Text;
using Android.Text.Method;
using Android.Views;
using Android.Views.InputMethods;
using Java.Lang;

namespace Android
{
	// the framework's own resources (android.R)
	public sealed class Resource
	{
		public sealed class Layout
		{
			public const int SimpleSpinnerDropDownItem = 17367049;
		}
	}
}

namespace Android.Text
{
	[Flags]
	public enum InputTypes
	{
		ClassText = 1,
		ClassNumber = 2,
		TextFlagMultiLine = 131072
	}

	public class InputFilterLengthFilter : Java.Lang.Object, IInputFilter
	{
		private readonly int _mMax;

		public InputFilterLengthFilter(int max) => _mMax = max;

		// android.text.InputFilter.LengthFilter: keep what still fits
		public ICharSequence? FilterFormatted(ICharSequence? source, int start, int end, ISpanned? dest, int dstart, int dend)
		{
			var keep = _mMax - ((dest?.ToString() ?? "").Length - (dend - dstart));
			if (keep <= 0) return new Java.Lang.String("");
			return keep >= end - start ? null : new Java.Lang.String((source?.ToString() ?? "").Substring(start, keep));
		}
	}
}

namespace Android.Widget
{
	public enum Orientation
	{
		Horizontal = 0,
		Vertical = 1
	}

	public enum ToastLength
	{
		Long = 1
	}

	public enum LayoutRules
	{
		CenterInParent = 13
	}

	public class TextView : View
	{
		private string _mText = "";
		private IInputFilter[] _mFilters = [];

		public TextView(Context? context) : base(context)
		{
		}

		// setText runs the input filters, as Android's TextView does
		public string? Text
		{
			get => _mText;
			set => _mText = Filter(value ?? "", "", 0);
		}

		public ICharSequence? TextFormatted
		{
			get => new Java.Lang.String(_mText);
			set => Text = value?.ToString();
		}

		public string? Hint { get; set; }

		public float TextSize { get; set; } = 14f;

		/// <summary>
		/// The unit is ignored and the size stored as given, unlike Android, which converts it to
		/// pixels so that TextSize reads back in pixels.
		/// </summary>
		public void SetTextSize(Util.ComplexUnitType unit, float size) => TextSize = size;

		public GravityFlags Gravity { get; set; }

		public IMovementMethod? MovementMethod { get; set; }

		public InputTypes InputType { get; set; }

		public ImeAction ImeOptions { get; set; }

		public event EventHandler<EditorActionEventArgs>? EditorAction;

		public void SetText(ICharSequence? text, BufferType? type) => TextFormatted = text;

		/// <summary>
		/// Nothing of the color is kept in this stub, unlike Android, which draws the text in it.
		/// </summary>
		public void SetTextColor(Color color)
		{
		}

		/// <summary>
		/// The typeface and style are dropped here, while Android draws the text with them.
		/// </summary>
		public void SetTypeface(Typeface? tf, TypefaceStyle style)
		{
		}

		public void SetFilters(IInputFilter[]? filters) => _mFilters = filters ?? [];

		private string Filter(string source, string dest, int at)
		{
			foreach (var filter in _mFilters)
				if (filter.FilterFormatted(new Java.Lang.String(source), 0, source.Length, new SpannedString(dest), at, at) is { } replaced)
					source = replaced.ToString() ?? "";
			return source;
		}

		// the user clears the field and types the text key by key: number fields take digits only, filters see each key
		internal void TypeByUser(string text)
		{
			_mText = "";
			var isNumber = (InputType & (InputTypes.ClassText | InputTypes.ClassNumber)) == InputTypes.ClassNumber;
			foreach (var key in text)
				if (!isNumber || char.IsAsciiDigit(key))
					_mText += Filter(key.ToString(), _mText, _mText.Length);
			if ((InputType & InputTypes.TextFlagMultiLine) == 0)
				EditorAction?.Invoke(this, new EditorActionEventArgs(false, ImeOptions == ImeAction.Unspecified ? ImeAction.Done : ImeOptions));
		}

		public sealed class BufferType : Java.Lang.Object
		{
			public static BufferType? Spannable { get; } = new();
		}

		public class EditorActionEventArgs : EventArgs
		{
			public EditorActionEventArgs(bool handled, ImeAction actionId)
			{
				Handled = handled;
				ActionId = actionId;
			}

			public bool Handled { get; set; }

			public ImeAction ActionId { get; }
		}
	}

	public class EditText : TextView
	{
		public EditText(Context? context) : base(context) => FocusableInTouchMode = true;
	}

	public class Button : TextView
	{
		public Button(Context? context) : base(context)
		{
		}
	}

	public abstract class CompoundButton : Button
	{
		protected CompoundButton(Context? context) : base(context)
		{
		}

		public bool Checked { get; set; }

		internal virtual void Toggle() => Checked = !Checked;

		// a click toggles before the click listeners run
		public override bool PerformClick()
		{
			Toggle();
			return base.PerformClick();
		}
	}

	public class CheckBox : CompoundButton
	{
		public CheckBox(Context? context) : base(context)
		{
		}
	}

	public class RadioButton : CompoundButton
	{
		public RadioButton(Context? context) : base(context)
		{
		}

		// a radio button is not unchecked by a click
		internal override void Toggle() => Checked = true;
	}

	public class ImageView : View
	{
		internal object? Image;

		public ImageView(Context? context) : base(context)
		{
		}

		public void SetImageBitmap(Bitmap? bm) => Image = bm;

		// an unknown id shows nothing, as Android does
		public void SetImageResource(int resId) => Image = AppResources.Name(resId);
	}

	public class ImageButton : ImageView
	{
		public ImageButton(Context? context) : base(context)
		{
		}
	}

	public class ProgressBar : View
	{
		private int _mMax = 100, _mMin, _mProgress;
		private bool _mFromUser;

		public ProgressBar(Context? context) : base(context)
		{
		}

		public virtual int Max
		{
			get => _mMax;
			set
			{
				_mMax = System.Math.Max(value, _mMin);
				if (_mProgress > _mMax) SetProgressInternal(_mMax);
			}
		}

		public virtual int Min
		{
			get => _mMin;
			set
			{
				_mMin = System.Math.Min(value, _mMax);
				if (_mProgress < _mMin) SetProgressInternal(_mMin);
			}
		}

		public virtual int Progress
		{
			get => _mProgress;
			set => SetProgressInternal(value);
		}

		public virtual void SetProgress(int progress, bool animate) => SetProgressInternal(progress);

		// clamped to [Min, Max]; the change is reported only when the value changes
		private void SetProgressInternal(int progress)
		{
			progress = System.Math.Clamp(progress, Min, Max);
			if (progress == _mProgress) return;
			_mProgress = progress;
			OnProgressRefresh(progress, _mFromUser);
		}

		internal virtual void OnProgressRefresh(int progress, bool fromUser)
		{
		}

		// the user drags the thumb: through the (overridable) Progress setter, reported as fromUser
		internal void SetProgressByUser(int progress)
		{
			_mFromUser = true;
			try
			{
				Progress = progress;
			}
			finally
			{
				_mFromUser = false;
			}
		}
	}

	public abstract class AbsSeekBar : ProgressBar
	{
		protected AbsSeekBar(Context? context) : base(context)
		{
		}
	}

	public class SeekBar : AbsSeekBar
	{
		public SeekBar(Context? context) : base(context)
		{
		}

		public event EventHandler<ProgressChangedEventArgs>? ProgressChanged;

		internal override void OnProgressRefresh(int progress, bool fromUser) => ProgressChanged?.Invoke(this, new ProgressChangedEventArgs(this, progress, fromUser));

		public class ProgressChangedEventArgs : EventArgs
		{
			public ProgressChangedEventArgs(SeekBar seekBar, int progress, bool fromUser)
			{
				SeekBar = seekBar;
				Progress = progress;
				FromUser = fromUser;
			}

			public SeekBar SeekBar { get; }

			public int Progress { get; }

			public bool FromUser { get; }
		}
	}

	public interface ISpinnerAdapter
	{
		int Count { get; }
	}

	public class ArrayAdapter<T> : Java.Lang.Object, ISpinnerAdapter
	{
		private readonly IList<T> _mObjects;

		/// <summary>
		/// The context and the item layout id are ignored, unlike Android, which builds each
		/// drop-down row from that layout.
		/// </summary>
		public ArrayAdapter(Context context, int textViewResourceId, IList<T> objects) => _mObjects = objects;

		public int Count => _mObjects.Count;

		internal string? TextAt(int position) => _mObjects[position]?.ToString();
	}

	public abstract class AdapterView : ViewGroup
	{
		private int _mNotifiedPosition = -1;

		protected AdapterView(Context? context) : base(context)
		{
		}

		public int SelectedItemPosition { get; private protected set; } = -1;

		public event EventHandler<ItemSelectedEventArgs>? ItemSelected;

		// Android reports a new selection on the next layout pass, once
		private protected void ScheduleSelectionNotice() => Host.Post(() =>
		{
			if (SelectedItemPosition == _mNotifiedPosition) return;
			_mNotifiedPosition = SelectedItemPosition;
			if (SelectedItemPosition >= 0) ItemSelected?.Invoke(this, new ItemSelectedEventArgs(this, null, SelectedItemPosition, SelectedItemPosition));
		});

		public class ItemSelectedEventArgs : EventArgs
		{
			public ItemSelectedEventArgs(AdapterView parent, View? view, int position, long id)
			{
				Parent = parent;
				View = view;
				Position = position;
				Id = id;
			}

			public AdapterView Parent { get; }

			public View? View { get; }

			public int Position { get; }

			public long Id { get; }
		}
	}

	public abstract class AbsSpinner : AdapterView
	{
		private ISpinnerAdapter? _mAdapter;

		protected AbsSpinner(Context? context) : base(context)
		{
		}

		public ISpinnerAdapter? Adapter
		{
			get => _mAdapter;
			set
			{
				_mAdapter = value;
				SelectedItemPosition = value is { Count: > 0 } ? 0 : -1;
				ScheduleSelectionNotice();
			}
		}

		// the user picks an item from the drop-down
		internal void SelectByUser(int position)
		{
			if (position < 0 || position >= (Adapter?.Count ?? 0)) throw new ArgumentOutOfRangeException(nameof(position), $"the drop-down has {Adapter?.Count ?? 0} items");
			SelectedItemPosition = position;
			ScheduleSelectionNotice();
		}
	}

	public class Spinner : AbsSpinner
	{
		public Spinner(Context? context) : base(context)
		{
		}
	}

	public class FrameLayout : ViewGroup
	{
		public FrameLayout(Context? context) : base(context)
		{
		}
	}

	public class LinearLayout : ViewGroup
	{
		public LinearLayout(Context? context) : base(context)
		{
		}

		public Orientation Orientation { get; set; }

		public new class LayoutParams : ViewGroup.LayoutParams
		{
			public LayoutParams(int width, int height) : base(width, height)
			{
			}
		}
	}

	public class TableLayout : LinearLayout
	{
		public TableLayout(Context? context) : base(context) => Orientation = Orientation.Vertical;
	}

	public class TableRow : LinearLayout
	{
		public TableRow(Context? context) : base(context)
		{
		}
	}

	public class RelativeLayout : ViewGroup
	{
		public RelativeLayout(Context? context) : base(context)
		{
		}

		public new class LayoutParams : ViewGroup.LayoutParams
		{
			public LayoutParams(int width, int height) : base(width, height)
			{
			}

			/// <summary>
			/// The rule is not recorded in this stub, unlike Android, whose RelativeLayout places
			/// the child by it.
			/// </summary>
			public void AddRule(LayoutRules verb)
			{
			}
		}
	}

	public class ScrollView : FrameLayout
	{
		public ScrollView(Context? context) : base(context)
		{
		}

		/// <summary>
		/// Nothing scrolls and true is always given back, whatever the direction, unlike Android,
		/// which moves to the top or bottom edge.
		/// </summary>
		public bool FullScroll(FocusSearchDirection direction) => true;
	}

	public class HorizontalScrollView : FrameLayout
	{
		public HorizontalScrollView(Context? context) : base(context)
		{
		}
	}

	public class SearchView : FrameLayout
	{
		private string _mQuery = "";

		public SearchView(Context? context) : base(context)
		{
		}

		public string? Query => _mQuery;

		public event EventHandler<QueryTextChangeEventArgs>? QueryTextChange;

		// a changed query text is reported, as the search field's text watcher does
		public void SetQuery(string? query, bool submit)
		{
			query ??= "";
			if (query == _mQuery) return;
			_mQuery = query;
			QueryTextChange?.Invoke(this, new QueryTextChangeEventArgs(false, query));
		}

		public void OnActionViewCollapsed() => SetQuery("", false);

		public class QueryTextChangeEventArgs : EventArgs
		{
			public QueryTextChangeEventArgs(bool handled, string? newText)
			{
				Handled = handled;
				NewText = newText;
			}

			public bool Handled { get; set; }

			public string? NewText { get; }
		}
	}

	public class Toast : Java.Lang.Object
	{
		private readonly string? _mText;

		private Toast(string? text) => _mText = text;

		public static Toast? MakeText(Context? context, string? text, ToastLength duration) => new(text);

		public void SetGravity(GravityFlags gravity, int xOffset, int yOffset)
		{
		}

		public void Show() => Host.Shown("Toast", _mText);
	}
}

namespace Android.Webkit
{
	public class WebSettings : Java.Lang.Object
	{
		public bool AllowFileAccess { get; set; }
	}

	public class WebView : ViewGroup
	{
		internal string? Data;

		public WebView(Context? context) : base(context)
		{
		}

		public WebSettings Settings { get; } = new();

		/// <summary>
		/// Only the markup is kept, and the base URL, MIME type, encoding and history URL play no
		/// part, unlike Android, which renders the page with them.
		/// </summary>
		public void LoadDataWithBaseURL(string? baseUrl, string data, string? mimeType, string? encoding, string? historyUrl) => Data = data;
	}
}
