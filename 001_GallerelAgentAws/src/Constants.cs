/*
 * Composite format strings for health messages, grouped by resource type. Callers fill the
 * numbered placeholders in order, so changing how many placeholders a message has, or what order
 * they come in, breaks every caller that formats it with a fixed set of arguments. Error and
 * Warning pairs differ only in the level they name.
 */
namespace Gallerel.Agent.Aws;

/// <summary>
/// Constants used in the AWS Agent.
/// </summary>
public static class Constants
{
    /// <summary>
    /// Error messages returned when a monitored AWS resource fails a health check.
    /// </summary>
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Design", "CA1034:Nested types should not be visible", Justification = "Organizes the error messages under the agent's constants.")]
    public static class ErrorMessages
    {
        // Account
        public const string ACCOUNT_NO_REGIONS = "No region is enabled for this account, so nothing is monitored. Enable a region in the Remote Configuration, or remove all regions to monitor every region that is enabled in AWS";
        /// <summary>
        /// {0} is the failure text from the region lookup.
        /// </summary>
        public const string ACCOUNT_REGION_DISCOVERY_FAILED = "The regions of this account could not be read from AWS, so nothing is monitored: {0}. Check the credentials and the account:ListRegions permission, or list the regions in the Remote Configuration";
        /// <summary>
        /// {0} is the sign-in failure text.
        /// </summary>
        public const string ACCOUNT_CREDENTIALS_FAILED = "Could not sign in to AWS with the configured credentials: {0}";
        /// <summary>
        /// {0} is the account the credentials resolve to, and {1} is the configured account id.
        /// </summary>
        public const string ACCOUNT_ID_MISMATCH = "The credentials belong to account {0}, but the configured account id is {1}";
        /// <summary>
        /// {0} is the region name, and {1} is the failure text.
        /// </summary>
        public const string ACCOUNT_REGION_UNREACHABLE = "Region '{0}' cannot be reached: {1}";

        // SQS queue and SQS dead-letter queue
        public const string SQS_MESSAGE_COUNT_ERROR = "The queue holds {0} message(s), which reaches the Error threshold of {1}";
        /// <summary>
        /// {0} is the current message count, and {1} is the threshold.
        /// </summary>
        public const string SQS_MESSAGE_COUNT_WARNING = "The queue holds {0} message(s), which reaches the Warning threshold of {1}";
        /// <summary>
        /// {0} is the age of the oldest message in seconds, and {1} is the threshold in seconds.
        /// </summary>
        public const string SQS_OLDEST_MESSAGE_AGE_ERROR = "The oldest message has waited {0} second(s), which reaches the Error threshold of {1}";
        public const string SQS_OLDEST_MESSAGE_AGE_WARNING = "The oldest message has waited {0} second(s), which reaches the Warning threshold of {1}";
        /// <summary>
        /// Same placeholders as the queue count messages, worded for a dead-letter queue.
        /// </summary>
        public const string SQS_DLQ_MESSAGE_COUNT_ERROR = "The dead-letter queue holds {0} message(s), which reaches the Error threshold of {1}";
        public const string SQS_DLQ_MESSAGE_COUNT_WARNING = "The dead-letter queue holds {0} message(s), which reaches the Warning threshold of {1}";

        // SNS topic
        public const string SNS_FAILED_NOTIFICATIONS_ERROR = "{0} notification(s) failed, which reaches the Error threshold of {1}";
        /// <summary>
        /// {0} is the number of failed notifications, and {1} is the threshold.
        /// </summary>
        public const string SNS_FAILED_NOTIFICATIONS_WARNING = "{0} notification(s) failed, which reaches the Warning threshold of {1}";
        /// <summary>
        /// {0} is the number of subscriptions still awaiting confirmation.
        /// </summary>
        public const string SNS_SUBSCRIPTIONS_PENDING = "{0} subscription(s) are pending confirmation";
        /// <summary>
        /// Takes no placeholder.
        /// </summary>
        public const string SNS_NO_SUBSCRIPTIONS = "The topic has no subscriptions";

        // EventBridge rule
        public const string EVENTBRIDGE_RULE_DISABLED = "The rule is not enabled (state {0})";
        /// <summary>
        /// Failed invocations have only an Error message, while throttling and dead-letter delivery
        /// have only Warning messages.
        /// </summary>
        public const string EVENTBRIDGE_FAILED_INVOCATIONS = "{0} invocation(s) failed, which reaches the Error threshold of {1}";
        public const string EVENTBRIDGE_THROTTLED = "The rule was throttled {0} time(s), which reaches the Warning threshold of {1}";
        public const string EVENTBRIDGE_SENT_TO_DLQ = "{0} invocation(s) were sent to a dead-letter queue, which reaches the Warning threshold of {1}";

        // Lambda function
        public const string LAMBDA_STATE = "The function is in state {0}{1}";
        /// <summary>
        /// In LAMBDA_STATE, {1} follows the state with no separator, so the caller supplies any
        /// punctuation. For example, "Failed" and ": timeout" give "in state Failed: timeout", and
        /// an empty {1} ends the message at the state. {0} of this message works the same way.
        /// </summary>
        public const string LAMBDA_LAST_UPDATE_FAILED = "The last update of the function failed{0}";
        /// <summary>
        /// {0} is the error count, {1} the invocation count, and {2} the threshold.
        /// </summary>
        public const string LAMBDA_ERRORS_ERROR = "{0} error(s) in {1} invocation(s), which reaches the Error threshold of {2}";
        public const string LAMBDA_ERRORS_WARNING = "{0} error(s) in {1} invocation(s), which reaches the Warning threshold of {2}";
        /// <summary>
        /// {0} is the throttled count, and {1} is the threshold.
        /// </summary>
        public const string LAMBDA_THROTTLES = "{0} invocation(s) were throttled, which reaches the Warning threshold of {1}";
        /// <summary>
        /// {0} is the count of undelivered events, and {1} is the threshold.
        /// </summary>
        public const string LAMBDA_DEAD_LETTER_ERRORS = "{0} event(s) could not be delivered to the dead-letter queue, which reaches the Warning threshold of {1}";
        /// <summary>
        /// {0} is the longest duration in ms, {1} its share of the timeout, {2} the timeout in
        /// seconds, and {3} the threshold percentage. For example, a 2700 ms run against a 3 second
        /// timeout gives 90.
        /// </summary>
        public const string LAMBDA_DURATION = "The longest run took {0} ms, {1}% of the {2} second timeout, which reaches the Warning threshold of {3}%";

        // CloudWatch alarm
        public const string CLOUDWATCH_ALARM = "The alarm is in the ALARM state: {0}";
        /// <summary>
        /// {0} is the alarm's current state.
        /// </summary>
        public const string CLOUDWATCH_ALARM_DISABLED = "The alarm is disabled: its actions are switched off in AWS, so it does not notify or run its actions (state {0})";
        /// <summary>
        /// {0} is the explanation text placed after the state.
        /// </summary>
        public const string CLOUDWATCH_INSUFFICIENT_DATA = "The alarm is in the INSUFFICIENT_DATA state: {0}";
    }
}
