/*
 * Pairs a search term with the function keys found for it, so a client can match results to the
 * request. The constructor stores both references unchanged, including null.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace CYTEREN.Domain.WCF.Model;

[DataContract(Name = "UccFunctionKeySearchResult")]
public class UccFunctionKeySearchResult
{
    [DataMember]
    public string SearchTerm { get; set; }
    [DataMember]
    public List<UccFunctionKey> FunctionKeys { get; set; }

    public UccFunctionKeySearchResult(string searchTerm, List<UccFunctionKey> functionKeys)
    {
        SearchTerm = searchTerm;
        FunctionKeys = functionKeys;
    }
}
