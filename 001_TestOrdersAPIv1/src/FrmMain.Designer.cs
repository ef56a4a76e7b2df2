namespace TestOrdersAPIv1;

using Microsoft.VisualBasic.CompilerServices;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using System.Runtime.CompilerServices;

[DesignerGenerated]
public partial class FrmMain : Form
{
    private IContainer components;

    public FrmMain()
    {
        this.InitializeComponent();
    }

    [DebuggerNonUserCode]
    protected override void Dispose(bool disposing)
    {
        try
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
        }
        finally
        {
            base.Dispose(disposing);
        }
    }

    [DebuggerStepThrough]
    private void InitializeComponent()
    {
            Label1 = new Label();
            TxbUrl = new TextBox();
            Label2 = new Label();
            TxbKey = new TextBox();
            Label3 = new Label();
            TxbOrder = new TextBox();
            Label4 = new Label();
            TxbServer = new TextBox();
            Label5 = new Label();
            TxbCashier = new TextBox();
            Label6 = new Label();
            TxbSalesType = new TextBox();
            Label7 = new Label();
            TxbOrderType = new TextBox();
            Label8 = new Label();
            TxbComments = new TextBox();
            DgvPlus = new DataGridView();
            Label9 = new Label();
            TxbPayPlu = new TextBox();
            Label10 = new Label();
            TxbPayAmount = new TextBox();
            BtnSend = new Button();
            LblReply = new Label();
            BtnRequest = new Button();
            BtnReply = new Button();
            BtnPlus = new Button();
            BtnKey = new Button();
            BtnEmployees = new Button();
            BtnLocalOrders = new Button();
            ((ISupportInitialize)DgvPlus).BeginInit();
            SuspendLayout();
            // 
            // Label1 .. Label10, the captions
            // 
            Label1.AutoSize = true;
            Label1.Location = new Point( 12, 15 );
            Label1.Text = "URL";
            Label2.AutoSize = true;
            Label2.Location = new Point( 345, 15 );
            Label2.Text = "Key";
            Label3.AutoSize = true;
            Label3.Location = new Point( 12, 43 );
            Label3.Text = "Order";
            Label4.AutoSize = true;
            Label4.Location = new Point( 215, 43 );
            Label4.Text = "Server";
            Label5.AutoSize = true;
            Label5.Location = new Point( 375, 43 );
            Label5.Text = "Cashier";
            Label6.AutoSize = true;
            Label6.Location = new Point( 12, 71 );
            Label6.Text = "SalesType";
            Label7.AutoSize = true;
            Label7.Location = new Point( 215, 71 );
            Label7.Text = "OrderType";
            Label8.AutoSize = true;
            Label8.Location = new Point( 12, 99 );
            Label8.Text = "Comments";
            Label9.AutoSize = true;
            Label9.Location = new Point( 12, 287 );
            Label9.Text = "Payment plu";
            Label10.AutoSize = true;
            Label10.Location = new Point( 175, 287 );
            Label10.Text = "Amount";
            // 
            // TxbUrl .. TxbPayAmount
            // 
            TxbUrl.Location = new Point( 80, 12 );
            TxbUrl.Size = new Size( 250, 20 );
            TxbUrl.Text = "http://127.0.0.1:5080/";
            TxbKey.Location = new Point( 400, 12 );
            TxbKey.Size = new Size( 228, 20 );
            TxbOrder.Location = new Point( 80, 40 );
            TxbOrder.Size = new Size( 120, 20 );
            TxbServer.Location = new Point( 280, 40 );
            TxbServer.Size = new Size( 80, 20 );
            TxbCashier.Location = new Point( 440, 40 );
            TxbCashier.Size = new Size( 80, 20 );
            TxbSalesType.Location = new Point( 80, 68 );
            TxbSalesType.Size = new Size( 120, 20 );
            TxbOrderType.Location = new Point( 280, 68 );
            TxbOrderType.Size = new Size( 80, 20 );
            TxbComments.Location = new Point( 80, 96 );
            TxbComments.Size = new Size( 548, 20 );
            TxbPayPlu.Location = new Point( 80, 284 );
            TxbPayPlu.Size = new Size( 80, 20 );
            TxbPayAmount.Location = new Point( 240, 284 );
            TxbPayAmount.Size = new Size( 80, 20 );
            // 
            // DgvPlus
            // 
            DgvPlus.Columns.Add( "plu", "Plu" );
            DgvPlus.Columns.Add( "Description", "Description" );
            DgvPlus.Columns.Add( "Quantity", "Quantity" );
            DgvPlus.Columns.Add( "UnitPrice", "Unit price" );
            DgvPlus.Columns.Add( "Tax", "Tax" );
            DgvPlus.Location = new Point( 12, 124 );
            DgvPlus.Size = new Size( 616, 150 );
            // 
            // BtnSend
            // 
            BtnSend.Location = new Point( 548, 282 );
            BtnSend.Size = new Size( 80, 25 );
            BtnSend.Text = "Send";
            // 
            // LblReply
            // 
            LblReply.AutoSize = true;
            LblReply.Location = new Point( 12, 318 );
            // 
            // BtnRequest .. BtnLocalOrders, each Tag the FrmTxb option it opens
            // 
            BtnRequest.Location = new Point( 12, 344 );
            BtnRequest.Size = new Size( 96, 25 );
            BtnRequest.Tag = "0";
            BtnRequest.Text = "Request";
            BtnReply.Location = new Point( 116, 344 );
            BtnReply.Size = new Size( 96, 25 );
            BtnReply.Tag = "1";
            BtnReply.Text = "Reply";
            BtnPlus.Location = new Point( 220, 344 );
            BtnPlus.Size = new Size( 96, 25 );
            BtnPlus.Tag = "4";
            BtnPlus.Text = "PLUs";
            BtnKey.Location = new Point( 324, 344 );
            BtnKey.Size = new Size( 96, 25 );
            BtnKey.Tag = "5";
            BtnKey.Text = "Key";
            BtnEmployees.Location = new Point( 428, 344 );
            BtnEmployees.Size = new Size( 96, 25 );
            BtnEmployees.Tag = "6";
            BtnEmployees.Text = "Employees";
            BtnLocalOrders.Location = new Point( 532, 344 );
            BtnLocalOrders.Size = new Size( 96, 25 );
            BtnLocalOrders.Tag = "8";
            BtnLocalOrders.Text = "Local orders";
            // 
            // FrmMain
            // 
            AutoScaleDimensions = new SizeF( 6.0F, 13.0F );
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size( 640, 380 );
            Controls.AddRange( new Control[] { Label1, TxbUrl, Label2, TxbKey, Label3, TxbOrder, Label4, TxbServer, Label5, TxbCashier,
                Label6, TxbSalesType, Label7, TxbOrderType, Label8, TxbComments, DgvPlus, Label9, TxbPayPlu, Label10, TxbPayAmount,
                BtnSend, LblReply, BtnRequest, BtnReply, BtnPlus, BtnKey, BtnEmployees, BtnLocalOrders } );
            FormBorderStyle = FormBorderStyle.FixedSingle;
            MaximizeBox = false;
            Name = "FrmMain";
            StartPosition = FormStartPosition.CenterScreen;
            Text = "Test Orders API v1";
            ((ISupportInitialize)DgvPlus).EndInit();
            ResumeLayout( false );
            PerformLayout();
    }

    [AccessedThroughProperty("Label1")] private Label _Label1;
    [AccessedThroughProperty("Label2")] private Label _Label2;
    [AccessedThroughProperty("Label3")] private Label _Label3;
    [AccessedThroughProperty("Label4")] private Label _Label4;
    [AccessedThroughProperty("Label5")] private Label _Label5;
    [AccessedThroughProperty("Label6")] private Label _Label6;
    [AccessedThroughProperty("Label7")] private Label _Label7;
    [AccessedThroughProperty("Label8")] private Label _Label8;
    [AccessedThroughProperty("Label9")] private Label _Label9;
    [AccessedThroughProperty("Label10")] private Label _Label10;
    [AccessedThroughProperty("TxbUrl")] private TextBox _TxbUrl;
    [AccessedThroughProperty("TxbKey")] private TextBox _TxbKey;
    [AccessedThroughProperty("TxbOrder")] private TextBox _TxbOrder;
    [AccessedThroughProperty("TxbServer")] private TextBox _TxbServer;
    [AccessedThroughProperty("TxbCashier")] private TextBox _TxbCashier;
    [AccessedThroughProperty("TxbSalesType")] private TextBox _TxbSalesType;
    [AccessedThroughProperty("TxbOrderType")] private TextBox _TxbOrderType;
    [AccessedThroughProperty("TxbComments")] private TextBox _TxbComments;
    [AccessedThroughProperty("TxbPayPlu")] private TextBox _TxbPayPlu;
    [AccessedThroughProperty("TxbPayAmount")] private TextBox _TxbPayAmount;
    [AccessedThroughProperty("DgvPlus")] private DataGridView _DgvPlus;
    [AccessedThroughProperty("LblReply")] private Label _LblReply;
    [AccessedThroughProperty("BtnSend")] private Button _BtnSend;
    [AccessedThroughProperty("BtnRequest")] private Button _BtnRequest;
    [AccessedThroughProperty("BtnReply")] private Button _BtnReply;
    [AccessedThroughProperty("BtnPlus")] private Button _BtnPlus;
    [AccessedThroughProperty("BtnKey")] private Button _BtnKey;
    [AccessedThroughProperty("BtnEmployees")] private Button _BtnEmployees;
    [AccessedThroughProperty("BtnLocalOrders")] private Button _BtnLocalOrders;

    internal virtual Label Label1 { get => _Label1; [MethodImpl(MethodImplOptions.Synchronized)] set => _Label1 = value; }
    internal virtual Label Label2 { get => _Label2; [MethodImpl(MethodImplOptions.Synchronized)] set => _Label2 = value; }
    internal virtual Label Label3 { get => _Label3; [MethodImpl(MethodImplOptions.Synchronized)] set => _Label3 = value; }
    internal virtual Label Label4 { get => _Label4; [MethodImpl(MethodImplOptions.Synchronized)] set => _Label4 = value; }
    internal virtual Label Label5 { get => _Label5; [MethodImpl(MethodImplOptions.Synchronized)] set => _Label5 = value; }
    internal virtual Label Label6 { get => _Label6; [MethodImpl(MethodImplOptions.Synchronized)] set => _Label6 = value; }
    internal virtual Label Label7 { get => _Label7; [MethodImpl(MethodImplOptions.Synchronized)] set => _Label7 = value; }
    internal virtual Label Label8 { get => _Label8; [MethodImpl(MethodImplOptions.Synchronized)] set => _Label8 = value; }
    internal virtual Label Label9 { get => _Label9; [MethodImpl(MethodImplOptions.Synchronized)] set => _Label9 = value; }
    internal virtual Label Label10 { get => _Label10; [MethodImpl(MethodImplOptions.Synchronized)] set => _Label10 = value; }
    internal virtual TextBox TxbUrl { get => _TxbUrl; [MethodImpl(MethodImplOptions.Synchronized)] set => _TxbUrl = value; }
    internal virtual TextBox TxbKey { get => _TxbKey; [MethodImpl(MethodImplOptions.Synchronized)] set => _TxbKey = value; }
    internal virtual TextBox TxbOrder { get => _TxbOrder; [MethodImpl(MethodImplOptions.Synchronized)] set => _TxbOrder = value; }
    internal virtual TextBox TxbServer { get => _TxbServer; [MethodImpl(MethodImplOptions.Synchronized)] set => _TxbServer = value; }
    internal virtual TextBox TxbCashier { get => _TxbCashier; [MethodImpl(MethodImplOptions.Synchronized)] set => _TxbCashier = value; }
    internal virtual TextBox TxbSalesType { get => _TxbSalesType; [MethodImpl(MethodImplOptions.Synchronized)] set => _TxbSalesType = value; }
    internal virtual TextBox TxbOrderType { get => _TxbOrderType; [MethodImpl(MethodImplOptions.Synchronized)] set => _TxbOrderType = value; }
    internal virtual TextBox TxbComments { get => _TxbComments; [MethodImpl(MethodImplOptions.Synchronized)] set => _TxbComments = value; }
    internal virtual TextBox TxbPayPlu { get => _TxbPayPlu; [MethodImpl(MethodImplOptions.Synchronized)] set => _TxbPayPlu = value; }
    internal virtual TextBox TxbPayAmount { get => _TxbPayAmount; [MethodImpl(MethodImplOptions.Synchronized)] set => _TxbPayAmount = value; }
    internal virtual DataGridView DgvPlus { get => _DgvPlus; [MethodImpl(MethodImplOptions.Synchronized)] set => _DgvPlus = value; }
    internal virtual Label LblReply { get => _LblReply; [MethodImpl(MethodImplOptions.Synchronized)] set => _LblReply = value; }

    internal virtual Button BtnSend
    {
        get => _BtnSend;
        [MethodImpl(MethodImplOptions.Synchronized)]
        set
        {
            if (_BtnSend != null) _BtnSend.Click -= BtnSend_Click;
            _BtnSend = value;
            if (_BtnSend != null) _BtnSend.Click += BtnSend_Click;
        }
    }

    internal virtual Button BtnRequest { get => _BtnRequest; [MethodImpl(MethodImplOptions.Synchronized)] set => _BtnRequest = WithTxbClick(_BtnRequest, value); }
    internal virtual Button BtnReply { get => _BtnReply; [MethodImpl(MethodImplOptions.Synchronized)] set => _BtnReply = WithTxbClick(_BtnReply, value); }
    internal virtual Button BtnPlus { get => _BtnPlus; [MethodImpl(MethodImplOptions.Synchronized)] set => _BtnPlus = WithTxbClick(_BtnPlus, value); }
    internal virtual Button BtnKey { get => _BtnKey; [MethodImpl(MethodImplOptions.Synchronized)] set => _BtnKey = WithTxbClick(_BtnKey, value); }
    internal virtual Button BtnEmployees { get => _BtnEmployees; [MethodImpl(MethodImplOptions.Synchronized)] set => _BtnEmployees = WithTxbClick(_BtnEmployees, value); }
    internal virtual Button BtnLocalOrders { get => _BtnLocalOrders; [MethodImpl(MethodImplOptions.Synchronized)] set => _BtnLocalOrders = WithTxbClick(_BtnLocalOrders, value); }

    /// <summary>Moves BtnTxb_Click, which all the FrmTxb buttons share, from the old button to the new one.</summary>
    private Button WithTxbClick(Button oldButton, Button newButton)
    {
        if (oldButton != null) oldButton.Click -= BtnTxb_Click;
        if (newButton != null) newButton.Click += BtnTxb_Click;
        return newButton;
    }
}
