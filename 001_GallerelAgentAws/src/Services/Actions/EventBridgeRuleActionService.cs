/*
 * Builds the EventBridge rule views and rule operations from per-rule thresholds stored in the
 * account settings and live rule data. Every method splits the resource name into event bus and
 * rule name. The parts go to AWS calls and console links, and the full name is used for matching
 * settings and for messages. The details and edit views both fill thresholds from settings through
 * AddThresholds, and the edit view also embeds the details view as its parent. EditThresholdsAsync
 * writes a specific rule entry through SaveSpecificAsync, while enable and disable each pass a
 * single SDK call to ExecuteAsync.
 */
using Gallerel.Agent.Aws.Common;
using Gallerel.Agent.Aws.DataPipelines.EventBridge.Monitoring;
using Gallerel.Agent.Aws.DataPipelines.EventBridge.Monitoring.Processors;
using Gallerel.Agent.Aws.Models.Actions;
using Gallerel.Agent.Aws.Settings.EventBridge;
using Gallerel.Libraries.SettingsProtection;

namespace Gallerel.Agent.Aws.Services.Actions;

/// <summary>
/// Management actions for an EventBridge rule: details, thresholds, and enabling or disabling a rule.
/// </summary>
public class EventBridgeRuleActionService(
    Microsoft.Extensions.Logging.ILogger<EventBridgeRuleActionService> logger,
    Microsoft.Extensions.Options.IOptionsMonitor<Settings.AgentSettingsModel> settings,
    IAwsClientFactory clientFactory,
    IAwsConsoleLinkService consoleLinks,
    ISaveProtectedSettingsService saveProtectedSettingsService)
    : AwsActionServiceBase(logger, settings, clientFactory, consoleLinks, saveProtectedSettingsService),
        IEventBridgeRuleActionService
{
    /// <summary>
    /// The operation name for enabling a rule.
    /// </summary>
    public const string EnableOperationName = "EnableRule";

    /// <summary>
    /// The operation name for disabling a rule.
    /// </summary>
    public const string DisableOperationName = "DisableRule";

    protected override string CategoryName => "EventBridge Rule";

    /// <summary>
    /// Loads the details view for a rule: its configuration, description, matching expression, and targets.
    /// </summary>
    public async Task<object> GetDetailsViewModelAsync(string resourceName, string applicationName, CancellationToken cancellationToken = default)
    {
        var context = ResolveContext(applicationName);
        // The bus and rule names go to the console link and the SDK requests; resourceName itself
        // is kept for matching stored rule settings.
        var (eventBusName, ruleName) = AwsEventBridgeMonitorDataCollector.SplitResourceName(resourceName);

        var viewModel = CreateViewModel<EventBridgeRuleDetailsViewModel>("Details", resourceName, context);
        viewModel.LinkToAwsConsole = ConsoleLinks.GetEventBridgeRuleUrl(context.Region, eventBusName, ruleName);
        // Thresholds come from stored settings only, so they are filled before and apart from the
        // live read.
        AddThresholds(viewModel, context, resourceName);

        // Stays null unless DescribeRule answers; the operation checks below treat null as
        // unknown.
        string? state = null;

        await ReadLiveDataAsync(viewModel, async () =>
        {
            var eventBridge = ClientFactory.GetEventBridgeClient(context.Account, context.Region);
            var ruleResponse = await eventBridge.DescribeRuleAsync(new Amazon.EventBridge.Model.DescribeRuleRequest
            {
                Name = ruleName,
                EventBusName = eventBusName,
            }, cancellationToken);

            // A response without a state leaves state null, which later offers both operations.
            state = ruleResponse.State?.Value;
            viewModel.Arn = ruleResponse.Arn ?? string.Empty;
            viewModel.EventPattern = ruleResponse.EventPattern ?? string.Empty;
            viewModel.ScheduleExpression = ruleResponse.ScheduleExpression ?? string.Empty;

            viewModel.AddProperty("State", state);
            viewModel.AddProperty("Event bus", eventBusName);
            viewModel.AddProperty("Description", ruleResponse.Description);
            viewModel.AddProperty("Managed by", ruleResponse.ManagedBy);

            // Reads every page of targets until no token remains; unlike alarm history, the number
            // of targets has no cap.
            string? nextToken = null;

            do
            {
                var targetsResponse = await eventBridge.ListTargetsByRuleAsync(new Amazon.EventBridge.Model.ListTargetsByRuleRequest
                {
                    Rule = ruleName,
                    EventBusName = eventBusName,
                    NextToken = nextToken,
                }, cancellationToken);

                viewModel.Targets.AddRange((targetsResponse.Targets ?? []).Select(target => new EventBridgeTargetRow(
                    target.Id ?? string.Empty,
                    target.Arn ?? string.Empty,
                    string.IsNullOrEmpty(target.DeadLetterConfig?.Arn) ? "-" : target.DeadLetterConfig.Arn)));

                nextToken = targetsResponse.NextToken;
            }
            while (!string.IsNullOrEmpty(nextToken));
        });

        // With a known state exactly one operation is offered: Enable when IsEnabledState rejects
        // it, Disable when it accepts it; a null state offers both.
        if (state == null || !EventBridgeRuleMonitorDataProcessor.IsEnabledState(state))
        {
            viewModel.Operations.Add(new AwsOperation { Name = EnableOperationName, DisplayName = "Enable rule", ConfirmMessage = "Are you sure you want to enable this rule? It starts reacting to events or its schedule right away.", SuccessMessage = "The rule is enabled", Icon = "fa-play", ButtonClass = "btn-success" });
        }

        if (state == null || EventBridgeRuleMonitorDataProcessor.IsEnabledState(state))
        {
            viewModel.Operations.Add(new AwsOperation { Name = DisableOperationName, DisplayName = "Disable rule", ConfirmMessage = "Are you sure you want to disable this rule? Events that match while it is disabled are not delivered to its targets.", SuccessMessage = "The rule is disabled", Icon = "fa-stop", ButtonClass = "btn-danger" });
        }

        return viewModel;
    }

    /// <summary>
    /// Loads the edit view for a rule: its thresholds and description.
    /// </summary>
    public async Task<object> GetEditViewModelAsync(string resourceName, string applicationName, CancellationToken cancellationToken = default)
    {
        var context = ResolveContext(applicationName);
        var (eventBusName, ruleName) = AwsEventBridgeMonitorDataCollector.SplitResourceName(resourceName);

        // The edit view uses the plain action view model, since it shows only thresholds,
        // description and the parent details.
        var viewModel = CreateViewModel<AwsActionViewModel>("Edit", resourceName, context);
        viewModel.LinkToAwsConsole = ConsoleLinks.GetEventBridgeRuleUrl(context.Region, eventBusName, ruleName);
        AddThresholds(viewModel, context, resourceName);

        // The parent is a full details view, which calls AddThresholds again for its own view
        // model and reads the rule and all its targets.
        await AddParentDetailsAsync(viewModel, () => GetDetailsViewModelAsync(resourceName, applicationName, cancellationToken));

        return viewModel;
    }

    /// <summary>
    /// Saves the thresholds and description of a specific rule, or removes them when resetting to the defaults.
    /// </summary>
    public async Task<AwsActionResult> EditThresholdsAsync(string resourceName, string applicationName, IReadOnlyDictionary<string, string> values, string? description, bool reset, CancellationToken cancellationToken = default)
    {
        try
        {
            var context = ResolveContext(applicationName);
            // Unlike AddThresholds, this assigns a new configuration to the account when none
            // exists, so SaveSpecificAsync has a rule list to change.
            var configuration = context.Account.EventBridge ??= new EventBridgeConfiguration();

            // All three values are read with int.MaxValue as their upper bound before anything is
            // saved, so the callback below only copies finished values.
            var failedInvocationsError = ReadThreshold(values, nameof(SpecificEventBridgeRule.FailedInvocationsError), int.MaxValue);
            var throttledRulesWarning = ReadThreshold(values, nameof(SpecificEventBridgeRule.ThrottledRulesWarning), int.MaxValue);
            var invocationsSentToDlqWarning = ReadThreshold(values, nameof(SpecificEventBridgeRule.InvocationsSentToDlqWarning), int.MaxValue);

            // SaveSpecificAsync receives the rule list, the full resource name, the region, the
            // reset flag and the description; the callback sets the three thresholds on the entry
            // it is given.
            return await SaveSpecificAsync(configuration.SpecificRules, resourceName, context.Region, reset, description, specific =>
            {
                specific.FailedInvocationsError = failedInvocationsError;
                specific.ThrottledRulesWarning = throttledRulesWarning;
                specific.InvocationsSentToDlqWarning = invocationsSentToDlqWarning;
            });
        }
        catch (ArgumentException ex)
        {
            // Any ArgumentException from resolving the context or reading the values becomes a
            // failed result titled "Bad Settings", with the message passed as both texts.
            return AwsActionResult.Failed("Bad Settings", ex.Message, ex.Message);
        }
    }

    /// <summary>
    /// Enables the rule, so it starts reacting to events or its schedule again.
    /// </summary>
    public Task<AwsActionResult> EnableAsync(string resourceName, string applicationName, CancellationToken cancellationToken = default)
    {
        var context = ResolveContext(applicationName);
        var (eventBusName, ruleName) = AwsEventBridgeMonitorDataCollector.SplitResourceName(resourceName);

        // The delegate returns the EnableRule task directly rather than awaiting it inside; the
        // success message uses the full resource name.
        return ExecuteAsync("Enable", $"Rule '{resourceName}' is enabled", () => ClientFactory.GetEventBridgeClient(context.Account, context.Region)
            .EnableRuleAsync(new Amazon.EventBridge.Model.EnableRuleRequest { Name = ruleName, EventBusName = eventBusName }, cancellationToken));
    }

    /// <summary>
    /// Disables the rule, so events that match are not delivered to its targets.
    /// </summary>
    public Task<AwsActionResult> DisableAsync(string resourceName, string applicationName, CancellationToken cancellationToken = default)
    {
        var context = ResolveContext(applicationName);
        var (eventBusName, ruleName) = AwsEventBridgeMonitorDataCollector.SplitResourceName(resourceName);

        // Same shape as enabling, sending DisableRule for the same bus and rule.
        return ExecuteAsync("Disable", $"Rule '{resourceName}' is disabled", () => ClientFactory.GetEventBridgeClient(context.Account, context.Region)
            .DisableRuleAsync(new Amazon.EventBridge.Model.DisableRuleRequest { Name = ruleName, EventBusName = eventBusName }, cancellationToken));
    }

    /// <summary>
    /// Shared by the details and edit views. It finds the first specific rule matching name and
    /// region, or uses a fresh default configuration when the account has none, without assigning
    /// it to the account. Each threshold gets the specific value (null when no entry matches), the
    /// account default, and int.MaxValue, the same bound EditThresholdsAsync reads with.
    /// </summary>
    private static void AddThresholds(AwsActionViewModel viewModel, AwsActionContext context, string resourceName)
    {
        var configuration = context.Account.EventBridge ?? new EventBridgeConfiguration();
        var specific = configuration.SpecificRules.FirstOrDefault(s => s.Matches(resourceName, context.Region));

        viewModel.HasSpecificThresholds = specific != null;
        viewModel.Description = specific?.Description ?? string.Empty;
        viewModel.Thresholds.Add(NumberThreshold(nameof(SpecificEventBridgeRule.FailedInvocationsError), "Failed invocations Error", specific?.FailedInvocationsError, configuration.FailedInvocationsError, int.MaxValue));
        viewModel.Thresholds.Add(NumberThreshold(nameof(SpecificEventBridgeRule.ThrottledRulesWarning), "Throttled Warning", specific?.ThrottledRulesWarning, configuration.ThrottledRulesWarning, int.MaxValue));
        viewModel.Thresholds.Add(NumberThreshold(nameof(SpecificEventBridgeRule.InvocationsSentToDlqWarning), "Sent to dead-letter queue Warning", specific?.InvocationsSentToDlqWarning, configuration.InvocationsSentToDlqWarning, int.MaxValue));
    }
}
