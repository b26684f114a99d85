// Stand-in for Xamarin.Android's Android.Resource (the framework's resource ids the app names) and
// Android.Manifest (permission names).
namespace Android
{
    public sealed class Resource
    {
        public sealed class Attribute
        {
            public const int TextColorPrimary = 0x01010036;
            public const int TextColorHint = 0x01010042;
            public const int ColorAccent = 0x01010435;
            public const int ColorPrimary = 0x01010433;
        }

        public sealed class Color
        {
            public const int White = 0x0106000b;
            public const int Black = 0x0106000c;
            public const int Transparent = 0x0106000d;
            public const int BackgroundDark = 0x0106000e;
            public const int BackgroundLight = 0x0106000f;
            public const int PrimaryTextDark = 0x01060001;
            public const int PrimaryTextLight = 0x01060005;
            public const int SecondaryTextLight = 0x01060008;
        }

        public sealed class Id
        {
            public const int Text1 = 0x01020014;
            public const int Text2 = 0x01020015;
            public const int Home = 0x0102002c;
            public const int Content = 0x01020002;
            public const int Message = 0x0102000b;
            public const int Button1 = 0x01020019;
            public const int Button2 = 0x0102001a;
            public const int Button3 = 0x0102001b;
        }

        public sealed class Layout
        {
            public const int SimpleListItem1 = 0x01090003;
            public const int SimpleSpinnerItem = 0x01090008;
            public const int SimpleSpinnerDropDownItem = 0x01090009;
            public const int SimpleDropDownItem1Line = 0x0109000a;
            public const int SimpleListItemSingleChoice = 0x01090010;
        }

        public sealed class String
        {
            public const int Cancel = 0x01040000;
            public const int No = 0x01040009;
            public const int Ok = 0x0104000a;
            public const int Yes = 0x01040013;
        }
    }

    public sealed class Manifest
    {
        public sealed class Permission
        {
            public const string Camera = "android.permission.CAMERA";
            public const string AccessFineLocation = "android.permission.ACCESS_FINE_LOCATION";
            public const string AccessCoarseLocation = "android.permission.ACCESS_COARSE_LOCATION";
            public const string ReadExternalStorage = "android.permission.READ_EXTERNAL_STORAGE";
            public const string WriteExternalStorage = "android.permission.WRITE_EXTERNAL_STORAGE";
            public const string Bluetooth = "android.permission.BLUETOOTH";
            public const string BluetoothAdmin = "android.permission.BLUETOOTH_ADMIN";
            public const string CallPhone = "android.permission.CALL_PHONE";
        }
    }
}
