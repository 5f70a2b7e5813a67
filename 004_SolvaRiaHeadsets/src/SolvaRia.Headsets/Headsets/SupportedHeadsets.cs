/*
 * Holds one on/off flag per headset vendor family; the constructor turns every flag on, so each
 * family stays enabled unless a caller switches it off.
 */
namespace SolvaRia.Headsets.Headsets;

public class SupportedHeadsets {
    public bool EnableJabra { get; set; }
    public bool EnableEpos { get; set; }
    public bool EnablePoly { get; set; }
    public bool EnableYealink { get; set; }
    public bool EnableGigaset { get; set; }


    public SupportedHeadsets() {
        EnableJabra = true;
        EnableEpos = true;
        EnablePoly = true;
        EnableYealink = true;
        EnableGigaset = true;
    }
}
