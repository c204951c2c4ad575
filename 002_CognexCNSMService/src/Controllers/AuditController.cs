/*
 * Serves stored audit records to signed-in clients. The constructor points each request's
 * AuditContext at the local or remote database chosen by the shared AuditService settings.
 * GetAuditMsgs then reads all records with their detail rows, newest first.
 */
using Cognex.CNSM.Service.Models.Audit;
using Cognex.CNSM.Service.Models.Audit.Schema;
using Cognex.CNSM.Service.Repos;
using Cognex.CNSM.Service.Services.Hosted;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Cognex.CNSM.Service.Controllers
{
    [Route("api/[controller]")]
    [ApiController]
    [Authorize]
    public class AuditController : ControllerBase
    {
        private readonly AuditContext _auditContext;


        public AuditController(
            IServiceProvider services,
            IConfiguration configuration,
            AuditContext auditContext,
            AuditService auditService)
        {
            _auditContext = auditContext;

            // The connection string has to be set before any query runs; UseLocal picks the local
            // string, otherwise one is built from the remote database settings.
            if (auditService.AuditSettings.UseLocal)
            {
                _auditContext.Database.SetConnectionString(auditService.AuditSettings.LocalConnectionString);
            }
            else
            {
                _auditContext.Database.SetConnectionString(auditService.AuditSettings.Database.ToDatabaseConnectionString());
            }
        }


        [HttpGet]
        public IEnumerable<AuditRecord> GetAuditMsgs()
        {
            List<AuditRecord> response = new List<AuditRecord>();

            // An unreachable database gives an empty list rather than an error.
            if (_auditContext != null && _auditContext.Database.CanConnect())
            {
                try
                {
                    // Date and time are stored separately, so records sort by date first and then
                    // time of day; on the same date, a 14:05 record comes before a 09:30 one.
                    response = _auditContext.AuditRecords
                       .Include(ar => ar.AuditDetailRecords)
                           .OrderByDescending(am => am.Date)
                           .ThenByDescending(am => am.Time.TimeOfDay)
                       .ToList();
                }
                catch
                {
                }
            }

            return response;
        }
    }
}
