// Stand-in for the Android host API: Android.Graphics; bitmaps carry their size only, nothing is drawn.
using System;
using System.IO;
using Android.Content.Res;
using Android.Runtime;

namespace Android.Graphics
{
	public struct Color
	{
		public Color(int argb) { ToArgb = argb; }
		public int ToArgb { get; }
		public static Color Rgb(int r, int g, int b) => new Color(unchecked((int)0xFF000000) | r << 16 | g << 8 | b);
		/// <summary>
		/// Unlike Android, which parses hex only after a leading '#' and otherwise looks up color
		/// names such as "red", this stub parses any hex string with or without '#', and a color
		/// name throws FormatException rather than IllegalArgumentException.
		/// </summary>
		public static Color ParseColor(string s) => new Color(unchecked((int)Convert.ToUInt32(s.TrimStart('#').Length == 6 ? "FF" + s.TrimStart('#') : s.TrimStart('#'), 16)));
		public static Color Black => Rgb(0, 0, 0);
		public static Color Blue => Rgb(0, 0, 255);
		public static Color DarkGray => Rgb(169, 169, 169);
		public static Color WhiteSmoke => Rgb(245, 245, 245);
	}

	public class Bitmap : Java.Lang.Object
	{
		public Bitmap(int width, int height) { Width = width; Height = height; }
		public int Width { get; }
		public int Height { get; }
		public static Bitmap CreateScaledBitmap(Bitmap src, int dstWidth, int dstHeight, bool filter)
		{
			if (dstWidth <= 0 || dstHeight <= 0) throw new ArgumentException("width and height must be > 0");
			return new Bitmap(dstWidth, dstHeight);
		}

		public class Config : Java.Lang.Object { public static Config Argb8888 { get; } = new Config(); }
	}

	public static class BitmapFactory
	{
		public class Options : Java.Lang.Object
		{
			public bool InDither { get; set; }
			public bool InScaled { get; set; }
			public Bitmap.Config InPreferredConfig { get; set; }
		}

		public static Bitmap DecodeResource(Resources res, int id) => DecodeResource(res, id, null);
		public static Bitmap DecodeResource(Resources res, int id, Options opts)
		{
			// The options are ignored here. Android scales a resource bitmap to the screen density
			// by default (InScaled), while this stub keeps the image file's own pixel size.
			using (var s = new FileStream(HostState.ResourceFile("drawable", "Drawable", id), FileMode.Open, FileAccess.Read)) return DecodeStream(s);
		}

		/// <summary>Reads the size of a PNG, JPEG or GIF image; other data gives null, as Android does for what it can't decode.</summary>
		public static Bitmap DecodeStream(Stream s)
		{
			var m = new MemoryStream();
			s.CopyTo(m);
			var h = m.ToArray();
			int be(int o) => h[o] << 8 | h[o + 1];
			if (h.Length >= 24 && h[0] == 0x89 && h[1] == 'P' && h[2] == 'N' && h[3] == 'G') return new Bitmap(be(16) << 16 | be(18), be(20) << 16 | be(22));
			if (h.Length >= 10 && h[0] == 'G' && h[1] == 'I' && h[2] == 'F') return new Bitmap(h[6] | h[7] << 8, h[8] | h[9] << 8);
			if (h.Length < 4 || h[0] != 0xFF || h[1] != 0xD8) return null;
			for (int i = 2; i + 9 < h.Length && h[i] == 0xFF; i += 2 + be(i + 2))
				if (h[i + 1] >= 0xC0 && h[i + 1] <= 0xCF && h[i + 1] != 0xC4 && h[i + 1] != 0xC8 && h[i + 1] != 0xCC) return new Bitmap(be(i + 7), be(i + 5));
			return null;
		}
		public static Bitmap DecodeByteArray(byte[] data, int offset, int length) => DecodeStream(new MemoryStream(data, offset, length));
	}

	public class Paint : Java.Lang.Object
	{
		public Color Color { get; set; }
	}

	public class PointF : Java.Lang.Object
	{
		public PointF(float x, float y) { X = x; Y = y; }
		public float X { get; set; }
		public float Y { get; set; }
	}

	public class Rect : Java.Lang.Object
	{
		public int Left, Top, Right, Bottom;
		public Rect(int left, int top, int right, int bottom) { Left = left; Top = top; Right = right; Bottom = bottom; }
		public int CenterX() => (Left + Right) / 2;
		public int CenterY() => (Top + Bottom) / 2;
		public int Width() => Right - Left;
		public int Height() => Bottom - Top;
	}

	public class RectF : Java.Lang.Object
	{
		public float Left, Top, Right, Bottom;
		public RectF(float l, float t, float r, float b) { Left = l; Top = t; Right = r; Bottom = b; }
	}

	public class Canvas : Java.Lang.Object
	{
		internal Canvas(int width, int height) { ClipBounds = new Rect(0, 0, width, height); }
		public Rect ClipBounds { get; }
		public void DrawBitmap(Bitmap bitmap, float left, float top, Paint paint) { }
		public void DrawArc(RectF oval, float startAngle, float sweepAngle, bool useCenter, Paint paint) { }
		public void Rotate(float degrees, float px, float py) { }
	}
}

namespace Android.Graphics.Drawables
{
	public abstract class Drawable : Java.Lang.Object { }

	public class BitmapDrawable : Drawable
	{
		public BitmapDrawable(Bitmap bitmap) { Bitmap = bitmap; }
		public Bitmap Bitmap { get; }
	}
}
