/*
 * PublishEvent relays CodeContextEventArgs to EventListen subscribers synchronously, and does
 * nothing when nobody has subscribed.
 */
using Norlelio.Docify.CodeVistaNet.Model;

namespace Norlelio.Docify.CodeVistaNet.EventBroker.UpdateFileStatus;

public class CodeContextEventHandler
{
    public delegate void EventHandler(object sender, CodeContextEventArgs e);

    public event EventHandler EventListen;

    public void PublishEvent(object sender, CodeContextEventArgs e)
    {
        EventListen?.Invoke(sender, e);
    }
}
