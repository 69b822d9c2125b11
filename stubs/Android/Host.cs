// Stand-in of the Android host: the host itself. One UI thread (a SynchronizationContext that queues work), the
// activity back stack, the open dialogs, what was shown (toasts, snackbars, intents), and the public API through
// which the device starts the app, acts as its user and reads the screen.
using System.Diagnostics;
using System.Reflection;
using System.Reflection.Metadata;
using System.Reflection.PortableExecutable;
using System.Text;
using Android.App;
using Android.Content;
using Android.Views;
using Android.Webkit;
using Android.Widget;
using AndroidX.AppCompat.App;
using AndroidX.AppCompat.Widget;
using AndroidX.RecyclerView.Widget;
using AndroidX.SwipeRefreshLayout.Widget;
using Google.Android.Material.TextField;
using Activity = Android.App.Activity;

namespace Android.Stub
{
	public static class Host
	{
		private const int HomeId = 16908332;
		private static UiLoop _mLoop = new();
		private static int _mPendingLaunches;
		private static int _mAppWorkers, _mAppWorkStarted, _mAppWorkSeen = -1, _mQuietLooks;
		[ThreadStatic] private static bool _mRunsAppWork;
		// the app's mark: code run by the UI loop carries it in its execution context, and so does the work it puts
		// on the thread pool (Task.Run, continuations, timers), which is how a worker running the app's work is seen
		internal static readonly AsyncLocal<object?> AppMark = new(AppMarkChanged);
		private static readonly List<string> _mMessages = new();
		internal static readonly List<Activity> Stack = new();
		internal static readonly List<Dialog> Dialogs = new();
		internal static int Generation;
		internal static Context Application = new Android.App.Application();

		static Host() => DiagnosticListener.AllListeners.Subscribe(new HttpWatch());

		#region public API

		// where the app's binaries, Resources/ and AndroidManifest.xml are
		public static string AppDirectory { get; } = AppContext.BaseDirectory;

		public static Activity? TopActivity => Stack.LastOrDefault();

		public static string? Title => TopActivity is AppCompatActivity { SupportActionBar: { } bar } ? bar.Title : TopActivity?.Window!.DecorView.Find(v => v is Toolbar) is Toolbar toolbar ? toolbar.Title : null;

		// the app's MyDocuments is dataDirectory (XDG_DOCUMENTS_DIR); starts the MainLauncher activity (or the given
		// one) on a fresh host and runs until idle
		public static void Start(string dataDirectory, Type? activity = null)
		{
			Directory.CreateDirectory(dataDirectory);
			System.Environment.SetEnvironmentVariable("XDG_DOCUMENTS_DIR", Path.GetFullPath(dataDirectory));
			Generation++;
			_mLoop = new UiLoop();
			_mPendingLaunches = 0;
			Stack.Clear();
			Dialogs.Clear();
			lock (_mMessages) _mMessages.Clear();
			SharedPreferences.Reset();
			AppResources.Reset();
			Application = new Android.App.Application();
			StartActivity(Application, activity ?? MainLauncher());
			RunUntilIdle();
		}

		// runs the UI queue on the calling thread until it is empty, no async void method of the app is pending,
		// no HTTP request is out and no worker runs the app's work; false if that took longer than the timeout
		public static bool RunUntilIdle(double timeoutSeconds = 60) =>
			_mLoop.Pump(() => _mLoop.Idle && Volatile.Read(ref HttpWatch.InFlight) == 0 && AppWorkQuiet(), TimeSpan.FromSeconds(timeoutSeconds));

		// lets the app's timers run for that long, then runs until idle
		public static void Wait(double seconds)
		{
			_mLoop.Pump(() => false, TimeSpan.FromSeconds(seconds));
			RunUntilIdle();
		}

		public static IReadOnlyList<string> TakeMessages()
		{
			lock (_mMessages)
			{
				var messages = _mMessages.ToList();
				_mMessages.Clear();
				return messages;
			}
		}

		// a view of the open dialog or of the top activity (then the menu's action views), by id name or number;
		// "A/B" is the view B inside the view A (views built in code share ids)
		public static View? FindView(string id)
		{
			var numbers = id.Split('/').Select(part => int.TryParse(part, out var n) ? n : AppResources.Id("id", part)).ToList();
			if (numbers.Contains(-1)) return null;
			var view = Windows().Select(w => w.FindViewById(numbers[0])).FirstOrDefault(v => v != null)
			           ?? (TopActivity?.OptionsMenu?.FindItem(numbers[0]) as IMenuItem)?.ActionView;
			foreach (var number in numbers.Skip(1)) view = view?.Find(v => v != view && v.Id == number);
			return view;
		}

		// the view itself when it is a T, else the first T inside it
		private static T? Inner<T>(View view) where T : View => view as T ?? view.Find(v => v is T) as T;

		// a tap: a view that takes focus in touch mode takes it first, a pull-to-refresh layout is pulled
		public static void Tap(string id) => Act(id, view =>
		{
			if (view is SwipeRefreshLayout refreshLayout) refreshLayout.PullByUser();
			else if (view.FocusableInTouchMode && !view.Focused) view.RequestFocus();
			else view.PerformClick();
		});

		// focus in, the text typed key by key (the search field of a menu takes it as its query), the editor action, focus out
		public static void Type(string id, string text) => Act(id, view =>
		{
			switch (view as SearchView ?? Inner<EditText>(view) ?? view)
			{
				case SearchView searchView:
					searchView.SetQuery(text, false);
					break;
				case EditText editText:
					editText.RequestFocus();
					editText.TypeByUser(text);
					editText.ClearFocus();
					break;
				default:
					throw new InvalidOperationException($"{id} is a {view.GetType().Name}, not a text field");
			}
		});

		public static void Select(string id, int position) => Act(id, view => (Inner<AbsSpinner>(view) ?? throw new InvalidOperationException($"{id} is not a drop-down")).SelectByUser(position));

		public static void Seek(string id, int progress) => Act(id, view => (Inner<AbsSeekBar>(view) ?? throw new InvalidOperationException($"{id} is not a slider")).SetProgressByUser(progress));

		public static void ClickItem(string id, int row) => Act(id, view =>
			((view as RecyclerView ?? throw new InvalidOperationException($"{id} is not a list")).GetChildAt(row) ?? throw new ArgumentOutOfRangeException(nameof(row), $"{id} has no row {row}")).PerformClick());

		// an options-menu item of the top activity
		public static void Menu(string id)
		{
			var activity = TopActivity ?? throw new InvalidOperationException("no activity");
			var item = activity.OptionsMenu?.FindItem(int.TryParse(id, out var n) ? n : AppResources.Id("id", id)) ?? throw new ArgumentException($"the menu has no item {id}");
			Act(() =>
			{
				activity.OnUserInteraction();
				activity.OnOptionsItemSelected(item);
			});
		}

		// the toolbar's up arrow: the home item first, then OnSupportNavigateUp, as AppCompat does
		public static void Up()
		{
			if (TopActivity is not AppCompatActivity { SupportActionBar.HomeAsUp: true } activity) throw new InvalidOperationException("there is no up arrow");
			Act(() =>
			{
				activity.OnUserInteraction();
				if (!activity.OnOptionsItemSelected(new Views.MenuItem(HomeId, null))) activity.OnSupportNavigateUp();
			});
		}

		// the back key: an open dialog takes it (closing if cancelable), else the activity
		public static void Back() => Act(() =>
		{
			if (TopDialog() is { } dialog)
			{
				if (dialog.Cancelable) dialog.Dismiss();
			}
			else if (TopActivity is { } activity)
			{
				activity.OnUserInteraction();
				activity.OnBackPressed();
			}
		});

		public static void PressDialogButton(bool positive)
		{
			var which = (int)(positive ? DialogButtonType.Positive : DialogButtonType.Negative);
			var button = TopDialog()?.GetAlertButton(which) ?? throw new InvalidOperationException($"no open dialog has a {(positive ? "positive" : "negative")} button");
			Act(() => button.PerformClick());
		}

		// the top activity, its title and menu, its views, the open dialogs, then the messages since the last call
		public static string Screen()
		{
			var screen = new StringBuilder();
			var activity = TopActivity;
			screen.AppendLine($"Activity: {activity?.GetType().Name ?? "(none: the app is closed)"}");
			if (activity == null) return AppendMessages(screen);
			if (Title != null) screen.AppendLine($"Title: {Quote(Title)}");
			if (activity.OptionsMenu is { } menu && menu.Items.Count > 0)
				screen.AppendLine("Menu: " + string.Join(" | ", Views.Menu.Flatten(menu.Items).Select(i =>
					$"{IdText(i.ItemId)}{(i.Title != null ? " " + Quote(i.Title) : "")}{(i.ActionView is { } v ? $" [{Describe(v)}]" : "")}")));
			foreach (var child in Children(activity.Content)) AppendTree(screen, child, 1);
			foreach (var dialog in Dialogs.Where(d => d.Owner == activity))
			{
				if (dialog.ContentView is { } content)
				{
					screen.AppendLine($"Dialog: {FragmentName(activity, dialog)}");
					AppendTree(screen, content, 1);
				}
				else
					screen.AppendLine($"Alert dialog:{(dialog.Title != null ? " title=" + Quote(dialog.Title) : "")}{(dialog.Message != null ? " message=" + Quote(dialog.Message) : "")}" +
					                  string.Concat(dialog.ButtonSpecs.Select(b => $" [{(b.Which == (int)DialogButtonType.Positive ? "positive" : "negative")} {Quote(b.Text)}]")));
			}
			return AppendMessages(screen);
		}

		#endregion

		#region the host's own work

		internal static void Post(Action action) => _mLoop.Enqueue(action);

		// a layout pass: on the next frame (16 ms), as the Choreographer runs it
		internal static void PostFrame(Action action) => _mLoop.EnqueueNextFrame(action);

		// now when on the UI thread, else queued to it
		internal static void OnUi(Action action)
		{
			if (_mLoop.IsUiThread) action();
			else _mLoop.Enqueue(action);
		}

		internal static void Shown(string kind, string? text)
		{
			lock (_mMessages) _mMessages.Add($"{kind}: {text}");
		}

		// the new activity comes after the work in hand, as on a device
		internal static void StartActivity(Context from, Type type)
		{
			if (from.Generation != Generation) return;
			Interlocked.Increment(ref _mPendingLaunches);
			Post(() =>
			{
				Interlocked.Decrement(ref _mPendingLaunches);
				var top = TopActivity;
				if (top != null)
				{
					if (top.NoHistory) Finish(top);
					top.Resumed = false;
				}
				var activity = (Activity)Activator.CreateInstance(type)!;
				Stack.Add(activity);
				activity.Launch();
			});
		}

		// off the stack, its dialogs closed; the activity below resumes unless another one is on its way
		internal static void Finish(Activity activity)
		{
			if (activity.Finished || activity.Generation != Generation) return;
			activity.Finished = true;
			activity.Resumed = false;
			Stack.Remove(activity);
			foreach (var dialog in Dialogs.Where(d => d.Owner == activity).ToList()) dialog.Dismiss();
			Post(() =>
			{
				if (Volatile.Read(ref _mPendingLaunches) == 0 && TopActivity is { Resumed: false } top) top.Resume();
			});
		}

		private static Type MainLauncher()
		{
			var own = typeof(Host).Assembly.GetName().Name!;
			foreach (var file in Directory.EnumerateFiles(AppContext.BaseDirectory, "*.dll"))
			{
				if (AppDomain.CurrentDomain.GetAssemblies().Any(a => a.GetName().Name == Path.GetFileNameWithoutExtension(file))) continue;
				using var pe = new PEReader(File.OpenRead(file));
				if (!pe.HasMetadata) continue;
				var metadata = pe.GetMetadataReader();
				if (metadata.AssemblyReferences.Any(r => metadata.GetString(metadata.GetAssemblyReference(r).Name) == own)) Assembly.LoadFrom(file);
			}
			return AppDomain.CurrentDomain.GetAssemblies().SelectMany(a =>
				       {
					       try
					       {
						       return a.GetTypes();
					       }
					       catch (ReflectionTypeLoadException e)
					       {
						       return e.Types.OfType<Type>().ToArray();
					       }
				       })
			       .FirstOrDefault(t => typeof(Activity).IsAssignableFrom(t) && t.GetCustomAttribute<ActivityAttribute>() is { MainLauncher: true })
			       ?? throw new InvalidOperationException("no activity has MainLauncher = true");
		}

		// a user action on a view of the top window; a disabled or hidden view, or one under a dialog, takes none
		private static void Act(string id, Action<View> action)
		{
			var view = FindView(id) ?? throw new ArgumentException($"no view {id} on the screen");
			Act(() =>
			{
				if (!view.Enabled || !view.Shown || (Windows().First().Find(v => v == view) == null && !IsActionView(view))) return;
				if (TopDialog() == null) TopActivity?.OnUserInteraction();
				action(view);
			});
		}

		private static bool IsActionView(View view) => TopDialog() == null && TopActivity?.OptionsMenu is { } menu && Views.Menu.Flatten(menu.Items).Any(i => i.ActionView == view);

		private static void Act(Action action)
		{
			Post(action);
			RunUntilIdle();
		}

		private static Dialog? TopDialog() => Dialogs.LastOrDefault(d => d.Owner == TopActivity);

		// the top dialog's content (if it has one), then the activity's
		private static IEnumerable<View> Windows()
		{
			if (TopDialog() is { } dialog) yield return dialog.ContentView ?? dialog.Window!.DecorView;
			if (TopActivity is { } activity) yield return activity.Window!.DecorView;
		}

		// nothing queued, no worker on the app's work, none started since the last look, twice in a row
		private static bool AppWorkQuiet()
		{
			var started = Volatile.Read(ref _mAppWorkStarted);
			var quiet = ThreadPool.PendingWorkItemCount == 0 && Volatile.Read(ref _mAppWorkers) == 0 && started == _mAppWorkSeen;
			_mAppWorkSeen = started;
			_mQuietLooks = quiet ? _mQuietLooks + 1 : 0;
			return _mQuietLooks >= 2;
		}

		// a worker (not the UI thread) takes up or leaves the app's execution context
		private static void AppMarkChanged(AsyncLocalValueChangedArgs<object?> e)
		{
			var app = e.CurrentValue != null && Thread.CurrentThread.IsThreadPoolThread && !_mLoop.IsUiThread;
			if (app == _mRunsAppWork) return;
			_mRunsAppWork = app;
			if (app) Interlocked.Increment(ref _mAppWorkStarted);
			Interlocked.Add(ref _mAppWorkers, app ? 1 : -1);
		}

		#endregion

		#region screen text

		private static string AppendMessages(StringBuilder screen)
		{
			foreach (var message in TakeMessages()) screen.AppendLine(message);
			return screen.ToString();
		}

		private static string FragmentName(Activity activity, Dialog dialog) => activity is AndroidX.Fragment.App.FragmentActivity fragmentActivity
			? fragmentActivity.SupportFragmentManager.Fragments.OfType<AndroidX.Fragment.App.DialogFragment>().FirstOrDefault(f => f.Dialog == dialog)?.GetType().Name ?? "Dialog"
			: "Dialog";

		private static IEnumerable<View> Children(ViewGroup group) => Enumerable.Range(0, group.ChildCount).Select(i => group.GetChildAt(i)!);

		// every visible view: class, id, state
		private static void AppendTree(StringBuilder screen, View view, int depth)
		{
			if (view.Visibility != ViewStates.Visible) return;
			screen.Append(' ', 2 * depth).AppendLine(Describe(view));
			if (view is ViewGroup group)
				foreach (var child in Children(group)) AppendTree(screen, child, depth + 1);
		}

		private static string Describe(View view)
		{
			var line = new StringBuilder(view.GetType().Name);
			if (view.Id != View.NoId) line.Append(" #").Append(IdText(view.Id));
			switch (view)
			{
				case EditText editText:
					line.Append(" text=").Append(Quote(editText.Text));
					break;
				case TextView { Text.Length: > 0 } textView:
					line.Append(" text=").Append(Quote(textView.Text));
					break;
				case ImageView { Image: { } image }:
					line.Append(" image=").Append(image);
					break;
				case AbsSeekBar seekBar:
					line.Append($" progress={seekBar.Progress}/{seekBar.Max}");
					break;
				case ProgressBar progressBar:
					line.Append($" progress={progressBar.Progress}/{progressBar.Max}");
					break;
				case AbsSpinner { Adapter: ArrayAdapter<string> adapter } spinner:
					line.Append($" selected={spinner.SelectedItemPosition}");
					if (spinner.SelectedItemPosition >= 0) line.Append(' ').Append(Quote(adapter.TextAt(spinner.SelectedItemPosition)));
					line.Append($" of {adapter.Count}");
					break;
				case Toolbar { Title: { } title }:
					line.Append(" title=").Append(Quote(title));
					break;
				case TextInputLayout { Hint: { } layoutHint }:
					line.Append(" hint=").Append(Quote(layoutHint));
					break;
				case SwipeRefreshLayout { Refreshing: true }:
					line.Append(" refreshing");
					break;
				case SearchView searchView:
					line.Append(" query=").Append(Quote(searchView.Query));
					break;
				case RecyclerView recyclerView:
					line.Append($" rows={recyclerView.ChildCount}");
					break;
				case WebView { Data: { } data }:
					line.Append(" html=").Append(Quote(AppResources.HtmlToText(data)));
					break;
			}
			if (view is TextView { Hint: { } hint }) line.Append(" hint=").Append(Quote(hint));
			if (view is CompoundButton compoundButton) line.Append(compoundButton.Checked ? " checked" : " unchecked");
			if (view.Background is { } background && !background.ToString().StartsWith('#')) line.Append(" background=").Append(background);
			if (!view.Enabled) line.Append(" disabled");
			if (view.Focused) line.Append(" focused");
			return line.ToString();
		}

		private static string IdText(int id) => AppResources.Name(id) ?? id.ToString();

		private static string Quote(string? text) => "\"" + (text ?? "").Replace("\n", "\\n") + "\"";

		#endregion

		// counts the HTTP requests that are out (HttpClient's diagnostic events)
		private sealed class HttpWatch : IObserver<DiagnosticListener>, IObserver<KeyValuePair<string, object?>>
		{
			internal static int InFlight;

			public void OnNext(DiagnosticListener listener)
			{
				if (listener.Name == "HttpHandlerDiagnosticListener") listener.Subscribe(this, name => name.StartsWith("System.Net.Http.HttpRequestOut"));
			}

			public void OnNext(KeyValuePair<string, object?> e)
			{
				if (e.Key == "System.Net.Http.HttpRequestOut.Start") Interlocked.Increment(ref InFlight);
				else if (e.Key == "System.Net.Http.HttpRequestOut.Stop") Interlocked.Decrement(ref InFlight);
			}

			public void OnCompleted()
			{
			}

			public void OnError(Exception error)
			{
			}
		}
	}

	// the UI thread's queue: whichever thread runs Pump is the UI thread meanwhile (and stays it afterwards)
	internal sealed class UiLoop : SynchronizationContext
	{
		private readonly Queue<Action> _mQueue = new();
		private readonly AutoResetEvent _mSignal = new(false);
		private int _mOperations, _mFrames;
		private int _mThreadId = System.Environment.CurrentManagedThreadId;

		internal bool IsUiThread => System.Environment.CurrentManagedThreadId == _mThreadId;

		internal bool Idle
		{
			get
			{
				lock (_mQueue) return _mQueue.Count == 0 && Volatile.Read(ref _mOperations) == 0 && Volatile.Read(ref _mFrames) == 0;
			}
		}

		public override void Post(SendOrPostCallback d, object? state) => Enqueue(() => d(state));

		public override void Send(SendOrPostCallback d, object? state)
		{
			if (IsUiThread)
			{
				d(state);
				return;
			}
			using var done = new ManualResetEventSlim();
			Enqueue(() =>
			{
				try
				{
					d(state);
				}
				finally
				{
					done.Set();
				}
			});
			done.Wait();
		}

		// async void methods of the app
		public override void OperationStarted() => Interlocked.Increment(ref _mOperations);

		public override void OperationCompleted()
		{
			Interlocked.Decrement(ref _mOperations);
			_mSignal.Set();
		}

		public override SynchronizationContext CreateCopy() => this;

		internal void Enqueue(Action action)
		{
			lock (_mQueue) _mQueue.Enqueue(action);
			_mSignal.Set();
		}

		internal void EnqueueNextFrame(Action action)
		{
			Interlocked.Increment(ref _mFrames);
			Task.Delay(16).ContinueWith(_ => Enqueue(() =>
			{
				Interlocked.Decrement(ref _mFrames);
				action();
			}));
		}

		internal bool Pump(Func<bool> done, TimeSpan limit)
		{
			var previous = Current;
			var previousMark = Host.AppMark.Value;
			_mThreadId = System.Environment.CurrentManagedThreadId;
			SetSynchronizationContext(this);
			Host.AppMark.Value = this;
			var watch = Stopwatch.StartNew();
			try
			{
				while (true)
				{
					Action? next;
					lock (_mQueue) _mQueue.TryDequeue(out next);
					if (next != null)
					{
						next();
						continue;
					}
					if (done()) return true;
					var left = limit - watch.Elapsed;
					if (left <= TimeSpan.Zero) return false;
					_mSignal.WaitOne(left < TimeSpan.FromMilliseconds(10) ? left : TimeSpan.FromMilliseconds(10));
				}
			}
			finally
			{
				SetSynchronizationContext(previous);
				Host.AppMark.Value = previousMark;
			}
		}
	}
}
