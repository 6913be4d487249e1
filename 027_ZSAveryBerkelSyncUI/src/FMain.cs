/*
 * Runs the sync either inside this window or as a Windows service, and lets the user control both.
 * The constructor builds the tray icon, then loads and validates the INI settings, and creates the
 * processor only if they pass. Start, Stop and Config drive the processor's file watcher in this
 * process. The service buttons run sc.exe or use ServiceController against the service name, and
 * each then calls ValidateService, which enables buttons to match the service's current state.
 * Handler and processor messages go to the log box through WriteLog, and minimizing or starting
 * the sync can hide the window to the tray.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.ServiceProcess;
using System.Threading;
using System.Windows.Forms;
using ZSAveryBerkelSync.Processor;
using ZSAveryBerkelSync.Processor.Helpers;
using ZSAveryBerkelSync.Processor.Model;

namespace ZSAveryBerkelSync.UI;

public partial class FMain : Form
{
    /// <summary>
    /// Created in the constructor before LoadConfig, so ShowWindow and HideWindow can use it
    /// without a null check.
    /// </summary>
    private NotifyIcon? _notifyIcon;
    private ContextMenuStrip? _menuTray;
    /// <summary>
    /// Replaced on every LoadConfig call. A processor built earlier keeps the instance it was
    /// given.
    /// </summary>
    private ConfigIni _configIni;
    /// <summary>
    /// Null when the settings failed validation at startup or after a configuration change. Start,
    /// Stop and Start Service create it on demand from the current _configIni.
    /// </summary>
    private AveryBerkelProcessor _processor;
    /// <summary>
    /// Used by sc.exe create and delete and by every ServiceController lookup. ValidateService
    /// matches it case-insensitively.
    /// </summary>
    private string _serviceName = "AveryBerkelSyncService";

    public FMain()
    {
        InitializeComponent();
        // InitializeComponent must run first, because LoadConfig enables and disables the designer
        // buttons.
        InitializeNotifyIcon();
        // If validation fails, _processor stays null and every action button is left disabled.
        if (LoadConfig())
        {
            _processor = new AveryBerkelProcessor(_configIni, WriteLog);
        }
    }

    /// <summary>
    /// Inicialização dos componentes do tray icon.
    /// </summary>
    private void InitializeNotifyIcon()
    {
        _notifyIcon = new NotifyIcon();
        _notifyIcon.Text = "Avery Berkel Sync";
        // The tray shows the executable's own icon.
        _notifyIcon.Icon = System.Drawing.Icon.ExtractAssociatedIcon(Application.ExecutablePath);

        _menuTray = new ContextMenuStrip();
        var menuAbrir = new ToolStripMenuItem("Abrir");
        menuAbrir.Click += (sender, e) => ShowWindow();
        var menuSair = new ToolStripMenuItem("Sair");
        // Application.Exit raises FormClosing, so OnFormClosing still removes the tray icon.
        menuSair.Click += (sender, e) => Application.Exit();

        _menuTray.Items.Add(menuAbrir);
        _menuTray.Items.Add(menuSair);

        _notifyIcon.ContextMenuStrip = _menuTray;

        _notifyIcon.DoubleClick += (sender, e) => ShowWindow();
    }

    /// <summary>
    /// Maps the service state to button states. Stopped enables Start Service, Uninstall and local
    /// Start. Running enables only Stop Service. Paused enables Start Service, Stop Service and
    /// local Start. A missing service enables Install and local Start. Pending states match no case
    /// and leave the buttons unchanged.
    /// </summary>
    private void ValidateService(bool waitALittle = false)
    {
        ServiceController? sc = null;

        if (waitALittle) //evita lentidão na verificação do estado do serviço após instalar
        {
            // This blocks the UI thread for two seconds.
            Thread.Sleep(2000);
        }

        // Checks that the service exists first, because reading Status on a ServiceController for
        // an unknown name throws InvalidOperationException.
        if (ServiceController.GetServices().Any(service => service.ServiceName.Equals(_serviceName, StringComparison.OrdinalIgnoreCase)))
        {
            sc = new ServiceController(_serviceName);
        }

        if (sc != null)
        {
            switch (sc.Status)
            {
                case ServiceControllerStatus.Stopped:
                    // The service is stopped
                    btnStopService.Enabled = false;
                    btnStartService.Enabled = true;

                    btnInstallService.Enabled = false;
                    btnUninstallService.Enabled = true;

                    btnStart.Enabled = true;
                    btnStop.Enabled = false;
                    break;

                case ServiceControllerStatus.Running:
                    // The service is running
                    btnStopService.Enabled = true;
                    btnStartService.Enabled = false;

                    btnInstallService.Enabled = false;
                    btnUninstallService.Enabled = false;

                    btnStart.Enabled = false;
                    btnStop.Enabled = false;
                    break;

                case ServiceControllerStatus.Paused:
                    // The service is paused
                    btnStopService.Enabled = true;
                    btnStartService.Enabled = true;

                    btnInstallService.Enabled = false;
                    btnUninstallService.Enabled = false;

                    btnStart.Enabled = true;
                    btnStop.Enabled = false;
                    break;
            }
        }
        else
        {
            // The service does not exist
            btnStopService.Enabled = false;
            btnStartService.Enabled = false;

            btnInstallService.Enabled = true;
            btnUninstallService.Enabled = false;

            btnStart.Enabled = true;
            btnStop.Enabled = false;
        }
    }

    #region [ Private Methods ]

    /// <summary>
    /// Mostra a janela e coloca-a em primeiro plano.
    /// </summary>
    private void ShowWindow()
    {
        // The window is restored before Show so it doesn't reappear minimized. The tray icon is
        // hidden so only one of the two is visible.
        this.WindowState = FormWindowState.Normal;
        this.ShowInTaskbar = true;
        _notifyIcon.Visible = false;
        this.Show();
        this.Activate();
    }

    /// <summary>
    /// Esconde a janela e mostra o ícone na tray.
    /// </summary>
    private void HideWindow()
    {
        // The form is not hidden, only minimized and removed from the taskbar, so the tray icon is
        // the way back. When called from FMain_Resize, the state is already Minimized.
        this.WindowState = FormWindowState.Minimized;
        this.ShowInTaskbar = false;
        _notifyIcon.Visible = true;
    }

    /// <summary>
    /// Evento OnFormClosing para esconder o ícone quando o processo termina.
    /// </summary>
    /// <param name="e"></param>
    protected override void OnFormClosing(FormClosingEventArgs e)
    {
        //ensure that notification icon is hidden
        if (_notifyIcon != null)
        {
            // Hides the icon so it doesn't stay in the notification area after the process ends.
            _notifyIcon.Visible = false;
        }

        base.OnFormClosing(e); //keep base functionality
    }

    /// <summary>
    /// Left empty but wired to Load in the designer file. Removing it also requires removing that
    /// subscription.
    /// </summary>
    private void Form1_Load(object sender, EventArgs e)
    {

    }

    /// <summary>
    /// Checks run in order and stop at the first failure, so one call shows at most one warning.
    /// For example, an empty PathFiles reports the missing paths even if the XDL file exists.
    /// </summary>
    private bool ValidateConfig() //Validação das configurações do ficheiro INI
    {
        if (string.IsNullOrWhiteSpace(_configIni.PathFiles) || string.IsNullOrWhiteSpace(_configIni.PathXDL))
        {
            MessageBox.Show("Por favor, configure os caminhos dos ficheiros e do XDL.", "Configuração Inválida", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            return false;
        }

        if (!Directory.Exists(_configIni.PathFiles))
        {
            MessageBox.Show("O caminho dos ficheiros não existe.", "Caminho Inválido", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            return false;
        }

        if (!File.Exists(_configIni.PathXDL))
        {
            MessageBox.Show("O ficheiro XDL não existe.", "Ficheiro Inválido", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            return false;
        }


        return true;
    }

    private bool LoadConfig() //carregar configurações do ficheiro INI
    {
        _configIni = ConfigHelper.LoadConfig();

        if (!ValidateConfig())
        {
            btnStart.Enabled = false;
            btnStop.Enabled = false;
            btnInstallService.Enabled = false;
            btnUninstallService.Enabled = false;
            btnStartService.Enabled = false;
            btnStopService.Enabled = false;
            return false;
        }

        if (string.IsNullOrWhiteSpace(_configIni.PathFiles) || string.IsNullOrWhiteSpace(_configIni.PathXDL))
        {
            btnStart.Enabled = false;
            btnStop.Enabled = false;
            btnInstallService.Enabled = false;
            btnUninstallService.Enabled = false;
            btnStartService.Enabled = false;
            btnStopService.Enabled = false;
            return false;
        }

        // ValidateService may then override these. For example, a running service disables Start
        // again.
        btnStart.Enabled = true;
        btnStop.Enabled = false;

        ValidateService(waitALittle: false);

        return true;
    }

    /// <summary>
    /// Splits on Environment.NewLine and returns the first line beginning with "Provider", trimmed,
    /// or an empty string. For example, "[oledb]\r\nProvider=X;Data Source=Y" gives
    /// "Provider=X;Data Source=Y". A line with leading spaces before Provider is not matched,
    /// because it is tested before trimming.
    /// </summary>
    private static string GetConnectionStringFromUdl(string udlContent) //ler UDL
    {
        var lines = udlContent.Split(new[] { Environment.NewLine }, StringSplitOptions.None);

        foreach (var line in lines)
        {
            if (line.StartsWith("Provider") && !string.IsNullOrWhiteSpace(line))
            {
                return line.Trim(); //retorna a primeira linha que ache
            }
        }

        return string.Empty;
    }

    #endregion

    #region [ Events ]

    private void btnConfig_Click(object sender, EventArgs e) //clicar em botão configurações
    {
        var configForm = new FConfig();
        if (configForm.ShowDialog() == DialogResult.OK)
        {
            WriteLog("Configuração alterada");
            // Reloading reruns validation and resets all buttons, including the service buttons,
            // from the new settings.
            // A running watcher (Stop enabled) is stopped; StopFileWatcher throws when none runs.
            if (btnStop.Enabled) _processor.StopFileWatcher();
            // Dropping the processor makes the next Start or Start Service build a new one from
            // the reloaded settings.
            _processor = null;
            LoadConfig();
        }
    }

    private void btnStart_Click(object sender, EventArgs e) //clicar em botão start
    {
        if (_processor == null)
        {
            _processor = new AveryBerkelProcessor(_configIni, WriteLog);
        }
        // The watcher starts before the buttons change and before ImportFiles runs.
        _processor.StartFileWatcher();
        // When the "keep open" box is checked, the window stays visible instead of going to the
        // tray.
        if(!cbNoTrayIcon.Checked)
        {
            HideWindow();
        }
       
        btnStart.Enabled = false;
        btnStop.Enabled = true;
        // Prevents starting the service while the in-process sync is running.
        btnStartService.Enabled = false;
        WriteLog("**********************************");
        WriteLog("Sincronização iniciada");

        // Runs synchronously in the click handler, after the start has been logged.
        _processor.ImportFiles(); //importar ficheiros ao iniciar
    }

    private void btnStop_Click(object sender, EventArgs e)
    {
        if (_processor == null)
        {
            _processor = new AveryBerkelProcessor(_configIni, WriteLog);
        }
       
        _processor.StopFileWatcher();
        // The two lines after this force local Start on and Stop off, whatever state
        // ValidateService applied.
        ValidateService(waitALittle: false);

        btnStart.Enabled = true;
        btnStop.Enabled = false;

        WriteLog("Sincronização parada");
        WriteLog("**********************************");
    }

    private void WriteLog(string message)
    {
        // The timestamp is taken on the calling thread before InvokeEx, using year-month-day and
        // 24-hour time.
        var now = "[" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "]";
        this.InvokeEx(f =>
        {
            f.memoLog.AppendText(now + " - " + message + "\r\n");
            // Repainting straight away lets messages appear even while a handler keeps the UI
            // thread busy, such as the sleep in ValidateService.
            f.memoLog.Refresh();
        });
    }

    private void btnInstallService_Click(object sender, EventArgs e)
    {
        WriteLog("A instalar....");
        // The service executable must sit in the same folder as this application.
        string workerPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ZSAveryBerkelSync.Worker.exe");
        if (!File.Exists(workerPath))
        {
            WriteLog("Ficheiro do serviço não encontrado");
            return;
        }

        // sc.exe needs the space after "binPath=". UseShellExecute with the runas verb triggers
        // the UAC prompt. Declining it throws Win32Exception, which the catch logs.
        var psi = new ProcessStartInfo
        {
            FileName = "sc.exe",
            Arguments = $"create \"{_serviceName}\" binPath= \"{workerPath}\"",
            UseShellExecute = true,
            Verb = "runas"
        };

        try
        {
            using (var process = new Process { StartInfo = psi })
            {
                // The process is not waited on, so "installed" is logged once sc.exe launches. The
                // two-second wait in ValidateService gives it time to finish.
                process.Start();
                WriteLog("Serviço instalado");
            }
        }
        catch (Exception ex)
        {
            WriteLog("Falha na instalação: " + ex.Message);
        }
        ValidateService(waitALittle: true);
    }

    private void btnUninstallService_Click(object sender, EventArgs e)
    {
        WriteLog("A desinstalar...");
        var psi = new ProcessStartInfo
        {
            FileName = "sc.exe",
            Arguments = $"delete \"{_serviceName}\"",
            UseShellExecute = true,
            Verb = "runas"
        };
        try
        {
            var proc = Process.Start(psi);
            // Unlike install, this waits for sc.exe to exit, so ValidateService runs without the
            // extra delay.
            proc.WaitForExit();
            WriteLog("Serviço desinstalado");
        }
        catch (Exception ex)
        {
            WriteLog("Falha na desinstalação: " + ex.Message);
        }
        ValidateService();
    }

    private void FMain_Resize(object sender, EventArgs e)
    {
        if (WindowState == FormWindowState.Minimized)
        {
            // Minimizing sends the window to the tray.
            this.HideWindow();
        }
    }

    private static bool IsRunAsAdmin()
    {
        var id = System.Security.Principal.WindowsIdentity.GetCurrent();
        System.Security.Principal.WindowsPrincipal principal = new(id);
        // Checks membership of the built-in Administrators role for the current process token.
        return principal.IsInRole(System.Security.Principal.WindowsBuiltInRole.Administrator);
    }

    /// <summary>
    /// Relança a aplicação com privilégios de administrador e termina a instância atual.
    /// </summary>
    private void ExecuteNewApplication()
    {
        var startInfo = new ProcessStartInfo()
        {
            UseShellExecute = true,
            WorkingDirectory = Environment.CurrentDirectory,
            FileName = Application.ExecutablePath,

            //if target OS is Windows Vista, we also need to set verb = "runas" to request admin permission
            Verb = "runas",
        };

        // If the elevated launch fails or the user declines UAC, the current instance keeps
        // running and only logs the message.
        try
        {
            using Process exeProcess = Process.Start(startInfo);
        }
        catch
        {
            //user canceled admin request
            WriteLog("This application requires admin privileges to run.");
            return;
        }

        // Exits only after a successful launch. The user must click the service button again in
        // the elevated instance.
        Application.Exit();
    }

    private void btnStartService_Click(object sender, EventArgs e)
    {
        if (_processor == null)
        {
            _processor = new AveryBerkelProcessor(_configIni, WriteLog);
        }
        // Without elevation the app relaunches itself, and this click does nothing further.
        if (!IsRunAsAdmin())
        {
            ExecuteNewApplication();
            return;
        }

        WriteLog("A iniciar....");
        try
        {
            using ServiceController sc = new(_serviceName);

            // Only a Stopped service is started. Paused or pending states skip straight to
            // ValidateService with no log entry.
            if (sc.Status == ServiceControllerStatus.Stopped)
            {
                sc.Start();
                // The UI thread waits at most 30 seconds for the service to report Running; a
                // service that fails while starting ends the wait with a timeout.
                sc.WaitForStatus(ServiceControllerStatus.Running, TimeSpan.FromSeconds(30));
                if (sc.Status == ServiceControllerStatus.Running)
                {
                    WriteLog("Inicializado");
                }
            }

        }
        catch (System.ServiceProcess.TimeoutException tex)
        {
            // Raised when the service has not reached Running after 30 seconds.
            WriteLog($"Error: {tex.Message}");
        }
        catch (InvalidOperationException ioex)
        {
            // Status and Start throw this for a missing service or a failed start. The inner
            // exception, when present, carries the system's reason.
            WriteLog($"Error: {ioex.Message}");
            if (ioex.InnerException != null)
            {
                WriteLog(ioex.InnerException.Message);
            }
        }
        catch (System.ComponentModel.Win32Exception ex)
        {
            WriteLog($"Permissions issue: {ex.Message}");
            if (ex.InnerException != null)
            {
                WriteLog(ex.InnerException.Message);
            }
        }
        // Runs after both success and failure, so the buttons reflect the service's actual state.
        ValidateService();
    }

    private void btnStopService_Click(object sender, EventArgs e)
    {
        if (!IsRunAsAdmin())
        {
            ExecuteNewApplication();
            return;
        }
        WriteLog("A parar...");

        try
        {
            using ServiceController sc = new(_serviceName);

            // Any state other than Stopped, including Paused or pending, receives a Stop request.
            if (sc.Status != ServiceControllerStatus.Stopped)
            {
                sc.Stop();
                // There is no timeout here, so the UI thread waits until the service reports
                // Stopped.
                sc.WaitForStatus(ServiceControllerStatus.Stopped);
                WriteLog($"Serviço '{_serviceName}' parado");
            }
            else
            {
                WriteLog($"Serviço '{_serviceName}' já está parado");
            }
        }
        catch (Exception ex)
        {
            // Every exception from the stop request or the wait ends here and is only logged.
            WriteLog($"Falha ao parar o serviço '{_serviceName}': {ex.Message}");
        }
        ValidateService();
    }

    private void btnClearLog_Click(object sender, EventArgs e)
    {
        memoLog.Clear();
    }

    #endregion
}
