using Microsoft.AspNetCore.Mvc;
using Gallerel.Libraries.Agent.Dtos.Actions;
using Gallerel.Libraries.Agent.Dtos.ApiCollection;

namespace Gallerel.Agent.Aws.Controllers
{
    /// <summary>
    /// The generated Save route: each category saves through savethresholds, so a category or a value
    /// that savethresholds rejects is rejected here too.
    /// </summary>
    public partial class ActionsController
    {
        protected override Task<object> SaveAIDiagnosticsAsync(ActionPostRequestDto data) => SaveThroughThresholdsAsync(data);

        protected override Task<object> SaveAWSAccountAsync(ActionPostRequestDto data) => SaveThroughThresholdsAsync(data);

        protected override Task<object> SaveCloudWatchAlarmAsync(ActionPostRequestDto data) => SaveThroughThresholdsAsync(data);

        protected override Task<object> SaveEventBridgeRuleAsync(ActionPostRequestDto data) => SaveThroughThresholdsAsync(data);

        protected override Task<object> SaveLambdaFunctionAsync(ActionPostRequestDto data) => SaveThroughThresholdsAsync(data);

        protected override Task<object> SaveSNSTopicAsync(ActionPostRequestDto data) => SaveThroughThresholdsAsync(data);

        protected override Task<object> SaveSQSDeadLetterQueueAsync(ActionPostRequestDto data) => SaveThroughThresholdsAsync(data);

        protected override Task<object> SaveSQSQueueAsync(ActionPostRequestDto data) => SaveThroughThresholdsAsync(data);

        /// <summary>
        /// Runs savethresholds and gives its AwsActionResult; its error answer is thrown with its text.
        /// </summary>
        private async Task<object> SaveThroughThresholdsAsync(ActionPostRequestDto data)
        {
            var result = (await SaveThresholds(data)).Result as ObjectResult;
            var collection = (result?.Value as ApiCollectionDto)?.Collection;
            if (result?.StatusCode >= 400 || collection == null || collection.Items.Count == 0)
            {
                throw collection?.Error is { } error
                    ? new ArgumentException($"{error.Title}: {error.Message}")
                    : new InvalidOperationException(result?.Value?.ToString());
            }

            return collection.Items[0].Data!;
        }
    }
}
