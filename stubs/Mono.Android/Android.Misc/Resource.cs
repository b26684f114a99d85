// Stand-in for Xamarin.Android's Android.Resource (the framework's resource ids the app names) and
// Android.Manifest (permission names).
namespace Android
{
    /// <summary>
    /// Only a few of the framework's ids are declared here; Android's resource classes hold many
    /// more.
    /// </summary>
    public sealed class Resource
    {
        public sealed class Attribute
        {
            public const int TextColorPrimary = 0x01010036;
            public const int TextColorHint = 0x01010042;
        }

        public sealed class Color
        {
            public const int Transparent = 0x0106000d;
            public const int BackgroundLight = 0x0106000f;
            public const int PrimaryTextLight = 0x01060005;
            public const int SecondaryTextLight = 0x01060008;
        }

        public sealed class Id
        {
            public const int Text1 = 0x01020014;
            public const int Home = 0x0102002c;
            public const int Content = 0x01020002;
            public const int Message = 0x0102000b;
            public const int Button1 = 0x01020019;
            public const int Button2 = 0x0102001a;
        }

        public sealed class Layout
        {
            public const int SimpleListItem1 = 0x01090003;
            public const int SimpleSpinnerItem = 0x01090008;
            public const int SimpleSpinnerDropDownItem = 0x01090009;
            public const int SimpleDropDownItem1Line = 0x0109000a;
        }

        public sealed class String
        {
            public const int Cancel = 0x01040000;
            public const int Ok = 0x0104000a;
        }
    }

    public sealed class Manifest
    {
        public sealed class Permission
        {
            public const string Camera = "android.permission.CAMERA";
        }
    }
}
