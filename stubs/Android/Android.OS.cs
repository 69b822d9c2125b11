// Stand-in of the Android host: OS facts of the headless device (API level, display), bundles, URIs, text and
// media-scanner helpers. Inert where a device would only render.
using Android.Content;
using Java.Lang;

namespace Android.OS
{
	public class Bundle : Java.Lang.Object
	{
	}

	public interface IBinder
	{
	}

	internal sealed class Binder : Java.Lang.Object, IBinder
	{
	}

	public enum BuildVersionCodes
	{
		R = 30,
		UpsideDownCake = 34
	}

	public static class Build
	{
		public static class VERSION
		{
			// the stand-in device runs Android 14
			public static BuildVersionCodes SdkInt => BuildVersionCodes.UpsideDownCake;
		}
	}
}

namespace Android.Net
{
	public class Uri : Java.Lang.Object
	{
		private readonly string _mText;

		private Uri(string text) => _mText = text;

		public static Uri? Parse(string? uriString) => uriString == null ? null : new Uri(uriString);

		public override string ToString() => _mText;
	}
}

namespace Android.Media
{
	public class MediaScannerConnection : Java.Lang.Object
	{
		public interface IOnScanCompletedListener
		{
			void OnScanCompleted(string? path, Android.Net.Uri? uri);
		}

		// nothing to index on a headless device
		public static void ScanFile(Context? context, string[]? paths, string[]? mimeTypes, IOnScanCompletedListener? callback)
		{
		}
	}
}

namespace Android.Util
{
	public enum ComplexUnitType
	{
		Px = 0,
		Dip = 1
	}

	public class DisplayMetrics : Java.Lang.Object
	{
		public int WidthPixels { get; set; } = 1080;

		public float Density { get; set; } = 2.625f;
	}

	public class TypedValue : Java.Lang.Object
	{
		public static float ApplyDimension(ComplexUnitType unit, float value, DisplayMetrics? metrics) =>
			unit == ComplexUnitType.Px ? value : value * (metrics?.Density ?? 1f);
	}
}

namespace Android.Text
{
	public interface ISpanned : ICharSequence
	{
	}

	public interface IInputFilter
	{
		ICharSequence? FilterFormatted(ICharSequence? source, int start, int end, ISpanned? dest, int dstart, int dend);
	}

	// text without its markup: what a headless screen shows of a Spanned
	internal sealed class SpannedString : Java.Lang.Object, ISpanned
	{
		private readonly string _mText;

		internal SpannedString(string text) => _mText = text;

		public override string ToString() => _mText;
	}
}

namespace Android.Text.Method
{
	public interface IMovementMethod
	{
	}

	public class LinkMovementMethod : Java.Lang.Object, IMovementMethod
	{
		private static readonly LinkMovementMethod _mInstance = new();

		public static IMovementMethod? Instance => _mInstance;
	}
}

namespace Android.Animation
{
	// imported by SurveyActivity, nothing of it is used
	public abstract class Animator : Java.Lang.Object
	{
	}
}
