/*
 * Gathers streamed chat response updates by handing each to one builder, then returns the
 * builder's merged result.
 */
using Microsoft.Extensions.AI;
using OllamaSharp.AsyncEnumerableExtensions;

namespace OllamaSharp.MicrosoftAi;

class StreamingChatCompletionUpdateAppender : IAppender<ChatResponseUpdate, ChatResponseUpdate>
{
    /// <summary>
    /// Holds state across calls, so each appender instance serves a single stream.
    /// </summary>
    private readonly ChatResponseUpdateBuilder _messageBuilder = new();

    public void Append(ChatResponseUpdate item) => _messageBuilder.Append(item);

    public ChatResponseUpdate Complete() => _messageBuilder.Complete();
}
