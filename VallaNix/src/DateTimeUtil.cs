/*
 * Attaches date and time pickers to text views. A click locks the screen orientation and opens a
 * dialog preset to the current moment. Setting a value writes it into the text view, releases the
 * lock and then calls the callback. Cancelling only releases the lock. DateTimeFrom merges a time
 * of day with a calendar date.
 */
using System;
using Android.App;
using Android.Widget;

namespace VallaNix
{
	public static class DateTimeUtil {
		public static void SetDateClick(TextView tv, Action<DateTime> p, DateTime? minDate = null, DateTime? maxDate = null) {
			tv.Click += (s, e) => {
				Utils.LockOrientation();
				DateTime now = DateTime.Now;
				// Android picker months run from zero, so March is passed as 2; OnDateSet adds one
				// back.
				DatePickerDialog dpd = new DatePickerDialog(tv.Context, new DatePickLstnr(p, tv), now.Year, now.Month-1, now.Day);
				// Without maxDate the picker stops at the current moment, so future dates cannot
				// be chosen; minDate is applied only when given.
				if (maxDate.HasValue)
					dpd.DatePicker.MaxDate = new DateTimeOffset((DateTime)maxDate).ToUnixTimeMilliseconds();
				else
					dpd.DatePicker.MaxDate = DateTimeOffset.Now.ToUnixTimeMilliseconds();
				if(minDate != null)
					dpd.DatePicker.MinDate = new DateTimeOffset((DateTime)minDate).ToUnixTimeMilliseconds();
				// Cancel releases the orientation lock here; a completed pick releases it in the
				// listener instead.
				dpd.CancelEvent += Tpd_CancelEvent;
				dpd.Show();
			};
		}

		public static void SetTimeClick(TextView tv, Action<DateTime> p) {
			tv.Click += (s, e) => {
				Utils.LockOrientation();
				DateTime now = System.DateTime.Now;
				TimePickerDialog tpd = new TimePickerDialog(tv.Context, new TimePickLstnr(p, tv), now.Hour, now.Minute, true);
				tpd.CancelEvent += Tpd_CancelEvent;
				tpd.Show();
			};
		}

		static void Tpd_CancelEvent(object sender, EventArgs e) {
			Utils.ReleaseOrientation();
		}

		/// <summary>
		/// Takes year, month and day from date and hour, minute and second from time, so a time of
		/// 14:05:30 lands on the date's day. Milliseconds are dropped and Kind is Unspecified.
		/// </summary>
		internal static DateTime DateTimeFrom(DateTime time, DateTime date) {
			return new DateTime(date.Year, date.Month, date.Day, time.Hour, time.Minute, time.Second);
		}

		private class DatePickLstnr : Java.Lang.Object, DatePickerDialog.IOnDateSetListener {
			public DatePickLstnr(Action<DateTime> dtAction, TextView tv) {
				DtAction = dtAction;
				Tv = tv;
			}

			public Action<DateTime> DtAction { get; }
			public TextView Tv { get; }

			public void OnDateSet(DatePicker view, int year, int month, int dayOfMonth) {
				// The picker's month runs from zero, so adding one gives DateTime's 1 to 12 range.
				var date = new DateTime(year, month + 1, dayOfMonth);
				Tv.Text = date.DateTime2DateString();
				Utils.ReleaseOrientation();
				DtAction(date);
			}
		}

		private class TimePickLstnr : Java.Lang.Object, TimePickerDialog.IOnTimeSetListener {
			public TimePickLstnr(Action<DateTime> dtAction, TextView tv) {
				DtAction = dtAction;
				Tv = tv;
			}

			public Action<DateTime> DtAction { get; }

			public TextView Tv { get; }

			public void OnTimeSet(TimePicker view, int hourOfDay, int minute) {
				DateTime temp = DateTime.Now;
				// The picked hour and minute are placed on today's date, with seconds set to zero.
				DateTime time = new DateTime(temp.Year, temp.Month, temp.Day, hourOfDay, minute, 0);
				Tv.Text = time.DateTime2TimeString();
				Utils.ReleaseOrientation();
				DtAction(time);
			}
		}
	}
}
