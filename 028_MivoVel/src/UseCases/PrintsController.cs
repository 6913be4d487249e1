/*
 * Exposes one POST endpoint that sends a print job to a named printer through the injected print
 * service. The action passes the printer, report name, copy count, raw body and the request's
 * Content-Type to the service, which does the printing. The controller's own work is to turn each
 * of the service's exception types into a matching HTTP status code, logging the exception message
 * each time. A successful call returns 200 with no body.
 */
using System;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Swashbuckle.AspNetCore.Annotations;
using MivoVel.Filters;
using Bravanor.Commons;
using Bravanor.Ports.Service;

namespace MivoVel.UseCases
{
    [ApiController]
    [Route("[controller]")]
    public class PrintsController : ControllerBase
    {
        private readonly ILogger<PrintsController> _logger;
        private readonly IZSPrintService _service;
        private readonly IZSConfigurationService _configuration;

        public PrintsController(ILogger<PrintsController> logger, IZSPrintService service, IZSConfigurationService configuration)
        {
            _logger = logger;
            _service = service;
            this._configuration = configuration;
        }

        /// <summary>
        /// printer and report are read from request headers of the same names. When the copies
        /// header is absent, copies defaults to 1. Each failure response carries the exception
        /// message, either as the BadRequest or Unauthorized body or as the Problem detail.
        /// </summary>
        [KeyValidationFilter]
        [HttpPost]
        [SwaggerOperation(Summary = "Print a report.", Description = "Print a report to a specific printer")]
        [Consumes("text/plain+base64", "text/plain+zsxml")]
        [Produces("application/json")]
        [SwaggerResponse(400, "If one of the required header is missing or invalid.")]
        [SwaggerResponse(401, "If the serial header is empty or wrong")]
        [SwaggerResponse(415, "If the request content-type is not supported. Should be text/plain+base64 or text/plain+zsxml")]
        [SwaggerResponse(423, "If the application state is not active")]
        [SwaggerResponse(500, "Unexpected server errors")]
        [SwaggerResponse(501, "If the current OS not support the print method.")]
        public ActionResult Print(
            [FromBody, SwaggerRequestBody("There are two ways to print a document. \n\n\n\n\n" +
                                          "1 -> Using content-type = 'text/plain+base64' you will print directly to the printer, sending the printer commands as base64. \n\n\n\n\n" +
                                          "2 -> Using content-type = 'text/plain+zsxml' you can create your own report using our markup language based in XML.", Required = true)] string body,
            [FromHeader, SwaggerParameter("Printer name", Required = true)] string printer,
            [FromHeader, SwaggerParameter("Report name, displayed in the queue.", Required = true)] string report,
            [FromHeader, SwaggerParameter("Number of copies.", Required = false)] short copies = 1)
        {
            try
            {
                // The Content-Type is passed through unparsed, so the service decides between
                // base64 printer commands and the XML markup. An unsupported type comes back as
                // EZSInvalidMediaTypeException and is mapped to 415 below.
                _service.Print(printer, report, HttpContext.Request.ContentType, copies, body);
                return Ok();
            }
            catch (EZSInvalidSerialException ex)
            {
                // Expected failures are logged at warning level, and the same message is returned
                // to the caller.
                _logger.LogWarning(ex.Message);
                return Unauthorized(ex.Message);
            }
            catch (EZSLockAppException ex)
            {
                _logger.LogWarning(ex.Message);
                // Return 423, not 422, as 422 is not supported in ASP.NET Core taghelpers.
                return Problem(ex.Message, statusCode: (int)423);
            }
            catch (EZSPrinterException ex)
            {
                // Printer-side problems are reported as a client error (400), not as a server
                // error.
                _logger.LogWarning(ex.Message);
                return BadRequest(ex.Message);
            }
            catch (EZSInvalidMediaTypeException ex)
            {
                _logger.LogWarning(ex.Message);
                return Problem(ex.Message, statusCode: (int)415);
            }
            catch (EZSPlataformNotSupported ex)
            {
                _logger.LogWarning(ex.Message);
                // Here 501 means the print method is not supported on the current operating
                // system, not that the endpoint is missing.
                return Problem(ex.Message, statusCode: (int)501);
            }
            catch (Exception ex)
            {
                // Every exception not matched by the typed catches above ends here as 500 and is
                // logged at error level. This clause must stay last, because C# rejects a general
                // catch placed before more specific ones.
                _logger.LogError(ex.Message);
                return Problem(ex.Message, statusCode: (int)500);
            }
        }
    }
}
