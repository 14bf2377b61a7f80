/*
 * Lists every event bus in one account and region and every rule on each bus, skipping rules whose
 * resource name matches an exclude filter. Each rule gets thresholds from the first matching
 * specific rule, falling back to the account's EventBridge settings. While listing, three Sum
 * metric requests are queued per rule, each keyed by resource name and metric. They are fetched in
 * one CloudWatch batch and copied back onto the rules before one message per rule is written.
 * Control messages carry only identifying fields.
 */
using System.Threading.Channels;

using Amazon.EventBridge.Model;

using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

using Gallerel.Agent.Aws.DataPipelines.EventBridge.Monitoring.Models;
using Gallerel.Agent.Aws.Services;
using Gallerel.Agent.Aws.Settings;
using Gallerel.Agent.Aws.Settings.EventBridge;

namespace Gallerel.Agent.Aws.DataPipelines.EventBridge.Monitoring;

/// <summary>
/// Collects data for every EventBridge rule on every event bus in the account/region configuration and writes
/// EventBridge monitoring messages for evaluation. Specific rules can be configured with their own thresholds.
/// </summary>
public class AwsEventBridgeMonitorDataCollector(
	ILogger<AwsEventBridgeMonitorDataCollector> logger,
	IOptions<AgentSettingsModel> options,
	IAwsClientFactory clientFactory,
	IAwsActionCacheInvalidator actionCacheInvalidator = null)
	: AwsMonitorDataCollectorBase(logger, options, clientFactory, actionCacheInvalidator)
{
	/// <summary>The CloudWatch namespace EventBridge rule metrics are published under.</summary>
	public const string MetricNamespace = "AWS/Events";

	/// <summary>The event bus name EventBridge uses for rules on the default bus.</summary>
	public const string DefaultEventBusName = "default";

	/// <summary>
	/// These metric names go into the CloudWatch requests, while the key suffixes used at request
	/// and lookup time are written as literals.
	/// </summary>
	private const string FailedInvocationsMetric = "FailedInvocations";
	private const string ThrottledRulesMetric = "ThrottledRules";
	private const string InvocationsSentToDlqMetric = "InvocationsSentToDlq";

	protected override IReadOnlyList<SourceType> SourceTypes { get; } = [SourceType.MonitoringEventBridgeRule];

	protected override string FamilyName => "EventBridge";

	protected override string CacheFamily => "eventbridge";

	protected override bool IsEnabledFor(AccountSettings account) => account.EventBridge is { Enabled: true };

	/// <summary>
	/// Builds the resource name for a rule. EventBridge only scopes rule names to an event bus,
	/// so resources on the default bus are named by the rule alone while resources on a custom bus
	/// are prefixed with the bus name to stay unique within the unified resource list.
	/// </summary>
	public static string BuildResourceName(string eventBusName, string ruleName) =>
		string.Equals(eventBusName, DefaultEventBusName, StringComparison.OrdinalIgnoreCase)
			? ruleName
			: $"{eventBusName}/{ruleName}";

	/// <summary>The inverse of <see cref="BuildResourceName"/>: splits a resource name into its event bus name and rule name.</summary>
	public static (string EventBusName, string RuleName) SplitResourceName(string resourceName)
	{
		// The split is at the last slash, so "orders/ship" gives ("orders", "ship"), and a name
		// without a slash belongs to the default bus.
		var separator = resourceName.LastIndexOf('/');
		return separator >= 0
			? (resourceName[..separator], resourceName[(separator + 1)..])
			: (DefaultEventBusName, resourceName);
	}

	/// <summary>Gets the CloudWatch metric dimensions for the EventBridge rule.</summary>
	public static Dictionary<string, string> GetMetricDimensions(string eventBusName, string ruleName)
	{
		Dictionary<string, string> dimensions = new() { ["RuleName"] = ruleName };

		// Default-bus rules get only the RuleName dimension, matching BuildResourceName, which
		// leaves the bus out of their names.
		if (!string.Equals(eventBusName, DefaultEventBusName, StringComparison.OrdinalIgnoreCase))
		{
			dimensions["EventBusName"] = eventBusName;
		}

		return dimensions;
	}

	protected override async Task CollectRegionAsync(
		AccountSettings account,
		string region,
		ChannelWriter<MonitorUnionType> writer,
		CollectionCycle cycle,
		CancellationToken stoppingToken)
	{
		var config = account.EventBridge;
		var eventBridge = ClientFactory.GetEventBridgeClient(account, region);

		// Enumerate every event bus, then every rule on it.
		var eventBusNames = new List<string>();
		string nextToken = null;
		// Follows NextToken until it is null or empty, and a null bus list on a page counts as
		// empty.
		do
		{
			var busPage = await eventBridge.ListEventBusesAsync(new ListEventBusesRequest { NextToken = nextToken }, stoppingToken);
			eventBusNames.AddRange((busPage.EventBuses ?? []).Select(bus => bus.Name));
			nextToken = busPage.NextToken;
		} while (!string.IsNullOrEmpty(nextToken));

		var rules = new List<EventBridgeRuleData>();
		var metricRequests = new List<MetricRequest>();

		foreach (var eventBusName in eventBusNames)
		{
			nextToken = null;
			do
			{
				// Cancellation is checked once per rule page, on top of the token passed to each
				// call.
				stoppingToken.ThrowIfCancellationRequested();
				var page = await eventBridge.ListRulesAsync(
					new ListRulesRequest { EventBusName = eventBusName, NextToken = nextToken }, stoppingToken);

				foreach (var rule in page.Rules ?? [])
				{
					var name = BuildResourceName(eventBusName, rule.Name);
					// Filters see the built name, so rules on a custom bus are matched as
					// "bus/rule".
					if (IsExcluded(name, config.ExcludeFilters))
					{
						continue;
					}

					// A specific rule matches by name and region and carries its own thresholds.
					var specific = config.SpecificRules.FirstOrDefault(s => s.Matches(name, region));
					rules.Add(new EventBridgeRuleData
					{
						Name = name,
						AccountDisplayName = account.DisplayName,
						Region = region,
						State = rule.State?.Value ?? string.Empty,
						FailedInvocationsError = specific?.FailedInvocationsError ?? config.FailedInvocationsError,
						ThrottledRulesWarning = specific?.ThrottledRulesWarning ?? config.ThrottledRulesWarning,
						InvocationsSentToDlqWarning =
							specific?.InvocationsSentToDlqWarning ?? config.InvocationsSentToDlqWarning
					});

					// The dimensions use the raw rule name, not the prefixed resource name.
					var dimensions = GetMetricDimensions(eventBusName, rule.Name);
					// The "name|Metric" keys must match the lookups below, or every value comes
					// back unfetched.
					metricRequests.Add(new MetricRequest(name + "|FailedInvocations", MetricNamespace, FailedInvocationsMetric, "Sum", dimensions));
					metricRequests.Add(new MetricRequest(name + "|ThrottledRules", MetricNamespace, ThrottledRulesMetric, "Sum", dimensions));
					metricRequests.Add(new MetricRequest(name + "|InvocationsSentToDlq", MetricNamespace, InvocationsSentToDlqMetric, "Sum", dimensions));
				}

				nextToken = page.NextToken;
			} while (!string.IsNullOrEmpty(nextToken));
		}

		// The metrics are fetched only after all buses are listed, so one batch covers every rule
		// in the region.
		var metrics = await FetchMetricsAsync(
			ClientFactory.GetCloudWatchClient(account, region), metricRequests, config.EvaluationPeriodMinutes, stoppingToken);

		foreach (var rule in rules)
		{
			rule.FailedInvocations = metrics.Get(rule.Name + "|FailedInvocations");
			rule.ThrottledRules = metrics.Get(rule.Name + "|ThrottledRules");
			rule.InvocationsSentToDlq = metrics.Get(rule.Name + "|InvocationsSentToDlq");
			// The batch's single Error value is copied onto every rule in the region.
			rule.UnavailableReason = metrics.Error;

			// Each rule is written as its own message holding one item.
			await WriteResourceAsync(writer, new MonitorUnionType
			{
				Type = SourceType.MonitoringEventBridgeRule,
				EventBridgeMonitoringType = new EventBridgeMonitoringUnionType { Items = [rule] }
			}, rule, cycle, stoppingToken);
		}
	}

	/// <summary>
	/// A null deleteKey gives Delete false and no items; a key gives one item that carries only the
	/// name, the account display name and the region.
	/// </summary>
	protected override MonitorUnionType CreateControlMessage(
		SourceType sourceType,
		bool initialCollectionComplete,
		ResourceKey deleteKey) => new()
	{
		Type = SourceType.MonitoringEventBridgeRule,
		ResourceUpdateInterval = ResourceUpdateInterval,
		EventBridgeMonitoringType = new EventBridgeMonitoringUnionType
		{
			InitialCollectionComplete = initialCollectionComplete,
			Delete = deleteKey is not null,
			Items = deleteKey is null
				? []
				: [new EventBridgeRuleData
				{
					Name = deleteKey.Name,
					AccountDisplayName = deleteKey.AccountDisplayName,
					Region = deleteKey.Region
				}]
		}
	};
}
