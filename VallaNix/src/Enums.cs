/*
 * Defines state enums with explicit values from zero, plus an Error enum of failure reasons.
 * Error's members are numbered implicitly in declaration order, so NoReason is 0 and NoErrors is
 * 1, and inserting a member shifts every later value.
 */
namespace VallaNix
{
    public enum EventState
    {
        NonActive = 0,
        Started = 1,
        Ready = 2
    }

    public enum DrivingRotationState
    {
        NotOnList = 0,
        Joining = 1,
        OnList = 2,
        Leaving = 3
    }

    public enum Error : int
    {
        NoReason,
        NoErrors,
        ErrorPollFailed,
        ErrorPollAckFailed,
        ErrorGetRoutesFailed,
        ErrorGetRoutesAckFailed,
        ErrorRouteStatusFailed,
        ErrorRouteVisitFailed,
        ErrorNoNetwork,
        ErrorNoRoutesReceived,
        ErrorNoRoutesAvailable,
        ErrorNoBearerTokenReceived,
        /// <summary>
        /// The value of Error404 is its position, 12, not the HTTP code.
        /// </summary>
        Error404,
        Error401,
        Error500,
        ErrorRequestExcept,
        ErrorCredentialsFailed,
        ErrorCredentialsMissing,
        ErrorNoVisitsFound,
        ErrorVehicleInfoMissing,
        ErrorNoDomain,
        ErrorFileNotFound,
        ErrorRegisterationFailed,
        ErrorGeneric,
        ErrorFailedToStartRoute,
        ErrorFailedToStartRouteNoNetwork,
        ErrorActionFailed,
        ErrorBackendActionFailed,
        ErrorBackendActionFailedDueToConnectionProblem
    };
}
