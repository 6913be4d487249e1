/*
 * Serves an endpoint that opens a Windows Forms settings screen for the device described in the
 * request body. Open checks DeviceType without regard to case. For a TPA it starts
 * LoadTPAFormFromDeviceModel on a thread-pool task, which picks a form by DeviceModel and shows it
 * modally. The HTTP response is sent without waiting for that form. Cashier and scale types get
 * 501 through NotImplemented, and any other type gets 400.
 */
using Microsoft.AspNetCore.Mvc;
using Serilog;
using Swashbuckle.AspNetCore.Annotations;
using System;
using System.Threading.Tasks;
using System.Windows.Forms;
using MivoVel.Views;
using Bravanor.Ports.Service;
using Bravanor.Ports.Settings;

namespace MivoVel.UseCases
{
    [ApiController]
    [Route("[controller]")]
    public class SettingsController : ControllerBase
    {
        private readonly ILogger _logger;
        private readonly IZSSettingsService _settingsService;
        private readonly IServiceProvider _configuration;

        public SettingsController(ILogger logger, IZSSettingsService settingsService, IServiceProvider configuration)
        {
            _logger = logger;
            _settingsService = settingsService;
            this._configuration = configuration;
        }

        /// <summary>
        /// Every reply is a SettingsResponse whose Message explains the outcome. The status is 200
        /// when a TPA form was started, 501 for cashier or scale, and 400 for any other DeviceType.
        /// </summary>
        [HttpGet("Open")]
        [SwaggerOperation(Summary = "Open the device configuration screen")]
        [Produces("application/json")]
        [ProducesResponseType(typeof(SettingsResponse), 200)]
        public IActionResult Open(
            [FromBody, SwaggerRequestBody("Only the 'Posto' field is required. " +
            "\n\n\n\n\n" +
            "When 'DeviceType' and 'DeviceModel' fields are filled in, the configuration screen will be based on these parameters " +
            "\n\n\n\n\n" +
            "[DeviceType] - Optional" +
            "\n\n    TPA\n    CASHIER\n    SCALE" +
            "\n\n\n\n\n" +
            "[DeviceModel] - Optional" +
            "\n\n    [TPA]" +
            "\n      Ingenico = 2" +
            "\n      Verifone_VX = 3" +
            "\n      myPOS = 4" +
            "\n      Verifone_P400 = 6" +
            "\n      VivaWallet = 7" +
            "\n      Paybyrd = 8" +
            "\n      Paytef = 9" +
            "\n      Comercia = 10" +
            "\n      Paymentsense = 11" +
            "\n      Verifone_P630 = 12" +
            "\n\n    [CASHIER]" +
            "\n\n    [SCALE]" +
            "\n\n", Required = true)] SettingsRequest request)
        {
            _logger.Information("Opening Settings");

            // ToLower makes the match case-insensitive, so "TPA" and "Tpa" both reach the first
            // case. The null-conditional turns a missing DeviceType into null, which falls to
            // default and yields 400 with the message " is not a valid DeviceType".
            switch(request.DeviceType?.ToLower())
            {
                case "tpa":

                    // The task is not awaited, so the 200 below is returned while the form may
                    // still be open. Exceptions thrown inside the task do not reach this response.
                    Task.Run(() => LoadTPAFormFromDeviceModel(request));
                    break;

                case "cashier":
                case "scale":
                    return NotImplemented(new SettingsResponse { Message = $"Device {request.DeviceType} not yet implemented" });

                default:
                    return BadRequest(new SettingsResponse { Message = $"{request.DeviceType} is not a valid DeviceType" });
            }

            return Ok(new SettingsResponse { Message = "Settings Ok" });
        }


        /// <summary>
        /// Each listed DeviceModel gets its own form, built from the settings service and the
        /// original request. Every other DeviceModel value falls to the generic FrmTPA.
        /// </summary>
        private void LoadTPAFormFromDeviceModel(SettingsRequest request)
        {
            Form frmTPA = null;
            switch (request.DeviceModel)
            {
                case Bravanor.Ports.Settings.DeviceModelEnum.VivaWallet:
                    frmTPA = new FrmVivaWallet(_settingsService, request);
                    break;

                case Bravanor.Ports.Settings.DeviceModelEnum.Paybyrd:
                    frmTPA = new FrmPaybyrd(_settingsService, request);
                    break;

                case Bravanor.Ports.Settings.DeviceModelEnum.Paytef:
                    frmTPA = new FrmPaytef(_settingsService, request);
                    break;

                case Bravanor.Ports.Settings.DeviceModelEnum.Comercia:
                    frmTPA = new FrmComercia(_settingsService, request);
                    break;

                case Bravanor.Ports.Settings.DeviceModelEnum.Paymentsense:
                    frmTPA = new FrmPaymentsense(_settingsService, request);
                    break;

                case Bravanor.Ports.Settings.DeviceModelEnum.Verifone_P630:
                    frmTPA = new FrmVerifoneP630(_settingsService, request);
                    break;

                default:
                    frmTPA = new FrmTPA(_settingsService, request);
                    break;

            }

            // ShowDialog blocks the running task until the user closes the form.
            frmTPA.ShowDialog();
        }

        /// <summary>
        /// ControllerBase has no helper for 501, so the result is built by hand. It is a JsonResult
        /// with the status and content type set explicitly, keeping the same SettingsResponse shape
        /// as the 200 and 400 replies.
        /// </summary>
        private IActionResult NotImplemented(SettingsResponse result)
        {
            return new JsonResult(result)
            {
                StatusCode = 501,
                ContentType = "application/json"
            };
        }
    }
}
