// Stand-in for the Zebra EMDK binding's Symbol.XamarinEMDK.Barcode.Scanner (the built-in barcode reader).
namespace Symbol.XamarinEMDK.Barcode
{
    public class Scanner
    {
    }
}
