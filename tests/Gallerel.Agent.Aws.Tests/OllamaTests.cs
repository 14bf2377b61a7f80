/*
 * Starts the agent with Ollama as AI provider, pointed at the LlmStandIn shared by this class's
 * tests. The tests then drive the chat client returned by the agent's IChatClientFactory through
 * plain and streamed prompts and a tool call. They also check how errors from the server, or from
 * the factory itself, surface.
 */
using System.Text.Json.Nodes;
using Gallerel.Agent.Aws.Extensions;
using Microsoft.Extensions.AI;
using Microsoft.Extensions.DependencyInjection;
using OllamaSharp;

namespace Gallerel.Agent.Aws.Tests;

public class OllamaTests : IClassFixture<LlmStandIn>
{
    private readonly LlmStandIn _llm;

    public OllamaTests(LlmStandIn llm) => _llm = llm;

    /// <summary>
    /// Writes only the AiDiagnostics section: Enabled false, the Ollama provider, the given
    /// endpoint, and a model that defaults to the one LlmStandIn is started with.
    /// </summary>
    private AgentFactory AgentWith(string endpoint, string model = "llama3.2") => new(settings => settings["AiDiagnostics"] = new JsonObject
    {
        ["Enabled"] = false,
        ["Provider"] = "Ollama",
        ["Endpoint"] = endpoint,
        ["DeploymentOrModel"] = model
    });

    /// <summary>
    /// Creates an HTTP client first so the agent is running, then resolves the chat-client factory.
    /// Any exception from GetChatClient, such as the missing endpoint, surfaces from this call.
    /// </summary>
    private static IChatClient ChatClient(AgentFactory agent)
    {
        using var client = agent.CreateClient();
        return agent.Services.GetRequiredService<IChatClientFactory>().GetChatClient();
    }

    [Fact]
    public async Task Prompt_GetsTheServersAnswerStreamedAndNot()
    {
        using var agent = AgentWith(_llm.Endpoint + "/");
        using var chat = ChatClient(agent);

        var response = await chat.GetResponseAsync("hello there");
        var streamed = await chat.GetStreamingResponseAsync("hello there").ToChatResponseAsync();

        Assert.Equal("You said: hello there", response.Text);
        Assert.Equal("You said: hello there", streamed.Text);
        Assert.Equal(ChatFinishReason.Stop, streamed.FinishReason);
        Assert.NotNull(response.Usage?.OutputTokenCount);
    }

    [Fact]
    public async Task Tool_IsCalledOnceAndItsResultReachesTheAnswer()
    {
        using var agent = AgentWith(_llm.Endpoint + "/");
        using var chat = ChatClient(agent);
        var calls = 0;
        var measure = AIFunctionFactory.Create((string text) => { calls++; return $"{text.Length} characters"; }, "measure", "Measures a text");

        var response = await chat.GetResponseAsync("count me", new ChatOptions { Tools = [measure] });

        Assert.Equal(1, calls);
        // "count me" has 8 characters, so the tool result "8 characters" has to reach the final
        // text. calls equal to 1 shows the tool ran exactly once.
        Assert.Contains("8 characters", response.Text);
        Assert.StartsWith("The tool measure returned", response.Text);
    }

    [Fact]
    public async Task Errors_CarryTheServersTextOrTheFactorysOwn()
    {
        using var unknownModel = AgentWith(_llm.Endpoint + "/", "no-such-model");
        using var chat = ChatClient(unknownModel);
        using var noEndpoint = AgentWith("");

        var error = await Assert.ThrowsAsync<OllamaException>(() => chat.GetResponseAsync("hi"));
        var streamError = await Assert.ThrowsAsync<OllamaException>(async () => await chat.GetStreamingResponseAsync("hi").ToChatResponseAsync());
        // With an empty endpoint the failure comes from the factory, before any request is sent.
        var missing = Assert.Throws<InvalidOperationException>(() => ChatClient(noEndpoint));

        Assert.Equal("model \"no-such-model\" not found, try pulling it first", error.Message);
        Assert.Equal(error.Message, streamError.Message);
        Assert.Equal("Endpoint is required for Ollama provider", missing.Message);
    }
}
