// Tests of the test client's main form, run as Program runs it, against the API on loopback, which
// keeps its data in the SQL Server stand-in.
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using TestOrdersAPIv1;
using Xunit;

/// <summary>The stand-in, the API as a process on a free port, and FrmMain on its own UI thread.</summary>
public sealed class ApiAndForm : IDisposable
{
    private readonly SqlStandIn _sql = new SqlStandIn("BdPdv=003_VallaRixClasses/sql/BdPdv.sql", "BdPdv=tests/TestClient.Tests/BdPdvData.sql");
    private Process _api;
    private Thread _ui;
    public FrmMain Form;
    public string Key;

    public ApiAndForm()
    {
        try
        {
            // Picks the most recently written DalbeVel.dll under any bin subfolder; if there is
            // none, First throws and the catch below disposes whatever was already started.
            var dll = Directory.GetFiles(Path.Combine(SqlStandIn.RepoRoot, "002_DalbeVel", "bin"), "DalbeVel.dll", SearchOption.AllDirectories)
                .OrderByDescending(File.GetLastWriteTimeUtc).First();
            // Binding to port 0 lets the system pick a free loopback port; stopping the listener
            // releases it so the API can bind the same number.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            // The connection string goes in as a command-line configuration value, and the working
            // directory is the DLL's folder, which also holds the appsettings.json read below.
            _api = Process.Start(new ProcessStartInfo("dotnet", $"\"{dll}\" --HttpPort={port} --ConnectionStrings:MSSqlConnection=\"{_sql.ConnectionString}\"")
            { WorkingDirectory = Path.GetDirectoryName(dll), UseShellExecute = false });
            // Waits until a TCP connection to the port succeeds, so requests are not sent before
            // the API listens.
            Poll(() => { try { using (new TcpClient("127.0.0.1", port)) return "listening"; } catch (SocketException) { return null; } });
            // The form is given the same ApiKey that the API reads from its appsettings.json.
            Key = (string)JObject.Parse(File.ReadAllText(Path.Combine(Path.GetDirectoryName(dll), "appsettings.json")))["ApiKey"];

            // Shown is raised only once the form's handle exists, and Run needs that handle before
            // it can call Invoke.
            var shown = new ManualResetEventSlim();
            _ui = new Thread(() =>
            {
                Form = TestOrdersAPIv1.My.MyProject.Forms.FrmMain;
                Form.Shown += (sender, e) => shown.Set();
                Application.Run(Form);
            }) { IsBackground = true };
            // Windows Forms needs a single-threaded apartment; IsBackground keeps this thread from
            // holding the test process open.
            _ui.SetApartmentState(ApartmentState.STA);
            _ui.Start();
            shown.Wait(30000);
            // The controls belong to the UI thread, so every access goes through Run.
            Run(() => Form.TxbUrl.Text = $"http://127.0.0.1:{port}/");
            Run(() => Form.TxbKey.Text = Key);
        }
        catch
        {
            // The instance never reaches the caller when the constructor throws, so the started
            // process, thread and database are released here.
            Dispose();
            throw;
        }
    }

    /// <summary>
    /// Blocks the calling thread until the UI thread has run the delegate, then returns its result;
    /// callers with nothing to return give 0.
    /// </summary>
    public T Run<T>(Func<T> action) => (T)Form.Invoke(action);

    public static string Poll(Func<string> read)
    {
        // Calls read every 200 ms and returns its first non-null value, throwing TimeoutException
        // after 60 seconds.
        for (var watch = Stopwatch.StartNew(); watch.Elapsed < TimeSpan.FromSeconds(60); Thread.Sleep(200))
        {
            var value = read();
            if (value != null) return value;
        }
        throw new TimeoutException();
    }

    public void Dispose()
    {
        // Closing the form ends Application.Run, which lets the UI thread finish and be joined.
        if (Form != null) { Form.Invoke(new Action(Form.Close)); _ui.Join(10000); }
        try { _api?.Kill(); _api?.WaitForExit(10000); } catch (InvalidOperationException) { }
        _sql.Dispose();
    }
}

/// <summary>
/// One ApiAndForm serves every test in this class, so each test uses its own order number to tell
/// its data apart.
/// </summary>
public class FrmMainTests : IClassFixture<ApiAndForm>
{
    private readonly ApiAndForm _app;
    private FrmMain Form => _app.Form;

    public FrmMainTests(ApiAndForm app) => _app = app;

    /// <summary>Fills the form with an order of two lines, sends it and returns what it shows of the reply.</summary>
    private string SendOrder(string order, string secondPlu)
    {
        _app.Run(() =>
        {
            Form.TxbOrder.Text = order;
            Form.TxbServer.Text = Form.TxbCashier.Text = "7";
            Form.TxbSalesType.Text = Form.TxbOrderType.Text = "1";
            Form.TxbComments.Text = "Sin azucar";
            Form.DgvPlus.Rows.Clear();
            Form.DgvPlus.Rows.Add("1001", "Cafe americano", "2", "25.00", "4.00");
            Form.DgvPlus.Rows.Add(secondPlu, "Pan dulce", "1", "15.00", "0");
            Form.TxbPayPlu.Text = "1";
            Form.TxbPayAmount.Text = "69.00";
            Form.BtnSend.PerformClick();
            return 0;
        });
        // An empty LblReply counts as no reply yet.
        return ApiAndForm.Poll(() => _app.Run(() => Form.LblReply.Text) is var text && text != "" ? text : null);
    }

    /// <summary>Clicks a button that opens FrmTxb and returns what the new FrmTxb shows.</summary>
    private string ShowTxb(Func<Button> button)
    {
        // FrmTxb is detected as new by comparing it to the instance held before the click.
        var before = _app.Run(() => Form.frmTxb);
        _app.Run(() => { button().PerformClick(); return 0; });
        return ApiAndForm.Poll(() => _app.Run(() => Form.frmTxb != before && Form.isFrmTxbVisible ? Form.frmTxb.TxbJSON.Text : null));
    }

    /// <summary>
    /// "T" plus ten hex digits of a new Guid, eleven characters in all.
    /// </summary>
    private static string NewOrder() => "T" + Guid.NewGuid().ToString("N").Substring(0, 10);

    [Fact]
    public void AnOrderOfTwoLinesSentFromTheFormIsStoredAndItsFolioShows()
    {
        var reply = SendOrder(NewOrder(), "1002");
        // The folio is taken from the raw JSON response that SubsVars holds, then checked against
        // the label's text.
        var folio = JsonConvert.DeserializeObject<OrdenarResponse>(SubsVars.mStrJsonResponse).Folio;
        Assert.StartsWith("Status: 200", reply);
        Assert.False(string.IsNullOrEmpty(folio));
        Assert.Contains("Folio: " + folio, reply);
    }

    // Among the local orders it finds the order it sent.
    [Fact]
    public void FrmTxbShowsTheRequestTheReplyThePlusTheKeyTheEmployeesAndTheLocalOrders()
    {
        var order = NewOrder();
        SendOrder(order, "1002");
        Assert.Contains(order, ShowTxb(() => Form.BtnRequest));
        Assert.Contains("folio", ShowTxb(() => Form.BtnReply), StringComparison.OrdinalIgnoreCase);
        Assert.Contains("Pan dulce", ShowTxb(() => Form.BtnPlus));
        Assert.Contains(_app.Key, ShowTxb(() => Form.BtnKey));
        Assert.Contains("Ana Lopez", ShowTxb(() => Form.BtnEmployees));
        Assert.Contains(order, ShowTxb(() => Form.BtnLocalOrders));
    }

    [Fact]
    public void AnOrderWithAnUnknownPluShowsTheStatusAndMsgOfTheReply()
    {
        // PLU 9999 makes the API answer 404 with a message.
        var reply = SendOrder(NewOrder(), "9999");
        Assert.StartsWith("Status: 404", reply);
        Assert.Matches("Msg: .+", reply);
    }

    [Fact]
    public void ANewRequestRefreshesTheVisibleFrmTxb()
    {
        // FrmTxb is left open before the order is sent, so its text shows the new request only if
        // sending refreshes it.
        ShowTxb(() => Form.BtnKey);
        var order = NewOrder();
        SendOrder(order, "1002");
        Assert.Contains(order, _app.Run(() => Form.frmTxb.TxbJSON.Text));
    }
}
