/*
 * Declares synchronous checks and actions on named local database instances. Each reports its
 * outcome as a bool, except Initialize, which returns nothing.
 */
namespace Cognex.CNSM.Service.Services
{
    public interface ILocalDbService
    {
        bool IsAvailable(); 

        bool IsRunning(string name);

        bool Start(string name);

        bool CreateInstance(string name);

        bool InstanceExists(string name);

        void Initialize(string name);
    }
}
