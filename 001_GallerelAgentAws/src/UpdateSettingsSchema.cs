/*
 * Upgrades the persisted settings document at startup. It reads the document through a fresh
 * service scope and applies two idempotent fix-ups, the Serilog file sink path and a missing
 * schema version. Only if either one changed does it save the document and reload configuration.
 * Both fix-ups mutate the same SettingsRoot instance, which is then written back whole. The
 * settings service is resolved in a new scope for both the read and the write, and the save
 * finishes before configuration is reloaded.
 */
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Gallerel.Libraries.Agent.Settings;
using Gallerel.Libraries.SettingsProtection;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;

namespace Gallerel.Agent.Aws;

public static class UpdateSettingsSchema
{
    /// <summary>
    /// Stamped only when the document has no version; an existing version is never changed here.
    /// </summary>
    private const string InitialSchemaVersion = "9.0.0";

    public static async Task UpdateToSettingsSchemaVersionAsync(this WebApplication app)
    {
        var settingsRoot = await GetAppSettings(app);

        var settingsFileUpdated = false;


        // The non-short-circuiting |= runs both checks even when the first already reports a
        // change; with || the version stamp would be skipped.
        settingsFileUpdated |= EnsureDiagnosticsFilePath(settingsRoot, app);
        settingsFileUpdated |= EnsureSchemaVersion(settingsRoot);


        // An unchanged document is not written, so restarts after the first upgrade only read it.
        if (settingsFileUpdated)
        {
            await SaveAndReloadAsync(settingsRoot, app);

        }
    }

    public static bool EnsureSchemaVersion(SettingsRoot settingsRoot)
    {
        // A whitespace-only version counts as missing.
        if (!string.IsNullOrWhiteSpace(settingsRoot.Version))
        {
            return false;
        }

        settingsRoot.Version = InitialSchemaVersion;
        return true;
    }


    private static async Task<SettingsRoot> GetAppSettings(WebApplication app)
    {
        // Resolve a fresh scope-scoped ISaveProtectedSettingsService at each call so we always read
        // the persisted document from secret storage rather than the now-frozen cached value.

        var scopeFactory = app.Services.GetRequiredService<IServiceScopeFactory>();

        using var scope = scopeFactory.CreateScope();
        var settingsService = scope.ServiceProvider.GetRequiredService<ISaveProtectedSettingsService>();

        // A missing document throws out of UpdateToSettingsSchemaVersionAsync rather than being
        // created here.
        var settingsJson = await settingsService.ReadPersistedAsync() ?? throw new InvalidOperationException("No persisted settings document was found.");

        // A document that deserializes to null, such as the JSON literal null, also throws.
        return JsonSerializer.Deserialize<SettingsRoot>(settingsJson, SettingsJsonSerializerOptions.JsonSerializerOptions) ?? throw new InvalidOperationException("Deserialization of the persisted settings document returned null.");
    }

    private static async Task SaveAndReloadAsync(SettingsRoot settingsRoot, WebApplication app)
    {
        var serviceProvider = app.Services;

        var logger = serviceProvider.GetRequiredService<ILogger<Program>>();

        logger.LogDebug("Saving updated settings file");

        // Resolve a fresh scope-scoped ISaveProtectedSettingsService at each call so we always write
        // against the current secret-manager client and avoid touching a disposed scoped instance.

        var scopeFactory = app.Services.GetRequiredService<IServiceScopeFactory>();

        using (var scope = scopeFactory.CreateScope())
        {
            var settingsService = scope.ServiceProvider.GetRequiredService<ISaveProtectedSettingsService>();
            // The save completes before the reload below, so the reload reads the new document.
            await settingsService.SaveAsync(settingsRoot);
        }

        // Reload configuration from sources (including secret manager) so app.Configuration reflects the new values.

        if (app.Configuration is IConfigurationRoot configurationRoot)
        {
            logger.LogDebug("Reloading configuration to reflect updated settings file.");
            // Skipped when Configuration is not an IConfigurationRoot; the document is then saved,
            // but the running app keeps its old values.
            configurationRoot.Reload();
        }
    }

    /// <summary>
    /// Returns true when any Serilog layer was created or the file path was rewritten; each missing
    /// layer is filled in from the top down so the next step can dereference it.
    /// </summary>
    private static bool EnsureDiagnosticsFilePath(SettingsRoot settingsRoot, WebApplication app)
    {
	    var serviceProvider = app.Services;

		var logger = serviceProvider.GetRequiredService<ILogger<Program>>();

		try
		{
			const string expectedFileName = "diagnostic.log.json";
			// For a content root of /app this is /app/DiagnosticsFiles/diagnostic.log.json.
			var expectedFilePath = Path.Combine(app.Environment.ContentRootPath, "DiagnosticsFiles", expectedFileName);

            var updated = false;

			if (settingsRoot.Serilog == null)
			{
                settingsRoot.Serilog = new SerilogSettingsModel();
                updated = true;
				logger.LogDebug("Serilog settings were null, initializing new SerilogSettingsModel.");
            }

			if (settingsRoot.Serilog.LogLevel == null)
			{
				settingsRoot.Serilog.LogLevel = new Gallerel.Libraries.Agent.Settings.LogLevel();
                updated = true;
				logger.LogDebug("Serilog LogLevel settings were null, initializing new LogLevel.");
			}

			if (settingsRoot.Serilog.LogLevel.MinimumLevel == null)
			{
                settingsRoot.Serilog.LogLevel.MinimumLevel = new MinimumLevel()
                {
                    Default = "Error",
                    Override = new Dictionary<string, string>
					{
						{ "Gallerel", "Error" },
					}
                };
                updated = true;
				logger.LogDebug("Serilog LogLevel MinimumLevel settings were null, initializing new MinimumLevel with default values.");
			}

			if (settingsRoot.Serilog.LogLevel.Enrich == null)
			{
                settingsRoot.Serilog.LogLevel.Enrich = new List<string>
				{
					"FromLogContext",
					"WithThreadId",
				};
                updated = true;
				logger.LogDebug("Serilog LogLevel Enrich settings were null, initializing new Enrich list with default values.");
			}

			// Takes the first sink named exactly "File", comparing case-sensitively; null when
			// WriteTo is null or has no such sink.
			var writeToEntry = settingsRoot.Serilog.LogLevel.WriteTo?.FirstOrDefault(wt => wt.Name == "File");

            // With no File sink or no path argument, the whole WriteTo list is replaced by a File
            // and Console pair, so any other sinks already listed are not kept.
            if (writeToEntry == null || writeToEntry.Args == null || !writeToEntry.Args.TryGetValue("path", out var path))
			{
				settingsRoot.Serilog.LogLevel.WriteTo = new List<WriteTo> 
                    { 
                        new WriteTo
                        {
                            Name = "File",
                            Args = new Dictionary<string, string>
							{
								{ "fileSizeLimitBytes", "52428800" },
								{ "formatter", "Serilog.Formatting.Json.JsonFormatter, Serilog" },
								{ "path", expectedFilePath },
								{ "retainedFileCountLimit", "5" },
								{ "rollOnFileSizeLimit", "True" }
							}
                        },
                        new WriteTo
                        {
                            Name = "Console",
                            Args = new Dictionary<string, string>
							{
								{ "outputTemplate", "{Timestamp:yyyy-MM-dd HH:mm:ss.fff zzz} [{Level:u3}] {Message:lj}{NewLine}{Exception}" },
								{ "theme", "Serilog.Sinks.SystemConsole.Themes.AnsiConsoleTheme::Code, Serilog.Sinks.Console" }
							}
                        }
                    };

                // Re-read from the new list so the path lookup below works; that path already
                // equals the expected one, so no second update follows.
                writeToEntry = settingsRoot.Serilog.LogLevel.WriteTo.First(wt => wt.Name == "File");
                updated = true;
				logger.LogDebug("Serilog LogLevel WriteTo settings were null, initializing new WriteTo list with default values for File and Console sinks.");
			}

			var diagnosticsFilePath = writeToEntry.Args["path"];

            // Case-insensitive, so a stored path that differs only in letter case is left
            // unchanged.
            if (!string.Equals(diagnosticsFilePath, expectedFilePath, StringComparison.OrdinalIgnoreCase))
            {
				writeToEntry.Args["path"] = expectedFilePath!;
                updated = true;
                logger.LogDebug("Diagnostics file path is outdated. Updating from '{diagnosticsFilePath}' to '{newPath}'.", diagnosticsFilePath, expectedFilePath);
            }

            return updated;
		}
		catch (Exception ex)
		{
			// Any failure is logged and reported as no change, but layers filled in before the
			// throw stay on settingsRoot and are saved if the version stamp triggers a save.
			logger.LogError(ex, "Failed to update diagnostics file path. Startup will continue.");
			return false;
		}
	}
}
