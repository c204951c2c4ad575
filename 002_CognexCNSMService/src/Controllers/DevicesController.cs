/*
 * Gives signed-in clients the device list, a single-device lookup by name and device updates, all
 * delegated to the device repo; an update answers with the refreshed list.
 */
using Cognex.CNSM.Service.Models;
using Cognex.CNSM.Service.Repos;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.ModelBinding;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Cognex.CNSM.Service.Controllers
{
    [Route("api/[controller]")]
    [ApiController]
    [Authorize]
    public class DevicesController : ControllerBase
    {
        private IDeviceRepo mDeviceRepo { get; set; }

        public DevicesController(IDeviceRepo deviceRepo)
        {
            mDeviceRepo = deviceRepo;
        }


        [HttpGet]
        public async Task<IEnumerable<Device>> GetUsers()
        {
            var devices = await mDeviceRepo.GetDevices();

            return devices;
        }

        [HttpPost]
        public async Task<IEnumerable<Device>> UpdateDevice([FromBody]Device device)
        {
            // The update is awaited before the list is read, so the reply reflects the change.
            await mDeviceRepo.UpdateDevice(device);

            var devices = await mDeviceRepo.GetDevices();

            return devices;
        }

        // The name comes in the query (?name=); a client that sends it as the body still may.
        [HttpGet("Device")]
        public async Task<Device> GetDevice([FromQuery]string name, [FromBody(EmptyBodyBehavior = EmptyBodyBehavior.Allow)]string body = null)
        {
            // The query value wins; the body is used only when the query name is null, and if both
            // are missing the repo receives null.
            var response = await mDeviceRepo.GetDevice(name ?? body);

            return response;
        }
    }
}
