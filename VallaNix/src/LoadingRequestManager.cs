/*
 * Keeps the in-memory list of loading requests for the current user's loader place, and moves
 * changes between that list, the local database and the backend. One lazily created instance is
 * shared through Instance. StartLoading and RequestLoaded edit a request, store it and push every
 * unsent request. SyncRequestsAsync pushes and then pulls a fresh list. All three run under one
 * semaphore, and RequestsUpdated fires after the list is loaded or replaced.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace VallaNix
{
    class LoadingRequestManager
    {
        /// <summary>
        /// Allows one holder at a time; SemaphoreSlim is not reentrant, so code that already holds
        /// it must not wait on it again.
        /// </summary>
        SemaphoreSlim semaphore = new SemaphoreSlim(1);

        public IList<RealmLoadingRequest> Requests { get; private set; } = new List<RealmLoadingRequest>();

        static Lazy<LoadingRequestManager> instance = new Lazy<LoadingRequestManager>();

        public static LoadingRequestManager Instance { get => instance.Value; }

        public event EventHandler RequestsUpdated;

        public RealmLoadingRequest GetRequest(string guid)
        {
            return Requests.FirstOrDefault(r => r.Guid == guid);
        }

        /// <summary>
        /// Sets the start dt for loading request, and then sends the request to backend.
        /// </summary>
        public async Task StartLoading(string guid, DateTime? startDt)
        {
            await semaphore.WaitAsync();
            try
            {
                // The guid must match a request in Requests; otherwise request is null and the
                // next line throws.
                var request = GetRequest(guid);
                request.StartDt = Utils.DateTimeToString(startDt);
                // Setting LoaderIdent to this vehicle and clearing SynchronizedWithBackend is what
                // makes SendRequestsAsync pick this request up.
                request.LoaderIdent = R2MSApp.User.VehicleIdentification;
                request.State = "STARTED";
                request.SynchronizedWithBackend = false;

                R2MSApp.Db.UpdateLoadingRequest(R2MSApp.AutoObjectMapper.Map<RealmLoadingRequest>(request));
                await SendRequestsAsync();
            }
            finally
            {
                semaphore.Release();
            }
        }

        /// <summary>
        /// Sets the requests to loaded state, and sends the loaded amount to backend.
        /// </summary>
        public async Task RequestLoaded(
            string guid,
            double amount,
            string weighingIdentifier,
            DateTime? endDt)
        {
            await semaphore.WaitAsync();
            try
            {
                var request = GetRequest(guid);
                request.LoadedAmount1 = amount;
                // The loaded amount is recorded in the same unit the request was made in.
                request.LoadedUnit1Id = request.Unit1Id;
                request.WeighingIdentifier = weighingIdentifier;
                request.EndDt = Utils.DateTimeToString(endDt);

                request.LoaderIdent = R2MSApp.User.VehicleIdentification;
                request.State = "FINISHED";
                request.SynchronizedWithBackend = false;

                R2MSApp.Db.UpdateLoadingRequest(R2MSApp.AutoObjectMapper.Map<RealmLoadingRequest>(request));
                await SendRequestsAsync();
            }
            finally
            {
                semaphore.Release();
            }
        }

        public void Init()
        {
            try
            {
                // If the user has no loader place, Id.Value throws; the catch logs it, Requests
                // stays as it was and no event is raised.
                Requests = R2MSApp.Db.GetLoadingRequestsAsMeMoryClones(R2MSApp.User.LoaderPlace.Id.Value);
                RequestsUpdated?.Invoke(this, new EventArgs());
            }
            catch (Exception e)
            {
                Utils.AutoLog(e);
            }
        }

        public async Task SyncRequestsAsync()
        {
            try
            {
                await semaphore.WaitAsync();
                // Sending first lets local edits reach the backend before GetRequestsAsync
                // replaces Requests with the backend's list.
                await SendRequestsAsync();
                await GetRequestsAsync();
            }
            catch (Exception e)
            {
                Utils.AutoLog(e);
            }
            semaphore.Release();
        }

        public async Task SendRequestsAsync()
        {
            // Takes no lock itself, because the callers above already hold the semaphore. A
            // request whose post throws keeps SynchronizedWithBackend false, so a later call tries
            // it again.
            foreach (var request in Requests.Where(r => !r.SynchronizedWithBackend && r.LoaderIdent == R2MSApp.User.VehicleIdentification))
            {
                await Backend.PostLoaderLoadingRequestAsync(request);
                request.SynchronizedWithBackend = true;
                R2MSApp.Db.UpdateLoadingRequest(R2MSApp.AutoObjectMapper.Map<RealmLoadingRequest>(request));
            }
        }

        public async Task GetRequestsAsync()
        {
            long placeId = R2MSApp.User.LoaderPlace.Id.Value;
            var response = await Backend.GetLoadingRequests(placeId);
            Requests = ObjectMapper.EndpointLoadingRequestsResponseToLoadingRequests(response);
            R2MSApp.Db.UpdateLoadingRequests(placeId, Requests);
            RequestsUpdated?.Invoke(this, new EventArgs());
        }
    }
}
