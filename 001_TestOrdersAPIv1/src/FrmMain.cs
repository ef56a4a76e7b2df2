namespace TestOrdersAPIv1;

using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Forms;

public partial class FrmMain
{
    private static readonly HttpClient httpClient = new HttpClient();

    /// <summary>True while FrmTxb shows; FrmTxb sets it back to false when it is closed.</summary>
    public bool isFrmTxbVisible;

    internal FrmTxb frmTxb;

    /// <summary>
    /// Builds the order from the header, the lines and the payment; a line's SubTotal is quantity
    /// × unit price and its tax is as given, and the order's are their sums.
    /// </summary>
    private OrdenarNota BuildOrder()
    {
        var plus = new List<PluOrden>();
        foreach (DataGridViewRow row in DgvPlus.Rows)
        {
            if (row.IsNewRow) continue;
            var quantity = Convert.ToDecimal(row.Cells[2].Value);
            var unitPrice = Convert.ToDecimal(row.Cells[3].Value);
            plus.Add(new PluOrden
            {
                plu = Convert.ToString(row.Cells[0].Value),
                Description = Convert.ToString(row.Cells[1].Value),
                Quantity = quantity,
                UnitPrice = unitPrice,
                SubTotal = quantity * unitPrice,
                Tax = Convert.ToDecimal(row.Cells[4].Value)
            });
        }
        return new OrdenarNota
        {
            Order = TxbOrder.Text,
            Server = TxbServer.Text,
            Cashier = TxbCashier.Text,
            SalesType = TxbSalesType.Text,
            OrderType = TxbOrderType.Text,
            OrderComments = TxbComments.Text,
            SubTotal = plus.Sum(p => p.SubTotal),
            Tax = plus.Sum(p => p.Tax),
            Plus = plus,
            Payments = new List<PagoOrden> { new PagoOrden { Plu = TxbPayPlu.Text, UnitPrice = Convert.ToDecimal(TxbPayAmount.Text) } }
        };
    }

    /// <summary>Sends to a route of the API with the key and returns the body of the reply.</summary>
    private async Task<string> SendAsync(HttpMethod method, string route, string json = null)
    {
        var request = new HttpRequestMessage(method, new Uri(new Uri(TxbUrl.Text), route));
        request.Headers.Add("x-api-key", TxbKey.Text);
        if (json != null) request.Content = new StringContent(json, Encoding.UTF8, "application/json");
        using (var response = await httpClient.SendAsync(request))
        {
            return await response.Content.ReadAsStringAsync();
        }
    }

    private async void BtnSend_Click(object sender, EventArgs e)
    {
        try
        {
            SubsVars.mStrJsonRequest = JsonConvert.SerializeObject(BuildOrder(), Formatting.Indented);
            if (isFrmTxbVisible) frmTxb.TriggerFlagChange();
            LblReply.Text = "";
            SubsVars.mStrJsonResponse = await SendAsync(HttpMethod.Post, "api/v1/orders", SubsVars.mStrJsonRequest);
            var response = JsonConvert.DeserializeObject<OrdenarResponse>(SubsVars.mStrJsonResponse) ?? new OrdenarResponse();
            LblReply.Text = $"Status: {response.Status}   Folio: {response.Folio}   Msg: {response.Msg}";
        }
        catch (Exception ex)
        {
            LblReply.Text = ex.Message;
        }
    }

    /// <summary>Opens FrmTxb on the option in the button's Tag, reading first what its route answers.</summary>
    private async void BtnTxb_Click(object sender, EventArgs e)
    {
        var option = Convert.ToInt32(((Button)sender).Tag);
        SubsVars.mApiKey = TxbKey.Text;
        try
        {
            switch (option)
            {
                case 4: SubsVars.mStrCatPluJSON = await SendAsync(HttpMethod.Get, "api/v1/plus"); break;
                case 6: SubsVars.mStrCatEmpJSON = await SendAsync(HttpMethod.Get, "api/v1/employees"); break;
                case 8: SubsVars.mStrOrdLocJSON = await SendAsync(HttpMethod.Get, "api/v1/orders/localorders"); break;
            }
        }
        catch (Exception ex)
        {
            LblReply.Text = ex.Message;
            return;
        }
        frmTxb?.Dispose();
        frmTxb = new FrmTxb(option);
        isFrmTxbVisible = true;
        frmTxb.Show();
    }
}
