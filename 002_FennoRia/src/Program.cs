/*
 * Builds the web host, registers the database context, a logger, the configuration, the merchant
 * and authentication services and four hosted background services, then runs the host until
 * shutdown.
 */
using Microsoft.EntityFrameworkCore;
using FennoRia.Application.Service;
using FennoRia.Application.Utils;
using FennoRia.Infrastructure;
using FennoRia.Persistense.Context;
using FennoRia.Persistense.Services;
using FennoRia.UserInterface;

internal class Program
{
    private static void Main(string[] args)
    {
        var builder = WebApplication.CreateBuilder(args);

        // The context is registered per scope, but the hosted services below each build their own
        // VelsaToContext from the configuration.
        builder.Services.AddDbContext<VelsaToContext>((Action<DbContextOptionsBuilder>)null, ServiceLifetime.Scoped, ServiceLifetime.Scoped);
        builder.Services.AddSingleton<Microsoft.Extensions.Logging.ILogger, IfoodLog>();
        builder.Services.AddSingleton<IZSConfiguration, ZSConfiguration>();
        builder.Services.AddSingleton<IMerchantService, MerchantService>();
        builder.Services.AddSingleton<IIfoodAuthService, IfoodAuthService>();

        builder.Services.AddHostedService<NotifyIfoodService>();
        builder.Services.AddHostedService<NotifyVelsaToService>();
        builder.Services.AddHostedService<NotifyUserService>();
        builder.Services.AddHostedService<NotifyVelsaToStoreService>();

        var app = builder.Build();

        app.Run();
    }
}
