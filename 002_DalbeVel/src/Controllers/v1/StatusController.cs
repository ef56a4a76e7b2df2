/*
 * Serves a status endpoint that checks whether the database can be read and reports whether the
 * store is open. The GET action asks the maintenance service to read the database, then builds an
 * anonymous JSON body from the store-hours options for the current request. A successful read
 * returns 200, with schedule details only when open/close hours are enabled. A failed read returns
 * 500 and always includes the schedule.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.OutputCaching;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using DalbeVel.Attributes;
using VallaRix.Interfaces;
using VallaRix.Models;
using LordaTec_SiePdv_Online_Orders_PublicVariables;
using LordaTec_SiePdv_Online_Orders_PublicVariables.Interfaces;

namespace DalbeVel.Controllers.v1;

/// <summary>
/// Attributes at this level apply to every action, and the ProducesResponseType entries describe
/// the error codes for API documentation.
/// </summary>
[Route("api/status")]
[ApiController]
[Produces("application/json")]
[ProducesResponseType(StatusCodes.Status400BadRequest)]
[ProducesResponseType(StatusCodes.Status401Unauthorized)]
[ProducesResponseType(StatusCodes.Status403Forbidden)]
[ProducesResponseType(StatusCodes.Status500InternalServerError)]
[ProducesResponseType(StatusCodes.Status503ServiceUnavailable)]
[OutputCache(PolicyName = "NoCache")]
[ApiKeyAuthorization]
public class StatusController : ControllerBase
{
    private readonly ILogger<StatusController> _logger;
    private readonly IConfiguration _configuration;
    private readonly IHttpContextAccessor _httpContextAccessor;
    private readonly PublicVariables _publicVariables;
    private readonly IContextService _contextService;
    private readonly IMaintenanceOnlineOrders _maintenanceOnlineOrders;

    /// <summary>
    /// Dependencies arrive through dependency injection and are kept for the lifetime of the
    /// controller instance, which ASP.NET Core creates per request.
    /// </summary>
    public StatusController(
        ILogger<StatusController> logger,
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

    /// <summary>
    /// IOptionsSnapshot is resolved from services on each call, so the hours read here reflect
    /// configuration at the time of this request rather than at startup.
    /// </summary>
    [HttpGet]
    [ProducesResponseType(StatusCodes.Status200OK)]
    [Produces("application/json")]
    [StoreOpen]
    public async Task<IActionResult> ReadStatusAsync(
        [FromServices] IOptionsSnapshot<StoreHoursOptions> optionsSnapshot)
    {
        // Lê DB e usa config dinâmica
        bool isDbOk = await _maintenanceOnlineOrders.ReadBDPdvAsync();

        if (isDbOk)
        {
            var storeHoursOptions = optionsSnapshot.Value;
            // When this flag is off, the schedule is left out of the success body and clients see
            // only the message.
            if (storeHoursOptions.UseOpenCloseDaysHours)
            {
                var message = new
                {
                    Message = "The store is currently open.",
                    Details = new
                    {
                        OpenDays = storeHoursOptions.OpenDays,
                        OpenHours = storeHoursOptions.OpenHours.ToString(@"hh\:mm"),
                        CloseHours = storeHoursOptions.CloseHours.ToString(@"hh\:mm")
                    }
                };
                return Ok(message);
            }
            var openMessage = new
            {
                Message = "The store is currently open."
            };
            return Ok(openMessage);
        }
        else
        {
            // Unlike the success path, the down response reports the configured schedule
            // regardless of UseOpenCloseDaysHours.
            var storeHoursOptions = optionsSnapshot.Value;
            var message = new
            {
                Message = "The store is currently down.",
                Details = new
                {
                    OpenDays = storeHoursOptions.OpenDays,
                    OpenHours = storeHoursOptions.OpenHours.ToString(@"hh\:mm"),
                    CloseHours = storeHoursOptions.CloseHours.ToString(@"hh\:mm")
                }
            };
            // Returning 500 with a body lets clients read the message and the schedule along with
            // the error status.
            return StatusCode(StatusCodes.Status500InternalServerError, message);
        }
    }
}
