/*
 * Exposes HTTP endpoints for acting on AWS resources and for reading and resetting AI diagnostics.
 * The view-model overrides first URL-decode the resource and application names. Most then fetch
 * their view model from a per-resource-kind action service through an optional HybridCache, keyed
 * by operation, resource and application. Every POST action runs through ExecuteOperationAsync,
 * which picks a service by exact category name and maps bad input to a 400 collection and other
 * failures to 500; after a successful change it drops every cached view. The AI diagnostics view
 * is built from the shared result object and this request's settings snapshot, and the free-text
 * analysis is split into three sections. GetActions adds the entries of CustomActions to the
 * generated base list.
 */
using System.Diagnostics;
using System.Reflection;
using System.Text;
using System.Text.Json;
using Microsoft.AspNetCore.Http.Extensions;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Gallerel.Agent.Aws.Common;
using Gallerel.Agent.Aws.DataPipelines.AiDiagnostics.Monitoring.Models;
using Gallerel.Agent.Aws.Models.Actions;
using Gallerel.Agent.Aws.Services;
using Gallerel.Agent.Aws.Services.Actions;
using Gallerel.Agent.Aws.Templates.AdditionalParameters;
using Gallerel.Libraries.Agent.Dtos.ApiCollection;
using Gallerel.Libraries.Agent.Dtos.Actions;
using Gallerel.Libraries.Agent.Dtos.Monitoring;
using Gallerel.Libraries.Agent.Dtos.Mustache;
using Gallerel.Libraries.Agent.Settings;
using Gallerel.Libraries.SettingsProtection;
using Gallerel.SourceGenerators.ActionControllerBase;
using Flurl;
using Microsoft.Extensions.Caching.Hybrid;

namespace Gallerel.Agent.Aws.Controllers
{
    /// <summary>
    /// Actions controller for AWS resources.
    /// </summary>
    [ApiController]
    public partial class ActionsController : ActionsControllerGenerated
    {
        /// <summary>
        /// Supplies the AI diagnostics category name that the diagnostics details request is
        /// validated against.
        /// </summary>
        private readonly CategoryTypeService _categoryTypes;
        /// <summary>
        /// Read each time the diagnostics details view is built, so the view shows whatever status,
        /// timestamp and analysis this instance holds at that moment.
        /// </summary>
        private readonly AIDiagnosticsResult _aiDiagnosticsResult;
        /// <summary>
        /// Taken once in the constructor; ClearAiDiagnostics sets ClearTime on this same object
        /// before saving it, so the new value is also visible for the rest of the request.
        /// </summary>
        private readonly AiDiagnosticsSettingsModel _aiDiagnosticsSettingsModel;
        /// <summary>
        /// One action service per resource kind; the view overrides and the POST routes below
        /// choose among them by category.
        /// </summary>
        private readonly IAccountActionService _accountActionService;
        private readonly ISqsQueueActionService _sqsQueueActionService;
        private readonly ISqsDeadLetterQueueActionService _sqsDeadLetterQueueActionService;
        private readonly ISnsTopicActionService _snsTopicActionService;
        private readonly IEventBridgeRuleActionService _eventBridgeRuleActionService;
        private readonly ILambdaFunctionActionService _lambdaFunctionActionService;
        private readonly ICloudWatchAlarmActionService _cloudWatchAlarmActionService;
		/// <summary>
		/// Optional; when null, every cached read goes straight to its service and invalidation
		/// does nothing.
		/// </summary>
		private readonly HybridCache _hybridCache;

		/// <summary>
		/// AWS probes hit action details continuously. Keep this separate from runtime messages because it is slower-changing display data.
		/// </summary>
		private static readonly HybridCacheEntryOptions AwsActionCacheOptions = new()
		{
			Expiration = TimeSpan.FromMinutes(5),
			LocalCacheExpiration = TimeSpan.FromMinutes(5)
		};

		/// <summary>
		/// Clears the AI diagnostics error state.
		/// </summary>
		/// <param name="aiDiagnosticsResult">The AI diagnostics result to clear.</param>
		/// <param name="saveProtectedSettingsService">Protected settings service for saving encrypted settings.</param>
		/// <returns>An API collection DTO indicating success.</returns>
		[Route("clearaidiagnostics")]
        [HttpPost]
        public async Task<IActionResult> ClearAiDiagnostics([FromServices] AIDiagnosticsResult aiDiagnosticsResult, [FromServices] ISaveProtectedSettingsService saveProtectedSettingsService)
        {
            // Any exception here, including one from saving the settings, yields a plain-text 500
            // body rather than an error collection.
            try
            {
                _logger.LogInformation("Clearing AI Diagnostics error state");

                // Reset the AI diagnostics result
                aiDiagnosticsResult.IsManuallyCleared = true;
                // The result object is changed in place rather than replaced, so any holder of the
                // same instance sees the Healthy status, the manual-clear flag and this analysis
                // text at once.
                aiDiagnosticsResult.StatusCode = ResourceStatusCodeDto.Healthy;
                aiDiagnosticsResult.Analysis = "AI Diagnostics state manually cleared by user";
                aiDiagnosticsResult.LastScanTimestamp = DateTime.UtcNow;

                // Set ClearTime in settings
                var now = DateTimeOffset.Now;
                // The round-trip "O" format keeps the local UTC offset and sub-second precision,
                // so the stored value parses back to the same instant.
                _aiDiagnosticsSettingsModel.ClearTime = now.ToString("O");

                // Save the updated settings
                await saveProtectedSettingsService.SaveAsync(_aiDiagnosticsSettingsModel).ConfigureAwait(false);

                // Success is carried by the 200 status and a single empty item; Version is the
                // assembly's file version, or "0.0.0" when the location or version is missing.
                var apiCollectionDto = new ApiCollectionDto()
                {
                    Collection = new CollectionDto()
                    {
                        Items = [
                            new ItemDto
                            {
                                Data = new { }
                            }
                        ],
                        Href = new Uri(HttpContext.Request.GetDisplayUrl()),
                        Version = FileVersionInfo.GetVersionInfo(Assembly.GetAssembly(GetType())?.Location ?? string.Empty).FileVersion ?? "0.0.0"
                    }
                };

                return Ok(apiCollectionDto);
            }
            catch (Exception ex)
            {
                // The exception is logged here; the caller only gets a fixed message.
                _logger.LogError(ex, "Error clearing AI Diagnostics state");
                return StatusCode(500, "Failed to clear AI diagnostics state");
            }
        }

        /// <summary>
        /// Gets AI Diagnostics details for dependency injection (required by source generator).
        /// </summary>
        /// <param name="resourceName">The name of the resource.</param>
        /// <param name="applicationName">The name of the application.</param>
        /// <returns>AI Diagnostics details.</returns>
        protected override async Task<object> GetAIDiagnosticsDetailsViewModelAsync(string resourceName, string applicationName)
        {
            // Failures in validation, in the configuration check or in parsing are caught below
            // and turned into an error-shaped view model instead of an exception.
            try
            {
                // The category is fixed to the AI diagnostics name; only the resource and
                // application names come from the caller, and all three are URL-decoded before
                // use.
                var categoryName = _categoryTypes.AiDiagnostics.Name;
                (resourceName, categoryName, applicationName) = ValidateArgsAndConnection(resourceName, categoryName, applicationName);

                _logger.LogDebug("Getting AI Diagnostics details for resource {ResourceName}", resourceName);

                // Validate configuration
                var isConfigured = ValidateAIDiagnosticsConfiguration(_aiDiagnosticsSettingsModel);

                // Parse AI analysis
                var (whatWentWrong, whyItMatters, nextSteps) = ParseAIAnalysis(_aiDiagnosticsResult.Analysis);

                // Anonymous object whose property names are what the view binds to. LastAnalyzed
                // reads "Never" while Timestamp is still default(DateTime); otherwise it is a
                // relative age such as "5 minutes ago".
                var status = new
                {
                    StatusCode = _aiDiagnosticsResult.StatusCode,
                    StatusText = GetStatusText(_aiDiagnosticsResult.StatusCode),
                    StatusClass = GetStatusClass(_aiDiagnosticsResult.StatusCode),
                    StatusIcon = GetStatusIcon(_aiDiagnosticsResult.StatusCode),
                    Timestamp = _aiDiagnosticsResult.Timestamp,
                    LastAnalyzed = _aiDiagnosticsResult.Timestamp == default(DateTime) ? "Never" : GetRelativeTime(_aiDiagnosticsResult.Timestamp),
                    ScanInterval = _aiDiagnosticsSettingsModel.GetIntervalInSeconds(),
                    IsConfigured = isConfigured,
                    HasAnalysis = !string.IsNullOrEmpty(_aiDiagnosticsResult.Analysis),
                    WhatWentWrong = whatWentWrong,
                    WhyItMatters = whyItMatters,
                    NextSteps = nextSteps,
                    RawAnalysis = _aiDiagnosticsResult.Analysis ?? "No analysis available"
                };

                // Nothing here awaits real work; Task.FromResult only wraps the built object so it
                // fits the async override.
                return await Task.FromResult(status);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error getting AI Diagnostics details");
                // Fallback with the same property names as the normal shape, so the view can
                // render either one: Error status, warning-triangle icon, a 300-second
                // ScanInterval, not configured, and the exception message in RawAnalysis.
                return new
                {
                    StatusCode = ResourceStatusCodeDto.Error,
                    StatusText = "Error",
                    StatusClass = "error",
                    StatusIcon = "<i class=\"fas fa-fw fa-exclamation-triangle\"></i>",
                    Timestamp = DateTime.UtcNow,
                    LastAnalyzed = "Error",
                    ScanInterval = 300,
                    IsConfigured = false,
                    HasAnalysis = false,
                    WhatWentWrong = "Failed to load AI diagnostics details",
                    WhyItMatters = string.Empty,
                    NextSteps = string.Empty,
                    RawAnalysis = $"Error: {ex.Message}"
                };
            }
        }

        /// <summary>
        /// Decodes the three names and then runs the null checks on the decoded values. Because
        /// decoding maps null or empty input to string.Empty, empty names come back as empty
        /// strings rather than null.
        /// </summary>
        private (string resourceName, string categoryName, string applicationName) ValidateArgsAndConnection(string resourceName, string categoryName, string applicationName)
        {
            (resourceName, categoryName, applicationName) = StandardUrlEncoded(resourceName, categoryName, applicationName);

            ArgumentNullException.ThrowIfNull(resourceName, "Argument for 'resourceName' is missing.");
            ArgumentNullException.ThrowIfNull(categoryName, "Argument for 'categoryName' is missing.");
            ArgumentNullException.ThrowIfNull(applicationName, "Argument for 'applicationName' is missing.");

            return (resourceName, categoryName, applicationName);
        }

        /// <summary>
        /// Decodes each name on its own; callers that need no category pass string.Empty and
        /// discard that slot of the tuple.
        /// </summary>
        private (string resourceName, string categoryName, string applicationName) StandardUrlEncoded(string resourceName, string categoryName, string applicationName)
        {
            resourceName = UrlEncodedToString(resourceName);
            categoryName = UrlEncodedToString(categoryName);
            applicationName = UrlEncodedToString(applicationName);

            return (resourceName, categoryName, applicationName);
        }

        /// <summary>
        /// Decodes with Flurl and '+' interpretation turned off, so "my%20queue" becomes "my queue"
        /// while "a+b" stays "a+b". Null or empty input returns string.Empty without calling the
        /// decoder.
        /// </summary>
        private static string UrlEncodedToString(string encodedString)
        {
            return !string.IsNullOrEmpty(encodedString) ? Flurl.Url.Decode(encodedString, false) : string.Empty;
        }

        /// <summary>
        /// Wraps one data object as the single item of a collection. Href is the request's full
        /// display URL, and the templates are looked up by the given names with false as the second
        /// GetTemplates argument.
        /// </summary>
        private ApiCollectionDto BuildApiCollection(object data, params string[] templates)
        {
            // Return information about the resource as an collection
            // https://stateless.co/hal_specification.html
            return new ApiCollectionDto()
            {
                Collection = new CollectionDto()
                {
                    Items = [
                        new ItemDto
                    {
                        Data = data
                    }],
                    Href = new Uri(HttpContext.Request.GetDisplayUrl()),
                    Template = GetTemplates([.. templates], false)
                }
            };
        }

        /// <summary>
        /// Success shape for every POST action: the AwsActionResult itself becomes the item data,
        /// with the ExecuteAction template attached.
        /// </summary>
        private ActionResult<ApiCollectionDto> OkExecuteAction(object data)
        {
            return Ok(BuildApiCollection(data, "ExecuteAction"));
        }

        /// <summary>
        /// Error shape: no items, an ErrorDto with code "400", and the same ExecuteAction template
        /// attached as on success. The HTTP status is also 400.
        /// </summary>
        private ActionResult<ApiCollectionDto> BadRequestWithError(string title, string message)
        {
            // Return collection with error
            return BadRequest(new ApiCollectionDto()
            {
                Collection = new CollectionDto()
                {
                    Error = new ErrorDto()
                    {
                        Code = "400",
                        Title = title,
                        Message = message
                    },
                    Href = new Uri(HttpContext.Request.GetDisplayUrl()),
                    Template = GetTemplates(["ExecuteAction"], false)
                }
            });
        }

        /// <summary>
        /// Returns true only when diagnostics are enabled, a deployment or model is set, and the
        /// fields the provider needs are present.
        /// </summary>
        private bool ValidateAIDiagnosticsConfiguration(AiDiagnosticsSettingsModel settings)
        {
            // Disabled settings or a blank deployment/model fail before the provider is checked at
            // all.
            if (!settings.Enabled)
                return false;

            if (string.IsNullOrWhiteSpace(settings.DeploymentOrModel))
                return false;

            // A null provider counts as "azure", and lowercasing makes the match case-insensitive,
            // so "OpenAI" matches "openai".
            var provider = settings.Provider?.ToLowerInvariant() ?? "azure";

            // "azure" and "azureopenai" need both an endpoint and an API key, "openai" needs only
            // the key, and "ollama" needs only the endpoint. Any other provider string counts as
            // not configured.
            return provider switch
            {
                "azure" or "azureopenai" => !string.IsNullOrWhiteSpace(settings.Endpoint) &&
                                          !string.IsNullOrWhiteSpace(settings.ApiKey),
                "openai" => !string.IsNullOrWhiteSpace(settings.ApiKey),
                "ollama" => !string.IsNullOrWhiteSpace(settings.Endpoint),
                _ => false
            };
        }

        /// <summary>
        /// Splits free-text analysis into three parts by headers at the start of a line.
        /// currentSection names the open section, and currentContent gathers its lines until the
        /// next header or the end passes them to SetSection.
        /// </summary>
        private (string whatWentWrong, string whyItMatters, string nextSteps) ParseAIAnalysis(string? analysis)
        {
            // Null or empty analysis returns three empty strings without scanning.
            if (string.IsNullOrEmpty(analysis))
            {
                return (string.Empty, string.Empty, string.Empty);
            }

            // Split by common section headers
            var lines = analysis.Split(['\n'], StringSplitOptions.RemoveEmptyEntries);

            var whatWentWrong = string.Empty;
            var whyItMatters = string.Empty;
            var nextSteps = string.Empty;

            // Stays empty only until the first non-blank line, so whitespace-only lines before any
            // content are skipped.
            var currentSection = string.Empty;
            // One builder is reused across sections and cleared each time a header opens a new
            // one.
            var currentContent = new StringBuilder();

            // Example: "Problem: queue backlog\nmessages aged 2h\nImpact: delays\nNext steps:
            // scale consumers" gives what = "queue backlog" and "messages aged 2h" on two lines,
            // why = "delays", next = "scale consumers".
            foreach (var line in lines)
            {
                // Trimming also strips a trailing '\r', so CRLF text splits the same way as LF
                // text.
                var trimmed = line.Trim();

                // Header matching is a case-insensitive prefix test, so "Issue: x" and "ISSUE: x"
                // both open the what section, which has three accepted header words.
                if (trimmed.StartsWith("What went wrong:", StringComparison.OrdinalIgnoreCase) ||
                    trimmed.StartsWith("Problem:", StringComparison.OrdinalIgnoreCase) ||
                    trimmed.StartsWith("Issue:", StringComparison.OrdinalIgnoreCase))
                {
                    // Flushes the open section before switching; otherwise its text would be lost
                    // when the builder is cleared.
                    if (!string.IsNullOrEmpty(currentSection))
                        SetSection(currentSection, currentContent.ToString().Trim(), ref whatWentWrong, ref whyItMatters, ref nextSteps);

                    currentSection = "what";
                    currentContent.Clear();
                    // The text after the header's colon starts the section. The first colon
                    // belongs to the header, so later colons are kept: "Problem: port 80: closed"
                    // gives "port 80: closed".
                    currentContent.AppendLine(trimmed[(trimmed.IndexOf(':') + 1)..].Trim());
                }
                else if (trimmed.StartsWith("Why it matters:", StringComparison.OrdinalIgnoreCase) ||
                         trimmed.StartsWith("Impact:", StringComparison.OrdinalIgnoreCase))
                {
                    // Same flush-and-switch for the why section, which "Why it matters:" or
                    // "Impact:" opens.
                    if (!string.IsNullOrEmpty(currentSection))
                        SetSection(currentSection, currentContent.ToString().Trim(), ref whatWentWrong, ref whyItMatters, ref nextSteps);

                    currentSection = "why";
                    currentContent.Clear();
                    currentContent.AppendLine(trimmed[(trimmed.IndexOf(':') + 1)..].Trim());
                }
                else if (trimmed.StartsWith("Next steps:", StringComparison.OrdinalIgnoreCase) ||
                         trimmed.StartsWith("Recommendations:", StringComparison.OrdinalIgnoreCase) ||
                         trimmed.StartsWith("Actions:", StringComparison.OrdinalIgnoreCase))
                {
                    // Three header words open the next-steps section. A repeated header of any
                    // kind replaces that part's earlier text when flushed, because SetSection
                    // assigns rather than appends.
                    if (!string.IsNullOrEmpty(currentSection))
                        SetSection(currentSection, currentContent.ToString().Trim(), ref whatWentWrong, ref whyItMatters, ref nextSteps);

                    currentSection = "next";
                    currentContent.Clear();
                    currentContent.AppendLine(trimmed[(trimmed.IndexOf(':') + 1)..].Trim());
                }
                else if (!string.IsNullOrEmpty(currentSection))
                {
                    // A line with no header continues the open section. A whitespace-only line
                    // becomes an empty line inside it, and only leading and trailing blanks are
                    // removed by the final Trim.
                    currentContent.AppendLine(trimmed);
                }
                else if (string.IsNullOrEmpty(whatWentWrong) && !string.IsNullOrEmpty(trimmed))
                {
                    // If no section found and it's the first content, treat as what went wrong
                    currentSection = "what";
                    // Leading text with no header opens an implicit what section; a later explicit
                    // "What went wrong:" header replaces that text when flushed.
                    currentContent.AppendLine(trimmed);
                }
            }

            // Don't forget the last section
            if (!string.IsNullOrEmpty(currentSection))
                SetSection(currentSection, currentContent.ToString().Trim(), ref whatWentWrong, ref whyItMatters, ref nextSteps);

            return (whatWentWrong, whyItMatters, nextSteps);
        }

        /// <summary>
        /// Maps a status to its display word; any value outside the four named cases reads
        /// "Unknown".
        /// </summary>
        private string GetStatusText(ResourceStatusCodeDto statusCode)
        {
            return statusCode switch
            {
                ResourceStatusCodeDto.Healthy => "Healthy",
                ResourceStatusCodeDto.Warning => "Warning",
                ResourceStatusCodeDto.Error => "Error",
                ResourceStatusCodeDto.Unavailable => "Unavailable",
                _ => "Unknown"
            };
        }

        /// <summary>
        /// Sends content to one of the three outputs by section key; any other key is ignored,
        /// though the parser only ever passes "what", "why" or "next".
        /// </summary>
        private void SetSection(string section, string content, ref string whatWentWrong, ref string whyItMatters, ref string nextSteps)
        {
            switch (section)
            {
                case "what":
                    whatWentWrong = content;
                    break;
                case "why":
                    whyItMatters = content;
                    break;
                case "next":
                    nextSteps = content;
                    break;
            }
        }

        /// <summary>
        /// Only three CSS classes exist: Unavailable and unmatched statuses share "error" with
        /// Error.
        /// </summary>
        private string GetStatusClass(ResourceStatusCodeDto statusCode)
        {
            return statusCode switch
            {
                ResourceStatusCodeDto.Healthy => "healthy",
                ResourceStatusCodeDto.Warning => "warning",
                _ => "error"
            };
        }

        /// <summary>
        /// Icon markup per status; Unavailable and unmatched codes share the same question-circle
        /// icon.
        /// </summary>
        private string GetStatusIcon(ResourceStatusCodeDto statusCode)
        {
            return statusCode switch
            {
                ResourceStatusCodeDto.Healthy => "<i class=\"fas fa-fw fa-check-circle\"></i>",
                ResourceStatusCodeDto.Warning => "<i class=\"fas fa-fw fa-exclamation-triangle\"></i>",
                ResourceStatusCodeDto.Error => "<i class=\"fas fa-fw fa-times-circle\"></i>",
                ResourceStatusCodeDto.Unavailable => "<i class=\"fas fa-fw fa-question-circle\"></i>",
                _ => "<i class=\"fas fa-fw fa-question-circle\"></i>"
            };
        }

        /// <summary>
        /// Sorts the age, measured against UtcNow, into minute, hour or day buckets, truncating
        /// with int casts. Example: 90 minutes is not below 60 minutes, and TotalHours 1.5
        /// truncates to 1, giving "1 hour ago"; 8 days falls through to an absolute date.
        /// </summary>
        private string GetRelativeTime(DateTime timestamp)
        {
            // A timestamp in the future gives a negative span, which is below one minute and reads
            // "Just now".
            var timeSpan = DateTime.UtcNow - timestamp;

            if (timeSpan.TotalMinutes < 1)
                return "Just now";
            // The singular form is used only when the truncated count is exactly 1, so 1.9 minutes
            // reads "1 minute ago" and 2 minutes reads "2 minutes ago".
            if (timeSpan.TotalMinutes < 60)
                return $"{(int)timeSpan.TotalMinutes} minute{(((int)timeSpan.TotalMinutes) == 1 ? "" : "s")} ago";
            if (timeSpan.TotalHours < 24)
                return $"{(int)timeSpan.TotalHours} hour{(((int)timeSpan.TotalHours) == 1 ? "" : "s")} ago";
            if (timeSpan.TotalDays < 7)
                return $"{(int)timeSpan.TotalDays} day{(((int)timeSpan.TotalDays) == 1 ? "" : "s")} ago";

            // Past a week the result is an absolute month, day, year and 24-hour time in the
            // invariant culture, so month names don't change with the server's locale.
            return timestamp.ToString("MMM dd, yyyy HH:mm", System.Globalization.CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ActionsController"/> class.
        /// </summary>
        /// <param name="logger">Logger instance.</param>
		/// <param name="categoryTypes">Category type service for resource type handling.</param>
		/// <param name="aiDiagnosticsSettingsModelOptions">Options snapshot provider for AI diagnostics settings, required for per-request configuration resolution in sidecar.</param>
		/// <param name="aiDiagnosticsResult">Singleton AI diagnostics result container. Resolved from root DI because the AgentConfigurationChangeTracker must always share the same instance.</param>
		/// <param name="accountActionService">AWS Account action service.</param>
		/// <param name="sqsQueueActionService">SQS queue action service.</param>
		/// <param name="sqsDeadLetterQueueActionService">SQS dead-letter queue action service.</param>
		/// <param name="snsTopicActionService">SNS topic action service.</param>
		/// <param name="eventBridgeRuleActionService">EventBridge rule action service.</param>
		/// <param name="lambdaFunctionActionService">Lambda function action service.</param>
		/// <param name="cloudWatchAlarmActionService">CloudWatch alarm action service.</param>
		public ActionsController(
			ILogger<ActionsController> logger,
			CategoryTypeService categoryTypes,
			IOptionsSnapshot<AiDiagnosticsSettingsModel> aiDiagnosticsSettingsModelOptions,
			AIDiagnosticsResult aiDiagnosticsResult,
			IAccountActionService accountActionService,
			ISqsQueueActionService sqsQueueActionService,
			ISqsDeadLetterQueueActionService sqsDeadLetterQueueActionService,
			ISnsTopicActionService snsTopicActionService,
			IEventBridgeRuleActionService eventBridgeRuleActionService,
			ILambdaFunctionActionService lambdaFunctionActionService,
			ICloudWatchAlarmActionService cloudWatchAlarmActionService,
			HybridCache? hybridCache = null) : base(logger)
        {
            _categoryTypes = categoryTypes;
            _aiDiagnosticsResult = aiDiagnosticsResult;
            // Value is read once here. Controllers are created per request, so the settings stay
            // fixed for this request, and later changes take effect from the next request.
            _aiDiagnosticsSettingsModel = aiDiagnosticsSettingsModelOptions.Value;
            _accountActionService = accountActionService;
            _sqsQueueActionService = sqsQueueActionService;
            _sqsDeadLetterQueueActionService = sqsDeadLetterQueueActionService;
            _snsTopicActionService = snsTopicActionService;
            _eventBridgeRuleActionService = eventBridgeRuleActionService;
            _lambdaFunctionActionService = lambdaFunctionActionService;
            _cloudWatchAlarmActionService = cloudWatchAlarmActionService;
            _hybridCache = hybridCache;
        }

        /// <summary>
        /// Read-through cache. With no HybridCache the factory runs on every call; otherwise
        /// GetOrCreateAsync returns the stored value for the key, or runs the factory once and
        /// keeps the result for five minutes locally and in any configured secondary cache.
        /// </summary>
        private async Task<T> GetCachedAwsActionAsync<T>(
            string operationName,
            string categoryFamily,
            string resourceName,
            string applicationName,
            Func<CancellationToken, Task<T>> factory,
            CancellationToken cancellationToken = default)
        {
            if (_hybridCache is null)
            {
                return await factory(cancellationToken).ConfigureAwait(false);
            }

            // Example: operation "GetSNSTopicDetailsViewModelAsync", resource "alerts" and
            // application "billing" give
            // "ActionsController|GetSNSTopicDetailsViewModelAsync|alerts|billing".
            var cacheKey = CreateAwsActionCacheKey(operationName, resourceName, applicationName);
            // Tags allow removal at several scopes: "actions" covers every entry from this
            // controller, and the others cover the category family, the operation and the
            // resource. Only "actions" is ever removed here.
            var tags = new[]
            {
                "actions",
                AwsActionCacheTags.ForCategoryFamily(categoryFamily),
                $"action-{NormalizeCacheKeyPart(operationName)}",
                $"resource-{NormalizeCacheKeyPart(resourceName)}"
            };

            // The wrapper passes HybridCache's own token to the factory, so a cancelled creation
            // also cancels the service call.
            return await _hybridCache.GetOrCreateAsync(
                cacheKey,
                async token => await factory(token).ConfigureAwait(false),
                AwsActionCacheOptions,
                tags,
                cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Drops every cached action view at once, whichever resource changed, so after any write
        /// the next read of any view reaches its service.
        /// </summary>
        private async ValueTask InvalidateAwsActionCacheAsync(CancellationToken cancellationToken = default)
        {
            if (_hybridCache is not null)
            {
                await _hybridCache.RemoveByTagAsync("actions", cancellationToken).ConfigureAwait(false);
            }
        }

        private static string CreateAwsActionCacheKey(string operationName, string resourceName, string applicationName)
        {
            // The fixed "ActionsController" prefix keeps these keys apart from other entries held
            // in the same HybridCache.
            return string.Join(
                '|',
                "ActionsController",
                NormalizeCacheKeyPart(operationName),
                NormalizeCacheKeyPart(resourceName),
                NormalizeCacheKeyPart(applicationName));
        }

        private static string NormalizeCacheKeyPart(string? value)
        {
            // Null or blank parts become "-", so a missing application still gives four segments.
            // A '|' inside a name becomes '_', so a name can't add a segment: " a|b " gives "a_b".
            return string.IsNullOrWhiteSpace(value) ? "-" : value.Trim().Replace('|', '_');
        }

        /// <inheritdoc />
        protected override IEnumerable<ActionDto> GetActions(string categoryName = "")
        {
            // Adds to the generated list the custom actions whose category matches
            // case-insensitively, so "sqs queue" also finds the "SQS Queue" entries.
            var actions = base.GetActions(categoryName).ToList();
            // The three field descriptors are created once per call, and every appended action
            // shares the same instances.
            var resourceNameField = new FieldDto
            {
                Name = "resourceName",
                FieldType = FieldTypeDto.text,
                Description = "Name of the resource"
            };
            
            var categoryNameField = new FieldDto
            {
                Name = "categoryName",
                FieldType = FieldTypeDto.text,
                Description = "Name of the category"
            };

            var applicationNameField = new FieldDto
            {
                Name = "applicationName",
                FieldType = FieldTypeDto.text,
                Description = "Name of the application"
            };

            foreach (var action in CustomActions.Where(a => a.CategoryName.Equals(categoryName, StringComparison.OrdinalIgnoreCase)))
            {
                // Guid.Parse converts each id string from CustomActions; it throws FormatException
                // on a malformed id, which fails the whole listing.
                actions.Add(new ActionDto
                {
                    ActionId = Guid.Parse(action.ActionId),
                    Name = action.Name,
                    DisplayName = action.DisplayName,
                    Description = action.Description,
                    Method = action.Method,
                    Fields =
                    [
                        resourceNameField,
                        categoryNameField,
                        applicationNameField
                    ]
                });
            }

            return actions;
        }

        /// <summary>
        /// Gets AWS account information.
        /// </summary>
        protected override Task<object> GetAWSAccountDetailsViewModelAsync(string resourceName, string applicationName)
            => GetCachedViewAsync(nameof(GetAWSAccountDetailsViewModelAsync), "account", resourceName, applicationName, _accountActionService.GetDetailsViewModelAsync);

        /// <summary>
        /// Gets SQS queue details.
        /// </summary>
        protected override Task<object> GetSQSQueueDetailsViewModelAsync(string resourceName, string applicationName)
            => GetCachedViewAsync(nameof(GetSQSQueueDetailsViewModelAsync), "sqs", resourceName, applicationName, _sqsQueueActionService.GetDetailsViewModelAsync);

        /// <summary>
        /// Gets SQS queue edit settings.
        /// </summary>
        protected override Task<object> GetSQSQueueEditViewModelAsync(string resourceName, string applicationName)
            => GetCachedViewAsync(nameof(GetSQSQueueEditViewModelAsync), "sqs", resourceName, applicationName, _sqsQueueActionService.GetEditViewModelAsync);

        /// <summary>
        /// Gets SQS queue posting tools.
        /// </summary>
        protected override Task<object> GetSQSQueuePostViewModelAsync(string resourceName, string applicationName)
            => GetCachedViewAsync(nameof(GetSQSQueuePostViewModelAsync), "sqs", resourceName, applicationName, _sqsQueueActionService.GetPostViewModelAsync);

        /// <summary>
        /// Gets SQS queue messages.
        /// </summary>
        protected override Task<object> GetSQSQueueMessagesViewModelAsync(string resourceName, string applicationName, SqsQueueMessagesParameters sqsqueuemessagesparameters)
        {
            (resourceName, _, applicationName) = StandardUrlEncoded(resourceName, string.Empty, applicationName);
            // Queue message listings skip the cache: the names are decoded here and the service is
            // called on every request with the From/To range.
            return _sqsQueueActionService.GetViewMessagesViewModelAsync(resourceName, applicationName, sqsqueuemessagesparameters.From, sqsqueuemessagesparameters.To);
        }

        /// <summary>
        /// Gets SQS dead-letter queue details.
        /// </summary>
        protected override Task<object> GetSQSDeadLetterQueueDetailsViewModelAsync(string resourceName, string applicationName)
            => GetCachedViewAsync(nameof(GetSQSDeadLetterQueueDetailsViewModelAsync), "sqs", resourceName, applicationName, _sqsDeadLetterQueueActionService.GetDetailsViewModelAsync);

        /// <summary>
        /// Gets SQS dead-letter queue edit settings.
        /// </summary>
        protected override Task<object> GetSQSDeadLetterQueueEditViewModelAsync(string resourceName, string applicationName)
            => GetCachedViewAsync(nameof(GetSQSDeadLetterQueueEditViewModelAsync), "sqs", resourceName, applicationName, _sqsDeadLetterQueueActionService.GetEditViewModelAsync);

        /// <summary>
        /// Gets SQS dead-letter queue messages.
        /// </summary>
        protected override Task<object> GetSQSDeadLetterQueueMessagesViewModelAsync(string resourceName, string applicationName, SqsMessagesPaginationParameters sqsmessagespaginationparameters)
        {
            (resourceName, _, applicationName) = StandardUrlEncoded(resourceName, string.Empty, applicationName);
            // The page-based dead-letter listing is also uncached, so every page request reaches
            // the service.
            return _sqsDeadLetterQueueActionService.GetMessagesViewModelAsync(resourceName, applicationName, sqsmessagespaginationparameters.Page);
        }

        /// <summary>
        /// Gets SNS topic details.
        /// </summary>
        protected override Task<object> GetSNSTopicDetailsViewModelAsync(string resourceName, string applicationName)
            => GetCachedViewAsync(nameof(GetSNSTopicDetailsViewModelAsync), "sns", resourceName, applicationName, _snsTopicActionService.GetDetailsViewModelAsync);

        /// <summary>
        /// Gets SNS topic edit settings.
        /// </summary>
        protected override Task<object> GetSNSTopicEditViewModelAsync(string resourceName, string applicationName)
            => GetCachedViewAsync(nameof(GetSNSTopicEditViewModelAsync), "sns", resourceName, applicationName, _snsTopicActionService.GetEditViewModelAsync);

        /// <summary>
        /// Gets SNS topic subscriptions.
        /// </summary>
        protected override Task<object> GetSNSTopicSubscriptionsViewModelAsync(string resourceName, string applicationName)
            => GetCachedViewAsync(nameof(GetSNSTopicSubscriptionsViewModelAsync), "sns", resourceName, applicationName, _snsTopicActionService.GetSubscriptionsViewModelAsync);

        /// <summary>
        /// Gets SNS topic publishing tools.
        /// </summary>
        protected override Task<object> GetSNSTopicPublishViewModelAsync(string resourceName, string applicationName)
            => GetCachedViewAsync(nameof(GetSNSTopicPublishViewModelAsync), "sns", resourceName, applicationName, _snsTopicActionService.GetPublishViewModelAsync);

        /// <summary>
        /// Gets EventBridge rule details.
        /// </summary>
        protected override Task<object> GetEventBridgeRuleDetailsViewModelAsync(string resourceName, string applicationName)
            => GetCachedViewAsync(nameof(GetEventBridgeRuleDetailsViewModelAsync), "eventbridge", resourceName, applicationName, _eventBridgeRuleActionService.GetDetailsViewModelAsync);

        /// <summary>
        /// Gets EventBridge rule edit settings.
        /// </summary>
        protected override Task<object> GetEventBridgeRuleEditViewModelAsync(string resourceName, string applicationName)
            => GetCachedViewAsync(nameof(GetEventBridgeRuleEditViewModelAsync), "eventbridge", resourceName, applicationName, _eventBridgeRuleActionService.GetEditViewModelAsync);

        /// <summary>
        /// Gets Lambda function details.
        /// </summary>
        protected override Task<object> GetLambdaFunctionDetailsViewModelAsync(string resourceName, string applicationName)
            => GetCachedViewAsync(nameof(GetLambdaFunctionDetailsViewModelAsync), "lambda", resourceName, applicationName, _lambdaFunctionActionService.GetDetailsViewModelAsync);

        /// <summary>
        /// Gets Lambda function edit settings.
        /// </summary>
        protected override Task<object> GetLambdaFunctionEditViewModelAsync(string resourceName, string applicationName)
            => GetCachedViewAsync(nameof(GetLambdaFunctionEditViewModelAsync), "lambda", resourceName, applicationName, _lambdaFunctionActionService.GetEditViewModelAsync);

        /// <summary>
        /// Gets Lambda function triggers.
        /// </summary>
        protected override Task<object> GetLambdaFunctionTriggerViewModelAsync(string resourceName, string applicationName)
        {
            (resourceName, _, applicationName) = StandardUrlEncoded(resourceName, string.Empty, applicationName);
            // Triggers are read without the cache, unlike the other Lambda views.
            return _lambdaFunctionActionService.GetTriggerViewModelAsync(resourceName, applicationName);
        }

        /// <summary>
        /// Gets Lambda function invocation history.
        /// </summary>
        protected override Task<object> GetLambdaFunctionHistoryViewModelAsync(string resourceName, string applicationName, LambdaHistoryParameters lambdahistoryparameters)
        {
            // A missing Hours value defaults to 3.
            var hours = lambdahistoryparameters.Hours ?? 3;
            // Hours becomes part of the operation name, e.g.
            // "GetLambdaFunctionHistoryViewModelAsync:3", so each time window has its own cache
            // entry. The lambda adapts the service call to the shared (name, application, token)
            // shape.
            return GetCachedViewAsync($"{nameof(GetLambdaFunctionHistoryViewModelAsync)}:{hours}", "lambda", resourceName, applicationName, (name, application, token) => _lambdaFunctionActionService.GetHistoryViewModelAsync(name, application, hours, token));
        }

        /// <summary>
        /// Gets CloudWatch alarm details.
        /// </summary>
        protected override Task<object> GetCloudWatchAlarmDetailsViewModelAsync(string resourceName, string applicationName)
            => GetCachedViewAsync(nameof(GetCloudWatchAlarmDetailsViewModelAsync), "cloudwatchalarm", resourceName, applicationName, _cloudWatchAlarmActionService.GetDetailsViewModelAsync);

        /// <summary>
        /// Gets CloudWatch alarm history.
        /// </summary>
        protected override Task<object> GetCloudWatchAlarmHistoryViewModelAsync(string resourceName, string applicationName, CloudWatchAlarmHistoryPaginationParameters cloudwatchalarmhistorypaginationparameters)
        {
            var page = cloudwatchalarmhistorypaginationparameters.Page;
            // The page number goes into the operation name, e.g.
            // "GetCloudWatchAlarmHistoryViewModelAsync:2", giving one cache entry per page.
            return GetCachedViewAsync($"{nameof(GetCloudWatchAlarmHistoryViewModelAsync)}:{page}", "cloudwatchalarm", resourceName, applicationName, (name, application, token) => _cloudWatchAlarmActionService.GetHistoryViewModelAsync(name, application, page, token));
        }

        /// <summary>
        /// Decodes the names before building the key, so the encoded and plain forms of a name
        /// ("my%20queue", "my queue") share one entry. The service also receives the decoded names.
        /// </summary>
        private Task<object> GetCachedViewAsync(string operationName, string categoryFamily, string resourceName, string applicationName, Func<string, string, CancellationToken, Task<object>> getViewModel)
        {
            (resourceName, _, applicationName) = StandardUrlEncoded(resourceName, string.Empty, applicationName);
            return GetCachedAwsActionAsync(operationName, categoryFamily, resourceName, applicationName, token => getViewModel(resourceName, applicationName, token));
        }

        /// <summary>
        /// Threshold edits for the five categories listed; any other category, including
        /// "CloudWatch Alarm", gets a 400 through NotSupported.
        /// </summary>
        [Route("savethresholds")]
        [HttpPost]
        public Task<ActionResult<ApiCollectionDto>> SaveThresholds([FromBody] ActionPostRequestDto data)
            => ExecuteOperationAsync("SaveThresholds", data, () =>
            {
                // An absent or invalid thresholds field gives an empty map, not an error.
                var thresholds = ParseThresholds(ParseDataField(data.Data, "thresholds"));
                var description = ParseDataField(data.Data, "description");
                // reset stays false unless the field parses as a boolean such as "true" or "True";
                // the TryParse return value is not checked.
                bool.TryParse(ParseDataField(data.Data, "reset"), out var reset);

                // Category matching in these switches is exact and case-sensitive, unlike the
                // lookup in GetActions.
                return data.CategoryName switch
                {
                    "SQS Queue" => _sqsQueueActionService.EditThresholdsAsync(data.ResourceName, data.ApplicationName, thresholds, description, reset),
                    "SQS Dead-Letter Queue" => _sqsDeadLetterQueueActionService.EditThresholdsAsync(data.ResourceName, data.ApplicationName, thresholds, description, reset),
                    "SNS Topic" => _snsTopicActionService.EditThresholdsAsync(data.ResourceName, data.ApplicationName, thresholds, description, reset),
                    "EventBridge Rule" => _eventBridgeRuleActionService.EditThresholdsAsync(data.ResourceName, data.ApplicationName, thresholds, description, reset),
                    "Lambda Function" => _lambdaFunctionActionService.EditThresholdsAsync(data.ResourceName, data.ApplicationName, thresholds, description, reset),
                    _ => throw NotSupported(data, nameof(SaveThresholds))
                };
            });

        /// <summary>
        /// Only "SQS Queue" accepts direct sends; dead-letter queues and every other category get a
        /// 400.
        /// </summary>
        [Route("sendmessage")]
        [HttpPost]
        public Task<ActionResult<ApiCollectionDto>> SendMessage([FromBody] ActionPostRequestDto data)
            => ExecuteOperationAsync("SendMessage", data, () =>
            {
                // The input record is built before the category check, so every field is read even
                // when the category is then rejected.
                var request = new SqsSendMessageInput(
                    ParseDataField(data.Data, "body"),
                    ParseDataField(data.Data, "messageGroupId"),
                    ParseDataField(data.Data, "messageDeduplicationId"),
                    AgentHelper.ParseNullableInt(ParseDataField(data.Data, "delaySeconds")),
                    ParseDataField(data.Data, "attributes"));

                return data.CategoryName switch
                {
                    "SQS Queue" => _sqsQueueActionService.SendMessageAsync(data.ResourceName, data.ApplicationName, request),
                    _ => throw NotSupported(data, nameof(SendMessage))
                };
            });

        [Route("deletemessages")]
        [HttpPost]
        public Task<ActionResult<ApiCollectionDto>> DeleteMessages([FromBody] ActionPostRequestDto data)
            => ExecuteOperationAsync("DeleteMessages", data, () =>
            {
                // The message ids are parsed before the category check, for every category.
                var messageIds = SqsActionServiceBase.ParseMessageIds(ParseDataField(data.Data, "messageIds"));
                return data.CategoryName switch
                {
                    "SQS Queue" => _sqsQueueActionService.DeleteMessagesAsync(data.ResourceName, data.ApplicationName, messageIds),
                    _ => throw NotSupported(data, nameof(DeleteMessages))
                };
            });

        /// <summary>
        /// Unlike the other POST routes, this one awaits the operation and then clears the action
        /// cache again, so after an invocation the cache is cleared whatever the result, including
        /// a 400 or 500.
        /// </summary>
        [Route("invokefunction")]
        [HttpPost]
        public async Task<ActionResult<ApiCollectionDto>> InvokeFunction([FromBody] ActionPostRequestDto data)
        {
            // The payload field is read inside the switch arm, so only Lambda functions have it
            // parsed.
            var result = await ExecuteOperationAsync("InvokeFunction", data, () => data.CategoryName switch
            {
                "Lambda Function" => _lambdaFunctionActionService.InvokeAsync(data.ResourceName, data.ApplicationName, ParseDataField(data.Data, "payload")),
                _ => throw NotSupported(data, nameof(InvokeFunction))
            });

            await InvalidateAwsActionCacheAsync();
            return result;
        }

        /// <summary>
        /// Only "SNS Topic" accepts publishing; subject, group and deduplication ids are passed as
        /// read, empty when absent.
        /// </summary>
        [Route("publishmessage")]
        [HttpPost]
        public Task<ActionResult<ApiCollectionDto>> PublishMessage([FromBody] ActionPostRequestDto data)
            => ExecuteOperationAsync("PublishMessage", data, () =>
            {
                var request = new SnsPublishInput(
                    ParseDataField(data.Data, "body"),
                    ParseDataField(data.Data, "subject"),
                    ParseDataField(data.Data, "messageGroupId"),
                    ParseDataField(data.Data, "messageDeduplicationId"),
                    ParseDataField(data.Data, "attributes"));

                return data.CategoryName switch
                {
                    "SNS Topic" => _snsTopicActionService.PublishAsync(data.ResourceName, data.ApplicationName, request),
                    _ => throw NotSupported(data, nameof(PublishMessage))
                };
            });

        /// <summary>
        /// Purge is the one action listed in CustomActions with method "POST", so it has no GET
        /// variant here; both queue kinds support it.
        /// </summary>
        [Route("purgequeue")]
        [HttpPost]
        public Task<ActionResult<ApiCollectionDto>> PurgeQueue([FromBody] ActionPostRequestDto data)
            => ExecuteOperationAsync("PurgeQueue", data, () => data.CategoryName switch
            {
                "SQS Queue" => _sqsQueueActionService.PurgeAsync(data.ResourceName, data.ApplicationName),
                "SQS Dead-Letter Queue" => _sqsDeadLetterQueueActionService.PurgeAsync(data.ResourceName, data.ApplicationName),
                _ => throw NotSupported(data, nameof(PurgeQueue))
            });

        /// <summary>
        /// CustomActions lists this action with method "GET"; a GET on the route returns the
        /// resource through Details, and only the matching POST performs the redrive.
        /// </summary>
        [Route("startredrive")]
        [HttpGet]
        public Task<ActionResult<ApiCollectionDto>> StartRedrive(string resourceName, string categoryName, string applicationName)
            => Details(resourceName, categoryName, applicationName);

        /// <summary>
        /// Only dead-letter queues support redrive.
        /// </summary>
        [Route("startredrive")]
        [HttpPost]
        public Task<ActionResult<ApiCollectionDto>> StartRedrive([FromBody] ActionPostRequestDto data)
            => ExecuteOperationAsync("StartRedrive", data, () => data.CategoryName switch
            {
                "SQS Dead-Letter Queue" => _sqsDeadLetterQueueActionService.StartRedriveAsync(data.ResourceName, data.ApplicationName),
                _ => throw NotSupported(data, nameof(StartRedrive))
            });

        /// <summary>
        /// GET answers with the rule's details through Details; the state change happens only on
        /// the POST below.
        /// </summary>
        [Route("enablerule")]
        [HttpGet]
        public Task<ActionResult<ApiCollectionDto>> EnableRule(string resourceName, string categoryName, string applicationName)
            => Details(resourceName, categoryName, applicationName);

        /// <summary>
        /// Only "EventBridge Rule" can be enabled.
        /// </summary>
        [Route("enablerule")]
        [HttpPost]
        public Task<ActionResult<ApiCollectionDto>> EnableRule([FromBody] ActionPostRequestDto data)
            => ExecuteOperationAsync("EnableRule", data, () => data.CategoryName switch
            {
                "EventBridge Rule" => _eventBridgeRuleActionService.EnableAsync(data.ResourceName, data.ApplicationName),
                _ => throw NotSupported(data, nameof(EnableRule))
            });

        /// <summary>
        /// GET answers with the rule's details through Details; disabling happens only on the POST.
        /// </summary>
        [Route("disablerule")]
        [HttpGet]
        public Task<ActionResult<ApiCollectionDto>> DisableRule(string resourceName, string categoryName, string applicationName)
            => Details(resourceName, categoryName, applicationName);

        [Route("disablerule")]
        [HttpPost]
        public Task<ActionResult<ApiCollectionDto>> DisableRule([FromBody] ActionPostRequestDto data)
            => ExecuteOperationAsync("DisableRule", data, () => data.CategoryName switch
            {
                "EventBridge Rule" => _eventBridgeRuleActionService.DisableAsync(data.ResourceName, data.ApplicationName),
                _ => throw NotSupported(data, nameof(DisableRule))
            });

        /// <summary>
        /// GET answers with the alarm's details through Details; the POST turns the actions on.
        /// </summary>
        [Route("enablealarmactions")]
        [HttpGet]
        public Task<ActionResult<ApiCollectionDto>> EnableAlarmActions(string resourceName, string categoryName, string applicationName)
            => Details(resourceName, categoryName, applicationName);

        [Route("enablealarmactions")]
        [HttpPost]
        public Task<ActionResult<ApiCollectionDto>> EnableAlarmActions([FromBody] ActionPostRequestDto data)
            => ExecuteOperationAsync("EnableAlarmActions", data, () => data.CategoryName switch
            {
                "CloudWatch Alarm" => _cloudWatchAlarmActionService.EnableAlarmActionsAsync(data.ResourceName, data.ApplicationName),
                _ => throw NotSupported(data, nameof(EnableAlarmActions))
            });

        /// <summary>
        /// GET answers with the alarm's details through Details; the POST turns the actions off.
        /// </summary>
        [Route("disablealarmactions")]
        [HttpGet]
        public Task<ActionResult<ApiCollectionDto>> DisableAlarmActions(string resourceName, string categoryName, string applicationName)
            => Details(resourceName, categoryName, applicationName);

        [Route("disablealarmactions")]
        [HttpPost]
        public Task<ActionResult<ApiCollectionDto>> DisableAlarmActions([FromBody] ActionPostRequestDto data)
            => ExecuteOperationAsync("DisableAlarmActions", data, () => data.CategoryName switch
            {
                "CloudWatch Alarm" => _cloudWatchAlarmActionService.DisableAlarmActionsAsync(data.ResourceName, data.ApplicationName),
                _ => throw NotSupported(data, nameof(DisableAlarmActions))
            });

        /// <summary>
        /// Shared pipeline for the POST actions: it logs the request and runs the category switch.
        /// A failed AwsActionResult becomes a 400 collection using ErrorMessage, or Message when
        /// that is null; on success the cached views are cleared and the result is returned as the
        /// item.
        /// </summary>
        private async Task<ActionResult<ApiCollectionDto>> ExecuteOperationAsync(string operationName, ActionPostRequestDto data, Func<Task<AwsActionResult>> operation)
        {
            try
            {
                _logger.LogInformation("{Operation} action requested for category '{CategoryName}', resource '{ResourceName}'", operationName, data.CategoryName, data.ResourceName);

                // Exceptions thrown while choosing the service (NotSupported) or while running it
                // propagate into the catch blocks below.
                var result = await operation();
                if (!result.Success)
                {
                    return BadRequestWithError(result.Title, result.ErrorMessage ?? result.Message);
                }

                // Clearing follows only a successful change, so the next view read can't serve
                // data from before the change for the rest of the five-minute lifetime.
                await InvalidateAwsActionCacheAsync();
                return OkExecuteAction(result);
            }
            catch (ArgumentException exception)
            {
                // ArgumentException and its subclasses, such as ArgumentNullException, count as
                // bad input: reported as 400 with their message and not logged as errors.
                return BadRequestWithError("Input data is incorrect", exception.Message);
            }
            catch (Exception exception)
            {
                _logger.LogError(exception, "Error executing {Operation} action for category '{CategoryName}'", operationName, data.CategoryName);
                // Any other failure is logged and returns 500 with the raw exception message as
                // the body.
                return StatusCode(500, exception.Message);
            }
        }

        /// <summary>
        /// Builds the exception without throwing it, so the switch arms can use it in throw
        /// expressions; the message names the category and the operation.
        /// </summary>
        private static ArgumentException NotSupported(ActionPostRequestDto data, string operationName)
            => new($"Category '{data.CategoryName}' does not support the {operationName} action.");
        /// <summary>
        /// Thin wrapper over AgentHelper.ParseDataField with "" as the default for missing fields.
        /// </summary>
        private static string ParseDataField(string jsonData, string fieldName, string defaultValue = "") => AgentHelper.ParseDataField(jsonData, fieldName, defaultValue);

        /// <summary>
        /// Parses the action data JSON into a thresholds dictionary (metric logical name/key mapped to a duration string or <c>null</c> to reset to the default).
        /// </summary>
        /// <param name="thresholdsJson">JSON object (metric logical name to duration string or <c>null</c>).</param>
        /// <returns>The metric thresholds.</returns>
        /// <remarks>
        /// Public so the threshold <c>string?</c> value mapping is covered by unit tests.
        /// </remarks>
        public static IReadOnlyDictionary<string, string?> ParseThresholds(string thresholdsJson)
        {
            // Keys compare case-insensitively. With keys that differ only in case, the later value
            // wins and the first spelling is kept: {"Age":"5m","age":null} gives one entry "Age"
            // mapped to null.
            var thresholds = new Dictionary<string, string?>(StringComparer.OrdinalIgnoreCase);
            // Blank input returns the empty map without parsing.
            if (string.IsNullOrWhiteSpace(thresholdsJson))
            {
                return thresholds;
            }

            try
            {
                using var document = JsonDocument.Parse(thresholdsJson);
                // A root that is not a JSON object, such as an array or a string, also gives an
                // empty map.
                if (document.RootElement.ValueKind == JsonValueKind.Object)
                {
                    foreach (var property in document.RootElement.EnumerateObject())
                    {
                        // JSON null maps to null, meaning reset to the default; a string keeps its
                        // text ("5m"), and other values become their raw JSON, so the number 30
                        // becomes "30".
                        thresholds[property.Name] = property.Value.ValueKind == JsonValueKind.Null ? null : property.Value.ToString();
                    }
                }
            }
            catch (JsonException)
            {
                // An invalid payload results in an empty thresholds map.
            }

            return thresholds;
        }
    }
}
