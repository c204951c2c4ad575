/*
 * Configures the web application. ConfigureServices runs first: it picks the audit database
 * connection from AuditServiceConfig and registers the CNS repositories and auth service per
 * request. It also sets up MVC with Newtonsoft JSON, an open CORS policy, Angular SPA files,
 * Swagger generation and JWT bearer authentication. Configure then orders the middleware. CORS and
 * error handling come first, then HTTPS, static files, routing, authentication and authorization.
 * Controller endpoints follow, and the SPA is the fallback for anything unmatched.
 */
using Cognex.CNSM.Service.Models;
using Cognex.CNSM.Service.Repos;
using Cognex.CNSM.Service.Repos.CNS;
using Cognex.CNSM.Service.Services;
using Cognex.CNSM.Service.Services.CNS;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.SpaServices.AngularCli;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Newtonsoft.Json;
using NSwag;
using NSwag.Generation.AspNetCore;
using System.Text;

namespace Cognex.CNSM.Service
{
    public class Startup
    {
        public Startup(IConfiguration configuration)
        {
            Configuration = configuration;
        }

        public IConfiguration Configuration { get; }

        // This method gets called by the runtime. Use this method to add services to the container.
        public void ConfigureServices(IServiceCollection services)
        {

            // The section must exist, because Get returns null when it is absent and UseLocal
            // would then throw.
            var auditServerConfig = Configuration.GetSection("AuditServiceConfig").Get<AuditServiceConfig>();

            // UseLocal picks LocalConnectionString; otherwise the string is built from the
            // Database settings. The chosen config object is captured here at startup.
            if (auditServerConfig.UseLocal)
                services.AddDbContext<AuditContext>(options => options.UseSqlServer(auditServerConfig.LocalConnectionString), ServiceLifetime.Scoped);
            else
                services.AddDbContext<AuditContext>(options => options.UseSqlServer(auditServerConfig.Database.ToDatabaseConnectionString()), ServiceLifetime.Scoped);

            // Registers the collection itself as a singleton, so services can take
            // IServiceCollection as a dependency.
            services.AddSingleton<IServiceCollection>(services);
            services.AddHttpContextAccessor();
            // Each typed client is created through the HTTP client factory with its own configured
            // HttpClient.
            services.AddHttpClient<CnsHttpService>();
            services.AddHttpClient<CertHttpService>(); 
            services.AddScoped<IAuthService, CnsAuthService>();
            services.AddScoped<IUserRepo, CnsUserRepo>();
            services.AddScoped<IDeviceRepo, CnsDeviceRepo>();
            services.AddScoped<IUserLevelRepo, CnsUserLevelRepo>();
            services.AddScoped<IBackupRepo, CnsBackupRepo>();
            services.AddScoped<IProductRepo, CnsProductRepo>();
            services.AddScoped<IServiceConfigurationRepo, CnsServiceConfigurationRepo>();
            services.AddScoped<IAdUserRepo, CnsAdUserRepo>();
            services.AddScoped<ICertInstallerRepo, CnsCertInstallerRepo>();
            services.AddScoped<ILocalDbService, Services.LocalDb.localDbService2019>();

            services.AddControllersWithViews()
            .AddNewtonsoftJson(options => // Newtonsoftjson is added to avoid the circular reference issue during the serialization
            {
                // Objects already on the current serialization path are skipped rather than
                // causing an exception.
                options.SerializerSettings.ReferenceLoopHandling = ReferenceLoopHandling.Ignore;
            });

            services.AddCors(options =>
            {
                // The policy accepts any origin, method and header; it is applied first in
                // Configure.
                options.AddPolicy("CorsPolicy",
                builder => builder.AllowAnyOrigin().AllowAnyMethod().AllowAnyHeader());
            });

            // In production, the Angular files will be served from this directory
            services.AddSpaStaticFiles(configuration =>
            {
                configuration.RootPath = "ClientApp/dist/CNS/";
            });

            // Register the Swagger services
            services.AddSwaggerDocument(config =>
            {
                config.PostProcess = document =>
                {
                    document.Info.Title = "Cognex Network Service API";
                    document.Info.Description = "Auto-generated documentation for CNS API";
                    document.Info.Version = "v1";
                };
            });

            // Bearer is the default scheme. A token must carry the configured issuer and audience
            // and be signed with the symmetric key from tokenOptions:key, encoded as UTF-8. If
            // that key is missing, encoding it throws when the options are built.
            services.AddAuthentication("Bearer")
                .AddJwtBearer(options =>
                {
                    options.TokenValidationParameters = new Microsoft.IdentityModel.Tokens.TokenValidationParameters
                    {
                        ValidateIssuer = true,
                        ValidIssuer = Configuration.GetSection("tokenOptions")["issuer"],
                        ValidateAudience = true,
                        ValidAudience = Configuration.GetSection("tokenOptions")["audience"],
                        ValidateIssuerSigningKey = true,
                        IssuerSigningKey = new Microsoft.IdentityModel.Tokens.SymmetricSecurityKey(Encoding.UTF8.GetBytes(Configuration.GetSection("tokenOptions")["key"]))
                    };
                });
        }
        // This method gets called by the runtime. Use this method to configure the HTTP request pipeline.
        public void Configure(IApplicationBuilder app, IWebHostEnvironment env)
        {
            app.UseCors("CorsPolicy");

            // In development, NSwag serves the generated OpenAPI document and its Swagger UI.
            if (env.IsDevelopment())
            {
                app.UseDeveloperExceptionPage();
                app.UseOpenApi(); // serve documents
                app.UseSwaggerUi(); //serve Swgger UI
            }
            else
            {
                // Unhandled exceptions re-execute the request against the /Error path.
                app.UseExceptionHandler("/Error");
                // The default HSTS value is 30 days. https://aka.ms/aspnetcore-hsts.
                app.UseHsts();
            }

            app.UseHttpsRedirection();
            app.UseStaticFiles();
            // Built SPA files are served only outside development, where the Angular CLI server
            // supplies them instead.
            if (!env.IsDevelopment())
            {
                app.UseSpaStaticFiles();
            }

            // Authentication sits between routing and authorization, so the selected endpoint's
            // metadata and the signed-in user are both known when access is checked.
            app.UseRouting();

            app.UseAuthentication();
            app.UseAuthorization();

            app.UseEndpoints(endpoints =>
            {
                // The controller segment is required, action defaults to Index and id is optional.
                // For example, /devices maps to the Index action of DevicesController.
                endpoints.MapControllerRoute(
                    name: "default",
                    pattern: "{controller}/{action=Index}/{id?}");
            });


            // Placed last, so it only handles requests no endpoint matched. It serves the SPA
            // index page, or in development proxies to the Angular server started by the npm start
            // script in ClientApp.
            app.UseSpa(spa =>
            {
                spa.Options.SourcePath = "ClientApp";

                if (env.IsDevelopment())
                {
                    spa.UseAngularCliServer(npmScript: "start");
                }
            });
        }
    }
}
