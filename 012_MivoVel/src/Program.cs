/*
 * Builds and runs an ASP.NET Core web host that registers the application's adapters, services,
 * controllers, CORS, health checks, certificate authentication and a hosted Worker, alongside
 * singletons for a background queue and TPA state. Serilog handles both host logging and
 * per-request logging. Middleware is added in order: CORS, request logging, a global exception
 * handler that returns a JSON 500 body, a JSON health endpoint, Swagger in Development only, HTTPS
 * redirection, static files, authorization, and then controllers. A fatal startup or run error is
 * logged and rethrown, and buffered logs are flushed on every exit path.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Diagnostics;
using Microsoft.AspNetCore.Diagnostics.HealthChecks;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Serilog;
using Serilog.Events;
using Bravanor.TPAs.Model;
using Bravanor.WorkerService;
using MivoVel.Application.Extensions;

internal class Program
{
    static void Main(string[] args)
    {
        var builder = WebApplication.CreateBuilder(args);

        builder.Services.AddSerilog();

        builder.Host.UseSerilog();

        builder.Services.AddDocumentation();

        builder.Services.RegisterAdapters();

        builder.Services.RegisterServices();

        builder.Services.RegisterControllers();

        builder.Services.AddEndpointsApiExplorer();

        builder.Services.ConfigureCors();

        builder.Services.AddHealthChecks();

        builder.Services.AddHostedService<Worker>();

        builder.Services.AddSingleton<BackgroundWorkerQueue>();

        builder.Services.AddSingleton<ITPAState, TPAState>();

        // Assigns a fresh empty list to the static response collection before the host is built,
        // so it exists before any registered service runs.
        TPAResponseTransaction.Responses = new List<TPAResponse>();

        builder.Services.AddInfraDependency(builder.Configuration);

        // Registers the "Certificate" scheme as the default authentication scheme.
        builder.Services.AddAuthentication("Certificate")
            .AddCertificate();

        var app = builder.Build();

        ExtensionConsoleRedirection.RedirectConsoleToSerilog();

        app.ConfigureCors();

        // Request logging is added before the exception handler, so it wraps it. An exception
        // caught below arrives here as a completed 500 response with no exception, and the status
        // rule below still logs it as Error.
        app.UseSerilogRequestLogging(options =>
        {
            options.MessageTemplate = "HTTP {RequestMethod} {RequestPath} responded {StatusCode} in {Elapsed:0.0000} ms";
            // Level rule: any exception, or a status of 500 or above, logs as Error; everything
            // else logs as Information. For example, a 404 logs as Information and a 503 logs as
            // Error.
            options.GetLevel = (httpContext, elapsed, ex) =>
                ex != null ? LogEventLevel.Error :
                httpContext.Response.StatusCode > 499 ? LogEventLevel.Error : LogEventLevel.Information;
        });

        app.UseExceptionHandler(appError =>
        {
            // Every handled failure gets status 500 and a JSON content type. When no exception
            // feature is present, the response body stays empty.
            appError.Run(async context =>
            {
                context.Response.StatusCode = StatusCodes.Status500InternalServerError;
                context.Response.ContentType = "application/json";

                var exceptionHandlerPathFeature = context.Features.Get<IExceptionHandlerFeature>();
                if (exceptionHandlerPathFeature != null)
                {
                    var exception = exceptionHandlerPathFeature.Error;

                    var request = context.Request;
                    Log.Error(exception, "Unhandled exception occurred. Request: {Method} {Path} {QueryString}",
                        request.Method, request.Path, request.QueryString);

                    // The exception message, the request's trace identifier and a UTC timestamp go
                    // to the client, so the response can be matched against the Error log entry
                    // written above.
                    var errorResponse = new
                    {
                        Error = "An internal server error occurred.",
                        Details = exception.Message,
                        RequestId = context.TraceIdentifier,
                        Timestamp = DateTime.UtcNow
                    };

                    await context.Response.WriteAsync(JsonSerializer.Serialize(errorResponse));
                }
            });
        });

        // Writes the overall health status plus each registered check's name, status and
        // description as JSON.
        app.MapHealthChecks("/api/health", new HealthCheckOptions
        {
            ResponseWriter = async (context, report) =>
            {
                var responseObject = new
                {
                    status = report.Status.ToString(),
                    entries = report.Entries.Select(e => new
                    {
                        name = e.Key,
                        status = e.Value.Status.ToString(),
                        description = e.Value.Description
                    })
                };

                context.Response.ContentType = "application/json";
                await context.Response.WriteAsync(JsonSerializer.Serialize(responseObject));
            }
        });

        // Configure the HTTP request pipeline.
        if (app.Environment.IsDevelopment())
        {
            app.UseSwagger();
            app.UseSwaggerUI();
        }

        app.UseHttpsRedirection();
        app.UseStaticFiles();

        app.UseAuthorization();

        app.MapControllers();

        try
        {
            Log.Information("Starting ValteRo application on {Environment}", app.Environment.EnvironmentName);
            Console.WriteLine("Console output is redirected to the log files!");
            Console.WriteLine("Application is running...");

            // Blocks until the host shuts down.
            app.Run();
        }
        catch (Exception ex)
        {
            Log.Fatal(ex, "Application failed to start");
            // Rethrowing after the Fatal log keeps the failure visible to the process, and the
            // finally block still flushes the logs.
            throw;
        }
        finally
        {
            Log.Information("Application is shutting down");
            Log.CloseAndFlush();
        }
    }
}
