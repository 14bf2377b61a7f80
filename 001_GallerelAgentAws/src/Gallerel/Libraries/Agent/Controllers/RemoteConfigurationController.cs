using System.Text.Json;
using System.Text.Json.Nodes;
using Gallerel.Libraries.Agent.Abstractions;
using Gallerel.Libraries.Agent.Settings;
using Gallerel.Libraries.SettingsProtection;
using Microsoft.AspNetCore.Mvc;

namespace Gallerel.Libraries.Agent.Controllers;

/// <summary>
/// Remote configuration: GET gives the form schema and the settings document as stored; POST checks
/// a settings document and saves it through the settings service.
/// </summary>
[ApiController]
[Route("RemoteConfiguration")]
public class RemoteConfigurationController(IRemoteConfigJsonService remoteConfigJsonService, ISaveProtectedSettingsService settingsService, RemoteConfigurationValidation? validation = null) : ControllerBase
{
    [HttpGet]
    public async Task<IActionResult> Get() => Ok(new
    {
        Schema = JsonNode.Parse(remoteConfigJsonService.GetSchema()),
        Settings = JsonNode.Parse(await settingsService.ReadPersistedAsync())
    });

    [HttpPost]
    public async Task<IActionResult> Post([FromBody] JsonElement settings)
    {
        var json = settings.GetRawText();
        var errors = validation?.Invoke(json).ToList() ?? [];
        if (errors.Count > 0)
            return BadRequest(new { Errors = errors });

        var settingsRoot = JsonSerializer.Deserialize<SettingsRoot>(json, SettingsJsonSerializerOptions.JsonSerializerOptions)!;
        await settingsService.SaveAsync(settingsRoot);
        return Ok();
    }
}
