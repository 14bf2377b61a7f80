using Microsoft.Extensions.AI;

namespace Gallerel.Agent.Aws.Extensions;

/// <summary>
/// Factory that creates Chat Clients for different AI providers.
/// </summary>
public interface IChatClientFactory
{
    /// <summary>
    /// Gets an IChatClient configured for the selected AI provider.
    /// </summary>
    /// <returns>Configured IChatClient instance</returns>
    IChatClient GetChatClient();
}
