using Gallerel.Libraries.Agent.Dtos.ApiCollection;
using Gallerel.Libraries.Agent.Dtos.Mustache;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace Gallerel.Libraries.Agent.Controllers;

/// <summary>
/// Base of the agent's actions controller: the route, the action list and the Mustache templates
/// of the views.
/// </summary>
[Route("Actions")]
public abstract class ActionsControllerBase(ILogger logger) : ControllerBase
{
    protected readonly ILogger _logger = logger;

    /// <summary>
    /// GET Actions?categoryName=: the actions offered on a resource of the category.
    /// </summary>
    [HttpGet]
    public ActionResult<IEnumerable<ActionDto>> ListActions(string categoryName = "") => Ok(GetActions(categoryName ?? string.Empty));

    protected virtual IEnumerable<ActionDto> GetActions(string categoryName = "") => [];

    /// <summary>
    /// The named templates, read from Templates/&lt;name&gt;.mustache in the content root.
    /// </summary>
    protected List<TemplateDto> GetTemplates(List<string> names, bool isEditable)
    {
        var root = HttpContext.RequestServices.GetRequiredService<IWebHostEnvironment>().ContentRootPath;
        return names.Select(name => new TemplateDto
        {
            Name = name,
            Content = System.IO.File.ReadAllText(Path.Combine(root, "Templates", name + ".mustache")),
            IsEditable = isEditable
        }).ToList();
    }
}
