/*
 * Registers the data access types: DapperContext as a singleton, so its connection string is built
 * once, and each repository as transient, with a new instance for each resolution.
 */
using Microsoft.Extensions.DependencyInjection;
using Bravanor.Infra.Context;
using Bravanor.Infra.Interfaces;
using Bravanor.Infra.Repositories;

namespace Bravanor.Infra
{
    public static class ServiceCollectionExtensions
    {
        public static IServiceCollection AddInfraDependency(this IServiceCollection services)
        {
            // Building it needs IOptions<AppSettings> in the container, and the repositories also
            // need IMemoryCache.
            services.AddSingleton<DapperContext>();

            // Repositories
            services.AddTransient<IConfigPostosRepository, ConfigPostosRepository>();
            services.AddTransient<IVersaoRepository, VersaoRepository>();

            return services;
        }
    }
}
