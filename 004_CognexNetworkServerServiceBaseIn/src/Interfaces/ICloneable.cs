/*
 * Declares a generic copy contract whose Clone returns T directly, needing no cast.
 */
namespace Cognex.NetworkServer.ServiceBase.Internal.Interfaces
{
    public interface ICloneable<T>
    {
        T Clone();
    }
}
