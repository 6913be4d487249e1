using Microsoft.Extensions.Logging;
using PrideVia.Properties;
using PrideVia.Solneren;
using System;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;

namespace PrideVia.Forms
{
    /// <summary>
    /// Collects what is dispensable, keeping per denomination the pieces saved in keep_&lt;value&gt;, to the saved
    /// destination (collect_destination: 1 notes to the cassette and coins to the COFT, 3 everything to the exit).
    /// With AutoCollect (the program's "collect" argument) it logs in, collects as soon as the inventory arrives and
    /// closes.
    /// </summary>
    public class CollectForm : Form
    {
        private readonly ILogger _logger;
        private readonly SolnerenClient client;
        private readonly DataGridView gvDenominations = new DataGridView();
        private readonly ComboBox cbDestination = new ComboBox();
        private readonly Label lbTotal = new Label(), lbStatus = new Label();
        private readonly Button btCollect = new Button(), btCancel = new Button();
        private InventoryModel inventory;
        private bool collecting;

        public bool AutoCollect { get; set; }

        public CollectForm(ILogger<CollectForm> logger, SolnerenClient solnerenClient)
        {
            _logger = logger;
            client = solnerenClient;
            Text = Language.DenominationsSelectorCollect;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            ControlBox = false;
            ClientSize = new Size(480, 520);
            gvDenominations.Name = "gvDenominations";
            gvDenominations.Bounds = new Rectangle(12, 12, 456, 340);
            gvDenominations.AllowUserToAddRows = false;
            gvDenominations.RowHeadersVisible = false;
            gvDenominations.Columns.Add("Value", "");
            gvDenominations.Columns.Add("Count", "");
            gvDenominations.Columns.Add("Keep", Language.DenominationsKeep);
            gvDenominations.Columns.Add("Collect", Language.DenominationsCollect);
            foreach (DataGridViewColumn column in gvDenominations.Columns) column.ReadOnly = column.Name != "Keep";
            gvDenominations.CellEndEdit += (sender, e) => UpdateCollect();
            cbDestination.Name = "cbDestination";
            cbDestination.DropDownStyle = ComboBoxStyle.DropDownList;
            cbDestination.Items.AddRange(new object[] { "Notas: cassete / moedas: COFT", "Tudo para a saída" });
            cbDestination.SelectedIndex = App.Default.collect_destination == 3 ? 1 : 0;
            cbDestination.Bounds = new Rectangle(12, 360, 456, 30);
            lbTotal.Bounds = new Rectangle(12, 396, 456, 24);
            lbStatus.Bounds = new Rectangle(12, 424, 456, 24);
            btCollect.Name = "btCollect";
            btCollect.Text = Language.DenominationsSelectorCollect;
            btCollect.Bounds = new Rectangle(12, 452, 220, 56);
            btCollect.Enabled = false;
            btCollect.Click += (sender, e) => StartCollect();
            btCancel.Name = "btCancel";
            btCancel.Text = "Cancelar";
            btCancel.Bounds = new Rectangle(248, 452, 220, 56);
            btCancel.Click += (sender, e) => { DialogResult = DialogResult.Cancel; if (!Modal) Close(); };
            Controls.AddRange(new Control[] { gvDenominations, cbDestination, lbTotal, lbStatus, btCollect, btCancel });
            Shown += OnShown;
            FormClosed += (sender, e) => client.OnInventoryUpdated -= OnInventoryUpdated;
        }

        public void Collect(Form parent, InventoryModel inventory)
        {
            this.inventory = inventory;
            TopMost = true;
            ShowDialog(parent);
        }

        private void OnShown(object sender, EventArgs e)
        {
            client.OnInventoryUpdated += OnInventoryUpdated;
            if (inventory != null)
                Fill();
            else
                lbStatus.Text = Language.StartingOperation;
            if (!client.IsLoggedIn)
                client.Login();
        }

        private void OnInventoryUpdated(object sender, InventoryModel update)
        {
            BeginInvoke(new Action(() =>
            {
                if (collecting || (inventory != null && gvDenominations.IsCurrentCellInEditMode)) return;
                inventory = update;
                Fill();
            }));
        }

        private static int Keep(int value) => App.Default[$"keep_{value}"] is int keep ? keep : 0;

        private void Fill()
        {
            gvDenominations.Rows.Clear();
            foreach (var denomination in inventory.DispensableDenominations.OrderByDescending(d => d.Value))
            {
                var keep = Math.Min(Keep(denomination.Value), denomination.Count);
                gvDenominations.Rows.Add((denomination.Value / 100m).ToString("C", CultureInfo.CurrentCulture), denomination.Count, keep, denomination.Count - keep);
                gvDenominations.Rows[gvDenominations.Rows.Count - 1].Tag = denomination.Value;
            }
            UpdateCollect();
            if (AutoCollect && btCollect.Enabled)
                StartCollect();
        }

        private void UpdateCollect()
        {
            var total = 0;
            foreach (DataGridViewRow row in gvDenominations.Rows)
            {
                int count = Convert.ToInt32(row.Cells["Count"].Value);
                int.TryParse(Convert.ToString(row.Cells["Keep"].Value), out var keep);
                keep = Math.Max(0, Math.Min(keep, count));
                row.Cells["Keep"].Value = keep;
                row.Cells["Collect"].Value = count - keep;
                total += (int)row.Tag * (count - keep);
            }
            lbTotal.Text = (total / 100m).ToString("C", CultureInfo.CurrentCulture);
            btCollect.Enabled = total > 0 && !collecting;
        }

        private void StartCollect()
        {
            collecting = true;
            btCollect.Enabled = btCancel.Enabled = false;
            var destination = cbDestination.SelectedIndex == 1 ? 3 : 1;
            App.Default.collect_destination = destination;
            var denominations = gvDenominations.Rows.Cast<DataGridViewRow>().Where(row => Convert.ToInt32(row.Cells["Collect"].Value) > 0)
                .Select(row => SolnerenClient.EuroPieces((int)row.Tag, Convert.ToInt32(row.Cells["Collect"].Value))).ToArray();
            foreach (DataGridViewRow row in gvDenominations.Rows)
                App.Default[$"keep_{row.Tag}"] = Convert.ToInt32(row.Cells["Keep"].Value);
            App.Default.Save();
            lbStatus.Text = Language.StartingOperation;
            _logger.LogInformation("Collecting {count} denominations to destination {destination}", denominations.Length, destination);
            client.Collect(destination, 0, 0, denominations).ContinueWith(task =>
            {
                string result = task.IsFaulted ? null : task.Result.CollectResponse.result;
                _logger.LogInformation("Collect result: {result}", result);
                BeginInvoke(new Action(() =>
                {
                    collecting = false;
                    if (result == "0")
                    {
                        DialogResult = DialogResult.OK;
                        if (!Modal) Close();
                        return;
                    }
                    lbStatus.Text = result == null ? Language.Error : SolnerenStatusCodes.GetTranslatedResultStatus(result);
                    btCancel.Enabled = true;
                    UpdateCollect();
                }));
            });
        }
    }
}
