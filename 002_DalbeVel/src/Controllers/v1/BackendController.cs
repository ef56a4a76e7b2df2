/*
 * Forwards two requests to a backend service whose base address comes from the "BackendUrl"
 * setting, or from a local default when that setting is missing. Each action builds the remote URL
 * and sends the call through the injected HttpClient. It then copies the remote response and
 * content headers onto this response, skipping those IsRestrictedHeader rejects and those already
 * set, and answers with the remote status code. The body goes back as parsed JSON when it parses,
 * and otherwise wrapped in a content field. Only HttpRequestException is turned into a 500, tagged
 * (00) for notifications and (01) for table lookups.
 */
using System.Text.Json;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Mvc;
using DalbeVel.Attributes;
using Microsoft.AspNetCore.OutputCaching;    
using LordaTec_SiePdv_Online_Orders_PublicVariables;
using Microsoft.Net.Http.Headers;
using System;
using System.Net.Http;
using System.Net;
using System.Text;

namespace DalbeVel.Controllers.v1
{
    /// <summary>
    /// Pending Orders - Cuentas Pendientes
    /// </summary>
    [Route("api")]
    [ApiController]
    [ApiKeyAuthorization]
    [OutputCache(PolicyName = "NoCache")]
    [ProducesResponseType(StatusCodes.Status400BadRequest)]
    [ProducesResponseType(StatusCodes.Status401Unauthorized)]
    [ProducesResponseType(StatusCodes.Status403Forbidden)]
    [ProducesResponseType(StatusCodes.Status500InternalServerError)]
    [ProducesResponseType(StatusCodes.Status503ServiceUnavailable)]
    [StoreOpen]
    public class BackendController : ControllerBase
    {
        private readonly ILogger<OrdersController> _logger;
        private readonly IConfiguration _configuration;
        private readonly IHttpContextAccessor _httpContextAccessor;
        private readonly PublicVariables _publicVariables;
		/// <summary>
		/// Both actions send through this one injected client and set no headers or timeout of
		/// their own, so the client's registered configuration governs every call.
		/// </summary>
		private readonly HttpClient _httpClient;

		/// <summary>
		/// Methods to handle orders from the cloud service.
		/// </summary>
		/// <param name="logger">The logger<see cref="ILogger{OrdersController}"/></param>
		/// <param name="configuration">The configuration<see cref="IConfiguration"/></param>
		/// <param name="httpContextAccessor">The httpContextAccessor<see cref="IHttpContextAccessor"/></param>
		/// <param name="publicVariables">The publicVariables<see cref="PublicVariables"/></param>
		/// <param name="httpClient">The httpClient<see cref="HttpClient"/></param>
		public BackendController(ILogger<OrdersController> logger, IConfiguration configuration, IHttpContextAccessor httpContextAccessor, PublicVariables publicVariables, HttpClient httpClient)
		{
			_logger = logger;
			_configuration = configuration;
			_httpContextAccessor = httpContextAccessor;
			_publicVariables = publicVariables;
			_httpClient = httpClient;
		}


		/// <summary>
		/// Sends a notification through the backend.
		/// </summary>
		/// <param name="jsonBody">JSON body with the notification</param>
		[HttpPost("notification/send", Name = "Envio de Notificaciones")]
		[Produces("application/json")]
		public async Task<IActionResult> PostNotificationsSend([FromBody] JsonElement jsonBody)
		{
			// Validar y limpiar la URL base
			string baseUrl = _configuration["BackendUrl"] ?? "http://localhost:8080";
			// TrimEnd drops every trailing slash, so a configured base ending in "/" or "//" is
			// cut back before "/api/notification/send" is appended, leaving exactly one slash at
			// the join.
			baseUrl = baseUrl.TrimEnd('/'); // Eliminar barra al final si existe
			var requestUrl = baseUrl + "/api/notification/send";

			// For an object or array body, JsonElement.ToString returns its JSON text, so the
			// payload is forwarded as received and declared as UTF-8 JSON.
			var jsonContent = new StringContent(jsonBody.ToString(), Encoding.UTF8, "application/json");

			try
			{
				// A non-success status from the backend still returns normally here and is relayed
				// below; only transport-level failures reach the HttpRequestException handler.
				HttpResponseMessage response = await _httpClient.PostAsync(requestUrl, jsonContent);
				var responseContent = await response.Content.ReadAsStringAsync();

				// Configurar headers de respuesta (excluyendo restricciones)
				foreach (var header in response.Headers)
				{
					// Headers already on the outgoing response keep their value. A multi-valued
					// header is joined with commas, so Cache-Control values "no-cache" and
					// "no-store" arrive as "no-cache,no-store".
					if (!IsRestrictedHeader(header.Key) && !HttpContext.Response.Headers.ContainsKey(header.Key))
					{
						HttpContext.Response.Headers[header.Key] = string.Join(",", header.Value);
					}
				}

				// Content-Type and the other content headers live in a separate collection on
				// HttpResponseMessage, so they need this second pass.
				foreach (var header in response.Content.Headers)
				{
					if (!IsRestrictedHeader(header.Key) && !HttpContext.Response.Headers.ContainsKey(header.Key))
					{
						HttpContext.Response.Headers[header.Key] = string.Join(",", header.Value);
					}
				}

				// Retornar con el status code original
				try
				{
					// Reparsing lets MVC serialize the body as JSON instead of as a quoted string.
					// An empty or non-JSON body throws JsonException and takes the wrapper branch.
					var parsedContent = JsonSerializer.Deserialize<JsonElement>(responseContent);
					return StatusCode((int)response.StatusCode, parsedContent);
				}
				catch (JsonException)
				{
					// A plain-text reply such as OK with status 200 is sent on as {"content":"OK"}
					// with status 200.
					return StatusCode((int)response.StatusCode, new { content = responseContent });
				}
			}
			catch (HttpRequestException httpEx)
			{
				// Manejo específico de errores HTTP
				return StatusCode(StatusCodes.Status500InternalServerError, new { 
					error = "Error al comunicarse con el endpoint remoto (00)", 
					details = httpEx.Message,
				});
			}
		}

		/// <summary>
		/// Gets the accounts of a table.
		/// </summary>
		/// <param name="mesaNum">Table number</param>
		[HttpGet("cuenta/getAllCuentaByMesa/{mesaNum}", Name = "Cuentas por mesa")]
		[Produces("application/json")]
		public async Task<IActionResult> GetOrderByTable(string mesaNum)
		{
			// Validar y limpiar la URL base
			string baseUrl = _configuration["BackendUrl"] ?? "http://localhost:8080";
			baseUrl = baseUrl.TrimEnd('/'); // Eliminar barra al final si existe
			// Escaping keeps the table number a single path segment: "12/A" is sent as "12%2FA".
			var requestUrl = baseUrl + "/api/cuenta/getAllCuentaByMesa/"+ Uri.EscapeDataString(mesaNum);

			try
			{
				HttpResponseMessage response = await _httpClient.GetAsync(requestUrl);
				var responseContent = await response.Content.ReadAsStringAsync();

				// Configurar headers de respuesta (excluyendo restricciones)
				foreach (var header in response.Headers)
				{
					if (!IsRestrictedHeader(header.Key) && !HttpContext.Response.Headers.ContainsKey(header.Key))
					{
						HttpContext.Response.Headers[header.Key] = string.Join(",", header.Value);
					}
				}

				foreach (var header in response.Content.Headers)
				{
					if (!IsRestrictedHeader(header.Key) && !HttpContext.Response.Headers.ContainsKey(header.Key))
					{
						HttpContext.Response.Headers[header.Key] = string.Join(",", header.Value);
					}
				}

				// Retornar con el status code original
				try
				{
					var parsedContent = JsonSerializer.Deserialize<JsonElement>(responseContent);
					return StatusCode((int)response.StatusCode, parsedContent);
				}
				catch (JsonException)
				{
					return StatusCode((int)response.StatusCode, new { content = responseContent });
				}
			}
			catch (HttpRequestException httpEx)
			{
				// Manejo específico de errores HTTP
				return StatusCode(StatusCodes.Status500InternalServerError, new { 
					error = "Error al comunicarse con el endpoint remoto (01)", 
					details = httpEx.Message,
				});
			}
		}
		
		/// <summary>
		/// Determina si un header está restringido (no debe copiarse directamente)
		/// </summary>
		private static bool IsRestrictedHeader(string headerName)
		{
			// These are connection-level headers that describe the hop to the backend. The array
			// is rebuilt on each call and matched case-insensitively, so "transfer-encoding" is
			// rejected as well.
			var restrictedHeaders = new[]
			{
				HeaderNames.TransferEncoding,
				HeaderNames.ContentLength,
				HeaderNames.Connection,
				HeaderNames.KeepAlive,
				"Proxy-Authenticate",
				"Proxy-Authorization",
				"TE",
				"Trailer",
				"Upgrade"
			};

			return restrictedHeaders.Contains(headerName, StringComparer.OrdinalIgnoreCase);
		}
	}
}
