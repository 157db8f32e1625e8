namespace Mitevan.CredentialProvisioning.Server.Contracts.Models;

/// <summary>
/// One page of a list, with the filters it was listed with.
/// </summary>
public class IndexList<T>
{
    public IList<T> Items { get; set; } = [];

    /// <summary>
    /// Page number, from 1.
    /// </summary>
    public int? PageIndex { get; set; }

    public int? PageSize { get; set; }

    public int TotalCount { get; set; }

    public int TotalPages => PageSize is > 0 ? (TotalCount + PageSize.Value - 1) / PageSize.Value : 1;

    public string? SearchString { get; set; }

    public string? StateFilter { get; set; }

    public DateTime? CreationDateAfter { get; set; }

    public DateTime? CreationDateBefore { get; set; }

    public DateTime? LastUpdateAfter { get; set; }

    public DateTime? LastUpdateBefore { get; set; }

    /// <summary>
    /// Takes the page of the given number and size. For example, 25 items with a size of 10 give
    /// 5 items on page 3.
    /// </summary>
    public static IndexList<T> Create(IEnumerable<T> source, int pageIndex, int pageSize)
    {
        var all = source as ICollection<T> ?? source.ToList();
        return new IndexList<T>
        {
            Items = all.Skip((pageIndex - 1) * pageSize).Take(pageSize).ToList(),
            PageIndex = pageIndex,
            PageSize = pageSize,
            TotalCount = all.Count
        };
    }
}
