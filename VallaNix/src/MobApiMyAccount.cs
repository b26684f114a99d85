namespace VallaNix
{
    /// <summary>
    /// The backend's base address under the name the session, place and visit endpoints use.
    /// </summary>
    public static class MobApiMyAccount
    {
        public static string Uri => Constants.RemoteAddress;
    }
}
