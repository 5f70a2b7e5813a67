namespace CYTEREN.Domain.Services.Me.Models;

public class OneHubPhoneNumber
{
    public string CountryCode { get; set; }
    public string Id { get; set; }
    public bool IsFax { get; set; }
    public string NationalDestinationCode { get; set; }
    public string ResolvedNumber { get; set; }
    public string SubscriberNumber { get; set; }
}
