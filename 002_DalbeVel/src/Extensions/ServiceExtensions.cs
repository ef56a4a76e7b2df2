/*
 * Registers a CORS policy named "CorsPolicy" that allows any origin, method and header; it applies
 * only where that name is used.
 */
namespace DalbeVel.Extensions;

public static class ServiceExtensions
{
	//Esto es para desarrollo local ya que en produccion siempre se habilita en IIS/Azure/nginx
	public static void ConfigureCors(this IServiceCollection services)
	{
		services.AddCors(options =>
		{
			options.AddPolicy("CorsPolicy",
				builder => builder.AllowAnyOrigin()
					.AllowAnyMethod()
					.AllowAnyHeader());
		});
	}
}
