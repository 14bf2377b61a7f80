/*
 * Builds the read-only details page for an ordinary SQS queue. The thresholds are added first.
 * Then, inside the live read, the queue attributes are loaded and the RedrivePolicy attribute is
 * parsed for the dead-letter target and the maximum receive count. No operations are added.
 */
using Gallerel.Agent.Aws.Common;
using Gallerel.Agent.Aws.Models.Actions;
using Gallerel.Agent.Aws.Settings;
using Gallerel.Libraries.SettingsProtection;
using Microsoft.Extensions.Options;

namespace Gallerel.Agent.Aws.Services.Actions;

/// <summary>
/// Read-only action service for a non-dead-letter Amazon SQS queue.
/// </summary>
public class SqsQueueActionService(
    ILogger<SqsQueueActionService> logger,
    IOptionsMonitor<AgentSettingsModel> settings,
    IAwsClientFactory clientFactory,
    IAwsConsoleLinkService consoleLinks,
    ISaveProtectedSettingsService saveProtectedSettingsService)
    : SqsActionServiceBase(logger, settings, clientFactory, consoleLinks, saveProtectedSettingsService), ISqsQueueActionService
{
    /// <inheritdoc/>
    protected override string CategoryName => "SQS Queue";

    /// <inheritdoc/>
    protected override bool IsDeadLetterQueue => false;

    /// <summary>Gets the details view model for a non-dead-letter queue.</summary>
    public async Task<object> GetDetailsViewModelAsync(string resourceName, string? applicationName, CancellationToken cancellationToken = default)
    {
        var context = ResolveContext(applicationName);
        var viewModel = CreateViewModel<AwsActionViewModel>("Details", resourceName, context);

        AddThresholds(viewModel, context, resourceName);

        await ReadLiveDataAsync(viewModel, async () =>
        {
            // Only the attributes are used here; the queue URL from this call is discarded.
            var (_, attributes) = await ReadQueueAsync(viewModel, context, resourceName, cancellationToken);

            var redrivePolicy = attributes.GetValueOrDefault("RedrivePolicy");
            // The target is read from the policy text. When the queue has no RedrivePolicy, the
            // value passed to ParseDataField is null.
            var deadLetterTargetArn = AgentHelper.ParseDataField(redrivePolicy, "deadLetterTargetArn");

            // The text after the last ':' of the target ARN is shown as the queue name.
            // AddProperty shows "-" for a null or blank result.
            viewModel.AddProperty("Dead-letter queue", AgentHelper.LastSegment(deadLetterTargetArn, ':'));
            viewModel.AddProperty("Maximum receives", AgentHelper.ParseDataField(redrivePolicy, "maxReceiveCount"));
        });

        return viewModel;
    }
}
