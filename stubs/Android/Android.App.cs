// Stand-in of the Android host: activities (lifecycle run by the host's back stack), the application context,
// dialogs and the framework alert dialog, which keep what they show so the device can print it.
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.OS;
using Android.Stub;
using Android.Views;
using Android.Widget;

namespace Android.App
{
	[AttributeUsage(AttributeTargets.Class)]
	public sealed class ActivityAttribute : Attribute
	{
		public bool MainLauncher { get; set; }

		public bool NoHistory { get; set; }

		public ScreenOrientation ScreenOrientation { get; set; }

		public ConfigChanges ConfigurationChanges { get; set; }
	}

	public class Application : ContextWrapper
	{
		public static Context Context => Host.Application;
	}

	public class Activity : ContextThemeWrapper
	{
		internal bool Resumed, Finished;
		internal Views.Menu? OptionsMenu;

		public Activity() => Window = new PhoneWindow(this);

		public Window? Window { get; }

		public MenuInflater MenuInflater => new(this);

		public View? CurrentFocus => Window!.DecorView.FindFocused();

		internal ViewGroup Content => Window!.Content;

		internal bool NoHistory => GetType().GetCustomAttributes(typeof(ActivityAttribute), true) is [ActivityAttribute { NoHistory: true }];

		/// <summary>
		/// An override that never calls base.OnCreate keeps running here, whereas Android throws
		/// SuperNotCalledException.
		/// </summary>
		protected virtual void OnCreate(Bundle? savedInstanceState)
		{
		}

		protected virtual void OnResume()
		{
		}

		public virtual void OnBackPressed() => Finish();

		public virtual bool OnCreateOptionsMenu(IMenu? menu) => true;

		public virtual bool OnOptionsItemSelected(IMenuItem item) => false;

		public virtual bool OnTouchEvent(MotionEvent? e) => false;

		public virtual void OnUserInteraction()
		{
		}

		public virtual void OnConfigurationChanged(Configuration newConfig)
		{
		}

		public void SetContentView(int layoutResID)
		{
			Content.RemoveAllViews();
			Content.AddView(AppResources.InflateLayout(this, layoutResID));
		}

		public T? FindViewById<T>(int id) where T : View => Window!.DecorView.FindViewById<T>(id);

		public void RunOnUiThread(Action action)
		{
			// An action from an activity of an earlier host run is dropped silently, where Android
			// would still run it on the UI thread.
			if (Generation == Host.Generation) Host.OnUi(action);
		}

		public void Finish() => Host.OnUi(() => Host.Finish(this));

		// this activity and every one below it
		public void FinishAffinity() => Host.OnUi(() =>
		{
			foreach (var activity in Host.Stack.Take(Host.Stack.IndexOf(this) + 1).ToList()) Host.Finish(activity);
		});

		// onCreate, onResume, then the options menu, as AppCompat prepares it after the first layout
		internal void Launch()
		{
			OnCreate(null);
			if (Finished) return;
			Resume();
			if (Finished) return;
			var menu = new Views.Menu();
			if (OnCreateOptionsMenu(menu)) OptionsMenu = menu;
		}

		internal void Resume()
		{
			Resumed = true;
			OnResume();
		}
	}

	public class Dialog : Java.Lang.Object, IDialogInterface
	{
		internal readonly Context? Owner;
		internal bool Cancelable = true;
		internal View? ContentView;
		internal Action? Dismissed;
		// an alert dialog's title, message and buttons (positive, negative)
		internal string? Title, Message;
		internal readonly List<(int Which, string Text, EventHandler<DialogClickEventArgs>? Handler)> ButtonSpecs = new();
		internal readonly Dictionary<int, Button> Buttons = new();

		public Dialog(Context? context)
		{
			Owner = context;
			Window = new PhoneWindow(context ?? Host.Application);
		}

		public Window? Window { get; }

		public bool IsShowing { get; private set; }

		public void SetCancelable(bool flag) => Cancelable = flag;

		public void Show() => Host.OnUi(() =>
		{
			if (IsShowing) return;
			foreach (var (which, text, handler) in ButtonSpecs)
				if (!Buttons.ContainsKey(which))
				{
					var button = new Button(Owner) { Text = text };
					button.Click += (_, _) =>
					{
						handler?.Invoke(this, new DialogClickEventArgs(which));
						Dismiss();
					};
					Buttons[which] = button;
				}
			IsShowing = true;
			Host.Dialogs.Add(this);
		});

		public void Dismiss() => Host.OnUi(() =>
		{
			if (!IsShowing) return;
			IsShowing = false;
			Host.Dialogs.Remove(this);
			Dismissed?.Invoke();
		});

		internal Button? GetAlertButton(int whichButton) => Buttons.GetValueOrDefault(whichButton);
	}

	public class AlertDialog : Dialog
	{
		internal AlertDialog(Context? context) : base(context)
		{
		}

		public void SetMessage(string? message) => Message = message;

		public Button? GetButton(int whichButton) => GetAlertButton(whichButton);

		public class Builder : Java.Lang.Object
		{
			private readonly AlertSpec _mSpec;

			public Builder(Context? context) => _mSpec = new AlertSpec(context);

			public Builder? SetTitle(string? title) => _mSpec.Set(this, s => s.Title = title);

			public Builder? SetMessage(string? message) => _mSpec.Set(this, s => s.Message = message);

			public Builder? SetPositiveButton(string? text, EventHandler<DialogClickEventArgs>? handler) => _mSpec.Set(this, s => s.Buttons[DialogButtonType.Positive] = (text, handler));

			public Builder? SetNegativeButton(string? text, EventHandler<DialogClickEventArgs>? handler) => _mSpec.Set(this, s => s.Buttons[DialogButtonType.Negative] = (text, handler));

			public AlertDialog? Create() => _mSpec.Build(new AlertDialog(_mSpec.Context));
		}
	}

	// what an alert dialog builder collects (both the framework's and AppCompat's)
	internal sealed class AlertSpec
	{
		internal readonly Context? Context;
		internal string? Title, Message;
		internal bool Cancelable = true;
		internal readonly Dictionary<DialogButtonType, (string? Text, EventHandler<DialogClickEventArgs>? Handler)> Buttons = new();

		internal AlertSpec(Context? context) => Context = context;

		internal TBuilder Set<TBuilder>(TBuilder builder, Action<AlertSpec> change)
		{
			change(this);
			return builder;
		}

		// a button shows only with a text; positive first
		internal TDialog Build<TDialog>(TDialog dialog) where TDialog : Dialog
		{
			dialog.Title = Title;
			dialog.Message = Message;
			dialog.Cancelable = Cancelable;
			foreach (var (which, (text, handler)) in Buttons.OrderByDescending(b => b.Key))
				if (!string.IsNullOrEmpty(text)) dialog.ButtonSpecs.Add(((int)which, text, handler));
			return dialog;
		}
	}
}
