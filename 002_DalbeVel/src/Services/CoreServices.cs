using LordaTec_SiePdv_Online_Orders_PublicVariables;
using LordaTec_SiePdv_Online_Orders_PublicVariables.Interfaces;
using LordaTec_SiePdv_Online_Orders_PublicVariables.Models;
using DalbeVel.Classes;
using DalbeVel.Interfaces;
using VallaRix.Classes;
using VallaRix.Interfaces;
using VallaRix.Models;
using VallaRix.Services;

namespace DalbeVel.Services;

public static class CoreServices
{
    /// <summary>
    /// Registers what the controllers and the data library take.
    /// </summary>
    public static IServiceCollection ConfigureCoreServices(this IServiceCollection services)
    {
        services.AddHttpContextAccessor();
        services.AddScoped(serviceProvider => serviceProvider.GetRequiredService<IHttpClientFactory>().CreateClient());
        services.AddOptions<StoreHoursOptions>().BindConfiguration(StoreHoursOptions.StoreHours);
        services.AddSingleton<PublicVariables>();
        services.AddSingleton<IUpdateApp, UpdateApp>();
        services.AddScoped<IContextService, ContextService>();
        services.AddScoped<IBackendPdvOnlineOrders, BackendPdvOnlineOrders>();
        services.AddScoped<IEmployeesOnlineOrders, EmployeesOnlineOrders>();
        services.AddScoped<IOrdersOnlineOrders, OrdersOnlineOrders>();
        services.AddScoped<ILogOnlineOrders, LogOnlineOrders>();
        services.AddScoped<IMaintenanceOnlineOrders, MaintenanceOnlineOrders>();
        services.AddScoped<IPlusOnlineOrders, PlusOnlineOrders>();
        services.AddScoped<ICategoriesOnlineOrders, CategoriesOnlineOrders>();
        services.AddScoped<IDbOrdersOperations, DbOrdersOperations>();
        services.AddScoped<TableSynchronizer>();
        services.AddTransient<MailGlobalScheduler>();
        return services;
    }

    /// <summary>
    /// Writes the start line to the log and creates the orders database and its tables.
    /// </summary>
    public static async Task ExtendedAppConfigurationAsync(this WebApplication app)
    {
        var buildVersion = new BuildVersion().GetBuildVersionData().Split("|");
        var exeName = app.Configuration["AppName"] ?? Path.GetFileNameWithoutExtension(Environment.ProcessPath);
        app.Logger.LogInformation("////===-===-=== Starting {AppName} v{Version} {BuildDate} ===-===-===\\\\\\\\", exeName, buildVersion[0], buildVersion[1]);

        using var scope = app.Services.CreateScope();
        await scope.ServiceProvider.GetRequiredService<IDbOrdersOperations>().CheckCreateBdOrdersAsync();
    }
}
