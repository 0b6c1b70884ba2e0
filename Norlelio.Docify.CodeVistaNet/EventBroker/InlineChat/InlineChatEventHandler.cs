
/*
 * Inline chat events: PublishEvent gives InlineChatEvent subscribers an InlineChatEventArgs whose
 * Content travels with a SendSocket or Close kind; with no subscribers it does nothing.
 */
namespace Norlelio.Docify.CodeVistaNet.EventBroker.InlineChat;

public enum InlineChatTypeEvent
{
    SendSocket,
    Close
}

public class InlineChatEventArgs
{
    public InlineChatTypeEvent EventType { get; }

    public string Content { get; }

    /// <summary>
    /// Content is stored unchecked, so it may be null or empty.
    /// </summary>
    public InlineChatEventArgs(string content, InlineChatTypeEvent eventType)
    {
        EventType = eventType;
        Content = content;
    }
}

public class InlineChatEventHandler
{
    public delegate void EventHandler(object sender, InlineChatEventArgs e);

    public event EventHandler InlineChatEvent;

    public void PublishEvent(object sender, InlineChatEventArgs e)
    {
        InlineChatEvent?.Invoke(sender, e);
    }
}
