/*
 * Registers DapperContext as a singleton, so the password is decoded once, and both repositories
 * as transient. The repositories also need IMemoryCache and AppSettings options registered.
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
            services.AddSingleton<DapperContext>();
            services.AddTransient<IConfigPostosRepository, ConfigPostosRepository>();
            services.AddTransient<IVersaoRepository, VersaoRepository>();

            return services;
        }
    }
}
