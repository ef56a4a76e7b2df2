using Microsoft.Extensions.Configuration;

namespace LordaTec_SiePdv_Online_Orders_PublicVariables;

/// <summary>
/// Values shared by the controllers and services for the life of the service.
/// </summary>
public class PublicVariables
{
    public PublicVariables(IConfiguration configuration)
    {
        DebugMode = configuration.GetValue<bool>("DebugMode");
    }

    /// <summary>Requests and responses are written to the log in full.</summary>
    public bool DebugMode { get; set; }
}
