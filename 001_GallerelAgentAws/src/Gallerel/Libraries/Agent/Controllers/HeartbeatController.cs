using Gallerel.Libraries.Agent.Abstractions;
using Gallerel.Libraries.Agent.Extensions;
using Microsoft.AspNetCore.Mvc;

namespace Gallerel.Libraries.Agent.Controllers;

/// <summary>
/// GET Heartbeat: what the web client polls, the source information and the resources of every
/// processor.
/// </summary>
[ApiController]
[Route("Heartbeat")]
public class HeartbeatController(ISourceInformation sourceInformation, IEnumerable<MonitorProcessorRegistration> processors, IServiceProvider serviceProvider) : ControllerBase
{
    [HttpGet]
    public IActionResult Get() => Ok(new
    {
        Source = new
        {
            sourceInformation.AgentType,
            sourceInformation.Environment,
            sourceInformation.Extensions
        },
        Resources = processors.SelectMany(p => p.GetResources(serviceProvider).Snapshot()).ToList()
    });
}
