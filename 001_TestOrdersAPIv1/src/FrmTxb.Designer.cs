namespace TestOrdersAPIv1;

using Microsoft.VisualBasic.CompilerServices;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using System.Runtime.CompilerServices;

[DesignerGenerated]
public class FrmTxb : Form
{
    private IContainer components;

    [AccessedThroughProperty("TxbJSON")]
    private TextBox _TxbJSON;

    [AccessedThroughProperty("Label1")]
    private Label _Label1;

    public FrmTxb(int type = 0)
    {
        this.Load += new System.EventHandler(this.FrmTxb_Load);
        this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.FrmTxb_FormClosing);
        this.InitializeComponent();
        this.intOption = type;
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
            TxbJSON = new TextBox();
            Label1 = new Label();
            SuspendLayout();
            // 
            // TxbJSON
            // 
            TxbJSON.Location = new Point( 12, 12 );
            TxbJSON.Multiline = true;
            TxbJSON.Name = "TxbJSON";
            TxbJSON.ScrollBars = ScrollBars.Both;
            TxbJSON.Size = new Size( 692, 456 );
            TxbJSON.TabIndex = 1;
            TxbJSON.TabStop = false;
            TxbJSON.WordWrap = false;
            // 
            // Label1
            // 
            Label1.AutoSize = true;
            Label1.Location = new Point( 137, 400 );
            Label1.Name = "Label1";
            Label1.Size = new Size( 0, 13 );
            Label1.TabIndex = 0;
            Label1.Visible = false;
            // 
            // FrmTxb
            // 
            AutoScaleDimensions = new SizeF( 6.0F, 13.0F );
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size( 716, 480 );
            Controls.Add( Label1 );
            Controls.Add( TxbJSON );
            Font = new Font( "Consolas", 8.25F, FontStyle.Regular, GraphicsUnit.Point, 0 );
            FormBorderStyle = FormBorderStyle.FixedSingle;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "FrmTxb";
            ShowIcon = false;
            StartPosition = FormStartPosition.CenterScreen;
            ResumeLayout( false );
            PerformLayout();
    }

    internal virtual TextBox TxbJSON 
    { 
        get {
            return this._TxbJSON;
        }
        [MethodImpl(MethodImplOptions.Synchronized)]
        set {
	        EventHandler textChangedHandler = this.TxbJSON_TextChanged;
	        TextBox textBox = this._TxbJSON;
	        if (textBox != null)
	        {
                textBox.TextChanged -= textChangedHandler;
	        }
	        this._TxbJSON = value;
	        textBox = this._TxbJSON;
	        if (textBox != null)
	        {
                textBox.TextChanged += textChangedHandler;
	        }
        }
        
    }

    internal virtual Label Label1
    {
        get {
            return this._Label1;
        }
        [MethodImpl(MethodImplOptions.Synchronized)]
        set => this._Label1 = value;
    }

    private readonly int intOption;

    public event EventHandler FlagChanged;

    public void TriggerFlagChange()
    {
        this.ShowRequest();
        FlagChanged?.Invoke(this, EventArgs.Empty);
    }

    private void FrmTxb_Load(object sender, EventArgs e)
    {
        switch (intOption)
        {
            case 0:
                {
                    this.TxbJSON.Text = SubsVars.mStrJsonRequest;
                    this.TxbJSON.DeselectAll();
                    break;
                }

            case 1:
                {
                    this.TxbJSON.Text = SubsVars.mStrJsonResponse;
                    this.TxbJSON.DeselectAll();
                    break;
                }

            case 2:
                {
                    this.TxbJSON.Text = SubsVars.mStrTpoVtaJSON;
                    this.TxbJSON.DeselectAll();
                    break;
                }

            case 3:
                {
                    this.TxbJSON.Text = SubsVars.mStrTabIvaJSON;
                    this.TxbJSON.DeselectAll();
                    break;
                }

            case 4:
                {
                    this.TxbJSON.Text = SubsVars.mStrCatPluJSON;
                    this.TxbJSON.DeselectAll();
                    break;
                }

            case 5:
                {
                    this.TxbJSON.Text = Newtonsoft.Json.JsonConvert.SerializeObject(new ApiKey() { dr = SubsVars.mApiKey }, Newtonsoft.Json.Formatting.Indented);
                    this.TxbJSON.DeselectAll();
                    break;
                }

            case 6:
                {
                    this.TxbJSON.Text = SubsVars.mStrCatEmpJSON;
                    this.TxbJSON.DeselectAll();
                    break;
                }

            case 7:
                {
                    this.TxbJSON.Text = SubsVars.mStrTpoOrdJSON;
                    this.TxbJSON.DeselectAll();
                    break;
                }

            case 8:
                {
                    this.TxbJSON.Text = SubsVars.mStrOrdLocJSON;
                    this.TxbJSON.DeselectAll();
                    break;
                }
        }
    }

    private void TxbJSON_TextChanged(object sender, EventArgs e)
    {
        TxbJSON.DeselectAll();
    }

    public void ShowRequest()
    {
        this.TxbJSON.Text = SubsVars.mStrJsonRequest;
        this.TxbJSON.DeselectAll();
    }

    private void FrmTxb_FormClosing(object sender, FormClosingEventArgs e)
    {
        e.Cancel = e.CloseReason == CloseReason.UserClosing;

        My.MyProject.Forms.FrmMain.isFrmTxbVisible = false;
        this.Hide();
    }
}
