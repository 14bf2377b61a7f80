/*
 * Sends chat conversations to an Ollama server's api/chat endpoint and maps the answers back into
 * Microsoft.Extensions.AI types. Both response methods build a ChatRequest through
 * AbstractionMapper and post it through the shared SendAsync, which adds custom headers and turns
 * a failed status into an OllamaException. They then decode ChatDoneResponseStream JSON, either
 * once for the whole answer or line by line as newline-delimited chunks when streaming. An error
 * field inside a successful body is also raised as OllamaException. The instance owns its
 * HttpClient and releases it in Dispose.
 */
using System.Net.Http.Headers;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.Json;
using Microsoft.Extensions.AI;
using OllamaSharp.MicrosoftAi;
using OllamaSharp.Models;
using OllamaSharp.Models.Chat;

namespace OllamaSharp;

/// <summary>
/// Client of an Ollama server's chat API, as a Microsoft.Extensions.AI chat client.
/// </summary>
public class OllamaApiClient : IChatClient
{
    private readonly HttpClient _client;

    public OllamaApiClient(Uri uri, string defaultModel = "")
    {
        // An infinite timeout keeps long generations and streams from being cut off by
        // HttpClient's default 100-second limit, so only the cancellation token can stop a call.
        _client = new HttpClient { BaseAddress = uri, Timeout = Timeout.InfiniteTimeSpan };
        SelectedModel = defaultModel;
    }

    /// <summary>
    /// The model used when the chat options name none.
    /// </summary>
    public string SelectedModel { get; set; }

    public async Task<ChatResponse> GetResponseAsync(IEnumerable<ChatMessage> messages, ChatOptions? options = null, CancellationToken cancellationToken = default)
    {
        var request = AbstractionMapper.ToChatRequest(messages, options, SelectedModel, stream: false);
        // ResponseContentRead buffers the whole body before returning, so the text read next is
        // already complete.
        using var response = await SendAsync(request, HttpCompletionOption.ResponseContentRead, cancellationToken).ConfigureAwait(false);
        var text = await response.Content.ReadAsStringAsync(cancellationToken).ConfigureAwait(false);
        var done = JsonSerializer.Deserialize(text, JsonSourceGenerationContext.Default.ChatDoneResponseStream)
            ?? throw new OllamaException("The server answered with no chat response.");
        // A success status can still carry an error field in the body, so it is checked before
        // mapping.
        ThrowOnError(done.Error);
        return AbstractionMapper.ToChatResponse(done);
    }

    public async IAsyncEnumerable<ChatResponseUpdate> GetStreamingResponseAsync(IEnumerable<ChatMessage> messages, ChatOptions? options = null, [EnumeratorCancellation] CancellationToken cancellationToken = default)
    {
        var request = AbstractionMapper.ToChatRequest(messages, options, SelectedModel, stream: true);
        // ResponseHeadersRead returns as soon as the headers arrive, so chunks are yielded while
        // the body is still arriving; the response and reader live until the enumeration ends or
        // is disposed.
        using var response = await SendAsync(request, HttpCompletionOption.ResponseHeadersRead, cancellationToken).ConfigureAwait(false);
        using var reader = new StreamReader(await response.Content.ReadAsStreamAsync(cancellationToken).ConfigureAwait(false));

        // One pair of ids is shared by every update of this call so consumers can group them into
        // one response and message; "N" gives 32 hex digits without hyphens.
        var responseId = Guid.NewGuid().ToString("N");
        var messageId = Guid.NewGuid().ToString("N");
        // ReadLineAsync returns null at the end of the stream, which ends the loop even if no done
        // chunk came.
        while (await reader.ReadLineAsync(cancellationToken).ConfigureAwait(false) is { } line)
        {
            if (string.IsNullOrWhiteSpace(line))
                continue;

            var chunk = JsonSerializer.Deserialize(line, JsonSourceGenerationContext.Default.ChatDoneResponseStream);
            // Deserialize gives null only for a line holding the JSON literal null.
            if (chunk == null)
                continue;
            ThrowOnError(chunk.Error);
            yield return AbstractionMapper.ToChatResponseUpdate(chunk, responseId, messageId);
            // The done chunk is yielded first and then ends the enumeration, even if more lines
            // follow.
            if (chunk.Done)
                yield break;
        }
    }

    public object? GetService(Type serviceType, object? serviceKey = null)
    {
        // Keyed lookups are not supported, so any key yields null.
        if (serviceKey != null)
            return null;
        if (serviceType == typeof(ChatClientMetadata))
            return new ChatClientMetadata("ollama", _client.BaseAddress, SelectedModel);
        // Returns the client for its own type or any base type or interface it implements, such as
        // IChatClient.
        return serviceType.IsInstanceOfType(this) ? this : null;
    }

    public void Dispose()
    {
        _client.Dispose();
        GC.SuppressFinalize(this);
    }

    private async Task<HttpResponseMessage> SendAsync(ChatRequest request, HttpCompletionOption completion, CancellationToken cancellationToken)
    {
        var body = JsonSerializer.Serialize(request, JsonSourceGenerationContext.Default.ChatRequest);
        using var message = new HttpRequestMessage(HttpMethod.Post, "api/chat")
        {
            Content = new StringContent(body, Encoding.UTF8, "application/json")
        };
        // TryAddWithoutValidation skips format checks; a name that belongs on content headers,
        // such as Content-Type, makes it return false, and that header is not sent.
        foreach (var header in request.CustomHeaders)
            message.Headers.TryAddWithoutValidation(header.Key, header.Value);
        // Added after the custom headers, so a custom Accept value gets application/json appended
        // rather than replaced.
        message.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));

        var response = await _client.SendAsync(message, completion, cancellationToken).ConfigureAwait(false);
        if (response.IsSuccessStatusCode)
            return response;

        // On failure the caller never receives the response, so it is disposed here.
        using (response)
        {
            var text = await response.Content.ReadAsStringAsync(cancellationToken).ConfigureAwait(false);
            string? error = null;
            // The error body may be plain text, so a JsonException falls through to the generic
            // message.
            try
            {
                error = JsonSerializer.Deserialize(text, JsonSourceGenerationContext.Default.ErrorResponse)?.Message;
            }
            catch (JsonException)
            {
            }

            // A 404 with body "not found" gives "The server answered 404 Not Found: not found"; a
            // body of {"error":"model missing"} gives just "model missing".
            throw new OllamaException(error ?? $"The server answered {(int)response.StatusCode} {response.ReasonPhrase}: {text}");
        }
    }

    private static void ThrowOnError(string? error)
    {
        // Null and empty both mean no error.
        if (!string.IsNullOrEmpty(error))
            throw new OllamaException(error);
    }
}

/// <summary>
/// An error the server reported.
/// </summary>
public class OllamaException(string message) : Exception(message);
