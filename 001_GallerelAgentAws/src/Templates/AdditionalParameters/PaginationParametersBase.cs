/*
 * Empty common base shared by the template query-parameter classes.
 */
namespace Gallerel.Agent.Aws.Templates.AdditionalParameters;

public abstract class PaginationParametersBase
{
}
