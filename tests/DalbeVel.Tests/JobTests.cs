/*
 * Each test calls one route group or service of the running API, over HTTP or from a DI scope, and
 * checks the answer against PosData.sql or against BDOrders_Pdv, the database the API creates at
 * start. All classes share one API and database, so each test posts orders under its own name,
 * like E-1 or L-1. Tests look them up by uniqueId or with Contains rather than counting.
 */
using System.Net;
using System.Net.Http.Json;
using System.Net.WebSockets;
using System.Text;
using System.Text.Json;
using Microsoft.Extensions.DependencyInjection;
using VallaRix.Classes;
using VallaRix.Interfaces;

/// <summary>One test a job of the API, through Program as it joins the controllers.</summary>
[Collection("api")]
public class JobTests(ApiFixture api)
{
    /// <summary>
    /// For a number ToString keeps the JSON text, so a price of 25.50 reads "25.50"; for a string
    /// it gives the value without quotes.
    /// </summary>
    private static string Text(JsonElement element, string name) => element.GetProperty(name).ToString();

    [Fact]
    public async Task StartServesSwaggerUiAndBothDocuments()
    {
        // This client sends no key, and the Swagger page and documents still answer.
        var client = api.Factory.CreateClient();
        Assert.Contains("swagger-ui", await client.GetStringAsync("/index.html"));
        Assert.Contains("/api/v1/orders/localorders/{uniqueid}/status", await client.GetStringAsync("/swagger/v1/openapiV3.json"));
        Assert.Contains("\"swagger\": \"2.0\"", await client.GetStringAsync("/swagger/v1/swaggerV2.json"));
    }

    [Fact]
    public async Task StartCreatesTheOrdersDatabaseWithItsTables()
    {
        Assert.Equal(4, await api.Scalar("BDOrders_Pdv", "SELECT COUNT(*) FROM INFORMATION_SCHEMA.TABLES"));
        Assert.Equal(2, await api.Scalar("BDOrders_Pdv", "SELECT COUNT(*) FROM [ordertype]"));
        using var scope = api.Factory.Services.CreateScope();
        // Answers true again once the database exists, and the service is resolved within a scope.
        Assert.True(await scope.ServiceProvider.GetRequiredService<IDbOrdersOperations>().CheckCreateBdOrdersAsync());
    }

    [Fact]
    public async Task PlusListsActiveProductsByNumberAndExtraCharges()
    {
        // Product 103 is missing from the plain list and answers 404 by number, while mods=1 lists
        // three entries against two.
        Assert.Equal(["100", "101"], (await api.GetJson("api/v1/plus")).EnumerateArray().Select(p => Text(p, "plu")));
        Assert.Equal(3, (await api.GetJson("api/v1/plus?mods=1")).GetArrayLength());
        var plu = (await api.GetJson("api/v1/plus/100"))[0];
        Assert.Equal("Cafe", Text(plu, "description"));
        Assert.Equal("25.50", Text(plu, "price"));
        await api.GetJson("api/v1/plus/103", HttpStatusCode.NotFound);
        Assert.Equal("900", Text((await api.GetJson("api/v1/specialplus"))[0], "plu"));
    }

    [Fact]
    public async Task CategoriesSubCategoriesAndProductsOfACategory()
    {
        Assert.Equal("BEB", Text((await api.GetJson("api/v1/plus/categories"))[0], "plu"));
        Assert.Equal("CAL", Text((await api.GetJson("api/v1/plus/sub-categories"))[0], "plu"));
        // The last segment 0 yields only product 100 of BEB, while 20 yields 404.
        Assert.Equal("100", Text((await api.GetJson("api/v1/plus/categories/BEB/0")).EnumerateArray().Single(), "plu"));
        await api.GetJson("api/v1/plus/categories/BEB/20", HttpStatusCode.NotFound);
    }

    [Fact]
    public async Task EmployeesByNumberAndTheirAcceptedOrders()
    {
        Assert.Equal("Ana", Text((await api.GetJson("api/v1/employees")).EnumerateArray().Single(), "name"));
        Assert.Equal("Mesera", Text((await api.GetJson("api/v1/employees/7"))[0], "position"));
        await api.GetJson("api/v1/employees/8", HttpStatusCode.NotFound);

        var (_, uniqueId) = await api.PostOrder("E-1");
        // Accepting with status 1 and server 7 is what puts E-1 among employee 7's orders, and the
        // reply itself is not checked.
        using var accepted = await api.Client().PatchAsJsonAsync($"api/v1/orders/localorders/{uniqueId}/status", new { Status = 1, Server = "7" });
        Assert.Contains((await api.GetJson("api/v1/employees/7/orders")).EnumerateArray(), o => Text(o, "order") == "E-1");
    }

    [Fact]
    public async Task OrderCaptureStoresTheOrderAndLogsRequestAndResponse()
    {
        using var response = await api.Client().PostAsJsonAsync("api/v1/orders", ApiFixture.Ticket("W-1", "100", "101"));
        var reply = await response.Content.ReadFromJsonAsync<JsonElement>();
        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        Assert.Equal("W-1", Text(reply, "order"));
        var folio = Text(reply, "folio");
        // Scalar returns the boxed column value, so 200 here matches only an int column.
        Assert.Equal(200, await api.Scalar("BDOrders_Pdv", "SELECT [statuscode] FROM [orderlog] WHERE [folio] = @Folio", ("@Folio", folio)));
        Assert.Equal("/api/v1/orders", await api.Scalar("BDOrders_Pdv", "SELECT [endpoint] FROM [orderlog] WHERE [folio] = @Folio", ("@Folio", folio)));
    }

    [Fact]
    public async Task LocalOrdersFilteredAndReadById()
    {
        var (folio, uniqueId) = await api.PostOrder("L-1");
        var order = (await api.GetJson($"api/v1/orders/localorders/{uniqueId}")).EnumerateArray().Single();
        // The total matches the ticket's 85.5 SubTotal, written 85.50, not the 20 its two lines at
        // 10 each would sum to.
        Assert.Equal(("L-1", "85.50", folio), (Text(order, "order"), Text(order, "total"), Text(order, "id")));
        Assert.Contains((await api.GetJson("api/v1/orders/localorders?status=0")).EnumerateArray(), o => Text(o, "order") == "L-1");
        // An empty filter result is 404, while an unknown uniqueId is 204 with no body.
        await api.GetJson("api/v1/orders/localorders?server=nobody", HttpStatusCode.NotFound);
        await api.GetJson($"api/v1/orders/localorders/{Guid.NewGuid()}", HttpStatusCode.NoContent);
    }

    [Fact]
    public async Task StatusChangeByPatchAndPut()
    {
        var (_, uniqueId) = await api.PostOrder("S-1");
        var client = api.Client();
        using var patched = await client.PatchAsJsonAsync($"api/v1/orders/localorders/{uniqueId}/status", new { Status = 2, Server = "9" });
        using var put = await client.PutAsJsonAsync($"api/v1/orders/localorders/{uniqueId}/status", new { Status = 3, Server = "9" });
        Assert.Equal((HttpStatusCode.OK, HttpStatusCode.OK), (patched.StatusCode, put.StatusCode));
        var order = (await api.GetJson($"api/v1/orders/localorders/{uniqueId}"))[0];
        // The later PUT wins with status 3, and server 9 comes from both calls. acceptedDate is
        // set although status 1 was never sent.
        Assert.Equal(("3", "9"), (Text(order, "orderStatus"), Text(order, "server")));
        Assert.NotEqual(JsonValueKind.Null, order.GetProperty("acceptedDate").ValueKind);
    }

    [Fact]
    public async Task PresetsOfBothBoardsAndTheirCatalog()
    {
        var key = (await api.GetJson("api/v1/presets/T1")).EnumerateArray().Single();
        Assert.Equal(("100", "#FF0000"), (Text(key, "plu"), Text(key, "color")));
        Assert.Equal("101", Text((await api.GetJson("api/v1/presets/secondboard/T1"))[0], "plu"));
        Assert.Equal("Desayunos", Text((await api.GetJson("api/v1/presets/catalog"))[0], "description"));
        // An unknown board gives an empty array with 200, unlike the 404 of unknown products.
        Assert.Equal(0, (await api.GetJson("api/v1/presets/catalog/T9")).GetArrayLength());
    }

    [Fact]
    public async Task StoreHoursAndStatusWhileOpen()
    {
        // Holds only while the shared settings leave the store open, and RuleTests changes them
        // only inside With.
        Assert.Equal("08:00:00", Text(await api.GetJson("api/v1/store"), "openHours"));
        Assert.Equal("The store is currently open.", Text(await api.GetJson("api/v1/store/status"), "message"));
        Assert.Equal("The store is currently open.", Text(await api.GetJson("api/status"), "message"));
    }

    [Fact]
    public async Task MaintenanceVersionConnectionAndUpdateCheck()
    {
        var client = api.Client();
        Assert.StartsWith("Version: 1.0.0.0", await client.GetFromJsonAsync<string>("api/v1/maintenance/version"));
        // The reply is the connection string with Server renamed to Data Source and the password
        // entry dropped.
        Assert.Equal(api.Sql.ConnectionString.Replace("Server", "Data Source").Replace("Password=standin;", ""), await client.GetFromJsonAsync<string>("api/v1/maintenance/conn"));
        using var updates = ApiFixture.Serve(request => request.Url.AbsolutePath == "/files/33" ? "[{\"version\":\"1.0.0.0\",\"enabled\":1}]" : "[]", out var url);
        // Api:Url is pointed at a local server whose /files/33 list holds the running version, so
        // the check finds no newer one.
        await api.With(async () => Assert.Equal("Tiene la ultima version: 1.0.0.0", await client.GetFromJsonAsync<string>("api/v1/maintenance/update")), ("Api:Url", url));
    }

    [Fact]
    public async Task BackendProxyPassesNotificationsAndTableAccounts()
    {
        // The backend echoes the path and body it received, so each assertion shows what the proxy
        // forwarded.
        using var backend = ApiFixture.Serve(request => JsonSerializer.Serialize(new { path = request.Url.AbsolutePath, body = new StreamReader(request.InputStream).ReadToEnd() }), out var url);
        await api.With(async () =>
        {
            using var sent = await api.Client().PostAsJsonAsync("api/notification/send", new { text = "hola" });
            var echo = await sent.Content.ReadFromJsonAsync<JsonElement>();
            Assert.Equal(("/api/notification/send", "{\"text\":\"hola\"}"), (Text(echo, "path"), Text(echo, "body")));
            Assert.Equal("/api/cuenta/getAllCuentaByMesa/5", Text(await api.GetJson("api/cuenta/getAllCuentaByMesa/5"), "path"));
            // The table name Barra #1 stays escaped: %20 and %23 reach the backend as sent, not
            // decoded.
            Assert.Equal("/api/cuenta/getAllCuentaByMesa/Barra%20%231", Text(await api.GetJson("api/cuenta/getAllCuentaByMesa/Barra%20%231"), "path"));
        }, ("BackendUrl", url));
    }

    [Fact]
    public async Task WebSocketPassesEachMessageToEveryOpenSocket()
    {
        // Connects to the Kestrel port directly, since WebSockets need the real socket.
        var uri = new Uri($"ws://127.0.0.1:{api.Port}/ws");
        using var first = new ClientWebSocket();
        using var second = new ClientWebSocket();
        await first.ConnectAsync(uri, default);
        await Send(first, "uno");
        // The sender gets its own message back.
        Assert.Equal("uno", await Receive(first));
        await second.ConnectAsync(uri, default);
        await Send(second, "dos");
        // With two sockets open, the second's message reaches both.
        Assert.Equal(("dos", "dos"), (await Receive(second), await Receive(first)));
    }

    [Fact]
    public async Task TableSynchronizerAddsTheColumnsThatThePosTableHas()
    {
        using var scope = api.Factory.Services.CreateScope();
        var synchronizer = scope.ServiceProvider.GetRequiredService<TableSynchronizer>();
        await synchronizer.EnsureTableStructureAsync("ordertype");
        await synchronizer.EnsureTableStructureAsync("PdvNot");
        // Each column's type with its length (-1: max), or a decimal's with its scale.
        var types = new List<object>();
        // ISNULL takes the length when the type has one and the scale otherwise, so a decimal with
        // scale 4 reads decimal(4).
        foreach (var (table, column) in new[] { ("ordertype", "printer"), ("ordertype", "notes"), ("ordertype", "price"), ("PdvNot", "PdvNot_Cve"), ("PdvNot", "PdvNot_Txt"), ("PdvNot", "PdvNot_Imp"), ("PdvNot", "PdvNot_Cod") })
            types.Add(await api.Scalar("BDOrders_Pdv", "SELECT DATA_TYPE + '(' + CAST(ISNULL(CHARACTER_MAXIMUM_LENGTH, NUMERIC_SCALE) AS VARCHAR) + ')' FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME = @Table AND COLUMN_NAME = @Column", ("@Table", table), ("@Column", column)));
        Assert.Equal(["nvarchar(50)", "nvarchar(-1)", "decimal(4)", "char(3)", "nvarchar(-1)", "decimal(4)", "nchar(2)"], types);
    }

    /// <summary>
    /// Sends the whole text as one final frame.
    /// </summary>
    private static Task Send(WebSocket socket, string text) => socket.SendAsync(Encoding.UTF8.GetBytes(text), WebSocketMessageType.Text, true, default);

    private static async Task<string> Receive(WebSocket socket)
    {
        var buffer = new byte[1024];
        // Reads a single receive of at most 1024 bytes and gives up after 5 seconds, so a missing
        // broadcast fails the test instead of hanging it.
        var result = await socket.ReceiveAsync(buffer, new CancellationTokenSource(5000).Token);
        return Encoding.UTF8.GetString(buffer, 0, result.Count);
    }
}
