/*
 * Action filter that runs the key check before an action and turns its exceptions into problem
 * responses. The mapping is 401 for a missing or wrong key, 423 when the app is inactive and 500
 * for anything else. Setting context.Result short-circuits the pipeline, so the action never runs.
 * The controller is cast to ControllerBase, so the filter only fits actions of controllers that
 * derive from it.
 */
using Microsoft.AspNetCore.Http.HttpResults;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using Serilog;
using Bravanor.Commons;
using Bravanor.Ports.Configuration;
using Bravanor.Ports.Security;
using ILogger = Microsoft.Extensions.Logging.ILogger;

namespace MivoVel.Filters;

public class KeyValidationFilter : ActionFilterAttribute
{
    public override void OnActionExecuting(ActionExecutingContext context)
    {
        // The logger is resolved per request from the request's service provider rather than
        // injected.
        var logger = context.HttpContext.RequestServices.GetService<Microsoft.Extensions.Logging.ILogger<KeyValidationFilter>>()!;

        try
        {
            // The specific catches must stay ahead of the general one. Otherwise every failure
            // would become a 500.
            GenerateValidations.ExecuteKeyFilter(context);
        }
        catch (EZSInvalidSerialException e)
        {
            logger.LogWarning(e.Message);
            context.Result = ((ControllerBase)context.Controller).Problem(e.Message, null, StatusCodes.Status401Unauthorized);
        }
        catch (EZSLockAppException e)
        {
            logger.LogWarning(e.Message);
            context.Result = ((ControllerBase)context.Controller).Problem(e.Message, null, StatusCodes.Status423Locked);
        }
        catch (Exception e)
        {
            logger.LogWarning(e.Message);
            // The catch-all also covers failures outside the checks themselves, such as a
            // configuration service that could not be resolved.
            context.Result = ((ControllerBase)context.Controller).Problem(e.Message, null, StatusCodes.Status500InternalServerError);
        }
    }
}
