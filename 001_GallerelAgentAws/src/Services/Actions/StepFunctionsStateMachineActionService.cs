/*
 * Serves the Details, Edit and History actions for one Step Functions state machine and the three
 * execution controls. Every entry point starts with ResolveContext to get the account and region.
 * Details and History then call GetStateMachineArnAsync inside ReadLiveDataAsync, which also
 * stores the ARN and console link on the view model. Edit and History embed the Details view
 * through AddParentDetailsAsync. Thresholds are read from the account's StepFunctions settings by
 * AddThresholds and written back by EditThresholdsAsync. Stop, Redrive and Start all go through
 * ExecuteOnExecutionAsync, which rejects an execution ARN that does not name this machine before
 * any AWS client is created.
 */
namespace Gallerel.Agent.Aws.Services.Actions;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using Amazon.StepFunctions;
using Amazon.StepFunctions.Model;

using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

using Models.Actions;

using Gallerel.Agent.Aws.Common;
using Gallerel.Agent.Aws.Settings;
using Gallerel.Agent.Aws.Settings.StepFunctions;
using Gallerel.Libraries.SettingsProtection;

/// <summary>
/// Implements Details and Edit actions for Step Functions state machines.
/// </summary>
public class StepFunctionsStateMachineActionService : AwsActionServiceBase, IStepFunctionsStateMachineActionService
{
    /// <summary>
    /// Name of the Step Functions execution control for stopping an execution.
    /// </summary>
    public const string StopExecutionOperationName = "StopExecution";

    /// <summary>
    /// Name of the Step Functions execution control for restarting a failed execution.
    /// </summary>
    public const string RedriveExecutionOperationName = "RedriveExecution";

    /// <summary>
    /// Name of the Step Functions execution control for starting a new execution with the same input.
    /// </summary>
    public const string StartExecutionOperationName = "StartExecution";

    /// <summary>
    /// Executions shown per history page.
    /// </summary>
    public const int HistoryPageSize = 25;

    /// <summary>
    /// Executions scanned per history listing. No page contains executions beyond this limit.
    /// </summary>
    public const int MaxListedExecutions = 500;

    /// <summary>
    /// Gets the execution statuses the history can be filtered by. The value is also the
    /// Step Functions status filter value.
    /// </summary>
    public static readonly IReadOnlyList<string> ExecutionStatuses =
        [
            ExecutionStatus.RUNNING.Value,
            ExecutionStatus.SUCCEEDED.Value,
            ExecutionStatus.FAILED.Value,
            ExecutionStatus.TIMED_OUT.Value,
            ExecutionStatus.ABORTED.Value,
            ExecutionStatus.PENDING_REDRIVE.Value
        ];

    /// <summary>
    /// Initializes a new instance of the <see cref="StepFunctionsStateMachineActionService"/> class.
    /// </summary>
    /// <param name="logger">Action logger.</param>
    /// <param name="settings">Current agent settings.</param>
    /// <param name="clientFactory">AWS client factory.</param>
    /// <param name="consoleLinks">AWS Console link service.</param>
    /// <param name="saveProtectedSettingsService">Settings save lifecycle service.</param>
    public StepFunctionsStateMachineActionService(
        ILogger<StepFunctionsStateMachineActionService> logger,
        IOptionsMonitor<AgentSettingsModel> settings,
        IAwsClientFactory clientFactory,
        IAwsConsoleLinkService consoleLinks,
        ISaveProtectedSettingsService saveProtectedSettingsService)
        : base(logger, settings, clientFactory, consoleLinks, saveProtectedSettingsService)
    {
    }

    /// <summary>
    /// Gets the category name used in Gallerel instance names and action URLs.
    /// </summary>
    protected override string CategoryName => "Step Functions State Machine";

    /// <summary>
    /// Builds an OLive Details action view without writing back to AWS.
    /// </summary>
    public async Task<object> GetDetailsViewModelAsync(
        string resourceName, string applicationName, CancellationToken cancellationToken = default)
    {
        var context = ResolveContext(applicationName);
        var viewModel = CreateViewModel<AwsActionViewModel>("Details", resourceName, context);
        // Thresholds come only from stored settings and are added before the AWS read, so they do
        // not depend on the describe call.
        AddThresholds(viewModel, context, resourceName);

        await ReadLiveDataAsync(viewModel, async () =>
        {
            var stepFunctions = ClientFactory.GetStepFunctionsClient(context.Account, context.Region);
            // Builds the ARN from the machine name and context, and as a side effect fills the
            // view model's Arn and console link.
            var arn = await GetStateMachineArnAsync(viewModel, context, resourceName, cancellationToken)
                .ConfigureAwait(false);
            var response = await stepFunctions
                .DescribeStateMachineAsync(new DescribeStateMachineRequest { StateMachineArn = arn }, cancellationToken)
                .ConfigureAwait(false);

            // The null-conditional reads pass null to AddProperty when AWS omits a status, type or
            // logging configuration.
            viewModel.AddProperty("Status", response.Status?.Value);
            viewModel.AddProperty("Type", response.Type?.Value);
            viewModel.AddProperty("Created (UTC)", AgentHelper.FormatUtc(response.CreationDate));
            viewModel.AddProperty("Logging level", response.LoggingConfiguration?.Level?.Value);
            viewModel.AddProperty("Role", response.RoleArn);
            viewModel.AddProperty("Description", response.Description);
        }).ConfigureAwait(false);

        return viewModel;
    }

    /// <summary>
    /// Builds the thresholds-only OLive Edit form.
    /// </summary>
    public async Task<object> GetEditViewModelAsync(
        string resourceName, string applicationName, CancellationToken cancellationToken = default)
    {
        var context = ResolveContext(applicationName);
        var viewModel = CreateViewModel<AwsActionViewModel>("Edit", resourceName, context);
        // The form carries only thresholds; the parent Details view is built by a delegate that
        // reads from AWS and never writes back.
        AddThresholds(viewModel, context, resourceName);
        await AddParentDetailsAsync(viewModel, () =>
            GetDetailsViewModelAsync(resourceName, applicationName, cancellationToken)).ConfigureAwait(false);

        return viewModel;
    }

    /// <summary>
    /// Builds the paged execution history of the state machine.
    /// </summary>
    /// <param name="resourceName">Full Gallerel instance name.</param>
    /// <param name="applicationName">Gallerel application name.</param>
    /// <param name="page">Page number, starting at 1.</param>
    /// <param name="status">Status filter value, or empty for all executions.</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    public async Task<object> GetHistoryViewModelAsync(
        string resourceName, string applicationName, int page, string status,
        CancellationToken cancellationToken = default)
    {
        var context = ResolveContext(applicationName);
        // Case-insensitive match against the known statuses, so "failed" becomes "FAILED"; any
        // unknown or null value falls back to an empty filter, which lists all executions.
        var statusFilter = ExecutionStatuses.FirstOrDefault(s =>
            string.Equals(s, status, StringComparison.OrdinalIgnoreCase)) ?? string.Empty;
        // Pages above 20 are pulled back to 20, because 20 pages of 25 cover the 500 executions
        // that are listed; page 0 or below becomes 1.
        page = Math.Clamp(page, 1, 20);

        var viewModel = CreateViewModel<StateMachineHistoryViewModel>("History", resourceName, context);
        viewModel.Page = page;
        viewModel.StatusFilter = statusFilter;
        viewModel.MaxListedExecutions = MaxListedExecutions;
        // The "All" entry has an empty value and is marked active only when no status filter
        // applies; one entry per known status follows it.
        viewModel.StatusFilters = new List<StateMachineStatusFilter>
        {
            new(string.Empty, "All", statusFilter.Length == 0 ? "active" : string.Empty)
        };
        viewModel.StatusFilters.AddRange(ExecutionStatuses.Select(s =>
            new StateMachineStatusFilter(s, s, s == statusFilter ? "active" : string.Empty)));

        // The parent Details view is added before the history read, so it is present even when the
        // history listing is not.
        await AddParentDetailsAsync(viewModel, () =>
            GetDetailsViewModelAsync(resourceName, applicationName, cancellationToken)).ConfigureAwait(false);

        await ReadLiveDataAsync(viewModel, async () =>
        {
            var stepFunctions = ClientFactory.GetStepFunctionsClient(context.Account, context.Region);
            var arn = await GetStateMachineArnAsync(viewModel, context, resourceName, cancellationToken)
                .ConfigureAwait(false);

            // AWS has no total count of executions, so list up to MaxListedExecutions
            // and return one page out of that list.
            var executions = new List<ExecutionListItem>();
            // A null token on the first request asks AWS for the newest executions from the start.
            string nextToken = null;

            // Each pass asks for up to 100 items and stops when AWS returns no token or 500 items
            // are collected. A short page that still has a token lets the count pass 500, for
            // example 450 plus 100 gives 550.
            do
            {
                var request = new ListExecutionsRequest
                {
                    StateMachineArn = arn,
                    MaxResults = 100,
                    NextToken = nextToken
                };

                // The filter is re-applied on every request because each page request is
                // independent of the previous one.
                if (statusFilter.Length > 0)
                {
                    // FindValue turns the matched string back into the SDK's ExecutionStatus
                    // constant.
                    request.StatusFilter = ExecutionStatus.FindValue(statusFilter);
                }

                var response = await stepFunctions
                    .ListExecutionsAsync(request, cancellationToken).ConfigureAwait(false);

                // A null Executions list in the response adds nothing instead of throwing.
                executions.AddRange(response.Executions ?? []);
                nextToken = response.NextToken;
            } while (!string.IsNullOrEmpty(nextToken) && executions.Count < MaxListedExecutions);

            // Caps the total at 500 so an overshooting last batch neither shows up on a page nor
            // inflates the page count.
            var totalLoadedRecords = Math.Min(executions.Count, MaxListedExecutions);
            // Page 3 skips 50 items and takes 25, which gives executions 51 to 75 of the capped
            // list; a page beyond the data gives an empty list.
            var pageExecutions = executions
                .Take(totalLoadedRecords)
                .Skip((page - 1) * HistoryPageSize)
                .Take(HistoryPageSize)
                .ToList();

            viewModel.Executions = pageExecutions.Select(execution => ToExecutionRow(
                execution, context.Region)).ToList();
            // Passes the capped total, the page, the page size and how many rows this page
            // actually holds.
            viewModel.Pagination = ActionPaginationHelper.Build(
                totalLoadedRecords, page, HistoryPageSize, pageExecutions.Count);
        }).ConfigureAwait(false);

        // If the live read did not reach the pagination assignment, an empty pagination for zero
        // records is used so the view never gets null.
        viewModel.Pagination ??= ActionPaginationHelper.Build(0, page, HistoryPageSize, 0);

        return viewModel;
    }

    /// <summary>
    /// Saves changed Details threshold values to account settings.
    /// </summary>
    public async Task<AwsActionResult> EditThresholdsAsync(
        string resourceName, string applicationName, IReadOnlyDictionary<string, string> values,
        string description, bool reset, CancellationToken cancellationToken = default)
    {
        try
        {
            var context = ResolveContext(applicationName);

            // Unlike AddThresholds, this assigns a new configuration to the account when none
            // exists, so the specific entry has a list to be saved into.
            var configuration = context.Account.StepFunctions ??= new StepFunctionsConfiguration();
            // All three values are read before SaveSpecificAsync is called, so the update delegate
            // only assigns values that were already read.
            var failedExecutionsError = ReadThreshold(values, nameof(SpecificStateMachine.FailedExecutionsError), int.MaxValue);
            var abortedExecutionsWarning = ReadThreshold(values, nameof(SpecificStateMachine.AbortedExecutionsWarning), int.MaxValue);
            var throttledExecutionsWarning = ReadThreshold(values, nameof(SpecificStateMachine.ThrottledExecutionsWarning), int.MaxValue);

            // The delegate overwrites all three thresholds of the matching or new entry for this
            // machine and region.
            return await SaveSpecificAsync(
                configuration.SpecificStateMachines, resourceName, context.Region, reset, description,
                specific =>
                {
                    specific.FailedExecutionsError = failedExecutionsError;
                    specific.AbortedExecutionsWarning = abortedExecutionsWarning;
                    specific.ThrottledExecutionsWarning = throttledExecutionsWarning;
                }).ConfigureAwait(false);
        }
        catch (ArgumentException exception)
        {
            // An ArgumentException from context resolution, threshold reading or saving becomes a
            // failed result with the message shown twice instead of an exception.
            return AwsActionResult.Failed("Bad Settings", exception.Message, exception.Message);
        }
    }

    /// <summary>
    /// Stops a running execution of the state machine.
    /// </summary>
    /// <param name="resourceName">Full Gallerel instance name used to verify the execution belongs to the machine.</param>
    /// <param name="applicationName">Gallerel application name.</param>
    /// <param name="executionArn">Execution to stop.</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    public Task<AwsActionResult> StopExecutionAsync(
        string resourceName, string applicationName, string executionArn, CancellationToken cancellationToken = default)
    {
        // The fixed Cause text goes to AWS with the stop request.
        return ExecuteOnExecutionAsync("Stop execution", "The execution is stopped",
            resourceName, applicationName, executionArn,
            (stepFunctions, _) => stepFunctions.StopExecutionAsync(new StopExecutionRequest
            {
                ExecutionArn = executionArn,
                Cause = "Stopped from Gallerel"
            }, cancellationToken));
    }

    /// <summary>
    /// Redrives a failed execution from the point of failure.
    /// </summary>
    /// <param name="resourceName">Full Gallerel instance name used to verify the execution belongs to the machine.</param>
    /// <param name="applicationName">Gallerel application name.</param>
    /// <param name="executionArn">Execution to redrive.</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    public Task<AwsActionResult> RedriveExecutionAsync(
        string resourceName, string applicationName, string executionArn, CancellationToken cancellationToken = default)
    {
        // Only the execution ARN is sent; the machine ARN is not rebuilt for a redrive.
        return ExecuteOnExecutionAsync("Redrive execution", "The execution is restarted from the point of failure",
            resourceName, applicationName, executionArn,
            (stepFunctions, _) => stepFunctions.RedriveExecutionAsync(new RedriveExecutionRequest
            {
                ExecutionArn = executionArn
            }, cancellationToken));
    }

    /// <summary>
    /// Starts a new execution with the same input as an existing execution.
    /// </summary>
    /// <param name="resourceName">Full Gallerel instance name used to verify the execution belongs to the machine.</param>
    /// <param name="applicationName">Gallerel application name.</param>
    /// <param name="executionArn">Execution whose input to reuse.</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    public Task<AwsActionResult> StartExecutionWithSameInputAsync(
        string resourceName, string applicationName, string executionArn, CancellationToken cancellationToken = default)
    {
        // Two AWS calls run in order: describe the chosen execution, then start a new run.
        return ExecuteOnExecutionAsync("Start execution", "A new execution was started with the same input",
            resourceName, applicationName, executionArn, async (stepFunctions, context) =>
            {
                // The other execution's input cannot travel in a POST, so read it by ARN.
                var execution = await stepFunctions.DescribeExecutionAsync(new DescribeExecutionRequest
                {
                    ExecutionArn = executionArn
                }, cancellationToken).ConfigureAwait(false);

                // The machine ARN is taken from the described execution rather than rebuilt from
                // the name, and the input string is passed on unchanged.
                await stepFunctions.StartExecutionAsync(new StartExecutionRequest
                {
                    StateMachineArn = execution.StateMachineArn,
                    Input = execution.Input
                }, cancellationToken).ConfigureAwait(false);
            });
    }

    /// <summary>
    /// Checks whether an execution ARN belongs to the named state machine. State machine names are
    /// unique per region, so the machine name is part of every execution ARN in that region:
    /// <c>arn:aws:states:{region}:{account}:execution:{machine}:{execution}</c>.
    /// </summary>
    public static bool BelongsToStateMachine(string executionArn, string stateMachineName)
    {
        // For "arn:aws:states:us-east-1:123456789012:execution:Orders:run-1", the name "Orders"
        // matches, while "Order" does not because the colon after the name is required. The
        // comparison is ordinal, so case must match, and a null or blank ARN is always false.
        return !string.IsNullOrWhiteSpace(executionArn)
               && executionArn.Contains(":execution:" + stateMachineName + ":", StringComparison.Ordinal);
    }

    /// <summary>
    /// Shared path for the three execution controls: it checks the ARN, resolves the context and
    /// runs the operation with a Step Functions client through ExecuteAsync under the given title
    /// and success message.
    /// </summary>
    private Task<AwsActionResult> ExecuteOnExecutionAsync(
        string title, string successMessage, string resourceName, string applicationName, string executionArn,
        Func<IAmazonStepFunctions, AwsActionContext, Task> operation)
    {
        // The ownership check comes before ResolveContext, so a missing or foreign ARN never
        // causes a client to be created or AWS to be called.
        if (!BelongsToStateMachine(executionArn, resourceName))
        {
            // Returns an already-completed task with a failed result rather than throwing, giving
            // the user and the log separate messages.
            return Task.FromResult(AwsActionResult.Failed(
                title + " Failed",
                "No execution of state machine '" + resourceName + "' was selected. Open the History action and use "
                + "the buttons on an execution.",
                "The executionArn is missing or belongs to another state machine."));
        }

        var context = ResolveContext(applicationName);

        // The client is created inside the delegate, so it is built only when ExecuteAsync runs
        // the operation.
        return ExecuteAsync(title, successMessage, () =>
            operation(ClientFactory.GetStepFunctionsClient(context.Account, context.Region), context));
    }

    private async Task<string> GetStateMachineArnAsync(
        AwsActionViewModel viewModel, AwsActionContext context, string stateMachineName,
        CancellationToken cancellationToken)
    {
        // State machine names are unique per region, which is exactly what an ARN is built from.
        var arn = await BuildArnAsync(context, "states", "stateMachine:" + stateMachineName, cancellationToken)
            .ConfigureAwait(false);
        viewModel.Arn = arn;
        // The console link is built from the region and the same ARN that is returned.
        viewModel.LinkToAwsConsole = ConsoleLinks.GetStateMachineUrl(context.Region, arn);

        return arn;
    }

    /// <summary>
    /// Builds a history row from a list item, filling only the fields the table shows.
    /// </summary>
    private StateMachineExecutionRow ToExecutionRow(ExecutionListItem execution, string region)
    {
        // A missing status becomes an empty string, which the switch below shows as badge-danger
        // and which allows neither stop nor redrive.
        var status = execution.Status?.Value ?? string.Empty;

        // FAILED, TIMED_OUT and any unknown status fall to badge-danger, and PENDING_REDRIVE
        // shares badge-info with RUNNING. CanStop is true only for RUNNING, and CanRedrive only
        // for FAILED, TIMED_OUT or ABORTED.
        return new StateMachineExecutionRow
        {
            Name = execution.Name ?? string.Empty,
            ExecutionArn = execution.ExecutionArn ?? string.Empty,
            Status = status,
            StatusClass = status switch
            {
                "SUCCEEDED" => "badge-success",
                "RUNNING" or "PENDING_REDRIVE" => "badge-info",
                "ABORTED" => "badge-warning",
                _ => "badge-danger"
            },
            Started = AgentHelper.FormatUtc(execution.StartDate),
            Stopped = AgentHelper.FormatUtc(execution.StopDate),
            LinkToAwsConsole = ConsoleLinks.GetExecutionUrl(region, execution.ExecutionArn ?? string.Empty),
            CanStop = status == "RUNNING",
            CanRedrive = status is "FAILED" or "TIMED_OUT" or "ABORTED"
        };
    }

    private static void AddThresholds(AwsActionViewModel viewModel, AwsActionContext context, string stateMachineName)
    {
        // Uses a temporary default configuration without assigning it to the account, so viewing
        // thresholds never changes settings.
        var configuration = context.Account.StepFunctions ?? new StepFunctionsConfiguration();
        // The first entry matching both the machine name and the region wins; entries for the same
        // name in other regions are ignored.
        var specific = configuration.SpecificStateMachines
            .FirstOrDefault(s => s.Matches(stateMachineName, context.Region));

        // Tells the view whether this machine has its own entry or shows only account-wide values.
        viewModel.HasSpecificThresholds = specific != null;
        viewModel.Description = specific?.Description ?? string.Empty;
        // Each threshold receives the specific value, which is null without an entry, and the
        // account-wide value, which defaults to 1, with int.MaxValue as the last argument.
        viewModel.Thresholds.Add(NumberThreshold(nameof(SpecificStateMachine.FailedExecutionsError),
            "Failed executions Error", specific?.FailedExecutionsError, configuration.FailedExecutionsError, int.MaxValue));
        viewModel.Thresholds.Add(NumberThreshold(nameof(SpecificStateMachine.AbortedExecutionsWarning),
            "Aborted executions Warning", specific?.AbortedExecutionsWarning, configuration.AbortedExecutionsWarning, int.MaxValue));
        viewModel.Thresholds.Add(NumberThreshold(nameof(SpecificStateMachine.ThrottledExecutionsWarning),
            "Throttled executions Warning", specific?.ThrottledExecutionsWarning, configuration.ThrottledExecutionsWarning, int.MaxValue));
    }
}
