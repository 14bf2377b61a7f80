/*
 * Starts the agent: the build output folder is the content root, Settings.json there is the settings
 * document (reloaded on change, protected values unprotected), each settings model is bound to its
 * section, Serilog takes its configuration from Serilog:LogLevel, and the monitoring pipelines,
 * action services and library routes are registered. Before it serves, the settings document is
 * upgraded, the outbound proxy is applied and README.txt is written.
 */
using System.Text.Json.Serialization;
using Gallerel.Agent.Aws;
using Gallerel.Agent.Aws.DataPipelines;
using Gallerel.Agent.Aws.DataPipelines.Account.Monitoring;
using Gallerel.Agent.Aws.DataPipelines.Account.Monitoring.BackgroundServices;
using Gallerel.Agent.Aws.DataPipelines.Account.Monitoring.Processors;
using Gallerel.Agent.Aws.DataPipelines.CloudWatchAlarm.Monitoring;
using Gallerel.Agent.Aws.DataPipelines.CloudWatchAlarm.Monitoring.BackgroundServices;
using Gallerel.Agent.Aws.DataPipelines.CloudWatchAlarm.Monitoring.Processors;
using Gallerel.Agent.Aws.DataPipelines.EventBridge.Monitoring;
using Gallerel.Agent.Aws.DataPipelines.EventBridge.Monitoring.BackgroundServices;
using Gallerel.Agent.Aws.DataPipelines.EventBridge.Monitoring.Processors;
using Gallerel.Agent.Aws.DataPipelines.Lambda.Monitoring;
using Gallerel.Agent.Aws.DataPipelines.Lambda.Monitoring.BackgroundServices;
using Gallerel.Agent.Aws.DataPipelines.Lambda.Monitoring.Processors;
using Gallerel.Agent.Aws.DataPipelines.Sns.Monitoring;
using Gallerel.Agent.Aws.DataPipelines.Sns.Monitoring.BackgroundServices;
using Gallerel.Agent.Aws.DataPipelines.Sns.Monitoring.Processors;
using Gallerel.Agent.Aws.DataPipelines.Sqs.Monitoring;
using Gallerel.Agent.Aws.DataPipelines.Sqs.Monitoring.BackgroundServices;
using Gallerel.Agent.Aws.DataPipelines.Sqs.Monitoring.Processors;
using Gallerel.Agent.Aws.Extensions;
using Gallerel.Agent.Aws.Models;
using Gallerel.Agent.Aws.Services;
using Gallerel.Agent.Aws.Services.Actions;
using Gallerel.Agent.Aws.Settings;
using Gallerel.Agent.Aws.Startup;
using Gallerel.Libraries.Agent.Abstractions;
using Gallerel.Libraries.Agent.Extensions;
using Gallerel.Libraries.SecretManagement.Configuration;
using Gallerel.Libraries.SettingsProtection;
using Serilog;
using Serilog.Settings.Configuration;
using Microsoft.Extensions.Primitives;

var builder = WebApplication.CreateBuilder(new WebApplicationOptions
{
	Args = args,
	ContentRootPath = AppContext.BaseDirectory
});

// The same base directory and file name go to the document and to the configuration source, so the
// file the settings service writes is the file the configuration watches and reloads.
var settingsDocument = new SettingsDocument(builder.Environment.ContentRootPath, "Settings.json");
builder.Configuration.AddProtectedJsonFile(settingsDocument.BaseDirectory, "Settings.json");
// Port 8000 on localhost is used only when no URLs come from arguments, environment or the
// settings documents.
if (string.IsNullOrEmpty(builder.Configuration[WebHostDefaults.ServerUrlsKey]))
	builder.WebHost.UseUrls("http://localhost:8000");

// Serilog follows the settings document: it is configured again whenever the document changes.
var logger = new LoggerConfiguration().CreateBootstrapLogger();
// Reload swaps the configuration of the existing bootstrap logger, so loggers already handed out
// follow the new levels and sinks without being recreated.
void ConfigureSerilog() => logger.Reload(configuration => configuration
	.ReadFrom.Configuration(builder.Configuration, new ConfigurationReaderOptions { SectionName = "Serilog:LogLevel" }));
ConfigureSerilog();
// GetReloadToken is passed as a producer, so a fresh token is taken after each change; a single
// token would fire only once.
ChangeToken.OnChange(((IConfiguration)builder.Configuration).GetReloadToken, ConfigureSerilog);
// dispose: true makes the host dispose the logger at shutdown, which flushes its sinks.
builder.Services.AddSerilog(logger, dispose: true);

// Binds each settings model to builder.Configuration, which already holds the unprotected document
// values, and registers the save service over the same document.
builder.Services.AddProtectedSettings(builder.Configuration, settingsDocument);
builder.Services.AddControllers()
	.AddJsonOptions(options =>
	{
		// The property names the views and their Mustache templates use, as written.
		options.JsonSerializerOptions.PropertyNamingPolicy = null;
		// Enums are written and read as their names instead of numbers.
		options.JsonSerializerOptions.Converters.Add(new JsonStringEnumConverter());
	});
builder.Services.AddHybridCache();

builder.Services.AddSingleton<ISourceInformation, SourceInformation>();
builder.Services.AddSingleton<CategoryTypeService>();
builder.Services.AddSingleton<IRemoteConfigJsonService, RemoteConfigJsonService>();
builder.Services.AddSingleton<RemoteConfigurationValidation>(json => ConfigurationValidator.Validate(json));

// AWS access and the actions on resources.
builder.Services.AddSingleton<IAwsClientFactory, AwsClientFactory>();
builder.Services.AddSingleton<IAwsConsoleLinkService, AwsConsoleLinkService>();
builder.Services.AddSingleton<IAwsActionCacheInvalidator, AwsActionCacheInvalidator>();
builder.Services.AddSingleton<ILambdaInvocationLog, LambdaInvocationLog>();
builder.Services.AddScoped<IAccountActionService, AccountActionService>();
builder.Services.AddScoped<ISqsQueueActionService, SqsQueueActionService>();
builder.Services.AddScoped<ISqsDeadLetterQueueActionService, SqsDeadLetterQueueActionService>();
builder.Services.AddScoped<ISnsTopicActionService, SnsTopicActionService>();
builder.Services.AddScoped<IEventBridgeRuleActionService, EventBridgeRuleActionService>();
builder.Services.AddScoped<ILambdaFunctionActionService, LambdaFunctionActionService>();
builder.Services.AddScoped<ICloudWatchAlarmActionService, CloudWatchAlarmActionService>();

// The monitoring pipelines.
builder.Services.AddCollector<AwsAccountMonitorDataCollector, AwsAccountMonitoringBackgroundService, MonitorUnionType, SourceType, AgentSettingsModel>();
builder.Services.AddCollector<AwsSqsMonitorDataCollector, AwsSqsMonitoringBackgroundService, MonitorUnionType, SourceType, AgentSettingsModel>();
builder.Services.AddCollector<AwsSnsMonitorDataCollector, AwsSnsMonitoringBackgroundService, MonitorUnionType, SourceType, AgentSettingsModel>();
builder.Services.AddCollector<AwsEventBridgeMonitorDataCollector, AwsEventBridgeMonitoringBackgroundService, MonitorUnionType, SourceType, AgentSettingsModel>();
builder.Services.AddCollector<AwsLambdaMonitorDataCollector, AwsLambdaMonitoringBackgroundService, MonitorUnionType, SourceType, AgentSettingsModel>();
builder.Services.AddCollector<AwsCloudWatchAlarmMonitorDataCollector, AwsCloudWatchAlarmMonitoringBackgroundService, MonitorUnionType, SourceType, AgentSettingsModel>();
// Every processor is registered with the same "Monitoring" argument.
builder.Services.AddProcessor<AccountMonitorDataProcessor, MonitorUnionType, SourceType>("Monitoring");
builder.Services.AddProcessor<SqsQueueMonitorDataProcessor, MonitorUnionType, SourceType>("Monitoring");
builder.Services.AddProcessor<SqsDeadLetterQueueMonitorDataProcessor, MonitorUnionType, SourceType>("Monitoring");
builder.Services.AddProcessor<SnsTopicMonitorDataProcessor, MonitorUnionType, SourceType>("Monitoring");
builder.Services.AddProcessor<EventBridgeRuleMonitorDataProcessor, MonitorUnionType, SourceType>("Monitoring");
builder.Services.AddProcessor<LambdaFunctionMonitorDataProcessor, MonitorUnionType, SourceType>("Monitoring");
builder.Services.AddProcessor<CloudWatchAlarmMonitorDataProcessor, MonitorUnionType, SourceType>("Monitoring");
builder.Services.AddAIDiagnostics();

// Registrations end here; services added after Build are not seen.
var app = builder.Build();

// Runs before RunAsync, so the document is upgraded before any hosted service starts or any
// request reads the settings.
await app.UpdateToSettingsSchemaVersionAsync();
// Applied before the host starts, so outbound calls made after startup see the proxy.
app.ApplyOutboundProxy();
await app.CreateReadMeFileWhenHostingInAWindowsServiceAsync("");

// Maps attribute-routed controllers only; no conventional route is added.
app.MapControllers();

// Starts the hosted services and the server and blocks until shutdown.
await app.RunAsync();

/// <summary>
/// The agent's entry point; public so in-process tests can start it.
/// </summary>
public partial class Program;
