using PrideVia.Forms;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using System;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Windows.Forms;



namespace PrideVia
{
    public class Program
    {

        [STAThread]
        public static void Main(string[] args)
        {
            try
            {
                ShowBackoffice(args);
            }
            catch (ConfigurationErrorsException ex)
            {
                try
                {
                    string filename = (ex.InnerException as ConfigurationErrorsException)?.Filename;
                    if (!string.IsNullOrEmpty(filename))
                    {
                        File.Delete(filename);
                    }
                }
                catch
                { }

                System.Diagnostics.Process.GetCurrentProcess().Kill();
            }

        }

        public static IHostBuilder GetHostBuilder()
        {
            return new HostBuilder()
                .ConfigureServices((hostContext, services) =>
                {
                    // Services
                    services.AddSingleton<IAppState, AppState>();
                    services.AddSingleton<Solneren.SolnerenClient>();
                    services.AddSingleton<IFormFactory, FormFactory>();


                    // Forms
                    services.AddTransient<MainForm>();
                    services.AddTransient<DepositForm>();
                    services.AddTransient<DispenseForm>();
                    services.AddTransient<ReplenishmentForm>();
                    services.AddTransient<ExchangeForm>();
                    services.AddTransient<CashInForm>();
                    services.AddTransient<CollectForm>();
                    services.AddTransient<CollectForm>();
                })
                .ConfigureLogging(builder =>
                {
                    builder.SetMinimumLevel(LogLevel.Trace);
                    builder.AddLog4Net("log4net.config");
                });

        }
        public static void ShowBackoffice(string[] args)
        {

           ApplicationConfiguration.Initialize();

            var host = GetHostBuilder().Build();
            using (var scope = host.Services.CreateScope())
            {
                var services = scope.ServiceProvider;
                var logger = services.GetRequiredService<ILogger<Program>>();
                IAppState appState = services.GetRequiredService<IAppState>();

#if DEBUG
                string logMode = "debug";
#else
                string logMode = "release";
#endif

                logger.LogInformation("Starting PrideVia in {mode} mode...", logMode);


                string ip = "192.168.0.25";
                string protocol = "http";
                string user = "backoffice_user";
                string password = "PASSWORD_PLACEHOLDER";
                string showBackground = "0";
                string form = "";

                if (args.Length == 0)
                {
                    logger.LogInformation("No arguments provided, loading settings from config file...");
                    ip = Properties.App.Default.host;
                    protocol = Properties.App.Default.protocol;
                    user = Properties.App.Default.username;
                    password = Properties.App.Default.password;
                    showBackground = Properties.App.Default.show_background ? "1" : "0";

                    if (string.IsNullOrEmpty(ip)) ip = "192.168.0.25";
                    if (string.IsNullOrEmpty(protocol)) protocol = "http";
                    if (string.IsNullOrEmpty(user)) user = "backoffice_user";
                    if (string.IsNullOrEmpty(password)) password = "PASSWORD_PLACEHOLDER";
                }

                if (args.Length > 4)
                {
                    logger.LogInformation("Saving provided arguments...");
                    // Serialize Data - Command line config takes precendence over xml config (was not previously read)
                    ip = args[0];
                    protocol = args[1];
                    user = args[2];
                    password = args[3];
                    showBackground = args[4];
                    if (args.Length > 5)
                    { form = args[5]; }
                }

                Properties.App.Default.host = ip;
                Properties.App.Default.protocol = protocol;
                Properties.App.Default.username = user;
                Properties.App.Default.password = password;
                Properties.App.Default.show_background = (showBackground == "1");
                Properties.App.Default.Save();

                logger.LogInformation("Validating license...");
                if (License.LicenseManager.ValidateKeyFile())
                {
                    logger.LogInformation("Initializing host...");
                    try
                    {
                        if (form == "collect")
                        {
                            logger.LogInformation("Creating collect form...");
                            var collectForm = services.GetRequiredService<CollectForm>();

                            collectForm.StartPosition = FormStartPosition.CenterScreen;
                            collectForm.AutoCollect = true;
                            if (showBackground == "1")
                            {
                                logger.LogInformation("Launching collect form with background...");
                                Application.Run(new LauncherForm(collectForm) { TopMost = true });
                            }
                            else
                            {
                                logger.LogInformation("Launching collect form...");
                                Application.Run(collectForm);
                            }
                        }
                        else
                        {
                            logger.LogInformation("Creating main form...");
                            var mainForm = services.GetRequiredService<MainForm>()!;

                            if (showBackground == "1")
                            {
                                logger.LogInformation("Launching main form with background...");

                                Application.Run(new LauncherForm(mainForm) { TopMost = true });
                            }
                            else
                            {
                                logger.LogInformation("Launching main form...");
                                Application.Run(mainForm);
                            }
                        }

                    }
                    catch (Exception ex)
                    {
                        logger.LogError(ex.Message, ex);
                        MessageBox.Show(ex.Message);
                    }
                }
                else
                {
                    logger.LogError("Invalid license");
                    MessageBox.Show(Properties.Language.InvalidLicense, Properties.Language.Error, MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
        }
    }
}
