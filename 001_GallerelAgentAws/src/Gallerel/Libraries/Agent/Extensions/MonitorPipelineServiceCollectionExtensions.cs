using System.Threading.Channels;
using Gallerel.Libraries.Agent.Abstractions;
using Gallerel.Libraries.Agent.BackgroundServices;
using Gallerel.Libraries.Agent.Models;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace Gallerel.Libraries.Agent.Extensions;

/// <summary>
/// Registers collectors and processors of the monitor pipelines.
/// </summary>
public static class MonitorPipelineServiceCollectionExtensions
{
    /// <summary>
    /// The collector as a singleton of its own type, its background service, and the one channel of
    /// the message type that every collector writes to.
    /// </summary>
    public static IServiceCollection AddCollector<TCollector, TBackgroundService, TMessage, TType, TSettings>(this IServiceCollection services)
        where TCollector : class, IDataCollector<TMessage, TSettings>
        where TBackgroundService : class, IHostedService
        where TMessage : UnionTypeBase<TType>
    {
        services.TryAddSingleton<TCollector>();
        services.AddHostedService<TBackgroundService>();
        AddChannel<TMessage>(services);
        return services;
    }

    /// <summary>
    /// The processor as a singleton in the named pipeline; the pipeline's reader hands it the messages
    /// of its HandledType, and the heartbeat reports its resources.
    /// </summary>
    public static IServiceCollection AddProcessor<TProcessor, TMessage, TType>(this IServiceCollection services, string pipelineName)
        where TProcessor : class, IMonitorProcessor<TMessage, TType>
        where TMessage : UnionTypeBase<TType>
    {
        AddChannel<TMessage>(services);
        services.TryAddSingleton<TProcessor>();
        services.AddSingleton(new MonitorProcessorRegistration(pipelineName, typeof(TProcessor), sp => sp.GetRequiredService<TProcessor>().Resources));

        var readerKey = $"{pipelineName}|{typeof(TMessage).FullName}";
        if (!services.Any(d => d.ServiceType == typeof(MonitorPipelineReaderKey) && ((MonitorPipelineReaderKey)d.ImplementationInstance!).Key == readerKey))
        {
            services.AddSingleton(new MonitorPipelineReaderKey(readerKey));
            services.AddSingleton<IHostedService>(sp => new MonitorPipelineService<TMessage, TType>(
                pipelineName,
                sp.GetRequiredService<ChannelReader<TMessage>>(),
                sp.GetServices<MonitorProcessorRegistration>()
                    .Where(r => r.PipelineName == pipelineName)
                    .Select(r => sp.GetRequiredService(r.ProcessorType))
                    .OfType<IMonitorProcessor<TMessage, TType>>()
                    .ToList(),
                sp.GetRequiredService<ILoggerFactory>().CreateLogger($"Gallerel.Libraries.Agent.Pipelines.{pipelineName}")));
        }

        return services;
    }

    private static void AddChannel<TMessage>(IServiceCollection services)
    {
        services.TryAddSingleton(_ => Channel.CreateUnbounded<TMessage>());
        services.TryAddSingleton(sp => sp.GetRequiredService<Channel<TMessage>>().Writer);
        services.TryAddSingleton(sp => sp.GetRequiredService<Channel<TMessage>>().Reader);
    }

    private sealed record MonitorPipelineReaderKey(string Key);
}

/// <summary>
/// A processor registered in a pipeline, and how to read its resources.
/// </summary>
public sealed record MonitorProcessorRegistration(string PipelineName, Type ProcessorType, Func<IServiceProvider, ResourceCollection> GetResources);
