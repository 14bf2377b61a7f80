/*
 * Clears cached AWS action results by category: each category family key becomes a normalized tag,
 * and every HybridCache entry carrying any of those tags is removed. AwsActionCacheTags builds the
 * tag strings. The invalidator drops blank keys, maps the rest through ForCategoryFamily, removes
 * duplicates, then makes one RemoveByTagAsync call and logs the tags. The synchronous entry point
 * blocks on the async path and turns any failure into a warning log instead of an exception.
 */
using Microsoft.Extensions.Caching.Hybrid;
using Microsoft.Extensions.Logging;

namespace Gallerel.Agent.Aws.Services;

/// <summary>
/// Stable cache-tag vocabulary for per-account AWS action read-models.
/// </summary>
public static class AwsActionCacheTags
{
	/// <summary>
	/// Tag carried by every cached AWS action payload entry.
	/// </summary>
	public const string AllActions = "actions";

	/// <summary>
	/// AWS account level for account-scoped resources such as the CloudWatch alarm roster.
	/// </summary>
	public const string Account = "account";

	/// <summary>
	/// Tag for AWS Simple Queue Service action payloads.
	/// </summary>
	public const string Sqs = "sqs";

	/// <summary>
	/// Tag for AWS Simple Notification Service action payloads.
	/// </summary>
	public const string Sns = "sns";

	/// <summary>
	/// Tag for AWS EventBridge action payloads.
	/// </summary>
	public const string EventBridge = "eventbridge";

	/// <summary>
	/// Tag for AWS Lambda action payloads.
	/// </summary>
	public const string Lambda = "lambda";

	/// <summary>
	/// Tag for AWS CloudWatch alarm history action payloads.
	/// </summary>
	public const string CloudWatchAlarm = "cloudwatchalarm";

	/// <summary>
	/// Creates the cache tag for a normalized category family key.
	/// </summary>
	/// <param name="categoryFamily">Category family key.</param>
	/// <returns>Normalized cache tag.</returns>
	public static string ForCategoryFamily(string categoryFamily)
	{
		// Trimmed and lower-cased, so " SQS " and "sqs" both give "category-sqs"; a blank key
		// gives "category--", which the invalidator never sends because it filters blanks first.
		return string.IsNullOrWhiteSpace(categoryFamily)
			? "category--"
			: $"category-{categoryFamily.Trim().ToLowerInvariant()}";
	}
}

/// <summary>
/// Default HybridCache-backed AWS action cache invalidator.
/// </summary>
public sealed class AwsActionCacheInvalidator : IAwsActionCacheInvalidator
{
	private readonly HybridCache _hybridCache;
	private readonly ILogger<AwsActionCacheInvalidator> _logger;

	/// <summary>
	/// Initializes a new instance of the <see cref="AwsActionCacheInvalidator"/> class.
	/// </summary>
	/// <param name="hybridCache">HybridCache instance that owns the tagged action payload entries.</param>
	/// <param name="logger">Logger.</param>
	public AwsActionCacheInvalidator(HybridCache hybridCache, ILogger<AwsActionCacheInvalidator> logger)
	{
		_hybridCache = hybridCache;
		_logger = logger;
	}

	/// <inheritdoc />
	public async ValueTask InvalidateCategoryFamiliesAsync(CancellationToken cancellationToken, params string[] categoryFamilies)
	{
		if (categoryFamilies == null || categoryFamilies.Length == 0)
		{
			return;
		}

		// Duplicates are removed after normalization, so ["SQS", " sqs ", "", "Lambda"] becomes
		// ["category-sqs", "category-lambda"].
		var tags = categoryFamilies
			.Where(family => !string.IsNullOrWhiteSpace(family))
			.Select(AwsActionCacheTags.ForCategoryFamily)
			.Distinct()
			.ToArray();

		// Every key was blank, so no cache call and no log entry is made.
		if (tags.Length == 0)
		{
			return;
		}

		// ConfigureAwait(false) keeps the continuation off any captured context, which matters
		// because InvalidateCategoryFamilies blocks the calling thread on this call.
		await _hybridCache.RemoveByTagAsync(tags, cancellationToken).ConfigureAwait(false);
		_logger.LogInformation("Cleared cached AWS action read-models for categories: {Categories}", string.Join(", ", tags));
	}

	/// <inheritdoc />
	public void InvalidateCategoryFamilies(params string[] categoryFamilies)
	{
		try
		{
			// AsTask lets the ValueTask be waited on synchronously; the call blocks until removal
			// completes and cannot be cancelled.
			this.InvalidateCategoryFamiliesAsync(CancellationToken.None, categoryFamilies).AsTask().GetAwaiter().GetResult();
		}
		catch (Exception exception)
		{
			// Logs the raw keys rather than the normalized tags, with null shown as empty, and
			// swallows the exception so callers never see a failure.
			_logger.LogWarning(exception, "Failed to clear cached AWS action read-models for categories: {Categories}", string.Join(", ", categoryFamilies ?? Array.Empty<string>()));
		}
	}
}
