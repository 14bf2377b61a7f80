/*
 * The resource categories of this agent that the code names, each with its name and id from
 * ResourceCategoryNames and ResourceCategoryIds.
 */
using Gallerel.Agent.Aws.Models;

namespace Gallerel.Agent.Aws.Services;

/// <summary>
/// A resource category: the name the web client and the action routes use, and its id.
/// </summary>
public sealed record CategoryType(string Name, int CategoryId);

public class CategoryTypeService
{
	public CategoryType AiDiagnostics { get; } = new(ResourceCategoryNames.AIDIAGNOSTICS, ResourceCategoryIds.AIDIAGNOSTICS);
}
