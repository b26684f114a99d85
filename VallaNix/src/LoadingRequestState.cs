namespace VallaNix
{
    /// <summary>
    /// States of a loading request; RealmLoadingRequest.State holds their names.
    /// </summary>
    public enum LoadingRequestState
    {
        FINISHED,
        CANCELED
    }
}
