/*
 * Global action filter that authenticates the user and password headers, then requires the
 * caller's remote IP to equal the server's local IP. Failures become problem responses: 401 for
 * bad credentials, 403 for a different address and 500 for anything else. Setting context.Result
 * stops the action from running. The cast to ControllerBase limits the filter to controllers
 * deriving from it.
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

public class UserValidationFilter : ActionFilterAttribute
{
    public override void OnActionExecuting(ActionExecutingContext context)
    {
        var logger = context.HttpContext.RequestServices.GetService<Microsoft.Extensions.Logging.ILogger<UserValidationFilter>>()!;

        try
        {
            // Credentials are checked before the address, so a remote caller with bad credentials
            // gets 401, not 403.
            GenerateValidations.ExecuteUserFilter(context);
            CheckIP(context.HttpContext.Connection);
        }
        catch (EZSInvalidUserPasswordException e)
        {
            logger.LogWarning(e.Message);
            context.Result = ((ControllerBase)context.Controller).Problem(e.Message, null, StatusCodes.Status401Unauthorized);
        }
        catch (EZSInvalidAddressException e)
        {
            logger.LogWarning(e.Message);
            context.Result = ((ControllerBase)context.Controller).Problem(e.Message, null, StatusCodes.Status403Forbidden);
        }
        catch (Exception e)
        {
            logger.LogWarning(e.Message);
            context.Result = ((ControllerBase)context.Controller).Problem(e.Message, null, StatusCodes.Status500InternalServerError);
        }
    }

    private void CheckIP(ConnectionInfo info)
    {
        if (info.RemoteIpAddress.ToString() != info.LocalIpAddress.ToString())
            throw new EZSInvalidAddressException($"Forbidden request from IP: {info.RemoteIpAddress}");
    }
}
