// Stand-in of the Android host: contexts (start activities, system services, resources, package facts), intents,
// the default shared preferences (one store, kept in a file under the app's MyDocuments) and dialog callbacks.
using System.Xml.Linq;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.Graphics;
using Android.Stub;
using Android.Util;
using Android.Views.InputMethods;

namespace Android.Content
{
	public abstract class Context : Java.Lang.Object
	{
		public const string InputMethodService = "input_method";

		// the host run this context belongs to: a timer left over from an earlier run starts nothing
		internal readonly int Generation = Host.Generation;

		public Resources? Resources => Res.Resources.Shared;

		public PackageManager? PackageManager { get; } = new();

		public string? PackageName => AppResources.Manifest.Package;

		public Context? ApplicationContext => App.Application.Context;

		/// <summary>
		/// Only input_method gives a service; any other name gives null, where Android returns the
		/// service for each name it defines.
		/// </summary>
		public Java.Lang.Object? GetSystemService(string name) => name == InputMethodService ? new InputMethodManager() : null;

		public void StartActivity(Type type) => Host.StartActivity(this, type);

		// an intent to view a URL leaves the app: the device shows it
		public void StartActivity(Intent? intent)
		{
			if (intent != null && Generation == Host.Generation) Host.Shown("Intent", $"{intent.Action} {intent.Data}");
		}
	}

	public class ContextWrapper : Context
	{
	}

	public class ContextThemeWrapper : ContextWrapper
	{
	}

	[Flags]
	public enum ActivityFlags
	{
		NewTask = 268435456
	}

	public class Intent : Java.Lang.Object
	{
		public const string ActionView = "android.intent.action.VIEW";

		public Intent(string? action, Android.Net.Uri? uri)
		{
			Action = action;
			Data = uri;
		}

		public string? Action { get; }

		public Android.Net.Uri? Data { get; }

		// a new task is where an intent that leaves the app goes anyway
		public Intent AddFlags(ActivityFlags flags) => this;
	}

	public interface IDialogInterface
	{
		void Dismiss();
	}

	public enum DialogButtonType
	{
		Positive = -1,
		Negative = -2
	}

	public class DialogClickEventArgs : EventArgs
	{
		public DialogClickEventArgs(int which) => Which = which;

		public int Which { get; }
	}

	public interface ISharedPreferences
	{
		string? GetString(string? key, string? defValue);

		ISharedPreferencesEditor? Edit();
	}

	public interface ISharedPreferencesEditor
	{
		ISharedPreferencesEditor? PutString(string? key, string? value);

		void Apply();
	}

	// <package>_preferences.xml in the Android format, under MyDocuments/shared_prefs
	internal sealed class SharedPreferences : Java.Lang.Object, ISharedPreferences
	{
		private static readonly object _mLock = new();
		private static SharedPreferences? _mDefault;
		private readonly string _mFile;
		private readonly Dictionary<string, string> _mValues = new();

		private SharedPreferences(string file)
		{
			_mFile = file;
			if (File.Exists(file))
				foreach (var element in XDocument.Load(file).Root!.Elements("string"))
					_mValues[(string)element.Attribute("name")!] = element.Value;
		}

		internal static ISharedPreferences Default
		{
			get
			{
				var file = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments), "shared_prefs", AppResources.Manifest.Package + "_preferences.xml");
				lock (_mLock)
					return _mDefault?._mFile == file ? _mDefault : _mDefault = new SharedPreferences(file);
			}
		}

		internal static void Reset() => _mDefault = null;

		public string? GetString(string? key, string? defValue)
		{
			lock (_mValues) return key != null && _mValues.TryGetValue(key, out var value) ? value : defValue;
		}

		public ISharedPreferencesEditor? Edit() => new Editor(this);

		private sealed class Editor : Java.Lang.Object, ISharedPreferencesEditor
		{
			private readonly SharedPreferences _mPreferences;
			private readonly Dictionary<string, string?> _mChanges = new();

			internal Editor(SharedPreferences preferences) => _mPreferences = preferences;

			public ISharedPreferencesEditor? PutString(string? key, string? value)
			{
				_mChanges[key ?? ""] = value;
				return this;
			}

			// commits to memory and writes the file
			public void Apply()
			{
				var values = _mPreferences._mValues;
				lock (values)
				{
					foreach (var (key, value) in _mChanges)
						if (value == null) values.Remove(key);
						else values[key] = value;
					Directory.CreateDirectory(Path.GetDirectoryName(_mPreferences._mFile)!);
					// The file is written before Apply returns, whereas Android's apply updates
					// memory at once but writes to disk in the background.
					new XDocument(new XElement("map", values.Select(v => new XElement("string", new XAttribute("name", v.Key), v.Value)))).Save(_mPreferences._mFile);
				}
			}
		}
	}
}

namespace Android.Content.PM
{
	public enum ScreenOrientation
	{
		Portrait = 1
	}

	[Flags]
	public enum ConfigChanges
	{
		Orientation = 128,
		ScreenSize = 1024
	}

	[Flags]
	public enum PackageInfoFlags
	{
	}

	public class PackageInfo : Java.Lang.Object
	{
		public string? VersionName { get; set; }
	}

	// knows the app's own package, from AndroidManifest.xml
	public class PackageManager : Java.Lang.Object
	{
		public PackageInfo? GetPackageInfo(string packageName, PackageInfoFlags flags)
		{
			var manifest = AppResources.Manifest;
			// An unknown package throws InvalidOperationException here, while Android throws
			// PackageManager.NameNotFoundException.
			if (packageName != manifest.Package) throw new InvalidOperationException($"NameNotFoundException: {packageName}");
			return new PackageInfo { VersionName = manifest.VersionName };
		}
	}
}

namespace Android.Content.Res
{
	public sealed class Configuration : Java.Lang.Object
	{
	}

	public class ColorStateList : Java.Lang.Object
	{
		/// <summary>
		/// The colour is ignored and the list holds none, unlike Android, which keeps the given
		/// colour.
		/// </summary>
		public static ColorStateList ValueOf(Color color) => new();
	}

	// the app's resources from Resources/values; the display of the headless device
	public class Resources : Java.Lang.Object
	{
		internal static readonly Resources Shared = new();

		public DisplayMetrics? DisplayMetrics { get; } = new();

		public bool GetBoolean(int id) => AppResources.GetBoolean(id);
	}
}

namespace Android.Preferences
{
	public class PreferenceManager : Java.Lang.Object
	{
		public static ISharedPreferences? GetDefaultSharedPreferences(Context? context) => SharedPreferences.Default;
	}
}
