/*
 * Stand-in for AWSSDK.Account: ListRegions, sent in the REST-JSON protocol (POST /listRegions) to the
 * global endpoint, signing name "account", signed for us-east-1.
 */
using System.Text.Json;
using Amazon.Account.Model;
using Amazon.Replacement;
using Amazon.Runtime;

namespace Amazon.Account
{
    public class AmazonAccountConfig : ServiceConfig;

    public interface IAmazonAccount : IDisposable
    {
        /// <summary>
        /// Only ListRegionsAsync is declared, while the SDK's IAmazonAccount also has
        /// GetContactInformationAsync, GetAlternateContactAsync and other operations.
        /// </summary>
        Task<ListRegionsResponse> ListRegionsAsync(ListRegionsRequest request, CancellationToken cancellationToken = default);
    }

    public class AmazonAccountClient(AWSCredentials? credentials, AmazonAccountConfig config)
        : ServiceClient(credentials, config, "account", "us-east-1"), IAmazonAccount
    {
        public async Task<ListRegionsResponse> ListRegionsAsync(ListRegionsRequest request, CancellationToken cancellationToken = default)
            => (await RestCallAsync<ListRegionsResponse>(HttpMethod.Post, "/listRegions", JsonSerializer.Serialize(request, Json), null, cancellationToken).ConfigureAwait(false)).Response;
    }
}

namespace Amazon.Account.Model
{
    public class ListRegionsRequest : AmazonWebServiceRequest
    {
        public int? MaxResults { get; set; }
        public string? NextToken { get; set; }
        public List<string>? RegionOptStatusContains { get; set; }
    }

    public class Region
    {
        public string? RegionName { get; set; }
    }

    public class ListRegionsResponse : AmazonWebServiceResponse
    {
        public List<Region>? Regions { get; set; }
        public string? NextToken { get; set; }
    }
}
