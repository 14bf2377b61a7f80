/*
 * Shared base for the AWS Details and Action services. It holds their injected services and the
 * steps they combine. ResolveContext and CreateViewModel start most views. ReadLiveDataAsync and
 * AddParentDetailsAsync fill a view model and turn read failures into view state instead of
 * exceptions. ExecuteAsync wraps an action into an AwsActionResult. SaveSpecificAsync changes a
 * per-resource threshold list and saves the whole current Agent settings. ReadThreshold,
 * EnsureOrder and NumberThreshold check and show the threshold values used with it. Cancellation
 * is passed on by every wrapper except SaveSpecificAsync.
 */
using Amazon.SecurityToken;
using Amazon.SecurityToken.Model;

using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

using Gallerel.Agent.Aws.Common;
using Gallerel.Agent.Aws.Models.Actions;
using Gallerel.Agent.Aws.Settings;
using Gallerel.Agent.Aws.Settings.Base;
using Gallerel.Libraries.SettingsProtection;

namespace Gallerel.Agent.Aws.Services.Actions;

/// <summary>
/// Code shared by the services that serve Details and Actions for AWS resources.
/// </summary>
public abstract class AwsActionServiceBase(
    ILogger logger,
    IOptionsMonitor<AgentSettingsModel> settings,
    IAwsClientFactory clientFactory,
    IAwsConsoleLinkService consoleLinks,
    ISaveProtectedSettingsService saveProtectedSettingsService)
{
    /// <summary>
    /// The classification of the resources the service handles.
    /// </summary>
    protected abstract string CategoryName { get; }

    protected ILogger Logger { get; } = logger;
    protected IOptionsMonitor<AgentSettingsModel> Settings { get; } = settings;
    protected IAwsClientFactory ClientFactory { get; } = clientFactory;
    protected IAwsConsoleLinkService ConsoleLinks { get; } = consoleLinks;
    protected ISaveProtectedSettingsService SaveProtectedSettingsService { get; } = saveProtectedSettingsService;

    /// <summary>
    /// Resolves the account and region from a Application name.
    /// </summary>
    protected AwsActionContext ResolveContext(string applicationName)
    {
        // Unlike the account Details view, this has no fallback: both the account and a non-blank
        // region must come from the application name, or an ArgumentException is raised.
        var (account, region) = AgentHelper.ParseApplicationName(applicationName, Settings);
        if (account is null)
            throw new ArgumentException(
                $"No match; the AWS account of application '{applicationName}' is no longer in the Agent configuration. Please contact the System Administrator to review the configuration.");

        if (string.IsNullOrWhiteSpace(region))
            throw new ArgumentException($"The application name '{applicationName}' does not contain a region.");

        return new AwsActionContext(account, region);
    }

    /// <summary>
    /// Creates the view model that is common to all Actions.
    /// </summary>
    protected TViewModel CreateViewModel<TViewModel>(string actionName, string resourceName, AwsActionContext context)
        where TViewModel : AwsActionViewModel, new()
    {
        // AccountId here is the configured value or empty. Callers may overwrite it later with the
        // id AWS reports.
        return new TViewModel
        {
            ActionName = actionName,
            Name = resourceName,
            CategoryName = CategoryName,

            AccountDisplayName = context.Account.DisplayName,
            AccountId = context.Account.AccountId ?? string.Empty,

            Region = context.Region,
            LinkToAwsConsole = ConsoleLinks.GetConsoleHomeUrl(context.Region)
        };
    }

    /// <summary>
    /// Reads live data into the view model. An error is recorded on the view model instead of
    /// failing the result, so the remaining data is still shown.
    /// </summary>
    protected async Task ReadLiveDataAsync(AwsActionViewModel viewModel, Func<Task> read)
    {
        try
        {
            await read();
        }
        catch (OperationCanceledException)
        {
            throw;
        }
        catch (Exception ex)
        {
            // Only the first failure is recorded. The view model keeps whatever read set before
            // the exception.
            Logger.LogWarning(ex, "Failed to read {Category} '{Name}' from AWS", CategoryName, viewModel.Name);
            viewModel.HasError = true;
            viewModel.ErrorMessage = ex.Message;
        }
    }

    /// <summary>
    /// Adds the details of the parent resource to the view model; a failed read is logged and
    /// otherwise ignored.
    /// </summary>
    protected async Task AddParentDetailsAsync(AwsActionViewModel viewModel, Func<Task<object>> readDetails)
    {
        try
        {
            // A null result, a result of another type, or an errored parent leaves this view model
            // as it was.
            if (await readDetails() is not AwsActionViewModel details || details.HasError)
                return;

            // An ARN this resource already has is kept.
            viewModel.Arn = string.IsNullOrEmpty(viewModel.Arn) ? details.Arn : viewModel.Arn;

            // The parent's console link points at the configuration it shows, which is
            // the one of this resource too
            if (!string.IsNullOrEmpty(details.LinkToAwsConsole))
                viewModel.LinkToAwsConsole = details.LinkToAwsConsole;

            // Own properties whose label the parent also has are dropped, and the parent's come
            // first. For example, own [Name, Size] and parent [Name, Arn] give [Name (parent),
            // Arn, Size].
            var parentProperties = viewModel.Properties
                .Where(p => details.Properties.All(d => d.Label != p.Label)).ToList();

            viewModel.Properties = [.. details.Properties, .. parentProperties];
        }
        catch (OperationCanceledException)
        {
            throw;
        }
        catch (Exception ex)
        {
            // Parent details are optional, so a failure is only logged and the view keeps its own
            // data.
            Logger.LogWarning(ex, "Failed to read the parent details of {Category} '{Name}'", CategoryName,
                viewModel.Name);
        }
    }

    /// <summary>
    /// Runs an action. A failure is reported to the user and logged instead of propagating, so a
    /// failed action shows the error instead of the generic error page.
    /// </summary>
    protected async Task<AwsActionResult> ExecuteAsync(string title, string successMessage,
        Func<Task> operation)
    {
        try
        {
            await operation();
            Logger.LogInformation("{Category} operation '{Title}' succeeded", CategoryName, title);
            return AwsActionResult.Succeeded(title, successMessage);
        }
        catch (OperationCanceledException)
        {
            throw;
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "{Category} operation '{Title}' failed", CategoryName, title);
            // The exception message is used as both the message and the detail of the failed
            // result.
            return AwsActionResult.Failed($"{title} Failed", ex.Message, ex.Message);
        }
    }

    /// <summary>
    /// The account id of the account the resource is in, used to build its ARN.
    /// </summary>
    protected async Task<string> GetAccountIdAsync(AwsActionContext context, CancellationToken cancellationToken)
    {
        // A configured id is trimmed and used as is, which saves an STS call. Otherwise STS is
        // asked in the context's region.
        if (!string.IsNullOrWhiteSpace(context.Account.AccountId))
            return context.Account.AccountId.Trim();

        var sts = ClientFactory.GetSecurityTokenServiceClient(context.Account, context.Region);
        var identity = await sts.GetCallerIdentityAsync(new GetCallerIdentityRequest(), cancellationToken);
        return identity.Account;
    }

    /// <summary>
    /// Builds the ARN of a resource from its service, region and resource part.
    /// </summary>
    protected async Task<string> BuildArnAsync(AwsActionContext context, string service, string resource,
        CancellationToken cancellationToken)
    {
        var accountId = await GetAccountIdAsync(context, cancellationToken);
        // For example, service "sqs", region "eu-west-1", account "123456789012" and resource
        // "queue1" give "arn:<partition>:sqs:eu-west-1:123456789012:queue1". The partition comes
        // from the region.
        return $"arn:{AwsConsoleLinkService.GetPartition(context.Region)}:{service}:{context.Region}:{accountId}:{resource}";
    }

    /// <summary>
    /// Adds, updates or removes the specific settings of a resource and saves the Agent
    /// settings; reset removes the thresholds so the account defaults apply again.
    /// </summary>
    protected async Task<AwsActionResult> SaveSpecificAsync<TSpecific>(
        List<TSpecific> specifics, string resourceName, string region, bool reset, string description,
        Action<TSpecific> apply)
        where TSpecific : SpecificResourceSettings, new()
    {
        TSpecific? added = null;
        try
        {
            // Only the first matching entry is used; a later duplicate stays untouched.
            var specific = specifics.FirstOrDefault(s => s.Matches(resourceName, region));
            if (reset)
            {
                // Resetting with no entry changes nothing, but the settings are still saved and
                // success is reported.
                if (specific is not null)
                    specifics.Remove(specific);
            }
            else
            {
                if (specific is null)
                {
                    // A new entry is added only when thresholds are set, so a reset never creates
                    // one.
                    specific = new TSpecific { Name = resourceName, Region = region };
                    specifics.Add(specific);
                    added = specific;
                }

                // A null description keeps the old one, while an empty string clears it.
                if (description != null)
                    specific.Description = description;

                // apply changes the entry that sits in the list, so its values reach the saved
                // settings through the list.
                apply(specific);
            }

            // The whole current settings object is saved. Changes to specifics are written only
            // when that list belongs to it.
            await SaveProtectedSettingsService.SaveAsync(Settings.CurrentValue);

            return AwsActionResult.Succeeded("Saved",
                reset
                    ? $"The specific thresholds of '{resourceName}' were removed; the account defaults apply"
                    : $"Thresholds saved for '{resourceName}'");
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "Error saving thresholds for {Category} '{Name}'", CategoryName, resourceName);
            // A new entry leaves the live settings again, so a later save does not write it.
            if (added is not null)
                specifics.Remove(added);
            // Any failure, including a validation error raised inside apply, becomes a failed
            // result instead of an exception.
            return AwsActionResult.Failed("Save Failed", $"Failed to save thresholds for '{resourceName}'",
                ex.Message);
        }
    }

    /// <summary>
    /// Reads a whole number for a threshold; blank means the default, a malformed or
    /// out-of-range value raises.
    /// </summary>
    protected static int? ReadThreshold(IReadOnlyDictionary<string, string> values, string key,
        int max = int.MaxValue)
    {
        // A missing or blank value means "use the default" and gives null.
        if (!values.TryGetValue(key, out var raw) || string.IsNullOrWhiteSpace(raw))
            return null;

        // Text that does not parse as a whole number raises with the key named.
        var number = AgentHelper.ParseNullableInt(raw.Trim()) ?? throw new ArgumentException($"'{raw}' is not a whole number ({key}).");
        // With a max of 100, "150" and "-1" both raise "must be between 0 and 100". With no max,
        // only negatives can fail, so the message speaks only of negatives.
        if (number < 0 || number > max)
            throw new ArgumentException(max == int.MaxValue
                ? $"{key} must not be negative."
                : $"{key} must be between 0 and {max}.");

        return number;
    }

    /// <summary>
    /// Raises when the Warning threshold is higher than the Error threshold.
    /// </summary>
    protected static void EnsureOrder(int warning, int error, string what)
    {
        // The check runs only when both values are above zero. Warning 80 with Error 0 passes,
        // while Warning 90 with Error 80 raises.
        if (warning > 0 && error > 0 && warning > error)
            throw new ArgumentException(
                $"The {what} Warning threshold ({warning}) must not be higher than the Error threshold ({error}).");
    }

    /// <summary>
    /// Builds a numeric threshold with its current and default value.
    /// </summary>
    protected static AwsThreshold NumberThreshold(string key, string label, int? specificValue,
        int defaultValue, int max = int.MaxValue)
    {
        // Value shows the specific value, or the default when there is none. With no specific
        // value and a default of 5, Value is "5" and IsSpecific is false.
        return new AwsThreshold
        {
            Key = key,
            Label = label,
            Value = (specificValue ?? defaultValue).ToString(),
            DefaultValue = defaultValue.ToString(),
            IsSpecific = specificValue.HasValue,
            Max = max
        };
    }
}
