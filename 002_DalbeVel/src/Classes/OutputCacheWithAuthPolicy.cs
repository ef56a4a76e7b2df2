using Microsoft.AspNetCore.OutputCaching;

namespace DalbeVel.Classes;

/// <summary>
/// Output-cache policy for endpoints called with the API key: caches successful GET and HEAD
/// answers, which the default policy skips for authenticated requests, apart for each key.
/// </summary>
public sealed class OutputCacheWithAuthPolicy : IOutputCachePolicy
{
    public static readonly OutputCacheWithAuthPolicy Instance = new();

    private OutputCacheWithAuthPolicy()
    {
    }

    ValueTask IOutputCachePolicy.CacheRequestAsync(OutputCacheContext context, CancellationToken cancellation)
    {
        var request = context.HttpContext.Request;
        var attemptOutputCaching = HttpMethods.IsGet(request.Method) || HttpMethods.IsHead(request.Method);
        context.EnableOutputCaching = true;
        context.AllowCacheLookup = attemptOutputCaching;
        context.AllowCacheStorage = attemptOutputCaching;
        context.AllowLocking = true;
        context.CacheVaryByRules.QueryKeys = "*";
        context.CacheVaryByRules.HeaderNames = "x-api-key";
        return ValueTask.CompletedTask;
    }

    ValueTask IOutputCachePolicy.ServeFromCacheAsync(OutputCacheContext context, CancellationToken cancellation) => ValueTask.CompletedTask;

    ValueTask IOutputCachePolicy.ServeResponseAsync(OutputCacheContext context, CancellationToken cancellation)
    {
        if (context.HttpContext.Response.StatusCode != StatusCodes.Status200OK)
        {
            context.AllowCacheStorage = false;
        }

        return ValueTask.CompletedTask;
    }
}
