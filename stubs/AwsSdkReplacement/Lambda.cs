/*
 * Stand-in for AWSSDK.Lambda: the client, requests, responses and constants the agent uses, sent in
 * the REST-JSON protocol of the 2015-03-31 API, signing name "lambda".
 */
using System.Text;
using Amazon.Lambda.Model;
using Amazon.Replacement;
using Amazon.Runtime;

namespace Amazon.Lambda
{
    public class InvocationType(string value) : ConstantClass(value)
    {
        /// <summary>
        /// Only RequestResponse is defined; the SDK's InvocationType also has Event and DryRun.
        /// </summary>
        public static readonly InvocationType RequestResponse = new("RequestResponse");
    }

    public class LogType(string value) : ConstantClass(value)
    {
        /// <summary>
        /// Only Tail is defined; the SDK's LogType also has None.
        /// </summary>
        public static readonly LogType Tail = new("Tail");
    }

    public class State(string value) : ConstantClass(value);

    public class LastUpdateStatus(string value) : ConstantClass(value);

    public class Runtime(string value) : ConstantClass(value);

    public class PackageType(string value) : ConstantClass(value);

    public class AmazonLambdaConfig : ServiceConfig;

    /// <summary>
    /// Three operations only, out of the many the SDK's IAmazonLambda declares.
    /// </summary>
    public interface IAmazonLambda : IDisposable
    {
        Task<ListFunctionsResponse> ListFunctionsAsync(ListFunctionsRequest request, CancellationToken cancellationToken = default);

        Task<GetFunctionConfigurationResponse> GetFunctionConfigurationAsync(GetFunctionConfigurationRequest request, CancellationToken cancellationToken = default);

        Task<InvokeResponse> InvokeAsync(InvokeRequest request, CancellationToken cancellationToken = default);
    }

    public class AmazonLambdaClient(AWSCredentials? credentials, AmazonLambdaConfig config)
        : ServiceClient(credentials, config, "lambda"), IAmazonLambda
    {
        public async Task<ListFunctionsResponse> ListFunctionsAsync(ListFunctionsRequest request, CancellationToken cancellationToken = default)
        {
            var query = string.IsNullOrEmpty(request.Marker) ? string.Empty : "?Marker=" + Path(request.Marker);
            return (await RestCallAsync<ListFunctionsResponse>(HttpMethod.Get, "/2015-03-31/functions/" + query, null, null, cancellationToken).ConfigureAwait(false)).Response;
        }

        public async Task<GetFunctionConfigurationResponse> GetFunctionConfigurationAsync(GetFunctionConfigurationRequest request, CancellationToken cancellationToken = default)
            => (await RestCallAsync<GetFunctionConfigurationResponse>(HttpMethod.Get, $"/2015-03-31/functions/{Path(request.FunctionName ?? string.Empty)}/configuration", null, null, cancellationToken).ConfigureAwait(false)).Response;

        public async Task<InvokeResponse> InvokeAsync(InvokeRequest request, CancellationToken cancellationToken = default)
        {
            var headers = new Dictionary<string, string>();
            if (request.InvocationType != null)
                headers["X-Amz-Invocation-Type"] = request.InvocationType.Value;
            if (request.LogType != null)
                headers["X-Amz-Log-Type"] = request.LogType.Value;

            var (response, raw) = await RestCallAsync<InvokeResponse>(HttpMethod.Post, $"/2015-03-31/functions/{Path(request.FunctionName ?? string.Empty)}/invocations",
                request.Payload ?? string.Empty, headers, cancellationToken, rawBody: true).ConfigureAwait(false);
            using (raw)
            {
                response.Payload = new MemoryStream(await raw.Content.ReadAsByteArrayAsync(cancellationToken).ConfigureAwait(false));
                response.StatusCode = (int)raw.StatusCode;
                response.FunctionError = raw.Headers.TryGetValues("X-Amz-Function-Error", out var error) ? error.First() : null;
                response.LogResult = raw.Headers.TryGetValues("X-Amz-Log-Result", out var log) ? log.First() : null;
            }

            return response;
        }
    }
}

namespace Amazon.Lambda.Model
{
    public class DeadLetterConfig
    {
        public string? TargetArn { get; set; }
    }

    /// <summary>
    /// Only FunctionName and Timeout, while the SDK's FunctionConfiguration carries Runtime,
    /// Handler, MemorySize and more for each listed function.
    /// </summary>
    public class FunctionConfiguration
    {
        public string? FunctionName { get; set; }
        public int? Timeout { get; set; }
    }

    public class ListFunctionsRequest : AmazonWebServiceRequest
    {
        /// <summary>
        /// Marker is the only paging field; the SDK's request also has MaxItems, FunctionVersion
        /// and MasterRegion.
        /// </summary>
        public string? Marker { get; set; }
    }

    public class ListFunctionsResponse : AmazonWebServiceResponse
    {
        public List<FunctionConfiguration>? Functions { get; set; }
        public string? NextMarker { get; set; }
    }

    public class GetFunctionConfigurationRequest : AmazonWebServiceRequest
    {
        public string? FunctionName { get; set; }
    }

    public class GetFunctionConfigurationResponse : AmazonWebServiceResponse
    {
        public string? FunctionName { get; set; }
        public string? FunctionArn { get; set; }
        public Amazon.Lambda.Runtime? Runtime { get; set; }
        public PackageType? PackageType { get; set; }
        public string? Handler { get; set; }
        public int? MemorySize { get; set; }
        public int? Timeout { get; set; }
        public string? LastModified { get; set; }
        public string? Description { get; set; }
        public State? State { get; set; }
        public string? StateReason { get; set; }
        public LastUpdateStatus? LastUpdateStatus { get; set; }
        public string? LastUpdateStatusReason { get; set; }
        public DeadLetterConfig? DeadLetterConfig { get; set; }
    }

    public class InvokeRequest : AmazonWebServiceRequest
    {
        public string? FunctionName { get; set; }
        public InvocationType? InvocationType { get; set; }
        public LogType? LogType { get; set; }
        public string? Payload { get; set; }
    }

    public class InvokeResponse : AmazonWebServiceResponse
    {
        public int StatusCode { get; set; }
        public string? FunctionError { get; set; }
        public string? LogResult { get; set; }
        public MemoryStream? Payload { get; set; }
    }
}
