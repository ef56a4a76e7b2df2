using Microsoft.AspNetCore.Mvc.Filters;
using LordaTec_SiePdv_Online_Orders_PublicVariables.Interfaces;

namespace DalbeVel.Filters;

/// <summary>
/// Fills the request's IContextService before each action: session id, client address, path and
/// the SQL Server connection.
/// </summary>
public class SetContextFilter : IActionFilter
{
    private readonly IContextService _contextService;
    private readonly IConfiguration _configuration;

    public SetContextFilter(IContextService contextService, IConfiguration configuration)
    {
        _contextService = contextService;
        _configuration = configuration;
    }

    public void OnActionExecuting(ActionExecutingContext context)
    {
        var httpContext = context.HttpContext;
        _contextService.Guid = httpContext.TraceIdentifier;
        _contextService.Ip = httpContext.Connection.RemoteIpAddress?.ToString() ?? string.Empty;
        _contextService.Path = httpContext.Request.Path;
        _contextService.MsSqlConn = _configuration["ConnectionStrings:MSSqlConnection"] ?? string.Empty;
    }

    public void OnActionExecuted(ActionExecutedContext context)
    {
    }
}
