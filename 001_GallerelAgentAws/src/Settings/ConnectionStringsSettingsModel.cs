/*
 * Root-level ConnectionStrings section; DefaultConnection is a computed, non-serialized lookup
 * that returns an empty string when the exact-case key "DefaultConnection" is absent.
 */
using System.Text.Json.Serialization;
using Gallerel.Libraries.SettingsProtection;

namespace Gallerel.Agent.Aws.Settings;

[SettingsSection(key: "ConnectionStrings", Order = 10, RootObject = true)]
public class ConnectionStringsSettingsModel
{
	[JsonIgnore]
	public string DefaultConnection
	{
		get
		{
			return ConnectionStrings.TryGetValue("DefaultConnection", out var value) ? value : string.Empty;
		}
	}

	[Protect]
	public Dictionary<string, string> ConnectionStrings { get; set; } = [];
}
