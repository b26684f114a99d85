/*
 * Base class for a scale link that turns incoming text into weight readings. Subclasses connect,
 * disconnect and name the scale, pass each received chunk to Parse and set Status, which raises
 * StatusChanged. Parse buffers the text and cuts it into lines. ParseLine accepts only "RA" lines
 * whose field count and CRC check out, then raises WeightScale with field 8. Failures go through
 * OnError to the Error event and the log.
 */
using System;
using System.Globalization;
namespace VallaNix
{
    internal abstract class LoadmasterScale
    {
        const int fieldCount = 34;
        const string loadLineType = "RA";
        const string unit = "t";
        bool logEnabled = true;
        readonly char[] lineEndings = new char[] { '\r', '\n' };
        Utilities.CRC32 crc = new Utilities.CRC32();
        Exception lastError;
        /// <summary>
        /// Holds the unfinished tail of the previous chunk until its line ending arrives.
        /// </summary>
        string received = string.Empty;
        protected ScaleStatus status;
        public event System.EventHandler<WeighingErrorEventArgs> Error;
        public event System.EventHandler<WeightScaleEventArgs> WeightScale;
        public event System.EventHandler StatusChanged;
        #region Abstract Memebers
        public abstract System.Threading.Tasks.Task ConnectAsync();
        public abstract void Disconnect();
        public abstract string Name { get; }
        #endregion

        public virtual int StatusTextId
        {
            get
            {
                // Builds a string resource name from the enum value's name and looks up its id in
                // the app package; Android returns 0 when no such resource exists.
                string tmp = string.Format("ScaleStatus{0}", Status);
                return Android.App.Application.Context.Resources.GetIdentifier(tmp, "string", Android.App.Application.Context.PackageName);
            }
        }

        public ScaleStatus Status
        {
            get
            {
                return this.status;
            }
            protected set
            {
                // Raises StatusChanged on every set, even when the value is unchanged.
                status = value;
                StatusChanged?.Invoke(this, new EventArgs());
            }
        }
        protected void Parse(string s)
        {

            ScaleManager.Current.Log(">>> " + s);
            // Example: leftover "RA,1" plus chunk "2\r\nRA" parses "RA,12", skips the empty piece
            // between \r and \n, and keeps "RA".
            s = received + s;
            int index = 0;
            do
            {
                index = s.IndexOfAny(lineEndings);
                // An index of 0 means an empty line, which is dropped without parsing.
                if (index > 0)
                {
                    ParseLine(s.Substring(0, index));
                }
                // When no line ending is found, index is -1 and Remove(0, 0) leaves the text
                // untouched for storing in received.
                s = s.Remove(0, index + 1);
            } while (index >= 0);
            received = s;
        }

        private void ParseLine(string line)
        {
            try
            {
                ScaleManager.Current.Log("ParseLine(\"" + line + "\")");
                string[] parts = line.Split(',');
                string lineType = parts[0];
                if (lineType == loadLineType)
                {
                    // The last of the 34 fields carries the CRC.
                    if (parts.Length != fieldCount)
                        OnError(new LoadMasterParseException("Virhe vaakatiedon tulkinnassa."), "Incorrect number of fields in line.", line);
                    else if(!CheckCRC(line, parts[parts.Length - 1].Trim()))
                    {
                            OnError(new LoadMasterParseException("Virhe vaakatiedon tulkinnassa."), "CRC check failed.", line);
                    }
                    else
                    {
                        // Any format error here is caught below and reported as a parse error.
                        double weigth = double.Parse(parts[8], System.Globalization.CultureInfo.InvariantCulture);
                        WeigthReceived(weigth);
                    }
                }
                else
                    ScaleManager.Current.Log("Unregogniced line type: \"" + loadLineType + "\"");
            }
            catch (Exception ex)
            {
                OnError(new LoadMasterParseException(ex), "Error parsing line", line);
            }
        }
        private bool CheckCRC(string line, string correctCrc)
        {
            // The CRC covers everything before the CRC text, including the comma that precedes it.
            int crcIndex = line.LastIndexOf(correctCrc);
            string data = line.Substring(0, crcIndex);
            byte[] dataRaw = System.Text.Encoding.ASCII.GetBytes(data);
            // Compared as lowercase hex with no zero padding, so a value of 0x0AB must arrive as
            // "ab".
            string crcStr = crc.Calculate(dataRaw).ToString("x");
            return crcStr == correctCrc;
        }

        private void OnError(Exception e, string logMessage = null, string errorLine = null)
        {
            try
            {
                Utils.AutoLog(e);
                lastError = e;
                // lastError is cleared only when a handler receives it, so with no subscriber the
                // error waits until a later one replaces it.
                InvokeError();

                if (string.IsNullOrEmpty(logMessage))
                    ScaleManager.Current.Log(e.Message);
                else
                    ScaleManager.Current.Log(logMessage);
            }
            catch (Exception ex)
            {
                Utils.AutoLog(ex);
            }
        }

        private void WeigthReceived(double weigth)
        {
            try
            {
                ScaleManager.Current.Log(string.Format("Weigth received: {0}", weigth));
                // Handler exceptions are caught here, so they are logged but never reported as
                // parse errors.
                WeightScale?.Invoke(this, new WeightScaleEventArgs(weigth));
            }
            catch (Exception e)
            {
                Utils.AutoLog(e);
            }
        }

        private void InvokeError()
        {
            if (Error != null && lastError != null)
            {
                Error(this, new WeighingErrorEventArgs(lastError));
                lastError = null;
            }
        }
    }
}
