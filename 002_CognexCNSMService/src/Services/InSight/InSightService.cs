/*
 * Implements IInSightService; JoinDeviceToCns throws NotSupportedException on each call instead of
 * returning a task.
 */
using System;
using System.Threading.Tasks;

namespace Cognex.CNSM.Service.Services.InSight
{
    public class InSightService : IInSightService
    {
        public Task JoinDeviceToCns()
        {
            throw new NotSupportedException();
        }
    }
}
