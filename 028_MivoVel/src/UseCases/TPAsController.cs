/*
 * Exposes HTTP endpoints that drive a payment terminal through the injected TPA service. Seven of
 * the POST actions share one pattern: log, await the matching Execute…Async call with the request
 * body, then return whatever the parameterless GetMyState() reports afterwards. For those actions
 * the response body is the service's state read after the call, not a value the call returned.
 * GetStatus looks up a state by id after a fixed one-second pause. Connect, Details and
 * SupportsCancellation return the service's own result, and Cancel calls the service
 * synchronously. Only GetStatus catches exceptions; the other actions let them propagate to the
 * ASP.NET Core pipeline.
 */
using Microsoft.AspNetCore.Mvc;
using Serilog;
using Swashbuckle.AspNetCore.Annotations;
using System;
using System.Threading.Tasks;
using Bravanor.Ports.Service;
using Bravanor.TPAs.Model;

namespace MivoVel.UseCases
{
    [ApiController]
    [Route("[controller]")]
    public class TPAsController : ControllerBase
    {
        private readonly ILogger _logger;
        private readonly IZSTPAService _tpaService;

        public TPAsController(ILogger logger, IZSTPAService tpaService)
        {
            _logger = logger;
            _tpaService = tpaService;
        }

        /// <summary>
        /// Waits one second, then asks the service for the state stored under id. A null result is
        /// answered with a 404 problem response. Any exception is logged with its stack and
        /// returned as 500 carrying the exception message.
        /// </summary>
        [HttpGet("GetStatus/{id}")]
        [SwaggerOperation(Summary = "Get the status of a TPA Transaction")]
        [Produces("application/json")]
        [ProducesResponseType(typeof(TPAResponse), 200)]
        [ProducesResponseType(404)]
        public async Task<IActionResult> GetStatus([SwaggerParameter("Status id", Required = true)] string id)
        {
            try
            {
                // The pause happens on every call, including ids that turn out not to exist, so
                // each status poll takes at least one second.
                await Task.Delay(1000);
                var response = _tpaService.GetMyState(id);

                if (response == null)
                {
                    _logger.Information("Transaction Id not found", "GET GetStatus -> Not found");
                    return Problem("Transaction Id not found", statusCode: 404);
                }

                return Ok(response);
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "GET GetStatus -> Error");
                return Problem(ex.Message, statusCode: 500);
            }
        }

        /// <summary>
        /// The state is read only after the awaited operation finishes. It uses the parameterless
        /// GetMyState, not the id lookup used by GetStatus.
        /// </summary>
        [HttpPost("SupervisorMode")]
        [SwaggerOperation(Summary = "Activate Supervisor Mode on TPA")]
        [Produces("application/json")]
        [ProducesResponseType(typeof(TPAResponse), 200)]
        public async Task<IActionResult> SupervisorMode([FromBody] TPARequest tpaRequest)
        {
            _logger.Information("POST SupervisorMode -> Activating...");

            await _tpaService.ExecuteSupervisorModeAsync(tpaRequest);

            return Ok(_tpaService.GetMyState());
        }

        /// <summary>
        /// Same flow as SupervisorMode. The terminal operation is awaited first, and the reply is
        /// the service state read afterwards.
        /// </summary>
        [HttpPost("Purchase")]
        [SwaggerOperation(Summary = "Activate Payment on TPA")]
        [Produces("application/json")]
        [ProducesResponseType(typeof(TPAResponse), 200)]
        public async Task<IActionResult> Purchase([FromBody] TPARequest tpaRequest)
        {
            _logger.Information("POST Purchase -> Activating...");

            await _tpaService.ExecutePurchaseAsync(tpaRequest);

            return Ok(_tpaService.GetMyState());
        }

        /// <summary>
        /// Same flow as Purchase, with the refund operation awaited before the state is read.
        /// </summary>
        [HttpPost("Refund")]
        [SwaggerOperation(Summary = "Activate Refund on TPA")]
        [Produces("application/json")]
        [ProducesResponseType(typeof(TPAResponse), 200)]
        public async Task<IActionResult> Refund([FromBody] TPARequest tpaRequest)
        {
            _logger.Information("POST Refund -> Activating...");

            await _tpaService.ExecuteRefundAsync(tpaRequest);

            return Ok(_tpaService.GetMyState());
        }

        /// <summary>
        /// Same flow as Purchase; only the service method called differs.
        /// </summary>
        [HttpPost("OpenPeriod")]
        [SwaggerOperation(Summary = "Activate Open Period on TPA")]
        [Produces("application/json")]
        [ProducesResponseType(typeof(TPAResponse), 200)]
        public async Task<IActionResult> OpenPeriod([FromBody] TPARequest tpaRequest)
        {
            _logger.Information("POST OpenPeriod -> Activating...");

            await _tpaService.ExecuteOpenPeriodAsync(tpaRequest);

            return Ok(_tpaService.GetMyState());
        }

        /// <summary>
        /// Same flow as OpenPeriod, calling the close-period operation instead.
        /// </summary>
        [HttpPost("ClosePeriod")]
        [SwaggerOperation(Summary = "Activate Close Period on TPA")]
        [Produces("application/json")]
        [ProducesResponseType(typeof(TPAResponse), 200)]
        public async Task<IActionResult> ClosePeriod([FromBody] TPARequest tpaRequest)
        {
            _logger.Information("POST ClosePeriod -> Activating...");

            await _tpaService.ExecuteClosePeriodAsync(tpaRequest);

            return Ok(_tpaService.GetMyState());
        }

        /// <summary>
        /// Same flow as the operations above, calling the maintenance-mode operation.
        /// </summary>
        [HttpPost("MaintenanceMode")]
        [SwaggerOperation(Summary = "Activate Maintenance Mode on TPA")]
        [Produces("application/json")]
        [ProducesResponseType(typeof(TPAResponse), 200)]
        public async Task<IActionResult> MaintenanceMode([FromBody] TPARequest tpaRequest)
        {
            _logger.Information("POST MaintenanceMode -> Activating...");

            await _tpaService.ExecuteMaintenanceModeAsync(tpaRequest);

            return Ok(_tpaService.GetMyState());
        }

        /// <summary>
        /// Same flow again. The reply is the state after the last-transaction operation completes,
        /// not a separate transaction object returned by the call.
        /// </summary>
        [HttpPost("LastTransaction")]
        [SwaggerOperation(Summary = "Activate Last Transaction on TPA")]
        [Produces("application/json")]
        [ProducesResponseType(typeof(TPAResponse), 200)]
        public async Task<IActionResult> LastTransaction([FromBody] TPARequest tpaRequest)
        {
            _logger.Information("POST LastTransaction -> Activating...");

            await _tpaService.ExecuteLastTransactionAsync(tpaRequest);

            return Ok(_tpaService.GetMyState());
        }

        /// <summary>
        /// Unlike the operations above, Connect returns the value produced by ExecuteConnectAsync
        /// rather than a follow-up GetMyState read.
        /// </summary>
        [HttpPost("Connect")]
        [SwaggerOperation(Summary = "Activate Connect on TPA")]
        [Produces("application/json")]
        [ProducesResponseType(typeof(TPAResponse), 200)]
        public async Task<IActionResult> Connect([FromBody] TPARequest tpaRequest)
        {
            _logger.Information("POST Connect -> Activating...");

            var result = await _tpaService.ExecuteConnectAsync(tpaRequest);
            return Ok(result);
        }

        /// <summary>
        /// tpaModel comes from the route. deviceIp is not in the route template, so under
        /// [ApiController] it binds from the query string, as in Details/{model}?deviceIp=…. Both
        /// values are passed unchanged to the service, and its result is returned as is.
        /// </summary>
        [HttpGet("Details/{tpaModel}")]
        [SwaggerOperation(Summary = "Return TPA details")]
        [Produces("application/json")]
        [ProducesResponseType(typeof(TPAResponse), 200)]
        public async Task<IActionResult> Details(
            [SwaggerParameter("TPA Model", Required = true)] string tpaModel, string deviceIp)
        {
            _logger.Information("GET TPA Details -> Starting...");

            var response = await _tpaService.ExecuteDetailsAsync(tpaModel, deviceIp);
            return Ok(response);
        }

        /// <summary>
        /// Only the model from the route is sent to the service, and its answer is returned
        /// unchanged with 200.
        /// </summary>
        [HttpGet("SupportsCancellation/{tpaModel}")]
        [SwaggerOperation(Summary = "Returns whether the TPA supports cancellation")]
        [Produces("application/json")]
        [ProducesResponseType(typeof(TPAResponse), 200)]
        public async Task<IActionResult> SupportsCancellation(
            [SwaggerParameter("TPA Model", Required = true)] string tpaModel)
        {
            _logger.Information("GET TPA Details -> Starting...");

            var response = await _tpaService.ExecuteSupportsCancellationAsync(tpaModel);
            return Ok(response);
        }

        [HttpPost("Cancel")]
        [SwaggerOperation(Summary = "Abort the connection to the TPA")]
        [Produces("application/json")]
        [ProducesResponseType(typeof(TPAResponse), 200)]
        public async Task<IActionResult> Cancel([FromBody] TPARequest tpaRequest)
        {
            // ExecuteCancel is called synchronously and its return value becomes the 200 body.
            // Nothing is awaited in this action.
            _logger.Information("POST Cancel -> Activating...");

            return Ok(_tpaService.ExecuteCancel(tpaRequest));
        }
    }
}
