using Cognex.CNSM.Service.Models;
using Cognex.CNSM.Service.Repos;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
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
            var abc = await mDeviceRepo.GetDevices();

            return abc;
        }

        [HttpPost]
        public async Task<IEnumerable<Device>> UpdateDevice([FromBody]Device device)
        {
            await mDeviceRepo.UpdateDevice(device);

            var devices = await mDeviceRepo.GetDevices();

            return devices;
        }

        [HttpGet("Device")]
        public async Task<Device> GetDevice([FromBody]string name)
        {
            var response = await mDeviceRepo.GetDevice(name);

            return response;
        }
    }
}
