/*
 * Reads active employees from the POS database and checks that the database answers. The two empty
 * classes only carry their interfaces.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using VallaRix.Interfaces;
using VallaRix.Models;

namespace VallaRix.Services;

public class EmployeesOnlineOrders : OnlineOrdersService, IEmployeesOnlineOrders
{
    public EmployeesOnlineOrders(ILogger<EmployeesOnlineOrders> logger, IConfiguration configuration) : base(logger, configuration)
    {
    }

    /// <summary>
    /// id is passed to LIKE as given, so "%" lists all and "1%" lists those starting with 1. A null
    /// id matches no row.
    /// </summary>
    public Task<List<Employee>> ReadEmployeesAsync(string id) =>
        ReadAsync(PdvConnection(), "SELECT [PdvEmp_Cve], [PdvEmp_Nom], [PdvEmp_Pue] FROM [dbo].[PdvEmp] WHERE [PdvEmp_Act] = 1 AND [PdvEmp_Cve] LIKE @Id ORDER BY [PdvEmp_Cve];",
            reader => new Employee { Id = reader.GetString(0), Name = reader.GetString(1), Position = reader[2] as string },
            ("@Id", id));
}

public class MaintenanceOnlineOrders : OnlineOrdersService, IMaintenanceOnlineOrders
{
    public MaintenanceOnlineOrders(ILogger<MaintenanceOnlineOrders> logger, IConfiguration configuration) : base(logger, configuration)
    {
    }

    /// <summary>
    /// ReadAsync returns null only when the database fails, so a list, even an empty one, means it
    /// answered.
    /// </summary>
    public async Task<bool> ReadBDPdvAsync() => (await ReadAsync(PdvConnection(), "SELECT 1;", reader => 1)) != null;
}

public class PlusOnlineOrders : IPlusOnlineOrders
{
}

public class CategoriesOnlineOrders : ICategoriesOnlineOrders
{
}
