using Cognex.AuditMsg;
using Cognex.CNSM.Service.Models;
using Cognex.CNSM.Service.Models.Audit.Schema;
using Cognex.CNSM.Service.Repos;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using System.IO;

namespace Cognex.CNSM.Service.Services.Hosted
{
    /// <summary>
    /// Contains the hosted service to implement the AUD message protocol.  Parses the contents and saves to database.
    /// </summary>
    public class AuditService : IHostedService
    {
        /// <summary>
        /// Local instance of the database context.  This is generated at the constructor.
        /// </summary>
        private AuditContext _context { get; set; }

        /// <summary>
        /// Audit server object to be instantiated at Start()
        /// </summary>
        private AuditMsgServer _auditServer { get; set; }

        /// <summary>
        /// Configuration object to get audit configuration from config store.
        /// </summary>
        public AuditServiceConfig AuditSettings { get; set;}

        /// <summary>
        /// Service provider as instance; to generate context.
        /// </summary>
        private IServiceProvider _serviceProvider { get; set; }

        /// <summary>
        /// Constructor for hosted service.
        /// </summary>
        /// <param name="services">Object instance provided by the IoC.</param>
        /// <param name="configuration">Configuration instance provided by the IoC.</param>
        public AuditService(IServiceProvider services, IConfiguration configuration)
        {
            // Only the provider is kept here; the context is resolved in StartAsync so nothing
            // touches the database when auditing is disabled.
            _serviceProvider = services;
            AuditSettings = configuration.GetSection("AuditServiceConfig").Get<AuditServiceConfig>();
        }

        /// <summary>
        /// Triggered when the application host is ready to start the service.
        /// </summary>
        /// <param name="cancellationToken">Indicates that the start process has been aborted.</param>
        /// <returns></returns>
        public Task StartAsync(CancellationToken cancellationToken)
        {
            // check if audit service is enabled in configuration
            if (AuditSettings.Enabled)
            {
                // create context via DI
                _context = _serviceProvider.CreateScope().ServiceProvider.GetService<AuditContext>();

                // check if local database or should use CNS-provisioned database
                if (AuditSettings.UseLocal)
                {
                    // use the configured local connection for testing purposes
                    _context.Database.SetConnectionString(AuditSettings.LocalConnectionString);
                    // EnsureCreated builds the schema only when the database is absent and never
                    // migrates one that already exists.
                    _context.Database.EnsureCreated();
                }
                else
                {
                    // grab the database connection from CNS (should be same as main Cognex Security Manager)
                    _context.Database.SetConnectionString(AuditSettings.Database.ToDatabaseConnectionString());

                    // If the connection fails, nothing is created here; the listener still starts
                    // and each save fails later inside the message handler's catch.
                    if (_context.Database.CanConnect())
                    {
                        Console.WriteLine($"Audit logging service successfully connected to database.");
                        _context.Database.EnsureCreated();
                        Console.WriteLine($"Audit logging service database already present or was created.");
                    }
                }

                // A bad IP or port string, or a bind failure, is logged and swallowed so the host
                // keeps running without the audit listener.
                try
                {
                    // parse the allowed IP and port
                    _auditServer = new AuditMsgServer(IPAddress.Parse(AuditSettings.IP), int.Parse(AuditSettings.Port), false);
                    // Subscribe before Start so no message arriving right after the socket opens
                    // is missed.
                    _auditServer.MessageReceived += AuditMessageReceivedAsync;
                    _auditServer.Start();

                    if (_auditServer.IsRunning)
                    {
                        Console.WriteLine($"Audit logging service listening on {_auditServer.Address}:{_auditServer.Port}");
                    }
                }
                catch (Exception e)
                {
                    Console.WriteLine($"Audit logging service failed to start: {e.Message}");
                }
            }
            else
            {
                Console.WriteLine("Audit logging service is not enabled.");
            }

            // All work above is synchronous, so a completed task is returned whether or not the
            // listener started.
            return Task.CompletedTask;
        }

        /// <summary>
        /// Triggered when the AuditMsgServer object receives a message.
        /// </summary>
        /// <param name="sender">Object that sent it.</param>
        /// <param name="args">Arguments message for processing.</param>
        private void AuditMessageReceivedAsync(object sender, AuditMessageEventArgs args)
        {
            // deserialize the incoming message; this is invoked in an async context
            try
            {
                // The raw XML is echoed to the console before parsing, so even messages that fail
                // below are visible in output.
                Console.WriteLine($"{args.AuditMessageXml}");

                using (StringReader auditMessageXmlReader = new StringReader(args.AuditMessageXml))
                {
                    XDocument auditMsg = XDocument.Load(auditMessageXmlReader);

                    // kintones category/method don't have modern version attributes that we can use
                    List<XElement> auditMsgElements = auditMsg.Descendants().ToList();
                    // Descendants is in document order, so the first element is the root audit
                    // element and the second is its first child, the method element; fewer than
                    // two elements throws and lands in the catch.
                    XElement auditElement = auditMsgElements.First();
                    XElement methodElement = auditMsgElements[1];
                    
                    // Any missing required attribute gives a null reference on .Value and an
                    // unparseable date or time throws, so the whole message is dropped rather than
                    // saved in part.
                    AuditRecord auditRecord = new AuditRecord()
                    {
                        Version = auditElement.Attribute("version").Value,
                        System = auditElement.Attribute("system").Value,
                        SystemType = auditElement.Attribute("systemType").Value,
                        Connection = auditElement.Attribute("connection").Value,
                        Date = DateTime.Parse(auditElement.Attribute("date").Value),
                        Time = DateTime.Parse(auditElement.Attribute("time").Value),
                        MessageId = auditElement.Attribute("id").Value,
                        User = auditElement.Attribute("user").Value
                    };

                    // accommodate old kintone audit messages which lack the type attribute in the method element
                    if (methodElement.HasAttributes)
                    {
                        // If the method element has attributes but no "type", this throws and the
                        // message is dropped.
                        auditRecord.Type = methodElement.Attribute("type").Value;
                    }
                    else
                    {
                        // Older messages carry the type as a nested "method" element; if that is
                        // absent too, Type stays null.
                        auditRecord.Type = methodElement.Element("method")?.Value;
                    }

                    // construct AuditDetailRecord with the document details
                    auditRecord.AuditDetailRecords = new List<AuditDetailRecord>
                    {
                        new AuditDetailRecord
                        {
                            // The full normalized document is kept as a single detail row, so the
                            // original message stays available beyond the parsed fields.
                            Details = auditMsg.Document.ToString()
                        }
                    };

                    // The single context from StartAsync is shared by every message, so handler
                    // calls that overlap would use one DbContext concurrently.
                    _context.AuditRecords.Add(auditRecord);
                    _context.SaveChanges();
                }
            }
            catch(Exception e)
            {
                Console.WriteLine($"Audit message deserialization error: {e.Message}");
                // A record whose save failed leaves the shared context, else every later save would
                // send it again and fail with it.
                _context.ChangeTracker.Clear();
            }
        }

        /// <summary>
        /// Triggered when the application host is performing a graceful shutdown.
        /// </summary>
        /// <param name="cancellationToken">Indicates that the shutdown process should no longer be graceful.</param>
        public Task StopAsync(CancellationToken cancellationToken)
        {
            // The server is null when auditing is disabled or construction failed, so it is
            // checked before stopping.
            if (_auditServer != null && _auditServer.IsRunning)
            {
                _auditServer.Stop();
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// Query the status of the audit server; fetches current status.
        /// </summary>
        /// <returns>Audit service status model.</returns>
        public AuditServiceStatus GetStatus()
        {
            var status = new AuditServiceStatus();
            
            if (_auditServer != null)
            {
                status.IsRunning = _auditServer.IsRunning;
                // Address may be null, so this stays null instead of throwing.
                status.IP =  _auditServer.Address?.ToString();
                
                // port can't be null due to server validation constraints
                status.Port = _auditServer.Port.ToString();
            }
            else
            {
                // Empty strings, not nulls, are reported when no server exists, so callers always
                // get strings.
                status.IsRunning = false;
                status.IP = "";
                status.Port = "";
            }
            return status;
        }
    }
}
