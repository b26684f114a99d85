/*
 * Callback for listeners that are told when routes have changed.
 */
namespace VallaNix
{
    public interface ISubscriber
    {
        void RoutesChanged();
    }
}
