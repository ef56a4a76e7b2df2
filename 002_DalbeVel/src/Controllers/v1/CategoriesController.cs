/*
 * Exposes three read-only product lookups under api/v1/plus, each a single call to ReadPlusAsync
 * on the backend PDV service. The calls differ only in the numeric second argument (2 for
 * categories, 1 for subcategories, 3 for one category's items) and in whether a category and
 * amount are passed. All three map the result the same way: null becomes 500, a non-empty list
 * becomes 200 with the list, and an empty list becomes 404. Every action runs under the class's
 * ApiKeyAuthorization and StoreOpen attributes and the NoCache output-cache policy.
 */
using Microsoft.AspNetCore.Mvc;
using VallaRix.Interfaces;
using VallaRix.Models;
using LordaTec_SiePdv_Online_Orders_PublicVariables;
using LordaTec_SiePdv_Online_Orders_PublicVariables.Interfaces;
using DalbeVel.Attributes;
using Microsoft.AspNetCore.OutputCaching;

namespace DalbeVel.Controllers.v1
{
    /// <summary>
    /// Categorias
    /// </summary>
    [Route("api/v1/plus")]
    [ApiController]
    [ApiKeyAuthorization]
    [OutputCache(PolicyName = "NoCache")]
    [StoreOpen]
    [ProducesResponseType(StatusCodes.Status400BadRequest)]
    [ProducesResponseType(StatusCodes.Status401Unauthorized)]
    [ProducesResponseType(StatusCodes.Status403Forbidden)]
    [ProducesResponseType(StatusCodes.Status500InternalServerError)]
    [ProducesResponseType(StatusCodes.Status503ServiceUnavailable)]
    public class CategoriesController : ControllerBase
    {
        private readonly ILogger<CategoriesController> _logger;
        private readonly IConfiguration _configuration;
        private readonly IHttpContextAccessor _httpContextAccessor;
        private readonly PublicVariables _publicVariables;
        private readonly IPlusOnlineOrders _plusOnlineOrders;
        private readonly IContextService _contextService;
        private readonly ICategoriesOnlineOrders _categoriesOnlineOrders;
        /// <summary>
        /// All three actions read through this service. An exception it throws is not caught in
        /// this controller and leaves the action unhandled.
        /// </summary>
        private readonly IBackendPdvOnlineOrders _backendPdvOnlineOrders;

        /// <summary>
        /// Methods to handle orders from the cloud service.
        /// </summary>
        /// <param name="logger">The logger<see cref="ILogger{CategoriesController}"/></param>
        /// <param name="configuration">The configuration<see cref="IConfiguration"/></param>
        /// <param name="httpContextAccessor">The httpContextAccessor<see cref="IHttpContextAccessor"/></param>
        /// <param name="publicVariables">The publicVariables<see cref="PublicVariables"/></param>
        /// <param name="plusOnlineOrders">The plusOnlineOrders<see cref="IPlusOnlineOrders"/></param>
        /// <param name="contextService">The contextService<see cref="IContextService"/></param>
        /// <param name="categoriesOnlineOrders">The categoriesOnlineOrders<see cref="ICategoriesOnlineOrders"/></param>
        /// <param name="backendPdvOnlineOrders">The backendPdvOnlineOrders<see cref="IBackendPdvOnlineOrders"/></param>
        public CategoriesController(ILogger<CategoriesController> logger, IConfiguration configuration, IHttpContextAccessor httpContextAccessor, PublicVariables publicVariables, IPlusOnlineOrders plusOnlineOrders, IContextService contextService, ICategoriesOnlineOrders categoriesOnlineOrders, IBackendPdvOnlineOrders backendPdvOnlineOrders)
        {
            _logger = logger;
            _configuration = configuration;
            _httpContextAccessor = httpContextAccessor;
            _publicVariables = publicVariables;
            _plusOnlineOrders = plusOnlineOrders;
            _contextService = contextService;
            _categoriesOnlineOrders = categoriesOnlineOrders;
            _backendPdvOnlineOrders = backendPdvOnlineOrders;
        }

        /// <summary>
        /// Get Product Category Articles
        /// </summary>
        [HttpGet("categories")]
        [ProducesResponseType(typeof(List<PLUVista>), StatusCodes.Status200OK)]
        public async Task<IActionResult> GetCategories()
        {
            // Besides the mode, the category and amount arguments are empty strings and the last
            // argument is fixed at "0", so this call takes no input from the request.
            var plusConfig = await _backendPdvOnlineOrders.ReadPlusAsync("", 2, "", "", "0");
            // Null is treated as a failed read and reported as 500, kept apart from an empty list,
            // which becomes 404. The service must therefore return an empty list, not null, when
            // nothing matches.
            if (plusConfig == null)
                return StatusCode(StatusCodes.Status500InternalServerError);
            else if (plusConfig.Count > 0)
                return Ok(plusConfig);
            else
                return NotFound();
        }

        /// <summary>
        /// Get Article subcategories 
        /// </summary>
        [HttpGet("sub-categories")]
        [ProducesResponseType(typeof(List<PLUVista>), StatusCodes.Status200OK)]
        public async Task<IActionResult> GetSubCategories()
        {
            // Same call as GetCategories but with mode 1; the response mapping is identical.
            var plusConfig = await _backendPdvOnlineOrders.ReadPlusAsync("", 1, "", "", "0");
            if (plusConfig == null)
                return StatusCode(StatusCodes.Status500InternalServerError);
            else if (plusConfig.Count > 0)
                return Ok(plusConfig);
            else
                return NotFound();
        }

        /// <summary>
        /// Gets PLU by category.
        /// </summary>
        [HttpGet("categories/{category}/{amount:decimal}")]
        [ProducesResponseType(typeof(List<PLUVista>), StatusCodes.Status200OK)]
        public async Task<IActionResult> GetCategories(string category, decimal amount = 0)
        {
            // The decimal route constraint rejects a non-numeric amount such as "abc" before this
            // runs, so routing answers 404. amount.ToString() uses the current culture, so 12.5 is
            // passed as "12,5" where the decimal separator is a comma.
            var plusConfig = await _backendPdvOnlineOrders.ReadPlusAsync("", 3, category, amount.ToString(),"0");
            if (plusConfig == null)
                return StatusCode(StatusCodes.Status500InternalServerError);
            else if (plusConfig.Count > 0)
                return Ok(plusConfig);
            else
                return NotFound();
        }
    }
}
