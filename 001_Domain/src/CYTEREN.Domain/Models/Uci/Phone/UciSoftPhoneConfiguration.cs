/*
 * Plain holder for softphone SIP registration settings: network host, user id, password, realm and
 * port.
 */
namespace CYTEREN.Domain.Models.Uci.Phone;

public class UciSoftPhoneConfiguration
{
    public string NetworkHost { get; set; }

    public string SipUserId { get; set; }

    public string SipPassword { get; set; }

    public string SipRealm { get; set; }

    public int SipPort { get; set; }
}
