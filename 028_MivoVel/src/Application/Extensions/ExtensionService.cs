/*
 * Registers the printer, print, configuration, TPA, settings and version services as transient,
 * then adds the infrastructure dependencies and an in-memory cache. Each resolution builds a new
 * service instance.
 */
using Bravanor.Adapters.Configuration;
using Bravanor.Adapters.Settings;
using Bravanor.Adapters.TPAs;
using Bravanor.Adapters.Versao;
using Bravanor.Infra;
using Bravanor.Ports.Service;
using Bravanor.Printers;
using Bravanor.Printers.Print;

namespace MivoVel.Application.Extensions
{
    public static class ExtensionService
    {
        public static void RegisterServices(this IServiceCollection services)
        {
            services.AddTransient<IZSPrinterService, ZSPrinterService>();
            services.AddTransient<IZSPrintService, ZSPrintService>();
            services.AddTransient<IZSConfigurationService, ZSConfigurationService>();
            services.AddTransient<IZSTPAService, ZSTPAService>();
            services.AddTransient<IZSSettingsService, ZSSettingsService>();
            services.AddTransient<IZSVersaoService, ZSVersaoService>();

            // Pulls in the data-access registrations so services depending on repositories can be
            // resolved.
            services.AddInfraDependency();
            // Adds IMemoryCache as a singleton, so cached entries outlive the transient services
            // that use them.
            services.AddMemoryCache();
        }
    }
}
