/*
 * Holds a headset's manufacturer and product names; both stay null until assigned.
 */
namespace SolvaRia.Headsets.Headsets
{
    public class ConnectedHeadset
    {
        public string ManufacturerName;
        public string ProductName;

        public ConnectedHeadset() { }
    }
}
