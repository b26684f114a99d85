using Android;
using Android.App;

namespace VallaNix
{
    #region Enums
    /// <summary>
    /// States in the machine's status menu.
    /// </summary>
    public enum Mode
    {
        Break,
        Wait,
        Stop,
        StopTyomaa,
        /// <summary>
        /// The break under the name the route actions use.
        /// </summary>
        Pause = Break
    } // Masiinan tilanäyttö-valikon tilat

    /// <summary>
    /// Numbered from 1, so the default value 0 is not a valid state.
    /// </summary>
    public enum VisitState
    {
        None = 1, // Aloitusvalikko on aktiivinen
        NotArrived = 2, // Lokaatiota ei ole avattu tai ei ole liikuttu uuden osoitteen etäisyyden sisään
        Arrived = 3, // Uusi osoite on avattu ja olet käynyt riittävän lähellä
        Started = 4, // Tehtävät on aloitettu
        NotDeparted = 5, // Tehtävät on suoritettu loppuun ja tehtävät voi merkitä tehdyksi
        Departed = 6, // Tehtävät on suoritettu loppuun ja tehtävät on merkitty tehdyksi
        /// <summary>
        /// The route has not been started.
        /// </summary>
        RouteNotActive = 7
    } // Reittiä ei ole aloitettu

    public enum TaskType
    {
        Loading = 1,
        Unloading = 2
    }

    /// <summary>
    /// Syncing marks a record that is being sent, between NotSynced and Synced.
    /// </summary>
    public enum SyncStatus
    {
        Synced = 0,
        NotSynced = 1,
        Syncing = 2
    }

    public enum NetWorkState
    {
        NetworkOn,
        NetworkOff,
        /// <summary>
        /// The same state as NetworkOn, under the name the synchronization task compares with.
        /// </summary>
        CONNECTION_ON = NetworkOn
    }

    public enum UserMode
    {
        Driver,
        Loader,
        /// <summary>
        /// The driver under the name the data source cache uses.
        /// </summary>
        Customer = Driver
    }
    #endregion
}
