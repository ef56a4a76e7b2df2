using TestOrdersAPIv1;

namespace VallaRix.Models;

/// <summary>Order sent by the web store (the test client's OrdenarNota).</summary>
public class OrderTicket : OrdenarNota
{
}

/// <summary>Answer to an order (the test client's OrdenarResponse).</summary>
public class OrderResponse : OrdenarResponse
{
}

/// <summary>PLU of the POS (table PdvPlu) as the online orders see it.</summary>
public class PLUVista
{
    public string Plu { get; set; }
    public string Description { get; set; }
    public decimal Price { get; set; }
    /// <summary>0 product, 1 sub-category, 2 category, 3 extra charge.</summary>
    public int Type { get; set; }
    public string Category { get; set; }
    public string SubCategory { get; set; }
    public string TaxTable { get; set; }
    public bool Modifier { get; set; }
}

public class Employee
{
    public string Id { get; set; }
    public string Name { get; set; }
    public string Position { get; set; }
}

/// <summary>Row of the orders database's localorders table.</summary>
public class LocalOrder
{
    public long Id { get; set; }
    public Guid UniqueId { get; set; }
    public int Production { get; set; }
    public string Order { get; set; }
    public DateTime RequestDate { get; set; }
    public Guid RequestId { get; set; }
    public int OrderStatus { get; set; }
    public decimal? Total { get; set; }
    public string ClientId { get; set; }
    public string Server { get; set; }
    public DateTime? AcceptedDate { get; set; }
    public string RequestBody { get; set; }
}

public class LocalOrderStatus
{
    public int Status { get; set; }
    public string Server { get; set; }
}

/// <summary>Key of a preset board with the PLU it sells.</summary>
public class ItemTableroVistaAndroid
{
    public string Board { get; set; }
    public int Panel { get; set; }
    public int Position { get; set; }
    public string Plu { get; set; }
    public string Description { get; set; }
    public decimal Price { get; set; }
    public string Color { get; set; }
}

public class TableroVistaCatalogo
{
    public string Id { get; set; }
    public string Description { get; set; }
}

/// <summary>Store days and hours, settings section StoreHours.</summary>
public class StoreHoursOptions
{
    public const string StoreHours = "StoreHours";

    public bool UseOpenCloseDaysHours { get; set; }
    /// <summary>Day names, as DayOfWeek writes them: Monday, Tuesday…</summary>
    public List<string> OpenDays { get; set; } = new();
    public TimeSpan OpenHours { get; set; }
    public TimeSpan CloseHours { get; set; }
}
