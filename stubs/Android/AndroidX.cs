// Stand-in of the Android host: the AndroidX libraries the app uses (AppCompat activity, action bar, toolbar and
// alert dialog, dialog fragments, RecyclerView with adapter and view holders, SwipeRefreshLayout, core helpers,
// preferences).
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.OS;
using Android.Stub;
using Android.Text;
using Android.Views;
using Android.Graphics.Drawables;

namespace AndroidX.AppCompat.App
{
	public class AppCompatActivity : AndroidX.Fragment.App.FragmentActivity
	{
		public ActionBar? SupportActionBar { get; private set; }

		public void SetSupportActionBar(AndroidX.AppCompat.Widget.Toolbar? toolbar) => SupportActionBar = toolbar == null ? null : new ActionBar(toolbar);

		public virtual bool OnSupportNavigateUp() => false;
	}

	// the action bar that a Toolbar stands for
	public class ActionBar : Java.Lang.Object
	{
		internal readonly AndroidX.AppCompat.Widget.Toolbar Toolbar;
		internal bool HomeAsUp;

		internal ActionBar(AndroidX.AppCompat.Widget.Toolbar toolbar) => Toolbar = toolbar;

		public string? Title
		{
			get => Toolbar.Title;
			set => Toolbar.Title = value;
		}

		/// <summary>
		/// The flag is only recorded here; AppCompat also shows the up arrow on the toolbar.
		/// </summary>
		public void SetDisplayHomeAsUpEnabled(bool showHomeAsUp) => HomeAsUp = showHomeAsUp;
	}

	public class AlertDialog : Dialog
	{
		internal AlertDialog(Context? context) : base(context)
		{
		}

		public void SetMessage(string? message) => Message = message;

		public class Builder : Java.Lang.Object
		{
			private readonly AlertSpec _mSpec;

			public Builder(Context context) => _mSpec = new AlertSpec(context);

			public Builder SetTitle(string? title) => _mSpec.Set(this, s => s.Title = title);

			public Builder SetMessage(string? message) => _mSpec.Set(this, s => s.Message = message);

			public Builder SetPositiveButton(string? text, EventHandler<DialogClickEventArgs>? handler) => _mSpec.Set(this, s => s.Buttons[DialogButtonType.Positive] = (text, handler));

			public Builder SetNegativeButton(string? text, EventHandler<DialogClickEventArgs>? handler) => _mSpec.Set(this, s => s.Buttons[DialogButtonType.Negative] = (text, handler));

			public Builder SetCancelable(bool cancelable) => _mSpec.Set(this, s => s.Cancelable = cancelable);

			public AlertDialog Create() => _mSpec.Build(new AlertDialog(_mSpec.Context));

			public AlertDialog Show()
			{
				var dialog = Create();
				dialog.Show();
				return dialog;
			}
		}
	}
}

namespace AndroidX.AppCompat.Widget
{
	public class Toolbar : ViewGroup
	{
		public Toolbar(Context? context) : base(context)
		{
		}

		public string? Title { get; set; }

		public Drawable? Logo { get; set; }

		public void SetTitleTextAppearance(Context? context, int resId)
		{
		}
	}
}

namespace AndroidX.Core.Content
{
	public static class ContextCompat
	{
		/// <summary>
		/// The context is not used; AndroidX resolves the colour through that context's resources
		/// and theme.
		/// </summary>
		public static int GetColor(Context context, int id) => AppResources.GetColor(id);

		public static Drawable? GetDrawable(Context context, int id) => AppResources.GetDrawable(id);
	}
}

namespace AndroidX.Core.Content.Res
{
	// imported by ConfirmPinCode, nothing of it is used
	public static class ResourcesCompat
	{
	}
}

namespace AndroidX.Core.Text
{
	public static class HtmlCompat
	{
		public const int FromHtmlModeLegacy = 0;

		/// <summary>
		/// The flags are ignored and the result is plain text; Android keeps spans for styling tags
		/// such as bold text or links.
		/// </summary>
		public static ISpanned FromHtml(string source, int flags) => new SpannedString(AppResources.HtmlToText(source));
	}
}

namespace AndroidX.Fragment.App
{
	public class FragmentActivity : Activity
	{
		public FragmentActivity() => SupportFragmentManager = new FragmentManager(this);

		public FragmentManager SupportFragmentManager { get; }
	}

	public class FragmentManager : Java.Lang.Object
	{
		internal readonly FragmentActivity Activity;
		internal readonly List<Fragment> Fragments = new();

		internal FragmentManager(FragmentActivity activity) => Activity = activity;
	}

	public class Fragment : Java.Lang.Object
	{
		public string? Tag { get; internal set; }

		public FragmentActivity? Activity { get; internal set; }

		public Resources Resources => Activity?.Resources ?? Android.Content.Res.Resources.Shared;

		public virtual View? OnCreateView(LayoutInflater inflater, ViewGroup? container, Bundle? savedInstanceState) => null;

		public virtual void OnResume()
		{
		}
	}

	public class DialogFragment : Fragment
	{
		private bool _mCancelable = true;

		public bool Cancelable
		{
			get => _mCancelable;
			set
			{
				_mCancelable = value;
				Dialog?.SetCancelable(value);
			}
		}

		public Dialog? Dialog { get; private set; }

		public virtual Dialog OnCreateDialog(Bundle? savedInstanceState) => new(Activity);

		// committed like a fragment transaction: on the UI thread, after the current work
		public void Show(FragmentManager manager, string? tag) => Host.Post(() =>
		{
			if (manager.Activity.Finished || manager.Activity.Generation != Host.Generation) return;
			Tag = tag;
			Activity = manager.Activity;
			manager.Fragments.Add(this);
			var dialog = Dialog = OnCreateDialog(null);
			dialog.SetCancelable(Cancelable);
			dialog.ContentView = OnCreateView(LayoutInflater.From(Activity)!, null, null);
			dialog.Dismissed = () => OnDismiss(dialog);
			dialog.Show();
			OnResume();
		});

		public void Dismiss() => Dialog?.Dismiss();

		public virtual void OnDismiss(IDialogInterface dialog) => Activity?.SupportFragmentManager.Fragments.Remove(this);
	}
}

namespace AndroidX.Preference
{
	public class PreferenceManager : Java.Lang.Object
	{
		/// <summary>
		/// The context is ignored and every call returns SharedPreferences.Default; Android picks a
		/// preferences file named after the context's package.
		/// </summary>
		public static ISharedPreferences? GetDefaultSharedPreferences(Context? context) => SharedPreferences.Default;
	}
}

namespace AndroidX.RecyclerView.Widget
{
	// every item has its row: the adapter's view holders, bound in order, are the children
	public class RecyclerView : ViewGroup
	{
		private readonly List<ViewHolder> _mHolders = new();
		private Adapter? _mAdapter;
		private LayoutManager? _mLayoutManager;
		private bool _mLayoutRequested;

		public RecyclerView(Context? context) : base(context)
		{
		}

		public bool HasFixedSize { get; set; }

		public void SetAdapter(Adapter? adapter)
		{
			_mAdapter?.Observers.Remove(this);
			_mHolders.Clear();
			RemoveAllViews();
			_mAdapter = adapter;
			adapter?.Observers.Add(this);
			RequestLayout();
		}

		public void SetLayoutManager(LayoutManager? layout)
		{
			_mLayoutManager = layout;
			RequestLayout();
		}

		// adapter changes show on the next layout pass
		internal void RequestLayout()
		{
			if (_mLayoutRequested) return;
			_mLayoutRequested = true;
			Host.PostFrame(Bind);
		}

		// no layout manager, no rows (as Android: "No layout manager attached; skipping layout")
		private void Bind()
		{
			_mLayoutRequested = false;
			if (_mAdapter == null || _mLayoutManager == null) return;
			var count = Math.Max(0, _mAdapter.ItemCount);
			while (_mHolders.Count > count)
			{
				RemoveView(_mHolders[^1].ItemView);
				_mHolders.RemoveAt(_mHolders.Count - 1);
			}
			for (var position = 0; position < count; position++)
			{
				if (position == _mHolders.Count)
				{
					var holder = _mAdapter.OnCreateViewHolder(this, _mAdapter.GetItemViewType(position));
					_mHolders.Add(holder);
					AddView(holder.ItemView);
				}
				_mHolders[position].AbsoluteAdapterPosition = position;
				_mAdapter.OnBindViewHolder(_mHolders[position], position);
			}
		}

		public abstract class Adapter : Java.Lang.Object
		{
			internal readonly List<RecyclerView> Observers = new();

			public abstract int ItemCount { get; }

			public abstract void OnBindViewHolder(ViewHolder holder, int position);

			public abstract ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType);

			public virtual int GetItemViewType(int position) => 0;

			public void NotifyDataSetChanged() => Observers.ForEach(r => r.RequestLayout());

			/// <summary>
			/// Any change notice, whatever its position, rebinds every row on the next frame;
			/// RecyclerView rebinds only the changed or inserted position and animates it.
			/// </summary>
			public void NotifyItemChanged(int position) => Observers.ForEach(r => r.RequestLayout());

			public void NotifyItemInserted(int position) => Observers.ForEach(r => r.RequestLayout());
		}

		public abstract class ViewHolder : Java.Lang.Object
		{
			protected ViewHolder(View itemView) => ItemView = itemView;

			public View ItemView { get; }

			public int AbsoluteAdapterPosition { get; internal set; } = -1;
		}

		public abstract class LayoutManager : Java.Lang.Object
		{
		}
	}

	public class LinearLayoutManager : RecyclerView.LayoutManager
	{
		public LinearLayoutManager(Context? context)
		{
		}
	}
}

namespace AndroidX.SwipeRefreshLayout.Widget
{
	public class SwipeRefreshLayout : ViewGroup
	{
		public const int Default = 1;

		public SwipeRefreshLayout(Context? context) : base(context)
		{
		}

		public bool Refreshing { get; set; }

		public event EventHandler? Refresh;

		/// <summary>
		/// This does nothing here, and neither does the colour scheme setter below; the real layout
		/// resizes and recolours its spinner.
		/// </summary>
		public void SetSize(int size)
		{
		}

		public void SetColorSchemeColors(params int[]? colors)
		{
		}

		// the user pulls the list down: only when it is not refreshing already
		internal void PullByUser()
		{
			if (!Enabled || Refreshing) return;
			Refreshing = true;
			Refresh?.Invoke(this, EventArgs.Empty);
		}
	}
}
