using Gallerel.Libraries.Agent.Abstractions;
using Gallerel.Libraries.Agent.Dtos.Monitoring;
using Gallerel.Libraries.Agent.Settings;
using Microsoft.Extensions.Options;

namespace Gallerel.Agent.Aws.Models;

/// <summary>
/// AWS Source information.
/// </summary>
public class SourceInformation(IOptions<EnvironmentSettingsModel> environmentOptions) : ISourceInformation
{
    /// <inheritdoc />
    public string Environment => environmentOptions.Value.Environment;

    /// <inheritdoc />
    public string AgentType => "AWS";

    /// <inheritdoc />
    public SourceDtoExtensions Extensions => default;
}
