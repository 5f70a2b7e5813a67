namespace CYTEREN.Domain.Services.Me.Models;

public class OneHubPhoneNumber
{
    public OneHubPhoneNumber(string id, string countryCode, string nationalDestinationCode, string subscriberNumber, bool isFax,
        bool isInternal)
    {
        Id = id;
        CountryCode = countryCode;
        NationalDestinationCode = nationalDestinationCode;
        SubscriberNumber = subscriberNumber;
        IsFax = isFax;
        IsInternal = isInternal;
    }

    public string CountryCode { get; }
    public string Id { get; }
    public bool IsFax { get; }
    public bool IsInternal { get; }
    public string NationalDestinationCode { get; }

    /// <summary>
    /// The number as it is dialled: the subscriber number alone when no country code is given, else +CC NDC SN.
    /// </summary>
    public string ResolvedNumber => string.IsNullOrEmpty(CountryCode)
        ? SubscriberNumber
        : $"+{CountryCode}{NationalDestinationCode}{SubscriberNumber}";

    public string SubscriberNumber { get; }
}
