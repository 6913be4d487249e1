/*
 * Holds the checks behind the two validation filters and a helper that builds problem-details
 * responses. ExecuteKeyFilter compares the "key" header with the stored configuration and then
 * checks that the app is active. ExecuteUserFilter passes the "user" and "password" headers to the
 * security service. Failures are reported as exceptions, which the filters map to HTTP status
 * codes.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using System.Net;
using Bravanor.Commons;
using Bravanor.Ports.Configuration;
using Bravanor.Ports.Security;

namespace MivoVel.Filters
{
    public class GenerateValidations
    {
        /// <summary>
        /// Execute validation filter by the header key
        /// </summary>
        /// <param name="context"></param>
        /// <exception cref="EZSInvalidSerialException"></exception>
        public static void ExecuteKeyFilter(ActionExecutingContext context)
        {
            // Resolved per request from the container; the configuration file adapter is a
            // singleton, so this reads shared data.
            var config = context.HttpContext.RequestServices.GetService<IZSConfigurationFile>()!;
            // A missing header yields an empty string, which the next check rejects.
            var key = context.HttpContext.Request.Headers["key"].ToString();

            if (string.IsNullOrEmpty(key))
            {
                throw new EZSInvalidSerialException("key header not found");
            }

            // Case-insensitive compare: stored "ab12" and header "AB12" both become "AB12" and
            // match.
            if (config.Data.Key.ToUpper() != key.ToUpper())
            {
                throw new EZSInvalidSerialException(string.Format("Invalid key '{0}'.", key));
            }

            // Runs after the key check, so a wrong key is reported even when the app is inactive.
            if (!config.Data.IsActive)
            {
                throw new EZSLockAppException("ValteRo is inactive");
            }
        }

        /// <summary>
        /// Execute validation filter by the header user/Password
        /// </summary>
        /// <param name="context"></param>
        public static void ExecuteUserFilter(ActionExecutingContext context)
        {
            // Missing headers reach Check as empty strings; whether that fails is decided by the
            // security service.
            var securityAuth = context.HttpContext.RequestServices.GetService<IZSSecurityAuth>()!;
            var user = context.HttpContext.Request.Headers["user"].ToString();
            var password = context.HttpContext.Request.Headers["password"].ToString();

            securityAuth.Check(user, password);
        }

        /// <summary>
        /// Generate api response object as problem details.
        /// </summary>
        /// <param name="message">message for reponse</param>
        /// <param name="statusCode"> http status code</param>
        /// <returns>A ObjectResult object with a Problem Details</returns>
        public static ObjectResult GenerateResponseProblem(string message, int statusCode)
        {

            // Instance gets a new GUID on every call, so each response carries a distinct
            // identifier.
            var ProblemDetail = new ProblemDetails
            {
                Type = "https://tools.ietf.org/html/rfc9110#section-15.5.2",
                Status = statusCode,
                Detail = message,
                Instance = Guid.NewGuid().ToString()
            };


            // Only the Title depends on the status. For example, 423 gives "Locked", while 400
            // falls to the default and gives "General Error".
            switch (statusCode)
            {
                case (int)HttpStatusCode.Unauthorized:
                    ProblemDetail.Title = "Unauthorized";
                    break;

                case (int)HttpStatusCode.Forbidden:
                    ProblemDetail.Title = "Forbidden";
                    break;

                case (int)HttpStatusCode.Locked:
                    ProblemDetail.Title = "Locked";
                    break;

                case (int)HttpStatusCode.InternalServerError:
                    ProblemDetail.Title = "Internal Server Error";
                    break;

                default:
                    ProblemDetail.Title = "General Error";
                    break;
            }

            // The problem details become the response body.
            var ReturnObject = new ObjectResult(ProblemDetail);

            return ReturnObject;

        }
    }
}
