/*
 * Exposes HTTP endpoints that accept a web-store order and read or change locally stored orders,
 * passing every read and write to the injected orders service and turning its results into HTTP
 * responses. PostOrderAsync logs the incoming ticket through the log service before anything else,
 * saves it, then logs the ticket again together with the service response. The post and the status
 * update both turn a numeric Status in the service result into the matching HTTP result, and fall
 * back to 204 for a null result or an unmapped status. The read endpoints treat a null list as a
 * server error.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.OutputCaching;
using DalbeVel.Attributes;
using VallaRix.Interfaces;
using VallaRix.Models;
using LordaTec_SiePdv_Online_Orders_PublicVariables;
using LordaTec_SiePdv_Online_Orders_PublicVariables.Interfaces;

namespace DalbeVel.Controllers.v1;
/// <summary>
/// Ordenes del PDV
/// </summary>
[Route("api/v1/orders")]
[ApiController]
[ApiKeyAuthorization]
[OutputCache(PolicyName = "NoCache")]
[ProducesResponseType(StatusCodes.Status400BadRequest)]
[ProducesResponseType(StatusCodes.Status401Unauthorized)]
[ProducesResponseType(StatusCodes.Status403Forbidden)]
[ProducesResponseType(StatusCodes.Status500InternalServerError)]
[ProducesResponseType(StatusCodes.Status503ServiceUnavailable)]
[StoreOpen]
public class OrdersController : ControllerBase
{
    private readonly ILogger<OrdersController> _logger;
    private readonly IConfiguration _configuration;
    private readonly IHttpContextAccessor _httpContextAccessor;
    /// <summary>
    /// Its DebugMode flag decides whether full request and response payloads are written to the
    /// logger.
    /// </summary>
    private readonly PublicVariables _publicVariables;
    private readonly IPlusOnlineOrders _plusOnlineOrders;
    /// <summary>
    /// Supplies the Guid stamped on both debug log lines, so a request entry can be matched to its
    /// response entry.
    /// </summary>
    private readonly IContextService _contextService;
    /// <summary>
    /// Saves posted orders and reads or updates local orders; every action in this controller goes
    /// through it.
    /// </summary>
    private readonly IOrdersOnlineOrders _ordersOnlineOrders;
    /// <summary>
    /// Records the order ticket twice per successful save: once alone on arrival, once with the
    /// service response.
    /// </summary>
    private readonly ILogOnlineOrders _logOnlineOrders;

    public OrdersController(
        ILogger<OrdersController> logger,
        IConfiguration configuration,
        IHttpContextAccessor httpContextAccessor,
        PublicVariables publicVariables,
        IPlusOnlineOrders plusOnlineOrders,
        IContextService contextService,
        IOrdersOnlineOrders ordersOnlineOrders,
        ILogOnlineOrders logOnlineOrders)
    {
        _logger = logger;
        _configuration = configuration;
        _httpContextAccessor = httpContextAccessor;
        _publicVariables = publicVariables;
        _plusOnlineOrders = plusOnlineOrders;
        _contextService = contextService;
        _ordersOnlineOrders = ordersOnlineOrders;
        _logOnlineOrders = logOnlineOrders;
    }

    #region Methods

    /// <summary>
    /// Guarda la orden expedida desde la tienda web
    /// </summary>
    [HttpPost(Name = "Captura de ordenes web")]
    [ProducesResponseType(typeof(OrderResponse), StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status204NoContent)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    [ProducesResponseType(StatusCodes.Status500InternalServerError)]
    [Consumes(typeof(OrderTicket), "application/json")]
    [Produces("application/json")]
    public async Task<IActionResult> PostOrderAsync([FromBody] OrderTicket orderTicket)
    {

        //Guarda el Request del cliente

        await _logOnlineOrders.LogPostOrderAsync(orderTicket, null);

        // Payloads go to the logger only in debug mode; the @ placeholders log the whole ticket
        // object, not just its type name.
        if (_publicVariables.DebugMode)
            _logger.LogInformation("SessionID: {@Guid} Post Order Request => {@Request}",
                _contextService.Guid, orderTicket);

        // An invalid body gets a bare 400 here, before the save service is called.
        if (!ModelState.IsValid)
        {
            return BadRequest();
        }

        // The outcome comes back inside the result's Status value rather than as an exception.
        var response = await _ordersOnlineOrders.SaveOnlineOrderAsync(orderTicket);

        // A null result returns 204 before the second log call, so only the arrival entry is
        // recorded for that ticket.
        if (response == null)
        {
            return NoContent();
        }

        if (_publicVariables.DebugMode)
            _logger.LogInformation(
                "SessionID: {@Guid}  Post Order Response => {@Response}",
                _contextService.Guid, response);

        //Guarda la respuesta del pdv

        await _logOnlineOrders.LogPostOrderAsync(orderTicket, response);

        // Maps the service status to an HTTP result, e.g. Status 404 gives NotFound with the
        // response as body; any status other than 200, 400, 404 or 500, such as 409, becomes 204
        // with no body.
        return response.Status switch
        {
            200 => Ok(response),
            400 => BadRequest(response),
            404 => NotFound(response),
            500 => StatusCode(StatusCodes.Status500InternalServerError, response),
            _ => NoContent(),
        };
    }

    /// <summary>
    /// Obtiene las ordenes locales de la tienda
    /// </summary>
    [HttpGet("localorders", Name = "Listado de ordenes locales")]
    [ProducesResponseType(typeof(List<LocalOrder>), StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status204NoContent)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    [ProducesResponseType(StatusCodes.Status500InternalServerError)]
    [Consumes("application/json")]
    [Produces("application/json")]
    public async Task<IActionResult> GetLocalOrdersAsync(string status = "all", string server = "all")
    {
        // Passes an empty uniqueid together with the status and server filters from the query
        // string, which both default to "all".
        var localorders = await _ordersOnlineOrders.ReadLocalOrderAsync("", status, server);

        // Null is treated as a failed read and answered with 500, which keeps it apart from an
        // empty list.
        if (localorders == null)
        {
            return StatusCode(StatusCodes.Status500InternalServerError);
        }

        if (localorders.Count > 0)
        {
            return Ok(localorders);
        }

        // An empty list gives 404 with the empty list as body, while the by-id read below answers
        // an empty result with 204.
        return NotFound(localorders);
    }

    /// <summary>
    /// Obtiene la orden local por su Id
    /// </summary>
    [HttpGet("localorders/{uniqueid}", Name = "Leer ordenes local por Id")]
    [ProducesResponseType(typeof(List<LocalOrder>), StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status204NoContent)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    [ProducesResponseType(StatusCodes.Status500InternalServerError)]
    [Consumes("application/json")]
    [Produces("application/json")]
    public async Task<IActionResult> GetLocalOrderAsync(string uniqueid)
    {
        // Same reader as the list endpoint, narrowed by the route uniqueid with both filters fixed
        // to "all"; the result is still a list.
        var localorder = await _ordersOnlineOrders.ReadLocalOrderAsync(uniqueid, "all", "all");

        if (localorder == null)
        {
            return StatusCode(StatusCodes.Status500InternalServerError);
        }

        if (localorder.Count > 0)
        {
            return Ok(localorder);
        }

        return NoContent();
    }

    /// <summary>
    /// Cambia el estatus de una orden local por su Id
    /// </summary>
    [HttpPatch("localorders/{uniqueid}/status")]
    [HttpPut("localorders/{uniqueid}/status")]
    [ProducesResponseType(typeof(List<LocalOrder>), StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    [ProducesResponseType(StatusCodes.Status500InternalServerError)]
    [Consumes(typeof(LocalOrderStatus), "application/json")]
    [Produces("application/json")]
    public async Task<IActionResult> PatchLocalOrderAsync(string uniqueid, [FromBody] LocalOrderStatus localOrderStatus)
    {
        // An invalid status body is rejected before storage is touched.
        if (!ModelState.IsValid)
        {
            return BadRequest();
        }

        // The value is read for its Status below, not used as a number; both the PATCH and the PUT
        // route end up here.
        var totalUpdated = await _ordersOnlineOrders.UpdateStatusLocalOrderV2Async(uniqueid, localOrderStatus);

        if (totalUpdated == null)
        {
            return NoContent();
        }

        // Same status-to-HTTP mapping as PostOrderAsync; a null result or an unmapped status gives
        // 204.
        return totalUpdated.Status switch
        {
            200 => Ok(totalUpdated),
            400 => BadRequest(totalUpdated),
            404 => NotFound(totalUpdated),
            500 => StatusCode(StatusCodes.Status500InternalServerError, totalUpdated),
            _ => NoContent(),
        };
    }

    #endregion Methods
}
