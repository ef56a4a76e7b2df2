namespace TestOrdersAPIv1;

/// <summary>
/// The key as FrmTxb shows it; dr is the JSON key.
/// </summary>
public class ApiKey
{
    private string _dr;

    public string dr
    {
        get => _dr;
        set => _dr = value;
    }
}
