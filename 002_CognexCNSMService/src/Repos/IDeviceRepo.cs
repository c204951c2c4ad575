/*
 * Declares reading all devices, reading one by name, and saving a given device.
 */
using Cognex.CNSM.Service.Models;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Cognex.CNSM.Service.Repos
{
    public interface IDeviceRepo
    {
        Task<IEnumerable<Device>> GetDevices();
        Task<Device> GetDevice(string name);
        Task UpdateDevice(Device device);
    }
}
