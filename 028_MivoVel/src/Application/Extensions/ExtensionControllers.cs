/*
 * Registers MVC controllers with strict content negotiation, a global user check on every action,
 * and a plain-text body formatter. The two filters are also registered as scoped services so they
 * can be resolved from the container.
 */
using MivoVel.Application.MediaType;
using MivoVel.Filters;

namespace MivoVel.Application.Extensions
{
    public static class ExtensionControllers
    {
        public static void RegisterControllers(this IServiceCollection services)
        {
            services.AddControllers(options =>
            {
                // With no matching output formatter for the Accept header, the response is 406
                // instead of a default format.
                options.ReturnHttpNotAcceptable = true;

                options.RespectBrowserAcceptHeader = true;

                // Global instance, so user and password headers plus the address check apply to
                // every action.
                options.Filters.Add(new UserValidationFilter());
                options.InputFormatters.Add(new ZSPlainTextMediaType());
            });

            services.AddScoped<UserValidationFilter>();
            services.AddScoped<KeyValidationFilter>();
        }
    }
}
