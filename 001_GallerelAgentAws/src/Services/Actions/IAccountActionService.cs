/*
 * Contract for the account details action, addressed by resource name and the "account/region"
 * application name.
 */
namespace Gallerel.Agent.Aws.Services.Actions;

/// <summary>
/// Handles on demand tool invocations for AWS accounts.
/// </summary>
public interface IAccountActionService
{
    Task<object?> GetDetailsViewModelAsync(string resourceName, string applicationName, CancellationToken cancellationToken = default);
}
