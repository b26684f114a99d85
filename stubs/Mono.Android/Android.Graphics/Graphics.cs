// Stand-in for Xamarin.Android's Android.Graphics: colours, and bitmaps that are real images held
// by SkiaSharp, so the pictures the app decodes, scales, rotates and encodes for upload are real
// bytes; the canvas the signature pad draws on.
using System;
using System.IO;
using System.Threading.Tasks;
using SkiaSharp;

namespace Android.Graphics
{
    /// <summary>An ARGB colour; converts to the int Android APIs take.</summary>
    public struct Color
    {
        public Color(int argb)
        {
            A = (byte)(argb >> 24);
            R = (byte)(argb >> 16);
            G = (byte)(argb >> 8);
            B = (byte)argb;
        }

        public Color(int r, int g, int b) : this(r, g, b, 255)
        {
        }

        public Color(int r, int g, int b, int a)
        {
            R = (byte)r;
            G = (byte)g;
            B = (byte)b;
            A = (byte)a;
        }

        public Color(byte r, byte g, byte b, byte a)
        {
            R = r;
            G = g;
            B = b;
            A = a;
        }

        public byte A { get; set; }
        public byte R { get; set; }
        public byte G { get; set; }
        public byte B { get; set; }

        public int ToArgb() => A << 24 | R << 16 | G << 8 | B;

        public static implicit operator int(Color color) => color.ToArgb();

        public static Color Argb(int alpha, int red, int green, int blue) => new Color(red, green, blue, alpha);
        public static Color Rgb(int red, int green, int blue) => new Color(red, green, blue);
        public static int GetAlphaComponent(int color) => (color >> 24) & 0xFF;
        public static int GetRedComponent(int color) => (color >> 16) & 0xFF;
        public static int GetGreenComponent(int color) => (color >> 8) & 0xFF;
        public static int GetBlueComponent(int color) => color & 0xFF;

        public static Color ParseColor(string colorString)
        {
            return new Color(Android.Runtime.ResourceTable.ParseColor(colorString) ?? throw new ArgumentException("Unknown color"));
        }

        public static Color Transparent => new Color(0);
        public static Color Black => new Color(unchecked((int)0xFF000000));
        public static Color White => new Color(unchecked((int)0xFFFFFFFF));
        public static Color Red => new Color(unchecked((int)0xFFFF0000));
        public static Color Green => new Color(unchecked((int)0xFF008000));
        public static Color Blue => new Color(unchecked((int)0xFF0000FF));
        public static Color LightBlue => new Color(unchecked((int)0xFFADD8E6));
        public static Color Orange => new Color(unchecked((int)0xFFFFA500));
        public static Color Yellow => new Color(unchecked((int)0xFFFFFF00));
        public static Color Gray => new Color(unchecked((int)0xFF808080));
        public static Color DarkGray => new Color(unchecked((int)0xFFA9A9A9));
        public static Color LightGray => new Color(unchecked((int)0xFFD3D3D3));

        public override string ToString() => "#" + ToArgb().ToString("X8");
    }

    public enum TypefaceStyle
    {
        Normal = 0,
        Bold = 1,
        Italic = 2,
        BoldItalic = 3,
    }

    public class Typeface : Java.Lang.Object
    {
        Typeface(TypefaceStyle style) { Style = style; }
        public TypefaceStyle Style { get; }
        public bool IsBold => (Style & TypefaceStyle.Bold) != 0;
        public static Typeface Default { get; } = new Typeface(TypefaceStyle.Normal);
        public static Typeface DefaultBold { get; } = new Typeface(TypefaceStyle.Bold);
        public static Typeface Create(Typeface family, TypefaceStyle style) => new Typeface(style);
        public static Typeface Create(string familyName, TypefaceStyle style) => new Typeface(style);
    }

    public class ColorFilter : Java.Lang.Object
    {
    }

    public class Rect : Java.Lang.Object
    {
        public Rect() { }
        public Rect(int left, int top, int right, int bottom) { Left = left; Top = top; Right = right; Bottom = bottom; }
        public int Left { get; set; }
        public int Top { get; set; }
        public int Right { get; set; }
        public int Bottom { get; set; }
        public int Width() => Right - Left;
        public int Height() => Bottom - Top;
    }

    public class PointF : Java.Lang.Object
    {
        public PointF() { }
        public PointF(float x, float y) { X = x; Y = y; }
        public float X { get; set; }
        public float Y { get; set; }
    }

    /// <summary>Rotations and scales, as applied by Bitmap.CreateBitmap.</summary>
    public class Matrix : Java.Lang.Object
    {
        internal SKMatrix Value = SKMatrix.Identity;

        public bool PostRotate(float degrees)
        {
            Value = Value.PostConcat(SKMatrix.CreateRotationDegrees(degrees));
            return true;
        }

        public bool PostScale(float sx, float sy)
        {
            Value = Value.PostConcat(SKMatrix.CreateScale(sx, sy));
            return true;
        }

        public bool PreRotate(float degrees)
        {
            Value = SKMatrix.CreateRotationDegrees(degrees).PostConcat(Value);
            return true;
        }

        public void SetRotate(float degrees) => Value = SKMatrix.CreateRotationDegrees(degrees);
        public void Reset() => Value = SKMatrix.Identity;
        public bool IsIdentity => Value.IsIdentity;
    }

    /// <summary>A real image (SkiaSharp bitmap).</summary>
    public sealed class Bitmap : Java.Lang.Object, Android.OS.IParcelable
    {
        /// <summary>Pixel formats (a Java enum bound as a class).</summary>
        public sealed class Config : Java.Lang.Object
        {
            Config(SKColorType type) { ColorType = type; }
            internal SKColorType ColorType { get; }
            public static Config Argb8888 { get; } = new Config(SKColorType.Rgba8888);
            public static Config Rgb565 { get; } = new Config(SKColorType.Rgb565);
            public static Config Alpha8 { get; } = new Config(SKColorType.Alpha8);
        }

        /// <summary>Encoded formats (a Java enum bound as a class).</summary>
        public sealed class CompressFormat : Java.Lang.Object
        {
            CompressFormat(SKEncodedImageFormat format) { Format = format; }
            internal SKEncodedImageFormat Format { get; }
            public static CompressFormat Jpeg { get; } = new CompressFormat(SKEncodedImageFormat.Jpeg);
            public static CompressFormat Png { get; } = new CompressFormat(SKEncodedImageFormat.Png);
            public static CompressFormat Webp { get; } = new CompressFormat(SKEncodedImageFormat.Webp);
        }

        internal Bitmap(SKBitmap image, bool mutable)
        {
            Image = image;
            IsMutable = mutable;
        }

        internal SKBitmap Image { get; private set; }
        public int Width => Image.Width;
        public int Height => Image.Height;
        public bool IsMutable { get; }
        public bool IsRecycled => Image == null;
        public int ByteCount => Image.ByteCount;
        public int RowBytes => Image.RowBytes;
        public Config GetConfig() => Image.ColorType == SKColorType.Rgb565 ? Config.Rgb565 : Config.Argb8888;

        public int GetPixel(int x, int y) => (int)(uint)Image.GetPixel(x, y);

        public void SetPixel(int x, int y, Color color)
        {
            if (!IsMutable)
                throw new Java.Lang.IllegalStateException("Bitmap is immutable");
            Image.SetPixel(x, y, new SKColor(color.R, color.G, color.B, color.A));
        }

        public void SetPixel(int x, int y, int color) => SetPixel(x, y, new Color(color));

        public void EraseColor(int color) => Image.Erase(new SKColor((uint)color));

        public Bitmap Copy(Config config, bool isMutable)
        {
            var copy = Image.Copy(config.ColorType) ?? throw new Java.Lang.IllegalArgumentException("Cannot copy to " + config.ColorType);
            return new Bitmap(copy, isMutable);
        }

        public bool Compress(CompressFormat format, int quality, Stream stream)
        {
            using (var data = SKImage.FromBitmap(Image).Encode(format.Format, quality))
            {
                if (data == null)
                    return false;
                data.SaveTo(stream);
                return true;
            }
        }

        public Task<bool> CompressAsync(CompressFormat format, int quality, Stream stream) => Task.Run(() => Compress(format, quality, stream));

        public void Recycle()
        {
            Image?.Dispose();
            Image = null;
        }

        public static Bitmap CreateBitmap(int width, int height, Config config)
        {
            if (width <= 0 || height <= 0)
                throw new Java.Lang.IllegalArgumentException("width and height must be > 0");
            var image = new SKBitmap(new SKImageInfo(width, height, config.ColorType, config == Config.Rgb565 ? SKAlphaType.Opaque : SKAlphaType.Premul));
            image.Erase(SKColors.Transparent);
            return new Bitmap(image, true);
        }

        public static Bitmap CreateBitmap(Bitmap source) => new Bitmap(source.Image.Copy(), false);

        /// <summary>A part of the source, transformed by the matrix (a rotation turns the picture).</summary>
        public static Bitmap CreateBitmap(Bitmap source, int x, int y, int width, int height, Matrix m, bool filter)
        {
            var matrix = m?.Value ?? SKMatrix.Identity;
            var bounds = matrix.MapRect(new SKRect(0, 0, width, height));
            int newWidth = Math.Max(1, (int)Math.Round(bounds.Width));
            int newHeight = Math.Max(1, (int)Math.Round(bounds.Height));
            var result = new SKBitmap(new SKImageInfo(newWidth, newHeight, source.Image.ColorType, source.Image.AlphaType));
            using (var canvas = new SKCanvas(result))
            {
                canvas.Clear(SKColors.Transparent);
                canvas.Translate(-bounds.Left, -bounds.Top);
                canvas.Concat(matrix);
                canvas.DrawBitmap(source.Image, new SKRect(x, y, x + width, y + height), new SKRect(0, 0, width, height));
            }
            return new Bitmap(result, false);
        }

        public static Bitmap CreateScaledBitmap(Bitmap src, int dstWidth, int dstHeight, bool filter)
        {
            if (dstWidth <= 0 || dstHeight <= 0)
                throw new Java.Lang.IllegalArgumentException("width and height must be > 0");
            var scaled = src.Image.Resize(new SKImageInfo(dstWidth, dstHeight, src.Image.ColorType, src.Image.AlphaType), new SKSamplingOptions(filter ? SKFilterMode.Linear : SKFilterMode.Nearest));
            return new Bitmap(scaled, true);
        }
    }

    /// <summary>Decodes image files and streams with SkiaSharp, at a reduced size when asked.</summary>
    public static class BitmapFactory
    {
        public class Options : Java.Lang.Object
        {
            public bool InJustDecodeBounds { get; set; }
            public int InSampleSize { get; set; }
            public bool InPurgeable { get; set; }
            public bool InMutable { get; set; }
            public Bitmap.Config InPreferredConfig { get; set; }
            public int OutWidth { get; set; }
            public int OutHeight { get; set; }
            public string OutMimeType { get; set; }
        }

        static Bitmap Decode(Stream stream, Options opts)
        {
            if (stream == null)
                return null;
            using (var data = SKData.Create(stream))
            using (var codec = data == null ? null : SKCodec.Create(data))
            {
                if (codec == null)
                {
                    if (opts != null)
                        opts.OutWidth = opts.OutHeight = -1;
                    return null;
                }
                if (opts != null)
                {
                    opts.OutWidth = codec.Info.Width;
                    opts.OutHeight = codec.Info.Height;
                    opts.OutMimeType = "image/" + codec.EncodedFormat.ToString().ToLowerInvariant();
                    if (opts.InJustDecodeBounds)
                        return null;
                }
                var image = SKBitmap.Decode(codec);
                int sample = 1;
                while (opts != null && sample * 2 <= opts.InSampleSize)
                    sample *= 2;
                if (sample > 1)
                {
                    var scaled = image.Resize(new SKImageInfo(Math.Max(1, image.Width / sample), Math.Max(1, image.Height / sample)), new SKSamplingOptions(SKFilterMode.Linear));
                    image.Dispose();
                    image = scaled;
                }
                return new Bitmap(image, opts?.InMutable == true);
            }
        }

        public static Bitmap DecodeStream(Stream stream) => Decode(stream, null);
        public static Bitmap DecodeStream(Stream stream, Rect outPadding, Options opts) => Decode(stream, opts);
        public static Task<Bitmap> DecodeStreamAsync(Stream stream, Rect outPadding, Options opts) => Task.Run(() => Decode(stream, opts));

        public static Bitmap DecodeFile(string pathName) => DecodeFile(pathName, null);

        public static Bitmap DecodeFile(string pathName, Options opts)
        {
            if (!File.Exists(pathName))
                return null;
            using (var stream = File.OpenRead(pathName))
                return Decode(stream, opts);
        }

        public static Task<Bitmap> DecodeFileAsync(string pathName, Options opts) => Task.Run(() => DecodeFile(pathName, opts));
        public static Bitmap DecodeFileDescriptor(Java.IO.FileDescriptor fd, Rect outPadding, Options opts) => DecodeFile(fd.Path, opts);
        public static Bitmap DecodeFileDescriptor(Java.IO.FileDescriptor fd) => DecodeFile(fd.Path, null);
        public static Task<Bitmap> DecodeFileDescriptorAsync(Java.IO.FileDescriptor fd, Rect outPadding, Options opts) => Task.Run(() => DecodeFileDescriptor(fd, outPadding, opts));
        public static Bitmap DecodeByteArray(byte[] data, int offset, int length) => DecodeByteArray(data, offset, length, null);
        public static Bitmap DecodeByteArray(byte[] data, int offset, int length, Options opts) => Decode(new MemoryStream(data, offset, length), opts);
        public static Bitmap DecodeResource(Android.Content.Res.Resources res, int id) => null;
    }

    public class Paint : Java.Lang.Object
    {
        public enum Style
        {
            Fill,
            Stroke,
            FillAndStroke,
        }

        public Paint() { }
        public Paint(PaintFlags flags) { AntiAlias = (flags & PaintFlags.AntiAlias) != 0; }
        public Color Color { get; set; } = Color.Black;
        public float StrokeWidth { get; set; } = 1;
        public bool AntiAlias { get; set; }
        public float TextSize { get; set; } = 12;
        public Style PaintStyle { get; private set; } = Style.Fill;
        public void SetStyle(Style style) => PaintStyle = style;

        internal SKPaint ToSkia() => new SKPaint
        {
            Color = new SKColor(Color.R, Color.G, Color.B, Color.A),
            StrokeWidth = StrokeWidth,
            IsAntialias = AntiAlias,
            Style = PaintStyle == Style.Stroke ? SKPaintStyle.Stroke : PaintStyle == Style.Fill ? SKPaintStyle.Fill : SKPaintStyle.StrokeAndFill,
            StrokeCap = SKStrokeCap.Round,
        };
    }

    [Flags]
    public enum PaintFlags
    {
        AntiAlias = 1,
    }

    public class Path : Java.Lang.Object
    {
        internal readonly SKPath Value = new SKPath();
        public void MoveTo(float x, float y) => Value.MoveTo(x, y);
        public void LineTo(float x, float y) => Value.LineTo(x, y);
        public void QuadTo(float x1, float y1, float x2, float y2) => Value.QuadTo(x1, y1, x2, y2);
        public void Reset() => Value.Reset();
        public bool IsEmpty => Value.IsEmpty;
    }

    /// <summary>Draws on a bitmap.</summary>
    public class Canvas : Java.Lang.Object
    {
        readonly SKCanvas _canvas;

        public Canvas(Bitmap bitmap)
        {
            _canvas = new SKCanvas(bitmap.Image);
        }

        public void DrawColor(Color color) => _canvas.Clear(new SKColor(color.R, color.G, color.B, color.A));

        public void DrawPath(Path path, Paint paint)
        {
            using (var p = paint.ToSkia())
                _canvas.DrawPath(path.Value, p);
            _canvas.Flush();
        }

        public void DrawLine(float startX, float startY, float stopX, float stopY, Paint paint)
        {
            using (var p = paint.ToSkia())
                _canvas.DrawLine(startX, startY, stopX, stopY, p);
            _canvas.Flush();
        }

        public void DrawBitmap(Bitmap bitmap, float left, float top, Paint paint)
        {
            _canvas.DrawBitmap(bitmap.Image, left, top);
            _canvas.Flush();
        }
    }
}

namespace Android.Graphics.Drawables
{
    public class Drawable : Java.Lang.Object
    {
        public virtual void SetTint(int tintColor) { }
    }

    public class BitmapDrawable : Drawable
    {
        public BitmapDrawable(Android.Content.Res.Resources res, Bitmap bitmap) { Bitmap = bitmap; }
        public Bitmap Bitmap { get; }
    }

    public class ColorDrawable : Drawable
    {
        public ColorDrawable(Color color) { Color = color; }
        public Color Color { get; set; }
    }
}

namespace Android.Graphics.Pdf
{
    /// <summary>Placeholder: the app imports this namespace and uses no type of it.</summary>
    public class PdfDocument : Java.Lang.Object
    {
    }
}
