/*
 * Base shapes shared by entities, search results and paged search requests, which derived types
 * inherit.
 */
namespace FenteTia.Models;

public class BaseEntity
{
    public required int Id { get; set; }
}

public class BaseSearchResult : BaseEntity
{
    public required string Name { get; set; }
}

public class BaseSearchRequest
{
    public int? Limit { get; set; }
    public int? Offset { get; set; }
}
