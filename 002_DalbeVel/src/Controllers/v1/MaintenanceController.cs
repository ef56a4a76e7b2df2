/*
 * Provides maintenance endpoints: a version string, an update check that can shut the process down
 * after replying, and a connection-string readout hidden from the API explorer. The update path
 * depends on order: the 200 reply is built and returned first, while a background task waits,
 * flushes logging and exits. Unlike the other controllers, this one carries no StoreOpen attribute
 * and declares JSON output for the whole class.
 */
using System.Text.Json;
using Microsoft.AspNetCore.Mvc;
using LordaTec_SiePdv_Online_Orders_PublicVariables;
using LordaTec_SiePdv_Online_Orders_PublicVariables.Interfaces;
using DalbeVel.Interfaces;
using DalbeVel.Attributes;
using Microsoft.AspNetCore.OutputCaching;    
using DalbeVel.Services;
using LordaTec_SiePdv_Online_Orders_PublicVariables.Models;     

namespace DalbeVel.Controllers.v1
{
    /// <summary>
    /// Maintenance - Operaciones de mantenimiento
    /// </summary>
    [Route("api/v1/maintenance")]
    [ApiController]
    [ApiKeyAuthorization]
    [Produces("application/json")]
    [ProducesResponseType(StatusCodes.Status400BadRequest)]
    [ProducesResponseType(StatusCodes.Status401Unauthorized)]
    [ProducesResponseType(StatusCodes.Status403Forbidden)]
    [OutputCache(PolicyName = "NoCache")]
    public class MaintenanceController : ControllerBase
    {
        private readonly ILogger<MaintenanceController> _logger;
        private readonly IConfiguration _configuration;
        private readonly IHttpContextAccessor _httpContextAccessor;
        private readonly PublicVariables _publicVariables;
        private readonly IContextService _contextService;
        private readonly IUpdateApp _updateApp;

        /// <summary>
        /// Methods to handle orders from the cloud service.
        /// </summary>
        /// <param name="logger">The logger<see cref="ILogger{MaintenanceController}"/></param>
        /// <param name="configuration">The configuration<see cref="IConfiguration"/></param>
        /// <param name="httpContextAccessor">The httpContextAccessor<see cref="IHttpContextAccessor"/></param>
        /// <param name="publicVariables">The publicVariables<see cref="PublicVariables"/></param>
        /// <param name="contextService">The contextService<see cref="IContextService"/></param>
        /// <param name="updateApp">The updateApp<see cref="IUpdateApp"/></param>
        public MaintenanceController(ILogger<MaintenanceController> logger, IConfiguration configuration, IHttpContextAccessor httpContextAccessor, PublicVariables publicVariables, IContextService contextService, IUpdateApp updateApp)
        {
            _logger = logger;
            _configuration = configuration;
            _httpContextAccessor = httpContextAccessor;
            _publicVariables = publicVariables;
            _contextService = contextService;
            _updateApp = updateApp;
        }

        /// <summary>
        /// Obtiene la version del programa.
        /// </summary>
        /// <returns>Estado de la aplicación.</returns>
        [HttpGet("version", Name = "Estado del Servicio")]
        public Task<IActionResult> GetState()
        {
            // GetBuildVersionData returns a "|"-separated string, read here as the version and
            // then the build. Without a "|", the [1] index throws IndexOutOfRangeException.
            var buildVersion = new BuildVersion().GetBuildVersionData();
            // For "1.2.3|45" the text is "Version: 1.2.3  build: 45", with two spaces because both
            // " " and " build: " are appended.
            var result = "Version: " + buildVersion.Split("|")[0] + " " + " build: " + buildVersion.Split("|")[1];

            // Nothing is awaited, so the result is wrapped in a completed task to fit the
            // signature.
            return Task.FromResult<IActionResult>(Ok(result));
        }

        /// <summary>
        /// Revisa si hay una version del programa mas reciente.
        /// </summary>
        /// <returns>Si hay una actualizacion disponible, realiza la actualización.</returns>
        [HttpGet("update", Name = "Revisar actualizaciones al servicio")]
        public async Task<IActionResult> GetUpdateAsync()
        {

            var checkUpdateResult = await _updateApp.CheckUpdate();
            // A null or empty result means there is nothing to report, and the action answers 204.
            if (string.IsNullOrEmpty(checkUpdateResult))
            {
                return NoContent();
            }
            else
            {
                var response = Ok(checkUpdateResult);
                // Only text starting with exactly "Actualizando a version" schedules the shutdown.
                // Any other message is returned as 200 and the process keeps running.
                if (checkUpdateResult.StartsWith("Actualizando a version"))
                {
                    // Fire-and-forget, so the action can return its 200 first. The 500 ms delay
                    // gives that response time to be written before the process ends with exit
                    // code 1.
                    _ = Task.Run(async () =>
                    {
                        await Task.Delay(500);
                        // Uses the AppName setting when present, and otherwise the running
                        // executable's file name without its extension.
                        var exeName = _configuration["AppName"] ?? Path.GetFileNameWithoutExtension(Environment.ProcessPath);
                        _logger.LogInformation("////===-===-=== Closing {AppName} v{Version} {BuildDate} ===-===-===\\\\\\\\", exeName, new BuildVersion().GetBuildVersionData().Split("|")[0], new BuildVersion().GetBuildVersionData().Split("|")[1]);
                        // Flushes Serilog so buffered events, including the closing line just
                        // logged, reach their sinks before Environment.Exit stops the process.
                        await Serilog.Log.CloseAndFlushAsync();
                        Environment.Exit(1);
                    });
                }

                return response;
            }
        }


        /// <summary>
        /// Obtiene la cadena de conexión a SQL Server, sin la contraseña
        /// </summary>
        /// <returns>Cadena de conexión a SQL Server, sin la contraseña</returns>
        [ApiExplorerSettings(IgnoreApi = true)] // Ocultar de Swagger
        [HttpGet("conn")]
        [ProducesResponseType(typeof(string), StatusCodes.Status200OK)]
        public async Task<IActionResult> ReadConn()
        {
            // The password is left out, as SqlClient leaves it out of an open connection's string.
            var connectionString = new Microsoft.Data.SqlClient.SqlConnectionStringBuilder(_contextService.MsSqlConn);
            // Removing the Password key leaves every other setting, such as server and database,
            // in the returned text.
            connectionString.Remove("Password");
            // The builder emits no trailing semicolon, so trimming and then appending one always
            // gives exactly one: "Data Source=srv;Initial Catalog=db" becomes "Data
            // Source=srv;Initial Catalog=db;".
            string result = connectionString.ConnectionString.TrimEnd(';') + ";";
            
            if (result != null)
                return Ok(result);
            else
                return NotFound();
        }
    }
}
