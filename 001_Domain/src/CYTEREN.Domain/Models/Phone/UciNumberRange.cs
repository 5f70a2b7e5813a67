
/*
 * Plain settable holder for a prefix, first and last numbers as strings, and a federation flag.
 */
namespace CYTEREN.Domain.Models.Phone
{
    public class UciNumberRange
    {
        public string Prefix { get; set; }
        public string FirstNumber { get; set; }
        public string LastNumber { get; set; }
        public bool IsFederation { get; set; }
        public UciNumberRange()
        {
         
        }
    }
}
