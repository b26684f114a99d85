/*
 * Lets the user attach images, either by taking a photo with the camera or by picking an image
 * document, and shows them in a RecyclerView through an AttachmentImageAdapter. Both paths end
 * with a file under the app's external Pictures directory. That file is exposed through a
 * FileProvider URI whose authority is the package name plus ".fileprovider", and an
 * AttachmentImage with a fresh Guid is added to the adapter. The menu starts each path with
 * StartActivityForResult, and OnActivityResult routes the result back by request code. A capture
 * first needs the camera permission, and the static currentCapturedImage carries the target URI
 * from the capture request to its result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Provider;
using Android.Runtime;
using Android.Support.V4.App;
using Android.Support.V4.Content;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;

namespace VallaNix
{
	public class ImageFragment : V4AppFragmentBase
	{
		/// <summary>
		/// Activity request codes matched in OnActivityResult; CameraPermissionRequestCode belongs
		/// to the separate permission request.
		/// </summary>
		private const int GetContentRequestCode = 1;
		private const int ImageCaptureRequestCode = 2;
		private int imageNum = 0;

		protected RecyclerView imagesView;
		protected AttachmentImageAdapter imagesAdapter;

		/// <summary>
		/// Static, so the URI handed to the camera app outlives this fragment instance if it is
		/// recreated while the camera runs; set in CaptureImage and cleared in
		/// OnImageCaptureResult.
		/// </summary>
		static Android.Net.Uri currentCapturedImage;

		private const int CameraPermissionRequestCode = 0;

		public ImageFragment()
		{
			// Needed so OnCreateOptionsMenu is called and the capture and attach actions appear.
			HasOptionsMenu = true;
		}

		public override void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater)
		{
			base.OnCreateOptionsMenu(menu, inflater);
			inflater.Inflate(Resource.Menu.add_image_menu, menu);
		}

		public override bool OnOptionsItemSelected(IMenuItem item)
		{
			switch (item.ItemId)
			{
				case Resource.Id.action_capture_image:
					CaptureImage();
					return true;
				case Resource.Id.action_attach_image:
					AddImage();
					return true;
				default:
					return base.OnOptionsItemSelected(item);
			}
		}

		public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Android.Content.PM.Permission[] grantResults)
		{
			base.OnRequestPermissionsResult(requestCode, permissions, grantResults);

			// Only the camera request is handled here; when its first result is granted, the
			// capture the user asked for is started again.
			if (requestCode == CameraPermissionRequestCode && grantResults.FirstOrDefault() == Permission.Granted)
			{
				CaptureImage();
			}
		}

		protected void InitImageView(RecyclerView view, IList<RealmAttachment> attachments, Bundle savedInstanceState)
		{
			imagesView = view;

			imagesAdapter = new AttachmentImageAdapter();

			// With saved state the adapter restores itself and the attachments list is not read
			// again.
			if (savedInstanceState != null)
			{
				imagesAdapter.RestoreSavedState(savedInstanceState);
			}
			else
			{
				if (attachments?.Any() == true)
				{
					// Loading runs on a thread-pool task that is not awaited, so the adapter is
					// attached below before loading finishes.
					Task.Run(async () =>
					{
						try
						{
							await imagesAdapter.PopulateFromAttachmentsAsync(attachments);
						}
						catch (Exception ex)
						{
							var m = ex.Message;
						}
					});
				}
			}

			imagesView.SetAdapter(imagesAdapter);
		}

		private bool CheckCameraPermission()
		{
			if (ContextCompat.CheckSelfPermission(Context, Android.Manifest.Permission.Camera) == Permission.Granted)
			{
				return true;
			}

			// The request is asynchronous; returning false ends this capture attempt, and
			// OnRequestPermissionsResult starts it again once granted.
			RequestPermissions(new string[] { Android.Manifest.Permission.Camera }, CameraPermissionRequestCode);

			return false;
		}

		private void CaptureImage()
		{
			try
			{
				var intent = new Intent(MediaStore.ActionImageCapture);
				// Nothing happens when no app can take a picture; the permission is checked only
				// after that is known.
				if (intent.ResolveActivity(Activity.PackageManager) != null)
				{
					if (CheckCameraPermission())
					{
						Java.IO.File imageFile = CreateImageFile();
						// The camera app writes into this file through the content URI; the URI is
						// kept in currentCapturedImage because the result Intent is not read for
						// it.
						currentCapturedImage = FileProvider.GetUriForFile(Context, Context.ApplicationContext.PackageName + ".fileprovider", imageFile);

						intent.PutExtra(MediaStore.ExtraOutput, currentCapturedImage);
						StartActivityForResult(intent, ImageCaptureRequestCode);
					}
				}
			}
			catch (Exception ex)
			{
				Log(ex, GetType().Name + ": exception when capturing image");
				ErrorDialog.Show(Context, ex, Resource.String.error);
			}
		}

		private void AddImage()
		{
			try
			{
				// ActionOpenDocument with CategoryOpenable limits the picker to images that can be
				// opened as a stream, which OnGetContentResult then copies.
				var intent = new Intent(Intent.ActionOpenDocument);
				intent.AddCategory(Intent.CategoryOpenable);
				intent.SetType("image/*");

				if (intent.ResolveActivity(Activity.PackageManager) != null)
				{
					StartActivityForResult(intent, GetContentRequestCode);
				}
			}
			catch (Exception ex)
			{
				Log(ex, "ImageFragment: exception when adding image");
				ErrorDialog.Show(Context, ex, Resource.String.error);
			}
		}

		public override void OnSaveInstanceState(Bundle outState)
		{
			base.OnSaveInstanceState(outState);
			// Relies on InitImageView having created imagesAdapter.
			imagesAdapter.SaveInstanceState(outState);
		}

		private void LoadInstanceState(Bundle savedInstanceState)
		{
		}

		private Java.IO.File CreateImageFile()
		{
			// Timestamp prefix runs from two-digit year to seconds; CreateTempFile adds a random
			// part before the ".jpeg" suffix, so two captures in the same second still get
			// distinct files.
			string imageFileName = string.Format("lisatieto-{0:yyMMddHHmmss}", DateTime.Now);
			var storageDir = Activity.GetExternalFilesDir(Android.OS.Environment.DirectoryPictures);

			return Java.IO.File.CreateTempFile(imageFileName, ".jpeg", storageDir);
		}

		private Java.IO.File CreateImageFile(string fileName)
		{
			var storageDir = Activity.GetExternalFilesDir(Android.OS.Environment.DirectoryPictures);

			// GetFileName drops any directory part of the picked name, e.g. "a/b/photo.png"
			// becomes "photo.png", so the copy stays inside storageDir; empty, "." and ".." fall
			// back to a generated name.
			var name = System.IO.Path.GetFileName(fileName);
			if (string.IsNullOrEmpty(name) || name == "." || name == "..")
			{
				return CreateImageFile();
			}

			var imgFile = new Java.IO.File(storageDir, name);
			// An existing file is not overwritten: its stem and extension go to CreateTempFile,
			// which makes a new name such as "photo" plus random digits plus ".png".
			if (imgFile.Exists())
			{
				var extension = System.IO.Path.GetExtension(imgFile.Path);
				var nameWithoutExt = System.IO.Path.GetFileNameWithoutExtension(imgFile.Path);
				return Java.IO.File.CreateTempFile(nameWithoutExt, extension, storageDir);
			}
			else
			{
				// Creates the empty file so the later FileStream opens an existing file.
				imgFile.CreateNewFile();
				return imgFile;
			}
		}

		public override void OnActivityResult(int requestCode, int resultCode, Intent data)
		{
			try
			{
				base.OnActivityResult(requestCode, resultCode, data);

				switch (requestCode)
				{
					case GetContentRequestCode:
						OnGetContentResult((Result)resultCode, data);
						break;
					// Other request codes are ignored; any exception is only logged, with no
					// dialog.
					case ImageCaptureRequestCode:
						OnImageCaptureResult((Result)resultCode, data);
						break;
				}
			}
			catch (Exception ex)
			{
				Log(ex, string.Format("{0}: exception when receiving activity result: (requestCode={1}, resultCode={2}, data={3})\n",
					GetType().Name, requestCode, resultCode, data));
			}
		}

		private void OnGetContentResult(Result resultCode, Intent data)
		{
			if (resultCode == Result.Ok && data != null)
			{
				string fileName = null;
				string mimeType = null;
				// The display name and MIME type are read from the provider's first row; without a
				// cursor or row, the URI's last segment becomes the name and MimeType stays null.
				var cursor = Context.ContentResolver.Query(data.Data, null, null, null, null);
				if (cursor != null && cursor.MoveToFirst())
				{
					fileName = cursor.GetString(cursor.GetColumnIndex("_display_name"));
					mimeType = cursor.GetString(cursor.GetColumnIndex("mime_type"));
				}
				else
				{
					fileName = data.Data.LastPathSegment;
				}

				var imageFile = CreateImageFile(fileName);
				// Copies the picked content into the app's own file; the image then refers to that
				// file's FileProvider URI, not to the picked one.
				using (var istr = Context.ContentResolver.OpenInputStream(data.Data))
				using (var fileStream = new System.IO.FileStream(imageFile.AbsolutePath, System.IO.FileMode.OpenOrCreate))
				{
					istr.CopyTo(fileStream);
				}

				var imageUri = FileProvider.GetUriForFile(Context, Context.ApplicationContext.PackageName + ".fileprovider", imageFile);

				var image = new AttachmentImage { Uri = imageUri };
				image.ImageName = fileName;
				image.MimeType = mimeType;
				image.Guid = Guid.NewGuid().ToString();
				imagesAdapter.Add(image).ConfigureAwait(false);
			}
		}

		private void OnImageCaptureResult(Result resultCode, Intent data)
		{
			// A result with no pending capture URI is ignored.
			if (currentCapturedImage != null)
			{
				if (resultCode == Result.Ok)
				{
					// The MIME type matches the ".jpeg" suffix given by CreateImageFile.
					var image = new AttachmentImage { ImageName = currentCapturedImage.LastPathSegment, MimeType = "image/jpeg", Uri = currentCapturedImage, Guid = Guid.NewGuid().ToString() };
					imagesAdapter.Add(image).ConfigureAwait(false);
				}
				else
				{
					// tiedosto on aikaansaatu jo aiemmin ja annettu käytettäväksi intentille,
					// jätetty tyhjäksi jos operaatio epäonnistui
					var imgFile = new Java.IO.File(Activity.GetExternalFilesDir(Android.OS.Environment.DirectoryPictures), currentCapturedImage.Path);
					imgFile.Delete();

				}
				// Cleared on both paths so a later result cannot reuse this URI.
				currentCapturedImage = null;
			}
		}
	}
}
