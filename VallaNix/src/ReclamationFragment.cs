/*
 * Runs the screen where a report is written for a route task: it shows location, product, reason,
 * corrective actions, a capture time, an optional custom time, and a grid of attached images. The
 * task and any existing report come from the constructor, or from the saved bundle when Android
 * rebuilds the fragment. Images from the camera or the content picker arrive through
 * OnActivityResult and go into the adapter. A camera image is also stored at once with UserSaved
 * false. Pressing OK copies the views into the visit's report, marks every listed image as saved
 * and stores the whole visit. OnDestroy removes still-unsaved attachments only when back was
 * signalled without OK. The task, capture URI, image stash and button flags are static, so they
 * outlive any one fragment instance; AttachmentImage carries one image's metadata, converts it to
 * a stored attachment or a bundle, and decodes downscaled bitmaps.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.Net;
using Java.IO;
using Android.Support.V4.Content;
using System.Linq;
using System.Threading.Tasks;
using Android.Database;
using Android.Provider;

namespace VallaNix
{
	class ReclamationFragment : V4AppFragmentBase
	{
		/* REQUEST CODES */
		private const int GetContentRequestCode = 1;
		private const int ImageCaptureRequestCode = 2;
		/// <summary>
		/// Permission results come back through OnRequestPermissionsResult, not OnActivityResult,
		/// so this code is matched apart from the two activity request codes above.
		/// </summary>
		private const int CameraPermissionRequestCode = 0;

		/* MEMBERS */
		static RealmTask task;
		/// <summary>
		/// Per-instance report being edited; stays null until one is found in the visit or
		/// CheckReclamation creates and attaches one.
		/// </summary>
		RealmReclamation reclamation;
		/// <summary>
		/// Static, so the URI set just before the camera is launched is still there when the result
		/// reaches a recreated instance; it is cleared once the result is handled or OK is pressed.
		/// </summary>
		static Android.Net.Uri currentCapturedImage;
		/// <summary>
		/// Last camera image, kept so CheckImageCaptureStash can put it back into the adapter after
		/// stored attachments reload and it is missing from the list.
		/// </summary>
		static AttachmentImage AttachmentImageStash = null;

		TextView locationView, productView, reasonView, actionsView;
		Android.Widget.Switch exceptionalTimeSwitch;
		Android.Support.V7.Widget.RecyclerView imagesView;
		AttachmentImageAdapter imagesAdapter;

		string product;
		string location;
		DateTime time;
		/// <summary>
		/// Null only before OnCreate; a new fragment starts it equal to time, and OnCreateView
		/// reads its Value without checking.
		/// </summary>
		DateTime? customTime;

		/// <summary>
		/// Static and shared by all instances; OnDestroy resets both after deciding whether to
		/// purge.
		/// </summary>
		static bool okPressed = false, backPressed = false; // The pressing of back button works to both edit reclamation and delete reclamation, depending of type of edition

		public ReclamationFragment()
		{ }

		/// <summary>
		/// Picks the visit's report whose TaskId equals this task's Id. When none matches, it only
		/// seeds the product and location text, so the report object is created later by OK or by a
		/// camera result.
		/// </summary>
		public ReclamationFragment(RealmTask task)
		{
			AttachmentImageStash = null;
			ReclamationFragment.task = task;
			// Get stored Reclamation for the route point from database if there is any
			if (task.Visit.Reclamations?.Count > 0)
			{
				var storedReclamation = task.Visit.Reclamations.FirstOrDefault(r => r.TaskId == task.Id);
				if (storedReclamation != null)
				{
					this.reclamation = storedReclamation;
				}
				else
				{
					// Falls back to an empty string here, while the branch below may leave product
					// null; both skip the view assignment in OnCreateView.
					product = task.OrderRow.Cargo?.Name ?? "";
					location = task.Parent.PlaceName;
				}
			}
			else
			{
				product = task.OrderRow.Cargo?.Name;
				location = task.Parent.PlaceName;
			}
		}

		/// <summary>
		/// The options menu is enabled so the camera and gallery items appear.
		/// </summary>
		public override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
			HasOptionsMenu = true;

			// If new fragment, save current time. If restoring from savedInstanceState load values from there.
			if (savedInstanceState == null)
			{
				// Both values start at now, so the custom time pickers open at the current date
				// and time.
				time = DateTime.Now;
				customTime = time;
			}
			else
			{
				LoadInstanceState(savedInstanceState);
			}
		}

		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			// Assumes the host activity is MainActivity; the drawer is disabled and the up arrow
			// shown while this screen is open.
			var activity = Activity as MainActivity;
			activity.SetDrawerEnabled(false);
			activity.SupportActionBar.SetDisplayHomeAsUpEnabled(true);
			activity.SupportActionBar.SetDisplayShowHomeEnabled(true);
			activity.SetTitle(Resource.String.report_content);

			// Inflate the layout for this fragment
			var view = inflater.Inflate(Resource.Layout.fragment_reclamation, container, false);
			locationView = view.FindViewById<TextView>(Resource.Id.location_value_id);
			if (!string.IsNullOrEmpty(location))
			{
				locationView.Text = location;
			}

			productView = view.FindViewById<TextView>(Resource.Id.product_value_id);
			if (!string.IsNullOrEmpty(product))
			{
				productView.Text = product;
			}

			reasonView = view.FindViewById<TextView>(Resource.Id.reason_value_id);
			actionsView = view.FindViewById<TextView>(Resource.Id.corrective_value_id);
			exceptionalTimeSwitch = view.FindViewById<Android.Widget.Switch>(Resource.Id.exceptional_time_switch_id);

			if (reclamation != null)
			{
				reasonView.Text = reclamation.Info;
				actionsView.Text = reclamation.CorrectiveActions;
				// A non-blank stored custom time turns the switch on and shows both custom fields;
				// Toggle fires CheckedChange only if that handler is already attached, and it is
				// attached further down.
				if (!string.IsNullOrWhiteSpace(reclamation.CustomTimeDT))
				{
					exceptionalTimeSwitch.Toggle();
					customTime = DateTime.Parse(reclamation.CustomTimeDT);
					// Show custom time and date fields
					view.FindViewById<TextView>(Resource.Id.exceptional_time_value_id).Visibility = ViewStates.Visible;
					view.FindViewById<TextView>(Resource.Id.exceptional_time_date_id).Visibility = ViewStates.Visible;
				}
				// Reports with no stored time get the current time string before parsing, so
				// DateTime.Parse below gets a value.
				if (reclamation.TimeDT == null)
				{
					reclamation.TimeDT = Utils.GetDateNow();
				}

				time = DateTime.Parse(reclamation.TimeDT);
			}

			imagesView = view.FindViewById<Android.Support.V7.Widget.RecyclerView>(Resource.Id.images_id);
			imagesView.SetLayoutManager(new Android.Support.V7.Widget.GridLayoutManager(Context, 2));
			imagesAdapter = new AttachmentImageAdapter();
			if (reclamation != null && reclamation.Attachments?.Count > 0)
			{
				// Subscribed before population starts, so the stash check runs after the stored
				// images are loaded and the captured image is not added twice.
				imagesAdapter.AdapterPopulated += ImagesAdapter_AdapterPopulated;

				// Loading runs off the UI thread, and any exception is dropped so the screen still
				// opens without images.
				Task.Run(async () =>
				{
					try
					{
						await imagesAdapter.PopulateFromAttachmentsAsync(reclamation.Attachments.ToList());
					}
					catch (Exception e)
					{
						//the image might not be available any more (user might have removed the picture from the gallery)
					}
				});
			}
			imagesView.SetAdapter(imagesAdapter);

			// The "g" format gives the short date plus short time for the current culture.
			view.FindViewById<TextView>(Resource.Id.retrieve_time_value_id).Text = time.ToString("g");
			view.FindViewById<Button>(Resource.Id.accept_button_id).Click += Ok_Click;

			view.FindViewById<TextView>(Resource.Id.exceptional_time_value_id).Text = customTime.Value.ToString("t");
			view.FindViewById<TextView>(Resource.Id.exceptional_time_value_id).Click += ExceptionalTime_Click;

			view.FindViewById<TextView>(Resource.Id.exceptional_time_date_id).Text = customTime.Value.ToString("d");
			view.FindViewById<TextView>(Resource.Id.exceptional_time_date_id).Click += ExceptionalDate_Click;

			exceptionalTimeSwitch.CheckedChange += ExceptionalTimeSwitch_CheckedChange;

			return view;
		}

		/// <summary>
		/// Unsubscribes first so the stash check runs for the first population only.
		/// </summary>
		private void ImagesAdapter_AdapterPopulated(object sender, EventArgs e)
		{
			imagesAdapter.AdapterPopulated -= ImagesAdapter_AdapterPopulated;
			CheckImageCaptureStash();
		}

		public override void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater)
		{
			base.OnCreateOptionsMenu(menu, inflater);
			inflater.Inflate(Resource.Menu.reclamation_menu, menu);
		}

		public override bool OnOptionsItemSelected(IMenuItem item)
		{
			switch (item.ItemId)
			{
				case Resource.Id.reclamation_menu_image:
					CaptureImage();
					return true;

				case Resource.Id.reclamation_menu_add_image:
					AddImage();
					return true;

				default:
					return base.OnOptionsItemSelected(item);
			}
		}

		/// <summary>
		/// A grant restarts the capture that asked for permission; a denial does nothing.
		/// </summary>
		public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Android.Content.PM.Permission[] grantResults)
		{
			base.OnRequestPermissionsResult(requestCode, permissions, grantResults);

			switch (requestCode)
			{
				case CameraPermissionRequestCode:
					if (grantResults.FirstOrDefault() == Android.Content.PM.Permission.Granted)
					{
						CaptureImage();
					}
					break;
			}
		}

		/// <summary>
		/// Returns true only when the camera permission is already held; otherwise it starts the
		/// request and returns false, and the capture resumes from OnRequestPermissionsResult.
		/// </summary>
		bool CheckCameraPermission()
		{
			if (ContextCompat.CheckSelfPermission(Context, Android.Manifest.Permission.Camera) != Android.Content.PM.Permission.Granted)
			{
				RequestPermissions(new[] { Android.Manifest.Permission.Camera }, CameraPermissionRequestCode);
				return false;
			}

			return true;
		}

		/// <summary>
		/// Clears the stash, checks that an app handles image capture, then makes an empty file and
		/// passes its content URI as the output target; the camera app writes the photo there.
		/// </summary>
		void CaptureImage()
		{
			try
			{
				AttachmentImageStash = null;
				Intent intent = new Intent(MediaStore.ActionImageCapture);
				if (intent.ResolveActivity(Activity.PackageManager) != null)
				{
					if (CheckCameraPermission())
					{
						Java.IO.File imageFile = CreateImageFile();
						// The authority is the package name plus ".fileprovider", and a
						// FileProvider with that authority must be declared for this call to
						// succeed.
						currentCapturedImage = FileProvider.GetUriForFile(Context, Context.ApplicationContext.PackageName + ".fileprovider", imageFile);
						intent.PutExtra(MediaStore.ExtraOutput, currentCapturedImage);
						StartActivityForResult(intent, ImageCaptureRequestCode);
					}
				}
			}
			catch (System.Exception e)
			{
				ErrorDialog.Show(Context, e, Resource.String.unexpected_error);
			}
		}

		/// <summary>
		/// Opens the system picker for any openable image; the chosen URI comes back under
		/// GetContentRequestCode.
		/// </summary>
		void AddImage()
		{
			try
			{
				Intent getContentIntent = new Intent(Intent.ActionGetContent);
				getContentIntent.AddCategory(Intent.CategoryOpenable);
				// The wildcard subtype allows any image format.
				getContentIntent.SetType("image/*");

				if (getContentIntent.ResolveActivity(Activity.PackageManager) != null)
				{
					StartActivityForResult(getContentIntent, GetContentRequestCode);
				}
			}
			catch (System.Exception e)
			{
				ErrorDialog.Show(Context, e, Resource.String.unexpected_error);
			}
		}

		/// <summary>
		/// Set first so the OnDestroy started by OnBackPressed below skips the purge of unsaved
		/// attachments.
		/// </summary>
		void Ok_Click(object sender, EventArgs e)
		{
			try
			{
				okPressed = true;
				//The images will be saved or deleted images will be removed on fragment destroy

				// Save reclamation into Database
				// 1. if we are editin old reclamation this is always not null
				// 2. if this was a new reclamation, we need to create it before saving
				RealmReclamation _reclamation = null;
				// Looks the report up in the visit again instead of using the reclamation field,
				// so a report created meanwhile by a camera result is reused rather than
				// duplicated.
				_reclamation = task.Visit.GetReclamationByTaskId(task.Id.Value);
				if (_reclamation != null)
				{
					// An edited report is flagged as not synchronized so it is sent to the backend
					// again.
					_reclamation.SynchronizedWithBackend = false;
				}
				else
				{
					_reclamation = new RealmReclamation();
					_reclamation.TaskId = task.Id;
					task.Visit.Reclamations.Add(_reclamation);
				}
				// Reports created by CheckReclamation already have a Guid; only reports created
				// here get a new one.
				if (string.IsNullOrEmpty(_reclamation.Guid))
				{
					_reclamation.Guid = Guid.NewGuid().ToString();
				}
				_reclamation.OrderNumber = task.OrderRow?.Order?.Number;
				_reclamation.WaybillNumber = task.WaybillNumberToShow;

				// The stored time is always reset to the moment OK is pressed, whatever the screen
				// showed.
				_reclamation.TimeDT = Utils.GetDateNow();
				// The custom time is kept only while the switch is on; switching it off clears any
				// earlier custom time on save.
				_reclamation.CustomTimeDT = exceptionalTimeSwitch.Checked ? Utils.DateTimeToString(customTime) : null;

				_reclamation.Location = locationView.Text;
				_reclamation.Product = productView.Text;
				_reclamation.Info = reasonView.Text;
				_reclamation.CorrectiveActions = actionsView.Text;

				//Add images to database
				foreach (var image in imagesAdapter.Items)
				{
					// Attachments are matched to images by Guid; a match is only flagged as saved,
					// so images stored earlier by a camera result are not added twice.
					var exists = _reclamation.Attachments.Any(a => a.Guid == image.Guid);
					if (!exists)
					{
						var attachment = image.ToAttachment();
						attachment.UserSaved = true;
						_reclamation.Attachments.Add(attachment);
					}
					else
					{
						// UserSaved true protects the attachment from the purge in OnDestroy.
						_reclamation.Attachments.First(a => a.Guid == image.Guid).UserSaved = true;
					}
				}
				var activity = Activity;
				var db = R2MSApp.Db;
				// The whole visit is stored, and the route is then refreshed from the database
				// whether or not the store succeeded.
				bool saveSuccess = db.StoreVisitAndMergeWithExisting(task.Visit);
				R2MSApp.SetRouteUpdatedFromDatabase(task.Visit.Parent);
				if (!saveSuccess)
				{
					ErrorDialog.Show(Activity, Resource.String.report_saving_failed, Resource.String.unexpected_error);
				}
				else
				{
					var toast = Toast.MakeText(Context, Resource.String.report_saved, ToastLength.Short);
					toast.Show();
				}

				// Navigation back happens after both success and failure; the static task and
				// capture URI are cleared afterwards.
				Activity.OnBackPressed();
				task = null;
				_reclamation = null;
				currentCapturedImage = null;
			}
			catch (System.Exception exc)
			{
				ErrorDialog.Show(Context, exc, Resource.String.unexpected_error);
			}
		}

		private void ExceptionalTime_Click(object sender, EventArgs e)
		{
			DateTime curtime = customTime ?? time;

			// The last argument selects the 24-hour picker; it opens at the custom time, or at the
			// capture time when no custom time is set.
			TimePickerDialog tpd = new TimePickerDialog(Activity, startTimePickerCallBack, curtime.Hour, curtime.Minute,
														true);
			tpd.Show();
		}

		void startTimePickerCallBack(object sender, TimePickerDialog.TimeSetEventArgs e)
		{
			// Keeps the date and replaces hour and minute, seconds zero: a custom time of 14:30:20
			// with 9:05 picked becomes 09:05:00 on the same day.
			customTime = (customTime ?? time).Date + new TimeSpan(e.HourOfDay, e.Minute, 0);
			View.FindViewById<TextView>(Resource.Id.exceptional_time_value_id).Text = customTime.Value.ToString("t");
		}

		private void ExceptionalDate_Click(object sender, EventArgs e)
		{
			DateTime curtime = customTime ?? time;
			// The Android date picker counts months from zero, so March (3) is passed as 2.
			DatePickerDialog dpd = new DatePickerDialog(Activity, startDatePickerCallBack, curtime.Year, curtime.Month - 1, curtime.Day);
			dpd.Show();
		}

		void startDatePickerCallBack(object sender, DatePickerDialog.DateSetEventArgs e)
		{
			// Keeps the time of day and replaces the date: a custom 09:05 with a new day picked
			// becomes 09:05 on that day.
			customTime = e.Date + (customTime ?? time).TimeOfDay;
			View.FindViewById<TextView>(Resource.Id.exceptional_time_date_id).Text = customTime.Value.ToString("d");
		}

		private void ExceptionalTimeSwitch_CheckedChange(object sender, CompoundButton.CheckedChangeEventArgs e)
		{
			// Invisible hides the fields but keeps their space in the layout.
			View.FindViewById<TextView>(Resource.Id.exceptional_time_value_id).Visibility = e.IsChecked ? ViewStates.Visible : ViewStates.Invisible;
			View.FindViewById<TextView>(Resource.Id.exceptional_time_date_id).Visibility = e.IsChecked ? ViewStates.Visible : ViewStates.Invisible;
		}

		/// <summary>
		/// Times are saved as ticks; the custom time is written only when set, and
		/// LoadInstanceState reads it only when the key exists.
		/// </summary>
		public override void OnSaveInstanceState(Bundle outState)
		{
			base.OnSaveInstanceState(outState);

			// Save time
			outState.PutLong("time", time.Ticks);
			if (customTime != null)
			{
				outState.PutLong("customTime", customTime.Value.Ticks);
			}

			// The task and the adapter's image list go into the same bundle, and LoadInstanceState
			// reads the task back from it.
			Utils.SaveInstanceState(outState, task);
			imagesAdapter.SaveInstanceState(outState);
		}

		/// <summary>
		/// Copies the current text into the in-memory report, so a later visit store, such as the
		/// one after a camera capture, carries what was typed.
		/// </summary>
		public override void OnViewStateRestored(Bundle savedInstanceState)
		{
			base.OnViewStateRestored(savedInstanceState);
			if (reclamation != null)
			{
				//update the report, this makes it unnecessary to save it when proceeding to add images
				reclamation.Location = locationView.Text;
				reclamation.Product = productView.Text;
				reclamation.Info = reasonView.Text;
				reclamation.CorrectiveActions = actionsView.Text;
			}
		}

		void LoadInstanceState(Bundle savedInstanceState)
		{
			// A recreated fragment has no constructor argument, so the task comes from the bundle
			// and the report is looked up in the database.
			task = Utils.LoadTaskInstanceState(savedInstanceState);
			CheckReclamation(checkDb: true);

			// Load time
			time = new DateTime(savedInstanceState.GetLong("time"));
			// Without the key, customTime keeps its previous value.
			if (savedInstanceState.ContainsKey("customTime"))
			{
				customTime = new DateTime(savedInstanceState.GetLong("customTime"));
			}
		}

		private Java.IO.File CreateImageFile()
		{
			// Create an image file name
			string fileName = string.Format("laatupoikkeama-{0:yyMMddHHmmss}", DateTime.Now);
			// Images go to the app's pictures folder in external storage, which CreateTmpFile and
			// the cancel branch of the capture result also use.
			var storageDir = Activity.GetExternalFilesDir(Android.OS.Environment.DirectoryPictures);

			// CreateTempFile puts random digits between the timestamp prefix and the suffix, so
			// two captures in the same second still get separate files.
			var image = Java.IO.File.CreateTempFile(
				fileName,  /* prefix */
				".jpeg",   /* suffix */
				storageDir      /* directory */);

			return image;
		}

		public override void OnActivityResult(int requestCode, int resultCode, Intent data)
		{
			base.OnActivityResult(requestCode, resultCode, data);

			switch (requestCode)
			{
				case GetContentRequestCode:
					// The raw int is cast to the Result enum, so Ok can be compared by name.
					OnGetContentResult((Result)resultCode, data);
					break;
				case ImageCaptureRequestCode:
					OnImageCaptureResult((Result)resultCode, data);
					break;
			}
		}

		/// <summary>
		/// Only an OK result that carries data adds an image; the display name and MIME type come
		/// from the first row the content resolver returns.
		/// </summary>
		void OnGetContentResult(Result resultCode, Intent data)
		{
			if (resultCode == Result.Ok && data != null)
			{
				AttachmentImage attachment = new AttachmentImage
				{
					Uri = data.Data
				};

				ICursor cursor = Activity.ContentResolver.Query(data.Data, null, null, null, null);
				if (cursor != null && cursor.MoveToFirst())
				{
					var displayName = cursor.GetString(cursor.GetColumnIndex(OpenableColumns.DisplayName));
					// Read by column name; if the provider lacks the column, GetColumnIndex
					// returns -1.
					var mimeType = cursor.GetString(cursor.GetColumnIndex("mime_type"));
					attachment.ImageName = displayName;
					attachment.MimeType = mimeType;
					attachment.Guid = Guid.NewGuid().ToString();
				}
				else
				{
					// With no cursor row the name falls back to the last URI segment, and Guid and
					// MimeType stay unset.
					attachment.ImageName = data.Data.LastPathSegment;
				}

				// The add is started without waiting for it.
				imagesAdapter.Add(attachment).ConfigureAwait(false);
			}
		}

		/// <summary>
		/// Does nothing when no capture URI is pending, for example after OK cleared it.
		/// </summary>
		void OnImageCaptureResult(Result resultCode, Intent data)
		{
			if (currentCapturedImage != null)
			{
				if (resultCode == Result.Ok)
				{
					AttachmentImage attachment = new AttachmentImage
					{
						ImageName = currentCapturedImage.LastPathSegment,
						MimeType = "image/jpeg",
						Uri = currentCapturedImage,
						Guid = Guid.NewGuid().ToString()
					};

					imagesAdapter.Add(attachment).ConfigureAwait(false);
					// The stash lets CheckImageCaptureStash restore this image if the adapter is
					// rebuilt from stored attachments that were loaded before this one.
					AttachmentImageStash = attachment;
					//if the user leaves without committing, we'll delete the image from the gallery (in OnDestroy)

					// Let's save the capture reclamation attachment now, but with useruploaded flag false
					var att = attachment.ToAttachment();
					// UserSaved false marks the attachment as not yet confirmed, so OnDestroy
					// removes it when the user backs out.
					att.UserSaved = false;
					// Create report if it is not created. This is needed because activity result might
					// occur in different lifecycle than OnResume
					CheckReclamation();
					// CheckReclamation comes first because this result can arrive before any
					// report exists for the visit.
					reclamation.Attachments.Add(att);
					// Store it in database, needed in case of user does not press ok
					var dbRes = R2MSApp.Db.StoreVisitAndMergeWithExisting(task.Visit);
					R2MSApp.SetRouteUpdatedFromDatabase(task.Visit.Parent);
				}
				else
				{
					// On a cancelled or failed capture, a file path is built from the pictures
					// folder and the capture URI's path, and that file is deleted.
					var imagesDirectory = Activity.GetExternalFilesDir(Android.OS.Environment.DirectoryPictures);
					Java.IO.File imageFile = new Java.IO.File(imagesDirectory, currentCapturedImage.Path);
					imageFile.Delete();
				}
				currentCapturedImage = null;
			}
		}

		/// <summary>
		/// Resolves the report in three steps: when checkDb is set, the database copy replaces the
		/// visit's report list; otherwise the first report already in the visit is used; failing
		/// both, a new report is created and becomes the visit's only report.
		/// </summary>
		void CheckReclamation(bool checkDb = false)
		{
			if (checkDb)
			{
				var reclamationFromDb = GetReclamationFromDb(task);
				if (reclamationFromDb != null)
				{
					// Task was not cloned from db, need to set it there
					reclamation = reclamationFromDb;
					// Clearing before adding leaves the visit with one report, the one this
					// fragment edits.
					task.Visit.Reclamations.Clear();
					task.Visit.Reclamations.Add(reclamationFromDb);
				}
			}
			// Try to use the already active reclamation on the clone
			if (reclamation == null)
			{
				// Recheck
				if (task.Visit.Reclamations.Count() > 0)
					reclamation = task.Visit.Reclamations[0];

			}
			// If no luck then create new reclamation
			if (reclamation == null)
			{
				try
				{
					reclamation = new RealmReclamation();
					reclamation.TaskId = task.Id;
					reclamation.OrderNumber = task.OrderRow?.Order?.Number;
					reclamation.WaybillNumber = task.WaybillNumberToShow;

					reclamation.TimeDT = Utils.GetDateNow();
					reclamation.Guid = Guid.NewGuid().ToString();

					task.Visit.Reclamations.Clear();
					task.Visit.Reclamations.Add(reclamation);
				}
				catch (Exception)
				{
					throw;
				}
			}
		}

		/// <summary>
		/// Returns null unless both the visit and its route have ids; otherwise it returns the
		/// first report of a fresh in-memory copy of the visit, without matching the task id.
		/// </summary>
		RealmReclamation GetReclamationFromDb(RealmTask task)
		{
			if (task.Visit.Id != null && task.Visit.Route.Id != null)
			{
				var v = R2MSApp.Db.GetVisitAsMemoryClone((long)task.Visit.Id, (long)task.Visit.Route.Id);

				return v.Reclamations.FirstOrDefault();
			}
			else
			{
				return null;
			}
		}

		void CheckImageCaptureStash()
		{
			if (AttachmentImageStash != null)
			{
				// Matched by Guid; the stash is cleared only after a successful re-add, and is
				// left in place when the image is already listed.
				var imageInList = imagesAdapter.Items.FirstOrDefault(i => i.Guid == AttachmentImageStash.Guid);
				if (imageInList == null)
				{
					imagesAdapter.Add(AttachmentImageStash)
						.ContinueWith(t =>
						{
							AttachmentImageStash = null;
						}).ConfigureAwait(false);
				}
			}
		}

		/// <summary>
		/// Purges only when back was signalled and OK was not pressed; attachments with UserSaved
		/// null or false are removed, and the visit is stored only if any were removed.
		/// </summary>
		public override void OnDestroy()
		{
			//Handle possible saved, but not synchronized reclamation attachments
			//Purge all reclamation attachments that were not saved yet, before destroy
			if (!okPressed && backPressed)
			{
				if (reclamation != null)
				{
					var unSavedRclamationAttachments = reclamation.Attachments.Where(a => a.UserSaved == null || a.UserSaved == false).ToList();
					if (unSavedRclamationAttachments.Count > 0)
					{
						foreach (var ura in unSavedRclamationAttachments)
						{
							reclamation.Attachments.Remove(ura);
						}
						SaveCurrentState();
					}
				}
			}
			// Both static flags are reset so the next fragment starts clean.
			okPressed = false;
			backPressed = false;
			base.OnDestroy();
		}

		/// <summary>
		/// Stores the visit and refreshes its route, returning the store result.
		/// </summary>
		bool SaveCurrentState()
		{
				var dbRes = R2MSApp.Db.StoreVisitAndMergeWithExisting(task.Visit);
				R2MSApp.SetRouteUpdatedFromDatabase(task.Visit.Parent);

				return dbRes;
		}

		/// <summary>
		/// Called from outside this class to mark that back was pressed, so the next OnDestroy
		/// purges unsaved attachments.
		/// </summary>
		public void SetBackpressed()
		{
			backPressed = true;
		}
	}

	/// <summary>
	/// Holds one image's metadata for the adapter: name, type, content URI, Guid and optional
	/// stream, plus lazily decoded thumbnail and small bitmaps.
	/// </summary>
	public class AttachmentImage
	{
		public string ImageName { get; set; }

		public string MimeType { get; set; }

		public System.IO.Stream ImageStream { get; private set; }

		public Android.Net.Uri Uri { get; set; }

		public Android.Graphics.Bitmap Thumbnail { get; private set; }

		public Android.Graphics.Bitmap SmallImage { get; private set; }

		public string Guid { get; set; }

		public AttachmentImage()
		{
		}

		public AttachmentImage(string imagePath, string mimeType)
		{
			ImageName = imagePath;
			MimeType = mimeType;
		}

		/// <summary>
		/// Returns null when building the attachment throws, for example when Uri is null and
		/// ToString fails.
		/// </summary>
		public RealmAttachment ToAttachment()
		{
			RealmAttachment realmAttachment = null;

			try
			{
				realmAttachment = new RealmAttachment
				{
					MimeType = MimeType,
					Guid = Guid,
					Uri = Uri.ToString()
				};
			}
			catch (Exception)
			{
				//there may not be data or the data cannot be loaded
			}

			return realmAttachment;
		}

		/// <summary>
		/// Ensures a file named ImageName exists in the pictures folder and points Uri at it
		/// through the FileProvider.
		/// </summary>
		internal void CreateTmpFile()
		{
			var imagesDirectory = Android.App.Application.Context.GetExternalFilesDir(Android.OS.Environment.DirectoryPictures);
			var tmpFile = new Java.IO.File(imagesDirectory, ImageName);
			if (tmpFile.Name.EndsWith("jpeg"))
			{
			    if (!tmpFile.Name.EndsWith(".jpeg"))
			    {
			        // Replace changes every "jpeg" in the name, so "photojpeg" becomes
			        // "photo.jpeg".
			        var newFile = new Java.IO.File(tmpFile.Parent, tmpFile.Name.Replace("jpeg", ".jpeg"));
			        tmpFile.RenameTo(newFile);
			        tmpFile = newFile;
			    }
			}
			if (!tmpFile.Exists() && ImageStream != null)
			{
				// The stream is copied only when no file exists yet and a stream is held; without
				// one no empty file is made. Seeking first makes the copy start at byte 0 even
				// after earlier reads.
				using (var fs = System.IO.File.Create(tmpFile.AbsolutePath))
				{
					ImageStream.Seek(0, System.IO.SeekOrigin.Begin);
					ImageStream.CopyTo(fs);
				}
			}

			if (tmpFile.Exists())
			{
				// Uri is replaced only when the file exists; otherwise it keeps its old value.
				Uri = FileProvider.GetUriForFile(Android.App.Application.Context, Android.App.Application.Context.PackageName + ".fileprovider", tmpFile);
			}
		}

		/// <summary>
		/// Decodes twice: first bounds only to read the image size, then the bitmap with a sample
		/// size that shrinks it towards width. The content URI is used when set, otherwise the
		/// stream; failures are logged and leave Thumbnail as it was.
		/// </summary>
		public async Task LoadThumbnailAsync(int width)
		{

			Android.OS.ParcelFileDescriptor fd = null;

			try
			{
				var height = width;

				Android.Graphics.BitmapFactory.Options o = new Android.Graphics.BitmapFactory.Options
				{
					InJustDecodeBounds = true
				};

				if (Uri != null)
				{
					fd = Android.App.Application.Context.ContentResolver.OpenFileDescriptor(Uri, "r");
					Android.Graphics.BitmapFactory.DecodeFileDescriptor(fd.FileDescriptor, null, o);
				}
				else
				{
					ImageStream.Seek(0, System.IO.SeekOrigin.Begin);
					Android.Graphics.BitmapFactory.DecodeStream(ImageStream, null, o);
					// The stream is rewound after the bounds pass so the full decode starts at the
					// first byte.
					ImageStream.Seek(0, System.IO.SeekOrigin.Begin);
				}

				if (o.OutWidth > 0 && o.OutHeight > 0)
				{
					// Uses the larger ratio, so both sides end near or below width: a 4000x3000
					// image at width 200 gives max(20, 15) = 20, about 200x150; images smaller
					// than width give 0, which the decoder treats as 1.
					o.InSampleSize = System.Math.Max(o.OutWidth / width, o.OutHeight / height);
				}

				o.InJustDecodeBounds = false;
				o.InPurgeable = true;

				if (Uri != null)
				{
					Thumbnail = await Android.Graphics.BitmapFactory.DecodeFileDescriptorAsync(fd.FileDescriptor, null, o);
				}
				else
				{

					Thumbnail = await Android.Graphics.BitmapFactory.DecodeStreamAsync(ImageStream, null, o);

				}
				// Applies any rotation the image needs, using the descriptor or the stream.
				Thumbnail = ImageUtils.MaybeRotate(Thumbnail, fd.FileDescriptor, ImageStream);
			}
			catch (Exception e)
			{
				//ignore
				Utils.Log(e);
			}
			finally
			{
				// The descriptor opened for both decode passes is closed here, on success or
				// failure.
				if (fd != null)
				{
					fd.Dispose();
				}
			}
		}

		/// <summary>
		/// Same two-pass decode as LoadThumbnailAsync, but the result goes to SmallImage, so the
		/// caller's width sets its size.
		/// </summary>
		public async Task LoadSmallImageAsync(int width)
		{

			Android.OS.ParcelFileDescriptor fd = null;

			try
			{
				var height = width;

				Android.Graphics.BitmapFactory.Options o = new Android.Graphics.BitmapFactory.Options
				{
					InJustDecodeBounds = true
				};

				if (Uri != null)
				{
					fd = Android.App.Application.Context.ContentResolver.OpenFileDescriptor(Uri, "r");
					Android.Graphics.BitmapFactory.DecodeFileDescriptor(fd.FileDescriptor, null, o);
				}
				else
				{
					ImageStream.Seek(0, System.IO.SeekOrigin.Begin);
					Android.Graphics.BitmapFactory.DecodeStream(ImageStream, null, o);
					ImageStream.Seek(0, System.IO.SeekOrigin.Begin);
				}

				if (o.OutWidth > 0 && o.OutHeight > 0)
				{
					o.InSampleSize = System.Math.Max(o.OutWidth / width, o.OutHeight / height);
				}

				o.InJustDecodeBounds = false;
				o.InPurgeable = true;

				if (Uri != null)
				{
					SmallImage = await Android.Graphics.BitmapFactory.DecodeFileDescriptorAsync(fd.FileDescriptor, null, o);
				}
				else
				{
					SmallImage = await Android.Graphics.BitmapFactory.DecodeStreamAsync(ImageStream, null, o);
				}
				SmallImage = ImageUtils.MaybeRotate(SmallImage, fd.FileDescriptor, ImageStream);
			}
			catch (Exception e)
			{
				//ignore
				Utils.Log(e);
			}
			finally
			{
				if (fd != null)
				{
					fd.Dispose();
				}
			}
		}

		private System.IO.Stream GetImageStream()
		{
			// Opens a new stream on each call; the caller has to dispose it.
			return Android.App.Application.Context.ContentResolver.OpenInputStream(Uri);
		}

		/// <summary>
		/// Only name, MIME type, Uri and Guid are written, the last two only when set; bitmaps and
		/// the stream are not included.
		/// </summary>
		public Bundle ToBundle()
		{
			Bundle bundle = new Bundle();
			bundle.PutString("ImageName", ImageName);
			bundle.PutString("MimeType", MimeType);
			if (Uri != null)
				bundle.PutParcelable("Uri", Uri);
			if (Guid != null)
				bundle.PutString("Guid", Guid);

			return bundle;
		}

		public static AttachmentImage FromBundle(Bundle bundle)
		{
			AttachmentImage image = new AttachmentImage
			{
				ImageName = bundle.GetString("ImageName"),
				MimeType = bundle.GetString("MimeType")
			};

			if (bundle.ContainsKey("Uri"))
				image.Uri = bundle.GetParcelable("Uri") as Android.Net.Uri;
			if (bundle.ContainsKey("Guid"))
				image.Guid = bundle.GetString("Guid");
			// The thumbnail is restored only when the bundle carries one; ToBundle writes only the
			// four fields above.
			if (bundle.ContainsKey("Thumbnail"))
				image.Thumbnail = bundle.GetParcelable("Thumbnail") as Android.Graphics.Bitmap;

			return image;
		}
	}
}
