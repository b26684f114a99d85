/*
 * Reports errors either as a notification with a title, a message and button text, or as a log
 * line at a given Level.
 */
using Android.App;
using Android.Content;
using Android.OS;

namespace VallaNix
{
    public interface IErrorNotify
    {
        void ShowErrorNotification(string title, string message, string btnTxt);
        
        void WriteLog(NLog.Level logLevel, string message);
    }
}
