/*
 * Holds what is known of the request being served: an id, the client IP, the path and a SQL Server
 * connection string. The default implementation starts each as an empty string, so reads before it
 * is filled see "", never null.
 */
using LordaTec_SiePdv_Online_Orders_PublicVariables.Interfaces;

namespace LordaTec_SiePdv_Online_Orders_PublicVariables.Interfaces
{
    /// <summary>
    /// What is known of the request being served; filled once per request.
    /// </summary>
    public interface IContextService
    {
        string Guid { get; set; }
        string Ip { get; set; }
        string Path { get; set; }
        string MsSqlConn { get; set; }
    }
}

namespace LordaTec_SiePdv_Online_Orders_PublicVariables.Models
{
    public class ContextService : IContextService
    {
        public string Guid { get; set; } = string.Empty;
        public string Ip { get; set; } = string.Empty;
        public string Path { get; set; } = string.Empty;
        public string MsSqlConn { get; set; } = string.Empty;
    }
}
