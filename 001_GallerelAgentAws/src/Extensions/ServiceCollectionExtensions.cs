/*
 * Registers the AI diagnostics services with dependency injection. Each provider name gets its own
 * keyed singleton holding a Func that builds a new chat client from the current settings.
 * ChatClientFactory picks the Func whose key matches the configured provider. Each Func reads
 * IOptionsMonitor.CurrentValue only when invoked, so clients created after a settings change use
 * the new values. The builder helpers check the required settings at call time rather than at
 * registration, so bad configuration shows up only when a client is first requested.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.AI;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using AzureOpenAIClient = Azure.AI.OpenAI.AzureOpenAIClient;
using AzureKeyCredential = Azure.AzureKeyCredential;

using Gallerel.Agent.Aws.DataPipelines.AiDiagnostics.Monitoring;
using Gallerel.Agent.Aws.BackgroundServices;
using Gallerel.Agent.Aws.DataPipelines;
using Gallerel.Libraries.Agent.Extensions;
using Gallerel.Libraries.Agent.Settings;
using Gallerel.Agent.Aws.DataPipelines.AiDiagnostics.Monitoring.Models;

using OpenAI;

using OllamaSharp;

namespace Gallerel.Agent.Aws.Extensions;

/// <summary>
/// Extension methods for registering AI Diagnostics services.
/// </summary>
public static class ServiceCollectionExtensions
{
    /// <summary>
    /// Registers AI Diagnostics services including chat client factories.
    /// </summary>
    /// <param name="services">The service collection.</param>
    /// <returns>The service collection for chaining.</returns>
    public static IServiceCollection AddAIDiagnostics(this IServiceCollection services)
    {
        // Register keyed chat client factories
        services.AddKeyedSingleton("openai", (serviceProvider, key) =>
        {
            // Resolved once, on the first request for this keyed singleton. The monitor itself is
            // captured, so every later call of the Func sees the latest settings.
            var settingsMonitor = serviceProvider.GetRequiredService<IOptionsMonitor<AiDiagnosticsSettingsModel>>();
            var logger = serviceProvider.GetRequiredService<ILogger<OpenAIChatClientFactory>>();
            return new Func<IChatClient>(() => CreateOpenAIChatClient(settingsMonitor.CurrentValue, logger));
        });

        // ChatClientFactory also falls back to this key when no provider is configured.
        services.AddKeyedSingleton("azure", (serviceProvider, key) =>
        {
            var settingsMonitor = serviceProvider.GetRequiredService<IOptionsMonitor<AiDiagnosticsSettingsModel>>();
            var logger = serviceProvider.GetRequiredService<ILogger<AzureOpenAIChatClientFactory>>();
            return new Func<IChatClient>(() => CreateAzureOpenAIChatClient(settingsMonitor.CurrentValue, logger));
        });

        // Also register "azureopenai" as an alias
        services.AddKeyedSingleton("azureopenai", (serviceProvider, key) =>
        {
            // Keys must be lowercase because ChatClientFactory lowercases the configured provider
            // before the lookup. A setting of "AzureOpenAI" therefore resolves here.
            var settingsMonitor = serviceProvider.GetRequiredService<IOptionsMonitor<AiDiagnosticsSettingsModel>>();
            var logger = serviceProvider.GetRequiredService<ILogger<AzureOpenAIChatClientFactory>>();
            return new Func<IChatClient>(() => CreateAzureOpenAIChatClient(settingsMonitor.CurrentValue, logger));
        });

        services.AddKeyedSingleton("ollama", (serviceProvider, key) =>
        {
            var settingsMonitor = serviceProvider.GetRequiredService<IOptionsMonitor<AiDiagnosticsSettingsModel>>();
            var logger = serviceProvider.GetRequiredService<ILogger<OllamaChatClientFactory>>();
            return new Func<IChatClient>(() => CreateOllamaChatClient(settingsMonitor.CurrentValue, logger));
        });

        // Register the factory that resolves chat clients based on configuration
        services.AddSingleton<IChatClientFactory, ChatClientFactory>();

        services.AddCollector<AiDiagnosticsMonitoringDataCollector, AIDiagnosticsBackgroundService, MonitorUnionType, SourceType, AiDiagnosticsSettingsModel>();
        services.AddProcessor<AiDiagnosticsMonitorDataProcessor, MonitorUnionType, SourceType>("Monitoring");

        // Register AIDiagnosticsResult as singleton so it can be injected directly
        services.AddSingleton<AIDiagnosticsResult>();

        return services;
    }

    private static IChatClient CreateOpenAIChatClient(AiDiagnosticsSettingsModel config, ILogger logger)
    {
        // This check runs on each Func call, so a missing key fails the request for a client, not
        // application startup.
        if (string.IsNullOrEmpty(config.ApiKey))
        {
            throw new InvalidOperationException("API Key is required for OpenAI provider");
        }

        logger.LogDebug("Creating OpenAI chat client for model: {Model}", config.DeploymentOrModel);
        // The client is built from the key alone, so Endpoint in the settings is not read for this
        // provider.
        return new OpenAIClient(config.ApiKey)
            .GetChatClient(config.DeploymentOrModel)
            .AsIChatClient();
    }

    private static IChatClient CreateAzureOpenAIChatClient(AiDiagnosticsSettingsModel config, ILogger logger)
    {
        // Endpoint is checked before the key, so settings missing both report the endpoint. If
        // Endpoint is present but not an absolute URI, new Uri below throws UriFormatException.
        if (string.IsNullOrEmpty(config.Endpoint))
        {
            throw new InvalidOperationException("Azure endpoint is required for Azure OpenAI provider");
        }

        if (string.IsNullOrEmpty(config.ApiKey))
        {
            throw new InvalidOperationException("API Key is required for Azure OpenAI provider");
        }

        logger.LogDebug("Creating Azure OpenAI chat client for endpoint: {Endpoint}, model: {Model}",
            config.Endpoint, config.DeploymentOrModel);

        // For this provider, DeploymentOrModel is passed as the deployment name.
        return new AzureOpenAIClient(
                new Uri(config.Endpoint),
                new AzureKeyCredential(config.ApiKey))
                .GetChatClient(config.DeploymentOrModel)
                .AsIChatClient();
    }

    private static IChatClient CreateOllamaChatClient(AiDiagnosticsSettingsModel config, ILogger logger)
    {
        // Only Endpoint is required here, and no API key is checked for the local provider.
        if (string.IsNullOrEmpty(config.Endpoint))
        {
            throw new InvalidOperationException("Endpoint is required for Ollama provider");
        }

        logger.LogDebug("Creating Ollama chat client for endpoint: {Endpoint}, model: {Model}",
            config.Endpoint, config.DeploymentOrModel);

        var uri = new Uri(config.Endpoint);

        // A null DeploymentOrModel is passed as an empty string instead of null.
        IChatClient ollamaApiClient = new OllamaApiClient(uri, config.DeploymentOrModel ?? string.Empty);

        // Only this provider is wrapped with UseFunctionInvocation, so function calls requested by
        // the model are carried out by the pipeline. The OpenAI and Azure clients are returned
        // without this wrapper.
        return ollamaApiClient.AsBuilder()
        .UseFunctionInvocation()
        .Build();
    }
}

/// <summary>
/// Factory for creating chat clients based on configuration.
/// </summary>
public class ChatClientFactory : IChatClientFactory
{
    /// <summary>
    /// Used to look up the keyed Func registrations at call time instead of holding one fixed
    /// client.
    /// </summary>
    private readonly IServiceProvider _serviceProvider;
    private readonly IOptionsMonitor<AiDiagnosticsSettingsModel> _settingsMonitor;
    private readonly ILogger<ChatClientFactory> _logger;

    public ChatClientFactory(
        IServiceProvider serviceProvider,
        IOptionsMonitor<AiDiagnosticsSettingsModel> settingsMonitor,
        ILogger<ChatClientFactory> logger)
    {
        _serviceProvider = serviceProvider;
        _settingsMonitor = settingsMonitor;
        _logger = logger;
    }

    /// <summary>
    /// Each call returns a new client built by the keyed Func. For example, Provider "OpenAI"
    /// becomes key "openai" and runs CreateOpenAIChatClient.
    /// </summary>
    public IChatClient GetChatClient()
    {
        var config = _settingsMonitor.CurrentValue;
        // Only a null Provider defaults to "azure". An empty string lowercases to "" and matches
        // no registration, which ends in NotSupportedException.
        var providerKey = config.Provider?.ToLowerInvariant() ?? "azure";

        _logger.LogDebug("Resolving chat client for provider: {Provider}", providerKey);

        var factoryFunc = _serviceProvider.GetKeyedService<Func<IChatClient>>(providerKey);

        // GetKeyedService returns null for an unregistered key instead of throwing, which allows a
        // message naming the accepted providers.
        if (factoryFunc == null)
        {
            throw new NotSupportedException(
                $"Provider '{config.Provider}' not supported. Use 'Azure', 'OpenAI', or 'Ollama'");
        }

        return factoryFunc();
    }
}

/// <summary>
/// Marker class for OpenAI factory logger.
/// </summary>
public class OpenAIChatClientFactory { }

/// <summary>
/// Marker class for Azure OpenAI factory logger.
/// </summary>
public class AzureOpenAIChatClientFactory { }

/// <summary>
/// Marker class for Ollama factory logger.
/// </summary>
public class OllamaChatClientFactory { }
