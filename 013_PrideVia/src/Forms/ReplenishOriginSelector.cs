/*
 * Shows a modal, always-on-top dialog that asks where a replenishment takes cash from, and returns
 * the choice as a number. SelectOrigin builds the dialog, disables the buttons the configured
 * device models can't serve, and blocks in ShowDialog. After the dialog closes it reads the
 * selection field that the clicked button's handler wrote. Every handler, cancel included, sets
 * DialogResult to OK. Cancel can be told apart only by its returned 0.
 */
using PrideVia.Properties;
using System;
using System.Windows.Forms;

namespace PrideVia.Forms
{
    public partial class ReplenishOriginSelector : Form
    {
        private int selection = 0;
        public ReplenishOriginSelector()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Returned codes are 0 for cancel, 1 for entrance, 2 for both cassettes, 3 for the bills
        /// cassette and 4 for the coins cassette. Both-cassettes stays enabled only when the bill
        /// model is "RBW-200" and the coin model is "RCW-200".
        /// </summary>
        public static int SelectOrigin(Form parent, IAppState config)
        {
            var replenishSelector = new ReplenishOriginSelector();
            replenishSelector.TopMost = true;
            if (config.RBWModel != "RBW-200")
            {
                replenishSelector.btBillsCassette.Enabled = false;
                replenishSelector.btBothCassettes.Enabled = false;
            }

            if (config.RCWModel != "RCW-200")
            {
                replenishSelector.btCoinsCassette.Enabled = false;
                replenishSelector.btBothCassettes.Enabled = false;
            }
            replenishSelector.ShowDialog(parent);

            return replenishSelector.selection;
        }

        private void btCancel_Click(object sender, EventArgs e)
        {
            selection = 0;
            DialogResult = DialogResult.OK;
        }

        private void btRBW_Click(object sender, EventArgs e)
        {
            selection = 1;
            DialogResult = DialogResult.OK;
        }

        private void btRCW_Click(object sender, EventArgs e)
        {
            selection = 2;
            DialogResult = DialogResult.OK;
        }

        private void btRBWUL_Click(object sender, EventArgs e)
        {
            selection = 3;
            DialogResult = DialogResult.OK;
        }

        private void button1_Click(object sender, EventArgs e)
        {
            selection = 4;
            DialogResult = DialogResult.OK;
        }
    }
}
