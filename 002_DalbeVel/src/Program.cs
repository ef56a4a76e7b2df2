using Hangfire;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.HttpOverrides;
using Microsoft.AspNetCore.OutputCaching;
using Microsoft.AspNetCore.StaticFiles;
using Microsoft.Extensions.Options;
using Microsoft.OpenApi.Models;
using Serilog;
using Serilog.Context;
using Serilog.Events;
using Serilog.Templates.Themes;
using DalbeVel.Classes;
using DalbeVel.Filters;
using DalbeVel.Handlers;
using DalbeVel.Services;
using System.Net;
using System.Net.WebSockets;
using System.Reflection;
using System.Text.Json.Serialization;

internal class Program
{
    #region Main
    /// <summary>
    /// Entry point for the application program.
    /// </summary>
    private static async Task Main(string[] args)
    {
        // This can be null, in which case the App property is enriched with a null value.
        var appName = Assembly.GetExecutingAssembly()?.GetName()?.Name;
        var cacheDuration = 30;
        var seqEnabled = false;
        var seqUrl = "http://seq.example:5341/";
        var seqKey = "YOUR_SEQ_API_KEY";

        // Logger setup
        var logBatch = false;
        var rootDataPath = @"\\sqlserver.example\sc_h\";
        var daysHistory = 180;

        // ASP NET
        var builder = WebApplication.CreateBuilder(args);
        // Sources added later override earlier ones. The environment file overrides
        // appsettings.json, and user secrets added next override both. reloadOnChange lets values
        // read per request, such as MaintenanceMode, change without a restart. Environment
        // variables and command-line arguments come last again, so they still override every file.
        builder.Configuration.AddJsonFile($"appsettings.{builder.Environment.EnvironmentName}.json", optional: true, reloadOnChange: true);
        builder.Configuration.AddUserSecrets<Program>();
        builder.Configuration.AddEnvironmentVariables();
        builder.Configuration.AddCommandLine(args);

        // Service Controls
        var inDocker = builder.Configuration.GetValue<bool>("InDocker");
        var httpPort = builder.Configuration.GetValue<int>("HttpPort");
        var healthChecksUiInterval = builder.Configuration.GetValue<int>("HealthChecksUI:EvaluationTimeOnSeconds");

        //WebService UI
        var scheme = builder.Configuration["Scheme"];
        var basePath = builder.Configuration["Server:BasePath"];
        var docName = builder.Configuration["SwaggerUI:Name"];
        var uiPath = "/ui";

        // Management for Websockets
        var webSocketHandler = new WebSocketHandler();

        // Hangfire
        var isHangfireEnabled = false;      // Debido que no existe base de datos

        // Cache - Response Caching Middleware 
        builder.Services.AddOutputCache(options =>
        {
            // The base policy caches every response that qualifies under the framework defaults,
            // which covers GET and HEAD requests answered with 200 and no authentication or
            // cookies. Each entry lives cacheDuration seconds, here 30.
            options.AddBasePolicy(build => build.Cache());
            options.DefaultExpirationTimeSpan = TimeSpan.FromSeconds(cacheDuration);

            // Cache with Authentication Policy
            // Usage in controller => [OutputCache(PolicyName = "OutputCacheWithAuthPolicy")]
            // https://learn.microsoft.com/en-us/aspnet/core/performance/caching/output?view=aspnetcore-8.0
            options.AddPolicy("OutputCacheWithAuthPolicy", OutputCacheWithAuthPolicy.Instance);

            // Endpoints whose data must always be fresh can opt out of the base policy with this
            // name.
            options.AddPolicy("NoCache", opt => opt.NoCache());
        });

        // Logging
        Log.Logger = new LoggerConfiguration().ReadFrom.Configuration(builder.Configuration).CreateBootstrapLogger();

        var writer = Console.Error;
        // Serilog reports its own sink failures, such as an unreachable log server or a locked log
        // file, through SelfLog. Flushing after every message keeps those reports visible even if
        // the process exits right after.
        Serilog.Debugging.SelfLog.Enable(msg =>
        {
            writer.WriteLine(msg);
            writer.Flush();
        });

        // Each WriteTo.Logger builds an independent sub-logger with its own filters. An event
        // dropped by one sink's filters can still reach the others.
        Log.Logger = new LoggerConfiguration()
            // Seq log server
            .WriteTo.Logger(l =>
            {
                // With the log server turned off, this sub-logger gets no sink and its events are
                // discarded. The URL and key below are then never used.
                if (!seqEnabled) { return; }

                l.WriteTo.Seq(seqUrl, apiKey: seqKey);
                // Health probes made from inside the host arrive with this exact URI and would
                // otherwise flood the log server at every evaluation interval.
                l.Filter.ByExcluding("RequestUri = 'http://localhost:5000/health'");
                l.Filter.ByExcluding("RequestPath like '/_frame%'");
                l.Filter.ByExcluding("RequestPath like '/_vs%'");
                l.Filter.ByExcluding("RequestPath like '/docs%'");
                // Only successful health calls are dropped. A status of 400 or higher still gets
                // through, so failing checks stay visible.
                l.Filter.ByExcluding("RequestPath like '/health%' and StatusCode < 400");
                l.Filter.ByExcluding("RequestPath like '/ui%'");
                l.Filter.ByExcluding("RequestPath like '/dashboard%'");
                l.Filter.ByExcluding("RequestPath like '/hangfire%'");
                l.Filter.ByExcluding("RequestPath like '/swagger%'");
                l.Filter.ByExcluding("RequestPath like '/favicon%'");
                l.Filter.ByExcluding("RequestPath like '/index%'");
                // A LIKE pattern with no wildcard matches only the root path, which is where the
                // API documentation UI is served.
                l.Filter.ByExcluding("RequestPath like '/'");
                // Batch requests stay out of every sink unless logBatch is set. The same condition
                // is repeated in each sub-logger because their filters are independent.
                if (!logBatch) { l.Filter.ByExcluding("RequestPath like '%batch%'"); }
            })
            // Console log
            .WriteTo.Logger(l =>
            {
                // SerilogTracing's formatter also renders span events, so traced operations show
                // their timing on the console.
                l.WriteTo.Console(SerilogTracing.Expressions.Formatters.CreateConsoleTextFormatter(TemplateTheme.Code));
                l.Enrich.WithProperty("App", appName);
                l.Filter.ByExcluding("RequestUri = 'http://localhost:5000/health'");
                // '%' matches any value, so every event carrying a RequestPath property is kept
                // off the console. That includes all request-completion events. Startup,
                // application and error messages without that property still appear.
                l.Filter.ByExcluding("RequestPath like '%'");
                if (!logBatch) { l.Filter.ByExcluding("RequestPath like '%batch%'"); }
            })
            // Error file log that supports async logging
            .WriteTo.Logger(l =>
            {
                // This file only takes Warning and above. It starts a new file each day and again
                // whenever a file reaches 10,000,000 bytes. Files are deleted once there are more
                // than 28 or once they are older than daysHistory days (180), whichever limit is
                // hit first. shared: true lets several processes append to the same file. The
                // async wrapper holds up to 500 events in memory so request threads never wait on
                // the network share.
                l.WriteTo.Async(c => c.File(
                    path: rootDataPath + "Logs\\webapi_error_.log", restrictedToMinimumLevel: LogEventLevel.Warning,
                    outputTemplate: "{Timestamp:yyyy-MM-dd HH:mm:ss.fff zzz} [{Level:u3}] {Message:lj}{NewLine}{Exception}",
                    rollOnFileSizeLimit: true, shared: true, rollingInterval: RollingInterval.Day,
                    retainedFileCountLimit: 28, fileSizeLimitBytes: 10000000, retainedFileTimeLimit: new TimeSpan(daysHistory, 0, 0, 0)), bufferSize: 500);
                l.Filter.ByExcluding("RequestUri = 'http://localhost:5000/health'");
                l.Filter.ByExcluding("RequestPath like '/swagger%'");
                l.Filter.ByExcluding("RequestPath like '/favicon%'");
                l.Filter.ByExcluding("RequestPath like '/index%'");
                l.Filter.ByExcluding("RequestPath like '/'");
                if (!logBatch) { l.Filter.ByExcluding("RequestPath like '%batch%'"); }
            })
            // Detailed file log that supports async logging
            .WriteTo.Logger(l =>
            {
                // This file has no level restriction and keeps everything the filters below let
                // through, so it grows much faster than the error file. The same size, count and
                // age limits apply.
                l.WriteTo.Async(c => c.File(
                    path: rootDataPath + "Logs\\webapi_.log",
                    outputTemplate: "{Timestamp:yyyy-MM-dd HH:mm:ss.fff zzz} [{Level:u3}] {Message:lj}{NewLine}{Exception}",
                    rollOnFileSizeLimit: true, shared: true, rollingInterval: RollingInterval.Day,
                    retainedFileCountLimit: 28, fileSizeLimitBytes: 10000000, retainedFileTimeLimit: new TimeSpan(daysHistory, 0, 0, 0)), bufferSize: 500);
                l.Filter.ByExcluding("RequestUri = 'http://localhost:5000/health'");
                l.Filter.ByExcluding("RequestPath like '/health%' and StatusCode < 400");
                l.Filter.ByExcluding("RequestPath like '/ui%'");
                l.Filter.ByExcluding("RequestPath like '/dashboard%'");
                l.Filter.ByExcluding("RequestPath like '/hangfire%'");
                l.Filter.ByExcluding("RequestPath like '/swagger%'");
                l.Filter.ByExcluding("RequestPath like '/favicon%'");
                l.Filter.ByExcluding("RequestPath like '/index%'");
                l.Filter.ByExcluding("RequestPath like '/'");
                if (!logBatch) { l.Filter.ByExcluding("RequestPath like '%batch%'"); }
            })
            .CreateLogger();

        builder.Services.AddOptions().AddLogging();
        builder.Host.UseSerilog();

        // Health checks UI
        var healthUrl = "/health";
        builder.Services.AddHealthChecks();
        builder.Services.AddHealthChecksUI(options =>
        {
            // The UI polls this relative address every healthChecksUiInterval seconds. A value of
            // 0 comes from a missing setting.
            options.AddHealthCheckEndpoint("Healthcheck API", healthUrl);
            options.SetEvaluationTimeInSeconds(healthChecksUiInterval);
        });

        // Application services are registered before the controllers, which depend on them.
        builder.Services.ConfigureCoreServices();
        // SetContextFilter is added globally, so it runs for every controller action.
        builder.Services.AddControllers(options => options.Filters.Add(typeof(SetContextFilter)));
        builder.Services.AddControllers().ConfigureApiBehaviorOptions(options =>
        {
            // File parameters no longer force a multipart content-type constraint, and parameter
            // sources are no longer inferred. Each parameter therefore needs an explicit From
            // attribute. Invalid model state still returns an automatic 400.
            options.SuppressConsumesConstraintForFormFileParameters = true;
            options.SuppressInferBindingSourcesForParameters = true;
            options.SuppressModelStateInvalidFilter = false;
            // With client error mapping suppressed, bare status codes are returned without a
            // problem-details body. The 404 link below then has no effect on responses.
            options.SuppressMapClientErrors = true;
            options.ClientErrorMapping[StatusCodes.Status404NotFound].Link = "https://httpstatuses.com/404";
        });

        // Generated URLs and query strings are lowercased. Route matching itself stays
        // case-insensitive.
        builder.Services.AddRouting(options => { options.LowercaseUrls = true; options.LowercaseQueryStrings = true; });
        // 134217728 bytes is 128 MiB (128 × 1024 × 1024), the largest multipart form body that can
        // be bound.
        builder.Services.Configure<Microsoft.AspNetCore.Http.Features.FormOptions>(options => { options.MultipartBodyLengthLimit = 134217728; });
        // Clearing the excluded hosts means HSTS headers are also sent for localhost and loopback
        // addresses.
        builder.Services.AddHsts(options => { options.ExcludedHosts.Clear(); });
        builder.Services.AddHttpClient();

        builder.Services.AddDirectoryBrowser();

        builder.Services.AddControllers().AddJsonOptions(options =>
        {
            options.JsonSerializerOptions.WriteIndented = true;
            // Numbers sent as JSON strings, such as "12.5", are accepted on input. Output still
            // writes them as numbers.
            options.JsonSerializerOptions.NumberHandling = JsonNumberHandling.AllowReadingFromString;
            // Decimal values in responses are written through this converter rather than the
            // default formatting.
            options.JsonSerializerOptions.Converters.Add(new JsonResponseDecimalConverter());
        });

        // Swagger documentation
        builder.Services.AddSwaggerGen(options =>
        {
            options.SwaggerDoc(builder.Configuration["SwaggerUI:Name"], new OpenApiInfo
            {
                Version = builder.Configuration["SwaggerUI:Version"],
                Title = builder.Configuration["SwaggerUI:Title"],
                Description = builder.Configuration["SwaggerUI:Description"] + new BuildVersion().GetBuildVersionText(inDocker, builder.Environment.EnvironmentName),
                TermsOfService = new Uri(builder.Configuration["SwaggerUI:TermsOfServiceUri"]),
                Contact = new OpenApiContact
                {
                    Name = builder.Configuration["SwaggerUI:Contact:Name"],
                    Url = new Uri(builder.Configuration["SwaggerUI:Contact:Url"]),
                    Email = builder.Configuration["SwaggerUI:Contact:Email"]
                },
                License = new OpenApiLicense
                {
                    Name = builder.Configuration["SwaggerUI:License:Name"],
                    Url = new Uri(builder.Configuration["SwaggerUI:License:Url"])
                }
            });

            var xmlFilename = Assembly.GetExecutingAssembly().GetName().Name + ".xml";
            // XML comments are included only when the documentation file was produced by the
            // build. The second argument also includes controller-level summaries.
            if (File.Exists(Path.Combine(AppContext.BaseDirectory + xmlFilename)))
            {
                options.IncludeXmlComments(Path.Combine(AppContext.BaseDirectory, xmlFilename), true);
            }

            options.EnableAnnotations();
            options.DocumentFilter<OrderTagsDocumentFilter>();
            options.OperationFilter<AddSwaggerServiceFilter>();

            // Clients send the key in the "x-api-key" request header. The UI uses this definition
            // to show its Authorize dialog.
            options.AddSecurityDefinition("ApiKey", new OpenApiSecurityScheme
            {
                Description = "The API Key to access the API",
                Type = SecuritySchemeType.ApiKey,
                Name = "x-api-key",
                In = ParameterLocation.Header,
                Scheme = "ApiKeyScheme"
            });

            var apiKeyScheme = new OpenApiSecurityScheme
            {
                Reference = new OpenApiReference { Type = ReferenceType.SecurityScheme, Id = "ApiKey" },
                In = ParameterLocation.Header
            };
            // API keys have no scopes, so the list is empty. Adding the requirement globally marks
            // every operation as needing the key.
            var securityRequirement = new OpenApiSecurityRequirement { { apiKeyScheme, new List<string>() } };
            options.AddSecurityRequirement(securityRequirement);
        });

        // Kestrel
        builder.WebHost.ConfigureKestrel(options =>
        {
            // Inside Docker no explicit endpoint is set here, so the listening addresses come from
            // the host's default URL settings. Outside Docker, an AllowedHosts value of "*" binds
            // every interface, and any other value binds loopback only, so the service then cannot
            // be reached from other machines.
            if (!inDocker)
            {
                if (builder.Configuration["AllowedHosts"] == "*")
                {
                    options.Listen(IPAddress.Any, httpPort);
                }
                else
                {
                    options.Listen(IPAddress.Loopback, httpPort);
                }
            }
            // A value of null removes Kestrel's request body size limit entirely. Multipart forms
            // are still capped by the FormOptions limit set earlier.
            options.Limits.MaxRequestBodySize = null;
        });

        // Authorization Policies
        builder.Services.AddAuthorization(options => { options.AddPolicy("pol_Users", policy => policy.RequireRole("users", "reports", "mods", "admins", "devel")); });
        builder.Services.AddAuthorization(options => { options.AddPolicy("pol_uploads", policy => policy.RequireRole("uploads", "admins", "devel")); });
        builder.Services.AddAuthorization(options => { options.AddPolicy("pol_Mods", policy => policy.RequireRole("mods", "admins", "devel")); });
        builder.Services.AddAuthorization(options => { options.AddPolicy("pol_Admins", policy => policy.RequireRole("admins", "devel")); });
        builder.Services.AddAuthorization(options => { options.AddPolicy("pol_All", policy => policy.RequireRole("uploads", "users", "reports", "mods", "admins", "devel")); });

        // Forwarded headers
        builder.Services.Configure<ForwardedHeadersOptions>(options => { options.ForwardedHeaders = ForwardedHeaders.XForwardedFor | ForwardedHeaders.XForwardedHost | ForwardedHeaders.XForwardedProto; });
        var app = builder.Build();




        // Because this flag is false, the dashboard, the hourly recurring job, and the "/health"
        // endpoint with its UI at UIPath are all skipped. Only the health services registered
        // earlier exist.
        if (isHangfireEnabled)
        {
            app.UseHangfireDashboard(options: new DashboardOptions { IsReadOnlyFunc = context => false });
            // The recurring job is stored under the id "1". AddOrUpdate replaces any job with that
            // id, so restarting the service does not create duplicates.
            RecurringJob.AddOrUpdate<MailGlobalScheduler>("1", x => x.SendMailAtStartDay(app.Services.CreateScope().ServiceProvider), Cron.Hourly);


            app.UseHealthChecks("/health").UseHealthChecksUI(config =>
            {
                config.UIPath = uiPath;
                config.UseRelativeApiPath = true;
            });
        }

        // Request logging
        app.UseSerilogRequestLogging(options =>
        {
            options.MessageTemplate = "{ClientIp} {RequestScheme} {RequestMethod} {RequestPath} responded {StatusCode} in {Elapsed:0.0000} ms, SessionID: {Guid}, RequestHost: {RequestHost}";
            // Every completed request is logged at Information, even on errors or exceptions. A
            // file's Warning threshold therefore never catches request-completion events.
            options.GetLevel = (httpContext, elapsed, ex) => LogEventLevel.Information;
            // These values fill the matching placeholders in the message template. TraceIdentifier
            // is logged as the Guid property to link a request across log lines.
            options.EnrichDiagnosticContext = (diagnosticContext, httpContext) =>
            {
                diagnosticContext.Set("RequestHost", httpContext.Request.Host.Value);
                diagnosticContext.Set("RequestScheme", httpContext.Request.Scheme.ToUpper());
                diagnosticContext.Set("Guid", httpContext.TraceIdentifier);
            };
        });

        // Properties pushed here enrich every event logged later during the same request,
        // including the request-completion event.
        app.Use(async (httpContext, next) =>
        {
            httpContext.Request.Headers.TryGetValue("User-Agent", out var userAgent);
            LogContext.PushProperty("UserAgent", userAgent.ToString());

            if (httpContext.Request.QueryString.HasValue)
            {
                // The query string is attached only when one is present, so events for plain
                // requests carry no empty RequestQuery property.
                LogContext.PushProperty("RequestQuery", httpContext.Request.QueryString);
            }

            await next();
        });
        
        // --CORS
        app.UseCors(options =>
        {
            // This will allow CORS from any origin
            options.AllowAnyOrigin()        // AllowAnyOriginWithoutCredentials
                    .AllowAnyMethod()
                    .AllowAnyHeader();
        });




        // Health requests skip the HTTPS redirect so that plain HTTP probes, including the local
        // health URI filtered above, get a direct answer instead of a redirect.
        app.UseWhen(x => !x.Request.Path.StartsWithSegments("/health"), builder => { builder.UseHttpsRedirection(); });

        // This first static file middleware uses the built-in type table. Files whose extensions
        // it already knows are served here with their built-in types. Only files it does not
        // recognise reach the second middleware with the extended table below.
        app.UseStaticFiles();

        // The provider starts with the framework's default mappings. Each assignment below adds a
        // key or replaces an existing one, so when an extension is assigned twice, the later
        // assignment wins. Keys are matched without regard to case, so ".JSON" also applies to
        // ".json".
        var fileExtensionContentTypeProvider = new FileExtensionContentTypeProvider();
        
        
        fileExtensionContentTypeProvider.Mappings[".3dm"]       = "application/3dm";                               // Rhinoceros 3D Model
        fileExtensionContentTypeProvider.Mappings[".bundle"]    = "application/bundle";                            // Bundle
        fileExtensionContentTypeProvider.Mappings[".crt"]       = "application/pkix-cert";                         // Certificate
        fileExtensionContentTypeProvider.Mappings[".csr"]       = "application/pkix-pkcs10";                       // Certificate Signing Request
        fileExtensionContentTypeProvider.Mappings[".dgn"]       = "application/dgn";                               // Design (s) files
        fileExtensionContentTypeProvider.Mappings[".dwf"]       = "model/vnd.dwf";                                 // AutoCAD Design Web Format
        fileExtensionContentTypeProvider.Mappings[".dwg"]       = "application/dwg";                               // Drawing file (AutoCAD)
        fileExtensionContentTypeProvider.Mappings[".eml"]       = "message/rfc822";                                // Email file
        fileExtensionContentTypeProvider.Mappings[".dbf"]       = "application/dbfp";                              // Database dBase file format
        fileExtensionContentTypeProvider.Mappings[".eve"]       = "application/x-envoy";                           // file using the Envoy file format. Envoy was a network-centric document format that included embedded images and links
        fileExtensionContentTypeProvider.Mappings[".dxf"]       = "application/dxf";                               // Document Exchange Format
        fileExtensionContentTypeProvider.Mappings[".fdf"]       = "application/vnd.fdf";                           // PDF Form
        fileExtensionContentTypeProvider.Mappings[".fs"]        = "text/x-c++";                                    // Text Fileset
        fileExtensionContentTypeProvider.Mappings[".drw"]       = "application/drw";                               // Design Drawing
        fileExtensionContentTypeProvider.Mappings[".jsp"]       = "application/x-jsp;charset=utf-8";               // JSP
        fileExtensionContentTypeProvider.Mappings[".key"]       = "application/x-iwork-keynote-sffkey";            // Apple Keynote Document
        fileExtensionContentTypeProvider.Mappings[".log"]       = "text/log";                                      // Log File
        fileExtensionContentTypeProvider.Mappings[".ogg"]       = "audio/ogg";                                     // Audio file
        fileExtensionContentTypeProvider.Mappings[".ogv"]       = "video/ogg";                                     // Video file
        fileExtensionContentTypeProvider.Mappings[".old"]       = "application/backup.-file";                      // Backup file
        fileExtensionContentTypeProvider.Mappings[".pages"]     = "application/x-iwork-pages-sffpages";            // Apple Pages Document
        fileExtensionContentTypeProvider.Mappings[".pdd"]       = "application/x-photoshop";                       // Photoshop Document
        fileExtensionContentTypeProvider.Mappings[".php"]       = "text/html;charset=UTF-8";                       // PHP
        fileExtensionContentTypeProvider.Mappings[".pps"]       = "application/vnd.ms-powerpoint";                 // PowerPoint slide show
        fileExtensionContentTypeProvider.Mappings[".prc"]       = "application/prc";                               // Palm Resource Code
        fileExtensionContentTypeProvider.Mappings[".psd"]       = "application/x-photoshop";                       // Photoshop Document
        fileExtensionContentTypeProvider.Mappings[".rfa"]       = "application/x-autocad";                         // Revit
        fileExtensionContentTypeProvider.Mappings[".rft"]       = "text/richtext";                                 // Rich Text Format
        fileExtensionContentTypeProvider.Mappings[".rtf"]       = "application/rtf";                               // Rich Text Format
        fileExtensionContentTypeProvider.Mappings[".rvt"]       = "application/x-autocad";                         // Revit Project File
        fileExtensionContentTypeProvider.Mappings[".sql"]       = "application/x-sql";                             // SQL
        fileExtensionContentTypeProvider.Mappings[".tif"]       = "image/x-tiff";                                  // Image
        fileExtensionContentTypeProvider.Mappings[".tiff"]      = "image/tiff";                                    // Image
        fileExtensionContentTypeProvider.Mappings[".test"]      = "image/test";                                    // Image test file
        fileExtensionContentTypeProvider.Mappings[".txt"]       = "text/plain";                                    // Text file
        fileExtensionContentTypeProvider.Mappings[".text"]      = "text/plain";                                    // Text file
        fileExtensionContentTypeProvider.Mappings[".vml"]       = "application/x-vml";                             // VML Shapes scalable vector vector graphics file format.
        fileExtensionContentTypeProvider.Mappings[".wpd"]       = "application/x-wordperfect";                     // WordPerfect document
        fileExtensionContentTypeProvider.Mappings[".wps"]       = "application/vnd.ms-works";                      // Microsoft Works
        fileExtensionContentTypeProvider.Mappings[".slddrw"]    = "application/sldworks";                          // SolidWorks Drawing Document file format
        fileExtensionContentTypeProvider.Mappings[".md"]        = "text/markdown";                                 // Text file
        fileExtensionContentTypeProvider.Mappings[".mp4"]       = "video/mp4";                                     // Video file
        fileExtensionContentTypeProvider.Mappings[".mpeg"]      = "video/mpeg";                                    // Video file
        fileExtensionContentTypeProvider.Mappings[".mpg"]       = "video/mpeg";                                    // Video file
        fileExtensionContentTypeProvider.Mappings[".mov"]       = "video/quicktime";                               // Video file
        fileExtensionContentTypeProvider.Mappings[".avi"]       = "video/x-msvideo";                               // Video file
        fileExtensionContentTypeProvider.Mappings[".wmv"]       = "video/x-ms-wmv";                                // Video file




        // No actualizado
        fileExtensionContentTypeProvider.Mappings[".aaf"]       = "application/octet-stream";                      // Advanced Authoring Format (AAF) - Binary AAF File
        fileExtensionContentTypeProvider.Mappings[".all"]       = "application/enable-designer-allow-menu-of";     // Universal Format (All) - 
        fileExtensionContentTypeProvider.Mappings[".ape"]       = "audio/ape";                                     // AntiMaterialize Pack Extended family (.AMX, .AMXX, .AMI, .APE, .SMA) | AudacityÂ® audio file
        fileExtensionContentTypeProvider.Mappings[".apk"]       = "application/octet-stream";                      // Android application
        fileExtensionContentTypeProvider.Mappings[".bmp"]       = "image/bmp";                                     // OS/2 Bitmap (BMP) 
        fileExtensionContentTypeProvider.Mappings[".cfg"]       = "application/application-cfg";                  // CFG Config File
        fileExtensionContentTypeProvider.Mappings[".cfg"]       = "text/cfg";                                      // File that specifies setup parameters or preferences used by a program.
        fileExtensionContentTypeProvider.Mappings[".cgi"]       = "application/x-httpd-cgi";                       // cgi - Common Gateway Interface - HTML pages that are dynamically created using the Common Gateway Interface (CGI).
        fileExtensionContentTypeProvider.Mappings[".com"]       = "application/octet-stream";                      // COM file for Windows, *.COM files are executable programs for Windows 95, 98, and NT.  They actually contain machine language instructions that can be executed by the computer.
        fileExtensionContentTypeProvider.Mappings[".conf"]      = "text/conf";                                     // File that specifies setup parameters or preferences for a software application.
        fileExtensionContentTypeProvider.Mappings[".context"]   = "text/context";                                  // context - source code for phil.evolve's ConTeXt processor
        fileExtensionContentTypeProvider.Mappings[".ctx"]       = "application/ctx";                               // CTX = drawing editing - Context file for Mechanical Desktop
        fileExtensionContentTypeProvider.Mappings[".css"]       = "text/css";                                      // Cascading Style Sheet (CSS) file format
        fileExtensionContentTypeProvider.Mappings[".csv"]       = "text/csv";                                      // Comma-separated values (CSV) file format
        fileExtensionContentTypeProvider.Mappings[".dlm"]       = "application/dlm";                               // Multi-language dictionary files are typically text files that are formatted using the extensible markup language (XML).
        fileExtensionContentTypeProvider.Mappings[".docx"]      = "application/data";
        fileExtensionContentTypeProvider.Mappings[".fbk"]       = "application/firebird-backup";                   // Database Backup file for Firebird
        fileExtensionContentTypeProvider.Mappings[".gds"]       = "application/x-stgraph";                         // System file containing various configuration information for the motherboard, such as drive types, video display type, and boot hard drive.  Most GDS files are named GDS.DAT or similar.
        fileExtensionContentTypeProvider.Mappings[".gif"]       = "image/gif";                                     // Graphics Interchange Format (GIF) file format
        fileExtensionContentTypeProvider.Mappings[".gpf"]       = "text";                                          // An AutoCAD user profile which stores all of the settings for devices configured via AutoCADâ€™s Tablet dialog box
        fileExtensionContentTypeProvider.Mappings[".gz"]        = "application/application-gunzip";               // GZ, TAZ, TGZ, GZIP - Archive - Gzip (GNU zip) file format, used to replace the ZIP and Unix compress file formats, not compatible with them.
        fileExtensionContentTypeProvider.Mappings[".hlp"]       = "application/winhlp";                            // WINDOWS HELP FILE - Windows Help File
        fileExtensionContentTypeProvider.Mappings[".htm"]       = "text/html";                                     // Hypertext Markup Language (HTML) file format
        fileExtensionContentTypeProvider.Mappings[".html"]      = "text/html";                                     // Hypertext Markup Language (HTML) file format
        fileExtensionContentTypeProvider.Mappings[".htmls"]     = "text/shtml";                                    // Hypertext Markup Language file
        fileExtensionContentTypeProvider.Mappings[".htx"]       = "text/html";                                     // HTML file
        fileExtensionContentTypeProvider.Mappings[".icon"]      = "image/x-icon";                                  // ICO File
        fileExtensionContentTypeProvider.Mappings[".info"]      = "text";                                          // INFORMATION FILE - Information File
        fileExtensionContentTypeProvider.Mappings[".ini"]       = "text/plain; charset=utf-16";                    // Initialization (INI) file format
        fileExtensionContentTypeProvider.Mappings[".jfif"]      = "image/pipeg";                                   // JPEG Image
        fileExtensionContentTypeProvider.Mappings[".jpe"]       = "image/jpeg";                                    // JPEG Image
        fileExtensionContentTypeProvider.Mappings[".jpeg"]      = "image/jpeg";                                    // JPEG/JPE - permite compresiones perceptuales de imÃ¡genes digitales, es decir, la compresiÃ³n se realiza de forma que la imagen resultante sea parecida a la que percibe el ojo humano, pero no lo mismo que percibe el ojo humano.
        fileExtensionContentTypeProvider.Mappings[".jpg"]       = "image/jpeg";                                    // JPEG/JPE - permite compresiones perceptuales de imÃ¡genes digitales, es decir, la compresiÃ³n se realiza de forma que la imagen resultante sea parecida a la que percibe el ojo humano, pero no lo mismo que percibe el ojo humano.
        fileExtensionContentTypeProvider.Mappings[".JSON"]      = "application/json";                             // Archivo de JavaScript
        fileExtensionContentTypeProvider.Mappings[".keychain"]  = "application/application-keychain";             // KEYCHAIN - Keychain, A programs directory keychain is a location where one saves various kinds of security credentials, such as authentication account names and passwords and security certificates.
        fileExtensionContentTypeProvider.Mappings[".lnk"]       = "application/application-locate-lnk";           // Shell link, a shortcut to another file or folder.
        fileExtensionContentTypeProvider.Mappings[".lnk"]       = "application/locate-lnk";                        // a file that serves as a link between two places. It may serve as a shortcut to a program or function.
        fileExtensionContentTypeProvider.Mappings[".log"]       = "text/plain;charset=utf-8";                      // Registry of events that occurred while some software was running.
        fileExtensionContentTypeProvider.Mappings[".lz"]        = "application/application-lzip";                 // Compression archive file
        fileExtensionContentTypeProvider.Mappings[".md"]        = "text/markdown";                                 // Archivo de Markdown
        fileExtensionContentTypeProvider.Mappings[".mdown"]     = "text/markdown";                                 // Archivo de Markdown
        fileExtensionContentTypeProvider.Mappings[".mdownload"] = "text/plain";                                    // Archivo de texto
        fileExtensionContentTypeProvider.Mappings[".mp3"]       = "audio/mp3";                                     // Archivo
        fileExtensionContentTypeProvider.Mappings[".obj"]       = "model/obj";                                     // OBJ file format is an open file format that has been supported by most 3D software for the past decades
        fileExtensionContentTypeProvider.Mappings[".odg"]       = "application/vnd.oasis.opendocument.graphics";   // OpenDocument graphics
        fileExtensionContentTypeProvider.Mappings[".old"]       = "text/plain";                                    // Old Text file
        fileExtensionContentTypeProvider.Mappings[".pdd"]       = "application/x-bb-appworld";                     // PhotoDex Common database contains records for contacts, and personal and family calendar events entered into PhotoDex.  Without this file, PhotoDex will not work.
        fileExtensionContentTypeProvider.Mappings[".pdf"]       = "application/PDF";                               // Archivo PDF
        fileExtensionContentTypeProvider.Mappings[".png"]       = "image/png";                                     // PNG Image
        fileExtensionContentTypeProvider.Mappings[".php"]       = "text/php";                                      // The primary format for PHP scripts.  PHP allows PHP statements to be integrated within an HTML page and is executed on the server.
        fileExtensionContentTypeProvider.Mappings[".pif"]       = "application/octet-stream";                      // Program information file, that instructs Windows how to run DOS applications.
        fileExtensionContentTypeProvider.Mappings[".m4e"]       = "video/mpeg4";                                   // Video file
        fileExtensionContentTypeProvider.Mappings[".mp4"]       = "video/mp4";                                     // Video file
        fileExtensionContentTypeProvider.Mappings[".mpeg"]      = "video/mpeg";                                    // Video file
        fileExtensionContentTypeProvider.Mappings[".mpg"]       = "video/mpeg";                                    // Video file
        fileExtensionContentTypeProvider.Mappings[".mov"]       = "video/quicktime";                               // Video file
        fileExtensionContentTypeProvider.Mappings[".msi"]       = "application/octet-stream";                      // Microsoft Installer file format
        fileExtensionContentTypeProvider.Mappings[".odf"]       = "application/vnd.oasis.opendocument";            // Open Document Format
        fileExtensionContentTypeProvider.Mappings[".odp"]       = "application/vnd.oasis.opendocument.text";      // OpenDocument presentation
        fileExtensionContentTypeProvider.Mappings[".ods"]       = "application/vnd.oasis.opendocument";            // Open Document Format - OASIS standard for office documents, applications and file formats.
        fileExtensionContentTypeProvider.Mappings[".otg"]       = "application/vnd.oasis.opendocument";            // Open Document Format - OASIS standard for office documents, applications and file formats.
        fileExtensionContentTypeProvider.Mappings[".raw"]       = "image/x-cannon-raw";                            // Canon Raw image file
        fileExtensionContentTypeProvider.Mappings[".webp"]      = "image/webp";                                    // WebP image file
        fileExtensionContentTypeProvider.Mappings[".avif"]      = "image/avif";                                    // AVIF image file
        fileExtensionContentTypeProvider.Mappings[".heic"]      = "image/heic";                                    // HEIF image file (heic)



        // This second static file middleware serves files from the same web root using the
        // extended type table.
        app.UseStaticFiles(new StaticFileOptions { ContentTypeProvider = fileExtensionContentTypeProvider });

        app.UseRouting();

        app.UseSwagger(options =>
        {
            options.PreSerializeFilters.Add((swagger, httpReq) =>
            {
                // When no Scheme is configured, the scheme of the incoming request is used to
                // build the server URL.
                var requestScheme = string.IsNullOrEmpty(scheme) ? httpReq.Scheme : scheme;
                // basePath is appended so generated "Try it out" calls work when the API is hosted
                // under a sub-path behind a proxy.
                swagger.Servers = new List<OpenApiServer>() { new() { Url = $"{requestScheme}://{httpReq.Host.Value}{basePath}" } };
            });
            // The same document is published twice, as Swagger 2.0 and as OpenAPI 3. Each uses its
            // own route template, so the two outputs never collide.
            options.SerializeAsV2 = true;
            options.RouteTemplate = "swagger/{documentName}/swaggerV2.json";
        });

        app.UseSwagger(options =>
        {
            options.PreSerializeFilters.Add((swagger, httpReq) =>
            {
                var requestScheme = string.IsNullOrEmpty(scheme) ? httpReq.Scheme : scheme;
                swagger.Servers = new List<OpenApiServer>() { new() { Url = $"{requestScheme}://{httpReq.Host.Value}{basePath}" } };
            });
            options.SerializeAsV2 = false;
            options.RouteTemplate = "swagger/{documentName}/openapiV3.json";
        });

        app.UseSwaggerUI(options =>
        {
            var swaggerV3Endpoint = $"swagger/{docName}/openapiV3.json";
            options.SwaggerEndpoint(swaggerV3Endpoint, "OpenApi v3");

            var swaggerV2Endpoint = $"swagger/{docName}/swaggerV2.json";
            options.SwaggerEndpoint(swaggerV2Endpoint, "Swagger v2");

            // An empty prefix serves the documentation UI at the site root. This is why "/" and
            // "/index" requests are filtered out of the logs. The endpoint paths above are
            // relative so they resolve from the root.
            options.RoutePrefix = string.Empty;

            options.DefaultModelsExpandDepth(1);
            // The API key entered in the UI is kept in browser storage across page reloads.
            options.EnablePersistAuthorization();
            options.DocumentTitle = "Northwind Systems WebAPI";
            options.DocExpansion(Swashbuckle.AspNetCore.SwaggerUI.DocExpansion.None);
            options.DefaultModelRendering(Swashbuckle.AspNetCore.SwaggerUI.ModelRendering.Example);
            options.EnableTryItOutByDefault();
            options.EnableDeepLinking();
        });

        // Directory Service
        var currentDir = Directory.GetCurrentDirectory();
        // The database folder under wwwroot is registered for the directory service only when it
        // exists at startup. A folder created later is picked up only after a restart.
        var rootPath = currentDir + "/wwwroot/service/db/";

        if (Directory.Exists(rootPath))
        {
            DirectoryInfo dir = new System.IO.DirectoryInfo(rootPath);
            DirectoryFileService.GetDirPath("/Db", rootPath);
            DirectoryFileService.GetFilesPath("/Db", dir);
        }

        // Maintenance mode
        app.Use(async (httpContext, next) =>
        {
            // The flag is read on every request rather than once at startup, so editing the
            // reloadable settings file switches maintenance mode on or off while the service runs.
            var isInMaintenanceMode = builder.Configuration.GetValue<bool>("MaintenanceMode");

            if (isInMaintenanceMode)
            {
                // The response ends here without calling next, so no later middleware or
                // controller runs.
                httpContext.Response.StatusCode = StatusCodes.Status503ServiceUnavailable;
                await httpContext.Response.WriteAsync("Service is undergoing maintenance. Please try again later.");
            }
            else
            {
                await next();
            }
        });

        app.UseWebSockets();

        // Only WebSocket requests to exactly "/ws" are accepted. A WebSocket request to any other
        // path gets a 400 with an empty body and also stops the pipeline. Plain HTTP requests pass
        // through unchanged.
        app.Use(async (context, next) =>
        {
            if (context.WebSockets.IsWebSocketRequest)
            {
                if (context.Request.Path == "/ws")
                {
                    WebSocket webSocket = await context.WebSockets.AcceptWebSocketAsync();
                    // The connection stays inside this handler for its whole lifetime. The request
                    // completes only when the handler returns.
                    await webSocketHandler.HandleWebSocketAsync(context, webSocket);
                }
                else
                {
                    context.Response.StatusCode = StatusCodes.Status400BadRequest;
                }
            }
            else
            {
                await next();
            }
        });

        // Cache
        // After routing, so that each controller's [OutputCache] policy applies, and after the
        // WebSocket check, so that open sockets are never held as requests to cache.
        app.UseOutputCache();

        // Controllers run last, after maintenance mode and the WebSocket check have let the
        // request through.
        app.MapControllers();

        // --Extended configuration
        await app.ExtendedAppConfigurationAsync();

        // --Run configuration
        app.Run();
    }
    #endregion Main
}
