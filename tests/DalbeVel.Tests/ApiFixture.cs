/*
 * Starts the API in-process on Kestrel at a free loopback port, with its connection string pointed
 * at the SqlStandIn server. Around it, tests get a keyed client, JSON reads that assert the
 * status, temporary setting overrides, direct SQL queries, order posting and small loopback HTTP
 * servers. ApiCollection makes xUnit build one ApiFixture for every class in the api collection
 * and run those classes one after another, so orders posted and settings changed are seen by all
 * of them.
 */
using System.Net;
using System.Net.Http.Json;
using System.Text.Json;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Data.SqlClient;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

/// <summary>
/// The API as Program.Main builds it, on the SQL Server stand-in with the POS schema and test data.
/// </summary>
public sealed class ApiFixture : IDisposable
{
    public SqlStandIn Sql { get; } = new("BdPdv=003_VallaRixClasses/sql/BdPdv.sql", "BdPdv=tests/DalbeVel.Tests/PosData.sql");

    internal WebApplicationFactory<Program> Factory { get; }

    /// <summary>Loopback port of the API, set as HttpPort for Program.Main to listen on.</summary>
    public int Port { get; } = FreePort();

    public ApiFixture()
    {
        // Set before the host is built so Program.Main reads it. The variable stays set for the
        // whole process.
        Environment.SetEnvironmentVariable("HttpPort", Port.ToString());
        Factory = new WebApplicationFactory<Program>()
            .WithWebHostBuilder(builder => builder.UseSetting("ConnectionStrings:MSSqlConnection", Sql.ConnectionString));
        Factory.UseKestrel();
        Factory.StartServer();
    }

    public IConfiguration Configuration => Factory.Services.GetRequiredService<IConfiguration>();

    /// <summary>A client that sends the configured API key.</summary>
    public HttpClient Client()
    {
        var client = Factory.CreateClient();
        client.DefaultRequestHeaders.Add("x-api-key", Configuration["ApiKey"]);
        return client;
    }

    public async Task<JsonElement> GetJson(string path, HttpStatusCode expected = HttpStatusCode.OK)
    {
        using var response = await Client().GetAsync(path);
        Assert.Equal(expected, response.StatusCode);
        var text = await response.Content.ReadAsStringAsync();
        // An empty body, such as a 204 answer, gives default, whose ValueKind is Undefined.
        return text.Length == 0 ? default : JsonDocument.Parse(text).RootElement;
    }

    /// <summary>Runs with settings changed for a while, as an edit of the settings file would.</summary>
    public async Task With(Func<Task> run, params (string Key, string Value)[] settings)
    {
        // Keys not yet set are saved as null, and the finally block puts every old value back even
        // when run throws.
        var before = settings.Select(s => (s.Key, Configuration[s.Key])).ToList();
        foreach (var (key, value) in settings) Configuration[key] = value;
        try { await run(); }
        finally { foreach (var (key, value) in before) Configuration[key] = value; }
    }

    public async Task<object> Scalar(string database, string sql, params (string Name, object Value)[] parameters)
    {
        // Database is appended as is, so ConnectionString has to end with a separator.
        await using var connection = new SqlConnection(Sql.ConnectionString + "Database=" + database);
        await connection.OpenAsync();
        await using var command = new SqlCommand(sql, connection);
        foreach (var (name, value) in parameters) command.Parameters.AddWithValue(name, value);
        // Gives the first column of the first row, boxed as its SQL type, so COUNT(*) comes back
        // as int.
        return await command.ExecuteScalarAsync();
    }

    /// <summary>Posts an order and finds its uniqueid among the local orders.</summary>
    public async Task<(string Folio, string UniqueId)> PostOrder(string order, params string[] plus)
    {
        using var response = await Client().PostAsJsonAsync("api/v1/orders", Ticket(order, plus.Length == 0 ? new[] { "100", "101" } : plus));
        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        var folio = (await response.Content.ReadFromJsonAsync<JsonElement>()).GetProperty("folio").GetString();
        // Single fails unless exactly one local order has the folio as its id.
        var stored = (await GetJson("api/v1/orders/localorders")).EnumerateArray().Single(o => o.GetProperty("id").GetInt64().ToString() == folio);
        return (folio, stored.GetProperty("uniqueId").GetString());
    }

    /// <summary>
    /// Sent with camelCase names. SubTotal and the payment stay 85.5 whatever the lines, each line
    /// priced 10.
    /// </summary>
    public static object Ticket(string order, params string[] plus) => new
    {
        Order = order, Server = "7", Cashier = "1", SubTotal = 85.5m, Tax = 0m, SalesType = "1", OrderType = "1",
        Plus = plus.Select(plu => new { plu, Description = "Linea " + plu, Quantity = 1m, UnitPrice = 10m }).ToArray(),
        Payments = new[] { new { Plu = "EF", UnitPrice = 85.5m } }
    };

    /// <summary>Serves one answer per request on a loopback port until disposed.</summary>
    public static HttpListener Serve(Func<HttpListenerRequest, string> answer, out string url)
    {
        url = $"http://127.0.0.1:{FreePort()}";
        var listener = new HttpListener();
        listener.Prefixes.Add(url + "/");
        listener.Start();
        _ = Task.Run(async () =>
        {
            while (listener.IsListening)
            {
                // Closing the listener makes this wait fail, which ends the discarded task.
                var context = await listener.GetContextAsync();
                var body = System.Text.Encoding.UTF8.GetBytes(answer(context.Request));
                context.Response.ContentType = "application/json";
                await context.Response.OutputStream.WriteAsync(body);
                context.Response.Close();
            }
        });
        return listener;
    }

    private static int FreePort()
    {
        var probe = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        var port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        return port;
    }

    public void Dispose()
    {
        // The host stops before its databases go away.
        Factory.Dispose();
        Sql.Dispose();
    }
}

[CollectionDefinition("api")]
public class ApiCollection : ICollectionFixture<ApiFixture>
{
}
