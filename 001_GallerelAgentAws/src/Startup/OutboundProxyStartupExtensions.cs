/*
 * Hooks the proxy setting into the web host: it applies the current settings once at start-up and
 * again on every settings change, passing the address to OutboundProxy.ApplyProcessDefaults and
 * logging the result. An invalid address is logged rather than thrown, and the previous route
 * stays in place.
 */
using Microsoft.Extensions.Options;

using Gallerel.Agent.Aws.Services;
using Gallerel.Agent.Aws.Settings;

namespace Gallerel.Agent.Aws.Startup;

/// <summary>
/// Makes sure every call the Agent makes goes through the proxy from
/// the settings, from start-up on.
/// </summary>
public static class OutboundProxyStartupExtensions
{
	/// <summary>
	/// Applies Settings > Monitoring > Proxy to the process and keeps it
	/// applied when the settings are changed while the Agent is running.
	/// </summary>
	/// <param name="app">The Web host.</param>
	/// <returns>The same application, for chaining.</returns>
	public static WebApplication ApplyOutboundProxy(this WebApplication app)
	{
		// The options monitor supplies both the current value and change notifications.
		var settings = app.Services.GetRequiredService<IOptionsMonitor<AgentSettingsModel>>();
		var logger = app.Services.GetRequiredService<ILoggerFactory>().CreateLogger(typeof(OutboundProxy).FullName!);

		void Apply(AgentSettingsModel current, string reason)
		{
			var address = current.Monitoring.Proxy;

			try
			{
				var proxy = OutboundProxy.ApplyProcessDefaults(address);

				if (proxy == null)
					logger.LogInformation("Outbound proxy ({Reason}): none configured, AWS calls go direct or follow HTTPS_PROXY/NO_PROXY", reason);
				else
					logger.LogInformation("Outbound proxy ({Reason}): every new AWS request goes through {ProxyAddress}", reason, address.Trim());
			}
			catch (ArgumentException exception)
			{
				logger.LogError(exception, "Outbound proxy ({Reason}) rejected, AWS calls keep their previous route until the value is corrected", reason);
			}
		}

		// Runs before the method returns, so the proxy is in place before the host serves
		// requests.
		Apply(settings.CurrentValue, "start-up");

		// The registration returned by OnChange is not kept, so the listener lasts for the life of
		// the process.
		settings.OnChange(current => Apply(current, "settings change"));

		return app;
	}
}
