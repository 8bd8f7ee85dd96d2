/*
 * Carries one page of items together with a continuation token.
 */
namespace Velnotec.Sdk.Models;

public class PagedData<T>
{
    public List<T> Page { get; set; } = [];

    public PagedData()
    {
    }

    /// <summary>
    /// A null page leaves Page empty, not null, and the token is stored exactly as passed.
    /// </summary>
    public PagedData(IEnumerable<T> page, string continuationToken = null) : this()
    {
        if (page != null)
            Page.AddRange(page);

        ContinuationToken = continuationToken;
    }

    public string ContinuationToken { get; set; }
}
