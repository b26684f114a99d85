namespace VallaNix.UI.Fragments
{
    /// <summary>
    /// Marks the route list fragment of the active (started, unfinished) routes; MainActivity's drawer
    /// resolves it from the container.
    /// </summary>
    interface IActiveRoutesFragment
    {
    }
}
