/*
 * Turns item counts into the page bar model for Action tables. Build works out the page count and
 * passes it to BuildPages. BuildPages returns entries with a page number, a display label and a
 * CSS class. A PageNumber of -1 marks a disabled ellipsis, and « and » point one page back or
 * forward. For example, BuildPages(15, 40) gives «(14), 1, .., 5–25, .., 40, »(16).
 */
namespace Gallerel.Agent.Aws.Services.Actions;

/// <summary>
/// Builds the page navigation bar shown above the Action tables.
/// </summary>
internal static class ActionPaginationHelper
{
    private const int PageWindow = 10;

    /// <summary>
    /// Builds a complete pagination model for an Action view.
    /// </summary>
    public static object Build(int totalItems, int page, int pageSize, int showingItems)
    {
        // A pageSize of zero or less gives zero pages instead of dividing by zero. Otherwise the
        // count rounds up, so 45 items at 10 per page gives 5 pages.
        var totalPages = pageSize > 0 ? (int)Math.Ceiling((double)totalItems / pageSize) : 0;

        return new
        {
            TotalNumberOfItemsAvailable = totalItems,
            ShowingNumberOfItems = showingItems,
            Page = page,
            NumberOfPages = totalPages,
            Pages = BuildPages(page, totalPages)
        };
    }

    /// <summary>
    /// Builds the page numbers: first, previous, a window around the current page, ellipses,
    /// the last page and next.
    /// </summary>
    public static List<object> BuildPages(int currentPage, int totalPages)
    {
        var pages = new List<object>
        {
            new { PageNumber = currentPage - 1, DisplayName = "«", ActiveClass = currentPage <= 1 ? "disabled" : "" },
            new { PageNumber = 1, DisplayName = "1", ActiveClass = currentPage == 1 ? "active" : "" }
        };

        // The window reaches ten pages either side of the current page; page 15 gives 5 to 25.
        var firstInWindow = currentPage - PageWindow;
        var lastInWindow = currentPage + PageWindow;

        if (firstInWindow > 2)
            pages.Add(new { PageNumber = -1, DisplayName = "..", ActiveClass = "disabled" });

        // Page 1 and the last page are added separately
        var from = firstInWindow <= 2 ? 2 : firstInWindow;
        // The last page is skipped here because it is added once, after the trailing ellipsis.
        for (var number = from; number <= currentPage; number++)
            if (number > 1 && number != totalPages)
                pages.Add(new { PageNumber = number, DisplayName = number.ToString(), ActiveClass = number == currentPage ? "active" : "" });

        // On the last page nothing follows it in the window. With zero pages, "to" becomes -1, so
        // no numbers are added.
        if (currentPage != totalPages)
        {
            var to = lastInWindow >= totalPages ? totalPages - 1 : lastInWindow;
            for (var number = currentPage + 1; number <= to; number++)
                pages.Add(new { PageNumber = number, DisplayName = number.ToString(), ActiveClass = "" });
        }

        if (lastInWindow < totalPages - 1)
            pages.Add(new { PageNumber = -1, DisplayName = "..", ActiveClass = "disabled" });

        if (totalPages > 1)
            pages.Add(new { PageNumber = totalPages, DisplayName = totalPages.ToString(), ActiveClass = currentPage == totalPages ? "active" : "" });

        // Next is disabled on or past the last page, or when there are no pages. Page "1" is still
        // listed when there are zero pages.
        pages.Add(new { PageNumber = currentPage + 1, DisplayName = "»", ActiveClass = currentPage >= totalPages || totalPages == 0 ? "disabled" : "" });

        return pages;
    }
}
