/*
 * A group as search returns it: id, name and phone numbers.
 */
using CYTEREN.Domain.Services.Me.Models;

namespace CYTEREN.Domain.Services.Group.Models;

public class OneHubGroup
{
    public string Id { get; set; }
    public OneHubPhoneNumber? InternalPhoneNumber { get; set; }
    public string Name { get; set; }
    public List<OneHubPhoneNumber> PhoneNumbers { get; set; }
}
