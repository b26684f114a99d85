/*
 * Shows a scanner message with a MainActivity.InfoMessageType as its kind.
 */
namespace VallaNix
{
    interface IScannerNotifications
    {
        void ShowScannerNotification(string msg, MainActivity.InfoMessageType msgType);
    }
}
