/*
 * Checks two read-only endpoints of an agent started with default settings. Actions lists a
 * category's actions by name and answers an unknown category with an empty array. Heartbeat echoes
 * the configured environment under Source.
 */
using System.Text.Json;

namespace Gallerel.Agent.Aws.Tests;

public class LibraryTests
{
    [Fact]
    public async Task Actions_ListsTheGeneratedAndCustomActionsOfACategory()
    {
        using var agent = new AgentFactory();
        using var client = agent.CreateClient();

        // The category name holds a space, so it is sent percent-encoded. GetStringAsync throws on
        // a failure status, so the second request also shows that an unknown name succeeds with an
        // empty list.
        var actions = JsonDocument.Parse(await client.GetStringAsync("Actions?categoryName=SQS%20Dead-Letter%20Queue")).RootElement;
        var unknown = JsonDocument.Parse(await client.GetStringAsync("Actions?categoryName=Nope")).RootElement;

        Assert.Equal(
            ["Details", "Edit", "Messages", "PurgeQueue", "StartRedrive"],
            actions.EnumerateArray().Select(a => a.GetProperty("Name").GetString()));
        // In the asserted order, index 3 is PurgeQueue, so its fixed action id and POST method are
        // checked.
        Assert.Equal("11d1c651-d0d3-4774-b62e-77bc43dc1aed", actions[3].GetProperty("ActionId").GetString());
        Assert.Equal("POST", actions[3].GetProperty("Method").GetString());
        Assert.Equal(0, unknown.GetArrayLength());
    }

    [Fact]
    public async Task Heartbeat_ReportsTheSourceInformation()
    {
        using var agent = new AgentFactory(settings => settings["Environment"] = "Staging");
        using var client = agent.CreateClient();

        var source = JsonDocument.Parse(await client.GetStringAsync("Heartbeat")).RootElement.GetProperty("Source");

        Assert.Equal("AWS", source.GetProperty("AgentType").GetString());
        Assert.Equal("Staging", source.GetProperty("Environment").GetString());
    }
}
