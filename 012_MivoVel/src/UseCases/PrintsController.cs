using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Swashbuckle.AspNetCore.Annotations;
using MivoVel.Filters;
using Bravanor.Adapters.Service;
using Bravanor.Commons;
using Bravanor.Ports.Service;

namespace MivoVel.UseCases;

/// <summary>
/// Prints controller class
/// </summary>
[Route("[controller]")]
[ApiController]
public class PrintsController : ControllerBase
{
    private readonly ILogger<PrintsController> _logger;
    private readonly IZSPrintService _service;
    private readonly IZSConfigurationService _configuration;
    
    /// <summary>
    /// The constructor assigns instanced class to private variables
    /// </summary>
    /// <param name="logger"> Class responsible for sharing relevant information about program performance - ILogger</param>
    /// <param name="service"> Class responsible for running business rules, calling ports - IZSPrintService</param>
    /// <param name="configuration"> Class responsible for get/set configuration service properties - IZSConfigurationService</param>
    public PrintsController(
        ILogger<PrintsController> logger, 
        IZSPrintService service, 
        IZSConfigurationService configuration)
    {
        _logger = logger;
        _service = service;
        _configuration = configuration;
    }
    
    /// <summary>
    /// Print XML Context
    /// </summary>
    /// <returns></returns>
    /// <response code="200">The report was printed successfully</response>
    /// <response code="400">Error while printing the report</response>
    /// <response code="401">Invalid Authorization</response>
    /// <response code="415">Content type invalid</response>
    /// <response code="423">Locked App</response>
    /// <response code="500">Error Printing</response>
    /// <response code="501">Not implemented to the current OS</response>
    [HttpPost]
    [Consumes("text/plain+base64", "text/plain+zsxml")]
    [Produces("application/json")]
    [SwaggerOperation(Summary = "Print a report.", Description = "Print a report to a specific printer")]
    [SwaggerResponse(400, "If one of the required header is missing or invalid.")]
    [SwaggerResponse(401, "If the serial header is empty or wrong")]
    [SwaggerResponse(415, "If the request content-type is not supported. Should be text/plain+base64 or text/plain+zsxml")]
    [SwaggerResponse(423, "If the application state is not active")]
    [SwaggerResponse(500, "Unexpected server errors")]
    [SwaggerResponse(501, "If the current OS not support the print method.")]
    [KeyValidationFilter]
    public ActionResult Print(
        [FromBody][SwaggerRequestBody(Description = "There are two ways to print a document. \n\n\n\n\n1 -> Using content-type = 'text/plain+base64' you will print directly to the printer, sending the printer commands as base64. \n\n\n\n\n2 -> Using content-type = 'text/plain+zsxml' you can create your own report using our markup language based in XML.", Required = true)] string body,
        [FromHeader][SwaggerParameter(Description = "Printer name", Required = true)] string printer,
        [FromHeader][SwaggerParameter(Description = "Report name, displayed in the queue.", Required = true)] string report,
        [FromHeader][SwaggerParameter(Description = "Number of copies.", Required = false)] short copies = 1
        )
    {
        // Each domain exception maps to one status code. An invalid serial gives 401, a lock gives
        // 423, a printer error gives 400, the media type gives 415 and the platform gives 501.
        // Anything else becomes 500.
        try
        {
            // The raw Content-Type is passed through, so the choice between base64 and zsxml is
            // made in the service, and a mismatch surfaces as EZSInvalidMediaTypeException. The
            // copies header defaults to 1 when absent.
            _service.Print(printer, report, HttpContext.Request.ContentType, copies, body);
            return Ok();
        }
        catch (EZSInvalidSerialException e)
        {
            _logger.LogWarning(e.Message);
            // Unauthorized and BadRequest send the bare message. The Problem calls below wrap it
            // in a problem-details body with the given status.
            return Unauthorized(e.Message);
        }
        catch (EZSLockAppException e)
        {
            _logger.LogWarning(e.Message);
            return Problem(e.Message, statusCode: 423);
        }
        catch (EZSPrinterException e)
        {
            _logger.LogWarning(e.Message);
            return BadRequest(e.Message);
        }
        catch (EZSInvalidMediaTypeException e)
        {
            _logger.LogWarning(e.Message);
            return Problem(e.Message, statusCode: 415);
        }
        catch (EZSPlataformNotSupported e)
        {
            _logger.LogWarning(e.Message);
            return Problem(e.Message, statusCode: 501);
        }
        catch (Exception e)
        {
            // This handler must stay last. C# rejects a catch for a derived type placed after one
            // for its base, and placed earlier it would swallow every specific mapping above. Only
            // this branch logs at error level.
            _logger.LogError(e.Message);
            return Problem(e.Message, statusCode: 500);
        }
    }
}
