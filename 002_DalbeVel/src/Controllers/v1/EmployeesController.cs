/*
 * Serves employee lookups under api/v1/employees: the full list, one employee by number, and that
 * employee's active orders. The first two share ReadEmployeesAsync and differ only in the argument
 * passed. The third calls ReadLocalOrderAsync with fixed first and second arguments and the
 * employee id. Each maps null to 500, a non-empty list to 200 and an empty list to 404, under the
 * same key, store-open and no-cache attributes as the other controllers.
 */
using Microsoft.AspNetCore.Mvc;
using VallaRix.Interfaces;
using VallaRix.Models;
using LordaTec_SiePdv_Online_Orders_PublicVariables;
using LordaTec_SiePdv_Online_Orders_PublicVariables.Interfaces;
using Microsoft.AspNetCore.OutputCaching;        

namespace DalbeVel.Controllers.v1
{
    /// <summary>
    /// Empleados
    /// </summary>
    [Route("api/v1/employees")]
    [ApiController]
    [Attributes.ApiKeyAuthorization]
    [OutputCache(PolicyName = "NoCache")]
    [Attributes.StoreOpen]
    [ProducesResponseType(StatusCodes.Status400BadRequest)]
    [ProducesResponseType(StatusCodes.Status401Unauthorized)]
    [ProducesResponseType(StatusCodes.Status403Forbidden)]
    [ProducesResponseType(StatusCodes.Status500InternalServerError)]
    [ProducesResponseType(StatusCodes.Status503ServiceUnavailable)]
    public class EmployeesController : ControllerBase
    {
        private readonly ILogger<EmployeesController> _logger;
        private readonly IConfiguration _configuration;
        private readonly IHttpContextAccessor _httpContextAccessor;
        private readonly PublicVariables _publicVariables;
        private readonly IPlusOnlineOrders _plusOnlineOrders;
        private readonly IContextService _contextService;
        private readonly IEmployeesOnlineOrders _employeesOnlineOrders;
        private readonly IOrdersOnlineOrders _ordersOnlineOrders;


        /// <summary>
        /// Methods to handle orders from the cloud service.
        /// </summary>
        /// <param name="logger">The logger<see cref="ILogger{EmployeesController}"/></param>
        /// <param name="configuration">The configuration<see cref="IConfiguration"/></param>
        /// <param name="httpContextAccessor">The httpContextAccessor<see cref="IHttpContextAccessor"/></param>
        /// <param name="publicVariables">The publicVariables<see cref="PublicVariables"/></param>
        /// <param name="plusOnlineOrders">The plusOnlineOrders<see cref="IPlusOnlineOrders"/></param>
        /// <param name="contextService">The contextService<see cref="IContextService"/></param>
        /// <param name="employeesOnlineOrders">The employeesOnlineOrders<see cref="IEmployeesOnlineOrders"/></param>
        /// <param name="ordersOnlineOrders">The ordersOnlineOrders<see cref="IOrdersOnlineOrders"/></param>
        public EmployeesController(ILogger<EmployeesController> logger, IConfiguration configuration, IHttpContextAccessor httpContextAccessor, PublicVariables publicVariables, IPlusOnlineOrders plusOnlineOrders, IContextService contextService, IEmployeesOnlineOrders employeesOnlineOrders, IOrdersOnlineOrders ordersOnlineOrders)
        {
            // Every dependency is supplied by dependency injection and stored as given. A missing
            // registration makes controller creation fail before any action runs.
            _logger = logger;
            _configuration = configuration;
            _httpContextAccessor = httpContextAccessor;
            _publicVariables = publicVariables;
            _plusOnlineOrders = plusOnlineOrders;
            _contextService = contextService;
            _employeesOnlineOrders = employeesOnlineOrders;
            _ordersOnlineOrders = ordersOnlineOrders;
        }

        /// <summary>
        /// Consulta de todos los empleados y ordenes activas en caso de conocer el numero de empleado.
        /// </summary>
        [HttpGet("", Name = "Consulta Empleados")]
        [ProducesResponseType(typeof(List<Employee>), StatusCodes.Status200OK)]
        public async Task<IActionResult> GetEmployees()
        {
            // Passes the literal "%" where GetEmployee passes an id, so both endpoints depend on
            // the same service call and on how it handles that argument.
            var employees = await _employeesOnlineOrders.ReadEmployeesAsync("%");
            // Null signals a failed read and becomes 500; an empty list means nothing matched and
            // becomes 404.
            if (employees == null)
                return StatusCode(StatusCodes.Status500InternalServerError);
            else if (employees.Count > 0)
                return Ok(employees);
            else
                return NotFound();
        }

        /// <summary>
        /// Obtiene empleados por numero.
        /// </summary>
        [HttpGet("{id}", Name = "Consulta Empleado por numero")]
        [ProducesResponseType(typeof(List<Employee>), StatusCodes.Status200OK)]
        public async Task<IActionResult> GetEmployee(string id)
        {
            // The id is passed through unchanged, so a request to /api/v1/employees/%25 arrives
            // with id "%" and makes exactly the call GetEmployees makes.
            var employees = await _employeesOnlineOrders.ReadEmployeesAsync(id);
            if (employees == null)
                return StatusCode(StatusCodes.Status500InternalServerError);
            else if (employees.Count > 0)
                return Ok(employees);
            else
                return NotFound();
        }
        
        /// <summary>
        /// Obtiene ordenes activas por empleado.
        /// </summary>
        [HttpGet("{id}/orders", Name = "Consulta de Ordenes Activas por Empleado")]
        [ProducesResponseType(typeof(List<Employee>), StatusCodes.Status200OK)]
        public async Task<IActionResult> GetEmployeeOrders(string id)
        {
            // The empty first argument and "1" are fixed; only the employee id comes from the
            // request.
            var orders = await _ordersOnlineOrders.ReadLocalOrderAsync("", "1", id);
            if (orders == null)
                return StatusCode(StatusCodes.Status500InternalServerError);
            else if (orders.Count > 0)
                return Ok(orders);
            else
                return NotFound(orders);
        }
    }
}
