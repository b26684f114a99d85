using System.Threading.Tasks;
using Android.Content;

namespace VallaNix
{
    /// <summary>
    /// Valbefen's check of a task's realized amount: the driver must enter it, so a missing one
    /// is not taken from the planned amount.
    /// </summary>
    class TaskValidatorValbefen : ITaskValidator
    {
        public Task<bool> ValidateActual(Context context, RealmTask task)
        {
            if (task.AmountsOrdered.RealAmount == null)
            {
                ErrorDialog.Show(context, Resource.String.err_no_realized_amount, Resource.String.error);
                return Task.FromResult(false);
            }

            return Task.FromResult(true);
        }
    }
}
