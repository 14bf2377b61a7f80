/*
 * Static helpers shared across the agent, with no state beyond the regex timeout. Resources are
 * tied to an account and region by an application name of the form "account/region":
 * BuildApplicationName joins the two parts, SplitApplicationName splits them again, and
 * ParseApplicationName resolves the account part against the live monitoring settings. Exclude
 * filters and other patterns are matched as case-insensitive regular expressions. A pattern that
 * is invalid or too slow is logged and counts as no match, so it never excludes anything. Small
 * helpers also take the last segment of an ARN or URL, read a JSON field, and parse integers and
 * timestamps without depending on culture.
 */
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Gallerel.Agent.Aws.Settings;
using Gallerel.Agent.Aws.Settings.Base;
using System.Linq;
using System.Text.RegularExpressions;

namespace Gallerel.Agent.Aws.Common;

/// <summary>
/// Shared helper functions for the AWS agent: resource name handling, account lookup, exclude filters and regular expressions.
/// </summary>
public static class AgentHelper
{
    /// <summary>
    /// Used by both IsMatch and IsValidRegex, so a pathological pattern gives up after one second
    /// instead of holding up the caller.
    /// </summary>
    private static readonly TimeSpan RegexTimeout = TimeSpan.FromSeconds(1);

    /// <summary>
    /// The region name used for resources that are not regional.
    /// </summary>
    public const string GlobalRegion = "global";

    /// <summary>
    /// Builds the application name of a resource: the account display name and the region joined with "/".
    /// </summary>
    public static string BuildApplicationName(string accountDisplayName, string region) => accountDisplayName + "/" + region;

    /// <summary>
    /// Splits an application name into the account and the region.
    /// </summary>
    public static (AccountSettings Account, string Region) ParseApplicationName(string applicationName, IOptionsMonitor<AgentSettingsModel> agentSettings)
    {
        // For example, "prod/eu-west-1" splits into ("prod", "eu-west-1").
        var (accountDisplayName, region) = SplitApplicationName(applicationName);

        // GetAccount returns null for a blank or unknown display name, so callers must handle a
        // null Account.
        return (GetAccount(accountDisplayName, agentSettings), region);
    }

    /// <summary>
    /// Splits an application name into the account display name and the region.
    /// </summary>
    public static (string AccountDisplayName, string Region) SplitApplicationName(string applicationName)
    {
        // A null input is treated as empty, and entries are trimmed with empty ones dropped, so "
        // prod / eu-west-1 " and "prod//eu-west-1" both give ["prod", "eu-west-1"].
        var parts = (applicationName ?? string.Empty).Split('/', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);

        // Parts after the second are ignored, so "a/b/c" gives ("a", "b"); an input with no usable
        // parts gives two empty strings.
        return parts.Length switch
        {
            0 => (string.Empty, string.Empty),
            1 => (parts[0], string.Empty),
            _ => (parts[0], parts[1])
        };
    }

    /// <summary>
    /// Finds a monitored account by its display name. The match is not case sensitive.
    /// </summary>
    public static AccountSettings GetAccount(string accountDisplayName, IOptionsMonitor<AgentSettingsModel> agentSettings) => string.IsNullOrWhiteSpace(accountDisplayName)
            ? null
            : agentSettings.CurrentValue.Monitoring.Accounts.FirstOrDefault(a => string.Equals(a.DisplayName, accountDisplayName, StringComparison.OrdinalIgnoreCase));

    /// <summary>
    /// Determines whether a resource name is matched by any of the enabled exclude filters. The filters are regular expressions.
    /// </summary>
    public static bool IsExcluded(string resourceName, IEnumerable<ExcludeFilter> excludeFilters, Microsoft.Extensions.Logging.ILogger logger)
    {
        // A missing filter list means nothing is excluded.
        if (excludeFilters == null)
        {
            return false;
        }

        // Disabled filters and blank patterns are skipped, and the loop stops at the first filter
        // that matches.
        foreach (var filter in excludeFilters.Where(f => f.Enabled && !string.IsNullOrWhiteSpace(f.Filter)))
        {
            if (IsMatch(resourceName, filter.Filter, logger))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Determines whether an input is matched by a regular expression. The match is not case sensitive, and times out after one second.
    /// </summary>
    public static bool IsMatch(string input, string pattern, Microsoft.Extensions.Logging.ILogger logger)
    {
        if (string.IsNullOrWhiteSpace(pattern))
        {
            return false;
        }

        try
        {
            return Regex.IsMatch(input, pattern, RegexOptions.IgnoreCase, RegexTimeout);
        }
        catch (Exception ex) when (ex is ArgumentException or RegexMatchTimeoutException)
        {
            // The pattern is logged each time it fails, and failure returns false, so a broken
            // filter never excludes a resource.
            logger.LogWarning(ex, "Invalid or too slow RegEx pattern '{Pattern}'", pattern);
            return false;
        }
    }

    /// <summary>
    /// Determines whether a pattern is a valid regular expression. An empty pattern is valid.
    /// </summary>
    public static bool IsValidRegex(string pattern)
    {
        // Null and empty count as valid, while IsMatch treats a blank pattern as matching nothing.
        if (string.IsNullOrEmpty(pattern))
        {
            return true;
        }

        try
        {
            // Only the pattern's syntax is checked here; no match runs, so the timeout cannot fire
            // and only ArgumentException is caught.
            _ = new Regex(pattern, RegexOptions.IgnoreCase, RegexTimeout);
            return true;
        }
        catch (ArgumentException)
        {
            return false;
        }
    }

    /// <summary>
    /// Gets the last segment of an ARN, for example the name of a resource from its ARN.
    /// </summary>
    public static string LastSegment(string arnOrUrl, char separator)
    {
        if (string.IsNullOrEmpty(arnOrUrl))
        {
            return string.Empty;
        }

        // With ':', "arn:aws:sqs:eu-west-1:123456789012:orders" gives "orders". Input without the
        // separator comes back whole, and a trailing separator gives an empty string.
        var index = arnOrUrl.LastIndexOf(separator);

        return index < 0 ? arnOrUrl : arnOrUrl[(index + 1)..];
    }

    /// <summary>
    /// Reads a property from a JSON document, the monitoring data of a resource.
    /// </summary>
    public static string ParseDataField(string jsonData, string fieldName, string defaultValue = "")
    {
        if (string.IsNullOrWhiteSpace(jsonData))
        {
            return defaultValue;
        }

        try
        {
            // The using declaration disposes the parsed document when the method returns.
            using var document = System.Text.Json.JsonDocument.Parse(jsonData);

            // A root that is not an object, such as an array, yields the default value. The
            // property lookup is case sensitive.
            if (document.RootElement.ValueKind == System.Text.Json.JsonValueKind.Object && document.RootElement.TryGetProperty(fieldName, out var value))
            {
                // A string value comes back without quotes, a number as its raw text, and an
                // object or array as its JSON text.
                return value.ToString();
            }
        }
        catch (System.Text.Json.JsonException)
        {
            // Invalid JSON is not worth an exception. The caller's default value is returned instead.
        }

        // Reached when the property is missing, the root is not an object, or the JSON failed to
        // parse.
        return defaultValue;
    }

    /// <summary>
    /// Parses a number, and treats every other value as null.
    /// </summary>
    public static int? ParseNullableInt(string value) => int.TryParse(value, System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out var result) ? result : null;

    /// <summary>
    /// Formats a timestamp in UTC as yyyy-MM-dd HH:mm:ss. An empty string when there is no timestamp.
    /// </summary>
    public static string FormatUtc(DateTime? value) => value.HasValue
        ? value.Value.ToUniversalTime().ToString("yyyy-MM-dd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture)
        : string.Empty;

    /// <summary>
    /// Formats a retention period given in seconds (an SQS attribute), e.g. "345600" as "4 days" and
    /// "5400" as "1 hour 30 minutes". "-" when there is no valid value.
    /// </summary>
    public static string FormatRetentionPeriod(string? seconds)
    {
        if (!long.TryParse(seconds, System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out var total) || total < 0)
            return "-";

        var span = TimeSpan.FromSeconds(total);
        var parts = new List<string>();
        void Add(int count, string unit)
        {
            if (count > 0)
                parts.Add($"{count} {unit}{(count == 1 ? "" : "s")}");
        }

        Add(span.Days, "day");
        Add(span.Hours, "hour");
        Add(span.Minutes, "minute");
        Add(span.Seconds, "second");
        return parts.Count == 0 ? "0 seconds" : string.Join(' ', parts);
    }
}
