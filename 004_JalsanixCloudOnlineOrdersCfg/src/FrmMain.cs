/*
 * Wires six buttons: four pass the AppName setting to ServiceManager's Install, Start, Stop and
 * Remove (Install also gets an executable path), one opens FrmPdv and one runs UpdateApp's update
 * check. The path is <AppName>.exe in the parent of the current working directory, so it depends
 * on where the program is started from.
 */
using Jalsanix_Cloud_Online_Orders_Cfg.Classes;

namespace Jalsanix_Cloud_Online_Orders_Cfg
{
    public partial class FrmMain : Form
    {
        private readonly ServiceManager serviceManager = new();

        public FrmMain()
        {
            InitializeComponent();
            // Trailing semicolons are trimmed and exactly one is added, so "x;;" becomes "x;", and
            // with no setting the global holds just ";".
            VarGlobals.GlobalConnectionSettings = $"{Program.Configuration?["ConnectionStrings:MSSqlConnection"]?.TrimEnd(';')};";
        }

        private static string ServiceName => Program.Configuration?["AppName"] ?? string.Empty;

        private static string ServicePath => Path.GetFullPath(Path.Combine(Directory.GetCurrentDirectory(), "..", $"{ServiceName}.exe"));

        private void btnInstall_Click(object sender, EventArgs e) => serviceManager.Install(ServiceName, ServicePath);

        private void btnStart_Click(object sender, EventArgs e) => serviceManager.Start(ServiceName);

        private void btnStop_Click(object sender, EventArgs e) => serviceManager.Stop(ServiceName);

        private void btnRemove_Click(object sender, EventArgs e) => serviceManager.Remove(ServiceName);

        private void btnPdv_Click(object sender, EventArgs e) => new FrmPdv().Show();

        private void btnUpdate_Click(object sender, EventArgs e) => new UpdateApp().CheckUpdate();
    }
}
