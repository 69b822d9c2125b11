// Stand-in of the Android host: the view tree (views keep their state; clicks and focus changes fire as on a
// device), windows, the layout and menu inflaters, menus and the input-method service. Nothing is drawn.
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Stub;
using Android.OS;
using Java.Lang;

namespace Android.Views
{
	public interface IViewParent
	{
		IViewParent? Parent { get; }

		void RequestDisallowInterceptTouchEvent(bool disallowIntercept);
	}

	public class View : Java.Lang.Object
	{
		public const int NoId = -1;
		private static readonly Binder _mWindowToken = new();
		private ViewStates _mVisibility = ViewStates.Visible;
		private bool _mFocusableInTouchMode, _mEnabled = true;
		internal bool Focused;
		internal IOnTouchListener? TouchListener;

		public View(Context? context) => Context = context;

		public Context? Context { get; }

		public Resources? Resources => Context?.Resources;

		public int Id { get; set; } = NoId;

		public Java.Lang.Object? Tag { get; set; }

		public IViewParent? Parent { get; internal set; }

		// a view that cannot take focus any more loses it
		public bool Enabled
		{
			get => _mEnabled;
			set
			{
				_mEnabled = value;
				if (!value) ClearFocus();
			}
		}

		public bool Focusable { get; set; }

		public bool FocusableInTouchMode
		{
			get => _mFocusableInTouchMode;
			set
			{
				_mFocusableInTouchMode = value;
				if (value) Focusable = true;
			}
		}

		public ViewStates Visibility
		{
			get => _mVisibility;
			set
			{
				_mVisibility = value;
				if (value != ViewStates.Visible) FindFocused()?.ClearFocus();
			}
		}

		public Drawable? Background { get; set; }

		public ColorStateList? BackgroundTintList { get; set; }

		public ViewGroup.LayoutParams? LayoutParameters { get; set; }

		/// <summary>
		/// Every view here returns the one shared token, whether or not it is attached; Android
		/// returns null while a view is not attached to a window.
		/// </summary>
		public IBinder? WindowToken => _mWindowToken;

		public SystemUiFlags SystemUiFlags { get; set; }

		public float ScaleX { get; set; } = 1f;

		public float ScaleY { get; set; } = 1f;

		/// <summary>
		/// Width and Height stay 0 because nothing is laid out; on Android they are the size from
		/// the last layout pass.
		/// </summary>
		public int Width => 0;

		public int Height => 0;

		public int MeasuredWidth { get; private set; }

		public int MeasuredHeight { get; private set; }

		public event EventHandler? Click;

		public event EventHandler<FocusChangeEventArgs>? FocusChange;

		public void SetBackgroundColor(Color color) => Background = new ColorDrawable(color);

		/// <summary>
		/// This does nothing here; Android keeps the minimum height and uses it when measuring.
		/// </summary>
		public void SetMinimumHeight(int minHeight)
		{
		}

		/// <summary>
		/// This does nothing here; Android stores the padding, which its padding getters and layout
		/// then use.
		/// </summary>
		public void SetPadding(int left, int top, int right, int bottom)
		{
		}

		public void SetOnTouchListener(IOnTouchListener? l) => TouchListener = l;

		// a click listener runs; CompoundButton toggles first
		public virtual bool PerformClick()
		{
			if (Click == null) return false;
			Click(this, EventArgs.Empty);
			return true;
		}

		// focus goes to views that take it in touch mode; the window's previous focus loses it first
		public bool RequestFocus()
		{
			// Focus is handled as if the device were always in touch mode, so a view that is only
			// Focusable gets none; outside touch mode, Android gives focus to any focusable view.
			if (!FocusableInTouchMode || !Enabled || !Shown) return false;
			if (Focused) return true;
			var root = this;
			while (root.Parent is View parent) root = parent;
			root.FindFocused()?.ClearFocus();
			Focused = true;
			FocusChange?.Invoke(this, new FocusChangeEventArgs(true));
			return true;
		}

		public void ClearFocus()
		{
			if (!Focused) return;
			Focused = false;
			FocusChange?.Invoke(this, new FocusChangeEventArgs(false));
		}

		public T? FindViewById<T>(int id) where T : View
		{
			var view = FindViewById(id);
			return view == null ? null : view as T ?? throw new InvalidCastException($"{view.GetType().Name} cannot be cast to {typeof(T).Name}");
		}

		public View? FindViewById(int id) => id == NoId ? null : Find(v => v.Id == id);

		public virtual void Draw(Canvas canvas)
		{
		}

		protected virtual void OnDraw(Canvas canvas)
		{
		}

		protected virtual void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
		{
		}

		protected void SetMeasuredDimension(int measuredWidth, int measuredHeight)
		{
			MeasuredWidth = measuredWidth;
			MeasuredHeight = measuredHeight;
		}

		protected virtual void OnSizeChanged(int w, int h, int oldw, int oldh)
		{
		}

		public virtual bool OnTouchEvent(MotionEvent? e) => false;

		// this view and its ancestors are visible
		internal bool Shown => _mVisibility == ViewStates.Visible && (Parent is not View parent || parent.Shown);

		// depth-first, pre-order, the view itself first (Android's findViewTraversal)
		internal virtual View? Find(Func<View, bool> match) => match(this) ? this : null;

		internal View? FindFocused() => Find(v => v.Focused);

		public interface IOnTouchListener
		{
			bool OnTouch(View? v, MotionEvent? e);
		}

		public class FocusChangeEventArgs : EventArgs
		{
			public FocusChangeEventArgs(bool hasFocus) => HasFocus = hasFocus;

			public bool HasFocus { get; }
		}
	}

	public abstract class ViewGroup : View, IViewParent
	{
		private readonly List<View> _mChildren = new();

		protected ViewGroup(Context? context) : base(context)
		{
		}

		public int ChildCount => _mChildren.Count;

		public View? GetChildAt(int index) => index >= 0 && index < _mChildren.Count ? _mChildren[index] : null;

		public void AddView(View? child)
		{
			if (child == null) throw new ArgumentException("Cannot add a null child view to a ViewGroup");
			if (child.Parent != null) throw new InvalidOperationException("The specified child already has a parent. You must call removeView() on the child's parent first.");
			_mChildren.Add(child);
			child.Parent = this;
		}

		public void RemoveAllViews()
		{
			foreach (var child in _mChildren) child.Parent = null;
			_mChildren.Clear();
		}

		internal void RemoveView(View child)
		{
			if (_mChildren.Remove(child)) child.Parent = null;
		}

		/// <summary>
		/// This does nothing here; Android records the flag and passes the request on to its
		/// parent.
		/// </summary>
		public void RequestDisallowInterceptTouchEvent(bool disallowIntercept)
		{
		}

		internal override View? Find(Func<View, bool> match)
		{
			if (match(this)) return this;
			foreach (var child in _mChildren)
				if (child.Find(match) is { } found) return found;
			return null;
		}

		public class LayoutParams : Java.Lang.Object
		{
			public const int MatchParent = -1;
			public const int WrapContent = -2;

			public LayoutParams(int width, int height)
			{
				Width = width;
				Height = height;
			}

			public int Width { get; set; }

			public int Height { get; set; }
		}
	}

	public class WindowManagerLayoutParams : ViewGroup.LayoutParams
	{
		public WindowManagerLayoutParams() : base(MatchParent, MatchParent)
		{
		}
	}

	public class LayoutInflater : Java.Lang.Object
	{
		private readonly Context? _mContext;

		private LayoutInflater(Context? context) => _mContext = context;

		public static LayoutInflater? From(Context? context) => new(context);

		public View? Inflate(int resource, ViewGroup? root, bool attachToRoot)
		{
			var view = AppResources.InflateLayout(_mContext, resource);
			// This returns the inflated view even when it was attached; Android returns the root
			// in that case. When Android gets a root but does not attach, it also gives the view
			// layout parameters from the root, which this skips.
			if (root != null && attachToRoot) root.AddView(view);
			return view;
		}
	}

	public class MenuInflater : Java.Lang.Object
	{
		private readonly Context _mContext;

		internal MenuInflater(Context context) => _mContext = context;

		public void Inflate(int menuRes, IMenu? menu)
		{
			if (menu is Menu target) AppResources.InflateMenu(_mContext, menuRes, target.Items);
		}
	}

	public interface IMenu
	{
		IMenuItem? GetItem(int index);

		IMenuItem? FindItem(int id);
	}

	public interface IMenuItem
	{
		int ItemId { get; }

		View? ActionView { get; }

		IMenuItem? SetTitle(ICharSequence? title);
	}

	public static class IMenuItemExtensions
	{
		public static IMenuItem? SetTitle(this IMenuItem self, string? title) => self.SetTitle(title == null ? null : new Java.Lang.String(title));
	}

	internal sealed class Menu : Java.Lang.Object, IMenu
	{
		internal readonly List<MenuItem> Items = new();

		public IMenuItem? GetItem(int index) => index >= 0 && index < Items.Count ? Items[index] : throw new IndexOutOfRangeException($"index {index}, size {Items.Count}");

		// Android's findItem looks into sub-menus too
		public IMenuItem? FindItem(int id) => Flatten(Items).FirstOrDefault(i => i.ItemId == id);

		internal static IEnumerable<MenuItem> Flatten(List<MenuItem> items) => items.SelectMany(i => new[] { i }.Concat(Flatten(i.SubItems)));
	}

	internal sealed class MenuItem : Java.Lang.Object, IMenuItem
	{
		internal readonly List<MenuItem> SubItems = new();
		internal string? Title;

		internal MenuItem(int itemId, View? actionView)
		{
			ItemId = itemId;
			ActionView = actionView;
		}

		public int ItemId { get; }

		public View? ActionView { get; }

		public IMenuItem? SetTitle(ICharSequence? title)
		{
			Title = title?.ToString();
			return this;
		}
	}

	public enum MotionEventActions
	{
		Down = 0,
		Up = 1,
		Move = 2,
		Cancel = 3
	}

	// the headless device dispatches no touch events: there is none to read
	public sealed class MotionEvent : Java.Lang.Object
	{
		private MotionEvent()
		{
		}

		public MotionEventActions Action => MotionEventActions.Cancel;

		public float GetY() => 0;
	}

	[Flags]
	public enum GravityFlags
	{
		CenterHorizontal = 1,
		CenterVertical = 16,
		Center = 17
	}

	public enum ViewStates
	{
		Visible = 0,
		Invisible = 4,
		Gone = 8
	}

	[Flags]
	public enum SystemUiFlags
	{
		LowProfile = 1,
		HideNavigation = 2,
		Fullscreen = 4,
		Immersive = 2048,
		ImmersiveSticky = 4096
	}

	[Flags]
	public enum WindowManagerFlags
	{
		Fullscreen = 1024
	}

	public enum WindowFeatures
	{
		NoTitle = 1
	}

	public enum FocusSearchDirection
	{
		Up = 33
	}

	[Flags]
	public enum WindowInsetsControllerAppearance
	{
		LightNavigationBars = 16
	}

	public enum WindowInsetsControllerBehavior
	{
		ShowTransientBarsBySwipe = 2
	}

	public sealed class WindowInsets : Java.Lang.Object
	{
		public static class Type
		{
			public static int SystemBars() => 7;
		}
	}

	public interface IWindowInsetsController
	{
		int SystemBarsBehavior { get; set; }

		void Hide(int types);

		void SetSystemBarsAppearance(int appearance, int mask);
	}

	// a window: the decor view holding the content frame (android.R.id.content); flags and insets are inert
	public abstract class Window : Java.Lang.Object
	{
		internal const int ContentId = 16908290;
		internal readonly Widget.FrameLayout Content;

		internal Window(Context context)
		{
			DecorView = new Widget.FrameLayout(context);
			Content = new Widget.FrameLayout(context) { Id = ContentId };
			((ViewGroup)DecorView).AddView(Content);
		}

		public View DecorView { get; }

		public IWindowInsetsController? InsetsController { get; } = new InsetsControllerImpl();

		public void SetFlags(WindowManagerFlags flags, WindowManagerFlags mask)
		{
		}

		/// <summary>
		/// This always returns true here; Android throws once content has been added to the window.
		/// </summary>
		public bool RequestFeature(WindowFeatures featureId) => true;

		public void SetBackgroundDrawable(Drawable? drawable)
		{
		}

		public void SetLayout(int width, int height)
		{
		}

		private sealed class InsetsControllerImpl : Java.Lang.Object, IWindowInsetsController
		{
			public int SystemBarsBehavior { get; set; }

			public void Hide(int types)
			{
			}

			public void SetSystemBarsAppearance(int appearance, int mask)
			{
			}
		}
	}

	internal sealed class PhoneWindow : Window
	{
		internal PhoneWindow(Context context) : base(context)
		{
		}
	}
}

namespace Android.Views.InputMethods
{
	public enum HideSoftInputFlags
	{
		None = 0
	}

	public enum ShowFlags
	{
		Implicit = 1
	}

	public enum ImeAction
	{
		Unspecified = 0,
		Done = 6
	}

	// there is no soft keyboard on the headless device
	public class InputMethodManager : Java.Lang.Object
	{
		public bool HideSoftInputFromWindow(IBinder? windowToken, HideSoftInputFlags flags) => windowToken != null;

		public bool ShowSoftInput(View? view, ShowFlags flags) => view != null;
	}
}
