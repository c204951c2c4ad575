/*
 * Starts the service. It builds a web host whose Kestrel server listens over HTTPS on port 52447,
 * using a PEM certificate pair from the common application data folder. It then sets up Serilog
 * console and rolling file logging and prepares the LocalDB instance named Cognex. Finally it runs
 * the host until shutdown, optionally as a Windows service. One AuditService instance is both
 * injectable as a singleton and run as a hosted background service.
 */
using Cognex.CNSM.Service.Services;
using Cognex.CNSM.Service.Services.Hosted;
using Cognex.CNSM.Service.Services.LocalDb;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Server.Kestrel.Https;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Serilog;
using System;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.Threading;

namespace Cognex.CNSM.Service
{
    public class Program
    {
        public static void Main(string[] args)
        {
            var webHost = CreateHostBuilder(args).Build();

            var env = webHost.Services.CreateScope().ServiceProvider
                .GetRequiredService<IWebHostEnvironment>();

            // The file sink rolls daily, keeps at most 30 files and caps each at 1073741824 bytes
            // (1 GiB). The files go in a logs folder under the content root.
            Log.Logger = new LoggerConfiguration()
    .MinimumLevel.Information()
    .WriteTo.Console(outputTemplate: "[{Timestamp:HH:mm:ss} {Level:u3}] {Message:lj}{NewLine}{Exception}")
    .WriteTo.File(Path.Combine(env.ContentRootPath, "logs", "cnsm_.txt"), outputTemplate: "{Timestamp:yyyy-MM-dd HH:mm:ss.fff zzz} [{Level:u3}] {Message:lj}{NewLine}{Exception}", fileSizeLimitBytes: 1073741824, retainedFileCountLimit: 30, rollingInterval: RollingInterval.Day)
    .CreateLogger();

            var configuration = webHost.Services.CreateScope().ServiceProvider
                .GetRequiredService<IConfiguration>();

            var loggerFactory = webHost.Services.CreateScope().ServiceProvider.GetService<Microsoft.Extensions.Logging.ILoggerFactory>();

            // Build has already run Startup.ConfigureServices, which picked the audit database
            // from AuditServiceConfig before this call. Because the call comes before Run, LocalDB
            // is prepared before any request is served.
            var localDbSvc = new localDbService2019(loggerFactory,configuration);
            localDbSvc.Initialize("Cognex");

            webHost.Run();
        }

        private static X509Certificate2 LoadCognexCert()
        {
            var sslFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Cognex", "Cognex Network Server", "ssl");
            // Polls once a second, up to 120 times, for the server certificate to appear. After
            // that it goes on to the load whether or not the file exists.
            for (int i = 0; i < 120; i++)
            {
                var exists = File.Exists(Path.Combine(sslFolder, "servercert.pem"));
                if (exists)
                    break;

                Thread.Sleep(1000);
            }

            var cert = X509Certificate2.CreateFromPemFile(Path.Combine(sslFolder, "servercert.pem"), Path.Combine(sslFolder, "serverkey.pem"));
            // Round-trips through a PFX export, so the returned certificate gets its key from a
            // PKCS#12 import rather than the PEM-loaded key object.
            return new X509Certificate2(cert.Export(X509ContentType.Pfx));
        }

        public static IHostBuilder CreateHostBuilder(string[] args)
        {
            return Host.CreateDefaultBuilder(args)
            .ConfigureWebHostDefaults(webBuilder =>
            {
                webBuilder.UseStartup<Startup>();
                webBuilder.ConfigureKestrel(serverOptions =>
                {
                    serverOptions.ListenAnyIP(52447, listenOptions =>
                    {
                        // LoadCognexCert runs when this HTTPS endpoint is configured, so startup
                        // can wait up to about two minutes for the certificate.
                        listenOptions.UseHttps(httpsOptions => { httpsOptions.ServerCertificate = LoadCognexCert(); });
                    });
                });
            })
            .ConfigureServices((services) =>
            {
                services.AddSingleton<AuditService>();
                // Resolving the registered singleton makes the hosted service the same object that
                // other services receive.
                services.AddHostedService(p => p.GetRequiredService<AuditService>());
            })
                .UseSerilog()
            .UseWindowsService();
        }
    }
}
