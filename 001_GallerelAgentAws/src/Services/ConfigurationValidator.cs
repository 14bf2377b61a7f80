/*
 * Checks a JSON settings text and collects every problem as a ConfigurationValidationError with a
 * code and a message, instead of stopping at the first one. Validate finds the account array,
 * checks display names across accounts, then hands each account to ValidateAccount.
 * ValidateAccount checks identity, regions and credentials, and sends each service section through
 * the shared checks for periods, filters, specific entries, threshold order, sign and percent
 * ranges. All checks append to the one error list passed down, so errors appear in the order of
 * the accounts and of the checks. Values are read through Str, Arr, GetBool and GetInt, which turn
 * missing or wrongly typed values into null, an empty list or a fallback, so most checks skip
 * absent settings instead of failing.
 */
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

using Gallerel.Agent.Aws.Common;
using Gallerel.Agent.Aws.Settings;
using CloudWatchAlarms = Gallerel.Agent.Aws.Settings.CloudWatchAlarms;

namespace Gallerel.Agent.Aws.Services;

/// <summary>
/// Validates an Agent configuration before it is accepted,
/// so that a configuration that would not work is declined.
/// </summary>
public static partial class ConfigurationValidator
{
	/// <summary>
	/// The longest evaluation period allowed, in minutes (one day).
	/// </summary>
	public const int MaxEvaluationPeriodMinutes = 1440;

	/// <summary>
	/// The standard Amazon Web Services region code, for example eu-north-1.
	/// </summary>
	[GeneratedRegex(@"^[a-z]{2}(-[a-z]+)+-\d+$")]
	private static partial Regex RegionCodeRegex();

	/// <summary>
	/// An Amazon Web Services account is a twelve digit id.
	/// </summary>
	[GeneratedRegex(@"^\d{12}$")]
	private static partial Regex AccountIdRegex();

	/// <summary>
	/// Validates the settings for the AWS Agent.
	/// </summary>
	/// <param name="settings">The settings written as json.</param>
	/// <returns>All errors found in the configuration.</returns>
	public static List<ConfigurationValidationError> Validate(string settings)
	{
		var errors = new List<ConfigurationValidationError>();

		// JsonNode.Parse throws on text that is not valid JSON, so malformed input comes out as an
		// exception rather than as an error entry; the JSON literal null parses to a null root.
		var root = JsonNode.Parse(settings);
		// A missing level, or an Accounts value that is not an array, leaves accounts null.
		var accounts = root?["Settings"]?["Monitoring"]?["Accounts"] as JsonArray;

		// With no account array there is nothing to check, and the empty list means the settings
		// are accepted.
		if (accounts == null)
			return errors;

		// One error is added however many names clash: "Prod" and " prod " compare equal after
		// trimming and ignoring case, while blank names are left to ACC-NAME-001.
		if (HasDuplicates(accounts.Select(a => Str(a, "DisplayName"))))
			errors.Add(new ConfigurationValidationError(
				"ACC-DUPLICATE-001",
				"Duplicates are not allowed. Make sure to use a unique display name for each AWS account"));

		foreach (var account in accounts)
			ValidateAccount(account, errors);

		return errors;
	}

	/// <summary>
	/// True when the text is a valid AWS region code.
	/// </summary>
	/// <param name="region">The region to check.</param>
	/// <returns><c>True</c> when the region is valid; otherwise <c>false</c>.</returns>
	public static bool IsValidRegionCode(string? region)
	{
		// Trims before matching, but the pattern only accepts lower case: " eu-north-1 " and
		// us-gov-west-1 are valid, while "EU-NORTH-1" and "eu-north" are not.
		return !string.IsNullOrWhiteSpace(region) && RegionCodeRegex().IsMatch(region.Trim());
	}

	private static void ValidateAccount(JsonNode account, List<ConfigurationValidationError> errors)
	{
		// The label is used only in messages; a blank name still gets ACC-NAME-001 below.
		var displayName = Str(account, "DisplayName") ?? string.Empty;
		var accountLabel = string.IsNullOrWhiteSpace(displayName) ? "(no display name)" : displayName;

		if (string.IsNullOrWhiteSpace(displayName))
			errors.Add(new ConfigurationValidationError(
				"ACC-NAME-001",
				"Display name is required for every AWS account"));
		else if (displayName.Contains('/'))
			errors.Add(new ConfigurationValidationError(
				"ACC-NAME-002",
				$"Using '/' is not allowed for the account display name '{displayName}' since it is a reserved character for the Application name."));

		var accountId = Str(account, "AccountId");

		// A blank id is allowed; anything else must be exactly twelve digits after trimming, so an
		// eleven digit id fails.
		if (!string.IsNullOrWhiteSpace(accountId) && !AccountIdRegex().IsMatch(accountId.Trim()))
			errors.Add(new ConfigurationValidationError(
				"ACC-ID-001",
				$"The account id must be 12 digits or empty (Account: {accountLabel})"));

		var regions = Arr(account, "Regions");
		// Names are trimmed here, and missing names stay null so they are reported as invalid
		// below.
		var regionNames = regions.Select(r => Str(r, "Name")?.Trim()).ToList();

		// An empty or missing Regions list skips this check, which the message describes as
		// monitoring every enabled region.
		if (regions.Count > 0)
		{
			// Enabled defaults to true when missing or unreadable, so a region with only "Name":
			// "eu-north-1" counts as usable.
			var anyUsable = regions.Any(r =>
				GetBool(r, "Enabled", true) && IsValidRegionCode(Str(r, "Name")));

			// Every listed region turned off or invalid would monitor nothing.
			if (!anyUsable)
				errors.Add(new ConfigurationValidationError(
					"ACC-REGION-001",
					$"Every listed region is disabled or invalid. Enable a region with a valid region code, such as eu-north-1, or remove all regions to monitor every region that is enabled in AWS (Account: {accountLabel})"));
		}

		// Each invalid name gives its own error; a region without a name shows as '' in the
		// message.
		foreach (var name in regionNames.Where(name => !IsValidRegionCode(name)))
			errors.Add(new ConfigurationValidationError(
				"ACC-REGION-002",
				$"'{name}' is not a valid region code. Use a code such as eu-north-1 (Account: {accountLabel})"));

		// Compared after trimming and ignoring case, so eu-north-1 and EU-NORTH-1 count as a
		// duplicate even though the second also fails the region code check.
		if (HasDuplicates(regionNames))
			errors.Add(new ConfigurationValidationError(
				"ACC-REGION-003",
				$"Duplicates are not allowed. Each region can be listed once (Account: {accountLabel})"));

		// Only this direction is checked: a secret access key without an access key id raises
		// nothing.
		if (!string.IsNullOrWhiteSpace(Str(account, "AccessKeyId")) && string.IsNullOrWhiteSpace(Str(account, "SecretAccessKey")))
			errors.Add(new ConfigurationValidationError(
				"ACC-CRED-001",
				$"Secret access key must be set when an access key id is set (Account: {accountLabel})"));

		// Each service section is checked only when present; a missing section adds no errors.
		var sqs = account?["Sqs"];

		if (sqs != null)
		{
			ValidateService(sqs, "SQS", "SpecificQueues", accountLabel, errors);
			// Account-wide warning and error pairs: neither may be negative, and the warning must
			// not exceed the error when both are above zero.
			ValidateOrder(sqs, "MessageCountWarning", "MessageCountError", "SQS message count", accountLabel, errors);
			ValidateOrder(sqs, "OldestMessageAgeWarningSeconds", "OldestMessageAgeErrorSeconds", "SQS oldest message age", accountLabel, errors);
			ValidateOrder(sqs, "DeadLetterMessageCountWarning", "DeadLetterMessageCountError", "SQS dead-letter queue message count", accountLabel, errors);

			if (!AgentHelper.IsValidRegex(Str(sqs, "DeadLetterQueueNamePattern")))
				errors.Add(new ConfigurationValidationError(
					"SQS-REGEX-001",
					$"The dead-letter queue name pattern is not a valid RegEx (Account: {accountLabel})"));

			// ValidateService has already checked every number in these entries for sign, so a
			// negative queue threshold is reported by both checks.
			foreach (var queue in Arr(sqs, "SpecificQueues"))
			{
				var queueLabel = $"SQS queue '{Str(queue, "Name")}'";
				ValidateOrder(queue, "MessageCountWarning", "MessageCountError", $"{queueLabel} message count", accountLabel, errors);
				ValidateOrder(queue, "OldestMessageAgeWarningSeconds", "OldestMessageAgeErrorSeconds", $"{queueLabel} oldest message age", accountLabel, errors);
			}
		}

		var sns = account?["Sns"];

		if (sns != null)
		{
			ValidateService(sns, "SNS", "SpecificTopics", accountLabel, errors);
			ValidateOrder(sns, "FailedNotificationsWarning", "FailedNotificationsError", "SNS failed notifications", accountLabel, errors);

			foreach (var topic in Arr(sns, "SpecificTopics"))
				ValidateOrder(topic, "FailedNotificationsWarning", "FailedNotificationsError", $"SNS topic '{Str(topic, "Name")}' failed notifications", accountLabel, errors);
		}

		var eventBridge = account?["EventBridge"];

		if (eventBridge != null)
		{
			ValidateService(eventBridge, "EventBridge", "SpecificRules", accountLabel, errors);
			// EventBridge has no warning and error pairs here, only single thresholds that must
			// not be negative.
			ValidateNotNegative(eventBridge, new[] { "FailedInvocationsError", "ThrottledRulesWarning", "InvocationsSentToDlqWarning" }, "EventBridge", accountLabel, errors);
		}

		var lambda = account?["Lambda"];

		if (lambda != null)
		{
			ValidateService(lambda, "Lambda", "SpecificFunctions", accountLabel, errors);
			ValidateOrder(lambda, "ErrorsWarning", "ErrorsError", "Lambda errors", accountLabel, errors);
			ValidateNotNegative(lambda, new[] { "ThrottlesWarning", "DeadLetterErrorsWarning" }, "Lambda", accountLabel, errors);
			// A missing or non-integer percent is not reported; 0 and 100 are both allowed.
			ValidatePercent(lambda, "DurationWarningPercentOfTimeout", "Lambda", accountLabel, errors);

			foreach (var function in Arr(lambda, "SpecificFunctions"))
			{
				var functionLabel = $"Lambda function '{Str(function, "Name")}'";
				ValidateOrder(function, "ErrorsWarning", "ErrorsError", $"{functionLabel} errors", accountLabel, errors);
				ValidatePercent(function, "DurationWarningPercentOfTimeout", functionLabel, accountLabel, errors);
			}
		}

		var cloudWatchAlarms = account?["CloudWatchAlarms"];

		if (cloudWatchAlarms != null)
		{
			ValidateService(cloudWatchAlarms, "CloudWatch Alarms", "SpecificAlarms", accountLabel, errors);
			// The account-wide status must be set, while each specific alarm may leave it empty.
			ValidateInsufficientDataStatus(Str(cloudWatchAlarms, "InsufficientDataStatus"), allowEmpty: false, "CloudWatch Alarms", accountLabel, errors);

			foreach (var alarm in Arr(cloudWatchAlarms, "SpecificAlarms"))
				ValidateInsufficientDataStatus(Str(alarm, "InsufficientDataStatus"), allowEmpty: true, $"CloudWatch alarm '{Str(alarm, "Name")}'", accountLabel, errors);
		}
	}

	/// <summary>
	/// Shared by every service section; specificListName names the array of per-resource entries,
	/// such as SpecificQueues, checked for name, region, sign and duplicates.
	/// </summary>
	private static void ValidateService(JsonNode service, string serviceName, string specificListName, string accountLabel, List<ConfigurationValidationError> errors)
	{
		var evaluationPeriod = GetInt(service, "EvaluationPeriodMinutes");

		// A missing or non-integer period reads as null, which matches neither bound, so only a
		// present value is checked: 0 and 1441 fail, 1 and 1440 pass.
		if (evaluationPeriod is < 1 or > MaxEvaluationPeriodMinutes)
			errors.Add(new ConfigurationValidationError(
				"SVC-PERIOD-001",
				$"The {serviceName} evaluation period must be between 1 and {MaxEvaluationPeriodMinutes} minutes (Account: {accountLabel})"));

		foreach (var exclude in Arr(service, "ExcludeFilters"))
		{
			var filter = Str(exclude, "Filter");

			// A blank filter gets its own error, so the regex check never sees it.
			if (string.IsNullOrWhiteSpace(filter))
				errors.Add(new ConfigurationValidationError(
					"SVC-FILTER-001",
					$"A {serviceName} exclude filter has no filter expression (Account: {accountLabel})"));
			else if (!AgentHelper.IsValidRegex(filter))
				errors.Add(new ConfigurationValidationError(
					"SVC-FILTER-002",
					$"The {serviceName} exclude filter '{filter}' is not a valid RegEx (Account: {accountLabel})"));
		}

		var specificList = Arr(service, specificListName);

		foreach (var specific in specificList)
		{
			if (string.IsNullOrWhiteSpace(Str(specific, "Name")))
				errors.Add(new ConfigurationValidationError(
					"SVC-SPECIFIC-001",
					$"A specific {serviceName} entry has no name (Account: {accountLabel})"));

			// A missing region is not a valid region code, so every specific entry needs one.
			if (!IsValidRegionCode(Str(specific, "Region")))
				errors.Add(new ConfigurationValidationError(
					"SVC-SPECIFIC-002",
					$"The specific {serviceName} entry '{Str(specific, "Name")}' needs a valid region code (Account: {accountLabel})"));

			// Every property of the entry is read as a number whatever its name, so any negative
			// integer or integer string such as "-5" fails, while text and decimals read as null
			// and pass. A null entry iterates over an empty object.
			foreach (var setting in specific?.AsObject() ?? new JsonObject())
			{
				if (setting.Value == null)
					continue;

				var number = GetInt(specific, setting.Key);

				if (number is < 0)
					errors.Add(new ConfigurationValidationError(
						"SVC-THRESHOLD-001",
						$"{setting.Key} of the specific {serviceName} entry '{Str(specific, "Name")}' must not be negative (Account: {accountLabel})"));
			}
		}

		// The key joins the trimmed, lower-cased name and region, so "Orders" in eu-north-1 and
		// "orders " in EU-NORTH-1 both give orders|eu-north-1. A missing name or region leaves a
		// key such as "|" or "|eu-north-1", which is not blank and so still counts toward
		// duplicates.
		var keys = specificList.Select(s => Str(s, "Name")?.Trim().ToLowerInvariant() + "|" + Str(s, "Region")?.Trim().ToLowerInvariant());

		if (HasDuplicates(keys))
			errors.Add(new ConfigurationValidationError(
				"SVC-SPECIFIC-003",
				$"Duplicates are not allowed. Each {serviceName} resource can have one specific entry per region (Account: {accountLabel})"));
	}

	private static void ValidateOrder(JsonNode node, string warningKey, string errorKey, string what, string accountLabel, List<ConfigurationValidationError> errors)
	{
		// Both values are optional; a null is never below zero and never compared.
		var warning = GetInt(node, warningKey);
		var error = GetInt(node, errorKey);

		// A negative value is reported once for the pair and ends the check, so no order error is
		// added for the same pair.
		if (warning < 0 || error < 0)
		{
			errors.Add(new ConfigurationValidationError(
				"SVC-THRESHOLD-001",
				$"The {what} thresholds must not be negative (Account: {accountLabel})"));
			return;
		}

		// A zero on either side skips the comparison: warning 100 with error 50 fails, warning 100
		// with error 0 passes.
		if (warning > 0 && error > 0 && warning > error)
			errors.Add(new ConfigurationValidationError(
				"SVC-THRESHOLD-002",
				$"The {what} Warning threshold ({warning}) must not be higher than the Error threshold ({error}) (Account: {accountLabel})"));
	}

	private static void ValidateNotNegative(JsonNode node, string[] keys, string serviceName, string accountLabel, List<ConfigurationValidationError> errors)
	{
		// One error per negative key; missing or non-integer keys pass.
		foreach (var key in keys.Where(key => GetInt(node, key) < 0))
			errors.Add(new ConfigurationValidationError(
				"SVC-THRESHOLD-001",
				$"The {serviceName} threshold {key} must not be negative (Account: {accountLabel})"));
	}

	private static void ValidatePercent(JsonNode node, string key, string what, string accountLabel, List<ConfigurationValidationError> errors)
	{
		var value = GetInt(node, key);

		// A null value matches neither bound, so a missing setting passes.
		if (value is < 0 or > 100)
			errors.Add(new ConfigurationValidationError(
				"SVC-THRESHOLD-003",
				$"{key} of {what} must be between 0 and 100 (Account: {accountLabel})"));
	}

	private static void ValidateInsufficientDataStatus(string? value, bool allowEmpty, string what, string accountLabel, List<ConfigurationValidationError> errors)
	{
		if (string.IsNullOrWhiteSpace(value))
		{
			if (!allowEmpty)
				errors.Add(new ConfigurationValidationError(
					"CWA-STATUS-001",
					$"The status for INSUFFICIENT_DATA must be set for {what} (Account: {accountLabel})"));

			return;
		}

		// The value is compared as given, without trimming, but ignoring case; the message lists
		// every allowed status.
		if (!CloudWatchAlarms.InsufficientDataStatuses.All.Contains(value, StringComparer.OrdinalIgnoreCase))
			errors.Add(new ConfigurationValidationError(
				"CWA-STATUS-002",
				$"The status for INSUFFICIENT_DATA of {what} must be one of {string.Join(", ", CloudWatchAlarms.InsufficientDataStatuses.All)} (Account: {accountLabel})"));
	}

	private static bool HasDuplicates(IEnumerable<string?> keys)
	{
		// Blank keys are skipped and the rest trimmed and grouped ignoring case; true when any
		// group has two or more members.
		return keys
			.Where(k => !string.IsNullOrWhiteSpace(k))
			.Select(k => k!.Trim())
			.GroupBy(k => k, StringComparer.OrdinalIgnoreCase)
			.Any(g => g.Count() > 1);
	}

	private static List<JsonNode> Arr(JsonNode? node, string key)
	{
		// A missing key or a value that is not an array gives an empty list, so callers loop
		// without null checks; items in the list may still be null.
		return node?[key] as JsonArray is { } array ? array.ToList() : [];
	}

	private static string? Str(JsonNode? node, string key)
	{
		var value = node?[key];

		if (value == null)
			return null;

		try
		{
			// A JSON string returns its text; for numbers, booleans, objects or arrays GetValue
			// throws and the JSON text is returned instead, so 123 reads as "123".
			return value.GetValue<string>();
		}
		catch
		{
			return value.ToString();
		}
	}

	private static bool GetBool(JsonNode? node, string key, bool fallback)
	{
		var value = node?[key];

		if (value == null)
			return fallback;

		try
		{
			// A JSON true or false is returned directly.
			return value.GetValue<bool>();
		}
		catch
		{
		}

		try
		{
			// Otherwise a string is parsed with bool.TryParse, so "True" and "false" work, while
			// "yes" or a number gives the fallback.
			return bool.TryParse(value.GetValue<string>(), out var parsed) ? parsed : fallback;
		}
		catch
		{
		}

		return fallback;
	}

	private static int? GetInt(JsonNode? node, string key)
	{
		var value = node?[key];

		if (value == null)
			return null;

		try
		{
			// A JSON number that fits an int is returned; decimals, values beyond the int range
			// and other kinds throw and fall through.
			return value.GetValue<int>();
		}
		catch
		{
		}

		try
		{
			// Then an integer written as a string, such as "42", is parsed; anything else,
			// including "1.5", gives null, which the range checks treat as absent.
			return int.TryParse(value.GetValue<string>(), out var parsed) ? parsed : null;
		}
		catch
		{
		}

		return null;
	}
}
