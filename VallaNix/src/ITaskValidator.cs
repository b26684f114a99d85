/*
 * Validates a RealmTask asynchronously with an Android Context, resolving to a bool.
 */
using System.Threading.Tasks;
using Android.Content;

namespace VallaNix
{
    interface ITaskValidator
    {
        Task<bool> ValidateActual(Context context, RealmTask task);
    }
}
