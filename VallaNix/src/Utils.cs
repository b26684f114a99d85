using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Net;
using Android.OS;
using Android.Views;
using Android.Views.InputMethods;
using VallaNix.NLog;
using Fragment = Android.Support.V4.App.Fragment;

namespace VallaNix
{
    /// <summary>
    /// The app's shared helpers: logging, date and number texts, device and screen queries,
    /// saved screen state, and the rules on routes, visits and customers the screens share.
    /// </summary>
    public static class Utils
    {
        private const string RouteIdKey = "Utils.Route.Id";
        private const string VisitIdKey = "Utils.Visit.Id";
        private const string TaskIdKey = "Utils.Task.Id";

        /// <summary>
        /// Date and time texts stored on the records and sent to the backend, ISO 8601 with the
        /// local offset, e.g. "2024-05-03T14:07:00+03:00".
        /// </summary>
        private const string DateTimeFormat = "yyyy-MM-dd'T'HH:mm:sszzz";

        #region Logging

        /// <summary>
        /// Writes the message to the app's log; args, when given, are put into the message as
        /// string.Format does.
        /// </summary>
        public static void Log(Level level, string message, params object[] args)
        {
            string text = message;
            if (args != null && args.Length > 0)
            {
                try
                {
                    text = string.Format(CultureInfo.InvariantCulture, message, args);
                }
                catch (FormatException)
                {
                    text = message + " " + string.Join(" ", args);
                }
            }
            NLogManager.Write(level, text);
        }

        /// <summary>
        /// Logs the exception with its stack trace at ERROR level.
        /// </summary>
        public static void Log(Exception ex, string message = null)
        {
            Log(Level.ERROR, string.IsNullOrEmpty(message) ? ex?.ToString() : message + " " + ex);
        }

        /// <summary>
        /// Logs the exception at ERROR level together with the file, line and member it was
        /// caught in.
        /// </summary>
        public static void AutoLog(this Exception ex, string message = null,
            [CallerMemberName] string memberName = "", [CallerFilePath] string filePath = "", [CallerLineNumber] int lineNumber = 0)
        {
            Log(Level.ERROR, CallerText(memberName, filePath, lineNumber) + (string.IsNullOrEmpty(message) ? "" : message + " ") + ex);
        }

        /// <summary>
        /// Logs the message prefixed with the file, line and member it was written from.
        /// </summary>
        public static void AutoLog(Level level, string message,
            [CallerMemberName] string memberName = "", [CallerFilePath] string filePath = "", [CallerLineNumber] int lineNumber = 0)
        {
            Log(level, CallerText(memberName, filePath, lineNumber) + message);
        }

        private static string CallerText(string memberName, string filePath, int lineNumber)
        {
            return Path.GetFileName(filePath?.Replace('\\', '/')) + ":" + lineNumber + " " + memberName + ": ";
        }

        public static LogEntry GetLogEntryStructFromException(BackendDictionaryException ex)
        {
            return new LogEntry(Level.ERROR, ex.Message);
        }

        #endregion

        #region Dates and numbers

        public static string GetDateNow()
        {
            return DateTimeToString(DateTime.Now);
        }

        /// <summary>
        /// The time in the stored format; null stays null.
        /// </summary>
        public static string DateTimeToString(DateTime? dateTime)
        {
            return dateTime?.ToString(DateTimeFormat, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// True when the text holds a time DateTime.Parse reads.
        /// </summary>
        public static bool DtIsValid(string dateTime)
        {
            return !string.IsNullOrWhiteSpace(dateTime) && DateTime.TryParse(dateTime, out _);
        }

        /// <summary>
        /// The date as shown on the screens, e.g. "3.5.2024".
        /// </summary>
        public static string DateTime2DateString(this DateTime dateTime)
        {
            return dateTime.ToString("d.M.yyyy", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The time of day as shown on the screens, e.g. "14:07".
        /// </summary>
        public static string DateTime2TimeString(this DateTime dateTime)
        {
            return dateTime.ToString("H:mm", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Reads a typed number with either a comma or a point as the decimal separator, e.g.
        /// "12,5" and "12.5" both give 12.5; empty text and other text give false.
        /// </summary>
        public static bool TryParseDecimal(string text, out decimal result)
        {
            result = 0;
            if (string.IsNullOrWhiteSpace(text))
            {
                return false;
            }
            var style = NumberStyles.AllowLeadingWhite | NumberStyles.AllowTrailingWhite | NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint;
            return decimal.TryParse(text.Replace(',', '.'), style, CultureInfo.InvariantCulture, out result);
        }

        /// <summary>
        /// Decimals the value needs, trailing zeros left out: 12.50 gives 1.
        /// </summary>
        public static int NumberOfDecimals(decimal value)
        {
            decimal normalized = value / 1.000000000000000000000000000000000m;
            return (decimal.GetBits(normalized)[3] >> 16) & 0xFF;
        }

        /// <summary>
        /// A measure as shown on the screens, at most two decimals; null stays null.
        /// </summary>
        public static string NumberFormat(double? value)
        {
            return value?.ToString("0.##", CultureInfo.CurrentCulture);
        }

        /// <summary>
        /// Converts a weight between the units of Constants.WeightUnitConversionFactors, e.g. 2.5
        /// "tn" is 2500 "kg"; false when either unit is not in the table.
        /// </summary>
        public static bool TryConvertToUnit(decimal amount, string fromUnitName, string toUnitName, out decimal result)
        {
            result = amount;
            if (fromUnitName == null || toUnitName == null
                || !Constants.WeightUnitConversionFactors.TryGetValue(fromUnitName.ToLowerInvariant(), out double fromFactor)
                || !Constants.WeightUnitConversionFactors.TryGetValue(toUnitName.ToLowerInvariant(), out double toFactor))
            {
                return false;
            }
            result = amount * (decimal)fromFactor / (decimal)toFactor;
            return true;
        }

        public static string JoinNonEmpty(string separator, params string[] parts)
        {
            return string.Join(separator, parts.Where(p => !string.IsNullOrWhiteSpace(p)));
        }

        #endregion

        #region Device and screen

        /// <summary>
        /// The version name of the installed app.
        /// </summary>
        public static string GetApplicationVersion()
        {
            var context = Application.Context;
            return context.PackageManager.GetPackageInfo(context.PackageName, 0).VersionName;
        }

        public static string GetEnvironmentInfo()
        {
            return string.Format(CultureInfo.InvariantCulture, "device: {0} {1}, Android {2} (API {3})",
                Build.Manufacturer, Build.Model, Build.VERSION.Release, (int)Build.VERSION.SdkInt);
        }

        public static bool IsNetworkConnection()
        {
            var connectivityManager = (ConnectivityManager)Application.Context.GetSystemService(Context.ConnectivityService);
            return connectivityManager?.ActiveNetworkInfo?.IsConnected == true;
        }

        /// <summary>
        /// True on a Zebra device, which has the built-in scanner and serial port.
        /// </summary>
        public static bool IsZebra()
        {
            return Build.Manufacturer?.IndexOf("Zebra", StringComparison.OrdinalIgnoreCase) >= 0;
        }

        public static int DpToPx(Context context, float dp)
        {
            return (int)(dp * context.Resources.DisplayMetrics.Density + 0.5f);
        }

        public static bool ScreenIsWiderThan(Context context, float dp)
        {
            return context.Resources.Configuration.ScreenWidthDp > dp;
        }

        public static void HideSoftInput(Context context, View view)
        {
            var inputMethodManager = (InputMethodManager)context.GetSystemService(Context.InputMethodService);
            inputMethodManager.HideSoftInputFromWindow(view.WindowToken, 0);
        }

        /// <summary>
        /// Keeps the main screen in its current orientation while a picker dialog is open.
        /// </summary>
        public static void LockOrientation()
        {
            var activity = MainActivity.Current;
            if (activity != null)
            {
                activity.RequestedOrientation = ScreenOrientation.Locked;
            }
        }

        public static void ReleaseOrientation()
        {
            var activity = MainActivity.Current;
            if (activity != null)
            {
                activity.RequestedOrientation = ScreenOrientation.Unspecified;
            }
        }

        public static Fragment GetFragmentByTag(string tag, MainActivity activity)
        {
            return activity?.SupportFragmentManager.FindFragmentByTag(tag);
        }

        #endregion

        #region Saved state

        /// <summary>
        /// Saves the route's id; LoadRouteInstanceState reads the route back from the database.
        /// </summary>
        public static void SaveInstanceState(this Bundle outState, RealmRoute route)
        {
            if (route?.Id != null)
            {
                outState.PutLong(RouteIdKey, route.Id.Value);
            }
        }

        /// <summary>
        /// Saves the task's id and its route's id.
        /// </summary>
        public static void SaveInstanceState(this Bundle outState, RealmTask task)
        {
            if (task?.Id != null)
            {
                outState.PutLong(TaskIdKey, task.Id.Value);
                SaveInstanceState(outState, task.Visit?.Route);
            }
        }

        /// <summary>
        /// Saves the visit's id, and its route's id when saveRoute is set; otherwise the caller
        /// saves the route itself.
        /// </summary>
        public static void SaveInstanceState(this Bundle outState, RealmVisit visit, bool saveRoute)
        {
            if (visit?.Id != null)
            {
                outState.PutLong(VisitIdKey, visit.Id.Value);
                if (saveRoute)
                {
                    SaveInstanceState(outState, visit.Route);
                }
            }
        }

        public static RealmRoute LoadRouteInstanceState(this Bundle savedInstanceState)
        {
            long? routeId = GetLongOrNull(savedInstanceState, RouteIdKey);
            return routeId != null ? R2MSApp.Db.GetRouteAsMemoryClone(routeId.Value) : null;
        }

        public static RealmTask LoadTaskInstanceState(this Bundle savedInstanceState)
        {
            long? taskId = GetLongOrNull(savedInstanceState, TaskIdKey);
            return LoadRouteInstanceState(savedInstanceState)?.Visits.SelectMany(v => v.Tasks).FirstOrDefault(t => t.Id == taskId);
        }

        /// <summary>
        /// Finds the saved visit in the given route, or in the saved route when none is given.
        /// </summary>
        public static RealmVisit LoadVisitInstanceState(this Bundle savedInstanceState, RealmRoute route = null)
        {
            long? visitId = GetLongOrNull(savedInstanceState, VisitIdKey);
            route = route ?? LoadRouteInstanceState(savedInstanceState);
            return route?.Visits.FirstOrDefault(v => v.Id == visitId);
        }

        public static long? GetLongOrNull(Bundle bundle, string key)
        {
            return bundle != null && bundle.ContainsKey(key) ? bundle.GetLong(key) : (long?)null;
        }

        #endregion

        #region Routes, visits and customers

        /// <summary>
        /// True when the visit is at the place: the same place id, or for places without an id
        /// the same name; a missing visit matches only a missing place.
        /// </summary>
        public static bool Compare(RealmVisit visit, RealmPlace place)
        {
            if (visit == null || place == null)
            {
                return visit == null && place == null;
            }
            return visit.PlaceId == place.Id && (place.Id != null || visit.PlaceName == place.Name);
        }

        /// <summary>
        /// The place of the visit: the cached place with its id, else one made from the visit's
        /// own place fields.
        /// </summary>
        public static RealmPlace PlaceFromVisit(RealmVisit visit)
        {
            if (visit == null)
            {
                return null;
            }
            return (visit.PlaceId != null ? DataSource.GetPlace(visit.PlaceId) : null) ?? new RealmPlace
            {
                Id = visit.PlaceId,
                Name = visit.PlaceName,
                Address = visit.Address,
                PostalCode = visit.PostalCode,
                Town = visit.Town,
                Latitude = visit.Latitude,
                Longitude = visit.Longitude,
            };
        }

        /// <summary>
        /// The kilometres recorded on the route's unloadings from the departure place to the
        /// destination place, each once.
        /// </summary>
        public static IList<string> FindPreviousDistances(RealmRoute route, RealmPlace departure, RealmPlace destination)
        {
            if (route == null || departure == null || destination == null)
            {
                return new List<string>();
            }
            return route.Visits
                .SelectMany(v => v.Tasks)
                .Where(t => t.Km != null && t.TaskType == TaskType.Unloading && t.ReplacedWith == null
                    && Compare(t.Visit, destination) && Compare(t.Pickup?.Visit, departure))
                .Select(t => NumberFormat(t.Km))
                .Distinct()
                .ToList();
        }

        public static IList<string> FindPreviousDistances(RealmRoute route, RealmVisit departure, RealmVisit destination)
        {
            return FindPreviousDistances(route, PlaceFromVisit(departure), PlaceFromVisit(destination));
        }

        /// <summary>
        /// The customer of a route can be changed between its start and finish, and only when the
        /// user created its order.
        /// </summary>
        public static bool CustomerIsEditable(RealmRoute route)
        {
            return route.Started.HasValue && !route.Finished.HasValue && route.Orders.FirstOrDefault()?.UserCreated == true;
        }

        /// <summary>
        /// True when an order of the route has neither a register customer nor a provisional one
        /// with some details.
        /// </summary>
        public static bool IsCustomerMissing(RealmRoute route)
        {
            return route.Orders.Any(o => o.CustomerId == null && !IsCustomerOK(o.ProvisionalCustomer));
        }

        /// <summary>
        /// A provisional customer is usable when at least one of its details is filled.
        /// </summary>
        public static bool IsCustomerOK(RealmProvisionalCustomer customer)
        {
            return customer != null && new[] { customer.Name, customer.Address, customer.PostalCode, customer.PostOffice, customer.Email, customer.Telephone }
                .Any(s => !string.IsNullOrWhiteSpace(s));
        }

        /// <summary>
        /// The order row's hazardous material counts as signed when it is marked signed or the
        /// row has an acknowledgement; the route's copy of the row is used when there is one.
        /// </summary>
        public static bool IsHazardousMaterialSigned(RealmRoute route, RealmOrderRow orderRow)
        {
            var row = route?.Orders.SelectMany(o => o.OrderRows).FirstOrDefault(or => or.Id == orderRow?.Id) ?? orderRow;
            return row?.HazardousMaterial?.IsSigned == true || row?.Acknowledgements.Any() == true;
        }

        /// <summary>
        /// True when a visit known to the backend, or one of its tasks, has changes not sent yet.
        /// </summary>
        public static bool IsNeedForSynchronization(RealmRoute route)
        {
            return route.Visits
                .Where(v => v.Id >= 0 && !v.SyncCancelledBecauseOfError)
                .Any(v => v.NotSynchronizedWithBackend
                    || v.Tasks.Any(t => t.Id >= 0 && t.NotSynchronizedWithBackend && !t.SyncCancelledBecauseOfError));
        }

        /// <summary>
        /// True when the details dialog of the route has something to show: notes of its orders
        /// or rows, or contact details of its places.
        /// </summary>
        public static bool OpenOrderHasDetails(RealmRoute route)
        {
            return GetOrderAndOrderRowDetails(route).Any()
                || route.Visits.Any(v => !string.IsNullOrEmpty(v.ContactPerson) || !string.IsNullOrEmpty(v.Telephone) || !string.IsNullOrEmpty(v.DrivingInstructions));
        }

        /// <summary>
        /// The notes of the route's orders, then those of their rows.
        /// </summary>
        public static IEnumerable<string> GetOrderAndOrderRowDetails(RealmRoute route)
        {
            var orderInfos = route.Orders.SelectMany(o => o.AdditionalInfos);
            var orderRowInfos = route.Orders.SelectMany(o => o.OrderRows).SelectMany(or => or.AdditionalInfos);
            return orderInfos.Concat(orderRowInfos)
                .Select(ai => ai.InfoText)
                .Where(text => !string.IsNullOrWhiteSpace(text))
                .ToList();
        }

        /// <summary>
        /// True when a row is loaded, its pickup visit departed, but neither unloaded, its
        /// delivery visit departed, nor left at a drop.
        /// </summary>
        public static bool RouteHasUndroppedRows(RealmRoute route)
        {
            var tasks = route.Visits.SelectMany(v => v.Tasks).Where(t => t.ReplacedWith == null).ToList();
            var droppedPickupIds = route.Drops.SelectMany(d => d.TaskPairs).Select(tp => tp.PickupTaskId).ToList();
            return route.TaskPairs.Any(tp =>
                !droppedPickupIds.Contains(tp.PickupTaskId)
                && !string.IsNullOrEmpty(tasks.FirstOrDefault(t => t.Id == tp.PickupTaskId)?.Visit?.DepartedDT)
                && string.IsNullOrEmpty(tasks.FirstOrDefault(t => t.Id == tp.DeliveryTaskId)?.Visit?.DepartedDT));
        }

        /// <summary>
        /// Opens the visit's place in a map app, when the device has one.
        /// </summary>
        public static void NavigateToVisit(RealmVisit visit)
        {
            var activity = MainActivity.Current;
            if (visit == null || activity == null)
            {
                return;
            }
            string position = string.Format(CultureInfo.InvariantCulture, "{0},{1}", visit.Latitude ?? 0, visit.Longitude ?? 0);
            string label = Android.Net.Uri.Encode(JoinNonEmpty(" ", visit.PlaceName, visit.Address, visit.PostalCode, visit.Town));
            var intent = new Intent(Intent.ActionView);
            intent.SetData(Android.Net.Uri.Parse(string.Format("geo:{0}?q={1}", position, label)));
            if (intent.ResolveActivity(activity.PackageManager) != null)
            {
                activity.StartActivity(intent);
            }
        }

        #endregion
    }
}
