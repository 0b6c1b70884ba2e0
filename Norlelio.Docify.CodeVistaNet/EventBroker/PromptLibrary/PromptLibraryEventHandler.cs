
/*
 * Prompt library events: PublishEvent forwards a kind and a template string to EventListen
 * subscribers in subscription order, doing nothing when none exist.
 */
namespace Norlelio.Docify.CodeVistaNet.EventBroker.PromptLibrary;

public enum PromptLibraryTypeEvent
{
    ClosePromptLibrary,
    LoadSolution,
    UpdateSelecttion,
}

public class PromptLibraryEventArgs
{
    public PromptLibraryTypeEvent EventType { get; }

    public string Template { get; }

    /// <summary>
    /// The kind comes first here, the reverse of the feedback and inline chat args.
    /// </summary>
    public PromptLibraryEventArgs(PromptLibraryTypeEvent eventType, string template)
    {
        EventType = eventType;
        Template = template;
    }
}

public class PromptLibraryEventHandler
{
    public delegate void EventHandler(object sender, PromptLibraryEventArgs e);

    public event EventHandler EventListen;

    public void PublishEvent(object sender, PromptLibraryEventArgs e)
    {
        EventListen?.Invoke(sender, e);
    }
}
