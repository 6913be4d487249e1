using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Swashbuckle.AspNetCore.Annotations;
using MivoVel.Filters;
using Bravanor.Ports.Service;

namespace MivoVel.UseCases;

/// <summary>
/// Printers controller class
/// </summary>
[Route("[controller]")]
[ApiController]
public class PrintersController : ControllerBase
{
    private readonly ILogger<PrintersController> _logger;
    private readonly IZSPrinterService _service;
    
    /// <summary>
    /// The constructor assigns instanced class to private variables
    /// </summary>
    /// <param name="logger"> Class responsible for sharing relevant information about program performance - ILogger</param>
    /// <param name="service"> Class responsible for running business rules, calling ports - IZSPrinterService</param>
    public PrintersController(ILogger<PrintersController> logger, IZSPrinterService service)
    {
        _logger = logger;
        _service = service;
    }
    
    /// <summary>
    /// Return Printers name collection
    /// </summary>
    /// <returns>Printers list</returns>
    /// <response code="200">The printers list was returned successfully</response>
    /// <response code="401">Serial Invalid</response>
    /// <response code="423">Locked App</response>
    /// <response code="500">Unexpected server errors</response>
    /// <response code="501">Not available to the current OS</response>
    [UserValidationFilter]
    [HttpGet]
    [Produces("application/json")]
    [SwaggerOperation(Summary = "Return printers list updated.", Description = "It will return only the active printers")]
    [SwaggerResponse(200, "It will return a Json string list, with the printer's names")]
    [ProducesResponseType(typeof(IEnumerable<string>), StatusCodes.Status200OK)]
    [SwaggerResponse(401, "If the serial header is empty or wrong")]
    [SwaggerResponse(423, "If the application state is not active")]
    [SwaggerResponse(500, "Unexpected server errors")]
    [SwaggerResponse(501, "If the list is unavailable for the current OS.")]
    public ActionResult<IEnumerable<string>> GetActivePrinters()
    {
        _logger.LogInformation("GET printers -> Getting active printers");
        // The log line runs before the call, so it is written even when listing fails. This method
        // adds no status of its own: 423, 500 or 501 can only come from the returned result or
        // from an exception leaving the call.
        return _service.GetAllPrinters();
    }
}
