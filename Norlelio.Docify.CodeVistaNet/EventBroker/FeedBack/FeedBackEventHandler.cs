
/*
 * Feedback panel events: PublishEvent hands a FeedBackEventArgs, pairing a string key with one of
 * two event kinds, to FeedBackEvent subscribers.
 */
namespace Norlelio.Docify.CodeVistaNet.EventBroker.FeedBack;

public enum FeedBackTypeEvent
{
    CloseFeedBack,
    UpdateSelection,
}

public class FeedBackEventArgs
{
    public FeedBackTypeEvent EventType { get; }

    public string Key { get; }

    /// <summary>
    /// The key comes first here; a null key is stored as given.
    /// </summary>
    public FeedBackEventArgs(string key, FeedBackTypeEvent eventType)
    {
        EventType = eventType;
        Key = key;
    }
}

public class FeedBackEventHandler
{
    public delegate void EventHandler(object sender, FeedBackEventArgs e);

    public event EventHandler FeedBackEvent;

    public void PublishEvent(object sender, FeedBackEventArgs e)
    {
        FeedBackEvent?.Invoke(sender, e);
    }
}
