namespace Gallerel.Agent.Aws.DataPipelines.Account.Monitoring.Models;

/// <summary>
/// Carries the account monitoring result from the collector to the back-end.
/// </summary>
public class AccountMonitoringUnionType : AwsMonitoringUnionTypeBase<AccountData>;
