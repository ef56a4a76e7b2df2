namespace Jalsanix_Cloud_Online_Orders_Cfg
{
    partial class FrmPdv
    {
        private System.ComponentModel.IContainer? components = null;
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        #region Windows Form Designer generated code
        private void InitializeComponent()
        {
            dgvData = new DataGridView();
            btnPlus = new Button();
            btnEmp = new Button();
            btnLoad = new Button();
            btnSalesType = new Button();
            ((System.ComponentModel.ISupportInitialize)dgvData).BeginInit();
            SuspendLayout();
            // 
            // dgvData
            // 
            dgvData.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            dgvData.Location = new Point(12, 11);
            dgvData.Name = "dgvData";
            dgvData.Size = new Size(676, 278);
            dgvData.TabIndex = 0;
            // 
            // btnPlus
            // 
            btnPlus.Location = new Point(12, 295);
            btnPlus.Name = "btnPlus";
            btnPlus.Size = new Size(75, 47);
            btnPlus.TabIndex = 1;
            btnPlus.Text = "Plus";
            btnPlus.UseVisualStyleBackColor = true;
            btnPlus.Click += btnPlus_Click;
            // 
            // btnEmp
            // 
            btnEmp.Location = new Point(93, 295);
            btnEmp.Name = "btnEmp";
            btnEmp.Size = new Size(89, 47);
            btnEmp.TabIndex = 2;
            btnEmp.Text = "Empleados";
            btnEmp.UseVisualStyleBackColor = true;
            btnEmp.Click += btnEmp_Click;
            // 
            // btnLoad
            // 
            btnLoad.Location = new Point(613, 295);
            btnLoad.Name = "btnLoad";
            btnLoad.Size = new Size(75, 47);
            btnLoad.TabIndex = 3;
            btnLoad.Text = "Cargar Datos";
            btnLoad.UseVisualStyleBackColor = true;
            // 
            // btnSalesType
            // 
            btnSalesType.Location = new Point(188, 295);
            btnSalesType.Name = "btnSalesType";
            btnSalesType.Size = new Size(89, 47);
            btnSalesType.TabIndex = 4;
            btnSalesType.Text = "Tipos de Venta";
            btnSalesType.UseVisualStyleBackColor = true;
            btnSalesType.Click += btnSalesType_Click;
            // 
            // FrmPdv
            // 
            AutoScaleDimensions = new SizeF(7F, 14F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(700, 349);
            Controls.Add(btnSalesType);
            Controls.Add(btnLoad);
            Controls.Add(btnEmp);
            Controls.Add(btnPlus);
            Controls.Add(dgvData);
            Font = new Font("Consolas", 9F, FontStyle.Regular, GraphicsUnit.Point, 0);
            MaximizeBox = false;
            Name = "FrmPdv";
            StartPosition = FormStartPosition.CenterScreen;
            Text = "FrmPdv";
            Load += FrmPdv_Load;
            ((System.ComponentModel.ISupportInitialize)dgvData).EndInit();
            ResumeLayout(false);
        }

        #endregion

        private DataGridView dgvData;
        private Button btnPlus;
        private Button btnEmp;
        private Button btnLoad;
        private Button btnSalesType;
    }
}
