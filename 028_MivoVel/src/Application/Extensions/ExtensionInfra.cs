/*
 * Registers the data-access layer: the AppSettings section bound as options, a Dapper context and
 * the config repository.
 */
using Bravanor.Infra;
using Bravanor.Infra.Context;
using Bravanor.Infra.Interfaces;
using Bravanor.Infra.Model;
using Bravanor.Infra.Repositories;

namespace MivoVel.Application.Extensions
{
    public static class ExtensionInfra
    {

        public static void AddInfraDependency(this IServiceCollection services, IConfiguration configuration)
        {
            // Binds the section named like the class, so settings must live under "AppSettings" in
            // configuration.
            services.Configure<AppSettings>(configuration.GetSection(nameof(AppSettings)));

            // Singleton, so one context instance is shared by every transient repository.
            services.AddSingleton<DapperContext>();
            services.AddTransient<IConfigPostosRepository, ConfigPostosRepository>();
            services.AddOptions();
        }
    }
}
