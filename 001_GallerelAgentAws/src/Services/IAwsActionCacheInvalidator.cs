namespace Gallerel.Agent.Aws.Services;

/// <summary>
/// Forgets cached action responses whose keys start with a requested category family.
/// </summary>
public interface IAwsActionCacheInvalidator
{
    /// <summary>
    /// Removes all cached forms in the requested category families. Callers pass complete category families, such as
    /// <c>awsaccount:</c> when the account collection cadence changes.
    /// </summary>
    ValueTask InvalidateCategoryFamiliesAsync(CancellationToken cancellationToken, params string[] categoryFamilies);

    /// <summary>
    /// Removes all cached forms in the requested category families from an already-started request.
    /// </summary>
    void InvalidateCategoryFamilies(params string[] categoryFamilies);
}
