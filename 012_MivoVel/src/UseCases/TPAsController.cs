/*
 * Exposes the TPA service over HTTP. Most POST actions take a TPARequest from the JSON body and
 * await the matching service operation. Those for supervisor mode, purchase, refund, periods,
 * maintenance and last transaction discard the operation's own result and answer with the service
 * state read afterwards. Connect, RemoveDevice, Cancel, PairDevice, GetDevices and GetLocations
 * return what the operation produced. Every action first passes the globally registered user
 * filter. Only GetStatus catches exceptions itself; the other actions let them propagate to the
 * framework.
 */
using MivoVel.Application;
using Microsoft.AspNetCore.Http.HttpResults;
using Microsoft.AspNetCore.Mvc;
using Swashbuckle.AspNetCore.Annotations;
using Bravanor.Ports.Service;
using Bravanor.TPAs.Model;
using ILogger = Serilog.ILogger;

namespace MivoVel.UseCases;

[ApiController]
[Route("[controller]")]
public class TPAsController : ControllerBase
{
    /// <summary>
    /// This is Serilog's ILogger through the alias above, so the container must supply a Serilog
    /// logger, not the Microsoft one.
    /// </summary>
    private readonly ILogger _logger;
    /// <summary>
    /// The state-reporting actions read GetMyState after awaiting an operation. The service must
    /// therefore keep the state of the operation just run, and its lifetime decides whether that
    /// state is shared across requests.
    /// </summary>
    private readonly IZSTPAService _tpaService;

    public TPAsController(ILogger logger, IZSTPAService tpaService)
    {
        _logger = logger;
        _tpaService = tpaService;
    }

    [HttpGet("GetStatus/{id}")]
    [SwaggerOperation(Summary = "Get the status of a TPA Transaction")]
    [Produces("application/json")]
    [ProducesResponseType(typeof(TPAResponse), StatusCodes.Status200OK)]
    [ProducesResponseType(StatusCodes.Status404NotFound)]
    public async Task<IActionResult> GetStatus([SwaggerParameter(Description = "Status id", Required = true)] string id)
    {
        try
        {
            // A fixed one-second wait precedes every lookup, so each status call takes at least
            // that long.
            await Task.Delay(1000);
            
            // A null result is treated as an unknown id and answered with 404.
            var result = _tpaService.GetMyState(id);

            if (result == null)
            {
                _logger.Information("Transaction Id not found", "GET GetStatus -> Not found");
                return Problem("Transaction Id not found", null, StatusCodes.Status404NotFound);
            }

            return Ok(result);
        }
        catch (Exception e)
        {
            // Any failure, including one from the service, becomes a 500 problem whose detail is
            // the exception message.
            _logger.Error(e, "GET GetStatus -> Error");
            return Problem(e.Message, null, StatusCodes.Status500InternalServerError);
        }
    }

    [HttpPost("SupervisorMode")]
    [SwaggerOperation(Summary = "Activate Supervisor Mode on TPA")]
    [Produces("application/json")]
    [ProducesResponseType(typeof(TPAResponse), StatusCodes.Status200OK)]
    public async Task<IActionResult> SupervisorMode([FromBody] TPARequest tpaRequest)
    {
        _logger.Information("POST SupervisorMode -> Activating...");

        // The response is the state read after this await completes, not a value returned by the
        // call. An exception here is not caught in this action.
        await _tpaService.ExecuteSupervisorModeAsync(tpaRequest);

        return Ok(_tpaService.GetMyState());
    }

    [HttpPost("Purchase")]
    [SwaggerOperation(Summary = "Activate Payment on TPA")]
    [Produces("application/json")]
    [ProducesResponseType(typeof(TPAResponse), StatusCodes.Status200OK)]
    public async Task<IActionResult> Purchase([FromBody] TPARequest tpaRequest)
    {
        _logger.Information("POST Purchase -> Activating...");

        // Same pattern as supervisor mode. The state is read only after the purchase operation
        // finishes.
        await _tpaService.ExecutePurchaseAsync(tpaRequest);

        return Ok(_tpaService.GetMyState());
    }

    [HttpPost("Refund")]
    [SwaggerOperation(Summary = "Activate Refund on TPA")]
    [Produces("application/json")]
    [ProducesResponseType(typeof(TPAResponse), StatusCodes.Status200OK)]
    public async Task<IActionResult> Refund([FromBody] TPARequest tpaRequest)
    {
        _logger.Information("POST Refund -> Activating...");

        // Same pattern. The refund outcome is reported through the service state, not through the
        // call's return.
        await _tpaService.ExecuteRefundAsync(tpaRequest);

        return Ok(_tpaService.GetMyState());
    }

    [HttpPost("OpenPeriod")]
    [SwaggerOperation(Summary = "Activate Open Period on TPA")]
    [Produces("application/json")]
    [ProducesResponseType(typeof(TPAResponse), StatusCodes.Status200OK)]
    public async Task<IActionResult> OpenPeriod([FromBody] TPARequest tpaRequest)
    {
        _logger.Information("POST OpenPeriod -> Activating...");

        // The period-opening result is read back from the service state after the await.
        await _tpaService.ExecuteOpenPeriodAsync(tpaRequest);

        return Ok(_tpaService.GetMyState());
    }

    [HttpPost("ClosePeriod")]
    [SwaggerOperation(Summary = "Activate Close Period on TPA")]
    [Produces("application/json")]
    [ProducesResponseType(typeof(TPAResponse), StatusCodes.Status200OK)]
    public async Task<IActionResult> ClosePeriod([FromBody] TPARequest tpaRequest)
    {
        _logger.Information("POST ClosePeriod -> Activating...");

        // The period-closing result is also read back from the service state.
        await _tpaService.ExecuteClosePeriodAsync(tpaRequest);

        return Ok(_tpaService.GetMyState());
    }

    [HttpPost("MaintenanceMode")]
    [SwaggerOperation(Summary = "Activate Maintenance Mode on TPA")]
    [Produces("application/json")]
    [ProducesResponseType(typeof(TPAResponse), StatusCodes.Status200OK)]
    public async Task<IActionResult> MaintenanceMode([FromBody] TPARequest tpaRequest)
    {
        _logger.Information("POST MaintenanceMode -> Activating...");

        // Maintenance mode follows the same state-reporting pattern.
        await _tpaService.ExecuteMaintenanceModeAsync(tpaRequest);

        return Ok(_tpaService.GetMyState());
    }

    [HttpPost("LastTransaction")]
    [SwaggerOperation(Summary = "Activate Last Transaction on TPA")]
    [Produces("application/json")]
    [ProducesResponseType(typeof(TPAResponse), StatusCodes.Status200OK)]
    public async Task<IActionResult> LastTransaction([FromBody] TPARequest tpaRequest)
    {
        _logger.Information("POST LastTransaction -> Activating...");

        // The last-transaction data reaches the client only through GetMyState after this await.
        await _tpaService.ExecuteLastTransactionAsync(tpaRequest);

        return Ok(_tpaService.GetMyState());
    }

    [HttpPost("Connect")]
    [SwaggerOperation(Summary = "Activate Connect on TPA")]
    [Produces("application/json")]
    [ProducesResponseType(typeof(TPAResponse), StatusCodes.Status200OK)]
    public async Task<IActionResult> Connect([FromBody] TPARequest tpaRequest)
    {
        _logger.Information("POST Connect -> Activating...");

        // Unlike the state-reporting actions above, the response body is the value this operation
        // returns.
        var result = await _tpaService.ExecuteConnectAsync(tpaRequest);

        return Ok(result);
    }
    
    [HttpPost("RemoveDevice")]
    [SwaggerOperation(Summary = "Remove a device")]
    [Produces("application/json")]
    [ProducesResponseType(typeof(TPAResponse), StatusCodes.Status200OK)]
    public async Task<IActionResult> RemoveDevice([FromBody] TPARequest tpaRequest)
    {
        _logger.Information("POST RemoveDevice -> Activating...");

        // The returned value is sent as is. The service state is not consulted.
        var result = await _tpaService.ExecuteRemoveDeviceAsync(tpaRequest);

        return Ok(result);
    }

    [HttpGet("Details/{tpaModel}")]
    [SwaggerOperation(Summary = "Return TPA details")]
    [Produces("application/json")]
    [ProducesResponseType(typeof(TPAResponse), StatusCodes.Status200OK)]
    public async Task<IActionResult> Details([SwaggerParameter(Description = "TPA Model", Required = true)] string tpaModel, [FromQuery] string? deviceIp)
    {
        _logger.Information("GET TPA Details -> Starting...");
        // deviceIp comes from the query string and is null when absent. The service receives it
        // unchanged, and r is returned unchanged.
        TPADetails r = await _tpaService.ExecuteDetailsAsync(tpaModel, deviceIp);
        TPADetails result = r;
        return Ok(result);
    }

    [HttpGet("SupportsCancellation/{tpaModel}")]
    [SwaggerOperation(Summary = "Returns whether the TPA supports cancellation")]
    [Produces("application/json")]
    [ProducesResponseType(typeof(TPAResponse), StatusCodes.Status200OK)]
    public async Task<IActionResult> SupportsCancellation([SwaggerParameter(Description = "TPA Model", Required = true)] string tpaModel)
    {
        _logger.Information("GET TPA Details -> Starting...");
        // Only the model from the route is passed. No request body or device address is involved.
        var result = await _tpaService.ExecuteSupportsCancellationAsync(tpaModel);

        return Ok(result);
    }

    [HttpPost("Cancel")]
    [SwaggerOperation(Summary = "Abort the connection to the TPA")]
    [Produces("application/json")]
    [ProducesResponseType(typeof(TPAResponse), StatusCodes.Status200OK)]
    public async Task<IActionResult> Cancel([FromBody] TPARequest tpaRequest)
    {
        _logger.Information("POST Cancel -> Activating...");

        // Returns the cancel operation's own result rather than the current service state.
        var result = await _tpaService.ExecuteCancelAsync(tpaRequest);

        return Ok(result);
    }
   
    [HttpPost("PairDevice")]
    [SwaggerOperation(Summary = "Pair a device")]
    [Produces("application/json")]
    [ProducesResponseType(typeof(TPAResponse), StatusCodes.Status200OK)]
    public async Task<IActionResult> PairDevice([FromBody] TPARequest tpaRequest)
    {
        _logger.Information("POST PairDevice -> Activating...");

        // The pairing result is returned directly from the operation.
        var result = await _tpaService.ExecutePairDeviceAsync(tpaRequest);
        return Ok(result);
    }

    [HttpPost("GetDevices")]
    [SwaggerOperation(Summary = "List of devices and status")]
    [Produces("application/json")]
    [ProducesResponseType(typeof(TPAResponse), StatusCodes.Status200OK)]
    public async Task<IActionResult> GetDevices([FromBody] TPARequest tpaRequest)
    {
        _logger.Information("POST GetDevices -> Retrieving devices...");
        // This is a POST with a request body even though it only reads, so its parameters travel
        // in the body rather than the query string.
        var result = await _tpaService.ExecuteGetDevicesAsync(tpaRequest);
        return Ok(result);
    }

    [HttpPost("GetLocations")]
    [SwaggerOperation(Summary = "List of the merchant locations (Revolut)")]
    [Produces("application/json")]
    [ProducesResponseType(typeof(TPAResponse), StatusCodes.Status200OK)]
    public async Task<IActionResult> GetLocations([FromBody] TPARequest tpaRequest)
    {
        _logger.Information("POST GetLocations -> Retrieving locations...");
        // Uses the same body-driven pattern as GetDevices and returns the operation's result
        // directly.
        var result = await _tpaService.ExecuteGetLocationsAsync(tpaRequest);
        return Ok(result);
    }
}
