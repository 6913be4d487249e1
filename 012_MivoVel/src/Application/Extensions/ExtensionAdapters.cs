/*
 * Registers the security, printer-list, configuration and print adapters with the
 * dependency-injection container at startup. The configuration file is a singleton, so every
 * consumer shares one instance, such as the key check that reads its data on each request. The
 * other adapters are transient, so each resolution gets a new instance. The print implementation
 * is chosen once here from the host operating system.
 */
using System.Runtime.InteropServices;
using Serilog;
using Bravanor.Adapters.Configuration;
using Bravanor.Adapters.Security;
using Bravanor.Commons;
using Bravanor.Infra;
using Bravanor.Ports.Configuration;
using Bravanor.Ports.Hardware;
using Bravanor.Ports.Security;
using Bravanor.Print.Plataform;
using Bravanor.Printers;

namespace MivoVel.Application.Extensions;


public static class ExtensionAdapters{
    
    /// <summary>
    /// Must run before the service provider is built. On any host that is not Windows, every print
    /// request resolves to the generic implementation, which always throws.
    /// </summary>
    public static void RegisterAdapters(this IServiceCollection services)
    {
        //Register Services
        services.AddTransient<IZSDecryptFile, ZSDecryptFile>();
        services.AddTransient<IZSEncryptFile, ZSEncryptFile>();
        services.AddTransient<IZSSecurityKey, ZSSecurityKey>();
        services.AddTransient<IZSPrinterList, ZSPrinterList>();
        services.AddTransient<IZSSecurityAuth, ZSSecurityAuth>();

        //Register Configurations
        services.AddSingleton<IZSConfigurationFile, ZSConfigurationFile>();
        
        //Escolha de plataforma para o Print:
        if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            services.AddTransient<IZSPlataformPrint, ZSPrintWindows>();
        else
            services.AddTransient<IZSPlataformPrint, ZSPrintGeneric>();
    }
}
