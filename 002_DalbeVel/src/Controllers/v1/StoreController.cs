/*
 * Reports the store's configured hours and whether its PDV database can be reached, reading
 * StoreHoursOptions through IOptionsSnapshot so that each request gets the configuration as it
 * stands for that request. ReadStore returns the options object unchanged. ReadStoreStatusAsync
 * first asks the maintenance service for the database state. If that is true it answers 200,
 * adding the open days and hours only when UseOpenCloseDaysHours is set; if false it answers 500
 * with a message and the schedule. StoreOpen is applied to each action here rather than to the
 * class.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.OutputCaching;
using Microsoft.Extensions.Options;
using DalbeVel.Attributes;
using VallaRix.Interfaces;
using VallaRix.Models;
using LordaTec_SiePdv_Online_Orders_PublicVariables;
using LordaTec_SiePdv_Online_Orders_PublicVariables.Interfaces;

namespace DalbeVel.Controllers.v1;
/// <summary>
/// Consulta horario y estado de la tienda
/// </summary>
[Route("api/v1/store")]
[ApiController]
[ApiKeyAuthorization]
[Produces("application/json")]
[ProducesResponseType(StatusCodes.Status400BadRequest)]
[ProducesResponseType(StatusCodes.Status401Unauthorized)]
[ProducesResponseType(StatusCodes.Status403Forbidden)]
[ProducesResponseType(StatusCodes.Status500InternalServerError)]
[ProducesResponseType(StatusCodes.Status503ServiceUnavailable)]
[OutputCache(PolicyName = "NoCache")]
public class StoreController : ControllerBase
{
    private readonly ILogger<StoreController> _logger;
    private readonly IConfiguration _configuration;
    private readonly IHttpContextAccessor _httpContextAccessor;
    private readonly PublicVariables _publicVariables;
    private readonly IContextService _contextService;
    /// <summary>
    /// Reports the PDV database state that decides which status response is built.
    /// </summary>
    private readonly IMaintenanceOnlineOrders _maintenanceOnlineOrders;

    public StoreController(
        ILogger<StoreController> logger,
        IConfiguration configuration,
        IHttpContextAccessor httpContextAccessor,
        PublicVariables publicVariables,
        IContextService contextService,
        IMaintenanceOnlineOrders maintenanceOnlineOrders)
    {
        _logger = logger;
        _configuration = configuration;
        _httpContextAccessor = httpContextAccessor;
        _publicVariables = publicVariables;
        _contextService = contextService;
        _maintenanceOnlineOrders = maintenanceOnlineOrders;
    }

    #region Methods

    /// <summary>
    /// Obtiene el horario de la tienda
    /// </summary>
    [HttpGet("", Name = "Horarios de tienda")]
    [ProducesResponseType(typeof(StoreHoursOptions), StatusCodes.Status200OK)]
    [Produces("application/json")]
    [StoreOpen]
    public IActionResult ReadStore([FromServices] IOptionsSnapshot<StoreHoursOptions> optionsSnapshot)
    {
        // Serializes the bound options object directly, so any public property on
        // StoreHoursOptions also appears in this response.
        var storeHoursOptions = optionsSnapshot.Value;
        return Ok(storeHoursOptions);
    }

    /// <summary>
    /// Regresa un http code 200 si la tienda esta abierta
    /// </summary>
    [HttpGet("status", Name = "Estado de la tienda")]
    [ProducesResponseType(StatusCodes.Status200OK)]
    [Produces("application/json")]
    [StoreOpen]
    public async Task<IActionResult> ReadStoreStatusAsync([FromServices] IOptionsSnapshot<StoreHoursOptions> optionsSnapshot)
    {
        // A boolean from the maintenance service; only true leads to a 200 reply.
        var statusbd = await _maintenanceOnlineOrders.ReadBDPdvAsync();

        if (statusbd)
        {
            var storeHoursOptions = optionsSnapshot.Value;

            // When this flag is set the open reply includes days and times; otherwise it carries
            // only the message.
            if (storeHoursOptions.UseOpenCloseDaysHours)
            {
                // Times are written as two-digit hours and minutes with an escaped colon in the
                // pattern, e.g. 9:05 becomes "09:05"; the schedule uses the same storeDown key as
                // the down reply, so both replies have one shape.
                var storeStatus = new
                {
                    message = "The store is currently open.",
                    storeDown = new
                    {
                        days = storeHoursOptions.OpenDays,
                        hrsOpen = storeHoursOptions.OpenHours.ToString("hh\\:mm"),
                        hrsClose = storeHoursOptions.CloseHours.ToString("hh\\:mm")
                    }
                };

                return Ok(storeStatus);
            }
            else
            {
                var storeStatus = new
                {
                    message = "The store is currently open."
                };

                return Ok(storeStatus);
            }
        }
        else
        {
            // Database unreachable: the schedule is always included whatever UseOpenCloseDaysHours
            // says, and the status is 500 with that body.
            var storeHoursOptions = optionsSnapshot.Value;
            var storeDownResponse = new
            {
                message = "The store is currently down.",
                storeDown = new
                {
                    days = storeHoursOptions.OpenDays,
                    hrsOpen = storeHoursOptions.OpenHours.ToString("hh\\:mm"),
                    hrsClose = storeHoursOptions.CloseHours.ToString("hh\\:mm")
                }
            };

            return StatusCode(StatusCodes.Status500InternalServerError, storeDownResponse);
        }

    }

    #endregion Methods
}
