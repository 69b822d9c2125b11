// Stand-in of the Android host: colours, drawables (named placeholders, nothing is drawn) and bitmaps that keep
// their PNG bytes and read their size from the PNG header.
using System.Buffers.Binary;
using Android.Graphics.Drawables;

namespace Android.Graphics
{
	public struct Color
	{
		private readonly int _mArgb;

		public Color(int argb) => _mArgb = argb;

		public static Color Transparent => new(0);

		public static Color Rgb(int red, int green, int blue) => new(unchecked((int)0xFF000000) | (red & 0xFF) << 16 | (green & 0xFF) << 8 | blue & 0xFF);

		public override string ToString() => $"#{_mArgb:X8}";
	}

	public enum TypefaceStyle
	{
		Normal = 0,
		Bold = 1
	}

	public class Typeface : Java.Lang.Object
	{
	}

	public class Canvas : Java.Lang.Object
	{
		public void Rotate(float degrees)
		{
		}

		public void Translate(float dx, float dy)
		{
		}
	}

	public class PorterDuff : Java.Lang.Object
	{
		public sealed class Mode : Java.Lang.Object
		{
			public static Mode? Multiply { get; } = new();
		}
	}

	public sealed class Bitmap : Java.Lang.Object
	{
		internal readonly byte[] PngBytes;
		private bool _mRecycled;

		internal Bitmap(byte[] png, int width, int height)
		{
			PngBytes = png;
			Width = width;
			Height = height;
		}

		public int Width { get; }

		public int Height { get; }

		public void Recycle() => _mRecycled = true;

		/// <summary>
		/// Only the reported size changes and the PNG bytes are shared unscaled, where Android
		/// resamples the pixels.
		/// </summary>
		public static Bitmap CreateScaledBitmap(Bitmap src, int dstWidth, int dstHeight, bool filter) => new(src.PngBytes, dstWidth, dstHeight);

		/// <summary>
		/// Format and quality are ignored and the original PNG bytes are written, where Android
		/// encodes the pixels in the given format.
		/// </summary>
		public Task<bool> CompressAsync(CompressFormat? format, int quality, Stream stream)
		{
			if (_mRecycled) throw new InvalidOperationException("Can't compress a recycled bitmap");
			return Task.Run(() =>
			{
				stream.Write(PngBytes);
				stream.Flush();
				return true;
			});
		}

		public override string ToString() => $"bitmap {Width}x{Height}";

		public sealed class CompressFormat : Java.Lang.Object
		{
			public static CompressFormat? Png { get; } = new();
		}
	}

	public static class BitmapFactory
	{
		public static Bitmap? DecodeFile(string? pathName) => pathName != null && File.Exists(pathName) ? Decode(File.ReadAllBytes(pathName)) : null;

		public static Task<Bitmap?> DecodeByteArrayAsync(byte[]? data, int offset, int length) =>
			Task.Run(() => data == null ? null : Decode(data.AsSpan(offset, length).ToArray()));

		// a PNG: signature, then the IHDR chunk with width and height (big-endian); anything else does not decode
		private static Bitmap? Decode(byte[] bytes)
		{
			ReadOnlySpan<byte> signature = [0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A];
			if (bytes.Length < 24 || !bytes.AsSpan(0, 8).SequenceEqual(signature) || bytes[12] != 'I' || bytes[13] != 'H' || bytes[14] != 'D' || bytes[15] != 'R')
				return null;
			return new Bitmap(bytes, BinaryPrimitives.ReadInt32BigEndian(bytes.AsSpan(16)), BinaryPrimitives.ReadInt32BigEndian(bytes.AsSpan(20)));
		}
	}
}

namespace Android.Graphics.Drawables
{
	public class Drawable : Java.Lang.Object
	{
		// the resource it came from: a headless screen names the art instead of drawing it
		internal string? Name;

		public void SetColorFilter(Color color, PorterDuff.Mode mode)
		{
		}

		public override string ToString() => Name ?? "drawable";
	}

	public class ColorDrawable : Drawable
	{
		public ColorDrawable(Color color) => Name = color.ToString();
	}
}
