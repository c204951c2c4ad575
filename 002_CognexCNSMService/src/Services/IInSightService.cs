/*
 * Declares a single asynchronous operation, JoinDeviceToCns, that takes no arguments and returns
 * no value.
 */
using System.Threading.Tasks;

namespace Cognex.CNSM.Service.Services
{
    public interface IInSightService
    {
        Task JoinDeviceToCns(); 
    }
}
