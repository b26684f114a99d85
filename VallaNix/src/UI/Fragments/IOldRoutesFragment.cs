namespace VallaNix.UI.Fragments
{
    /// <summary>
    /// Marks the route list fragment of the finished routes; MainActivity's drawer
    /// resolves it from the container.
    /// </summary>
    interface IOldRoutesFragment
    {
    }
}
