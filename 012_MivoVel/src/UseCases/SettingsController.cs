/*
 * Exposes an HTTP GET endpoint that reads a device type and model from the request body and opens
 * a matching Windows Forms settings screen. Open checks the device type. For "tpa" it starts the
 * form on a background task and replies at once. For cashier and scale it replies 501 through
 * NotImplemented, and for any other type it replies 400. LoadTPAFormFromDeviceModel picks the form
 * class by device model and falls back to a generic terminal form. Every form receives the
 * settings service together with the original request.
 */
using Serilog;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Swashbuckle.AspNetCore.Annotations;
using Bravanor.Ports.Settings;
using Bravanor.Ports.Service;
using MivoVel.Views;
using System.Windows.Forms;

namespace MivoVel.UseCases;

/// <summary>
/// Settings controller class
/// </summary>
[Route("[controller]")]
[ApiController]
public class SettingsController : ControllerBase
{
    private readonly Serilog.ILogger _logger;
    private readonly IZSSettingsService _settingsService;
    private readonly IServiceProvider _configuration;

    /// <summary>
    /// The constructor assigns instanced class to private variables
    /// </summary>
    /// <param name="logger"> Class responsible for sharing relevant information about program performance - ILogger</param>
    /// <param name="settingsService"> Class responsible for gathering system settings, environment, and device - IZSSettingsService</param>
    /// <param name="configuration"> Service provider - IServiceProvider</param>
    public SettingsController(
        Serilog.ILogger logger,
        IZSSettingsService settingsService,
        IServiceProvider configuration)
    {
        _logger = logger;
        _settingsService = settingsService;
        _configuration = configuration;
    }

    /// <summary>
    /// Open the device settings screen
    /// </summary>
    /// <param name="request">The parameters used to open the settings screen.</param>
    /// <returns></returns>
    /// <response code="200">Settings Ok</response>
    /// <response code="400">Bad Request</response>
    /// <response code="501">Device not implemented</response>
    [HttpGet("Open")]
    [Produces("application/json")]
    [ProducesResponseType(typeof(SettingsResponse), StatusCodes.Status200OK)]
    [SwaggerOperation(Summary = "Open the device configuration screen")]
    public IActionResult Open([FromBody][SwaggerRequestBody(Description = "Only the 'Posto' field is required. \n\n\n\n\nWhen 'DeviceType' and 'DeviceModel' fields are filled in, the configuration screen will be based on these parameters \n\n\n\n\n[DeviceType] - Optional\n\n    TPA\n    CASHIER\n    SCALE\n\n\n\n\n[DeviceModel] - Optional\n\n    [TPA]\n      Ingenico = 2\n      Verifone_VX = 3\n      myPOS = 4\n      Verifone_P400 = 6\n      VivaWallet = 7\n      Paybyrd = 8\n      Paytef = 9\n      Comercia = 10\n      Paymentsense = 11\n      Verifone_P630 = 12\n\n    [CASHIER]\n\n    [SCALE]\n\n", Required = true)] SettingsRequest request)
    {
        _logger.Information("Opening Settings");

        // Lower-casing makes the match case-insensitive, so "TPA", "Tpa" and "tpa" all reach the
        // same branch.
        switch (request.DeviceType.ToLower())
        {
            case "tpa":
                // The task is not awaited, so the 200 response is sent before the form is shown or
                // closed. Nothing the user enters in the form changes what this request returns.
                Task.Run(() => { LoadTPAFormFromDeviceModel(request); });
                break;

            case "cashier":
            case "scale":
                return NotImplemented(new SettingsResponse { Message = $"Device {request.DeviceType} not yet implemented" });
                
            default:
                return BadRequest(new SettingsResponse { Message = $"{request.DeviceType} is not a valid DeviceType" });

        }

        // Only the "tpa" branch reaches this line; every other branch returns earlier.
        return Ok(new SettingsResponse { Message = "Settings Ok" });
    }

    private void LoadTPAFormFromDeviceModel(SettingsRequest request)
    {
        System.Windows.Forms.Form frm = null;

        // Any model without a case of its own gets the generic FrmTPA form from the default
        // branch.
        switch (request.DeviceModel)
        {
            case DeviceModelEnum.VivaWallet_POS:
                frm = new FrmVivaWallet(_settingsService, request);
                break;

            case DeviceModelEnum.Paybyrd_POS:
                frm = new FrmPaybyrd(_settingsService, request);
                break;
            
            case DeviceModelEnum.Paytef_POS:
                frm = new FrmPaytef(_settingsService, request);
                break;

            case DeviceModelEnum.Comercia_Global_POS:
                frm = new FrmComercia(_settingsService, request);
                break;

            case DeviceModelEnum.Paymentsense_POS:
                frm = new FrmPaymentsense(_settingsService, request);
                break;

            case DeviceModelEnum.Verifone_P630_PC_POS:
                frm = new FrmVerifoneP630(_settingsService, request);
                break;

            default:
                frm = new FrmTPA(_settingsService, request);
                break;
        }

        // ShowDialog runs a modal loop and blocks the background task's thread until the user
        // closes the form. frm is always assigned by this point, because the default branch covers
        // every unlisted model.
        frm.ShowDialog();
    }


    /// <summary>
    /// Builds a JSON body with status 501, which Open returns for the cashier and scale device
    /// types.
    /// </summary>
    private IActionResult NotImplemented(SettingsResponse result)
    {
        var jsonResult = new JsonResult(result)
        {
            StatusCode = StatusCodes.Status501NotImplemented,
            ContentType = "application/json"
        };
        return jsonResult;
    }
}
