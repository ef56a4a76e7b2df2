/*
 * Process-wide strings shared across forms: the data root folder and a connection-string prefix.
 */
namespace Jalsanix_Cloud_Online_Orders_Cfg.Classes
{
    internal static class VarGlobals
    {
        public static string GlobalRootDocsPath = string.Empty;

        public static string GlobalConnectionSettings = string.Empty;
    }
}
