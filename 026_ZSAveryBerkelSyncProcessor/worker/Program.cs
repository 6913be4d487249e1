using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Hosting.WindowsServices;
using ZSAveryBerkelSync.Processor;
using ZSAveryBerkelSync.Processor.Helpers;

namespace ZSAveryBerkelSync.Worker;

/// <summary>
/// The service the UI installs (ZSAveryBerkelSync.Worker.exe): imports the scale's files from the configured folder while it runs.
/// It reads the INI file of its working directory (a Windows service runs from its own folder).
/// </summary>
public static class Program
{
    public static int Main(string[] args)
    {
        if (WindowsServiceHelpers.IsWindowsService())
            Directory.SetCurrentDirectory(AppContext.BaseDirectory);
        using var host = CreateHost(args, Console.WriteLine);
        if (host == null)
            return 1;
        host.Run();
        return 0;
    }

    /// <summary>
    /// The host that runs the processor, or null (after logging why) when it cannot start.
    /// </summary>
    public static IHost? CreateHost(string[] args, Action<string> log)
    {
        AveryBerkelProcessor processor;
        try
        {
            processor = new AveryBerkelProcessor(ConfigHelper.LoadConfig(), log);
        }
        catch (Exception ex)
        {
            log("Erro ao iniciar: " + ex.Message);
            return null;
        }
        return Host.CreateDefaultBuilder(args)
            .UseWindowsService()
            .ConfigureServices(services => services.AddHostedService(_ => new ProcessorService(processor)))
            .Build();
    }

    /// <summary>
    /// Starts the watcher and imports the files already waiting before the host reports it has started,
    /// so a file dropped afterwards is imported once, by the watcher.
    /// </summary>
    private class ProcessorService(AveryBerkelProcessor processor) : IHostedService
    {
        public Task StartAsync(CancellationToken cancellationToken)
        {
            processor.StartFileWatcher();
            processor.ImportFiles();
            return Task.CompletedTask;
        }

        public Task StopAsync(CancellationToken cancellationToken)
        {
            processor.StopFileWatcher();
            return Task.CompletedTask;
        }
    }
}
