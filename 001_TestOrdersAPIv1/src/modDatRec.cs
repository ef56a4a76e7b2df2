/*
 * Plain data classes describing an order and the reply to it. OrdenarNota is the root: it holds
 * the order's header values and lists of clients (ClienteOrden), items (PluOrden, each with its
 * own SubPluOrder list) and payments (PagoOrden). OrdenarResponse carries the status, message,
 * order, folio and time of a reply, and Iva pairs an id with a tax percentage. Every property
 * simply reads or writes its private field, with no checks or derived values.
 */
namespace TestOrdersAPIv1;
using System;
using System.Collections.Generic;

/// <summary>
/// A tax rate; Percent is the rate as written, so 16.5 means 16.5%, not 0.165.
/// </summary>
public class Iva
{
    private string _Id;

    private decimal _Percent;

    /// <summary>Id del IVA</summary>
    public string Id
    {
        get => _Id;
        set => _Id = value;
    }

    /// <summary>Porcentaje del IVA.  Ej: si es 16.5% se debe colocar 16.5 en esta forma.</summary>
    public decimal Percent
    {
        get => _Percent;
        set => _Percent = value;
    }
}

/// <summary>
/// None of the three lists is created here, so Client, Plus and Payments stay null until a caller
/// assigns them; code that adds to them must create the list first.
/// </summary>
public class OrdenarNota
{
    private string _Order;

    private string _Server;

    private string _Cashier;

    /// <summary>
    /// SubTotal, Tax, Credits and Change are stored exactly as set; none of them is computed from
    /// the items or payments.
    /// </summary>
    private decimal _SubTotal;

    private decimal _Tax;

    private decimal _Credits;

    private decimal _Change;

    private string _SalesType;

    private string _OrderType;

    private string _OpenStatus;

    private bool _Production;

    private string _PaymentTransactionId;

    private string _OrderComments;

    /// <summary>
    /// A list, although ClienteOrden holds only an Id, so an order can name several clients or
    /// none.
    /// </summary>
    private List<ClienteOrden> _Client;

    private List<PluOrden> _Plus;

    private List<PagoOrden> _Payments;

    public string Order
    {
        get => _Order;
        set => _Order = value;
    }

    public string Server
    {
        get => _Server;
        set => _Server = value;
    }

    public string Cashier
    {
        get => _Cashier;
        set => _Cashier = value;
    }

    public decimal SubTotal
    {
        get => _SubTotal;
        set => _SubTotal = value;
    }

    public decimal Tax
    {
        get => _Tax;
        set => _Tax = value;
    }

    public decimal Credits
    {
        get => _Credits;
        set => _Credits = value;
    }

    public decimal Change
    {
        get => _Change;
        set => _Change = value;
    }

    public string SalesType
    {
        get => _SalesType;
        set => _SalesType = value;
    }

    public string OrderType
    {
        get => _OrderType;
        set => _OrderType = value;
    }

    public string OpenStatus
    {
        get => _OpenStatus;
        set => _OpenStatus = value;
    }

    /// <summary>
    /// A plain flag whose default is false when it is never set.
    /// </summary>
    public bool Production
    {
        get => _Production;
        set => _Production = value;
    }

    public string PaymentTransactionId
    {
        get => _PaymentTransactionId;
        set => _PaymentTransactionId = value;
    }

    public string OrderComments
    {
        get => _OrderComments;
        set => _OrderComments = value;
    }

    public List<ClienteOrden> Client
    {
        get => _Client;
        set => _Client = value;
    }

    public List<PluOrden> Plus
    {
        get => _Plus;
        set => _Plus = value;
    }

    public List<PagoOrden> Payments
    {
        get => _Payments;
        set => _Payments = value;
    }
}

/// <summary>
/// Client of an order; its Id is kept with the stored order.
/// </summary>
public class ClienteOrden
{
    private string _Id;

    public string Id
    {
        get => _Id;
        set => _Id = value;
    }
}

/// <summary>
/// One ordered item. Its SubTotal is not derived from Quantity and UnitPrice: with Quantity 2 and
/// UnitPrice 10, SubTotal stays at whatever the caller sets, or 0 if it is never set.
/// </summary>
public class PluOrden
{
    private string _plu;

    private string _Description;

    private decimal _Quantity;

    private decimal _UnitPrice;

    private decimal _SubTotal;

    private decimal _Tax;

    private string _TaxTable;

    private string _Comments;

    /// <summary>
    /// Null until assigned, like the lists in OrdenarNota.
    /// </summary>
    private List<SubPluOrder> _SubPlus;

    public string plu
    {
        get => _plu;
        set => _plu = value;
    }

    public string Description
    {
        get => _Description;
        set => _Description = value;
    }

    public decimal Quantity
    {
        get => _Quantity;
        set => _Quantity = value;
    }

    public decimal UnitPrice
    {
        get => _UnitPrice;
        set => _UnitPrice = value;
    }

    public decimal SubTotal
    {
        get => _SubTotal;
        set => _SubTotal = value;
    }

    public decimal Tax
    {
        get => _Tax;
        set => _Tax = value;
    }

    public string TaxTable
    {
        get => _TaxTable;
        set => _TaxTable = value;
    }

    public string Comments
    {
        get => _Comments;
        set => _Comments = value;
    }

    public List<SubPluOrder> SubPlus
    {
        get => _SubPlus;
        set => _SubPlus = value;
    }
}

/// <summary>
/// A sub-item of a PluOrden, with only a description and its amounts; it has no quantity or unit
/// price.
/// </summary>
public class SubPluOrder
{
    private string _Description;

    private decimal _SubTotal;

    private decimal _Tax;

    private string _TaxTable;

    public string Description
    {
        get => _Description;
        set => _Description = value;
    }

    public decimal SubTotal
    {
        get => _SubTotal;
        set => _SubTotal = value;
    }

    public decimal Tax
    {
        get => _Tax;
        set => _Tax = value;
    }

    public string TaxTable
    {
        get => _TaxTable;
        set => _TaxTable = value;
    }
}

/// <summary>
/// A payment line, given by a Plu code and an amount held in UnitPrice; it has no quantity field.
/// </summary>
public class PagoOrden
{
    private string _Plu;

    private decimal _UnitPrice;

    public string Plu
    {
        get => _Plu;
        set => _Plu = value;
    }

    public decimal UnitPrice
    {
        get => _UnitPrice;
        set => _UnitPrice = value;
    }
}

/// <summary>
/// The reply to an order. Status is an int whose meaning is not set here.
/// </summary>
public class OrdenarResponse
{
    private int _Status;

    private string _Msg;

    private string _Order;

    private string _Folio;

    /// <summary>
    /// A DateTime is a value type, so an unset Time reads as DateTime.MinValue, not null.
    /// </summary>
    private DateTime _Time;

    public int Status
    {
        get => _Status;
        set => _Status = value;
    }

    public string Msg
    {
        get => _Msg;
        set => _Msg = value;
    }

    public string Order
    {
        get => _Order;
        set => _Order = value;
    }

    public string Folio
    {
        get => _Folio;
        set => _Folio = value;
    }

    public DateTime Time
    {
        get => _Time;
        set => _Time = value;
    }
}
