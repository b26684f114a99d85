/*
 * Reads a scale through the device's built-in serial port using the EMDK library. ConnectAsync
 * only asks for the EMDK manager. The listener's OnOpened callback then opens the serial feature
 * at 19200 baud, marks the scale connected and starts a thread. That thread reads blocks with a
 * five-second timeout and passes each block, as ASCII text, to Parse on the UI thread. Disconnect
 * disposes both managers, and OnClosed also calls it. Errors set the status to Error, and errorId
 * lets StatusTextId show a specific text.
 */
using System;
using System.Threading.Tasks;
using Symbol.XamarinEMDK;
using Symbol.XamarinEMDK.SerialComm;
using Android.App;

namespace VallaNix
{
	class ZebraSerialScale : LoadmasterScale
	{
		public override string Name { get { return "Laitteen sisäinen sarjaportti"; } }

        public static bool SerialAvailable { get { return Utils.IsZebra(); } }

        private EMDKManager emdkManager;
		private SerialCommMgr serialManager;

		const int readTimeOut = 5000;

		/// <summary>
		/// The specific text applies only while the status is Error. Otherwise the base class text
		/// is used.
		/// </summary>
		public override int StatusTextId
		{
			get
			{
				if (Status == ScaleStatus.Error && errorId.HasValue)
				{
					return errorId.Value;
				}
				else
				{
					return base.StatusTextId;
				}
			}
		}

		int? errorId;

		/// <summary>
		/// Where Utils.IsZebra is false, the scale is in Error from the start, with errorId set.
		/// </summary>
		public ZebraSerialScale()
		{
			if (!Utils.IsZebra())
			{
                errorId = Resource.String.settings_scale_status_error_not_zebra;
				status = ScaleStatus.Error;
			}
		}

		public override async Task ConnectAsync()
		{
			try
			{
                ScaleManager.Current.Log("ZebraSerialScale connecting");

				// A successful result only means the request was accepted. The connection
				// completes later in EMDKManagerOpened, so the status stays Connecting until then.
				if (Utils.IsZebra())
				{
					EMDKResults results = EMDKManager.GetEMDKManager(Android.App.Application.Context, new EMDKListener(this));

					if (results.StatusCode != EMDKResults.STATUS_CODE.Success)
					{
                        ScaleManager.Current.Log("Failed to open EMDK");
						Status = ScaleStatus.Error;
                        errorId = Resource.String.settings_scale_status_error_not_zebra;
					}
					else
					{
                        ScaleManager.Current.Log("Opening EMDK...");
						Status = ScaleStatus.Connecting;
					}
				}
				else
				{
					// The constructor already set Error on such devices, so the status is left
					// unchanged.
					ScaleManager.Current.Log("ZebraSerialScale: not a Zebra");
				}
			}
			catch (Exception e)
			{
				HandleException(e);
			}
		}

		public override void Disconnect()
		{
			try
			{
				// The status is set first, so it reads NotConnected even if releasing the managers
				// throws. Exceptions here are only logged.
				Status = ScaleStatus.NotConnected;

				if (serialManager != null)
				{
					serialManager.Dispose();
					serialManager = null;
				}
				if (emdkManager != null)
				{
					emdkManager.Release();
					emdkManager.Dispose();
					emdkManager = null;
				}
			}
			catch (Exception e)
			{
                Utils.AutoLog(e);
			}
		}

		void EMDKManagerOpened(EMDKManager manager)
		{
			try
			{
				emdkManager = manager;
				// The as cast yields null when the feature is not a SerialCommMgr, and that case
				// is reported as an error.
				serialManager = manager.GetInstance(EMDKManager.FEATURE_TYPE.Serialcomm) as SerialCommMgr;

				if (serialManager != null)
				{
					serialManager.Config.BaudRate = 19200;
					serialManager.Enable();

					Status = ScaleStatus.Connected;
                    ScaleManager.Current.Log("ZebraSerialScale connected");
					// Reading starts only after the status is Connected.
					StartRead();
				}
				else
				{
					Status = ScaleStatus.Error;
                    errorId = Resource.String.settings_scale_status_error_not_zebra;
                    ScaleManager.Current.Log("ZebraSerialScale failed to create SerialCommMgr");
				}
			}
			catch (Exception e)
			{
				HandleException(e);
			}
		}


		void StartRead()
		{
            try
            {
                ScaleManager.Current.Log("ZebraSerialScale start reading");
                // Each read waits on the port for up to the timeout, so the reading runs on its
                // own thread.
                var reader = new System.Threading.Thread(new System.Threading.ThreadStart(Read));
                reader.Start();
            }
            catch(Exception e)
            {
                HandleException(e);
            }
		}

		void Read()
		{
			// The thread keeps its own reference: Disconnect sets the field to null while a Read
			// may be waiting, and the disabled port then ends the loop.
			var serial = serialManager;
			try
			{
				while (serial.IsEnabled)
				{
					// Waits up to readTimeOut milliseconds (5000). A null block is skipped, and
					// the loop keeps going while the port stays enabled.
					byte[] buffer = serial.Read(readTimeOut);

					if (buffer != null)
					{
						// If MainActivity is null, the block is dropped without being parsed.
						R2MSApp.MainActivity?.RunOnUiThread(new Action(() =>
						{
							string data = System.Text.Encoding.ASCII.GetString(buffer);
							Parse(data);
						}));
					}
				}
			}
			catch (Exception e)
			{
				// A port that Disconnect has disposed under the loop ends the reading; only a
				// failure of the port still in use is an error.
				if (serial == serialManager)
				{
					HandleException(e);
				}
			}
		}

        /// <summary>
        /// Leaves errorId as it was, so any earlier specific error text is still shown.
        /// </summary>
        void HandleException(Exception e)
        {
            Utils.AutoLog(e);
            Status = ScaleStatus.Error;
        }

		/// <summary>
		/// Passes the EMDK callbacks on to the scale. OnOpened finishes the connection and OnClosed
		/// disconnects.
		/// </summary>
		class EMDKListener : Java.Lang.Object, EMDKManager.IEMDKListener
		{
			ZebraSerialScale scale;

			public EMDKListener(ZebraSerialScale scale)
			{
				this.scale = scale;
			}

			public void OnClosed()
			{
				scale.Disconnect();
			}

			public void OnOpened(EMDKManager manager)
			{
				scale.EMDKManagerOpened(manager);
			}
		}
	}
}
