using Microsoft.OpenApi.Models;
using Swashbuckle.AspNetCore.SwaggerGen;

namespace DalbeVel.Filters;

/// <summary>
/// Lists the document's tags, and so the groups of the Swagger UI, in alphabetical order.
/// </summary>
public class OrderTagsDocumentFilter : IDocumentFilter
{
    public void Apply(OpenApiDocument swaggerDoc, DocumentFilterContext context)
    {
        swaggerDoc.Tags = swaggerDoc.Paths.Values
            .SelectMany(path => path.Operations.Values)
            .SelectMany(operation => operation.Tags)
            .Select(tag => tag.Name)
            .Distinct()
            .OrderBy(name => name, StringComparer.OrdinalIgnoreCase)
            .Select(name => new OpenApiTag { Name = name })
            .ToList();
    }
}

/// <summary>
/// Documents the answer that the service itself gives to every operation while in maintenance mode.
/// </summary>
public class AddSwaggerServiceFilter : IOperationFilter
{
    public void Apply(OpenApiOperation operation, OperationFilterContext context)
    {
        operation.Responses.TryAdd("503", new OpenApiResponse { Description = "Service is undergoing maintenance" });
    }
}
