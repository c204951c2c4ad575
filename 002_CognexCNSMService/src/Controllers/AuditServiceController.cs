/*
 * Lets signed-in clients read and change where and whether audit messages are collected.
 * GetAuditServerConfig reconciles the shared AuditService settings with whether the local database
 * is present, then returns them. UpdateAuditServerSettings replaces those settings, saves them to
 * appsettings, repoints the AuditContext and stops or restarts the audit service to match.
 * TestDatabaseString probes a candidate configuration without saving it. Because the settings live
 * on the shared service, a change made by one request is seen by later ones.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Configuration;
using System;
using System.Configuration;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Cognex.CNSM.Service.Models;
using Cognex.CNSM.Service.Repos;
using Cognex.CNSM.Service.Services;
using Cognex.CNSM.Service.Services.Hosted;
using Microsoft.AspNetCore.Authorization;
using Microsoft.EntityFrameworkCore;

namespace Cognex.CNSM.Service.Controllers
{
    [ApiController]
    [Authorize]
    [Route("api/[controller]")]
    public class AuditServiceController : ControllerBase
    {
        private readonly IServiceConfigurationRepo _serviceRepo;
        private AuditServiceConfig _config;
        private AuditService _auditService;
        private AuditContext _auditContext;
        private ILocalDbService _localDb;

        public AuditServiceController(
            IConfiguration configuration,
            AuditService auditService,
            AuditContext auditContext,
            IServiceConfigurationRepo serviceConfigurationRepo,
            ILocalDbService localDbService
        )
        {
            // Get Audit engine config from connected appsettings
            _config = configuration.GetSection("AuditServiceConfig").Get<AuditServiceConfig>();
            _auditService = auditService;
            _auditContext = auditContext;
            _serviceRepo = serviceConfigurationRepo;
            _localDb = localDbService;
        }

        [HttpGet("status")]
        public async Task<AuditServiceStatus> GetAuditServiceStatus()
        {
            // Returns synchronously despite the async signature.
            return _auditService.GetStatus();
        }


        [HttpGet]
        public async Task<AuditServiceConfig> GetAuditServerConfig()
        {
            var auditSettings = _auditService.AuditSettings;
            bool avail = _localDb.IsAvailable();
            
            // Local storage cannot stay selected while the local database is unavailable.
            if (!avail && auditSettings.UseLocal) {
                auditSettings.UseLocal = false;
            }
            // True whenever the recorded LocalAvailable differs from current availability:
            // recorded false but now available sets it true and initializes the local database;
            // recorded true but now gone sets it false with no initialization.
            if (
                (!auditSettings.LocalAvailable & avail) ||
                (auditSettings.LocalAvailable && !avail)
            ) {
                auditSettings.LocalAvailable = avail;
                if (avail) {
                    _localDb.Initialize("Cognex");
                }
            }

            // With no IP stored, the service host name and a fixed port are filled in.
            if (string.IsNullOrEmpty(auditSettings.IP))
            {
                // Default to the service host
                var serviceStatus = await _serviceRepo.GetServiceStatus();
                auditSettings.IP = serviceStatus.HostName;
                auditSettings.Port = "5753";
            }

            return _auditService.AuditSettings;
        }

        [HttpPut]
        public async Task UpdateAuditServerSettings([FromBody] AuditServiceConfig auditServer)
        {
            // Settings change in memory first, are then written to appsettings, and then the
            // configuration section is refreshed.
            _auditService.AuditSettings= auditServer;

            Repos.AppsettingsRepo.AddOrUpdateAppSetting("AuditServiceConfig", auditServer);
            System.Configuration.ConfigurationManager.RefreshSection("AuditServiceConfig");


            // The context is repointed before EnsureCreated, so any creation happens on the newly
            // chosen database.
            if (_auditService.AuditSettings.UseLocal)
            {
                _auditContext.Database.SetConnectionString(auditServer.LocalConnectionString);
            }
            else
            {
                _auditContext.Database.SetConnectionString(auditServer.Database.ToDatabaseConnectionString());
            }

            // EnsureCreated creates the database and its schema only when the database does not
            // exist yet.
            _auditContext.Database.EnsureCreated();

            // A default token can never be cancelled.
            CancellationToken token = new CancellationToken();
            // Three outcomes: reachable and enabled restarts the service, stopping it first if it
            // is running so the new settings apply; reachable but disabled stops it; unreachable
            // stops it.
            if (_auditContext.Database.CanConnect())
            {
                if (_auditService.AuditSettings.Enabled)
                {
                    if (_auditService.GetStatus().IsRunning)
                    {
                        await _auditService.StopAsync(token);
                    }
                    await _auditService.StartAsync(token);
                }
                else
                {
                    {
                        if (_auditService.GetStatus().IsRunning)
                        {
                            await _auditService.StopAsync(token);
                        }
                    }
                }
            }
            else 
            {
                if (_auditService.GetStatus().IsRunning)
                {
                    await _auditService.StopAsync(token);
                }
            }
        }

        [HttpPost]
        public async Task<bool> TestDatabaseString([FromBody] AuditServiceConfig auditServer)
        {
            // Options are built for the local string first and replaced with one from
            // ToServerConnectionString when UseLocal is false.
            var options = new DbContextOptionsBuilder<AuditContext>()
                .UseSqlServer(auditServer.LocalConnectionString)
                .Options;
            if (!auditServer.UseLocal) {
                options = new DbContextOptionsBuilder<AuditContext>()
                    .UseSqlServer(auditServer.Database.ToServerConnectionString())
                    .Options;
            }
       
            // The probe context is disposed afterwards, and nothing here is saved to settings.
            using (var context = new AuditContext(options))
            {
                // Only a local target is created before probing; a remote one is just tested for a
                // connection.
                if (auditServer.UseLocal) {
                     context.Database.EnsureCreated();
                }
                bool canConnect = await context.Database.CanConnectAsync();

                return canConnect;
            }
        }
    }
}
