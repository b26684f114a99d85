/*
 * A fragment that edits the first additional-info record of a visit: its text and its image
 * attachments. The constructor copies the record and its text into fields, and OnCreateView shows
 * them and starts loading the existing attachments into the image adapter. The gallery and camera
 * menu items launch other activities, whose results return through OnActivityResult and are
 * appended to the adapter. The camera path must have permission first; if the permission is
 * missing it is requested, and the capture is retried from OnRequestPermissionsResult. Ok_Click
 * writes the text and any new adapter images back into the visit, stores it and navigates back.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Provider;
using Android.Support.V4.Content;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using VallaNix.CommonManagers;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace VallaNix.UI.Fragments
{
	class AdditionalInfoFragmentNorretec : V4AppFragmentBase
	{
		/// <summary>
		/// Activity results use the first two request codes and are routed by OnActivityResult. The
		/// permission code is only compared in OnRequestPermissionsResult.
		/// </summary>
		const int GetContentRequestCode = 1;
		const int ImageCaptureRequestCode = 2;
		const int CameraPermissionRequestCode = 0;

		int imageNum;

		RealmVisit visit;
		RealmAdditionalInfo additionalInfo;
		string infoText;

		TextView additionalInfoText;
		Spinner taskSpinner;
		RecyclerView imagesView;

		AttachmentImageAdapter imagesAdapter;

		/// <summary>
		/// Set in CaptureImage before the camera app starts, then read and cleared in
		/// OnImageCaptureResult. The camera returns its image through this URI rather than through
		/// the result intent.
		/// </summary>
		Android.Net.Uri currentCapturedImage;

		/// <summary>
		/// Used when Android recreates the fragment; visit, additionalInfo and infoText then stay
		/// unset.
		/// </summary>
		public AdditionalInfoFragmentNorretec()
		{
		}

		public AdditionalInfoFragmentNorretec(RealmVisit visit)
		{
			this.visit = visit;
			// Only the first entry is edited. With a null collection, Count > 0 compares null and
			// yields false, so info is null.
			var info = visit.AdditionalInfos?.Count > 0 ? visit.AdditionalInfos[0] : null;
			additionalInfo = info;

			if (info != null)
			{
				infoText = info.InfoText;
			}
		}

		public override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
			// Without this flag, OnCreateOptionsMenu is not called and the gallery and camera
			// items never appear.
			HasOptionsMenu = true;

			if (savedInstanceState != null)
			{
				LoadInstanceState(savedInstanceState);
			}
		}

		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			var activity = Activity as MainActivity;
			activity.SetDrawerEnabled(false);
			activity.SupportActionBar.SetDisplayHomeAsUpEnabled(true);
			activity.SupportActionBar.SetDisplayShowHomeEnabled(true);
			activity.SetTitle(Resource.String.additional_info_title);

			var view = inflater.Inflate(Resource.Layout.AdditionalInfoViewNorretec, container, false);
			additionalInfoText = view.FindViewById<TextView>(Resource.Id.info_input_txt);
			additionalInfoText.Text = infoText;

			imagesView = view.FindViewById<RecyclerView>(Resource.Id.images);
			imagesView.SetLayoutManager(new GridLayoutManager(Context, 2));
			imagesAdapter = new AttachmentImageAdapter();

			if (additionalInfo != null)
			{
				if (additionalInfo.Attachments?.Count > 0)
				{
					// Population runs on the thread pool and is not awaited, so the view is
					// returned before the attachments are loaded; an exception is caught inside
					// the task and goes no further.
					var task = Task.Run(async () =>
					{
						try
						{
							await imagesAdapter.PopulateFromAttachmentsAsync(additionalInfo.Attachments.ToList());
						}
						catch (Exception ex)
						{
							var msg = ex.Message;
						}
					});
				}
			}

			imagesView.SetAdapter(imagesAdapter);

			var okBtn = view.FindViewById<Button>(Resource.Id.ok);
			okBtn.Click += Ok_Click;

			return view;
		}

		public override void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater)
		{
			base.OnCreateOptionsMenu(menu, inflater);
			inflater.Inflate(Resource.Menu.menu_infopage, menu);
		}

		public override bool OnOptionsItemSelected(IMenuItem item)
		{
			var itemId = item.ItemId;
			if (itemId == Resource.Id.MenuItemGallery)
			{
				AddImage();
				return true;
			}

			else if (itemId == Resource.Id.MenuItemTakePicture)
			{
				CaptureImage();
				return true;
			}

			return base.OnOptionsItemSelected(item);
		}

		public override void OnRequestPermissionsResult(int requestCode, string[] permissions, Android.Content.PM.Permission[] grantResults)
		{
			base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
			// Retries the capture that was held back when CheckCameraPermission found the
			// permission missing.
			if (requestCode == CameraPermissionRequestCode
			    && grantResults.FirstOrDefault() == Android.Content.PM.Permission.Granted)
			{
				CaptureImage();
			}
		}

		bool CheckCameraPermission()
		{
			// Returns true only when the permission is already granted. Otherwise it starts an
			// asynchronous request and returns false, so the caller does nothing now.
			if (ContextCompat.CheckSelfPermission(Context, Android.Manifest.Permission.Camera)
			    == Android.Content.PM.Permission.Granted)
				return true;

			RequestPermissions(new[] { Android.Manifest.Permission.Camera }, CameraPermissionRequestCode);
			return false;
		}

		void CaptureImage()
		{
			try
			{
				var intent = new Intent(MediaStore.ActionImageCapture);

				// Permission is checked only after a camera app has been found, so no request is
				// made on a device without one.
				if (intent.ResolveActivity(Activity.PackageManager) != null
				    && CheckCameraPermission())
				{
					var imageFile = CreateImageFile();
					// FileProvider builds a content URI for the temp file; the authority string
					// must match a provider declared for the app.
					currentCapturedImage = FileProvider.GetUriForFile(Context, Context.ApplicationContext.PackageName + ".fileprovider", imageFile);

					// With ExtraOutput set, the camera writes the full image to this URI.
					intent.PutExtra(MediaStore.ExtraOutput, currentCapturedImage);
					StartActivityForResult(intent, ImageCaptureRequestCode);
				}
			}
			catch (Exception ex)
			{
				ErrorDialog.Show(Context, ex, Resource.String.general_error_title);
			}
		}

		void AddImage()
		{
			try
			{
				// GET_CONTENT with the openable category limits the picker to content that can be
				// opened as a stream; the type filter limits it to images.
				var intent = new Intent(Intent.ActionGetContent);
				intent.AddCategory(Intent.CategoryOpenable);
				intent.SetType("image/*");

				if (intent.ResolveActivity(Activity.PackageManager) != null)
				{
					StartActivityForResult(intent, GetContentRequestCode);
				}
			}
			catch (Exception ex)
			{
				ErrorDialog.Show(Context, ex, Resource.String.general_error_title);
			}
		}

		void Ok_Click(object sender, EventArgs e)
		{
			try
			{
				// Reuses the first record and marks it unsynchronized, or creates one and adds it
				// to the visit. A record without a Guid gets a new one.
				RealmAdditionalInfo info = null;

				if (visit.AdditionalInfos.Count > 0)
				{
					info = visit.AdditionalInfos[0];
					info.SynchronizedWithBackend = false;
				}
				else
				{
					info = new RealmAdditionalInfo();
					visit.AdditionalInfos.Add(info);
				}

				info.InfoText = additionalInfoText.Text;
				if (string.IsNullOrEmpty(info.Guid))
				{
					info.Guid = Guid.NewGuid().ToString();
				}
				
				// Adapter images are matched to attachments by Guid so that a reopened screen does
				// not duplicate them. Example: attachments A and B with adapter items A, B and C
				// adds only C.
				foreach (var image in imagesAdapter.Items)
				{
					bool attExists = info.Attachments.Any(a => a.Guid == image.Guid);
					if (!attExists)
					{
						var attachment = image.ToAttachment();
						info.Attachments.Add(attachment);
					}
				}

				IDatabaseManager db = R2MSApp.Db;
				bool success = db.StoreVisit(visit);
				
				if (!success)
				{
					ErrorDialog.Show(Activity, Resource.String.visit_save_fail, Resource.String.general_error_title);
				}
				else
				{
					//Show toast for a while and go back to previous screen
					Toast toast = Toast.MakeText(Context, Resource.String.visit_saved, ToastLength.Short);
					toast.Show();
				}

				// Navigation back happens whether or not the store succeeded.
				Activity.OnBackPressed();
			}

			catch (Exception ex)
			{
				ErrorDialog.Show(Context, ex, Resource.String.general_error_title);
			}
		}

		public override void OnSaveInstanceState(Bundle outState)
		{
			base.OnSaveInstanceState(outState);
			imagesAdapter.SaveInstanceState(outState);
		}

		void LoadInstanceState(Bundle savedInstanceState)
		{
		}

		Java.IO.File CreateImageFile()
		{
			// The name prefix carries a yyMMddHHmmss timestamp. CreateTempFile adds its own
			// characters before ".jpeg", so two captures in the same second still get distinct
			// files.
			var fileName = string.Format("lisatieto-{0:yyMMddHHmmss}", DateTime.Now);
			var dir = Activity.GetExternalFilesDir(Android.OS.Environment.DirectoryPictures);
			return Java.IO.File.CreateTempFile(fileName, ".jpeg", dir);
		}

		public override void OnActivityResult(int requestCode, int resultCode, Intent data)
		{
			base.OnActivityResult(requestCode, resultCode, data);
			switch (requestCode)
			{
				case GetContentRequestCode:
					OnGetContentResult((Result)resultCode, data);
					break;
				case ImageCaptureRequestCode:
					OnImageCaptureResult((Result)resultCode, data);
					break;
			}
		}

		void OnGetContentResult(Result resultCode, Intent data)
		{
			// A cancelled pick or a missing intent adds nothing.
			if (resultCode == Result.Ok && data != null)
			{
				var atch = new AttachmentImage()
				{
					Uri = data.Data
				};

				// Reads the display name and MIME type from the provider's row. A Guid is only
				// assigned when that row is found.
				var cursor = Activity.ContentResolver.Query(data.Data, null, null, null, null);

				if (cursor != null && cursor.MoveToFirst())
				{
					var name = cursor.GetString(cursor.GetColumnIndex("_display_name"));
					var mime = cursor.GetString(cursor.GetColumnIndex("mime_type"));
					atch.ImageName = name;
					atch.MimeType = mime;
					atch.Guid = Guid.NewGuid().ToString();
				}

				else
				{
					// When no row is found, the last URI segment serves as the name, and MimeType
					// and Guid stay unset.
					atch.ImageName = data.Data.LastPathSegment;
				}

				// The add is not awaited; it completes on its own.
				imagesAdapter.Add(atch).ConfigureAwait(false);
			}
		}

		void OnImageCaptureResult(Result resultCode, Intent data)
		{
			// Null when no capture is pending, so a stray result is ignored.
			if (currentCapturedImage != null)
			{
				if (resultCode == Result.Ok)
				{
					var img = new AttachmentImage()
					{
						ImageName = currentCapturedImage.LastPathSegment,
						MimeType = "image/jpeg",
						Uri = currentCapturedImage,
						Guid = Guid.NewGuid().ToString()
					};
					imagesAdapter.Add(img).ConfigureAwait(false);
				}
				else
				{
					// On a cancelled capture, the file created beforehand in CreateImageFile is
					// deleted.
					var filesDir = Activity.GetExternalFilesDir(Android.OS.Environment.DirectoryPictures);
					var capturedImage = new Java.IO.File(filesDir, currentCapturedImage.Path);
					capturedImage.Delete();
				}

				// Cleared so that a later result cannot reuse this URI.
				currentCapturedImage = null;
			}
		}
	}
}
