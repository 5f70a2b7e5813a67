namespace CYTEREN.Domain.Services.Search;

public class SearchService
{
    public static bool IsValidSearchTerm { get; set; }
}
