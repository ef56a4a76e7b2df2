/*
 * Keeps web-store orders in the orders database. SaveOnlineOrderAsync checks each PLU against the
 * POS and inserts the order, ReadLocalOrderAsync lists rows under optional filters, and
 * UpdateStatusLocalOrderV2Async sets status and server. Results are given as codes: 400 for bad
 * input, 404 for a missing PLU or order, 500 for a database failure and 200 for success.
 * LogOnlineOrders writes a request row to orderlog and later completes it with the response.
 */
using System.Text.Json;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using LordaTec_SiePdv_Online_Orders_PublicVariables.Interfaces;
using VallaRix.Interfaces;
using VallaRix.Models;

namespace VallaRix.Services;

/// <summary>
/// Orders of the web store: checked against the POS PLUs and kept in the orders database's
/// localorders table.
/// </summary>
public class OrdersOnlineOrders : OnlineOrdersService, IOrdersOnlineOrders
{
    private const string LocalOrderColumns = "SELECT [id], [uniqueid], [production], [order], [requestdate], [requestid], [orderstatus], [total], [clientid], [server], [accepteddate], [requestbody] FROM [localorders]";

    public OrdersOnlineOrders(ILogger<OrdersOnlineOrders> logger, IConfiguration configuration) : base(logger, configuration)
    {
    }

    public async Task<OrderResponse> SaveOnlineOrderAsync(OrderTicket orderTicket)
    {
        // A null ticket, a blank order number or no PLU lines give 400 before any database call.
        if (string.IsNullOrWhiteSpace(orderTicket?.Order) || orderTicket.Plus == null || orderTicket.Plus.Count == 0)
            return new OrderResponse { Status = 400, Msg = "La orden necesita numero y al menos un plu", Order = orderTicket?.Order };

        foreach (var line in orderTicket.Plus)
        {
            // Each line runs its own POS query, and the first failure stops the loop. A failed
            // read gives 500, and a PLU that is missing or inactive gives 404.
            var found = await ReadAsync(PdvConnection(), "SELECT [PdvPlu_Cve] FROM [dbo].[PdvPlu] WHERE [PdvPlu_Cve] = @Plu AND [PdvPlu_Act] = 1;",
                reader => reader.GetString(0), ("@Plu", line.plu));
            if (found == null)
                return new OrderResponse { Status = 500, Msg = "No se pudo leer el PDV", Order = orderTicket.Order };
            if (found.Count == 0)
                return new OrderResponse { Status = 404, Msg = $"El plu {line.plu} no existe", Order = orderTicket.Order };
        }

        // The new requestid lets the SELECT in the same batch find exactly this row, returning its
        // id as Folio and its requestdate, which the insert leaves to the table. Total is SubTotal
        // plus Tax, and ClientId is the first client's id or NULL.
        var requestId = Guid.NewGuid();
        var stored = await ReadAsync(OrdersConnection(),
            "INSERT INTO [localorders] ([production], [order], [requestid], [total], [clientid], [requestbody]) VALUES (@Production, @Order, @RequestId, @Total, @ClientId, @RequestBody); " +
            "SELECT [id], [requestdate] FROM [localorders] WHERE [requestid] = @RequestId;",
            reader => new OrderResponse { Status = 200, Msg = "Orden recibida", Order = orderTicket.Order, Folio = reader.GetInt64(0).ToString(), Time = reader.GetDateTime(1) },
            ("@Production", orderTicket.Production ? 1 : 0), ("@Order", orderTicket.Order), ("@RequestId", requestId),
            ("@Total", orderTicket.SubTotal + orderTicket.Tax), ("@ClientId", orderTicket.Client?.FirstOrDefault()?.Id),
            ("@RequestBody", JsonSerializer.Serialize(orderTicket)));

        // No row, or a failed batch, gives 500.
        return stored?.FirstOrDefault() ?? new OrderResponse { Status = 500, Msg = "No se pudo guardar la orden", Order = orderTicket.Order };
    }

    public Task<List<LocalOrder>> ReadLocalOrderAsync(string uniqueid, string status, string server)
    {
        var filters = new List<string>();
        var parameters = new List<(string, object)>();
        if (!IsAll(uniqueid))
        {
            filters.Add("[uniqueid] = @UniqueId");
            parameters.Add(("@UniqueId", Guid.TryParse(uniqueid, out var id) ? id : Guid.Empty));
        }
        if (!IsAll(status))
        {
            filters.Add("[orderstatus] = @Status");
            parameters.Add(("@Status", int.TryParse(status, out var value) ? value : -1));
        }
        if (!IsAll(server))
        {
            filters.Add("[server] = @Server");
            parameters.Add(("@Server", server));
        }

        var where = filters.Count == 0 ? "" : " WHERE " + string.Join(" AND ", filters);
        // production and orderstatus read as 0 when NULL or not boxed as int. A NULL order, date
        // or guid column makes the read throw and return null.
        return ReadAsync(OrdersConnection(), LocalOrderColumns + where + " ORDER BY [id];", reader => new LocalOrder
        {
            Id = reader.GetInt64(0),
            UniqueId = reader.GetGuid(1),
            Production = reader[2] as int? ?? 0,
            Order = reader.GetString(3),
            RequestDate = reader.GetDateTime(4),
            RequestId = reader.GetGuid(5),
            OrderStatus = reader[6] as int? ?? 0,
            Total = reader[7] as decimal?,
            ClientId = reader[8] as string,
            Server = reader[9] as string,
            AcceptedDate = reader[10] as DateTime?,
            RequestBody = reader[11] as string
        }, parameters.ToArray());
    }

    public async Task<OrderResponse> UpdateStatusLocalOrderV2Async(string uniqueid, LocalOrderStatus localOrderStatus)
    {
        // A uniqueid that does not parse becomes Guid.Empty. localOrderStatus is read before the
        // query, so it must not be null. accepteddate takes the database's UTC clock, while the
        // response Time takes this machine's.
        var updated = await ExecuteAsync(OrdersConnection(),
            "UPDATE [localorders] SET [orderstatus] = @Status, [server] = @Server, [accepteddate] = GETUTCDATE() WHERE [uniqueid] = @UniqueId;",
            ("@Status", localOrderStatus.Status), ("@Server", localOrderStatus.Server),
            ("@UniqueId", Guid.TryParse(uniqueid, out var id) ? id : Guid.Empty));

        // The number of rows touched decides the code: null gives 500, 0 gives 404, and any other
        // count, including several rows sharing the uniqueid, gives 200.
        return updated switch
        {
            null => new OrderResponse { Status = 500, Msg = "No se pudo actualizar la orden", Order = uniqueid },
            0 => new OrderResponse { Status = 404, Msg = "No existe la orden", Order = uniqueid },
            _ => new OrderResponse { Status = 200, Msg = "Estatus actualizado", Order = uniqueid, Time = DateTime.UtcNow }
        };
    }

    /// <summary>
    /// null, "" and lowercase "all" mean no filter, while "ALL" is compared as a value.
    /// </summary>
    private static bool IsAll(string filter) => string.IsNullOrEmpty(filter) || filter == "all";
}

/// <summary>
/// Log of the orders received, table orderlog: one row per request, completed with its response.
/// </summary>
public class LogOnlineOrders : OnlineOrdersService, ILogOnlineOrders
{
    private readonly IContextService _contextService;
    /// <summary>
    /// One id per instance ties the orderlog insert to its later update. Both calls for a request
    /// must reach the same instance, the one without a response first; an update without its insert
    /// touches no row.
    /// </summary>
    private readonly Guid _requestId = Guid.NewGuid();

    public LogOnlineOrders(ILogger<LogOnlineOrders> logger, IConfiguration configuration, IContextService contextService) : base(logger, configuration)
    {
        _contextService = contextService;
    }

    public Task LogPostOrderAsync(OrderTicket orderTicket, OrderResponse orderResponse)
    {
        // A null ticket still logs, with production 0 and an empty order and type.
        if (orderResponse == null)
            return ExecuteAsync(OrdersConnection(),
                "INSERT INTO [orderlog] ([production], [order], [ordertype], [endpoint], [requestid], [clientip], [requestbody]) VALUES (@Production, @Order, @OrderType, @Endpoint, @RequestId, @ClientIp, @RequestBody);",
                ("@Production", orderTicket?.Production == true ? 1 : 0), ("@Order", orderTicket?.Order ?? ""), ("@OrderType", orderTicket?.OrderType ?? ""),
                ("@Endpoint", _contextService.Path), ("@RequestId", _requestId), ("@ClientIp", _contextService.Ip),
                ("@RequestBody", JsonSerializer.Serialize(orderTicket)));

        // Database failures are logged by the base class, and the task completes without throwing.
        return ExecuteAsync(OrdersConnection(),
            "UPDATE [orderlog] SET [folio] = @Folio, [statuscode] = @StatusCode, [responsebody] = @ResponseBody, [responsetimestamp] = GETUTCDATE() WHERE [requestid] = @RequestId;",
            ("@Folio", orderResponse.Folio), ("@StatusCode", orderResponse.Status), ("@ResponseBody", JsonSerializer.Serialize(orderResponse)),
            ("@RequestId", _requestId));
    }
}
