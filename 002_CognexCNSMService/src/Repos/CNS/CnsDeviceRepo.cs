/*
 * Reads devices and posts device updates through the Devices routes of the CNS HTTP service.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Cognex.CNSM.Service.Models;
using Cognex.CNSM.Service.Services.CNS;

namespace Cognex.CNSM.Service.Repos.CNS
{
    public class CnsDeviceRepo : IDeviceRepo
    {
        CnsHttpService mCnsService;
        public CnsDeviceRepo(CnsHttpService cnsHttpService)
        {
            this.mCnsService = cnsHttpService;
        }

        /// <summary>
        /// Posts one device to the "/update" operation of the Devices service.
        /// </summary>
        public async Task UpdateDevice(Device device)
        {
            await mCnsService.PostAsync($"ControlService/Devices/update", device);
        }

        public async Task<Device> GetDevice(string name)
        {
            // Looks up one device by name in the query string; the name is inserted as given,
            // without escaping.
            var device = await mCnsService.GetAsync<Device>($"ControlService/Devices?name={name}");
            return device;
        }

        public async Task<IEnumerable<Device>> GetDevices()
        {
            // The list uses the route with a trailing slash, while a single device uses the name
            // query.
            var devices = await mCnsService.GetAsync<List<Device>>($"ControlService/Devices/");
            return devices;
        }
    }
}
