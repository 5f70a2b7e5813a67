/*
 * Serializable preset that pairs a presence state with a status message. IsDefault marks presets
 * made from a state alone.
 */
using System.ComponentModel;
using System.Xml.Serialization;
using CYTEREN.Domain.Models.Events;

namespace CYTEREN.Domain.Services.Chat.Models;

[global::System.Serializable]
public class ChatStatusPreset
{
    public XmppPresenceState XmppPresenceState { get; set; }

    public string Message { get; set; }

    /// <summary>
    /// XmlSerializer skips this property, so a deserialized preset gets false from the
    /// parameterless constructor.
    /// </summary>
    [XmlIgnore] public bool IsDefault { get; set; }

    public ChatStatusPreset()
    {
        IsDefault = false;
    }

    public ChatStatusPreset(XmppPresenceState xmppPresenceState)
    {
        XmppPresenceState = xmppPresenceState;
        // The default message is whatever text the type converter produces for the presence state.
        Message = TypeDescriptor.GetConverter(xmppPresenceState).ConvertToString(xmppPresenceState);
        IsDefault = true;
    }
}
