/*
 * Event data for CustomSearchTextBox's two selection events; each carries only the EventCause that
 * finished the selection.
 */
namespace CYTEREN.UI.Controls;

public class PreSelectionFinishedArgs : EventArgs
{
    public EventCause EventCause { get; }

    public PreSelectionFinishedArgs(EventCause eventCause)
    {
        EventCause = eventCause;
    }
}

public class PostSelectionFinishedArgs : EventArgs
{
    public EventCause EventCause { get; }

    public PostSelectionFinishedArgs(EventCause eventCause)
    {
        EventCause = eventCause;
    }
}
