/*
 * Returns board presets and preset catalogs used to build a menu, each through a single call to
 * the backend PDV service. The two preset endpoints differ only in the number they send with the
 * board id: 1 on the main route and 2 on the secondboard route. Catalog lookups send either an
 * empty id or the route id. Unlike the order and PLU controllers, every action here answers a null
 * result with 404 and returns any non-null result, even an empty list, with 200.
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
/// Consulta tablero para construir el menu
/// </summary>
[Route("api/v1/presets")]
[ApiController]
[ApiKeyAuthorization]
[OutputCache(PolicyName = "NoCache")]
[StoreOpen]
[ProducesResponseType(StatusCodes.Status400BadRequest)]
[ProducesResponseType(StatusCodes.Status401Unauthorized)]
[ProducesResponseType(StatusCodes.Status403Forbidden)]
[ProducesResponseType(StatusCodes.Status500InternalServerError)]
[ProducesResponseType(StatusCodes.Status503ServiceUnavailable)]
public class PresetsController : ControllerBase
{
    private readonly ILogger<PresetsController> _logger;
    private readonly IConfiguration _configuration;
    private readonly IHttpContextAccessor _httpContextAccessor;
    private readonly PublicVariables _publicVariables;
    private readonly IContextService _contextService;
    /// <summary>
    /// Source of all preset and catalog data for this controller.
    /// </summary>
    private readonly IBackendPdvOnlineOrders _backendPdvOnlineOrders;

    public PresetsController(
        ILogger<PresetsController> logger,
        IConfiguration configuration,
        IHttpContextAccessor httpContextAccessor,
        PublicVariables publicVariables,
        IContextService contextService,
        IBackendPdvOnlineOrders backendPdvOnlineOrders)
    {
        _logger = logger;
        _configuration = configuration;
        _httpContextAccessor = httpContextAccessor;
        _publicVariables = publicVariables;
        _contextService = contextService;
        _backendPdvOnlineOrders = backendPdvOnlineOrders;
    }

    #region Methods

    /// <summary>
    /// Obtiene el presets de un tablerp especifico
    /// </summary>
    [HttpGet("{tableroId}")]
    [ProducesResponseType(typeof(List<ItemTableroVistaAndroid>), StatusCodes.Status200OK)]
    public async Task<IActionResult> GetPresets(string tableroId)
    {
        // Reads with selector 1; GetPresetSecondBoard sends 2 for the same tableroId.
        var presets = await _backendPdvOnlineOrders.ReadPresetsAsync(tableroId, 1);

        // Only null becomes 404; an empty list is still returned as 200 with an empty array.
        if (presets == null) return NotFound();
        return Ok(presets);
    }

    /// <summary>
    /// Obtiene el presets de un tablerp especifico
    /// </summary>
    [HttpGet("secondboard/{tableroId}")]
    [ProducesResponseType(typeof(List<ItemTableroVistaAndroid>), StatusCodes.Status200OK)]
    public async Task<IActionResult> GetPresetSecondBoard(string tableroId)
    {
        // Same read with selector 2, reached through the secondboard route.
        var presets = await _backendPdvOnlineOrders.ReadPresetsAsync(tableroId, 2);

        if (presets == null) return NotFound();
        return Ok(presets);
    }

    /// <summary>
    /// Obtiene todos los presets del perfil de la orden
    /// </summary>
    [HttpGet("catalog")]
    [ProducesResponseType(typeof(List<TableroVistaCatalogo>), StatusCodes.Status200OK)]
    public async Task<IActionResult> GetPresetsCatalogPer()
    {
        // Sends an empty id to the catalog reader, while GetPresetsCatalogPerId sends the route id
        // to the same method.
        var catalog = await _backendPdvOnlineOrders.ReadPresetsCatalogAsync("");

        if (catalog == null) return NotFound();
        return Ok(catalog);
    }

    /// <summary>
    /// Obtiene un presets por su ID
    /// </summary>
    [HttpGet("catalog/{tableroId}")]
    [ProducesResponseType(typeof(List<TableroVistaCatalogo>), StatusCodes.Status200OK)]
    public async Task<IActionResult> GetPresetsCatalogPerId(string tableroId)
    {
        var catalog = await _backendPdvOnlineOrders.ReadPresetsCatalogAsync(tableroId);

        // Same null-only 404 rule as the preset actions.
        if (catalog == null) return NotFound();
        return Ok(catalog);
    }

    #endregion Methods
}
