/*
 * Holds a row's title view; as a Java.Lang.Object it can be stored in a view's Tag.
 */
using Android.Widget;
using Java.Lang;

namespace VallaNix
{
    class FileListAdapterViewHolder : Object
    {
        public TextView Title { get; set; }
    }
}
