/*
 * Wires the hardware, security and configuration adapters into dependency injection. The
 * configuration file adapter is a singleton, so its state is shared across the process, while the
 * other adapters are transient and built per resolution. The print adapter is chosen once, at
 * registration, from the running operating system.
 */
using Bravanor.Adapters.Configuration;
using Bravanor.Adapters.Security;
using Bravanor.Commons;
using Bravanor.Ports.Configuration;
using Bravanor.Ports.Hardware;
using Bravanor.Ports.Security;
using Bravanor.Print.Plataform;
using Bravanor.Printers;
using System.Runtime.InteropServices;
using Bravanor.Adapters.TPAs;

namespace MivoVel.Application.Extensions
{
    /// <summary>
    /// Print adapter used on operating systems other than Windows; it cannot print.
    /// </summary>
    internal class ZSPrintGeneric : IZSPlataformPrint
    {
        public void SendToOSPrinter(string printerName, byte[] bytes, int copies, string reportName)
        {
            // Every call fails with the operating system description in the message, so callers
            // see which platform refused the print.
            throw new EZSPlataformNotSupported(string.Format("{0} not supported print method", RuntimeInformation.OSDescription));
        }
    }

    public static class ExtensionAdapters
    {
        /// <summary>
        /// Must run before the container is built, because the OS check happens here and not per
        /// request.
        /// </summary>
        public static void RegisterAdapters(this IServiceCollection services)
        {
            services.AddTransient<IZSDecryptFile, ZSDecryptFile>();
            services.AddTransient<IZSEncryptFile, ZSEncryptFile>();
            services.AddTransient<IZSSecurityKey, ZSSecurityKey>();
            services.AddTransient<IZSPrinterList, ZSPrinterList>();
            services.AddTransient<IZSSecurityAuth, ZSSecurityAuth>();
            // Singleton, so every consumer reads the same loaded configuration data.
            services.AddSingleton<IZSConfigurationFile, ZSConfigurationFile>();

            // Decided at startup. On Windows, for example, resolving IZSPlataformPrint yields
            // ZSPrintWindows; elsewhere it yields ZSPrintGeneric, which throws on print.
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                services.AddTransient<IZSPlataformPrint, ZSPrintWindows>();
            }
            else
            {
                services.AddTransient<IZSPlataformPrint, ZSPrintGeneric>();
            }
        }
    }
}
