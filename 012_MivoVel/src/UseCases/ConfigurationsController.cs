using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Swashbuckle.AspNetCore.Annotations;
using MivoVel.Filters;
using Bravanor.Adapters.Configuration;
using Bravanor.Ports.Configuration;
using Bravanor.Ports.Service;

namespace MivoVel.UseCases;

/// <summary>
/// Configurations controller class
/// </summary>
[Route("[controller]")]
[ApiController]
public class ConfigurationsController : ControllerBase
{
    private readonly ILogger<ConfigurationsController> _logger;
    private readonly IZSConfigurationService _service;
    
    /// <summary>
    /// The constructor assigns instanced class to private variables
    /// </summary>
    /// <param name="logger"> Class responsible for sharing relevant information about program performance - ILogger</param>
    /// <param name="service"> Class responsible for running business rules, calling ports - IZSConfigurationService</param>
    public ConfigurationsController(ILogger<ConfigurationsController> logger, IZSConfigurationService service)
    {
        _logger = logger;
        _service = service;
    }
    
    /// <summary>
    /// Return configurations with new devices.
    /// </summary>
    /// <returns>Devices with status Ok</returns>
    /// <response code="200">The devices array was return successfully</response>
    /// <response code="400">User/password is empty</response>
    /// <response code="401">User/password Invalid</response>
    /// <response code="403">Ip address is forbidden</response>
    /// <response code="500">Service makes a fatal error</response>
    [UserValidationFilter]
    [HttpGet]
    [Produces("application/json")]
    [ProducesResponseType(typeof(Configuration), StatusCodes.Status200OK)]
    [SwaggerOperation(Summary = "Return devices list updated.", Description = "With each request, it will check for new device or if any device has been removed.")]
    [SwaggerResponse(401, "If the user/password is empty or wrong")]
    [SwaggerResponse(403, "Can only be used on localhost, other addresses are prohibited")]
    public ActionResult<IZSConfigurationData> GetAll()
    {
        // This method only ever returns 200 with the service result as given. The documented 400,
        // 401 and 403 outcomes are never produced in this body.
        var configs = _service.GetAll();
        _logger.LogInformation("GET configurations -> Ok");
        return Ok(configs);
    }
    
    /// <summary>
    /// Active or inactive a device
    /// </summary>
    /// <returns>Device data</returns>
    /// <response code="200">The devices array was return successfully</response>
    /// <response code="401">User/password Invalid</response>
    [UserValidationFilter]
    [Consumes("application/json")]
    [HttpPatch]
    [Produces("application/json")]
    [ProducesResponseType(typeof(ConfigurationItem), StatusCodes.Status200OK)]
    [ProducesResponseType(401)]
    [ProducesResponseType(403)]
    [SwaggerOperation(Summary = "Active or inactive a device", Description = "You can enable or disable specific device, whether or not making it available to consumers")]
    public ActionResult<ConfigurationItem> ChangeItem([FromBody] ConfigurationItem data)
    {
        // The request body is echoed back unchanged, so the response shows what was sent, not what
        // the service stored. If ChangeItem throws, no 200 is sent and the log line is skipped.
        _service.ChangeItem(data);
        _logger.LogInformation("PATCH configurations -> Ok");
        return Ok(data);
    }

    /// <summary>
    /// Lock de API
    /// </summary>
    [UserValidationFilter]
    [HttpPatch("lock")]
    [ProducesResponseType(200)]
    [ProducesResponseType(401)]
    [ProducesResponseType(403)]
    [SwaggerOperation(Summary = "Lock de API (Except configuration endpoints).")]
    public ActionResult Lock()
    {
        // Lock takes no body. Per the summary, configuration endpoints stay usable while locked,
        // which is what keeps Unlock reachable afterwards.
        _service.Lock();
        _logger.LogInformation("PATCH Lock -> Ok");
        return Ok();
    }
    
    /// <summary>
    /// Unlock de API
    /// </summary>
    [UserValidationFilter]
    [HttpPatch("unlock")]
    [ProducesResponseType(200)]
    [ProducesResponseType(401)]
    [ProducesResponseType(403)]
    [SwaggerOperation(Summary = "Unlock de API.")]
    public ActionResult UnLock()
    {
        // Unlock is the counterpart of Lock and is sent to the same service with no body.
        _service.Unlock();
        _logger.LogInformation("PATCH UnLock -> Ok");
        return Ok();
    }
}
