/*
 * Starts the helper services the tests talk to and provides the agent's settings and HTTP helpers.
 * StandInProcess runs a Python script from the repository on a free loopback port and blocks until
 * the port accepts connections. AwsStandIn also seeds data and sets AWS_ENDPOINT_URL, and the
 * "aws" collection shares one instance across its test classes. Agent builds account settings for
 * AgentFactory, sends action requests, and polls Heartbeat until a condition holds.
 */
using System.Diagnostics;
using System.Net;
using System.Net.Http.Json;
using System.Net.Sockets;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace Gallerel.Agent.Aws.Tests;

/// <summary>
/// A stand-in from stubs/ run as a process on a free loopback port, stopped by its process id.
/// </summary>
public abstract class StandInProcess : IDisposable
{
    private readonly Process _process;

    /// <summary>
    /// The port is chosen before the process starts and passed as the script's first argument,
    /// followed by any extra arguments. The constructor returns only once that port accepts a
    /// connection.
    /// </summary>
    protected StandInProcess(string script, params string[] arguments)
    {
        Port = FreePort();
        var start = new ProcessStartInfo("python3") { RedirectStandardOutput = true, RedirectStandardError = true };
        start.ArgumentList.Add(Path.Combine(RepositoryRoot, script));
        start.ArgumentList.Add(Port.ToString());
        foreach (var argument in arguments)
            start.ArgumentList.Add(argument);
        _process = Process.Start(start)!;
        WaitUntilListening();
    }

    public int Port { get; }

    public string Endpoint => $"http://127.0.0.1:{Port}";

    /// <summary>
    /// Walks up from the test output folder until a folder contains Gallerel.sln, so tests must run
    /// from somewhere below the repository root.
    /// </summary>
    public static string RepositoryRoot
    {
        get
        {
            var directory = new DirectoryInfo(AppContext.BaseDirectory);
            while (!File.Exists(Path.Combine(directory.FullName, "Gallerel.sln")))
                directory = directory.Parent!;
            return directory.FullName;
        }
    }

    /// <summary>
    /// Binding to port 0 lets the operating system pick an unused port. The listener stops on
    /// return, so the port is free but not reserved when the script binds it.
    /// </summary>
    private static int FreePort()
    {
        using var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        return ((IPEndPoint)listener.LocalEndpoint).Port;
    }

    /// <summary>
    /// Tries a TCP connection up to 100 times, 100 ms apart, giving a script about ten seconds to
    /// start listening. After that, its stderr becomes the exception message.
    /// </summary>
    private void WaitUntilListening()
    {
        for (var attempt = 0; attempt < 100; attempt++)
        {
            try
            {
                using var client = new TcpClient("127.0.0.1", Port);
                return;
            }
            catch (SocketException)
            {
                Thread.Sleep(100);
            }
        }

        throw new InvalidOperationException($"The stand-in did not start: {_process.StandardError.ReadToEnd()}");
    }

    public void Dispose()
    {
        // Kills the whole process tree and waits for it to exit, so the script and any children
        // are gone once Dispose returns.
        _process.Kill(true);
        _process.WaitForExit();
        GC.SuppressFinalize(this);
    }
}

/// <summary>
/// The AWS stand-in, seeded with the test data, and the agent's clients pointed at it.
/// </summary>
public sealed class AwsStandIn : StandInProcess
{
    public AwsStandIn() : base("stubs/aws/aws_standin.py")
    {
        // seed.py is taken from the test output folder rather than the repository and gets the
        // endpoint as its only argument. A non-zero exit fails the fixture with the script's error
        // text.
        var seed = Process.Start(new ProcessStartInfo("python3", [Path.Combine(AppContext.BaseDirectory, "seed.py"), Endpoint]) { RedirectStandardError = true })!;
        seed.WaitForExit();
        if (seed.ExitCode != 0)
            throw new InvalidOperationException(seed.StandardError.ReadToEnd());
        // The variable is set for the whole test process, so it stays in effect for every test
        // that runs afterwards.
        Environment.SetEnvironmentVariable("AWS_ENDPOINT_URL", Endpoint);
    }
}

public sealed class LlmStandIn() : StandInProcess("stubs/llm/llm_standin.py", "llama3.2");

public sealed class WebApiStandIn() : StandInProcess("stubs/webapi/webapi_standin.py");

/// <summary>
/// xUnit creates one AwsStandIn for all classes in the "aws" collection and does not run those
/// classes in parallel, so they share the seeded data.
/// </summary>
[CollectionDefinition("aws")]
public class AwsCollection : ICollectionFixture<AwsStandIn>;

/// <summary>
/// Settings and HTTP helpers of the tests.
/// </summary>
public static class Agent
{
    /// <summary>
    /// Application names join the display name and the region with a slash; this default targets
    /// the Prod account in eu-west-1.
    /// </summary>
    public const string Application = "Prod/eu-west-1";

    /// <summary>
    /// Settings with the account "Prod" on the stand-in in eu-west-1 and eu-north-1, every service on.
    /// </summary>
    public static AgentFactory WithAccount(int intervalInSeconds = 3600, Action<JsonObject>? change = null) => new(settings =>
    {
        var monitoring = settings["Settings"]!["Monitoring"]!;
        // The default of 3600 seconds keeps a second cycle from running during a test. Tests that
        // change queues or settings while the agent runs pass 1.
        monitoring["IntervalInSeconds"] = intervalInSeconds;
        monitoring["Accounts"] = new JsonArray(new JsonObject
        {
            ["Enabled"] = true,
            ["DisplayName"] = "Prod",
            ["AccessKeyId"] = "test",
            ["SecretAccessKey"] = "test",
            ["Regions"] = new JsonArray(new JsonObject { ["Enabled"] = true, ["Name"] = "eu-west-1" }, new JsonObject { ["Enabled"] = true, ["Name"] = "eu-north-1" }),
            ["Sqs"] = new JsonObject { ["Enabled"] = true },
            ["Sns"] = new JsonObject { ["Enabled"] = true },
            ["EventBridge"] = new JsonObject { ["Enabled"] = true },
            ["Lambda"] = new JsonObject { ["Enabled"] = true },
            ["CloudWatchAlarms"] = new JsonObject { ["Enabled"] = true, ["InsufficientDataStatus"] = "Warning" }
        });
        // Runs after the account is in place, so change can adjust it through Account(settings).
        change?.Invoke(settings);
    });

    public static JsonObject Account(JsonObject settings) => settings["Settings"]!["Monitoring"]!["Accounts"]![0]!.AsObject();

    /// <summary>
    /// Every query value is escaped, so names with spaces such as "SQS Queue" survive. extra is
    /// appended raw and must start with "&amp;".
    /// </summary>
    public static async Task<HttpResponseMessage> GetAsync(HttpClient client, string action, string category, string resource, string application = Application, string extra = "")
        => await client.GetAsync($"Actions/{action}?categoryName={Uri.EscapeDataString(category)}&resourceName={Uri.EscapeDataString(resource)}&applicationName={Uri.EscapeDataString(application)}{extra}");

    /// <summary>
    /// The view model of a GET view.
    /// </summary>
    public static async Task<JsonElement> ViewAsync(HttpClient client, string action, string category, string resource, string application = Application, string extra = "")
    {
        var response = await GetAsync(client, action, category, resource, application, extra);
        var text = await response.Content.ReadAsStringAsync();
        Assert.True(response.IsSuccessStatusCode, text);
        return JsonDocument.Parse(text).RootElement.GetProperty("Collection").GetProperty("Items")[0].GetProperty("Data");
    }

    public static async Task<(HttpStatusCode Status, JsonElement Body)> PostAsync(HttpClient client, string route, string category, string resource, object data, string application = Application)
    {
        // The data object is serialized to a JSON string inside the envelope, so it travels
        // double-encoded. A reply that does not start with "{" is returned wrapped as a JSON
        // string element.
        var response = await client.PostAsJsonAsync($"Actions/{route}", new
        {
            categoryName = category,
            resourceName = resource,
            applicationName = application,
            data = JsonSerializer.Serialize(data)
        });
        var text = await response.Content.ReadAsStringAsync();
        return (response.StatusCode, text.StartsWith('{') ? JsonDocument.Parse(text).RootElement : JsonSerializer.SerializeToElement(text));
    }

    public static string Property(JsonElement view, string label)
        => view.GetProperty("Properties").EnumerateArray().First(p => p.GetProperty("Label").GetString() == label).GetProperty("Value").GetString()!;

    /// <summary>
    /// Polls the heartbeat until the condition holds on its resources.
    /// </summary>
    public static async Task<JsonElement> WaitForHeartbeatAsync(HttpClient client, Func<JsonElement, bool> condition, int seconds = 30)
    {
        // Polls at least once, 250 ms apart, until the condition holds or the deadline passes. On
        // timeout the test fails and shows the last resources.
        var until = DateTime.UtcNow.AddSeconds(seconds);
        JsonElement resources;
        do
        {
            resources = JsonDocument.Parse(await client.GetStringAsync("Heartbeat")).RootElement.GetProperty("Resources");
            if (condition(resources))
                return resources;
            await Task.Delay(250);
        }
        while (DateTime.UtcNow < until);

        Assert.Fail($"The heartbeat did not reach the expected state: {resources}");
        return resources;
    }

    public static JsonElement? Find(JsonElement resources, string name, string application = Application)
        => resources.EnumerateArray().Where(r => r.GetProperty("Name").GetString() == name && r.GetProperty("Application").GetString() == application).Cast<JsonElement?>().FirstOrDefault();
}
