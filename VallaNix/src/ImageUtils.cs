/*
 * Reads an image from a content URI and decodes it downsampled toward a requested size. It turns
 * the image upright from its EXIF orientation and returns it as base64 JPEG text. The first decode
 * reads only the bounds to choose a sample factor. The second decode reads pixels from the same
 * descriptor, which is closed after rotation.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Android.App;
using Android.Graphics;
using Android.Media;
using Android.OS;
using Android.Runtime;
using Java.IO;
using Orientation = Android.Media.Orientation;
using Uri = Android.Net.Uri;

namespace VallaNix
{
	public static class ImageUtils {
		private static async Task<Bitmap> LoadScaledImageAsync(Uri androidUri, int width) {
			Bitmap bitmap = null;

			var requiredWidth = width;
			var requiredHeight = width;

			var options = new BitmapFactory.Options { InJustDecodeBounds = true };

			var fd = Application.Context.ContentResolver.OpenFileDescriptor(androidUri, "r");
			BitmapFactory.DecodeFileDescriptor(fd.FileDescriptor, null, options);

			// Calculate inSampleSize
			if ((options.OutWidth > 0) && (options.OutHeight > 0))
			{
				// Integer ratio against a square bound of width: a 4000x3000 image with width 1600
				// gives Max(2, 1) = 2. An image smaller than width gives 0, which Android treats
				// as no downsampling.
				options.InSampleSize = Math.Max(options.OutWidth / requiredWidth, options.OutHeight / requiredHeight);
			}

			// Decode bitmap with inSampleSize set
			options.InJustDecodeBounds = false;
			options.InPurgeable = true;

			var loadBitmap = await BitmapFactory.DecodeFileDescriptorAsync(fd.FileDescriptor, null, options);

			bitmap = loadBitmap;

			// The descriptor is always passed, so an EXIF reader is built and a bitmap is
			// returned.
			bitmap = MaybeRotate(bitmap, fd.FileDescriptor, null);

			fd.Close();

			return bitmap;
		}

		// Returns the resulting image as a Base 64 encoded string.
		public static async Task<string> ReadImageAsBase64Async(string fileUri, int width, int quality) {
			var androidUri = Uri.Parse(fileUri);

			var bitmap = await LoadScaledImageAsync(androidUri, width);

			string base64 = null;
			using (var stream = new MemoryStream())
			{
				// Quality runs from 0 to 100 for JPEG; higher values keep more detail and give
				// longer base64 text.
				bitmap.Compress(Bitmap.CompressFormat.Jpeg, quality, stream);

				var bytes = stream.ToArray();
				base64 = Convert.ToBase64String(bytes);
			}

			return base64;
		}

		//https://stackoverflow.com/a/21927470/9582456
		public static Bitmap MaybeRotate(Bitmap bmap, FileDescriptor fd, Stream stream)
		{
			int angle = 0;

			var exif = (fd != null) ? new ExifInterface(fd) :
					(stream != null) ? new ExifInterface(stream) :
					null;

			// With no descriptor and no stream the result is null, not the input bitmap.
			if (exif == null) return null;

			// A missing orientation tag counts as Normal, giving angle 0, yet a new bitmap is
			// still created below.
			int orientation = exif.GetAttributeInt(ExifInterface.TagOrientation, (int)Orientation.Normal);

			switch ((Orientation)orientation)
			{
				case Orientation.Rotate90:
					angle = 90;
					break;
				case Orientation.Rotate180:
					angle = 180;
					break;
				case Orientation.Rotate270:
					angle = 270;
					break;
				default:
					angle = 0;
					break;
			}

			Matrix matrix = new Matrix();
			matrix.PostRotate(angle);
			// Rotating by 90 or 270 swaps width and height in the result; the true flag filters
			// pixels while transforming.
			Bitmap bmp = Bitmap.CreateBitmap(bmap, 0, 0, bmap.Width, bmap.Height, matrix, true);

			return bmp;
		}
	}
}
