/*
 * Starts the agent with a custom environment and version, then checks the README.txt it writes
 * into the content root for agent type, environment, version, service address and connection JSON.
 */
namespace Gallerel.Agent.Aws.Tests;

public class StartTests
{
    [Fact]
    public async Task Start_WritesReadMeWithTheAdvertisedConnection()
    {
        using var agent = new AgentFactory(settings =>
        {
            settings["Environment"] = "Test";
            // This version replaces the shipped one and is what the README must report.
            settings["Version"] = "9.1.0";
        });
        using var client = agent.CreateClient();

        var readMe = await File.ReadAllTextAsync(Path.Combine(AgentFactory.ContentRoot, "README.txt"));

        Assert.Contains("Agent Type:           'Gallerel.Agent.Aws'", readMe);
        Assert.Contains("Environment:          'Test'", readMe);
        Assert.Contains("Version:              '9.1.0'", readMe);
        Assert.Contains("Service URI:           http://localhost:8000", readMe);
        Assert.Contains("\"Uri\":\"http://localhost:8000\",\"XApiKey\":\"00000000-0000-0000-0000-000000000000\"", readMe);
    }
}
