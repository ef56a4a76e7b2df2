using Microsoft.Data.SqlClient;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;

namespace VallaRix.Services;

/// <summary>
/// Connections to the POS database (PdvDbName) and the orders database (OrdersDbName), built as
/// DbOrdersOperations builds them, and the read that every service does.
/// </summary>
public abstract class OnlineOrdersService
{
    protected readonly ILogger _logger;
    protected readonly IConfiguration _configuration;

    protected OnlineOrdersService(ILogger logger, IConfiguration configuration)
    {
        _logger = logger;
        _configuration = configuration;
    }

    protected SqlConnection PdvConnection() => Connection(_configuration["PdvDbName"] ?? "BdPdv");

    protected SqlConnection OrdersConnection() => Connection(_configuration["OrdersDbName"] ?? "BDOrders_Pdv");

    private SqlConnection Connection(string databaseName) =>
        new(_configuration["ConnectionStrings:MSSqlConnection"].TrimEnd(';') + ";Database=" + databaseName);

    /// <summary>
    /// Runs a query with its parameters and maps each row; null when the database fails, which
    /// the controllers answer with 500.
    /// </summary>
    protected Task<List<T>> ReadAsync<T>(SqlConnection connection, string sql, Func<SqlDataReader, T> map, params (string Name, object Value)[] parameters) =>
        RunAsync(connection, sql, parameters, async command =>
        {
            await using var reader = await command.ExecuteReaderAsync();
            var list = new List<T>();
            while (await reader.ReadAsync())
                list.Add(map(reader));
            return list;
        });

    /// <summary>Runs a statement; the rows it touched, or null when the database fails.</summary>
    protected Task<int?> ExecuteAsync(SqlConnection connection, string sql, params (string Name, object Value)[] parameters) =>
        RunAsync<int?>(connection, sql, parameters, async command => await command.ExecuteNonQueryAsync());

    private async Task<T> RunAsync<T>(SqlConnection connection, string sql, (string Name, object Value)[] parameters, Func<SqlCommand, Task<T>> run)
    {
        try
        {
            await using (connection)
            {
                await using var command = new SqlCommand(sql, connection);
                foreach (var (name, value) in parameters)
                    command.Parameters.AddWithValue(name, value ?? DBNull.Value);
                await connection.OpenAsync();
                return await run(command);
            }
        }
        catch (Exception ex)
        {
            _logger.LogCritical(ex, "{Service} - {ex}", GetType().Name, ex.Message);
            return default;
        }
    }
}
