/*
 * Event data for a weight reading and for a weighing error, plus LoadMasterConnectException and
 * LoadMasterParseException for failing to reach the scale and failing to interpret its data.
 */
using System;

namespace VallaNix
{
	class WeighingErrorEventArgs : EventArgs
	{
		public Exception Exception { get; protected set; }

		public WeighingErrorEventArgs(Exception e)
		{
			Exception = e;
		}
	}

	class WeightScaleEventArgs : EventArgs
	{
		public double Weight { get; protected set; }

		public WeightScaleEventArgs(double w)
		{
			Weight = w;
		}
	}

	class LoadMasterConnectException : Exception
	{
		public LoadMasterConnectException(string msg) : base(msg)
		{
		}

		/// <summary>
		/// Wrapping the inner exception keeps the original cause under a fixed message. The parse
		/// exception does the same below.
		/// </summary>
		public LoadMasterConnectException(Exception inner) : base("Vaakaan ei saada yhteyttä.", inner)
		{
		}
	}

	class LoadMasterParseException : Exception
	{
		public LoadMasterParseException(string message = "Virhe vaakatiedon tulkinnassa.") : base(message)
		{
		}

		public LoadMasterParseException(Exception inner) : base("Virhe vaakatiedon tulkinnassa.", inner)
		{
		}
	}
}
