/*
 * Tracks whether the current vehicle is on a remote driving rotation list and keeps that status in
 * Android shared preferences. EndpointDrivingRotations holds the endpoint addresses and the
 * request and response shapes. The manager turns user actions into pending states (Joining,
 * Leaving), pushes them through Backend in SyncState, then reads the full list back to settle on
 * OnList or NotOnList. Each change made through SetState is persisted, raises StateChanged and
 * refreshes the main activity's sync status. While IsEnabled returns false, the constructor skips
 * loading and SyncState returns at once.
 */
using Android.App;
using Android.Content;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;

namespace VallaNix
{
    public class EndpointDrivingRotations
    {
        /// <summary>
        /// Both addresses are built from Constants on each read rather than stored.
        /// </summary>
        public static string Uri => Constants.RemoteAddress + Constants.EndpointDrivingRotations;
        public static string RemoveUri => Constants.RemoteAddress + Constants.EndpointDrivingRotationsRemove;

        [JsonObject(MemberSerialization.OptIn)]
        public class RequestDto : RequestDtoBase
        {
            public RequestDto()
            {
            }
        }

        [JsonObject(MemberSerialization.OptIn)]
        public class ResponseDto : ResponseDtoBase
        {
            [JsonProperty("drivingRotations")]
            public List<DrivingRotationDto> DrivingRotations { get; set; } = new List<DrivingRotationDto>();
        }

        [JsonObject(MemberSerialization.OptIn)]
        public class DrivingRotationDto
        {
            [JsonProperty("dateAdded")]
            public string DateAdded { get; set; }
            [JsonProperty("listOrder")]
            public long ListOrder { get; set; }
            [JsonProperty("ident")]
            public string Ident { get; set; }
            [JsonProperty("title")]
            public string Title { get; set; }
        }
    }




    internal class DrivingRotationsManager
    {
        private const string StatePrefKey = "DrivingRotationsState";

        /// <summary>
        /// Lazy with the parameterless constructor creates the single instance on first access to
        /// Instance, thread-safely by default, and runs the constructor's load and sync at that
        /// moment.
        /// </summary>
        private static Lazy<DrivingRotationsManager> instance = new Lazy<DrivingRotationsManager>();
        public static DrivingRotationsManager Instance
        {
            get
            {
                return instance.Value;
            }
        }

        private DrivingRotationState state;
        public DrivingRotationState State => state;
        public event EventHandler StateChanged;

        /// <summary>
        /// Only holds a value while State is OnList; SetState clears it for every other state.
        /// </summary>
        public long? ListOrder { get; private set; }

        public bool IsEnabled
        {
            get
            {
                return false;
            }
        }

        public DrivingRotationsManager()
        {
            if (IsEnabled)
            {
                LoadState();
                SyncState();
            }
        }

        /// <summary>
        /// Join and Leave persist the pending state first, so if the request fails the next
        /// SyncState sends it again; the sync task is not awaited, so they return before the
        /// network call finishes.
        /// </summary>
        public void Join()
        {
            SetState(DrivingRotationState.Joining);
            SyncState();
        }
        public void Leave()
        {
            SetState(DrivingRotationState.Leaving);
            SyncState();
        }
        /// <summary>
        /// Resets to NotOnList and deletes the stored value without raising StateChanged or
        /// clearing ListOrder.
        /// </summary>
        public void LoggedOut()
        {
            ClearState();
        }
        public void LoggedIn()
        {
            SyncState();
        }
        /// <summary>
        /// Sends any pending join or leave, then reloads the list so the state reflects the server,
        /// e.g. Joining, the POST returns 204, the state becomes OnList, then GetState finds the
        /// vehicle and sets its ListOrder. Any exception is logged and swallowed, leaving the last
        /// saved state in place.
        /// </summary>
        public async Task SyncState()
        {
            try
            {
                if (!IsEnabled)
                {
                    return;
                }
                // Without a vehicle ident the lookup in GetState could not match, so nothing is
                // sent.
                if (string.IsNullOrEmpty(R2MSApp.User?.VehicleIdentification))
                {
                    Utils.Log(NLog.Level.WARN, "DrivingRotationsManager.SyncState: Vehicle ident not set, cannot sync state.");
                    return;
                }

                if (State == DrivingRotationState.Joining)
                {
                    await SendJoin();
                }
                else if (State == DrivingRotationState.Leaving)
                {
                    await SendLeave();
                }
                await GetState();
                R2MSApp.MainActivity.UpdateSyncStatus();
            }
            catch (Exception ex)
            {
                Utils.AutoLog(ex);
            }
        }
        private async Task SendJoin()
        {
            var httpStatus = await Backend.PostDrivingRotationAsync();
            // Only 200 and 204 count as success; any other status leaves the state at Joining for
            // a later sync.
            if (httpStatus == System.Net.HttpStatusCode.OK || httpStatus == System.Net.HttpStatusCode.NoContent)
            {
                SetState(DrivingRotationState.OnList);
            }
        }
        private async Task SendLeave()
        {
            var httpStatus = await Backend.PostDrivingRotationRemoveAsync();
            if (httpStatus == System.Net.HttpStatusCode.OK || httpStatus == System.Net.HttpStatusCode.NoContent)
            {
                SetState(DrivingRotationState.NotOnList);
            }
        }
        private async Task GetState()
        {
            var result = await Backend.GetDrivingRotations();
            // Any non-OK response changes nothing, so a failed fetch keeps the current state.
            if (result.HttpError == System.Net.HttpStatusCode.OK)
            {
                // Matches the vehicle by exact, case-sensitive ident; a null list is treated as
                // not being on the list.
                var ourDto = result.DrivingRotations?.FirstOrDefault(r => r.Ident == R2MSApp.User.VehicleIdentification);
                if (ourDto != null)
                {
                    // ListOrder is set before SetState so StateChanged handlers already see the
                    // new position; SetState keeps it because the new state is OnList.
                    ListOrder = ourDto.ListOrder;
                    SetState(DrivingRotationState.OnList);
                }
                else
                {
                    SetState(DrivingRotationState.NotOnList);
                }
            }
        }
        private void SetState(DrivingRotationState state)
        {
            this.state = state;
            if (state != DrivingRotationState.OnList)
            {
                ListOrder = null;
            }
            SaveState();
            StateChanged?.Invoke(this, new EventArgs());
            // Uses ?. here, unlike SyncState, so state changes made before the main activity
            // exists still go through.
            R2MSApp.MainActivity?.UpdateSyncStatus();
        }

        private void LoadState()
        {
            try
            {
                var prefs = Android.App.Application.Context.GetSharedPreferences("R2MS", FileCreationMode.Private);
                // Falls back to the enum's zero value when nothing has been stored.
                state = (DrivingRotationState)prefs.GetInt(StatePrefKey, (int)default(DrivingRotationState));
            }
            catch (Exception ex)
            {
                Utils.AutoLog(ex);
            }
        }
        private void SaveState()
        {
            try
            {
                var prefs = Android.App.Application.Context.GetSharedPreferences("R2MS", FileCreationMode.Private);
                var editor = prefs.Edit();
                editor.PutInt(StatePrefKey, (int)state);
                // Commit writes synchronously, so the state is on disk before SetState raises
                // StateChanged.
                editor.Commit();
            }
            catch (Exception ex)
            {
                Utils.AutoLog(ex);
            }
        }

        private void ClearState()
        {
            try
            {
                state = DrivingRotationState.NotOnList;
                var prefs = Android.App.Application.Context.GetSharedPreferences("R2MS", FileCreationMode.Private);
                var editor = prefs.Edit();
                editor.Remove(StatePrefKey);
                editor.Commit();
            }
            catch (Exception ex)
            {
                Utils.AutoLog(ex);
            }
        }
    }
}
