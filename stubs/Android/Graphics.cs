// Stand-in of Android.Graphics and Android.Graphics.Drawables. Nothing is drawn: a bitmap knows its
// size, and a canvas records on its target which bitmap and which part of it the target now shows.
using System;
using System.IO;
using Android.Content.Res;

namespace Android.Graphics
{
    public struct Color
    {
        readonly uint argb;

        Color(uint argb) { this.argb = argb; }

        public static Color Argb(int alpha, int red, int green, int blue) =>
            new Color((uint)(alpha << 24 | red << 16 | green << 8 | blue));

        public static Color Black => new Color(0xFF000000);
        public static Color Blue => new Color(0xFF0000FF);
        public static Color Red => new Color(0xFFFF0000);
        public static Color White => new Color(0xFFFFFFFF);

        public override string ToString() => argb switch
        {
            0xFF000000 => "black",
            0xFF0000FF => "blue",
            0xFFFF0000 => "red",
            0xFFFFFFFF => "white",
            _ => "#" + argb.ToString("X8"),
        };
    }

    public class Rect : Java.Lang.Object
    {
        public Rect() { }

        public Rect(int left, int top, int right, int bottom)
        {
            Left = left; Top = top; Right = right; Bottom = bottom;
        }

        public int Left { get; set; }
        public int Top { get; set; }
        public int Right { get; set; }
        public int Bottom { get; set; }

        public int Width() => Right - Left;

        public int Height() => Bottom - Top;

        public override string ToString() => Left + "," + Top + "-" + Right + "," + Bottom;
    }

    public class Paint : Java.Lang.Object { }

    public sealed class Bitmap : Java.Lang.Object
    {
        public sealed class Config : Java.Lang.Object
        {
            public static Config Rgb565 { get; } = new Config();
        }

        internal Bitmap(string name, int width, int height)
        {
            Name = name; Width = width; Height = height;
        }

        internal string Name { get; }
        public int Width { get; }
        public int Height { get; }
        /// <summary>The bitmap and the part of it that a canvas last drew into this one.</summary>
        internal Bitmap Shows { get; set; }
        internal Rect ShownRect { get; set; }

        /// <summary>
        /// The config is ignored; the bitmap only knows its size.
        /// </summary>
        public static Bitmap CreateBitmap(int width, int height, Config config) => new Bitmap(null, width, height);

        internal string Describe() => Shows == null
            ? Name + " " + Width + "x" + Height + " shows " + new Rect(0, 0, Width, Height)
            : Shows.Name + " " + Shows.Width + "x" + Shows.Height + " shows " + ShownRect;
    }

    public static class BitmapFactory
    {
        /// <summary>Reads the size from the PNG header of Resources/drawable/NAME.png.</summary>
        public static Bitmap DecodeResource(Resources res, int id)
        {
            string name = res.GetResourceEntryName(id);
            byte[] header = new byte[24];
            using (FileStream file = File.OpenRead(Path.Combine(res.Folder, "drawable", name + ".png")))
            {
                file.ReadExactly(header);
            }
            // The size is the file's pixel size; Android's DecodeResource scales a bitmap from
            // drawable/ by the screen density.
            return new Bitmap(name, BigEndian(header, 16), BigEndian(header, 20));
        }

        static int BigEndian(byte[] b, int i) => b[i] << 24 | b[i + 1] << 16 | b[i + 2] << 8 | b[i + 3];
    }

    public class Canvas : Java.Lang.Object
    {
        readonly Bitmap target;

        public Canvas(Bitmap bitmap) { target = bitmap; }

        /// <summary>
        /// Nothing is scaled or painted here: dst and paint are ignored. Each call replaces what
        /// the last one recorded on the target.
        /// </summary>
        public void DrawBitmap(Bitmap bitmap, Rect src, Rect dst, Paint paint)
        {
            target.Shows = bitmap;
            target.ShownRect = new Rect(src.Left, src.Top, src.Right, src.Bottom);
        }
    }
}

namespace Android.Graphics.Drawables
{
    public class Drawable : Java.Lang.Object { }

    public class BitmapDrawable : Drawable
    {
        public BitmapDrawable(Resources res, Bitmap bitmap) { Bitmap = bitmap; }

        public Bitmap Bitmap { get; }
    }
}
