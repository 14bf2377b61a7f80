// Declares the Save methods that the generated Save actions of ActionsControllerGenerated.g.cs call.
namespace Gallerel.SourceGenerators.ActionControllerBase
{
    public abstract partial class ActionsControllerGenerated
    {
        #region Save abstract method definitions

        /// <summary>
        /// SaveAIDiagnosticsAsync - save the settings of an 'AI Diagnostics' resource.
        /// </summary>
        protected abstract System.Threading.Tasks.Task<object> SaveAIDiagnosticsAsync(Gallerel.Libraries.Agent.Dtos.Actions.ActionPostRequestDto data);

        /// <summary>
        /// SaveAWSAccountAsync - save the settings of an 'AWS Account' resource.
        /// </summary>
        protected abstract System.Threading.Tasks.Task<object> SaveAWSAccountAsync(Gallerel.Libraries.Agent.Dtos.Actions.ActionPostRequestDto data);

        /// <summary>
        /// SaveCloudWatchAlarmAsync - save the settings of a 'CloudWatch Alarm' resource.
        /// </summary>
        protected abstract System.Threading.Tasks.Task<object> SaveCloudWatchAlarmAsync(Gallerel.Libraries.Agent.Dtos.Actions.ActionPostRequestDto data);

        /// <summary>
        /// SaveEventBridgeRuleAsync - save the settings of an 'EventBridge Rule' resource.
        /// </summary>
        protected abstract System.Threading.Tasks.Task<object> SaveEventBridgeRuleAsync(Gallerel.Libraries.Agent.Dtos.Actions.ActionPostRequestDto data);

        /// <summary>
        /// SaveLambdaFunctionAsync - save the settings of a 'Lambda Function' resource.
        /// </summary>
        protected abstract System.Threading.Tasks.Task<object> SaveLambdaFunctionAsync(Gallerel.Libraries.Agent.Dtos.Actions.ActionPostRequestDto data);

        /// <summary>
        /// SaveSNSTopicAsync - save the settings of an 'SNS Topic' resource.
        /// </summary>
        protected abstract System.Threading.Tasks.Task<object> SaveSNSTopicAsync(Gallerel.Libraries.Agent.Dtos.Actions.ActionPostRequestDto data);

        /// <summary>
        /// SaveSQSDeadLetterQueueAsync - save the settings of an 'SQS Dead-Letter Queue' resource.
        /// </summary>
        protected abstract System.Threading.Tasks.Task<object> SaveSQSDeadLetterQueueAsync(Gallerel.Libraries.Agent.Dtos.Actions.ActionPostRequestDto data);

        /// <summary>
        /// SaveSQSQueueAsync - save the settings of an 'SQS Queue' resource.
        /// </summary>
        protected abstract System.Threading.Tasks.Task<object> SaveSQSQueueAsync(Gallerel.Libraries.Agent.Dtos.Actions.ActionPostRequestDto data);

        #endregion
    }
}
