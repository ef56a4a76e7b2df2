// Runs the configurator as Program.Main starts it, from a folder below one holding the API's appsettings.json,
// against the SQL Server stand-in and a files list served on 127.0.0.1, and drives its windows.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Jalsanix_Cloud_Online_Orders_Cfg;
using Xunit;

/// <summary>
/// Two ASP.NET Core parts meet here, this fixture and the ConfiguratorTests that drive it: a local
/// HTTP listener on a free loopback port, and the configurator's own entry point started on a
/// background thread. The constructor writes appsettings.json with the SqlStandIn connection string
/// and the listener's url before that start, because the configurator reads them when it starts.
/// Every later touch of a form goes through Ui, so it runs on the thread that owns the forms.
/// </summary>
public sealed class ConfiguratorApp : IDisposable
{
    public readonly SqlStandIn Sql = new SqlStandIn("BdPdv=003_VallaRixClasses/sql/BdPdv.sql", "BdPdv=tests/Cfg.Tests/BdPdvData.sql");
    private readonly HttpListener files = new HttpListener();
    public readonly FrmMain Main;

    public ConfiguratorApp()
    {
        // Port 0 makes the system pick a free loopback port, and the probe stops so HttpListener
        // can take that number.
        var port = new TcpListener(IPAddress.Loopback, 0);
        port.Start();
        var url = $"http://127.0.0.1:{((IPEndPoint)port.LocalEndpoint).Port}";
        port.Stop();
        files.Prefixes.Add(url + "/");
        files.Start();
        // Serve handles only the first request, so it starts waiting before the configurator runs.
        Task.Run(Serve);
        // The API's settings and the folder below it, where the configurator runs, lie in the stand-in's data folder.
        var settings = $"{{\"AppName\":\"DalbeVel\",\"ConnectionStrings\":{{\"MSSqlConnection\":\"{Sql.ConnectionString}\"}},\"Api\":{{\"Url\":\"{url}\"}}}}";
        File.WriteAllText(Path.Combine(Sql.DataPath, "appsettings.json"), settings);
        Directory.SetCurrentDirectory(Directory.CreateDirectory(Path.Combine(Sql.DataPath, "cfg")).FullName);
        // The entry point runs the configurator's message loop on this background thread, which
        // then owns every form. IsBackground lets the test process end regardless.
        new Thread(() => typeof(FrmMain).Assembly.EntryPoint.Invoke(null, null)) { IsBackground = true }.Start();
        Main = WaitFor(() => Application.OpenForms.OfType<FrmMain>().FirstOrDefault());
    }

    private void Serve()
    {
        var context = files.GetContext();
        var body = Encoding.UTF8.GetBytes("[{\"Id\":1,\"System\":33,\"Version\":\"1.0.0.0\",\"Enabled\":1}]");
        if (context.Request.Url.AbsolutePath == "/files/33") context.Response.OutputStream.Write(body, 0, body.Length);
        else context.Response.StatusCode = 404;
        context.Response.Close();
    }

    /// <summary>
    /// Polls up to 300 times, sleeping 100 ms after each miss, about 30 seconds in all. A null
    /// result means not found yet.
    /// </summary>
    public static T WaitFor<T>(Func<T> find) where T : class
    {
        for (var i = 0; i < 300; i++, Thread.Sleep(100))
            if (find() is T found) return found;
        throw new TimeoutException();
    }

    /// <summary>
    /// Controls may only be touched on the thread that created them, so calls go through
    /// Main.Invoke, which waits for the result.
    /// </summary>
    public T Ui<T>(Func<T> action) => (T)Main.Invoke(action);

    public void Ui(Action action) => Main.Invoke(action);

    /// <summary>
    /// The Controls string indexer finds a direct child by Name, so the button must sit on the form
    /// itself.
    /// </summary>
    public void Click(Form form, string button) => Ui(() => ((Button)form.Controls[button]).PerformClick());

    public void Dispose()
    {
        Ui(Main.Close);
        files.Close();
        Sql.Dispose();
    }
}

public class ConfiguratorTests : IClassFixture<ConfiguratorApp>
{
    private readonly ConfiguratorApp app;

    public ConfiguratorTests(ConfiguratorApp app) => this.app = app;

    [Fact]
    public void PdvButtonsShowThePlusEmployeesAndSalesTypesOfBdPdv()
    {
        app.Click(app.Main, "btnPdv");
        var pdv = ConfiguratorApp.WaitFor(() => Application.OpenForms.OfType<FrmPdv>().FirstOrDefault());
        var grid = (DataGridView)pdv.Controls["dgvData"];
        // The empty button checks the grid as FrmPdv first fills it. Each later button must reload
        // it to exactly one row keyed as given, and the key must be a string, since Equals
        // compares boxed values.
        foreach (var (button, key) in new[] { ("", "1001"), ("btnEmp", "7"), ("btnSalesType", "LLEVAR"), ("btnPlus", "1001") })
        {
            if (button != "") app.Click(pdv, button);
            ConfiguratorApp.WaitFor(() => app.Ui(() => grid.Rows.Count == 1 && Equals(grid.Rows[0].Cells[0].Value, key) ? grid : null));
        }
    }

    [Fact]
    public void UpdateCheckAnswersFromTheServedFilesList()
    {
        app.Click(app.Main, "btnUpdate");
        // The answer is a form titled Actualización, and closing it leaves the shared app ready
        // for the other test.
        var answer = ConfiguratorApp.WaitFor(() => Application.OpenForms.OfType<Form>().FirstOrDefault(f => f.Text == "Actualización"));
        app.Ui(answer.Close);
    }
}
