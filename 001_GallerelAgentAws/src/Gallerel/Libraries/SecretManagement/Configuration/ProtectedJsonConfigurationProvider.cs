using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Configuration.Json;

namespace Gallerel.Libraries.SecretManagement.Configuration;

/// <summary>
/// Reads the settings document like a JSON file and gives protected values unprotected, so the
/// options hold plain values. The protection settings come from the document's own
/// SecretManagement section.
/// </summary>
public class ProtectedJsonConfigurationProvider(ProtectedJsonConfigurationSource source) : JsonConfigurationProvider(source)
{
    public override void Load(Stream stream)
    {
        base.Load(stream);

        var protectedKeys = Data.Where(pair => SettingsValueProtector.IsProtected(pair.Value)).Select(pair => pair.Key).ToList();
        if (protectedKeys.Count == 0)
            return;

        var secretManagement = new ConfigurationBuilder().AddInMemoryCollection(Data).Build()
            .GetSection("SecretManagement").Get<SecretManagementModel>() ?? new SecretManagementModel();
        var protector = new SettingsValueProtector(secretManagement, source.BaseDirectory);

        foreach (var key in protectedKeys)
        {
            Data[key] = protector.Unprotect(Data[key]!);
        }
    }
}

public class ProtectedJsonConfigurationSource : JsonConfigurationSource
{
    /// <summary>
    /// The folder relative certificate paths start from.
    /// </summary>
    public string BaseDirectory { get; set; } = AppContext.BaseDirectory;

    public override IConfigurationProvider Build(IConfigurationBuilder builder)
    {
        EnsureDefaults(builder);
        return new ProtectedJsonConfigurationProvider(this);
    }
}

public static class ProtectedJsonConfigurationExtensions
{
    /// <summary>
    /// Adds the settings document at the path (in the base directory), reloaded when it changes.
    /// </summary>
    public static IConfigurationBuilder AddProtectedJsonFile(this IConfigurationBuilder builder, string baseDirectory, string path)
    {
        return builder.Add(new ProtectedJsonConfigurationSource
        {
            BaseDirectory = baseDirectory,
            FileProvider = new Microsoft.Extensions.FileProviders.PhysicalFileProvider(baseDirectory),
            Path = path,
            Optional = false,
            ReloadOnChange = true
        });
    }
}
