using System.Threading.Tasks;

namespace VallaNix
{
    /// <summary>
    /// Questions asked of the driver in the middle of a flow.
    /// </summary>
    static class DialogHost
    {
        /// <summary>
        /// Asked after a route is finished: true when the driver wants to join the driving
        /// rotation. Nothing is asked, and false returned, while driving rotations are disabled.
        /// </summary>
        public static async Task<bool> ConfirmFinishingAsync(MainActivity activity)
        {
            if (!DrivingRotationsManager.Instance.IsEnabled)
            {
                return false;
            }

            return await MessageDialog.ShowYesNoAsync(activity, null, Resource.String.joinDrivingRotation, Resource.String.yes, Resource.String.no);
        }
    }
}
