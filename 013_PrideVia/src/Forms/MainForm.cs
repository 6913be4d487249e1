/*
 * Main operator screen for the cash device: while the form is active it subscribes to the
 * SolnerenClient status, inventory and error events. It marshals each event to the UI thread with
 * BeginInvoke and caches the latest status and inventory. From those caches it redraws the
 * denomination grid according to two combo boxes whose selections persist in App.Default. Command
 * buttons (reset, power control, lock, unlock, single-denomination cash out) run client tasks
 * whose continuations report any nonzero result code as a translated error dialog. The other
 * buttons open modal flows built by IFormFactory. Shown restores the saved selections and calls
 * Login, after which all data arrives through the events.
 */
using PrideVia.Solneren;
using PrideVia.Solneren.Base;
using PrideVia.Solneren.Notes;
using PrideVia.Properties;
using JalbeNo;
using PrideVia.Views;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using PrideVia.Printer;

namespace PrideVia.Forms
{
public partial class MainForm : Form
{
    /// <summary>
    /// Builds the deposit, dispense, replenishment, collect, cash-in and exchange forms; every use
    /// is null-conditional, so a null factory or a null form silently skips the action.
    /// </summary>
    protected readonly IFormFactory _formFactory;
    /// <summary>
    /// Source of the status, inventory and error events and of the device commands; its task
    /// continuations run off the UI thread, which is why results reach the user through the
    /// BeginInvoke-based helpers.
    /// </summary>
    protected readonly SolnerenClient client;
    protected readonly ILogger _logger;

    /// <summary>
    /// Shared application state; OnStatusUpdated writes the RBW and RCW model names into it, and
    /// the lock, unlock and replenish selectors plus the RCW-50 unlock branch read it.
    /// </summary>
    protected readonly IAppState _config;

    /// <summary>
    /// Latest status snapshot, written only inside the UI-thread callback of OnStatusUpdated.
    /// </summary>
    StatusModel lastStatus;
    /// <summary>
    /// Latest inventory, null until the first inventory event arrives; UpdateInventoryView,
    /// GetDenominationAmount and the collect form read it, and each reader here handles null.
    /// </summary>
    InventoryModel lastInventory;

    public MainForm(
        ILogger<MainForm> logger,
        SolnerenClient solnerenClient,
        IFormFactory formFactory,
        IAppState config
    )
    {
      _logger = logger;
      client = solnerenClient;
      _formFactory = formFactory;
      _config = config;
      _logger.BeginScope("MainForm");

      _logger.LogInformation("Initialize Components");
      InitializeComponent();

      //set default inventory options
      cbInventoryType.SelectedIndex = 0;
      // Index 0 is only a start value; MainForm_Shown replaces both selections with the saved ones
      // before calling Login.
      cbContent.SelectedIndex = 0;

      //Show equipment info
      lbHost.Text = App.Default.host + " (" + App.Default.protocol + ")";
      // The status strip shows the connection settings; btSettings_Click rebuilds the same two
      // texts after the settings dialog returns OK.
      lbUser.Text = App.Default.username; 

      _logger.LogInformation("Register event handlers");
      _config = config;
    }

    /// <summary>
    /// Register client events.
    /// </summary>
    private void RegisterEvents()
    {
      _logger.BeginScope("registerEvents");
      _logger.LogInformation("Register event handlers");
      // Called on each Activated; because Deactivate removes the same handlers, the pair keeps at
      // most one subscription of each handler while the two events alternate.
      client.OnStatusUpdated += OnStatusUpdated;
      client.OnInventoryUpdated += OnInventoryUpdated;
      client.OnError += OnError;
    }

    private void UnregisterEvents()
    {
      _logger.BeginScope("unregisterEvents");
      _logger.LogInformation("Unregister event handlers");

      // Events raised while another window, such as a modal child form, has focus are not handled;
      // the screen keeps the cached values until the next event after reactivation.
      client.OnStatusUpdated -= OnStatusUpdated;
      client.OnInventoryUpdated -= OnInventoryUpdated;
      client.OnError -= OnError;
    }

    private void ShowInfoMessage(string msg)
    {
      // BeginInvoke posts the dialog to the UI thread without waiting, so callers on thread-pool
      // continuations return at once.
      BeginInvoke(() =>
      {
        MessageBox.Show(this, msg);
      });
    }

    private void ShowErrorMessage(string msg)
    {
      BeginInvoke(() =>
      {
        MessageBox.Show(this, msg, Language.Error, MessageBoxButtons.OK, MessageBoxIcon.Error);
      });
    }

    /// <summary>
    /// Format and show SolnerenClient errors.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="error">Error arguments instance.</param>
    private void OnError(object? sender, ErrorModel error)
    {
      BeginInvoke(() =>
      {
        // The client's default message is shown with its error code in parentheses.
        MessageBox.Show(this, error.DefaultErrorMsg + " (" + error.ErrorCode + ")");
      });
    }

    /// <summary>
    /// The SolnerenClient calls this events when the machine status has been acquired. 
    /// Any subscriber of this event can read the machine status from the EventArgs parameter
    /// if needed. This method in particular updates the status to user interface controls.
    /// </summary>
    /// <param name="sender">The event sender.</param>
    /// <param name="status">The machine current status read.</param>
    private void OnStatusUpdated(object? sender, StatusModel status)
    {
      // All control writes and the lastStatus store happen on the UI thread through this posted
      // delegate.
      BeginInvoke(() =>
      {
        lastStatus = status;
        txtStatusNotes.Text = status.NotesState;
        txtStatusCoins.Text = status.CoinsState;
        txtStatusFCC.Text = status.FccStatus;
        // An empty model string keeps the previous label text and leaves the stored config value
        // unchanged, so a partial status does not erase a known model.
        if (status.RBWModel.Length > 0)
        {
          lbRBW.Text = $"{Language.BillModule} ({status.RBWModel})";
          _config.RBWModel = status.RBWModel;
        }
        if (status.RCWModel.Length > 0)
        {
          lbRCW.Text = $"{Language.CoinModule} ({status.RCWModel})";
          _config.RCWModel = status.RCWModel;
        }
        if (status.RomVersion.Length > 0)
        {
          lbFCC.Text = $"{Language.FccModule} ({status.RomVersion})";
        }
      });
    }

    /// <summary>
    /// The SolnerenClient calls this events when the machine inventory has been acquired. 
    /// Any subscriber of this event can read the machine inventory from the EventArgs 
    /// parameter if needed.
    /// </summary>
    /// <param name="sender">The event sender.</param>
    /// <param name="inventory">The machine current inventory.</param>
    private void OnInventoryUpdated(object? sender, InventoryModel inventory)
    {
      BeginInvoke(() =>
      {       
        lastInventory = inventory;
        // The redraw uses whatever the two combo boxes currently select.
        UpdateInventoryView();
      });
      
    }

    /// <summary>
    /// Rebuilds the fifteen denomination buttons and the total from lastInventory; each button is
    /// first reset to "0" and red, so denominations missing from the chosen list show as empty.
    /// </summary>
    private void UpdateInventoryView()
    {

      btDenom1    .Text = "0";
      btDenom2    .Text = "0";
      btDenom5    .Text = "0";
      btDenom10   .Text = "0";
      btDenom20   .Text = "0";
      btDenom50   .Text = "0";
      btDenom100  .Text = "0";
      btDenom200  .Text = "0";
      btDenom500  .Text = "0";
      btDenom1000 .Text = "0";
      btDenom2000 .Text = "0";
      btDenom5000 .Text = "0";
      btDenom10000.Text = "0";
      btDenom20000.Text = "0";
      btDenom50000.Text = "0";

      btDenom1    .BackColor = Color.Red;
      btDenom2    .BackColor = Color.Red;
      btDenom5    .BackColor = Color.Red;
      btDenom10   .BackColor = Color.Red;
      btDenom20   .BackColor = Color.Red;
      btDenom50   .BackColor = Color.Red;
      btDenom100  .BackColor = Color.Red;
      btDenom200  .BackColor = Color.Red;
      btDenom500  .BackColor = Color.Red;
      btDenom1000 .BackColor = Color.Red;
      btDenom2000 .BackColor = Color.Red;
      btDenom5000 .BackColor = Color.Red;
      btDenom10000.BackColor = Color.Red;
      btDenom20000.BackColor = Color.Red;
      btDenom50000.BackColor = Color.Red;

      // Type 0 reads internal, 1 dispensable, 2 collected denominations; content 0 shows counts, 1
      // shows amounts. Any other index leaves denoms null, so buttons stay at zero and the total
      // keeps its old text.
      int invType = cbInventoryType.SelectedIndex;
      int content = cbContent.SelectedIndex;

      App.Default.inv_type = cbInventoryType.SelectedIndex;
      App.Default.inv_content = cbContent.SelectedIndex;

      // Saved on every redraw, including each inventory event, so MainForm_Shown can restore the
      // selection on the next start.
      App.Default.Save();

      if (lastInventory != null)
      {
        List<DenominationModel>? denoms = null;
        if (invType == 0)
          denoms = lastInventory.InternalDenominations;
        if (invType == 1)
          denoms = lastInventory.DispensableDenominations;
        if (invType == 2)
          denoms = lastInventory.CollectedDenominations;

        // Several entries with the same Value land on one button and are added together, which is
        // why the current text is parsed and summed instead of overwritten; values without a
        // matching btDenom button are skipped.
        denoms?.ForEach((denomination) =>
        {
          var name = $"btDenom{denomination.Value}";
          var bt = grpInventory.Controls.Find(name, true).FirstOrDefault() as Button;
          if (bt != null)
          {
            // In amount mode the sum stays in integer cents here, e.g. 3 units of value 500 add
            // 1500; conversion to currency waits until all entries are summed, because int.Parse
            // could not read formatted text.
            if (content == 0)
              bt.Text = (int.Parse(bt.Text) + denomination.Count).ToString();
            if (content == 1)
              bt.Text = (int.Parse(bt.Text) + (denomination.Count * denomination.Value)).ToString();

            // With several entries per button, the last entry whose Status matches one of these
            // five values decides the color; any other status keeps the current color.
            if (denomination.Status == (int)InventoryStatus.MixedUnknown)
              bt.BackColor = Color.Red;
            if (denomination.Status == (int)InventoryStatus.MixedKnown)
              bt.BackColor = Color.Yellow;
            if (denomination.Status == (int)InventoryStatus.Uniform)
              bt.BackColor = Color.Green;
            if (denomination.Status == (int)InventoryStatus.SortedWithLoss)
              bt.BackColor = Color.LightGreen;
            if (denomination.Status == (int)InventoryStatus.Feeded)
              bt.BackColor = Color.LightBlue;
          }
        });

        // Totals are cents converted to currency in the current culture, e.g. 12345 becomes 123.45
        // with the culture's symbol.
        if (invType == 0)
          btDenomTotal.Text = ((decimal)lastInventory.TotalCentsInternal / 100).ToString("C", CultureInfo.CurrentCulture);
        if (invType == 1)
          btDenomTotal.Text = ((decimal)lastInventory.TotalCentsDispensable / 100).ToString("C", CultureInfo.CurrentCulture); ;
        if (invType == 2)
          btDenomTotal.Text = ((decimal)lastInventory.TotalCentsCollected / 100).ToString("C", CultureInfo.CurrentCulture); ;

        // Runs after the loop over all fifteen buttons, including untouched "0" ones, which become
        // a zero currency string; e.g. "1500" becomes 15.00.
        if (content == 1)
        {
          btDenom1.Text = ((decimal.Parse(btDenom1   .Text) / 100) * 1).ToString("C", CultureInfo.CurrentCulture);
          btDenom2.Text = ((decimal.Parse(btDenom2   .Text) / 100) * 1).ToString("C", CultureInfo.CurrentCulture);
          btDenom5.Text = ((decimal.Parse(btDenom5   .Text) / 100) * 1).ToString("C", CultureInfo.CurrentCulture);
          btDenom10.Text = ((decimal.Parse(btDenom10 .Text) / 100) * 1).ToString("C", CultureInfo.CurrentCulture);
          btDenom20.Text = ((decimal.Parse(btDenom20 .Text) / 100) * 1).ToString("C", CultureInfo.CurrentCulture);
          btDenom50.Text = ((decimal.Parse(btDenom50 .Text) / 100) * 1).ToString("C", CultureInfo.CurrentCulture);
          btDenom100.Text = ((decimal.Parse(btDenom100 .Text) / 100) * 1).ToString("C", CultureInfo.CurrentCulture);
          btDenom200.Text = ((decimal.Parse(btDenom200 .Text) / 100) * 1).ToString("C", CultureInfo.CurrentCulture);
          btDenom500.Text = ((decimal.Parse(btDenom500 .Text) / 100) * 1).ToString("C", CultureInfo.CurrentCulture);
          btDenom1000.Text = ((decimal.Parse(btDenom1000 .Text) / 100) * 1).ToString("C", CultureInfo.CurrentCulture);
          btDenom2000.Text = ((decimal.Parse(btDenom2000 .Text) / 100) * 1).ToString("C", CultureInfo.CurrentCulture);
          btDenom5000.Text = ((decimal.Parse(btDenom5000 .Text) / 100) * 1).ToString("C", CultureInfo.CurrentCulture);
          btDenom10000.Text = ((decimal.Parse(btDenom10000 .Text) / 100) * 1).ToString("C", CultureInfo.CurrentCulture);
          btDenom20000.Text = ((decimal.Parse(btDenom20000 .Text) / 100) * 1).ToString("C", CultureInfo.CurrentCulture);
          btDenom50000.Text = ((decimal.Parse(btDenom50000 .Text) / 100) * 1).ToString("C", CultureInfo.CurrentCulture);
        }
      }

    }

    /// <summary>
    /// Returns currency units from the dispensable list only: 0 asks for TotalCentsDispensable/100,
    /// any other value sums Count*Value/100 over entries with that Value, e.g. counts 3 and 2 at
    /// value 1000 give 50.00. With no inventory the result is 0.
    /// </summary>
    private decimal GetDenominationAmount(int denomination)
    {
      decimal amount = 0;

      if (denomination == 0 && lastInventory != null)
      {
        amount = (decimal)lastInventory.TotalCentsDispensable / 100;
      }
      else
      {
        lastInventory?.DispensableDenominations.ForEach((dn) =>
        {
          if (dn.Value == denomination)
          {
            amount = amount + (decimal)(dn.Count * dn.Value) / 100;
          }
        });
      }
      return amount;
    }
 

    private void btResetMachine_Click(object sender, EventArgs e)
    {
      _logger.BeginScope("btResetMachine_Click");
      _logger.LogInformation("Reset machine button clicked");

      // The continuation runs on a thread-pool thread; a faulted task shows the innermost
      // exception message, and a result other than "0" is shown translated with its raw code.
      client.Reset().ContinueWith(task =>
      {
        if (task.IsFaulted)
        {
          _logger.LogError("Reset error: " + task.Exception?.Message);
          ShowErrorMessage(task.Exception?.GetBaseException().Message ?? Language.Error);
          return;
        }
        var resetResult = task.Result;
    
        _logger.LogInformation("Reset result: {result}", resetResult.ResetResponse.result);
        if (resetResult.ResetResponse.result != "0")
        {
          ShowErrorMessage($"{SolnerenStatusCodes.GetTranslatedResultStatus(resetResult.ResetResponse.result)} ({resetResult.ResetResponse.result})");
        }
      });
    }

    private void btRestartFCC_Click(object sender, EventArgs e)
    {
      _logger.BeginScope("btRestartFCC_Click");
      _logger.LogInformation("Restart FCC button clicked");

      // PowerControl(1) here and PowerControl(0) in btShutdownFCC_Click share the same result
      // handling; only the argument and log text differ.
      client.PowerControl(1).ContinueWith(task =>
      {
        if (task.IsFaulted)
        {
          _logger.LogError("Restart error: " + task.Exception?.Message);
          ShowErrorMessage(task.Exception?.GetBaseException().Message ?? Language.Error);
          return;
        }
        var powerResult = task.Result;
      
        _logger.LogInformation("Restart result: {result}", powerResult.PowerControlResponse1.result);
        if (powerResult.PowerControlResponse1.result != "0")
        {
          ShowErrorMessage($"{SolnerenStatusCodes.GetTranslatedResultStatus(powerResult.PowerControlResponse1.result)} ({powerResult.PowerControlResponse1.result})");
        }
      });
    }

    private void btShutdownFCC_Click(object sender, EventArgs e)
    {
      _logger.BeginScope("btShutdownFCC_Click");
      _logger.LogInformation("Shutdown FCC button clicked");

      client.PowerControl(0).ContinueWith(task =>
      {
        if (task.IsFaulted)
        {
          _logger.LogError("Shutdown error: " + task.Exception?.Message);
          ShowErrorMessage(task.Exception?.GetBaseException().Message ?? Language.Error);
          return;
        }
        var powerResult = task.Result;
       
        _logger.LogInformation("Shutdown result: {result}", powerResult.PowerControlResponse1.result);
        if (powerResult.PowerControlResponse1.result != "0")
        {
          ShowErrorMessage($"{SolnerenStatusCodes.GetTranslatedResultStatus(powerResult.PowerControlResponse1.result)} ({powerResult.PowerControlResponse1.result})");
        }
      });
    }

    private void btDepositar_Click(object sender, EventArgs e)
    {
      _logger.BeginScope("btDepositar_Click");
      _logger.LogInformation("Showing amount picker");
      // A non-positive pick means nothing to deposit, so no form opens.
      var deposit = NumberPicker.PickDecimal(this, btDepositar.Text, Language.DepositAmount, 0, 0);
      if (deposit > 0)
      {
        _logger.LogInformation("Showing deposit form for: " + deposit.ToString());
        _formFactory?.CreateDepositForm()?
          .Deposit(this, deposit);
      }
    } 

    private void cbContent_SelectionChangeCommitted(object sender, EventArgs e)
    {
      UpdateInventoryView();
    }

    private void cbInventoryType_SelectionChangeCommitted(object sender, EventArgs e)
    {
      UpdateInventoryView();
    }

    private void btEntrada_Click(object sender, EventArgs e)
    {
      _logger.BeginScope("btEntrada_Click");
      _logger.LogInformation("Showing replenish origin selector");
      // The selector receives _config; a returned value at or below zero is logged as cancelled.
      var origin = ReplenishOriginSelector.SelectOrigin(this, _config);
      if (origin > 0)
      {
        _logger.LogInformation("Showing replenish form for origin: " + origin.ToString());
        _formFactory?.CreateReplenishmentForm()?
          .Replenish(this, origin);
      }
      else
      {
        _logger.LogInformation("Replenish cancelled");
      }
    }

    private void btSaida_Click(object sender, EventArgs e)
    {
      _logger.BeginScope("btDepositar_Click");
      _logger.LogInformation("Get max amount possible...");
      // The upper bound is the whole dispensable total, whichever inventory view is selected.
      var max = GetDenominationAmount(0);

      _logger.LogInformation("Showing amount picker with max={max}", max);
      var dispense = NumberPicker.PickDecimal(this, btSaida.Text, Language.DispenseAmount, max, max);
      if (dispense > 0)
      {
        _logger.LogInformation("Showing dispense form for: " + dispense.ToString());
        _formFactory?.CreateDispenseForm()?
          .Dispense(this, dispense);
      }
      else
      {
        _logger.LogInformation("Dispense cancelled");
      }
    }

    private void DispenseDenomination(int denomination)
    {

      // Only the dispensable view allows single-denomination dispense, matching
      // GetDenominationAmount, which reads only the dispensable list; both rejections happen
      // before any logging scope opens.
      if (cbInventoryType.SelectedIndex != 1)
      {
        ShowErrorMessage(Language.CannotDispenseFromThisInventory);
        return;
      }

      _logger.BeginScope("DispenseDenomination");
      _logger.LogInformation("Get max amount possible...");
      var max = GetDenominationAmount(denomination);
      if (max == 0)
      {
        ShowErrorMessage(Language.CannotDispenseDenomination);
        return;
      }

      _logger.LogInformation("Showing amount picker with max={max}", max);
      var dispense = NumberPicker.PickDecimal(this, btSaida.Text, Language.DispenseAmount, max, max);
      if (dispense > 0)
      {
        _logger.LogInformation("Showing dispense form for denomination " + denomination.ToString() + " with amount:" + dispense.ToString());
        // Converts the amount to a unit count, e.g. 30.00 for denomination 1000 gives 30/1000*100
        // = 3. The int cast truncates, so 25.00 on 1000 requests 2.
        decimal count = (dispense / denomination) * 100;

        // Unlike btResetMachine_Click, a faulted cash-out is only logged; the user sees a dialog
        // only for a nonzero result code.
        client.CashOut(denomination, (int)count).ContinueWith(task =>
        {
          if (task.IsFaulted)
          {
            _logger.LogError("Dispense error: " + task?.Exception?.Message);
          }
          else
          {
            var res = task.Result;
            _logger.LogInformation("Dispense result: {result}", res.CashoutResponse.result);
            if (res.CashoutResponse.result != "0")
            {
              ShowErrorMessage($"{SolnerenStatusCodes.GetTranslatedResultStatus(res.CashoutResponse.result)}({res.CashoutResponse.result})");
            }
          }
        });
      }
      else
      {
        _logger.LogInformation("Dispense cancelled");
      }
    }

    /// <summary>
    /// Each button handler passes the value in its name, the same value UpdateInventoryView uses to
    /// find the button through btDenom{Value}.
    /// </summary>
    private void btDenom1_Click(object sender, EventArgs e)
    {
      DispenseDenomination(1);
    }

    private void btDenom2_Click(object sender, EventArgs e)
    {
      DispenseDenomination(2);
    }

    private void btDenom5_Click(object sender, EventArgs e)
    {
      DispenseDenomination(5);
    }

    private void btDenom10_Click(object sender, EventArgs e)
    {
      DispenseDenomination(10);
    }

    private void btDenom20_Click(object sender, EventArgs e)
    {
      DispenseDenomination(20);
    }

    private void btDenom50_Click(object sender, EventArgs e)
    {
      DispenseDenomination(50);
    }

    private void btDenom100_Click(object sender, EventArgs e)
    {
      DispenseDenomination(100);
    }

    private void btDenom200_Click(object sender, EventArgs e)
    {
      DispenseDenomination(200);
    }

    private void btDenom500_Click(object sender, EventArgs e)
    {
      DispenseDenomination(500);
    }

    private void btDenom1000_Click(object sender, EventArgs e)
    {
      DispenseDenomination(1000);
    }

    private void btDenom2000_Click(object sender, EventArgs e)
    {
      DispenseDenomination(2000);
    }

    private void btDenom5000_Click(object sender, EventArgs e)
    {
      DispenseDenomination(5000);
    }

    private void btDenom10000_Click(object sender, EventArgs e)
    {
      DispenseDenomination(10000);
    }

    private void btDenom20000_Click(object sender, EventArgs e)
    {
      DispenseDenomination(20000);
    }

    private void btDenom50000_Click(object sender, EventArgs e)
    {
      DispenseDenomination(50000);
    }


    private void btCollect_Click(object sender, EventArgs e)
    {
      _logger.BeginScope("Collect");
      _logger.LogInformation("Collect button clicked");
      // Passes the cached inventory, which is still null if no inventory event has arrived.
      _formFactory?.CreateCollectForm()?
        .Collect(this, lastInventory);
    }

    private void MainForm_Shown(object sender, EventArgs e)
    {

      // Setting SelectedIndex in code does not raise SelectionChangeCommitted, so the grid is not
      // redrawn here; it updates with the first inventory event after Login.
      cbInventoryType.SelectedIndex = App.Default.inv_type;
      cbContent.SelectedIndex = App.Default.inv_content;

      // Data from the login flow comes back only through the client events registered on
      // Activated.
      client.Login();
    }

    private void btDenomTotal_Click(object sender, EventArgs e)
    {
      // The total button reuses the general dispense flow, with the same dispensable maximum.
      btSaida.PerformClick();
    }

    private void btUnlockUnit_Click(object sender, EventArgs e)
    {
      _logger.BeginScope("UnLockUnit");
      _logger.LogInformation("Unlock unit button clicked");
      _logger.LogInformation("Showing destination selector...");
      var origin = LockDeviceSelector.SelectUnlockDevice(this, _config);
      if (origin > 0)
      {
        // For the RCW-50 model, as last reported in status, with selector value 2, a dedicated
        // unlock call is used and its result is read from CollectResponse; every other case calls
        // UnlockUnit with the selected value.
        if (_config.RCWModel == "RCW-50" && origin == 2)
        {
          client.UnlockRCW50().ContinueWith(task =>
          {
            if (task.IsFaulted)
            {
              _logger.LogError("UnlockRCW50 error: " + task?.Exception?.Message);
            }
            else
            {
              var res = task.Result;
              _logger.LogInformation("UnlockRCW50 result: {result}", res.CollectResponse.result);
              if (res.CollectResponse.result != "0")
              {
                ShowErrorMessage($"{SolnerenStatusCodes.GetTranslatedResultStatus(res.CollectResponse.result)} ({res.CollectResponse.result})");
              }
            }
          });
        }
        else
        {
          client.UnlockUnit(origin).ContinueWith(task =>
          {
            if (task.IsFaulted)
            {
              _logger.LogError("Unlock error: " + task?.Exception?.Message);
            }
            else
            {
              var res = task.Result;
              _logger.LogInformation("Unlock result: {result}", res.UnLockUnitResponse.result);
              if (res.UnLockUnitResponse.result != "0")
              {
                ShowErrorMessage($"{SolnerenStatusCodes.GetTranslatedResultStatus(res.UnLockUnitResponse.result)} ({res.UnLockUnitResponse.result})");
              }
            }
          });
        }
      }
      else
      {
        _logger.LogInformation("Unlock cancelled");
      }
    }

    private void btLockUnit_Click(object sender, EventArgs e)
    {
      _logger.BeginScope("LockUnit");
      _logger.LogInformation("lock unit button clicked");
      _logger.LogInformation("Showing destination selector...");
      var origin = LockDeviceSelector.SelectLockDevice(this, _config);
      if (origin > 0)
      {
        // Same pattern as unlock: a faulted task is only logged, and a nonzero result code is
        // shown translated.
        client.LockUnit(origin).ContinueWith(task =>
        {
          if (task.IsFaulted)
          {
            _logger.LogError("Lock error: " + task?.Exception?.Message);
          }
          else
          {
            var res = task.Result;
            _logger.LogInformation("Lock result: {result}", res.LockUnitResponse.result);
            if (res.LockUnitResponse.result != "0")
            {
              ShowErrorMessage($"{SolnerenStatusCodes.GetTranslatedResultStatus(res.LockUnitResponse.result)} ({res.LockUnitResponse.result})");
            }
          }
        });
      }
      else
      {
        _logger.LogInformation("Lock cancelled");
      }
    }

    private void MainForm_Activated(object sender, EventArgs e)
    {
      RegisterEvents();
    }

    private void MainForm_Deactivate(object sender, EventArgs e)
    {
      UnregisterEvents();
    }

    private void btExchange_Click(object sender, EventArgs e)
    {
      _logger.BeginScope("btExchange_Click");
      _logger.LogInformation("Exchange button clicked");
      _logger.LogInformation("Showing cashin form...");
      var cashInForm = _formFactory?.CreateCashInForm();
      if (cashInForm == null)
      {
        _logger.LogError("CashInForm is null");
        return;
      }
      // CashIn returns the deposited value and cash type; both must be set for the exchange flow
      // to continue.
      var (depositedValue, depositedCashType) = cashInForm.CashIn(this);
      if (depositedValue > 0 && depositedCashType != null)
      {
        _logger.LogInformation("Showing exchange mode selector...");
        var exchangeMode = ExchangeModeSelector.SelectMode(this);
        // Mode 1 dispenses the deposited value through the dispense form; mode 2 opens the
        // exchange form with the cash type and true. Any other mode ends silently, without the
        // cancel log.
        if (exchangeMode == 1)
        {
          _logger.LogInformation("Showing dispense form...");
          _formFactory?.CreateDispenseForm()?
            .Dispense(this, depositedValue);
        }
        else if (exchangeMode == 2)
        {
          _logger.LogInformation("Showing exchange form...");
          _formFactory?.CreateExchangeForm()?
            .Exchange(this, depositedValue, depositedCashType, true);
        }
      }
      else
      {
        _logger.LogInformation("Exchange cancelled");
      }

    }

    private void button1_Click(object sender, EventArgs e)
    {
      // Wired to btSair in the designer.
      Close();
    }

    private void btSettings_Click(object sender, EventArgs e)
    {
      // The settings dialog is created directly, not through the factory, and gets TopMost like
      // this form.
      var form = new SettingsForm() { TopMost = true };
      var dr = form.ShowDialog();
      // Only OK refreshes the labels, which read host, protocol and username from App.Default.
      if (dr == DialogResult.OK)
      {
        lbHost.Text = App.Default.host + " (" + App.Default.protocol + ")";
        lbUser.Text = App.Default.username;
      }
    }
  }
}
