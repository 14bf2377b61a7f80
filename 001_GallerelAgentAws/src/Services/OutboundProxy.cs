/*
 * Makes the process-wide default proxy of HttpClient switchable while running.
 * ApplyProcessDefaults installs one CurrentSettingProxy as HttpClient.DefaultProxy on its first
 * call, keeping the previous default as the fallback, and on every call only swaps the wrapper's
 * Configured field. Create turns the address text into a WebProxy and reuses one instance per
 * address. Clients built earlier hold the same wrapper, so each request reads whatever Configured
 * holds at that moment.
 */
using System.Collections.Concurrent;
using System.Net;
using System.Net.Http;

using Gallerel.Agent.Aws.Settings;

namespace Gallerel.Agent.Aws.Services;

/// <summary>
/// Routes every http call the Agent makes through one proxy.
/// The proxy is set once, in Settings > Monitoring > Proxy,
/// so every AWS account in the settings reaches the cloud
/// the same way, and a corporate proxy is not configured per client inside the Agent.
/// An empty value leaves the calls alone,
/// so that anyone running the Agent without a proxy needs no change.
/// </summary>
public static class OutboundProxy
{
	/// <summary>
	/// One installed proxy for the whole process because every client built
	/// before start-up keeps a reference to the object it was given.
	/// </summary>
	private sealed class CurrentSettingProxy : IWebProxy
	{
		/// <summary>
		/// The default proxy the process had before the wrapper was installed; the members below
		/// allow for it being null.
		/// </summary>
		private readonly IWebProxy? _fallback;

		/// <summary>
		/// The proxy the current settings ask for, or null when that is none.
		/// </summary>
		public volatile IWebProxy? Configured;

		/// <summary>
		/// Keeps the value .NET started with, used when the settings ask for no proxy.
		/// </summary>
		/// <param name="fallback">The proxy registered while the process started.</param>
		public CurrentSettingProxy(IWebProxy? fallback)
		{
			_fallback = fallback;
		}

		public Uri? GetProxy(Uri destination)
		{
			// Read once into a local, so the null check and the call use the same proxy even if
			// Configured changes in between.
			var current = Configured ?? _fallback;
			return current?.GetProxy(destination);
		}

		public bool IsBypassed(Uri host)
		{
			var current = Configured ?? _fallback;
			// With no proxy at all, every host counts as bypassed, which means a direct call.
			return current == null || current.IsBypassed(host);
		}

		public ICredentials? Credentials
		{
			get => (Configured ?? _fallback)?.Credentials;
			// Writes go to the active proxy, which may be a cached WebProxy from Create, so the
			// credentials stay on it for later uses of that address.
			set
			{
				var current = Configured ?? _fallback;

				if (current != null)
					current.Credentials = value;
			}
		}
	}

	/// <summary>
	/// Serialises installing the wrapper and updating Configured.
	/// </summary>
	private static readonly object Gate = new();

	/// <summary>
	/// One WebProxy per trimmed address, ignoring case, so repeated or unchanged settings reuse the
	/// same instance.
	/// </summary>
	private static readonly ConcurrentDictionary<string, WebProxy> Cache = new(StringComparer.OrdinalIgnoreCase);

	/// <summary>
	/// Set by the first ApplyProcessDefaults call and never cleared.
	/// </summary>
	private static CurrentSettingProxy? _installed;

	/// <summary>
	/// Builds the proxy the setting points at.
	/// </summary>
	/// <param name="address">The proxy is a url such as http://proxy.corp.example.com:3128.</param>
	/// <returns>The configured proxy, or null when none is configured.</returns>
	public static IWebProxy? Create(string? address)
	{
		if (!IsConfigured(address))
			return null;

		// A factory that throws adds nothing to the cache, so a bad address throws again on every
		// call.
		return Cache.GetOrAdd(
			address!.Trim(),
			trimmed =>
			{
				if (!Uri.TryCreate(trimmed, UriKind.Absolute, out var url) || (url.Scheme != Uri.UriSchemeHttp && url.Scheme != Uri.UriSchemeHttps))
					throw new ArgumentException(
						"The proxy address '" + trimmed + "' in Settings > Monitoring > Proxy is not a valid http(s) URL. "
						+ "Expected a value such as http://proxy.corp.example.com:3128, or an empty value to send calls direct.",
						nameof(address));

				return new WebProxy(url)
				{
					// Local addresses are never sent through a proxy.
					BypassProxyOnLocal = true
				};
			});
	}

	/// <summary>
	/// True when the setting contains a proxy address.
	/// </summary>
	/// <param name="address">The value read from the settings.</param>
	/// <returns><c>True</c> when a proxy should be used.</returns>
	public static bool IsConfigured(string? address)
	{
		return !string.IsNullOrWhiteSpace(address);
	}

	/// <summary>
	/// Sets the process default proxy for every <see cref="HttpClient"/>, in a way
	/// that lets the proxy be changed while the Agent is running.
	/// </summary>
	/// <param name="address">The proxy from the settings, empty to send calls direct.</param>
	/// <returns>The configured proxy, or null when none is configured.</returns>
	public static IWebProxy? ApplyProcessDefaults(string? address)
	{
		lock (Gate)
		{
			// The value the process had first is kept behind a proxy that can
			// change, because every client built before keeps the object it was handed.
			if (_installed == null)
			{
				// Installed before the address is parsed, so even a first call with an invalid
				// address leaves the wrapper in place with no proxy configured.
				_installed = new CurrentSettingProxy(HttpClient.DefaultProxy);
				HttpClient.DefaultProxy = _installed;
			}
			else if (!ReferenceEquals(HttpClient.DefaultProxy, _installed))
			{
				// Other code replaced the default, so the wrapper is put back; the replacement is
				// not kept as the fallback.
				HttpClient.DefaultProxy = _installed;
			}

			// If Create throws, Configured keeps its previous value and calls stay on their
			// earlier route.
			var configured = Create(address);
			_installed.Configured = configured;
			return configured;
		}
	}
}
