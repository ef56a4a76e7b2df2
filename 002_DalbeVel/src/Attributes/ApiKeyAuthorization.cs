using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;

namespace DalbeVel.Attributes;

/// <summary>
/// Lets a request through only when its x-api-key header holds the configured ApiKey: 401 without
/// the header, 403 with another key.
/// </summary>
[AttributeUsage(AttributeTargets.Class | AttributeTargets.Method)]
public class ApiKeyAuthorization : Attribute, IAuthorizationFilter
{
    private const string ApiKeyHeaderName = "x-api-key";

    public void OnAuthorization(AuthorizationFilterContext context)
    {
        if (!context.HttpContext.Request.Headers.TryGetValue(ApiKeyHeaderName, out var apiKey))
        {
            context.Result = new ContentResult { StatusCode = StatusCodes.Status401Unauthorized, Content = "Api Key was not provided" };
            return;
        }

        var configuration = context.HttpContext.RequestServices.GetRequiredService<IConfiguration>();
        if (configuration["ApiKey"] != apiKey.ToString())
        {
            context.Result = new ContentResult { StatusCode = StatusCodes.Status403Forbidden, Content = "Api Key is not valid" };
        }
    }
}
