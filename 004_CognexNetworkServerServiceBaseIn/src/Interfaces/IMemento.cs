/*
 * Declares reading an object's state as a T and restoring it from one.
 */
namespace Cognex.NetworkServer.ServiceBase.Internal.Interfaces
{
    public interface IMemento<T>
    {
        T GetState();
        void RestoreState(T state);
    }
}
