// Stand-in for the Android device: starts the app as Android does, then reads the user's actions from
// standard input, one command a line, and prints the screen as text after each.
// usage: dotnet run --project stubs/AndroidHost -- [DATA-FOLDER]   (without one: a fresh temporary folder)
// commands: tap ID | longtap ID | type ID TEXT | item ID N | menu ID | dialog BUTTON | back | scan CODE |
//           notification ACTION-OR-TITLE | location LAT LON | photo FILE | wait SECONDS | screen | quit
// ID is a Resource.Id name ("outer/inner": a view inside another, "list[N]": a list's N-th item); N counts from 0;
// BUTTON is a button's text, positive or negative, or a date (yyyy-MM-dd) or time (HH:mm) for a picker.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using Android.Runtime;

string dataFolder = args.Length > 0 ? args[0] : Directory.CreateTempSubdirectory("vallanix-").FullName;
Console.WriteLine("data folder: " + Path.GetFullPath(dataFolder));

// As the Android runtime does at start: the binding's Java-to-.NET type tables, then the app and its launcher activity.
typeof(Symbol.XamarinEMDK.Barcode.Scanner).Assembly.GetType("Java.Interop.__TypeRegistrations").GetMethod("RegisterPackages").Invoke(null, null);
AndroidDevice.Start(typeof(VallaNix.R2MSApp).Assembly, dataFolder, "fi.zaldazo.R2MSApp");
AndroidDevice.StartLauncher();
Console.Write(AndroidDevice.Screen());

string line;
while ((line = Console.ReadLine()) != null)
{
    line = line.Trim();
    if (line.Length == 0)
    {
        continue;
    }
    if (Console.IsInputRedirected)
    {
        Console.WriteLine("> " + line);
    }
    var parts = line.Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
    string command = parts[0].ToLowerInvariant();
    string arg = parts.Length > 1 ? parts[1] : null;
    string rest = line.Substring(parts[0].Length).Trim();
    if (command == "quit")
    {
        break;
    }
    string message;
    try
    {
        message = Execute(command, arg, parts.Length > 2 ? parts[2] : null, rest);
    }
    catch (Exception ex)
    {
        var error = ex is System.Reflection.TargetInvocationException && ex.InnerException != null ? ex.InnerException : ex;
        message = "error: " + error.GetType().Name + ": " + error.Message;
    }
    if (message != null)
    {
        Console.WriteLine("! " + message);
    }
    Console.Write(AndroidDevice.Screen());
}

// Leaving the app: its activities finish and run their OnPause, OnStop and OnDestroy.
AndroidDevice.Run(() =>
{
    foreach (var activity in AndroidDevice.Activities.Reverse())
    {
        activity.Finish();
    }
});
AndroidDevice.Idle();
foreach (var error in AndroidDevice.TakeErrors())
{
    Console.WriteLine("CRASH: " + error.GetType().Name + ": " + error.Message);
}

// Does one command: null when done, else a message saying why it could not be done.
static string Execute(string command, string arg, string third, string rest)
{
    switch (command)
    {
        case "tap":
            return arg == null ? "usage: tap ID" : AndroidDevice.Tap(arg);
        case "longtap":
            return arg == null ? "usage: longtap ID" : AndroidDevice.LongTap(arg);
        case "type":
            return arg == null ? "usage: type ID TEXT" : AndroidDevice.Type(arg, third ?? "");
        case "item":
            return arg == null || !int.TryParse(third, out var n) ? "usage: item ID N" : AndroidDevice.Item(arg, n);
        case "menu":
            return arg == null ? "usage: menu ID" : AndroidDevice.Menu(arg);
        case "dialog":
            return rest.Length == 0 ? "usage: dialog BUTTON" : AndroidDevice.Dialog(rest);
        case "back":
            if (ZXing.Mobile.MobileBarcodeScanner.GoBack())
            {
                AndroidDevice.Idle();
                return null;
            }
            return AndroidDevice.Back();
        case "scan":
            if (rest.Length == 0)
            {
                return "usage: scan CODE";
            }
            if (!ZXing.Mobile.MobileBarcodeScanner.DeliverScan(rest) && !Symbol.XamarinEMDK.Barcode.Scanner.DeliverScan(rest))
            {
                return "no scanner is reading";
            }
            AndroidDevice.Idle();
            return null;
        case "location":
            if (!double.TryParse(arg, NumberStyles.Float, CultureInfo.InvariantCulture, out var latitude)
                || !double.TryParse(third, NumberStyles.Float, CultureInfo.InvariantCulture, out var longitude))
            {
                return "usage: location LAT LON";
            }
            AndroidDevice.FeedLocation(latitude, longitude);
            AndroidDevice.Idle();
            return null;
        case "notification":
            return rest.Length == 0 ? "usage: notification ACTION" : AndroidDevice.NotificationAction(rest);
        case "photo":
            return rest.Length == 0 ? "usage: photo FILE" : AndroidDevice.FeedPhoto(rest);
        case "wait":
            if (!double.TryParse(arg, NumberStyles.Float, CultureInfo.InvariantCulture, out var seconds) || seconds < 0)
            {
                return "usage: wait SECONDS";
            }
            Thread.Sleep(TimeSpan.FromSeconds(seconds));
            AndroidDevice.Idle();
            return null;
        case "screen":
            return null;
        default:
            return "unknown command: " + command + " (tap, longtap, type, item, menu, dialog, back, scan, notification, location, photo, wait, screen, quit)";
    }
}
