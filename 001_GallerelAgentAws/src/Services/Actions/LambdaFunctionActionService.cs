/*
 * Serves the operator pages for one Lambda function and the two actions behind them: invoking the
 * function and saving its alert thresholds. Every public method first resolves the account and
 * region from the application name, then builds a view model through the base class and fills it
 * with live data through ReadLiveDataAsync. InvokeAsync writes each completed call to the
 * invocation log, keyed by account display name, region and function name. The Trigger and History
 * views read the rows back from that same log. History pages through CloudWatch GetMetricData and
 * merges the three metrics into one row per timestamp, newest first.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Text;
using System.Text.Json;
using Amazon.CloudWatch;
using Amazon.CloudWatch.Model;
using Amazon.Lambda;
using Amazon.Lambda.Model;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Gallerel.Agent.Aws.Common;
using Gallerel.Agent.Aws.Models.Actions;
using Gallerel.Agent.Aws.Settings;
using Gallerel.Agent.Aws.Settings.Lambda;
using Gallerel.Libraries.SettingsProtection;

namespace Gallerel.Agent.Aws.Services.Actions;

public class LambdaFunctionActionService(
    ILogger<LambdaFunctionActionService> logger,
    IOptionsMonitor<AgentSettingsModel> settings,
    IAwsClientFactory clientFactory,
    IAwsConsoleLinkService consoleLinks,
    ISaveProtectedSettingsService saveProtectedSettingsService,
    ILambdaInvocationLog? invocationLog = null) : AwsActionServiceBase(logger, settings, clientFactory, consoleLinks, saveProtectedSettingsService), ILambdaFunctionActionService
{
    /// <summary>
    /// Used whenever the requested range is not a key of HistoryPeriods, so it must itself be a
    /// key; otherwise the lookup in GetHistoryViewModelAsync throws KeyNotFoundException.
    /// </summary>
    public const int DefaultHistoryHours = 3;

    /// <summary>
    /// When no log is injected, each service instance keeps its own log, so remembered invocations
    /// are shared only as widely as this instance is.
    /// </summary>
    private readonly ILambdaInvocationLog _invocationLog = invocationLog ?? new LambdaInvocationLog();

    /// <summary>
    /// The periods (in minutes) Lambda metrics are reported for, per history range (in hours).
    /// </summary>
    public static readonly IReadOnlyDictionary<int, int> HistoryPeriods = new Dictionary<int, int>
    {
        { 1, 1 },
        { 3, 5 },
        { 12, 15 },
        { 24, 60 },
        { 72, 60 }
    };

    /// <summary>
    /// A payload is at most 6 MB.
    /// </summary>
    public const int MaxPayloadBytes = 6291456;

    /// <summary>
    /// The longest data (a payload or a response) we remember per invocation.
    /// </summary>
    public const int MaxShownLength = 20000;

    protected override string CategoryName => "Lambda Function";

    /// <summary>
    /// Thresholds come from local settings and are added before the AWS read; the configuration
    /// properties are appended afterwards by ReadFunctionAsync.
    /// </summary>
    public async Task<object> GetDetailsViewModelAsync(string resourceName, string? applicationName, CancellationToken cancellationToken = default)
    {
        var context = ResolveContext(applicationName);
        var viewModel = CreateViewModel<AwsActionViewModel>("Details", resourceName, context);
        viewModel.LinkToAwsConsole = ConsoleLinks.GetLambdaFunctionUrl(context.Region, resourceName);
        AddThresholds(viewModel, context, resourceName);

        await ReadLiveDataAsync(viewModel, () => ReadFunctionAsync(viewModel, context, resourceName, cancellationToken));
        return viewModel;
    }

    /// <summary>
    /// Shared by the Details, Edit, Trigger and History views; it only adds properties and the ARN
    /// and never touches thresholds or invocations.
    /// </summary>
    private async Task ReadFunctionAsync(AwsActionViewModel viewModel, AwsActionContext context, string functionName, CancellationToken cancellationToken)
    {
        var lambdaClient = ClientFactory.GetLambdaClient(context.Account, context.Region);
        var function = await lambdaClient.GetFunctionConfigurationAsync(
            new GetFunctionConfigurationRequest { FunctionName = functionName }, cancellationToken);

        // A missing ARN is stored as an empty string rather than null.
        viewModel.Arn = function.FunctionArn ?? string.Empty;
        viewModel.AddProperty("State", function.State?.Value);
        viewModel.AddProperty("Last update", function.LastUpdateStatus?.Value);
        // Functions deployed as container images report no runtime, so the package type is shown
        // in its place.
        viewModel.AddProperty("Runtime", function.Runtime?.Value ?? function.PackageType?.Value);
        viewModel.AddProperty("Handler", function.Handler);
        viewModel.AddProperty("Memory (MB)", function.MemorySize);
        viewModel.AddProperty("Timeout (seconds)", function.Timeout);
        viewModel.AddProperty("Last modified", function.LastModified);
        viewModel.AddProperty("Dead-letter target", function.DeadLetterConfig?.TargetArn);
        viewModel.AddProperty("Description", function.Description);
    }

    /// <summary>
    /// Builds the same data as the Details view; only the view name passed to CreateViewModel
    /// differs.
    /// </summary>
    public async Task<object> GetEditViewModelAsync(string resourceName, string? applicationName, CancellationToken cancellationToken = default)
    {
        var context = ResolveContext(applicationName);
        var viewModel = CreateViewModel<AwsActionViewModel>("Edit", resourceName, context);
        viewModel.LinkToAwsConsole = ConsoleLinks.GetLambdaFunctionUrl(context.Region, resourceName);
        AddThresholds(viewModel, context, resourceName);

        await ReadLiveDataAsync(viewModel, () => ReadFunctionAsync(viewModel, context, resourceName, cancellationToken));
        return viewModel;
    }

    public async Task<object> GetTriggerViewModelAsync(string resourceName, string? applicationName, CancellationToken cancellationToken = default)
    {
        var context = ResolveContext(applicationName);
        var viewModel = CreateViewModel<LambdaTriggerViewModel>("Trigger", resourceName, context);
        viewModel.LinkToAwsConsole = ConsoleLinks.GetLambdaFunctionUrl(context.Region, resourceName);
        viewModel.MaxPayloadBytes = MaxPayloadBytes;
        viewModel.MaxRememberedInvocations = LambdaInvocationLog.MaxPerFunction;
        viewModel.Invocations = GetInvocationRows(context, resourceName);

        await ReadLiveDataAsync(viewModel, () => ReadFunctionAsync(viewModel, context, resourceName, cancellationToken));
        return viewModel;
    }

    /// <summary>
    /// Triggers the function with the given event and remembers the invocation for this machine.
    /// </summary>
    public async Task<AwsActionResult> InvokeAsync(string resourceName, string? applicationName, string? payload, CancellationToken cancellationToken = default)
    {
        var context = ResolveContext(applicationName);
        // A blank or whitespace-only event becomes an empty object. Any other event is trimmed, so
        // "  {\"a\":1} " is sent as {"a":1}.
        var eventJson = string.IsNullOrWhiteSpace(payload) ? "{}" : payload.Trim();

        // Only a valid JSON document is sent - and it is sent as is.
        try
        {
            // Parsing only validates; the document is disposed at once and the trimmed text, not a
            // re-serialized form, becomes the payload.
            using var document = JsonDocument.Parse(eventJson);
        }
        catch (JsonException exception)
        {
            var message = "The event is not valid JSON. Put every property name and every text value in double quotes, " +
                          "for example {\"test\": \"my value\"}. The function was not triggered. " +
                          $"(Details: {exception.Message})";
            return AwsActionResult.Failed("Input data is incorrect", message, message);
        }

        // The limit is checked in UTF-8 bytes, not characters, so a character such as "é" counts
        // as two bytes; this check runs only after the JSON check has passed.
        var payloadSize = Encoding.UTF8.GetByteCount(eventJson);

        if (payloadSize > MaxPayloadBytes)
        {
            var message = $"The event is {payloadSize} bytes, which is more than the {MaxPayloadBytes} bytes a function accepts.";
            return AwsActionResult.Failed("Input data is incorrect", message, message);
        }

        try
        {
            var lambdaClient = ClientFactory.GetLambdaClient(context.Account, context.Region);
            // The timestamp is taken before the call, and the stopwatch measures the whole round
            // trip including network time, not the function's own run time.
            var triggered = DateTime.UtcNow;
            var stopwatch = Stopwatch.StartNew();

            // RequestResponse waits for the function to finish and return its result; LogType.Tail
            // asks Lambda to return the end of the execution log, base64 encoded, in LogResult.
            var response = await lambdaClient.InvokeAsync(new InvokeRequest
            {
                FunctionName = resourceName,
                InvocationType = InvocationType.RequestResponse,
                LogType = LogType.Tail,
                Payload = eventJson
            }, cancellationToken);

            stopwatch.Stop();

            // An error raised inside the function does not throw here; Lambda reports it through
            // FunctionError, so success is decided only from that field.
            var succeeded = string.IsNullOrEmpty(response.FunctionError);
            var responseBody = response.Payload is null ? string.Empty : Encoding.UTF8.GetString(response.Payload.ToArray());

            // Both successful and failed runs are recorded, with every long text cut by Shorten. A
            // call that throws never reaches this line and so is not remembered.
            _invocationLog.Add(context.Account.DisplayName, context.Region, resourceName, new LambdaInvocationRecord(
                triggered,
                succeeded,
                succeeded ? "Succeeded" : $"Failed ({response.FunctionError})",
                stopwatch.ElapsedMilliseconds,
                response.ResponseMetadata?.RequestId ?? string.Empty,
                Shorten(eventJson),
                Shorten(responseBody),
                Shorten(DecodeLogTail(response.LogResult))));

            Logger.LogInformation("Triggered Lambda function '{Function}'; succeeded: {Succeeded}", resourceName, succeeded);

            if (succeeded)
            {
                return AwsActionResult.Succeeded("Trigger function", $"Function '{resourceName}' ran successfully. Its response is listed under the invocations.");
            }

            var errorMessage = $"Function '{resourceName}' was triggered and returned an error ({response.FunctionError}). The error is listed under the invocations.";
            return AwsActionResult.Failed("The function returned an error", errorMessage, errorMessage);
        }
        catch (OperationCanceledException)
        {
            // Cancellation is rethrown so the general catch below does not turn it into a failed
            // result.
            throw;
        }
        catch (Exception exception)
        {
            // Client errors such as a missing function or denied access end up here and become a
            // failed result carrying the exception message.
            Logger.LogError(exception, "Triggering Lambda function '{Function}' failed", resourceName);
            return AwsActionResult.Failed("Trigger function Failed", exception.Message, exception.Message);
        }
    }

    /// <summary>
    /// Decodes the base64 encoded tail of a function's log.
    /// </summary>
    public static string DecodeLogTail(string? logResult)
    {
        // A null or empty log result gives an empty string, which GetInvocationRows later reads as
        // "no log".
        if (string.IsNullOrEmpty(logResult))
        {
            return string.Empty;
        }

        try
        {
            return Encoding.UTF8.GetString(Convert.FromBase64String(logResult));
        }
        catch (FormatException)
        {
            // Text that is not valid base64 is returned unchanged, so the raw log is still shown.
            return logResult;
        }
    }

    private static string Shorten(string value)
    {
        // A value of 20001 characters keeps its first 20000 and gets " …" appended, so a shortened
        // value is two characters longer than MaxShownLength.
        return value.Length <= MaxShownLength ? value : $"{value[..MaxShownLength]} …";
    }

    private List<LambdaInvocationRow> GetInvocationRows(AwsActionContext context, string functionName)
    {
        // Rows keep the order the log returns. An empty request id is shown as "-" and an empty
        // response as "(empty)", and the last field flags whether a log tail exists.
        return [.. _invocationLog.Get(context.Account.DisplayName, context.Region, functionName).Select(i => new LambdaInvocationRow(
            AgentHelper.FormatUtc(i.TriggeredUtc),
            i.Status,
            i.Succeeded,
            i.DurationMilliseconds,
            string.IsNullOrEmpty(i.RequestId) ? "-" : i.RequestId,
            i.Payload,
            string.IsNullOrEmpty(i.Response) ? "(empty)" : i.Response,
            i.LogTail,
            i.LogTail.Length > 0))];
    }

    public async Task<object> GetHistoryViewModelAsync(string resourceName, string? applicationName, int hours, CancellationToken cancellationToken = default)
    {
        var context = ResolveContext(applicationName);

        // An unsupported range, for example 6 hours, falls back to 3 hours with 5-minute periods.
        if (!HistoryPeriods.TryGetValue(hours, out var periodMinutes))
        {
            hours = DefaultHistoryHours;
            periodMinutes = HistoryPeriods[hours];
        }

        var viewModel = CreateViewModel<LambdaHistoryViewModel>("History", resourceName, context);
        viewModel.LinkToAwsConsole = ConsoleLinks.GetLambdaFunctionUrl(context.Region, resourceName);
        viewModel.Hours = hours;
        viewModel.PeriodMinutes = periodMinutes;
        // One selector entry per supported range, in dictionary order; only the entry equal to the
        // chosen range is marked "active".
        viewModel.Periods = [.. HistoryPeriods.Keys.Select(h => new LambdaHistoryPeriod(h, h == 1 ? "1 hour" : $"{h} hours", h == hours ? "active" : string.Empty))];
        viewModel.Invocations = GetInvocationRows(context, resourceName);

        // The configuration read and the metric read are separate ReadLiveDataAsync calls, each
        // with its own delegate.
        await ReadLiveDataAsync(viewModel, () => ReadFunctionAsync(viewModel, context, resourceName, cancellationToken));
        await ReadLiveDataAsync(viewModel, async () =>
        {
            var cloudWatchClient = ClientFactory.GetCloudWatchClient(context.Account, context.Region);
            string[] metricNames = ["Invocations", "Errors", "Throttles"];
            var endTime = DateTime.UtcNow;
            // The reversed comparer keeps the newest timestamp first. Each value array holds the
            // Invocations, Errors and Throttles sums in the order of metricNames.
            var rows = new SortedDictionary<DateTime, double[]>(Comparer<DateTime>.Create((a, b) => b.CompareTo(a)));
            string? nextToken = null;

            do
            {
                // Every page reuses the same start and end time and continues only through
                // NextToken. For 24 hours the period is 3600 seconds, giving at most 24 buckets
                // per metric.
                var request = new GetMetricDataRequest
                {
                    StartTime = endTime.AddHours(-hours),
                    EndTime = endTime,
                    ScanBy = ScanBy.TimestampDescending,
                    NextToken = nextToken,
                    MetricDataQueries = [.. metricNames.Select((metricName, index) => new MetricDataQuery
                    {
                        // Query ids must start with a letter.
                        Id = $"m{index}",
                        ReturnData = true,
                        MetricStat = new MetricStat
                        {
                            Period = periodMinutes * 60,
                            Stat = "Sum",
                            Metric = new Metric
                            {
                                Namespace = "AWS/Lambda",
                                MetricName = metricName,
                                Dimensions = [new Dimension { Name = "FunctionName", Value = resourceName }]
                            }
                        }
                    })]
                };

                var response = await cloudWatchClient.GetMetricDataAsync(request, cancellationToken);

                foreach (var result in response.MetricDataResults ?? [])
                {
                    // The query id holds the index of the metric in the name list.
                    if (result.Id is not { Length: > 1 } resultId || !int.TryParse(resultId.AsSpan(1), out var metricIndex))
                    {
                        continue;
                    }

                    var timestamps = result.Timestamps ?? [];
                    var values = result.Values ?? [];

                    // Stopping at the shorter list keeps a mismatch between timestamps and values
                    // from reading past either list.
                    for (var i = 0; i < Math.Min(timestamps.Count, values.Count); i++)
                    {
                        if (!rows.TryGetValue(timestamps[i], out var counts))
                        {
                            // A new row starts at zero for all three metrics, so a metric with no
                            // datapoint at that timestamp shows 0.
                            rows[timestamps[i]] = counts = new double[metricNames.Length];
                        }

                        counts[metricIndex] += values[i];
                    }
                }

                // The loop ends when CloudWatch returns no further token.
                nextToken = response.NextToken;
            } while (!string.IsNullOrEmpty(nextToken));

            // Errors outrank throttles when colouring a row: 10 invocations, 0 errors and 2
            // throttles give "table-warning", and any error gives "table-danger".
            viewModel.Datapoints = [.. rows.Select(row => new LambdaHistoryRow(
                AgentHelper.FormatUtc(row.Key),
                Format(row.Value[0]),
                Format(row.Value[1]),
                Format(row.Value[2]),
                row.Value[1] > 0 ? "table-danger" : row.Value[2] > 0 ? "table-warning" : string.Empty))];

            // Totals are summed over every bucket in the range and formatted the same way as the
            // rows.
            viewModel.TotalInvocations = Format(rows.Values.Sum(v => v[0]));
            viewModel.TotalErrors = Format(rows.Values.Sum(v => v[1]));
            viewModel.TotalThrottles = Format(rows.Values.Sum(v => v[2]));
        });

        return viewModel;
    }

    public async Task<AwsActionResult> EditThresholdsAsync(string resourceName, string? applicationName, IReadOnlyDictionary<string, string?> values, string? description, bool reset, CancellationToken cancellationToken = default)
    {
        // Any ArgumentException raised by the steps below is returned as a failed "Bad Settings"
        // result instead of propagating.
        try
        {
            var context = ResolveContext(applicationName);
            var account = context.Account;
            // Unlike AddThresholds, this assigns a new Lambda section to the account when none
            // exists, so the account settings change even before saving.
            var lambda = account.Lambda ??= new LambdaConfiguration();

            // Count thresholds are bounded by int.MaxValue, while the duration threshold is a
            // percentage bounded by 100.
            var errorsWarning = ReadThreshold(values, "ErrorsWarning", int.MaxValue);
            var errorsError = ReadThreshold(values, "ErrorsError", int.MaxValue);
            var throttlesWarning = ReadThreshold(values, "ThrottlesWarning", int.MaxValue);
            var deadLetterErrorsWarning = ReadThreshold(values, "DeadLetterErrorsWarning", int.MaxValue);
            var durationWarning = ReadThreshold(values, "DurationWarningPercentOfTimeout", 100);
            // Each empty field falls back to the account-wide value for this check. With the
            // warning left empty, the error set to 5 and an account-wide warning of 10, the pair
            // compared is 10 and 5.
            EnsureOrder(errorsWarning ?? lambda.ErrorsWarning, errorsError ?? lambda.ErrorsError, "errors");

            return await SaveSpecificAsync(
                lambda.SpecificFunctions,
                resourceName,
                context.Region,
                reset,
                description,
                specific =>
                {
                    // Every field is overwritten, so a field left empty is stored as null on the
                    // function's own entry.
                    specific.ErrorsWarning = errorsWarning;
                    specific.ErrorsError = errorsError;
                    specific.ThrottlesWarning = throttlesWarning;
                    specific.DeadLetterErrorsWarning = deadLetterErrorsWarning;
                    specific.DurationWarningPercentOfTimeout = durationWarning;
                });
        }
        catch (ArgumentException exception)
        {
            return AwsActionResult.Failed("Bad Settings", exception.Message, exception.Message);
        }
    }

    private static void AddThresholds(AwsActionViewModel viewModel, AwsActionContext context, string functionName)
    {
        // When the account has no Lambda section, a temporary default is used for display and is
        // not attached to the account.
        var lambda = context.Account.Lambda ?? new LambdaConfiguration();
        // The first entry matching both name and region wins if several match.
        var specific = lambda.SpecificFunctions.FirstOrDefault(s => s.Matches(functionName, context.Region));

        viewModel.HasSpecificThresholds = specific is not null;
        viewModel.Description = specific?.Description ?? string.Empty;

        viewModel.Thresholds.Add(NumberThreshold("ErrorsWarning", "Errors Warning", specific?.ErrorsWarning, lambda.ErrorsWarning, int.MaxValue));
        viewModel.Thresholds.Add(NumberThreshold("ErrorsError", "Errors Error", specific?.ErrorsError, lambda.ErrorsError, int.MaxValue));
        viewModel.Thresholds.Add(NumberThreshold("ThrottlesWarning", "Throttles Warning", specific?.ThrottlesWarning, lambda.ThrottlesWarning, int.MaxValue));
        viewModel.Thresholds.Add(NumberThreshold("DeadLetterErrorsWarning", "Dead-letter errors Warning", specific?.DeadLetterErrorsWarning, lambda.DeadLetterErrorsWarning, int.MaxValue));
        viewModel.Thresholds.Add(NumberThreshold("DurationWarningPercentOfTimeout", "Duration Warning (% of timeout)", specific?.DurationWarningPercentOfTimeout, lambda.DurationWarningPercentOfTimeout, 100));
    }

    private static string Format(double value)
    {
        // The "0" format gives a whole number without group separators in invariant culture, so
        // 1234.0 becomes "1234".
        return value.ToString("0", CultureInfo.InvariantCulture);
    }
}
