namespace Jalsanix_Cloud_Online_Orders_Cfg
{
    partial class FrmMain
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
            btnInstall = new Button();
            btnStart = new Button();
            btnStop = new Button();
            btnRemove = new Button();
            btnPdv = new Button();
            btnUpdate = new Button();
            SuspendLayout();
            // 
            // btnInstall
            // 
            btnInstall.Location = new Point(12, 12);
            btnInstall.Name = "btnInstall";
            btnInstall.Size = new Size(94, 47);
            btnInstall.TabIndex = 0;
            btnInstall.Text = "Instalar";
            btnInstall.UseVisualStyleBackColor = true;
            btnInstall.Click += btnInstall_Click;
            // 
            // btnStart
            // 
            btnStart.Location = new Point(112, 12);
            btnStart.Name = "btnStart";
            btnStart.Size = new Size(94, 47);
            btnStart.TabIndex = 1;
            btnStart.Text = "Iniciar";
            btnStart.UseVisualStyleBackColor = true;
            btnStart.Click += btnStart_Click;
            // 
            // btnStop
            // 
            btnStop.Location = new Point(12, 65);
            btnStop.Name = "btnStop";
            btnStop.Size = new Size(94, 47);
            btnStop.TabIndex = 2;
            btnStop.Text = "Detener";
            btnStop.UseVisualStyleBackColor = true;
            btnStop.Click += btnStop_Click;
            // 
            // btnRemove
            // 
            btnRemove.Location = new Point(112, 65);
            btnRemove.Name = "btnRemove";
            btnRemove.Size = new Size(94, 47);
            btnRemove.TabIndex = 3;
            btnRemove.Text = "Eliminar";
            btnRemove.UseVisualStyleBackColor = true;
            btnRemove.Click += btnRemove_Click;
            // 
            // btnPdv
            // 
            btnPdv.Location = new Point(12, 118);
            btnPdv.Name = "btnPdv";
            btnPdv.Size = new Size(94, 47);
            btnPdv.TabIndex = 4;
            btnPdv.Text = "Pdv";
            btnPdv.UseVisualStyleBackColor = true;
            btnPdv.Click += btnPdv_Click;
            // 
            // btnUpdate
            // 
            btnUpdate.Location = new Point(112, 118);
            btnUpdate.Name = "btnUpdate";
            btnUpdate.Size = new Size(94, 47);
            btnUpdate.TabIndex = 5;
            btnUpdate.Text = "Actualizar";
            btnUpdate.UseVisualStyleBackColor = true;
            btnUpdate.Click += btnUpdate_Click;
            // 
            // FrmMain
            // 
            AutoScaleDimensions = new SizeF(7F, 14F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(218, 171);
            Controls.Add(btnUpdate);
            Controls.Add(btnPdv);
            Controls.Add(btnRemove);
            Controls.Add(btnStop);
            Controls.Add(btnStart);
            Controls.Add(btnInstall);
            Font = new Font("Consolas", 9F, FontStyle.Regular, GraphicsUnit.Point, 0);
            MaximizeBox = false;
            Name = "FrmMain";
            StartPosition = FormStartPosition.CenterScreen;
            Text = "FrmMain";
            ResumeLayout(false);
        }

        #endregion

        private Button btnInstall;
        private Button btnStart;
        private Button btnStop;
        private Button btnRemove;
        private Button btnPdv;
        private Button btnUpdate;
    }
}
