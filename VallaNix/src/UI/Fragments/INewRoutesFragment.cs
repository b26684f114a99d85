namespace VallaNix.UI.Fragments
{
    /// <summary>
    /// Marks the route list fragment of the new (not yet started) routes; MainActivity's drawer
    /// resolves it from the container.
    /// </summary>
    interface INewRoutesFragment
    {
    }
}
