/*
 * Maintains a single fixed-name resource that mirrors the status code carried by each AI
 * diagnostics message, or removes that resource when the feature is switched off. It keeps no
 * per-cycle state, and every message either replaces the resource or deletes it.
 */
using Microsoft.Extensions.Options;
using Gallerel.Libraries.Agent.Abstractions;
using Gallerel.Libraries.Agent.Dtos.Monitoring;
using Gallerel.Libraries.Agent.Models;
using Gallerel.Libraries.Agent.Settings;

namespace Gallerel.Agent.Aws.DataPipelines.AiDiagnostics.Monitoring;

public class AiDiagnosticsMonitorDataProcessor : IMonitorProcessor<MonitorUnionType, SourceType>
{
    private readonly Services.CategoryTypeService _categoryTypes;
    private readonly IOptionsMonitor<AiDiagnosticsSettingsModel> _settingsMonitor;

    public SourceType HandledType => SourceType.AIDiagnostics;

    /// <summary>
    /// Always true, because this processor has no initial collection to wait for.
    /// </summary>
    public bool InitialProsessingComplete => true;

    public ResourceCollection Resources { get; } = new();

    public AiDiagnosticsMonitorDataProcessor(
        Services.CategoryTypeService categoryTypes,
        IOptionsMonitor<AiDiagnosticsSettingsModel> settingsMonitor)
    {
        _categoryTypes = categoryTypes;
        _settingsMonitor = settingsMonitor;
    }

    public Task ProcessAsync(MonitorUnionType message, CancellationToken token)
    {
        // The setting is read on every message, so switching it off removes any existing resource
        // when the next message arrives.
        if (!_settingsMonitor.CurrentValue.Enabled)
        {
            Resources.RemoveAll(r => r.Name == "Nod-AI-nite");
            return Task.CompletedTask;
        }

        var resource = GetResource(message);
        // The entry is replaced by name, so the collection never holds more than one of these
        // resources.
        Resources.AddOrReplace(resource, r => r.Name == resource.Name);
        return Task.CompletedTask;
    }

    private Resource GetResource(MonitorUnionType message)
    {
        // This assumes every message of this source type carries AIDiagnosticsType, and its status
        // is copied unchanged.
        var resource = new Resource
        {
            Name = "Nod-AI-nite",
            Description = "AI-based diagnostics and log analysis",
            Application = "AI Diagnostics",
            ApplicationDescription = "AI-based diagnostics and log analysis",
            CategoryId = _categoryTypes.AiDiagnostics.CategoryId,
            StatusCode = message.AIDiagnosticsType!.StatusCode
        };

        // Add context-specific guidance based on status
        if (resource.StatusCode == ResourceStatusCodeDto.Error)
        {
            resource.LogText = "AI detected errors in the system logs. Click Details to view analysis and recommended actions.";
        }
        else if (resource.StatusCode == ResourceStatusCodeDto.Warning)
        {
            resource.LogText = "AI detected warnings in the system logs. Click Details to view analysis and recommended actions.";
        }
        else
        {
            // This branch covers Ok and any status code other than Error or Warning.
            resource.LogText = "AI analysis completed successfully. No critical issues detected.";
        }

        return resource;
    }
}
