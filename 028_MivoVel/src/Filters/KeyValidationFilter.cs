/*
 * Action filter attribute that guards actions with the service key.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using Bravanor.Commons;

namespace MivoVel.Filters
{
    /// <summary>
    /// It runs the key check and turns each failure into a problem-details response. Setting
    /// context.Result stops the action from running.
    /// </summary>
    public class KeyValidationFilter : ActionFilterAttribute
    {
        public override void OnActionExecuting(ActionExecutingContext context)
        {
            // The logger is taken from request services because attribute instances are not built
            // by the container.
            var logger = context.HttpContext.RequestServices.GetService<ILogger<KeyValidationFilter>>()!;

            try
            {
                GenerateValidations.ExecuteKeyFilter(context);
            }
            catch (EZSInvalidSerialException ezs)
            {
                logger.LogWarning(ezs.Message);
                // The cast assumes the controller derives from ControllerBase; a bad or missing
                // key gives 401.
                context.Result = ((ControllerBase)context.Controller).Problem(ezs.Message, statusCode: 401);

            }
            catch (EZSLockAppException le)
            {
                logger.LogWarning(le.Message);
                // The key matched but the app is inactive, so the response is 423 Locked.
                context.Result = ((ControllerBase)context.Controller).Problem(le.Message, statusCode: 423);
            }
            catch (Exception ex)
            {
                // Any other failure, such as a missing configuration service, gives 500 with the
                // exception message.
                logger.LogWarning(ex.Message);
                context.Result = ((ControllerBase)context.Controller).Problem(ex.Message, statusCode: 500);
            }

        }
    }
}
