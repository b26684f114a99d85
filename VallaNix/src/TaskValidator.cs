using System.Threading.Tasks;
using Android.Content;

namespace VallaNix
{
    /// <summary>
    /// Checks a task's realized amount before its visit is saved. A missing realized amount is
    /// filled in place from the planned amount; the task fails only when both are missing.
    /// </summary>
    class TaskValidator : ITaskValidator
    {
        public Task<bool> ValidateActual(Context context, RealmTask task)
        {
            var ordAmount = task.AmountsOrdered;

            if (ordAmount.RealAmount == null && task.AmountsPlanned?.PlannedAmount != null)
            {
                ordAmount.RealAmount = task.AmountsPlanned.PlannedAmount;
            }

            if (ordAmount.RealAmount == null)
            {
                ErrorDialog.Show(context, Resource.String.err_no_realized_amount, Resource.String.error);
                return Task.FromResult(false);
            }

            return Task.FromResult(true);
        }
    }
}
