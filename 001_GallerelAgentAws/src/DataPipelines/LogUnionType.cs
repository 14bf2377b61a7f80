using Gallerel.Libraries.Agent.Abstractions;

namespace Gallerel.Agent.Aws.DataPipelines;

/// <summary>
/// Union type for the log pipelines.
/// </summary>
public class LogUnionType : UnionTypeBase<SourceType>
{
}
