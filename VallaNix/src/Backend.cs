/*
 * Connects the app to its backend REST service. Each public method either builds a request DTO
 * through an endpoint helper and sends it, or fetches a response DTO and maps it into Realm model
 * objects with AutoMapper or ObjectMapper. All traffic goes through private Get/Post/Put wrappers
 * around GenericRestAPIClient, and several endpoints have a UseTestData switch that returns canned
 * data without any network call. When the backend reports a problem as a
 * BackendDictionaryException, handlers chosen by ProblemType update local database flags so the
 * same data is not sent again. Image attachments are uploaded before visits are posted, and
 * downloaded later into the app's external storage.
 */
using Android.Content;
using Android.Graphics;
using Android.OS;
using AutoMapper;
using Java.Interop;
using Newtonsoft.Json;
using Realms;
using VallaNix.RealmExtensions;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.NetworkInformation;
using System.Text;
using System.Threading.Tasks;

namespace VallaNix
{
    public static class Backend
    {
        public static bool DebugSendStatusOn { get; set; } = true;
        /// <summary>
        /// Static and shared by every call in this class; most methods set it to true before a
        /// request and back to false in a finally block. It is a plain flag, not a counter, so
        /// whichever finally block runs last decides its value.
        /// </summary>
        public static bool IsBusy { get; private set; }

        /// <summary>
        /// Asynkroninen metodi, joka lähettää ajopäiväpyynnön ja palauttaa mahdolliset ajopäivät.
        /// </summary>
        /// <returns>Asynkroninen tehtävä oikealla asiakaskohtaisella ajopäivätyypillä.</returns>
        public static async Task<List<EndpointPollRoutes.ResponseRouteIdentityDto>> SendPollRequestAsync()
        {
            // In test mode the canned response is used and no request is made. In the real path
            // GetAsync never returns null, so only Routes itself can be null here.
            var ret = EndpointPollRoutes.UseTestData ? EndpointPollRoutes.GetTestResponse() : await Backend.GetAsync<EndpointPollRoutes.ResponseDto>(EndpointPollRoutes.Uri);
            return ret.Routes;
        }
        public static async Task<RealmRoute> GetRouteAsync(long routeId)
        {
            // Filled either from the backend or from test data, then converted to a RealmRoute by
            // the hand-written ObjectMapper rather than AutoMapper.
            EndpointRoute.ResponseDto realmRoute = null;
            if (EndpointRoute.UseTestData == false)
            {
                realmRoute = await Backend.GetAsync<EndpointRoute.ResponseDto>(EndpointRoute.Uri(routeId));
            }
            else
            {
                realmRoute = EndpointRoute.GetTestResponse();
            }
            RealmRoute ret = ObjectMapper.EndpointRouteResponseDtoToRoute(realmRoute);
            // Runs on the freshly mapped route, before the caller ever sees it, so additional
            // infos that have no Guid start out marked as synchronized.
            Backend.HandleUnsetSynchronizeds(ret);
            return ret;
        }

        /// <summary>
        /// Walks the additional infos at both levels of the route: those under each order row, and
        /// those directly under each order. Only items whose Guid is null are changed; items that
        /// have a Guid keep whatever SynchronizedWithBackend value the mapper gave them.
        /// </summary>
        private static void HandleUnsetSynchronizeds(RealmRoute realmRoute)
        {
            System.Action<RealmAdditionalInfo> action = (RealmAdditionalInfo ai) =>
            {
                if (ai.Guid == null)
                {
                    ai.SynchronizedWithBackend = true;
                }
            };
            // ToList is needed because ForEach is defined on List, not on IEnumerable; it also
            // fully evaluates the query before any item is modified.
            realmRoute.Orders.SelectMany((RealmOrder o) => o.OrderRows).SelectMany((RealmOrderRow or) => or.AdditionalInfos).ToList().ForEach(action);
            realmRoute.Orders.SelectMany((RealmOrder o) => o.AdditionalInfos).ToList().ForEach(action);
        }
        
        public static async Task SendRouteAckAsync(long? routeID)
        {
            // A missing id fails here, before test mode is checked, so test runs still need a real
            // id.
            if (!routeID.HasValue) throw new ArgumentNullException("Route ID may not be null.");
            // In test mode the acknowledgement is skipped entirely and the method finishes at
            // once.
            if (EndpointRouteAck.UseTestData == true) return;

            // The return value is currently ignored.
            var requestDto = EndpointRouteAck.CreatePostRequestDto();
            // This PostAsync overload returns only an HTTP status code, which is discarded here; a
            // failure shows up only if the client throws.
            await Backend.PostAsync<EndpointRouteAck.RequestDto>(EndpointRouteAck.Uri(routeID.Value), requestDto);
        }
        public static async Task SendRouteCancelAsync(long? routeID)
        {
            // Unlike SendRouteAckAsync, there is no test-data check here, so a cancel is always
            // posted.
            if (!routeID.HasValue) throw new ArgumentNullException("Route ID may not be null.");

            var requestDto = EndpointRouteCancel.CreatePostRequestDto();
            await Backend.PostAsync<EndpointRouteCancel.RequestDto>(EndpointRouteCancel.Uri(routeID.Value), requestDto);
        }
        /// <summary>
        /// Uploads raw bytes and returns the backend's URI for the stored file. The result is null
        /// when the client returns no result or no response DTO. Exceptions from the client still
        /// propagate after the finally block clears IsBusy.
        /// </summary>
        public static async Task<string> SendNewFileAsync(string contentType, byte[] bytes)
        {
            RestApiClientResult<GenericRestAPIClient.NewFileResponseDto> response = null;
            try
            {
                IsBusy = true;
                response = await GenericRestAPIClient.PostFileAsync(EndpointNewFile.Uri, contentType, bytes);
            }
            finally
            {
                IsBusy = false;
            }

            return response?.ResponseDto?.FileUri;
        }
        /// <summary>
        /// Same as the byte-array overload, but the file content is passed as a base64 string.
        /// SendRouteAttachments uses this form with the output of
        /// ImageUtils.ReadImageAsBase64Async.
        /// </summary>
        public static async Task<string> SendNewFileAsync(string contentType, string contentBase64)
        {
            RestApiClientResult<GenericRestAPIClient.NewFileResponseDto> response = null;
            try
            {
                IsBusy = true;
                response = await GenericRestAPIClient.PostFileAsync(EndpointNewFile.Uri, contentType, contentBase64);
            }
            finally
            {
                IsBusy = false;
            }

            return response?.ResponseDto?.FileUri;
        }
        public async static Task SendForgetRoutesAsync(IEnumerable<long> routeIds)
        {
            // The endpoint helper turns the route ids into one request body, so a single POST
            // covers every id. The returned status code is not examined.
            var dto = EndpointForgetRoutes.CreatePostRequestDto(routeIds);
            await Backend.PostAsync<EndpointForgetRoutes.RequestDto>(EndpointForgetRoutes.Uri, dto);
        }
        
        /// <summary>
        /// Calls the endpoint for sending route status to back end of R2MS.
        /// 
        /// This MUST be called within a background task or thread.
        /// </summary>
        /// <param name="route"></param>
        /// <returns></returns>
        public static async Task SendRouteStatusAsync(RealmRoute route, bool enforceStart = false)
        {

            // This check sits outside the try block, so a missing id throws straight to the caller
            // and never reaches the dictionary-exception handler.
            if (!route.Id.HasValue) throw new ArgumentNullException("Route ID may not be null.");

            try
            {
                var requestDto = EndpointRouteStatus.CreatePostRequestDto(route);
                // The change is made only on the outgoing DTO, which is then sent with no finish
                // time. The RealmRoute itself keeps its Finished value.
                if (enforceStart == true)
                {
                    requestDto.Route.Finished = null;
                }
                await Backend.PostAsync<EndpointRouteStatus.RequestDto>(EndpointRouteStatus.Uri(route.Id.Value), requestDto);
            }
            catch (BackendDictionaryException bde)
            {
                // This is called for every BackendDictionaryException, but the handler acts only
                // on the route-not-assigned problem type and returns false for any other. The
                // exception is rethrown either way, so callers still see it.
                HandleRouteNotAssignedToVehicle(route, bde);
                throw;
            }
        }

        /// <summary>
        /// Dispatches on the problem tag and returns true when one of the three handlers has dealt
        /// with it. Unknown tags return false and change nothing. Each handler checks the tag again
        /// itself, so any of them can also be called directly.
        /// </summary>
        public static bool HandleBackendDictionaryException(RealmRoute route, BackendDictionaryException bde)
        {
            switch (bde.ProblemType)
            {
                case "tag:zaldazo.fi,2019:r2ms/problem/hazardous-material-already-signed":
                    return Backend.HandleHazardousMaterialAlreadySigned(route, bde);
                case "tag:zaldazo.fi,2019:r2ms/problem/route-not-assigned-to-vehicle":
                    return Backend.HandleRouteNotAssignedToVehicle(route, bde);
                case "tag:zaldazo.fi,2019:r2ms/problem/route-access-sequence":
                    return Backend.HandleRouteAccessSequence(route, bde);
            }
            return false;
        }

        /// <summary>
        /// The route was closed at the back end but local resend system tried to resend stuff afterwards. This should
        /// not happen anymore. We just reset all properties that may lead to such a resend.
        /// </summary>
        /// <param name="route"></param>
        /// <param name="bde"></param>
        /// <returns></returns>
        public static bool HandleRouteAccessSequence(RealmRoute route, BackendDictionaryException bde)
        {
            // The tag is checked again here so that direct callers with a different problem type
            // get false and no database writes.
            if (bde.ProblemType == "tag:zaldazo.fi,2019:r2ms/problem/route-access-sequence")
            {
                IDatabaseManager dbm = DatabaseManager.GetDatabaseManager();

                // The route is logged at ERROR level before its flags are reset, which leaves a
                // trace of why pending data was given up.
                Utils.Log(VallaNix.NLog.Level.ERROR, $"Received route-access-sequence error marking route {route.Id} as synced");

                // Marks every visit, task and order row of the route as synchronized, so nothing
                // from this route is queued for sending again.
                dbm.SetAllVisitsAndTasksSynchronizedWithBackend(route.Id);
                dbm.SetAllOrderRowsSynchronizedWithBackend(route.Id);

                // The four need-to-send flags are cleared one by one. route.Id.Value throws
                // InvalidOperationException if the id is null, so a route without an id must not
                // reach this point.
                dbm.SetNeedToRouteForget(route.Id.Value, false);
                dbm.SetNeedToSendProvisionalCustomer(route.Id.Value, false);
                dbm.SetNeedToSendRouteEnd(route.Id.Value, false);
                dbm.SetNeedToSendRouteStarted(route.Id.Value, false);

                return true;
            }
            return false;
        }

        /// <summary>
        /// The hazardous materials were already signed. The end point does not accept new signatures
        /// and tells us this with a special dictionary.
        /// 
        /// We will reset the SyncWithBackend bit in the route so that signatures are not uploaded again,
        /// at least in this case.
        /// </summary>
        /// <param name="route"></param>
        /// <param name="bde"></param>
        /// <returns></returns>
        public static bool HandleHazardousMaterialAlreadySigned(RealmRoute route, BackendDictionaryException bde)
        {
            if (bde.ProblemType == "tag:zaldazo.fi,2019:r2ms/problem/hazardous-material-already-signed")
            {
                // Picks the rows whose hazardous material still has SyncWithBackend equal to true.
                // Rows with no hazardous material give null, which is not equal to true, so they
                // are skipped. The query is deferred and runs only when the foreach enumerates it.
                IEnumerable<RealmOrderRow> not_synced_rows = route.Orders
                    .SelectMany(o => o.OrderRows)
                    .Where(or => or.HazardousMaterial?.SyncWithBackend == true);

                IDatabaseManager dbm = DatabaseManager.GetDatabaseManager();

                foreach (RealmOrderRow orderRow in not_synced_rows)
                {
                    // Only the database is updated, row by row through the row id; the in-memory
                    // route object passed in is not changed by this loop.
                    dbm.MarkHazardousMaterialSigned(orderRow.Id);
                }

                // Logged only after all matching rows are marked, so the log entry follows the
                // database change.
                Utils.AutoLog(bde);

                return true;
            }
            return false;
        }
        public static bool HandleRouteNotAssignedToVehicle(RealmRoute route, BackendDictionaryException bde)
        {
            if (bde.ProblemType == "tag:zaldazo.fi,2019:r2ms/problem/route-not-assigned-to-vehicle")
            {
                // BadRequestEncountered is for sending side, not for data model side
                // This will control route sending. We don't intend to send the route again as the backend just does not
                // compute.
                route.BadRequestEncountered = new bool?(true);
                // Each flag is assigned on the object in hand and also passed to SetDbProperty
                // under the same property name, so the in-memory object and the stored data agree.
                route.SetDbProperty<RealmRoute, bool>("BadRequestEncountered", true);

                // This will control GUI. If this property is set route does not exist any more but can be cleared from GUI
                route.RouteCanBeDeleted = true;
                route.SetDbProperty<RealmRoute, bool>("RouteCanBeDeleted", true);

                // LOG
                Utils.AutoLog(bde);

                // The localized resource is used as a format string, with RouteIdentity filling
                // placeholder {0}. This needs MainActivity.Current to be set.
                var resourceText = MainActivity.Current.GetString(Resource.String.RouteNotAssignedToThisDevice);
                var diagText = string.Format(resourceText, route.RouteIdentity);
                // The dialog is posted to the UI thread because this handler can run inside
                // SendRouteStatusAsync, which its own documentation says runs on a background
                // task.
                MessageDialog.ShowOnUiThread(diagText);

                return true;
            }
            return false;
        }
        /// <summary>
        /// Asynkroninen metodi, joka lähettää kohdepaikkojahaun ja palauttaa mahdolliset kohdepaikat.
        /// </summary>
        /// <returns>Asynkroninen tehtävä, joka palauttaa annetut Realm-kohdepaikat.</returns>
        public static async Task<List<RealmPlace>> GetPlacesAsync()
        {
            // The places list comes back as JSON DTOs, and each one becomes a RealmPlace in the
            // loop below.
            var places = await Backend.GetAsync<EndpointPlaces.ResponseDto>(EndpointPlaces.Uri);
            var mapper = R2MSApp.AutoObjectMapper;
            var realmPlaces = new List<RealmPlace>();
            foreach (var jsonPlace in places.Places)
            {
                // Map the id, name, lines and street
                var realmPlace = mapper.Map<JsonPlace, RealmPlace>(jsonPlace);
                // Map lat, lon
                realmPlace.Latitude = jsonPlace.Wgs84?.Latitude;
                // Coordinates are copied by hand because they sit in a nested Wgs84 object. If
                // Wgs84 is missing, both Latitude and Longitude stay null.
                realmPlace.Longitude = jsonPlace.Wgs84?.Longitude;
                realmPlaces.Add(realmPlace);
            }

            return realmPlaces;
        }

        /// <summary>
        /// Async method to acquire places that have cargo ids attached to them
        /// </summary>
        /// <returns></returns>
        public static async Task<List<RealmPlace>> GetPlacesWithCargoIdsAsync()
        {
            // Same mapping as GetPlacesAsync, but it uses the cargo-id URI and also copies each
            // place's allowed cargo ids.
            var places = await Backend.GetAsync<EndpointPlaces.ResponseDto>(EndpointPlaces.UriWithCargoIds);
            var mapper = R2MSApp.AutoObjectMapper;
            var realmPlaces = new List<RealmPlace>();
            foreach (var jsonPlace in places.Places)
            {
                // Map the id, name, lines and street
                var realmPlace = mapper.Map<JsonPlace, RealmPlace>(jsonPlace);
                // Map lat, lon
                realmPlace.Latitude = jsonPlace.Wgs84?.Latitude;
                realmPlace.Longitude = jsonPlace.Wgs84?.Longitude;
                // A missing AllowedCargoIds list leaves the place's collection empty. For example,
                // ids 5 and 7 become two RealmPlaceCargoId objects, added in that order.
                if (jsonPlace.AllowedCargoIds != null)
                {
                    foreach (var jsonPlaceCargoId in jsonPlace.AllowedCargoIds)
                    {
                        realmPlace.AllowedCargoIds.Add(new RealmPlaceCargoId { PlaceCargoId = jsonPlaceCargoId });
                    }
                }
                realmPlaces.Add(realmPlace);
            }

            return realmPlaces;
        }

        public static async Task<List<RealmPlace>> GetSuggestedDropPlacesAsync(long routeId)
        {
            // Suggested drop places are fetched for one route, and they come in the
            // SuggestedDropPlaces field rather than in Places.
            var places = await Backend.GetAsync<EndpointSuggestedDropPlaces.ResponseDto>(EndpointSuggestedDropPlaces.GetUri(routeId));
            var mapper = R2MSApp.AutoObjectMapper;
            var realmPlaces = new List<RealmPlace>();
            foreach (var jsonPlace in places.SuggestedDropPlaces)
            {
                // Map the id, name, lines and street
                var realmPlace = mapper.Map<JsonPlace, RealmPlace>(jsonPlace);
                // Map lat, lon
                realmPlace.Latitude = jsonPlace.Wgs84?.Latitude;
                realmPlace.Longitude = jsonPlace.Wgs84?.Longitude;
                realmPlaces.Add(realmPlace);
            }

            return realmPlaces;
        }
        public static async Task<List<RealmPlace>> GetLoadingRequestPlacesAsync()
        {
            // Uses the loading-request URI but the same Places response shape and mapping as
            // GetPlacesAsync.
            var places = await Backend.GetAsync<EndpointPlaces.ResponseDto>(EndpointPlaces.LoadingRequestPlacesUri);
            var mapper = R2MSApp.AutoObjectMapper;
            var realmPlaces = new List<RealmPlace>();
            foreach (var jsonPlace in places.Places)
            {
                // Map the id, name, lines and street
                var realmPlace = mapper.Map<JsonPlace, RealmPlace>(jsonPlace);
                // Map lat, lon
                realmPlace.Latitude = jsonPlace.Wgs84?.Latitude;
                realmPlace.Longitude = jsonPlace.Wgs84?.Longitude;
                realmPlaces.Add(realmPlace);
            }

            return realmPlaces;
        }

        /// <summary>
        /// Asynkroninen metodi, joka lähettää yksikönhaun ja palauttaa mahdolliset yksiköt. Karkeasti
        /// ottaen yksikkövaihtoehdot ovat siis niitä asioita, joita on vielä jäljellä saapumatta ja 
        /// toimittamatta eli pakettitavaroita tai sellaisia irtotavaroita, joiden määrä ei ole nolla.
        /// </summary>
        /// <returns>Asynkroninen tehtävä, joka palauttaa annetut Realm-yksiköt.</returns>
        public static async Task<List<RealmUnit>> GetUnitsAsync()
        {
            // Test mode returns two fixed units, both with ForOpenOrderPlanned set, and makes no
            // request.
            if (EndpointUnits.UseTestData)
            {
                return new List<RealmUnit>()
                {
                    new RealmUnit() { Id = 1, Name = "BE Yksikkö 1", ForOpenOrderPlanned = true},
                    new RealmUnit() { Id = 2, Name = "BE Yksikkö 2", ForOpenOrderPlanned = true}
                };
            }

            var units = await Backend.GetAsync<EndpointUnits.ResponseDto>(EndpointUnits.Uri);
            var mapper = R2MSApp.AutoObjectMapper;
            var realmUnits = new List<RealmUnit>();
            foreach (var jsonUnit in units.Units)
            {
                // AutoMapper maps from the endpoint's own UnitDto type, not from a shared JSON
                // model.
                var realmUnit = mapper.Map<EndpointUnits.UnitDto, RealmUnit>(jsonUnit);
                realmUnits.Add(realmUnit);
            }

            return realmUnits;
        }

        /// <summary>
        /// Asynkroninen metodi, joka hakee tavaranimikkeet. Tavaranimikepuun
        /// tavaranimikkeet näkyvät alasvetovalikossa. 
        /// Tällä hetkellä ajopäiväpyyntö sisältää kolme tavaranimikettä, joten metodi
        /// palauttaa vain ne.
        /// </summary>
        /// <returns>Asynkroninen tehtävä, joka palauttaa Realm-tavaranimikkeet.</returns>
        public static async Task<List<RealmCargo>> GetCargosAsync()
        {
            // Test mode returns three fixed flat cargos with no subtypes.
            if (EndpointCargos.UseTestData)
            {
                return new List<RealmCargo>()
                {
                    new RealmCargo(){ Id = 1, Name = "BE Tavaranimike 1"},
                    new RealmCargo(){ Id = 2, Name = "BE Tavaranimike 2"},
                    new RealmCargo(){ Id = 3, Name = "BE Tavaranimike 3"}
                };
            }
            var cargos = await Backend.GetAsync<EndpointCargos.ResponseDto>(EndpointCargos.Uri);
            var mapper = R2MSApp.AutoObjectMapper;
            var realmCargos = new List<RealmCargo>();
            // The recursive helper fills realmCargos with the top-level cargos only, each one
            // carrying its subtype tree.
            CargoMapsRecursion(cargos.Cargos, ref realmCargos);
            return realmCargos;
        }


        /// <summary>
        /// Fetches cargos and units with a single request. It uses the same URI as GetCargosAsync,
        /// but reads the reply as CargosAndUnitsResponseDto so the units can be read as well.
        /// </summary>
        public static async Task<(List<RealmCargo> RealmCargos, List<RealmUnit> RealmUnits)> GetCargosAndUnitsAsync()
        {
            var cargosAndUnits = await Backend.GetAsync<EndpointCargos.CargosAndUnitsResponseDto>(EndpointCargos.Uri);
            var mapper = R2MSApp.AutoObjectMapper;
            var realmCargos = new List<RealmCargo>();
            var realmUnits = new List<RealmUnit>();

            CargoMapsRecursion(cargosAndUnits.Cargos, ref realmCargos);

            // If Units is null, the foreach throws and the empty catch returns an empty unit list.
            // If a later unit fails to convert, the units gathered before it are kept. The cargos
            // are already complete by this point either way.
            try
            {
                // Units are allowed to not exist, they are optional under some conditions
                foreach (var jsonUnit in cargosAndUnits.Units)
                {
                    // Units are filled by reflection through UtilsReflection.GetAutoFilled, not by
                    // the AutoMapper profile that GetUnitsAsync uses.
                    var realmUnit = UtilsReflection.GetAutoFilled<RealmUnit>(jsonUnit);
                    realmUnits.Add(realmUnit);
                }
            }
            catch (Exception)
            {

            }

            return (realmCargos, realmUnits);
        }


        /// <summary>
        /// Maps one level of the cargo tree and appends it to collect. The subtypes of each item
        /// are mapped by a recursive call into a fresh list and attached under their parent, so
        /// collect receives only the items of this level. For example, A with subtypes B and C,
        /// where C has D, yields collect = [A], A.Subtypes = [B, C] and C.Subtypes = [D].
        /// </summary>
        public static void CargoMapsRecursion(List<EndpointCargos.CargoDto> cargoDtos, ref List<RealmCargo> collect)
        {
            var mapper = R2MSApp.AutoObjectMapper;
            List<RealmCargo> realmCargos = new List<RealmCargo>();
            foreach (var rootDtoItem in cargoDtos)
            {
                var realmCargo = mapper.Map<RealmCargo>(rootDtoItem);
                List<RealmCargo> withChilds = new List<RealmCargo>();

                // A null Subtypes list marks a leaf, and the recursion stops there.
                if (rootDtoItem.Subtypes != null)
                {
                    CargoMapsRecursion(rootDtoItem.Subtypes, ref withChilds);
                    foreach (var realmCargoItem in withChilds)
                    {
                        realmCargo.Subtypes.Add(realmCargoItem);
                    }
                }

                realmCargos.Add(realmCargo);
            }

            // Appends rather than replaces, so whatever collect already held stays in front.
            collect.AddRange(realmCargos);
        }



        public static async Task<List<RealmLoader>> GetLoadersAsync()
        {
            if (EndpointLoaders.UseTestData)
            {
                return new List<RealmLoader>()
                {
                    new RealmLoader(){ Ident = "1", Title = "BE Kuormaaja 1"},
                    new RealmLoader(){ Ident = "2", Title = "BE Kuormaaja 2"},
                };
            }
            // Loaders are mapped one by one with AutoMapper; the loop variable name does not
            // change what is mapped.
            var loaders = await Backend.GetAsync<EndpointLoaders.ResponseDto>(EndpointLoaders.Uri);
            var mapper = R2MSApp.AutoObjectMapper;
            var realmLoaders = new List<RealmLoader>();
            foreach (var jsonLoader in loaders.Loaders)
            {
                var realmCustomer = mapper.Map<RealmLoader>(jsonLoader);
                realmLoaders.Add(realmCustomer);
            }

            return realmLoaders;
        }

        /// <summary>
        /// Hakee ja palauttaa listan asiakkaista. Toimipaikkahausta poiketen palautuksen asiakkailla on mukana myös ne proviserufile-asiakkaat, jotka
        /// luotiin olemassa olevaa  taustajärjestelmään (2019-06-13), joten tässä listassa asiakkailla voi olla myös merkitty "Luo asiakas" nappi.
        /// </summary>
        /// <returns></returns>
        public static async Task<List<RealmCustomer>> GetCustomersAsync()
        {
            // The customers are mapped one by one with AutoMapper, and their order from the
            // response is kept.
            var customers = await Backend.GetAsync<EndpointCustomers.ResponseDto>(EndpointCustomers.Uri);
            var mapper = R2MSApp.AutoObjectMapper;
            var realmCustomers = new List<RealmCustomer>();
            foreach (var jsonCustomer in customers.Customers)
            {
                var realmCustomer = mapper.Map<RealmCustomer>(jsonCustomer);
                realmCustomers.Add(realmCustomer);
            }

            return realmCustomers;
        }


        /// <summary>
        /// Haetaan vaarallisten aineiden vaaraluokat
        /// </summary>
        /// <returns></returns>
        public static async Task<List<RealmHazMatHazardClass>> GetHazMatHazardClassesAsync()
        {
            // The lambda tells GetItems which list inside the response holds the items. The other
            // hazardous-material and waste lookups below follow the same pattern.
            return await GetItems<RealmHazMatHazardClass, JsonHazMatHazardClass, EndpointHazMatHazardClasses.ResponseDto>(EndpointHazMatHazardClasses.Uri, i => i.HazMatHazardClasses);
        }
        /// <summary>
        /// Haetaan vaarallisten aineiden pakkausryhmät
        /// </summary>
        /// <returns></returns>
        public static async Task<List<RealmHazMatPackingGroup>> GetHazMatPackingGroupsAsync()
        {
            return await GetItems<RealmHazMatPackingGroup, JsonHazMatPackingGroup, EndpointHazMatPackingGroups.ResponseDto>(EndpointHazMatPackingGroups.Uri, i => i.HazMatPackingGroups);
        }
        /// <summary>
        /// Haetaan vaarallisten aineiden pakkaustyypit
        /// </summary>
        /// <returns></returns>
        public static async Task<List<RealmHazMatPackingType>> GetHazMatPackingTypesAsync()
        {
            return await GetItems<RealmHazMatPackingType, JsonHazMatPackingType, EndpointHazMatPackingTypes.ResponseDto>(EndpointHazMatPackingTypes.Uri, i => i.HazMatPackingTypes);
        }
        /// <summary>
        /// Haetaan vaarallisten aineiden sivuvaarat
        /// </summary>
        /// <returns></returns>
        public static async Task<List<RealmHazMatSubrisk>> GetHazMatSubrisksAsync()
        {
            return await GetItems<RealmHazMatSubrisk, JsonHazMatSubrisk, EndpointHazMatSubrisks.ResponseDto>(EndpointHazMatSubrisks.Uri, i => i.HazMatSubrisks);
        }
        /// <summary>
        /// Haetaan vaarallisten aineiden kuljetustyypit
        /// </summary>
        /// <returns></returns>
        public static async Task<List<RealmHazMatTransportType>> GetHazMatTransportTypesAsync()
        {
            return await GetItems<RealmHazMatTransportType, JsonHazMatTransportType, EndpointHazMatTransportTypes.ResponseDto>(EndpointHazMatTransportTypes.Uri, i => i.HazMatTransportTypes);
        }
        /// <summary>
        /// Haetaan jätteentunnisteet
        /// </summary>
        /// <returns></returns>
        public static async Task<List<RealmWasteIdentifier>> GetWasteIdentifiersAsync()
        {
            return await GetItems<RealmWasteIdentifier, JsonWasteIdentifier, EndpointWasteIdentifiers.ResponseDto>(EndpointWasteIdentifiers.Uri, i => i.WasteIdentifiers);
        }
        /// <summary>
        /// Haetaan jätteiden olomuodot
        /// </summary>
        /// <returns></returns>
        public static async Task<List<RealmWasteMatterState>> GetWasteMatterStatesAsync()
        {
            return await GetItems<RealmWasteMatterState, JsonWasteMatterState, EndpointWasteMatterStates.ResponseDto>(EndpointWasteMatterStates.Uri, i => i.WasteMatterStates);
        }
        /// <summary>
        /// Haetaan jätteiden laadut
        /// </summary>
        /// <returns></returns>
        public static async Task<List<RealmWasteQuality>> GetWasteQualitiesAsync()
        {
            return await GetItems<RealmWasteQuality, JsonWasteQuality, EndpointWasteQualities.ResponseDto>(EndpointWasteQualities.Uri, i => i.WasteQualities);
        }

        /// <summary>
        /// Generic form of the fetch-and-map loop. TResponse must derive from ResponseDtoBase and
        /// have a parameterless constructor so that GetAsync can create an empty response when the
        /// body is missing. itemsSelector picks out the collection, and each item is mapped to
        /// TRealm with AutoMapper in its original order.
        /// </summary>
        private static async Task<List<TRealm>> GetItems<TRealm, TJson, TResponse>(
            string uri,
            Func<TResponse, IEnumerable<TJson>> itemsSelector) where TResponse : ResponseDtoBase, new()
        {
            var items = await Backend.GetAsync<TResponse>(uri);
            var mapper = R2MSApp.AutoObjectMapper;
            var realms = new List<TRealm>();
            foreach (var jsonItems in itemsSelector(items))
            {
                var realm = mapper.Map<TRealm>(jsonItems);
                realms.Add(realm);
            }

            return realms;
        }


        /// <summary>
        /// Hakee poikkeustyypit.
        /// </summary>
        /// <returns></returns>
        public static async Task<List<RealmExceptionType>> GetExceptionTypesAsync()
        {
            var exceptionTypes = await Backend.GetAsync<EndpointExceptionTypes.ResponseDto>(EndpointExceptionTypes.Uri);
            var mapper = R2MSApp.AutoObjectMapper;
            var realmexceptionTypes = new List<RealmExceptionType>();
            foreach (var etype in exceptionTypes.ExceptionTypes)
            {
                var realmExceptionType = mapper.Map<RealmExceptionType>(etype);
                realmexceptionTypes.Add(realmExceptionType);
            }

            return realmexceptionTypes;
        }

        /// <summary>
        /// Hakee pakkaustyypit
        /// </summary>
        /// <returns></returns>
        public static async Task<List<RealmPackageType>> GetPackageTypesAsync()
        {
            var exceptionTypes = await Backend.GetAsync<EndpointPackageTypes.ResponseDto>(EndpointPackageTypes.PackageTypesUri);
            var mapper = R2MSApp.AutoObjectMapper;
            // Passing the Map method group to Select maps each package type in order, exactly like
            // the explicit loops above.
            return exceptionTypes.PackageTypes.Select(mapper.Map<RealmPackageType>).ToList();
        }
        public static async Task<EndpointOrderReceipts.ResponseDto> GetReceiptRecipients(long routeId, long orderId)
        {
            // GetUri takes the order id first and the route id second, the reverse of this
            // method's parameters.
            var uri = EndpointOrderReceipts.GetUri(orderId, routeId);
            var ret = await Backend.GetAsync<EndpointOrderReceipts.ResponseDto>(uri);
            return ret;
        }
        /// <summary>
        /// This method is not async, so its finally block runs as soon as GetAsync hands back its
        /// task. IsBusy is therefore false again while the request is still running; the post and
        /// put methods below, which have the same shape, behave the same way.
        /// </summary>
        public static Task<EndpointLoadingRequests.ReponseDto> GetLoadingRequests(long placeId)
        {
            try
            {
                IsBusy = true;
                var path = EndpointLoadingRequests.GetUri(placeId);
                return Backend.GetAsync<EndpointLoadingRequests.ReponseDto>(path);
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Returns the HTTP status code of the session-loader POST. The request body is built from
        /// the loader string by the endpoint helper.
        /// </summary>
        public static Task<HttpStatusCode> PostLoaderAsync(string loader)
        {
            try
            {
                IsBusy = true;
                var uri = EndpointSessionLoader.Uri;
                var inputJsonModel = EndpointSessionLoader.CreatePostRequest(loader);
                return Backend.PostAsync<EndpointSessionLoader.RequestDto>(uri, inputJsonModel);
            }
            finally
            {
                IsBusy = false;
            }
        }


        /// <summary>
        /// Posts the vehicle information to the server
        /// </summary>
        /// <returns></returns>
        public static Task<HttpStatusCode> PostVehicleAsync(string vehicle)
        {
            try
            {
                IsBusy = true;
                var uri = EndpointSessionVehicle.Uri;
                var inputJsonModel = EndpointSessionVehicle.CreatePostRequest(vehicle);
                return Backend.PostAsync<EndpointSessionVehicle.RequestDto>(uri, inputJsonModel);
            }
            finally
            {
                IsBusy = false;
            }
        }


        /// <summary>
        /// Uses PUT rather than POST. The loader goes into the URI and the place id goes into the
        /// body.
        /// </summary>
        public static Task<HttpStatusCode> PutLoadingRequestPlaceAsync(string loader, long placeId)
        {
            try
            {
                IsBusy = true;
                var uri = EndpointLoadingRequestPlace.GetUri(loader);
                var inputJsonModel = EndpointLoadingRequestPlace.CreateRequest(placeId);
                return Backend.PutAsync<EndpointLoadingRequestPlace.RequestDto>(uri, inputJsonModel);
            }
            finally
            {
                IsBusy = false;
            }
        }
        public async static Task<bool> PostReceiptRecipients(long routeId, long orderId, IEnumerable<RealmReceiptRecipient> recipients)
        {
            try
            {
                IsBusy = true;
                var inputJsonModel = EndpointOrderReceipts.CreatePostRequest(recipients);
                EndpointOrderReceipts.PostResponseDto ret = null;
                var uri = EndpointOrderReceipts.GetUri(orderId, routeId);
                ret = await Backend.PostAsync<EndpointOrderReceipts.RequestDto, EndpointOrderReceipts.PostResponseDto>(uri, inputJsonModel);
                // PostAsync always returns a response object, never null, so this reads
                // OrderIsReady even when the body was empty; in that case the value is whatever a
                // new PostResponseDto holds.
                return ret.OrderIsReady;
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Builds a query string that starts with "?" and repeats the key for each of its values.
        /// For example, a = [1, 2] and b = ["x y"] give "?a=1&amp;a=2&amp;b=x%20y". An empty
        /// collection gives just "?".
        /// </summary>
        public static string ToQueryString(System.Collections.Specialized.NameValueCollection nvc)
        {
            StringBuilder sb = new StringBuilder("?");
            bool first = true;
            foreach( string key in nvc.AllKeys )
            {
                foreach( string value in nvc.GetValues(key) )
                {
                    // An ampersand goes before every pair except the first; the flag is shared
                    // across keys, not reset for each key.
                    if (!first) sb.Append("&");

                    // Both the key and the value are percent-encoded with Uri.EscapeDataString, so
                    // spaces become %20 and reserved characters cannot split a pair.
                    sb.AppendFormat("{0}={1}",
                        Uri.EscapeDataString(key),
                        Uri.EscapeDataString(value));

                    first = false;
                }

            }
            return sb.ToString();
        }

        /// <summary>
        /// Posts updates for visits that already exist on the backend. When sendAttachments is
        /// true, images are uploaded first and the route is then reloaded from the database, so the
        /// request is built from data that includes the backend file URIs saved during the upload.
        /// </summary>
        public static async Task PostRouteVisitsForExistingVisitsAsync(long? routeId, RealmRoute route, bool sendAttachments)
        {
            if (!routeId.HasValue) throw new ArgumentNullException("Route ID may not be null.");
            try
            {
                IsBusy = true;

                if (sendAttachments)
                {
                    await Backend.SendRouteAttachments(route);
                    // Replaces the caller's route object with a fresh in-memory clone. The clone
                    // is what the DTO below is built from.
                    route = R2MSApp.Db.GetRouteAsMemoryClone(routeId.Value);
                }

                var requestDto = EndpointRouteVisitsForExistingVisits.CreatePostRequestDto(route);
                EndpointRouteVisitsForExistingVisits.ResponseDto ret = null;

                if (EndpointRouteVisitsForExistingVisits.UseTestData == false)
                {
                    ret = await Backend.PostAsync<EndpointRouteVisitsForExistingVisits.RequestDto, EndpointRouteVisitsForExistingVisits.ResponseDto>(EndpointRouteVisitsForExistingVisits.Uri(routeId.Value), requestDto);
                }
                else
                {
                    ret = EndpointRouteVisitsForExistingVisits.GetTestResponse(requestDto);
                }
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Hands the check to NewOrderSendOperation, which works with the route id of the visit's
        /// route and returns its SyncResult.
        /// </summary>
        public static async Task<SyncResult> CheckAndSendNewOrdersAsync(RealmVisit visit)
        {
            RealmRoute route = visit.Route;
            NewOrderSendOperation newOrderSendOperation = new NewOrderSendOperation(route.Id);
            var res = await newOrderSendOperation.CheckAndTrySendIfNeeded();
            return res;
        }

        /// <summary>
        /// Carries the request that was sent together with the id map the backend returned, so both
        /// reach the caller.
        /// </summary>
        public class EndpointRouteVisitsForNewOrderResult
        {
            public EndpointRouteVisitsForNewOrders.RequestDto RequestDto { get; set; }
            public List<EndPointIdMap> ResponseIdMap { get; set; }
        }
        public static async Task<EndpointRouteVisitsForNewOrderResult> PostVisitsNewOrderAsync(long? routeId, RealmRoute route)
        {
            if (!routeId.HasValue) throw new ArgumentNullException("Route ID may not be null.");

            var requestDto = EndpointRouteVisitsForNewOrders.CreatePostRequestDto(route);
            EndpointRouteVisitsForNewOrders.ResponseDto ret = null;

            // Test mode builds the response from the request itself, so no network call is made.
            if (EndpointRouteVisitsForNewOrders.UseTestData == false)
            {
                ret = await Backend.PostAsync<EndpointRouteVisitsForNewOrders.RequestDto, EndpointRouteVisitsForNewOrders.ResponseDto>(EndpointRouteVisitsForNewOrders.Uri(routeId.Value), requestDto);
            }
            else
            {
                ret = EndpointRouteVisitsForNewOrders.GetTestResponse(requestDto);
            }

            return new EndpointRouteVisitsForNewOrderResult()
            {
                RequestDto = requestDto,
                ResponseIdMap = ret.IdMap ?? new List<EndPointIdMap>()
            };
        }

        public class EndpointRouteVisitsForOpenOrderResult
        {
            public EndpointRouteVisitsForNewVisits.RequestDto RequestDto { get; set; }
            public List<EndpointRouteVisitsForNewVisits.IdMapItemDto> ResponseIdMap { get; set; }
        }
        /// <summary>
        /// Posts visits for new routes. Unlike PostRouteVisitsForExistingVisitsAsync, the route is
        /// not reloaded after the attachments are uploaded, and IsBusy is not set here apart from
        /// the inner calls.
        /// </summary>
        public static async Task<EndpointRouteVisitsForOpenOrderResult> PostNewRouteVisitsAsync(long? routeId, RealmRoute route, bool sendAttachments)
        {
            if (!routeId.HasValue) throw new ArgumentNullException("Route ID may not be null.");

            if (sendAttachments)
            {
                await Backend.SendRouteAttachments(route);
            }

            var requestDto = EndpointRouteVisitsForNewVisits.CreatePostRequestDto(route);
            EndpointRouteVisitsForNewVisits.ResponseDto ret = null;

            if (EndpointRouteVisitsForNewVisits.UseTestData == false)
            {
                ret = await Backend.PostAsync<EndpointRouteVisitsForNewVisits.RequestDto, EndpointRouteVisitsForNewVisits.ResponseDto>(EndpointRouteVisitsForNewVisits.Uri(routeId.Value), requestDto);
            }
            else
            {
                ret = EndpointRouteVisitsForNewVisits.GetTestResponse(requestDto);
            }

            return new EndpointRouteVisitsForOpenOrderResult()
            {
                RequestDto = requestDto,
                ResponseIdMap = ret.IdMap
            };
        }

        /// <summary>
        /// Sends one status for a batch of scanned packages. Each package contributes its identity
        /// and scan time to an array of the same length; three packages fill indices 0, 1 and 2.
        /// PlaceId is always sent as null.
        /// </summary>
        public static async Task<EndpointParcelStatus.ResponseDto> PostParcelStatusAsync(DataModels.Package[] packages, int status)
        {
            var requestPackages = new EndpointParcelStatus.RequestDto.PackageDto[packages.Length];

            int packageIndex = 0;
            foreach (var p in packages)
            {
                requestPackages[packageIndex] = new EndpointParcelStatus.RequestDto.PackageDto { PackageIdentity = p.PackageIdentity, DateTimeScanned = p.DateTimeScanned };
                packageIndex++;
            }

            EndpointParcelStatus.RequestDto requestDto = new EndpointParcelStatus.RequestDto
            {
                Packages = requestPackages,
                Status = status,
                PlaceId = null,
            };

            EndpointParcelStatus.ResponseDto ret = null;

            // The endpoint path is appended to the remote address, unlike most calls here, which
            // receive full URIs from their endpoint classes.
            ret = await Backend.PostWithPathAsync<EndpointParcelStatus.RequestDto, EndpointParcelStatus.ResponseDto>(Constants.EndpointParcelStatus, requestDto);

            return ret;
        }

        public static async Task PostRouteVisitForProvisionalCustomerAsync(RealmRoute route)
        {
            if (!route.Id.HasValue) throw new ArgumentNullException("Route ID may not be null.");
            var requestDto = EndpointRouteVisitForProvisionalCustomer.CreatePostRequestDto(route);
            // The typed response is awaited but not used; only exceptions reach the caller.
            await Backend.PostAsync<EndpointRouteVisitForProvisionalCustomer.RequestDto, EndpointRouteVisitForProvisionalCustomer.ResponseDto>(EndpointRouteVisitForProvisionalCustomer.Uri(route.Id.Value), requestDto);
        }

        public static async Task PostRouteVisitForOrderRowAcknowledgementsAsync(RealmRoute route)
        {
            if (!route.Id.HasValue) throw new ArgumentNullException("Route ID may not be null.");
            var requestDto = EndpointRouteVisitForOrderRowAcknowledgements.CreatePostRequestDto(route);
            await Backend.PostAsync<EndpointRouteVisitForOrderRowAcknowledgements.RequestDto, EndpointRouteVisitForOrderRowAcknowledgements.ResponseDto>(EndpointRouteVisitForOrderRowAcknowledgements.Uri(route.Id.Value), requestDto);
        }
        /// <summary>
        /// Asks the backend to drop task pairs at a place. It returns the route response, which has
        /// the same shape as the one GetRouteAsync fetches.
        /// </summary>
        public static Task<EndpointRoute.ResponseDto> PostRouteDropAsync(long? routeId, long dropPlaceId, IList<RealmTaskPair> taskPairs)
        {
            if (!routeId.HasValue) throw new ArgumentNullException("Route ID may not be null.");
            var requestDto = new EndpointRouteDrop.RequestDto
            {
                DropTaskPairs = taskPairs.Select(tp => new EndpointRouteDrop.TaskPairDto
                {
                    PickupTaskId = tp.PickupTaskId.Value,
                    DeliveryTaskId = tp.DeliveryTaskId.Value
                }).ToList(),
                DropPlaceId = dropPlaceId
            };
            var path = EndpointRouteDrop.GetUri(routeId.Value);
            return Backend.PostAsync<EndpointRouteDrop.RequestDto, EndpointRoute.ResponseDto>(path, requestDto);
        }


        /// <summary>
        /// Posts vehicle location to the server.
        /// </summary>
        /// <returns></returns>
        public static Task<HttpStatusCode> PostVehicleLocationsAsync(string vehicleIdent, IEnumerable<RealmVehicleLocation> locations)
        {
            // The check uses IsNullOrEmpty, so an empty ident is rejected as well as null.
            if (string.IsNullOrEmpty(vehicleIdent)) throw new ArgumentNullException("VehicleIdent may not be null.");
            try
            {
                IsBusy = true;
                var inputJsonModel = EndpointVehicleLocations.CreatePostRequest(vehicleIdent, locations);
                var uri = EndpointVehicleLocations.Uri;
                return Backend.PostAsync<EndpointVehicleLocations.RequestDto>(uri, inputJsonModel);
            }
            finally { IsBusy = false; }
        }

        public static Task<EndpointLoadingRequest.DriverResponseDto> PostRouteLoadingRequestAsync(long routeId, RealmLoadingRequest loadingRequest)
        {
            try
            {
                IsBusy = true;
                // The driver side addresses a loading request by route id plus Guid; the loader
                // side below uses the Guid alone.
                var uri = EndpointLoadingRequest.GetRouteUri(routeId, loadingRequest.Guid);
                var inputJsonModel = EndpointLoadingRequest.CreateDriverPostRequest(loadingRequest);
                return Backend.PostAsync<EndpointLoadingRequest.DriverRequestDto, EndpointLoadingRequest.DriverResponseDto>(uri, inputJsonModel);
            }
            finally { IsBusy = false; }
        }

        public static Task<EndpointLoadingRequest.LoaderResponseDto> PostLoaderLoadingRequestAsync(RealmLoadingRequest loadingRequest)
        {
            try
            {
                IsBusy = true;
                var uri = EndpointLoadingRequest.GetLoaderUri(loadingRequest.Guid);
                var inputJsonModel = EndpointLoadingRequest.CreateLoaderPostRequest(loadingRequest);
                return Backend.PostAsync<EndpointLoadingRequest.LoaderRequestDto, EndpointLoadingRequest.LoaderResponseDto>(uri, inputJsonModel);
            }
            finally { IsBusy = false; }
        }

        public static async Task<EndpointLoadingRequest.DriverResponseDto> GetLoadingRequestAsync(long routeId, string guid)
        {
            try
            {
                IsBusy = true;
                var uri = EndpointLoadingRequest.GetRouteUri(routeId, guid);
               EndpointLoadingRequest.DriverResponseDto ret = await Backend.GetAsync<EndpointLoadingRequest.DriverResponseDto>(uri);
                return ret;
            }
            finally { IsBusy = false; }
        }

        /// <summary>
        /// Creates a route on the backend from a locally made route. Only a 201 Created reply
        /// converts the local route into the backend's version; any other status returns the route
        /// unchanged. A BackendDictionaryException marks the route's conversion as failed, stores
        /// and writes a log entry, and shows a message. Other exceptions reach the caller.
        /// </summary>
        public async static Task<RealmRoute> SendNewRouteAsync(RealmRoute route)
        {
            var requestDto = EndpointRouteNew.CreateRequestDto(route);
            try
            {

                var endpointRouteNewResponse = await Backend.PostWithPathAsync<EndpointRouteNew.RequestDto, EndpointRoute.ResponseDto>(Constants.EndpointNewRoute, requestDto);

                if (endpointRouteNewResponse.HttpError == HttpStatusCode.Created)
                {
                    var sentRoute = ObjectMapper.EndpointRouteResponseDtoToRoute(endpointRouteNewResponse);
                    // The backend response does not carry the local start time, so it is copied
                    // over before the conversion.
                    sentRoute.StartedDT = route.StartedDT;

                    // Careful, this replaces the route given
                    var routeTask = new RouteConversionAcceptTask(route.Id, sentRoute);
                    await routeTask.ImplementSync();

                    // From here on the method returns the converted route, not the object that was
                    // passed in.
                    route = routeTask.GetConverted();
                }
            }
            catch (BackendDictionaryException ex)
            {
                IDatabaseManager dbm = DatabaseManager.GetDatabaseManager();

                // The database manager returns the updated route, and that object replaces the
                // local variable before the log is attached to it.
                route = dbm.SetRouteConversionFailed(route, true);
                var logentry = Utils.GetLogEntryStructFromException(ex);
                route.SetLog(logentry.ToPersistent());
                var realmLogHandler = new VallaNix.NLog.RealmLogEntryHandler();
                realmLogHandler.WriteLog(logentry);

                var response = MainActivity.Current.GetString(Resource.String.SendError);
                // The message joins the localized error text, the route identity and the
                // description from the backend problem.
                var message = $"{response} {route.RouteIdentity} : {ex.Dictionary.Description}";
                MessageDialog.ShowLocalized(message);

            }
            return route;
        }



        /// <summary>
        /// Returns true only for 200, 201 or 204; any other status, 202 for example, returns false
        /// and leaves the need-to-sync flag set so the record can be sent again. A negative RouteId
        /// returns false without any request.
        /// </summary>
        public static async Task<bool> TrySendWorkingTimeAsync(RealmWorkingTime workingTime)
        {
            if (workingTime.RouteId < 0)
            {
                return false;
            }
            var uri = EndpointWorkingTime.Uri(workingTime);
            EndpointWorkingTime.RequestDto requestDto = EndpointWorkingTime.CreatePutRequestDto(workingTime);
            // PutAsync gives only the status code; the response body is not read.
            var hsc = await Backend.PutAsync<EndpointWorkingTime.RequestDto>(uri, requestDto); ;
            switch (hsc)
            {
                case HttpStatusCode.OK:
                case HttpStatusCode.NoContent:
                case HttpStatusCode.Created:
                    R2MSApp.Db.SetNeedToSynchronizeWorkingTime(workingTime.Guid, false);
                    return true;
                default:
                    return false;
                
            }
        }

        /// <summary>
        /// Like TrySendWorkingTimeAsync but returns nothing, and it also checks the interval first.
        /// An empty EndDt counts as still open and is sent. With a start of 10:00 and an end of
        /// 09:30 nothing is sent, a warning is logged, and the flag is cleared. A failing status
        /// returns early and keeps the flag.
        /// </summary>
        public static async Task SendWorkingTimeAsync(RealmWorkingTime workingTime)
        {
            if (workingTime.RouteId < 0)
            {
                return;
            }

            // DateTime.Parse throws FormatException on a StartDt it cannot read, before any
            // request is made.
            DateTime s = DateTime.Parse(workingTime.StartDt);
            DateTime? e = string.IsNullOrEmpty(workingTime.EndDt) ? (DateTime?)null : DateTime.Parse(workingTime.EndDt);
            if (e == null || s <= e)
            {
                var uri = EndpointWorkingTime.Uri(workingTime);
                EndpointWorkingTime.RequestDto requestDto = EndpointWorkingTime.CreatePutRequestDto(workingTime);
                var hsc = await Backend.PutAsync<EndpointWorkingTime.RequestDto>(uri, requestDto);
                if (hsc != HttpStatusCode.OK && hsc != HttpStatusCode.NoContent && hsc != HttpStatusCode.Created)
                {
                    return;
                }
            }
            else
            {
                Utils.Log(VallaNix.NLog.Level.WARN, $"Not sending WorkingTime because start is after end. StartDt: {s}, EndDT: {e}, RouteId: {workingTime.RouteId}");
            }

            // The flag is cleared after a successful send and also after a skip for start-after-end, so an
            // invalid interval is not retried.
            R2MSApp.Db.SetNeedToSynchronizeWorkingTime(workingTime.Guid, false);
        }

        /// <summary>
        /// Posts a body that is already a string. Like the other typed wrappers, it replaces a
        /// missing response DTO with a new O and copies the status into HttpError, so callers
        /// always get an object to inspect.
        /// </summary>
        public static async Task<O> PostAsync<O>(string uri, string postBody) where O : ResponseDtoBase, new()
        {
            O ret = null;
            try
            {
                IsBusy = true;
                GenericRestAPIClient restApiClient = new GenericRestAPIClient();

                var rest_api_client_result = await restApiClient.PostAsync<O>(uri, postBody);
                ret = rest_api_client_result.ResponseDto;

                if (ret == null) ret = new O();
                ret.HttpError = rest_api_client_result.HttpStatusCode;
            }
            finally { IsBusy = false; }
            return ret;
        }

        /// <summary>
        /// Sends the images of the route's attachments to the backend if they need to be sent.
        /// </summary>
        /// <param name="route"></param>
        /// <returns></returns>
        private static async Task SendRouteAttachments(RealmRoute route)
        {
            try
            {
                var attachments = EndpointNewFile.GetAllAttachmentsNotSentToBackend(route);
                foreach (var attachment in attachments)
                {
                    string b64pic = null;
                    try
                    {
                        b64pic = await ImageUtils.ReadImageAsBase64Async(attachment.Uri, Constants.MaxScaledImageWidthOrHeightForSendingToBackend, Constants.ImageQualityForSendingToBackend);
                    }
                    catch (Exception e)
                    {
                        // Any error should be logged, and the attachment declared as "problematic". This causes to not repeat upload
                        Utils.Log(VallaNix.NLog.Level.FATAL, "Image file reading error: " + e.Message);
                        // The flags are set both on the object and in the database; the database
                        // call gets a null URI together with the flag.
                        attachment.PreStoredToBackend = true;
                        attachment.SynchronizedWithBackend = true;
                        R2MSApp.Db.SetAttachmentPreStoredToBackend(attachment.ID, null, true);
                        // Moves on to the next attachment, so one unreadable file does not stop
                        // the others.
                        continue;
                    }

                    // A null image string is skipped without changing any flag, so the attachment
                    // will be tried again on the next send.
                    if (b64pic != null)
                    {

                        string uri;
                        uri = await Backend.SendNewFileAsync("image/jpeg", b64pic);

                        attachment.PrestoredAttachmentUriFromBackend = uri;
                        attachment.PreStoredToBackend = true;
                        // The in-memory attachment is already updated before this write, so a
                        // database failure leaves the two out of step; it is only logged.
                        bool res = R2MSApp.Db.SetAttachmentPreStoredToBackend(attachment.ID, uri, false);
                        if (res == false)
                        {
                            Utils.Log(VallaNix.NLog.Level.FATAL, "Database error: setting the prestored property of the attachment to true failed.");
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Utils.Log(VallaNix.NLog.Level.FATAL, "Image sending error: " + e.Message + " " + e.StackTrace);
            }
        }

        /// <summary>
        /// Downloads attachments that exist on the backend but have no local file. Attachments are
        /// collected from order-level and row-level additional infos. Duplicates are removed by id,
        /// and the rest are filtered to those marked prestored with a backend URI but a null local
        /// Uri. Errors are logged and not rethrown.
        /// </summary>
        public static async Task GetRouteAttachments(RealmRoute route)
        {
            try
            {
                var allAttachments =
                    route.Orders.SelectMany(o => o.AdditionalInfos)
                    .Concat(route.Orders.SelectMany(o => o.OrderRows).SelectMany(or => or.AdditionalInfos))
                    .SelectMany(ai => ai.Attachments).ToList();

                var interestingAttachments = allAttachments.Distinct(new AttachmentIdComparer()).Where(a => a.PreStoredToBackend == true && a.PrestoredAttachmentUriFromBackend != null && a.Uri == null).ToList();

                //Unlikely to happen, so sequential
                foreach (var item in interestingAttachments)
                {
                    // Downloads run one after another; each call handles its own errors, so one
                    // failure does not stop the rest.
                    await GetAttachment(item);
                }
            }
            catch (Exception e)
            {
                Utils.AutoLog(e);
            }
        }

        /// <summary>
        /// Downloads one attachment into the external Downloads folder, under
        /// attachments/&lt;ID&gt;, saves it, and records a content URI for it. The file name comes
        /// from the Content-Disposition header when there is one; otherwise a temp file named with
        /// the lisatieto- prefix is created.
        /// </summary>
        private static async Task GetAttachment(RealmAttachment attachment)
        {
            try
            {
                using (var response = await GenericRestAPIClient.GetFileAsync(new Uri(attachment.PrestoredAttachmentUriFromBackend)))
                {
                    // A null response skips the attachment silently; its Uri stays null, so a
                    // later GetRouteAttachments call will select it again.
                    if (response != null)
                    {
                        var directory = Android.App.Application.Context.GetExternalFilesDir(Android.OS.Environment.DirectoryDownloads);
                        var path = System.IO.Path.Combine(directory.Path, "attachments", attachment.ID.ToString());
                        // CreateDirectory also creates missing parent folders and does nothing if
                        // the folder already exists.
                        System.IO.Directory.CreateDirectory(path);
                        var filename = response.Content.Headers.ContentDisposition?.FileName;

                        if (filename != null)
                        {
                            // Quotes are trimmed and only the last path segment is kept. For
                            // example, "\"photo.jpg\"" becomes photo.jpg and "a/b.jpg" becomes
                            // b.jpg. Names that reduce to "." or ".." are dropped, which sends the
                            // code to the temp-file branch.
                            filename = System.IO.Path.GetFileName(filename.Trim('"'));
                            if (filename == "." || filename == "..")
                            {
                                filename = null;
                            }
                        }

                        if (!string.IsNullOrEmpty(filename))
                        {
                            path = System.IO.Path.Combine(path, filename);
                        }
                        else
                        {
                            // Used when the response has no content type.
                            var ext = ".jpeg";
                            if (response.Content?.Headers?.ContentType?.MediaType != null)
                            {
                                // The MIME type is turned into an extension through Android's map;
                                // image/png gives ".png".
                                ext = "." + Android.Webkit.MimeTypeMap.Singleton.GetExtensionFromMimeType(response.Content?.Headers?.ContentType?.MediaType);
                            }

                            // The directory variable is reused as a Java File for CreateTempFile,
                            // which picks a unique name inside the attachment's folder.
                            directory = new Java.IO.File(path);
                            var file = Java.IO.File.CreateTempFile("lisatieto-", ext, directory);
                            path = file.AbsolutePath;
                        }

                        // File.Create overwrites a file of the same name, so downloading the same
                        // attachment again replaces the earlier copy.
                        using (var file = File.Create(path))
                        {
                            await response.Content.CopyToAsync(file);
                        }

                        // The content URI is built through FileProvider with the authority set to
                        // the package name plus ".fileprovider", and it is saved on the object and
                        // then in the database.
                        attachment.Uri = Android.Support.V4.Content.FileProvider.GetUriForFile(Android.App.Application.Context, Android.App.Application.Context.PackageName + ".fileprovider",
                                 new Java.IO.File(path)).ToString();

                        R2MSApp.Db.SetAttachmentUri(attachment.ID, attachment.Uri);
                    }
                }
            }
            catch (Exception e)
            {
                Utils.AutoLog(e);
            }
        }

        /// <summary>
        /// Gets vehicle driver rotation information from the server.
        /// </summary>
        /// <returns></returns>
        public async static Task<EndpointDrivingRotations.ResponseDto> GetDrivingRotations()
        {
            try
            {
                IsBusy = true;
                var uri = EndpointDrivingRotations.Uri;
                EndpointDrivingRotations.ResponseDto ret = await Backend.GetAsync<EndpointDrivingRotations.ResponseDto>(uri);
                return ret;
            }
            finally
            {
                IsBusy = false;
            }
        }


        /// <summary>
        /// Posts vehicle driver rotation information to the server.
        /// </summary>
        /// <returns></returns>
        public static Task<HttpStatusCode> PostDrivingRotationAsync()
        {
            try
            {
                IsBusy = true;
                var uri = EndpointDrivingRotations.Uri;
                // Both rotation posts send an empty RequestDto; only the URI tells adding apart
                // from removal.
                EndpointDrivingRotations.RequestDto inputJsonModel = new EndpointDrivingRotations.RequestDto();
                return Backend.PostAsync<EndpointDrivingRotations.RequestDto>(uri, inputJsonModel);
            }
            finally
            {
                IsBusy = false;
            }
        }


        /// <summary>
        /// Posts removal of vehicle driver rotation to the server.
        /// </summary>
        /// <returns></returns>
        public static Task<HttpStatusCode> PostDrivingRotationRemoveAsync()
        {
            try
            {
                IsBusy = true;
                var uri = EndpointDrivingRotations.RemoveUri;
                EndpointDrivingRotations.RequestDto inputJsonModel = new EndpointDrivingRotations.RequestDto();
                return Backend.PostAsync<EndpointDrivingRotations.RequestDto>(uri, inputJsonModel);
            }
            finally
            {
                IsBusy = false;
            }
        }

        private static async Task<O> PostWithPathAsync<I, O>(string addrPath, I inputJsonModel)
             where I : JsonBase
             where O : ResponseDtoBase, new()
        {
            // Turns a relative path into a full address by putting Constants.RemoteAddress in
            // front of it.
            var addr = Constants.RemoteAddress + addrPath;
            O ret = await Backend.PostAsync<I, O>(addr, inputJsonModel);
            return ret;
        }

        /// <summary>
        /// Status-only POST: the response body is not deserialized. If the client throws, the
        /// exception propagates after IsBusy is cleared.
        /// </summary>
        private static async Task<HttpStatusCode> PostAsync<I>(string addr, I inputJsonModel) where I : JsonBase
        {
            GenericRestAPIClient restApiClient = new GenericRestAPIClient();
            RestApiClientResult<NoContentResponseDto> restApiClientResult= null;
            try
            {
                IsBusy = true;
                restApiClientResult = await restApiClient.PostAsync<I>(addr, inputJsonModel);
            }
            finally { IsBusy = false; }
            return restApiClientResult.HttpStatusCode;
        }

        /// <summary>
        /// Typed POST: a missing response DTO is replaced by a new O, and the HTTP status is always
        /// copied into HttpError, so callers can check success without a null check.
        /// </summary>
        private static async Task<O> PostAsync<I, O>(string addr, I inputJsonModel) where I : JsonBase where O : ResponseDtoBase, new()
        {
            O ret = null;
            GenericRestAPIClient restApiClient = new GenericRestAPIClient();
            try
            {
                IsBusy = true;
                var rest_api_client_result = await restApiClient.PostAsync<I, O>(addr, inputJsonModel);
                ret = rest_api_client_result.ResponseDto;
                if (ret == null) ret = new O();
                ret.HttpError = rest_api_client_result.HttpStatusCode;
            }
            finally { IsBusy = false; }
            return ret;
        }

        /// <summary>
        /// Status-only PUT; unlike the other wrappers, it does not touch IsBusy.
        /// </summary>
        private static async Task<HttpStatusCode> PutAsync<TRequest>(string addr, TRequest inputJsonModel) where TRequest : JsonBase
        {
            GenericRestAPIClient restApiClient = new GenericRestAPIClient();
            RestApiClientResult<NoContentResponseDto> restApiClientResult = await restApiClient.PutAsync<TRequest>(addr, inputJsonModel); ;
            return restApiClientResult.HttpStatusCode;
        }
        /// <summary>
        /// Typed PUT with the same empty-response and HttpError handling as the typed POST.
        /// </summary>
        private static async Task<O> PutAsync<I, O>(string addr, I inputJsonModel) where I : JsonBase where O : ResponseDtoBase, new()
        {
            O ret = null;
            GenericRestAPIClient restApiClient = new GenericRestAPIClient();
            try
            {
                IsBusy = true;
                var rest_api_client_result = await restApiClient.PutAsync<I,O>(addr, inputJsonModel);
                ret = rest_api_client_result.ResponseDto;
                if (ret == null) ret = new O();
                ret.HttpError = rest_api_client_result.HttpStatusCode;
            }
            finally { IsBusy = false; }
            return ret;
        }

        /// <summary>
        /// Same path prefixing as PostWithPathAsync, for GET requests.
        /// </summary>
        private static async Task<O> GetWithPathAsync<O>(string addrPath) where O : ResponseDtoBase, new()
        {
            var addr = Constants.RemoteAddress + addrPath;
            O ret = await Backend.GetAsync<O>(addr);
            return ret;
        }

        /// <summary>
        /// GET that returns only the status code and ignores any body.
        /// </summary>
        private static async Task<HttpStatusCode> GetAsync(string addr)
        {
            RestApiClientResult<NoContentResponseDto> rest_api_client_result = null;
            try
            {
                IsBusy = true;
                GenericRestAPIClient restApiClient = new GenericRestAPIClient();
                rest_api_client_result = await restApiClient.GetAsync(addr);
            }
            finally { IsBusy = false; }
            return rest_api_client_result.HttpStatusCode;
        }

        /// <summary>
        /// Typed GET used by most fetch methods above. An empty or missing body gives a new O, so
        /// results are never null, and HttpError carries the status for the caller to check.
        /// </summary>
        private static async Task<O> GetAsync<O>(string addr) where O : ResponseDtoBase, new()
        {
            O ret = null;
            try
            {
                IsBusy = true;
                GenericRestAPIClient restApiClient = new GenericRestAPIClient();

                var rest_api_client_result = await restApiClient.GetAsync<O>(addr);
                ret = rest_api_client_result.ResponseDto;

                if (ret == null) ret = new O();
                ret.HttpError = rest_api_client_result.HttpStatusCode;
            }
            finally { IsBusy = false; }
            return ret;
        }

        /// <summary>
        /// None is -1 and the actions run from 1 to 8. No member has the value 0, so
        /// default(BackendAction) is 0 and does not equal None.
        /// </summary>
        public enum BackendAction
        {
            None = -1,
            PollRoutes = 1,
            GetRoute = 2,
            RouteAck = 3,
            RouteVisits = 4,
            RouteVisits_WhenArrivedToVisit = 5,
            RouteVisits_WhenDepartedFromVisit = 6,
            StartRoute = 7,
            FinishRoute = 8,
        }
    }


}
