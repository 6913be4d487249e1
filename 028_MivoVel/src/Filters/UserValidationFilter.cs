/*
 * Action filter applied globally that checks the user and password headers and then requires the
 * caller's address to equal the server's.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using Bravanor.Commons;

namespace MivoVel.Filters
{
    public class UserValidationFilter : ActionFilterAttribute
    {
        /// <summary>
        /// Exceptions are mapped to 401, 403 or 500 problem responses, and setting context.Result
        /// keeps the action from running.
        /// </summary>
        public override void OnActionExecuting(ActionExecutingContext context)
        {
            var logger = context.HttpContext.RequestServices.GetService<ILogger<UserValidationFilter>>()!;

            try
            {
                GenerateValidations.ExecuteUserFilter(context);

                // Reached only if the credential check did not throw, so bad credentials report
                // 401 before any address check.
                CheckIP(context.HttpContext.Connection);
            }
            catch (EZSInvalidUserPasswordException ezs)
            {
                logger.LogWarning(ezs.Message);
                context.Result = ((ControllerBase)context.Controller).Problem(ezs.Message, statusCode: 401);

            }
            catch (EZSInvalidAddressException ex)
            {
                logger.LogWarning(ex.Message);
                // The credentials were valid but the address differed, giving 403.
                context.Result = ((ControllerBase)context.Controller).Problem(ex.Message, statusCode: 403);
            }
            catch (Exception ex)
            {
                logger.LogWarning(ex.Message);
                context.Result = ((ControllerBase)context.Controller).Problem(ex.Message, statusCode: 500);
            }

        }

        /// <summary>
        /// Compares the remote and local addresses as strings.
        /// </summary>
        private void CheckIP(ConnectionInfo info)
        {
            var senderIPAddress = info.RemoteIpAddress;
            var receiverIPAddress = info.LocalIpAddress;

            if (senderIPAddress.ToString() != receiverIPAddress.ToString())
            {
                throw new EZSInvalidAddressException(string.Format("Forbidden request from IP: {0}", senderIPAddress));
            }
        }
    }
}
