using Microsoft.AspNetCore.Mvc;
using Gallerel.Libraries.Agent.Dtos.Monitoring;

namespace Gallerel.Agent.Aws.Controllers
{
    /// <summary>
    /// Action definitions for AWS resources.
    /// </summary>
    public partial class ActionsController
    {
        /// <summary>
        /// Custom actions for AWS resources
        /// </summary>
        public static readonly IReadOnlyList<AwsCustomAction> CustomActions =
        [
            new("SQS Queue", nameof(PurgeQueue), "6924E552-57CB-4702-AA56-AB9B673224F8", "Purge", "Delete every message on the queue. This cannot be undone", "POST"),
            new("SQS Dead-Letter Queue", nameof(PurgeQueue), "11D1C651-D0D3-4774-B62E-77BC43DC1AED", "Purge", "Delete every message on the dead-letter queue. This cannot be undone", "POST"),
            new("SQS Dead-Letter Queue", nameof(StartRedrive), "772EBD4B-8A0B-49FB-B7DA-00F19736D37F", "Start redrive", "Move the messages on the dead-letter queue back to their source queues", "GET"),
            new("EventBridge Rule", nameof(EnableRule), "F94498FD-DEA1-43E8-9260-8A8D95E1A2E0", "Enable rule", "Enable the rule", "GET"),
            new("EventBridge Rule", nameof(DisableRule), "3209D9B3-B4BB-4129-AEE9-920A864927A9", "Disable rule", "Disable the rule", "GET"),
            new("CloudWatch Alarm", nameof(EnableAlarmActions), "7A9EDDDB-2CC4-46AC-BE58-170CC0D29F71", "Enable alarm", "Enable the alarm: it notifies and runs its actions again when its state changes", "GET"),
            new("CloudWatch Alarm", nameof(DisableAlarmActions), "309B66D2-62FF-45AE-9E04-682DCD158AFE", "Disable alarm", "Disable the alarm: it no longer notifies or runs its actions when its state changes. Its state is still evaluated", "GET")
        ];
    }
}
