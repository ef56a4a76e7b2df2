/*
 * Serves PLU lookups for online orders by forwarding each request to the backend PDV service and
 * turning the list it returns into an HTTP result. All three actions follow one pattern: a null
 * list means the read failed and gives 500, a non-empty list gives 200 with the items, and an
 * empty list gives 404 with no body. The two regular lookups share ReadPlusAsync and differ only
 * in the plu and mods values they pass, while the special-charge lookup uses its own service call.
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
/// Consulta PLU
/// </summary>
[Route("api/v1")]
[ApiController]
[ApiKeyAuthorization]
[OutputCache(PolicyName = "NoCache")]
[StoreOpen]
[ProducesResponseType(StatusCodes.Status400BadRequest)]
[ProducesResponseType(StatusCodes.Status401Unauthorized)]
[ProducesResponseType(StatusCodes.Status403Forbidden)]
[ProducesResponseType(StatusCodes.Status500InternalServerError)]
[ProducesResponseType(StatusCodes.Status503ServiceUnavailable)]
public class PlusController : ControllerBase
{
    private readonly ILogger<PlusController> _logger;
    private readonly IConfiguration _configuration;
    private readonly IHttpContextAccessor _httpContextAccessor;
    private readonly PublicVariables _publicVariables;
    private readonly IPlusOnlineOrders _plusOnlineOrders;
    private readonly IContextService _contextService;
    /// <summary>
    /// Backend reader for regular and special PLU lists, and the only dependency the actions call.
    /// </summary>
    private readonly IBackendPdvOnlineOrders _backendPdvOnlineOrders;

    public PlusController(
        ILogger<PlusController> logger,
        IConfiguration configuration,
        IHttpContextAccessor httpContextAccessor,
        PublicVariables publicVariables,
        IPlusOnlineOrders plusOnlineOrders,
        IContextService contextService,
        IBackendPdvOnlineOrders backendPdvOnlineOrders)
    {
        _logger = logger;
        _configuration = configuration;
        _httpContextAccessor = httpContextAccessor;
        _publicVariables = publicVariables;
        _plusOnlineOrders = plusOnlineOrders;
        _contextService = contextService;
        _backendPdvOnlineOrders = backendPdvOnlineOrders;
    }

    #region Methods

    #region Plus

    /// <summary>
    /// Obtiene todos los plus activos para la vista de online orders
    /// </summary>
    [HttpGet("plus", Name = "Consulta Plus")]
    [ProducesResponseType(typeof(List<PLUVista>), StatusCodes.Status200OK)]
    public async Task<IActionResult> GetPlus(string mods = "0")
    {
        // Passes no plu number and forwards the mods query value, "0" when omitted; the remaining
        // arguments stay empty or zero.
        var plus = await _backendPdvOnlineOrders.ReadPlusAsync("", 0, "", "", mods);

        if (plus == null)
        {
            return StatusCode(StatusCodes.Status500InternalServerError);
        }

        // An empty list falls through to a 404 with no body, unlike a null list, which gives 500.
        if (plus.Count > 0)
        {
            return Ok(plus);
        }

        return NotFound();
    }

    /// <summary>
    /// Obtiene el plur por numero
    /// </summary>
    [HttpGet("plus/{plu}", Name = "Consulta Plu por numero")]
    [ProducesResponseType(typeof(List<PLUVista>), StatusCodes.Status200OK)]
    public async Task<IActionResult> GetPlu(string plu)
    {
        // Same reader with the route plu filled in and mods fixed to "0"; a match still comes back
        // as a list, not a single item.
        var plus = await _backendPdvOnlineOrders.ReadPlusAsync(plu, 0, "", "", "0");

        if (plus == null)
        {
            return StatusCode(StatusCodes.Status500InternalServerError);
        }
        if (plus.Count > 0)
        {
            return Ok(plus);
        }

        return NotFound();
    }

    #endregion Plus

    #region SpecialPlus

    /// <summary>
    /// Obtiene todos los plus especiales (cargos extras) activos para la vista de online orders
    /// </summary>
    [HttpGet("specialplus", Name = "Consulta Plu(s) especiales (cargos extras)")]
    [ProducesResponseType(typeof(List<PLUVista>), StatusCodes.Status200OK)]
    public async Task<IActionResult> GetSpecialPlus()
    {
        // Takes no filters, and the result gets the same null, empty and non-empty handling as the
        // regular lookups.
        var plus = await _backendPdvOnlineOrders.ReadSpecialPlusAsync();

        if (plus == null)
        {
            return StatusCode(StatusCodes.Status500InternalServerError);
        }

        if (plus.Count > 0)
        {
            return Ok(plus);
        }

        return NotFound();
    }

    #endregion SpecialPlus

    #endregion Methods
}
