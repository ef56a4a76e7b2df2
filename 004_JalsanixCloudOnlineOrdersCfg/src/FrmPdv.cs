/*
 * Shows one of three tables in a single grid: the load event and the Plus button fetch PdvPlu, and
 * the other buttons fetch PdvEmp and PdvTpo. Each loader appends a database name to the shared
 * connection-string prefix and fills a DataTable on a worker thread. It then trims the table's
 * text columns and binds the table to the grid. Formatting runs both before and after binding,
 * because column sizing only has columns to measure once data is bound. An error at any step is
 * shown in a message box, and the grid stays cleared.
 */
using System;
using Jalsanix_Cloud_Online_Orders_Cfg.Classes;
using System.Data;
using System.Net.Http.Json;

namespace Jalsanix_Cloud_Online_Orders_Cfg
{
    public partial class FrmPdv : Form
    {
        public FrmPdv()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Loads PdvPlu rows as the form loads; GetPlus catches its own exceptions, so none escape
        /// this async void handler.
        /// </summary>
        private async void FrmPdv_Load(object sender, EventArgs e)
        {
            await GetPlus();
        }

        private async void btnPlus_Click(object sender, EventArgs e)
        {
            await GetPlus();
        }

        private async void btnEmp_Click(object sender, EventArgs e)
        {
            await GetEmps();
        }

        private async void btnSalesType_Click(object sender, EventArgs e)
        {
            await GetSalesType();
        }

        public async Task GetPlus()
        {
            try
            {
                DataTable dtPlus = new();
                string sql = "SELECT * FROM PdvPlu ORDER BY PdvPlu_Cve ASC;";
                var connstr = VarGlobals.GlobalConnectionSettings;
                var db = "BdPdv";

                // Clearing first means a failed query leaves an empty grid rather than the
                // previous table.
                dgvData.DataSource = null;
                if (connstr != null)
                {
                    // The prefix is concatenated without a separator, so it must already end with
                    // ';' for Database=BdPdv to be read as its own key.
                    connstr = $"{connstr}Database={db}";

                    using Microsoft.Data.SqlClient.SqlConnection connection = new Microsoft.Data.SqlClient.SqlConnection(connstr);
                    using Microsoft.Data.SqlClient.SqlCommand command = new Microsoft.Data.SqlClient.SqlCommand(sql, connection);

                    command.CommandType = CommandType.Text;
                    using Microsoft.Data.SqlClient.SqlDataAdapter sda = new Microsoft.Data.SqlClient.SqlDataAdapter(command);

                    // Fill opens and closes the connection itself; Task.Run keeps the UI thread
                    // free, and the await resumes on the UI thread before the grid is touched.
                    await Task.Run(() => sda.Fill(dtPlus));
                    dtPlus = TrimDataTable(dtPlus);
                    // The first call sets read-only and selection options before rows appear; the
                    // second, after binding, sizes the columns to the loaded data.
                    DgvFormat(dgvData);
                    dgvData.DataSource = dtPlus;
                    DgvFormat(dgvData);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error Plus - " + ex.Message);
            }
        }

        public async Task GetEmps()
        {
            try
            {
                DataTable dtEmp = new();
                // Identical to GetPlus except for the table queried and the error text.
                string sql = "SELECT * FROM PdvEmp ORDER BY PdvEmp_Cve ASC;";
                var connstr = VarGlobals.GlobalConnectionSettings;
                var db = "BdPdv";

                dgvData.DataSource = null;
                if (connstr != null)
                {
                    connstr = $"{connstr}Database={db}";

                    using Microsoft.Data.SqlClient.SqlConnection connection = new Microsoft.Data.SqlClient.SqlConnection(connstr);
                    using Microsoft.Data.SqlClient.SqlCommand command = new Microsoft.Data.SqlClient.SqlCommand(sql, connection);

                    command.CommandType = CommandType.Text;
                    using Microsoft.Data.SqlClient.SqlDataAdapter sda = new Microsoft.Data.SqlClient.SqlDataAdapter(command);

                    await Task.Run(() => sda.Fill(dtEmp));
                    dtEmp = TrimDataTable(dtEmp);
                    DgvFormat(dgvData);
                    dgvData.DataSource = dtEmp;
                    DgvFormat(dgvData);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error Emp - " + ex.Message);
            }
        }

        public async Task GetSalesType()
        {
            try
            {
                DataTable dtTpo = new();
                string sql = "SELECT * FROM PdvTpo ORDER BY PdvTpo_Cve ASC;";
                var connstr = VarGlobals.GlobalConnectionSettings;
                var db = "BdPdv";

                dgvData.DataSource = null;
                if (connstr != null)
                {
                    connstr = $"{connstr}Database={db}";

                    using Microsoft.Data.SqlClient.SqlConnection connection = new Microsoft.Data.SqlClient.SqlConnection(connstr);
                    using Microsoft.Data.SqlClient.SqlCommand command = new Microsoft.Data.SqlClient.SqlCommand(sql, connection);

                    command.CommandType = CommandType.Text;
                    using Microsoft.Data.SqlClient.SqlDataAdapter sda = new Microsoft.Data.SqlClient.SqlDataAdapter(command);

                    await Task.Run(() => sda.Fill(dtTpo));
                    dtTpo = TrimDataTable(dtTpo);
                    DgvFormat(dgvData);
                    dgvData.DataSource = dtTpo;
                    DgvFormat(dgvData);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error - " + ex.Message);
            }
        }


        /// <summary>
        /// Edits the rows in place and returns the same instance, so callers that reassign keep the
        /// same table. Only string columns are touched: DBNull becomes an empty string, so no null
        /// text reaches the grid, and ' ABC ' becomes 'ABC'.
        /// </summary>
        public DataTable TrimDataTable(DataTable dt)
        {
            foreach (DataRow row in dt.Rows)
            {
                foreach (DataColumn column in dt.Columns)
                {
                    // Non-string columns such as numbers and dates are left as stored.
                    if (column.DataType == typeof(string))
                    {
                        if (row.IsNull(column.ColumnName))
                        {
                            row[column.ColumnName] = string.Empty;
                        }
                        else
                        {
                            row[column.ColumnName] = row[column.ColumnName].ToString()!.Trim();
                        }
                    }
                }
            }

            return dt;
        }

        /// <summary>
        /// Applies fixed display options to any grid; any exception is swallowed, so a failure here
        /// never reaches the loaders' message boxes.
        /// </summary>
        public static void DgvFormat(DataGridView dgv, bool values = false)
        {
            try
            {
                dgv.ReadOnly = true;
                dgv.AllowUserToAddRows = false;
                dgv.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
                dgv.MultiSelect = false;
                dgv.AllowUserToResizeColumns = true;
                dgv.AllowUserToResizeRows = false;
                dgv.AdvancedCellBorderStyle.Left = DataGridViewAdvancedCellBorderStyle.Single;
                dgv.AdvancedCellBorderStyle.Right = DataGridViewAdvancedCellBorderStyle.Single;
                dgv.AdvancedCellBorderStyle.Bottom = DataGridViewAdvancedCellBorderStyle.None;
                dgv.AdvancedCellBorderStyle.Top = DataGridViewAdvancedCellBorderStyle.None;
                // Template settings apply only to rows created after this call, such as those from
                // the next binding; ReadOnly on the grid above still blocks editing.
                dgv.RowTemplate.ReadOnly = false;
                dgv.RowTemplate.Height = 20;
                dgv.RowTemplate.Resizable = DataGridViewTriState.False;
                dgv.RowsDefaultCellStyle.Font = new System.Drawing.Font("Consolas", 8);
                dgv.RowHeadersDefaultCellStyle.Font = new System.Drawing.Font("Consolas", 8);
                dgv.RowHeadersDefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleRight;
                // With row headers hidden, the width and styles set for them have no visible
                // effect.
                dgv.RowHeadersVisible = false;
                dgv.RowHeadersWidth = 55;
                dgv.ColumnHeadersDefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleCenter;
                dgv.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.DisableResizing;
                dgv.ColumnHeadersVisible = true;
                DataGridViewCellStyle alternateStyle = new DataGridViewCellStyle { BackColor = System.Drawing.Color.GreenYellow };
                dgv.AlternatingRowsDefaultCellStyle = alternateStyle;
                // Sizes every column to its header and cell content; with no columns bound it has
                // nothing to size.
                dgv.AutoResizeColumns();
                dgv.ClearSelection();
                dgv.Refresh();
            }
            catch { }
        }
    }
}
