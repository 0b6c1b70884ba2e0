/*
 * PublishEvent passes the sender and args straight to CustomEvent subscribers, and does nothing
 * when none are attached.
 */
using Norlelio.Docify.CodeVistaNet.Model;

namespace Norlelio.Docify.CodeVistaNet.EventBroker;

public class ConversationHistoryEventHandler
{
    public delegate void EventHandler(object sender, ConversationHistoryEventArgs e);

    public event EventHandler CustomEvent;

    public void PublishEvent(object sender, ConversationHistoryEventArgs e)
    {
        CustomEvent?.Invoke(sender, e);
    }
}
