// Stand-in for the Android platform (no Android workload here): bitmaps (handed on to SkiaSharp), matrices, typefaces and drawables.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Android.Content.Res;
using SkiaSharp;

namespace Android.Graphics
{
    /// <summary>
    /// Bitmaps here wrap SkiaSharp bitmaps for scaling, rotating, decoding and JPEG encoding, and
    /// drawables carry the name of the resource they came from.
    /// </summary>
    public enum TypefaceStyle { Normal = 0, Bold = 1, Italic = 2, BoldItalic = 3 }

    public class Typeface { }

    public class Matrix
    {
        internal SKMatrix M = SKMatrix.Identity;
        public bool PostRotate(float degrees) { M = M.PostConcat(SKMatrix.CreateRotationDegrees(degrees)); return true; }
    }

    public class Bitmap
    {
        internal readonly SKBitmap Sk;
        internal Bitmap(SKBitmap sk) { Sk = sk; }

        public int Width => Sk.Width;
        public int Height => Sk.Height;

        public enum CompressFormat { Jpeg }

        public static Bitmap CreateScaledBitmap(Bitmap src, int dstWidth, int dstHeight, bool filter) =>
            new(src.Sk.Resize(new SKImageInfo(dstWidth, dstHeight), filter ? new SKSamplingOptions(SKFilterMode.Linear) : SKSamplingOptions.Default));

        /// <summary>The (x, y, width, height) part of the source, transformed by the matrix.</summary>
        public static Bitmap CreateBitmap(Bitmap source, int x, int y, int width, int height, Matrix m, bool filter)
        {
            var bounds = m.M.MapRect(new SKRect(0, 0, width, height));
            var result = new SKBitmap((int)Math.Round(bounds.Width), (int)Math.Round(bounds.Height));
            using (var canvas = new SKCanvas(result))
            {
                canvas.Clear(SKColors.Transparent);
                canvas.Translate(-bounds.Left, -bounds.Top);
                canvas.Concat(m.M);
                using var image = SKImage.FromBitmap(source.Sk);
                canvas.DrawImage(image, new SKRect(x, y, x + width, y + height), new SKRect(0, 0, width, height),
                    filter ? new SKSamplingOptions(SKFilterMode.Linear) : SKSamplingOptions.Default);
            }
            return new Bitmap(result);
        }

        public void Recycle() => Sk.Dispose();

        /// <summary>
        /// The format argument is ignored and the result is always JPEG, unlike Android, which
        /// encodes in the format it is given.
        /// </summary>
        public Task<bool> CompressAsync(CompressFormat format, int quality, Stream stream) =>
            Task.FromResult(Sk.Encode(stream, SKEncodedImageFormat.Jpeg, quality));
    }

    public static class BitmapFactory
    {
        public static Bitmap DecodeByteArray(byte[] data, int offset, int length)
        {
            // Data that is no picture gives null, as on Android.
            using var codec = SKCodec.Create(new MemoryStream(data, offset, length));
            return codec == null ? null : new Bitmap(SKBitmap.Decode(codec));
        }

        public static Bitmap DecodeFile(string pathName)
        {
            if (!File.Exists(pathName)) return null;
            var data = File.ReadAllBytes(pathName);
            return DecodeByteArray(data, 0, data.Length);
        }
    }
}

namespace Android.Graphics.Drawables
{
    /// <summary>Keeps the name of the drawable resource it came from (Name), if any.</summary>
    public class Drawable
    {
        public string Name { get; internal set; }
        public Drawable Current => this;
        public override string ToString() => Name ?? GetType().Name;
    }

    public class LayerDrawable : Drawable
    {
        readonly List<Drawable> layers;
        public LayerDrawable(Drawable[] layers) { this.layers = new List<Drawable>(layers); }
        public int NumberOfLayers => layers.Count;
        public Drawable GetDrawable(int index) => layers[index];
        public bool SetDrawable(int index, Drawable drawable) { layers[index] = drawable; return true; }
    }

    public class BitmapDrawable : Drawable
    {
        /// <summary>
        /// The Resources argument is ignored in this stub, whereas Android uses it to set the
        /// bitmap's target density.
        /// </summary>
        public BitmapDrawable(Resources res, Bitmap bitmap) { Bitmap = bitmap; }
        public Bitmap Bitmap { get; }
    }
}
