/*
 * Offers two CORS setups. The WebApplication overload adds middleware with a policy that accepts
 * any origin, header and method. The service overload registers a named policy with one fixed
 * origin and credentials allowed.
 */
using Microsoft.AspNetCore.Cors.Infrastructure;

namespace MivoVel.Application.Extensions
{
    public static class ExtensionCors
    {
        public static void ConfigureCors(this WebApplication app)
        {
            var policy = new CorsPolicyBuilder();
            policy.AllowAnyHeader();
            policy.AllowAnyMethod();
            policy.AllowAnyOrigin();

            // The built policy is passed straight to the middleware, so no named policy lookup is
            // involved.
            app.UseMiddleware<CorsMiddleware>(policy.Build());
        }

        public static void ConfigureCors(this IServiceCollection services)
        {
            services.AddCors(options =>
            {
                // Takes effect only where the name "CorsPolicy" is referenced; registering it
                // alone changes no responses.
                options.AddPolicy(
                  name: "CorsPolicy",
                  builder => builder
                      .AllowAnyMethod()
                      .AllowAnyHeader()
                      .WithOrigins("http://localhost:5000")
                      .AllowCredentials());
            });
        }
    }
}
