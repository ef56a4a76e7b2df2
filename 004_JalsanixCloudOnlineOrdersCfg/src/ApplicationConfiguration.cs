namespace Jalsanix_Cloud_Online_Orders_Cfg
{
    // net48 has no generated ApplicationConfiguration: this does what .NET's does there.
    internal static class ApplicationConfiguration
    {
        public static void Initialize()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
        }
    }
}
