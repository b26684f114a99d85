// Stand-in for the Zebra EMDK binding's Symbol.XamarinEMDK.SerialComm.SerialCommConfig: the serial port's settings (kept, not acted on).
namespace Symbol.XamarinEMDK.SerialComm
{
    public class SerialCommConfig : Java.Lang.Object
    {
        internal SerialCommConfig()
        {
        }

        public int BaudRate { get; set; }
    }
}
