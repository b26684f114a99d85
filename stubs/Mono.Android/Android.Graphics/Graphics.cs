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

        public byte A { get; set; }
        public byte R { get; set; }
        public byte G { get; set; }
        public byte B { get; set; }

        public int ToArgb() => A << 24 | R << 16 | G << 8 | B;

        public static implicit operator int(Color color) => color.ToArgb();
        public static Color Black => new Color(unchecked((int)0xFF000000));
        public static Color White => new Color(unchecked((int)0xFFFFFFFF));
        public static Color Blue => new Color(unchecked((int)0xFF0000FF));
        public static Color LightBlue => new Color(unchecked((int)0xFFADD8E6));
        public static Color Orange => new Color(unchecked((int)0xFFFFA500));

        public override string ToString() => "#" + ToArgb().ToString("X8");
    }

    public enum TypefaceStyle
    {
        Normal = 0,
        Bold = 1,
        BoldItalic = 3,
    }

    public class Typeface : Java.Lang.Object
    {
        Typeface() { }
        public static Typeface DefaultBold { get; } = new Typeface();
    }

    public class ColorFilter : Java.Lang.Object
    {
    }

    public class Rect : Java.Lang.Object
    {
    }

    public class PointF : Java.Lang.Object
    {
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
        }

        /// <summary>Encoded formats (a Java enum bound as a class).</summary>
        public sealed class CompressFormat : Java.Lang.Object
        {
            CompressFormat(SKEncodedImageFormat format) { Format = format; }
            internal SKEncodedImageFormat Format { get; }
            public static CompressFormat Jpeg { get; } = new CompressFormat(SKEncodedImageFormat.Jpeg);
            public static CompressFormat Png { get; } = new CompressFormat(SKEncodedImageFormat.Png);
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

        public int GetPixel(int x, int y) => (int)(uint)Image.GetPixel(x, y);

        public void SetPixel(int x, int y, Color color)
        {
            if (!IsMutable)
                throw new Java.Lang.IllegalStateException("Bitmap is immutable");
            Image.SetPixel(x, y, new SKColor(color.R, color.G, color.B, color.A));
        }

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

        /// <summary>A part of the source, transformed by the matrix (a rotation turns the picture).</summary>
        public static Bitmap CreateBitmap(Bitmap source, int x, int y, int width, int height, Matrix m, bool filter)
        {
            // The filter argument is ignored here; Android uses it to choose bilinear filtering
            // when the matrix scales or rotates.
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
            public int OutWidth { get; set; }
            public int OutHeight { get; set; }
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
                return new Bitmap(image, false);
            }
        }

        public static Bitmap DecodeStream(Stream stream, Rect outPadding, Options opts) => Decode(stream, opts);
        public static Task<Bitmap> DecodeStreamAsync(Stream stream, Rect outPadding, Options opts) => Task.Run(() => Decode(stream, opts));

        public static Bitmap DecodeFile(string pathName, Options opts)
        {
            if (!File.Exists(pathName))
                return null;
            using (var stream = File.OpenRead(pathName))
                return Decode(stream, opts);
        }

        public static Bitmap DecodeFileDescriptor(Java.IO.FileDescriptor fd, Rect outPadding, Options opts) => DecodeFile(fd.Path, opts);
        public static Task<Bitmap> DecodeFileDescriptorAsync(Java.IO.FileDescriptor fd, Rect outPadding, Options opts) => Task.Run(() => DecodeFileDescriptor(fd, outPadding, opts));
    }

    public class Paint : Java.Lang.Object
    {
        public enum Style
        {
            Fill,
            Stroke,
        }

        public Paint(PaintFlags flags) { AntiAlias = (flags & PaintFlags.AntiAlias) != 0; }
        public Color Color { get; set; } = Color.Black;
        public float StrokeWidth { get; set; } = 1;
        public bool AntiAlias { get; set; }
        public Style PaintStyle { get; private set; } = Style.Fill;
        public void SetStyle(Style style) => PaintStyle = style;

        /// <summary>
        /// The stroke cap is always round in this stub, while Android's Paint starts with a butt
        /// cap.
        /// </summary>
        internal SKPaint ToSkia() => new SKPaint
        {
            Color = new SKColor(Color.R, Color.G, Color.B, Color.A),
            StrokeWidth = StrokeWidth,
            IsAntialias = AntiAlias,
            Style = PaintStyle == Style.Stroke ? SKPaintStyle.Stroke : SKPaintStyle.Fill,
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
    }

    /// <summary>Draws on a bitmap.</summary>
    public class Canvas : Java.Lang.Object
    {
        readonly SKCanvas _canvas;

        public Canvas(Bitmap bitmap)
        {
            _canvas = new SKCanvas(bitmap.Image);
        }

        public void DrawPath(Path path, Paint paint)
        {
            using (var p = paint.ToSkia())
                _canvas.DrawPath(path.Value, p);
            _canvas.Flush();
        }
    }
}
