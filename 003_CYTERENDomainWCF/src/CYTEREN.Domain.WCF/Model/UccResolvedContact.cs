/*
 * Contact data returned by name lookups: name parts, company, e-mail addresses, phone and fax
 * numbers, and a picture path.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace CYTEREN.Domain.WCF.Model;

[DataContract(Name = "UccResolvedContact")]
public class UccResolvedContact : ICloneable
{
    [DataMember] public string Name { get; set; }
    [DataMember] public string FirstName { get; set; }
    [DataMember] public string LastName { get; set; }
    [DataMember] public string Company { get; set; }
    [DataMember] public string PhoneNumber { get; set; }
    [DataMember] public string Description { get; set; }
    [DataMember] public List<string> EMailAddresses { get; set; }
    [DataMember] public List<UccPhoneNumber> PhoneNumbers { get; set; }
    [DataMember] public List<UccPhoneNumber> FaxNumbers { get; set; }
    [DataMember] public string PicturePath { get; set; }

    #region Implementing ICloneable

    /// <summary>
    /// MemberwiseClone makes a shallow copy. The three lists are shared with the original, so
    /// adding to a clone's PhoneNumbers also changes the source contact.
    /// </summary>
    public object Clone()
    {
        return MemberwiseClone();
    }
    #endregion
}
