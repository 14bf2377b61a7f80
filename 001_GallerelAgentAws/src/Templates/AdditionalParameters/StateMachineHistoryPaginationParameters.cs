namespace Gallerel.Agent.Aws.Templates.AdditionalParameters;


using Microsoft.AspNetCore.Mvc;

using Gallerel.Agent.Core;

/// <summary>
/// Defines additional parameters for retrieving paginated history data for a Step Functions state machine within the
/// Gallerel agent.
/// </summary>
/// <remarks>Use this class to specify the page number and status filter when requesting execution history for a
/// Step Functions state machine. The <see cref="Page"/> property controls which page of results is retrieved, while
/// <see cref="Status"/> allows filtering the results by execution status. This is typically used in API requests where
/// parameters are bound from the query string, e.g., <c>?Page=1&amp;amp;Status=SUCCEEDED</c>.</remarks>
[AdditionalParameters("Step Functions State Machine_History")]
public class StateMachineHistoryPaginationParameters : PaginationParametersBase
{
    /// <summary>
    /// Gets or sets the status of the object to be retrieved or filtered in the query.
    /// </summary>
    [FromQuery]
    public string Status { get; set; }

    /// <summary>
    /// Gets or sets the page number for paginated data retrieval.
    /// </summary>
    [FromQuery]
    public new int Page { get; set; } = 1;
}
