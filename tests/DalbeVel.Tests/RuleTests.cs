/*
 * Checks the rules that stand before every route: the API key, store days and hours, maintenance
 * mode and the order of configuration sources. It also checks the status codes of failed orders
 * and failures of the POS database and the backend. Most tests change settings of the running API
 * through With, so each override is undone even when an assertion fails.
 */
using System.Net;
using System.Net.Http.Json;
using System.Text.Json;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

/// <summary>The rules that the routes rest on, and their error paths.</summary>
[Collection("api")]
public class RuleTests(ApiFixture api)
{
    [Fact]
    public async Task ApiKeyMissingIs401AndWrongIs403()
    {
        var client = api.Factory.CreateClient();
        Assert.Equal(HttpStatusCode.Unauthorized, (await client.GetAsync("api/v1/plus")).StatusCode);
        client.DefaultRequestHeaders.Add("x-api-key", "wrong");
        Assert.Equal(HttpStatusCode.Forbidden, (await client.GetAsync("api/v1/plus")).StatusCode);
    }

    [Fact]
    public async Task StoreOutsideItsDaysOrHoursIs503()
    {
        var now = DateTime.Now;
        // Opening and closing both at 00:00 leaves no open time, so even the products route
        // answers 503. In the next call, run at 14:30 for instance, the store opens at 13:30 and
        // closes at 12:30.
        await api.With(() => api.GetJson("api/v1/plus", HttpStatusCode.ServiceUnavailable),
            ("StoreHours:UseOpenCloseDaysHours", "true"), ("StoreHours:OpenHours", "00:00"), ("StoreHours:CloseHours", "00:00"));
        // Hours that close before they open run past midnight: open now, whatever the time.
        await api.With(() => api.GetJson("api/v1/plus"),
            ("StoreHours:UseOpenCloseDaysHours", "true"), ("StoreHours:OpenHours", now.AddHours(-1).ToString("HH:mm")), ("StoreHours:CloseHours", now.AddHours(-2).ToString("HH:mm")));
        // Every OpenDays entry from 0 to 6 is set to tomorrow's name, Tuesday on a Monday, so
        // today is on no list.
        var otherDays = Enumerable.Range(0, 7).Select(i => ($"StoreHours:OpenDays:{i}", now.AddDays(1).DayOfWeek.ToString()));
        // A collection expression builds the params array from the switch and the seven days.
        await api.With(() => api.GetJson("api/v1/store/status", HttpStatusCode.ServiceUnavailable),
            [("StoreHours:UseOpenCloseDaysHours", "true"), .. otherDays]);
    }

    [Fact]
    public Task MaintenanceModeAnswers503() => api.With(async () =>
    {
        // A valid key and the maintenance route itself are still refused while MaintenanceMode is
        // true.
        using var response = await api.Client().GetAsync("api/v1/maintenance/version");
        Assert.Equal(HttpStatusCode.ServiceUnavailable, response.StatusCode);
        Assert.Contains("maintenance", await response.Content.ReadAsStringAsync());
    }, ("MaintenanceMode", "true"));

    [Fact]
    public void EnvironmentVariablesOverrideTheEnvironmentSettingsFile()
    {
        // A fresh content root holds a copy of the repository's appsettings.json and a Production
        // file that turns maintenance off.
        var root = Directory.CreateDirectory(Path.Combine(api.Sql.DataPath, "api")).FullName;
        File.Copy(Path.Combine(SqlStandIn.RepoRoot, "002_DalbeVel", "appsettings.json"), Path.Combine(root, "appsettings.json"));
        File.WriteAllText(Path.Combine(root, "appsettings.Production.json"), "{\"MaintenanceMode\": false}");
        Environment.SetEnvironmentVariable("MaintenanceMode", "true");
        try
        {
            // Derived from the shared factory but with its own host. The variable is cleared in
            // finally so other tests stay out of maintenance.
            using var factory = api.Factory.WithWebHostBuilder(builder => builder.UseContentRoot(root).UseEnvironment("Production"));
            Assert.True(factory.Services.GetRequiredService<IConfiguration>().GetValue<bool>("MaintenanceMode"));
        }
        finally { Environment.SetEnvironmentVariable("MaintenanceMode", null); }
    }

    [Fact]
    public async Task OrderStatusMapsToTheHttpStatus()
    {
        var client = api.Client();
        // Ticket, unlike PostOrder, adds no default lines, so [] sends an order with none.
        using var noLines = await client.PostAsJsonAsync("api/v1/orders", ApiFixture.Ticket("R-1", []));
        using var unknownPlu = await client.PostAsJsonAsync("api/v1/orders", ApiFixture.Ticket("R-2", "100", "555"));
        using var inactivePlu = await client.PostAsJsonAsync("api/v1/orders", ApiFixture.Ticket("R-3", "103"));
        using var unknownOrder = await client.PatchAsJsonAsync($"api/v1/orders/localorders/{Guid.NewGuid()}/status", new { Status = 1, Server = "7" });
        Assert.Equal(HttpStatusCode.BadRequest, noLines.StatusCode);
        // Unknown products and orders share 404, and only the missing lines give 400.
        Assert.Equal((HttpStatusCode.NotFound, HttpStatusCode.NotFound, HttpStatusCode.NotFound), (unknownPlu.StatusCode, inactivePlu.StatusCode, unknownOrder.StatusCode));
        Assert.Contains("555", (await unknownPlu.Content.ReadFromJsonAsync<JsonElement>()).GetProperty("msg").GetString());
    }

    [Fact]
    public Task PosDatabaseDownIsReported() => api.With(async () =>
    {
        // PdvDbName is changed on the running host, so these 500s show the name is read per
        // request.
        Assert.Equal("The store is currently down.", (await api.GetJson("api/status", HttpStatusCode.InternalServerError)).GetProperty("message").GetString());
        Assert.Equal("The store is currently down.", (await api.GetJson("api/v1/store/status", HttpStatusCode.InternalServerError)).GetProperty("message").GetString());
        await api.GetJson("api/v1/employees", HttpStatusCode.InternalServerError);
        using var order = await api.Client().PostAsJsonAsync("api/v1/orders", ApiFixture.Ticket("D-1", "100"));
        Assert.Equal(HttpStatusCode.InternalServerError, order.StatusCode);
    }, ("PdvDbName", "BdMissing"));

    [Fact]
    public async Task BackendUnreachableIs500()
    {
        // The listener is closed right away, leaving a free port where nothing answers.
        ApiFixture.Serve(_ => "", out var url).Close();
        await api.With(async () =>
        {
            var answer = await api.GetJson("api/cuenta/getAllCuentaByMesa/5", HttpStatusCode.InternalServerError);
            // This error text, with its (01), is what the proxy sends when the backend cannot be
            // reached.
            Assert.Equal("Error al comunicarse con el endpoint remoto (01)", answer.GetProperty("error").GetString());
        }, ("BackendUrl", url));
    }
}
