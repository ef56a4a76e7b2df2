using VallaRix.Models;

namespace VallaRix.Interfaces;

/// <summary>Reads of the POS database: PLUs and preset boards.</summary>
public interface IBackendPdvOnlineOrders
{
    /// <summary>
    /// type 0 products (plu filters by number, mods "1" adds modifiers), 1 sub-categories,
    /// 2 categories, 3 products of a category priced at amount or less (0: any price).
    /// </summary>
    Task<List<PLUVista>> ReadPlusAsync(string plu, int type, string category, string amount, string mods);
    Task<List<PLUVista>> ReadSpecialPlusAsync();
    Task<List<ItemTableroVistaAndroid>> ReadPresetsAsync(string tableroId, int board);
    Task<List<TableroVistaCatalogo>> ReadPresetsCatalogAsync(string tableroId);
}

public interface IEmployeesOnlineOrders
{
    /// <summary>Active employees whose number is like id ("%" for all).</summary>
    Task<List<Employee>> ReadEmployeesAsync(string id);
}

public interface IOrdersOnlineOrders
{
    Task<OrderResponse> SaveOnlineOrderAsync(OrderTicket orderTicket);
    /// <summary>"" and "all" filter nothing.</summary>
    Task<List<LocalOrder>> ReadLocalOrderAsync(string uniqueid, string status, string server);
    Task<OrderResponse> UpdateStatusLocalOrderV2Async(string uniqueid, LocalOrderStatus localOrderStatus);
}

public interface ILogOnlineOrders
{
    /// <summary>Without a response, logs the request; with one, adds it to that request's entry.</summary>
    Task LogPostOrderAsync(OrderTicket orderTicket, OrderResponse orderResponse);
}

public interface IMaintenanceOnlineOrders
{
    /// <summary>True when the POS database answers.</summary>
    Task<bool> ReadBDPdvAsync();
}

public interface IDbOrdersOperations
{
    Task<bool> CheckCreateBdOrdersAsync();
}

public interface IPlusOnlineOrders
{
}

public interface ICategoriesOnlineOrders
{
}
