/*
 * Holds the checks shared by the key and user action filters, plus a helper that builds problem
 * responses. Each check resolves its dependencies from the request's service provider. A check
 * signals failure only by throwing a typed exception, which the calling filter maps to an HTTP
 * status code. A check that returns normally means the request passed.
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

public class GenerateValidations()
{
    /// <summary>
    /// Checks run in a fixed order: missing header, then key mismatch, then the inactive flag. For
    /// example, a header "abc" against a stored "ABC" passes, because both sides are upper-cased.
    /// Only then is IsActive checked, so only callers holding the right key learn that the app is
    /// locked. If the configuration service is not registered, the dereference below throws and the
    /// filter reports 500.
    /// </summary>
    public static void ExecuteKeyFilter(ActionExecutingContext context)
    {
        //Get Dependencys
        var hostConfig = context.HttpContext.RequestServices.GetService<IZSConfigurationFile>()!;
        
        //Request params
        string keyStr = context.HttpContext.Request.Headers["key"].ToString();

        // A missing header and an empty header both read as an empty string here.
        if (string.IsNullOrEmpty(keyStr))
            throw new EZSInvalidSerialException("key header not found");

        if (hostConfig.Data.Key.ToUpper() != keyStr.ToUpper())
            throw new EZSInvalidSerialException("Invalid key.");

        if (!hostConfig.Data.IsActive)
            throw new EZSLockAppException($"ValteRo is inactive");
    }

    /// <summary>
    /// Absent user or password headers are not rejected here. They are passed to Check as empty
    /// strings.
    /// </summary>
    public static void ExecuteUserFilter(ActionExecutingContext context)
    {
        //Get Dependencys
        var securityAuth = context.HttpContext.RequestServices.GetService<IZSSecurityAuth>()!;

        //Request params
        string user = context.HttpContext.Request.Headers["user"].ToString();
        string password = context.HttpContext.Request.Headers["password"].ToString();
        securityAuth.Check(user, password);
    }

    /// <summary>
    /// Title follows statusCode: 401, 403, 423 and 500 get their standard reason phrases, and any
    /// other code, such as 404, gets "General Error". Instance is a new GUID on each call, so each
    /// response is distinguishable. Type is the same for every status.
    /// </summary>
    public static ObjectResult GenerateResponseProblem(string message, int statusCode)
    {
        var errorProblem = new ProblemDetails
        {
            Type = "https://tools.ietf.org/html/rfc9110#section-15.5.2",
            Status = statusCode,
            Detail = message,
            Instance = Guid.NewGuid().ToString(),
        };

        switch (statusCode)
        {
            case 401:
                errorProblem.Title = "Unauthorized";
                break;
            case 403:
                errorProblem.Title = "Forbidden";
                break;
            case 423:
                errorProblem.Title = "Locked";
                break;
            case 500:
                errorProblem.Title = "Internal Server Error";
                break;
            default:
                errorProblem.Title = "General Error";
                break;
        }
        
        var result = new ObjectResult(errorProblem);

        return result;
    }
}
