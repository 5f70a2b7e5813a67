/*
 * Microphone and speaker names, plus whether the default communication device comes first.
 */
namespace CYTEREN.Domain.Services.SIP.Models;

public class SipAudioSettings
{
    public string MicrophoneDeviceName { get; set; }
    public bool PreferDefaultCommunicationDevice { get; set; }
    public string SpeakerDeviceName { get; set; }
}
