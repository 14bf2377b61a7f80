/*
 * Turns collector payloads into heartbeat resources and keeps them in a per-processor collection.
 * ProcessAsync pulls the category payload and then does one of three things: it marks initial
 * processing complete, it removes the listed items, or it evaluates each item and stores the
 * result. A stored result replaces an earlier entry with the same name and application. Derived
 * processors supply Evaluate, which starts from CreateResource, returns early when the data is
 * unavailable, collects error and warning texts with Reached, and ends with ApplyFindings.
 */
using Microsoft.Extensions.Logging;
using Gallerel.Agent.Aws.Common;
using Gallerel.Libraries.Agent.Abstractions;
using Gallerel.Libraries.Agent.Dtos.Monitoring;
using Gallerel.Libraries.Agent.Models;

namespace Gallerel.Agent.Aws.DataPipelines;

/// <summary>
/// Base class for all AWS monitoring processors.
///
/// Translates a collected <see cref="AwsResourceData"/> value into one <see cref="Resource"/> on the agent
/// heartbeat: an SQS queue, a Lambda function ... Each concrete processor supplies
/// <see cref="Evaluate"/>, which holds the resource's threshold logic.
/// </summary>
/// <typeparam name="TData">The resource type carried by the payload.</typeparam>
public abstract class AwsMonitorDataProcessorBase<TData> : IMonitorProcessor<MonitorUnionType, SourceType> where TData : AwsResourceData
{
	/// <summary>The source type this processor handles.</summary>
	public abstract SourceType HandledType { get; }

	/// <summary>The resource category this processor reports, as known to Gallerel.</summary>
	protected abstract int CategoryId { get; }

	/// <summary>The category name for log messages.</summary>
	protected abstract string CategoryName { get; }

	/// <summary>
	/// Set once a payload carrying InitialCollectionComplete arrives; nothing here resets it.
	/// </summary>
	public bool InitialProsessingComplete { get; private set; }

	/// <summary>The resources this processor reports on every heartbeat.</summary>
	public ResourceCollection Resources { get; } = [];

	/// <summary>The logger of this processor.</summary>
	protected ILogger Logger { get; }

	protected AwsMonitorDataProcessorBase(ILogger logger)
	{
		Logger = logger;
	}

	/// <inheritdoc />
	public Task ProcessAsync(MonitorUnionType message, CancellationToken token)
	{
		try
		{
			var payload = GetPayload(message);

			if (payload is not null)
			{
				// The flags are checked in this order, so a payload with InitialCollectionComplete
				// set is never treated as a delete or an update, even if it carries items.
				if (payload.InitialCollectionComplete)
				{
					InitialProsessingComplete = true;
				}
				else if (payload.Delete)
				{
					foreach (var item in payload.Items)
					{
						RemoveResource(item);
					}
				}
				else
				{
					// Items are evaluated one at a time inside the shared try block, so an
					// exception on one item skips the rest of that payload while earlier items
					// stay stored.
					foreach (var item in payload.Items)
					{
						var resource = Evaluate(item);

						// Name plus application (built from account display name and region)
						// identifies the entry, so a later collection of the same queue overwrites
						// its previous status instead of adding a second entry.
						Resources.AddOrReplace(resource, r => r.Name == resource.Name && r.Application == resource.Application);
					}
				}
			}
			else
			{
				Logger.LogWarning("Received {SourceType} message without a payload", HandledType);
			}
		}
		catch (Exception ex)
		{
			// Failures are logged and swallowed so the pipeline keeps receiving messages.
			Logger.LogError(ex, "Error processing AWS {Category} data - skipping and continuing.", CategoryName);
		}

		return Task.CompletedTask;
	}

	/// <summary>
	/// Pulls the category specific payload out of the union message.
	/// </summary>
	/// <param name="message">The complete union message.</param>
	/// <returns>The category specific payload, or null when the message does not carry one.</returns>
	protected abstract AwsMonitoringUnionTypeBase<TData>? GetPayload(MonitorUnionType message);

	/// <summary>
	/// Supplies the threshold logic of one resource type: warning and error conditions and their messages.
	/// </summary>
	/// <param name="data">The collected resource data.</param>
	/// <returns>The resource to report on the next heartbeat.</returns>
	public abstract Resource Evaluate(TData data);

	/// <summary>
	/// Builds a resource from the identifier and description shared by every AWS resource, and from the
	/// collection status the collector may have attached to the data.
	/// </summary>
	/// <param name="data">The collected resource data.</param>
	/// <param name="isUnavailable">True when the resource could not be evaluated and no thresholds were applied.</param>
	/// <returns>The resource, normalized for an unresolved evaluation.</returns>
	protected Resource CreateResource(TData data, out bool isUnavailable)
	{
		var application = AgentHelper.BuildApplicationName(data.AccountDisplayName, data.Region);

		var resource = new Resource
		{
			Name = data.Name,
			Description = $"{CategoryName} in {data.Region}",
			CategoryId = CategoryId,
			Application = application,
			ApplicationDescription = application,
			StatusCode = ResourceStatusCodeDto.Normal,
			LogText = string.Empty,
			ErrorCode = 0
		};

		// A whitespace-only reason counts as available; any other reason makes the resource
		// Unknown with the reason as its log text, and callers return it without applying
		// thresholds.
		isUnavailable = !string.IsNullOrWhiteSpace(data.UnavailableReason);

		if (isUnavailable)
		{
			resource.StatusCode = ResourceStatusCodeDto.Unknown;
			resource.LogText = data.UnavailableReason;
		}

		return resource;
	}

	/// <summary>
	/// Applies evaluation findings to the resource, escalating to the most severe status that was found.
	/// </summary>
	/// <param name="resource">The resource that should be reported on.</param>
	/// <param name="errors">Conditions that reached an Error threshold.</param>
	/// <param name="warnings">Conditions that reached a Warning threshold.</param>
	/// <returns>The resource.</returns>
	protected static Resource ApplyFindings(Resource resource, IReadOnlyCollection<string> errors, IReadOnlyCollection<string> warnings)
	{
		if (errors.Count > 0)
		{
			resource.StatusCode = ResourceStatusCodeDto.Error;
			// Warnings are appended after errors so the log text keeps every finding: errors A and
			// B with warning C give "A; B; C".
			resource.LogText = string.Join("; ", errors.Concat(warnings));
		}
		else if (warnings.Count > 0)
		{
			resource.StatusCode = ResourceStatusCodeDto.Warning;
			resource.LogText = string.Join("; ", warnings);
		}

		return resource;
	}

	/// <summary>
	/// Gets a value indicating whether a value has reached a threshold. A threshold of zero (or negative)
	/// is disabled and is never reached.
	/// </summary>
	/// <param name="value">The observed value.</param>
	/// <param name="threshold">The threshold.</param>
	/// <returns>True when the threshold is enabled and the value has reached it.</returns>
	protected static bool Reached(double? value, double threshold)
	{
		// A null value never reaches a threshold because the lifted comparison yields false.
		// Example: value 500 with threshold 500 gives true; threshold 0 gives false whatever the
		// value.
		return threshold > 0 && value >= threshold;
	}

	private void RemoveResource(TData data)
	{
		var application = AgentHelper.BuildApplicationName(data.AccountDisplayName, data.Region);

		// Unlike the add path, removal also matches the category id; the application name is
		// rebuilt the same way CreateResource builds it so the keys line up.
		var removed = Resources.RemoveAll(r => r.Name == data.Name && r.Application == application && r.CategoryId == CategoryId);

		if (removed == 0)
		{
			Logger.LogWarning("{Category} '{Name}' (Application={Application}) not found for deletion", CategoryName, data.Name, application);
		}
		else
		{
			Logger.LogDebug("Removed deleted {Category} '{Name}' from resources", CategoryName, data.Name);
		}
	}
}
