/*
 * Carries editor and code context notifications: a caller builds a ChatEventListenArgs with one of
 * its constructors and passes it to PublishEvent, which raises EventListen on each subscriber in
 * turn on the caller's thread.
 */
using System;
using System.Windows;

namespace Norlelio.Docify.CodeVistaNet.EventBroker.ChatEventListen;

/// <summary>
/// No explicit values, so the kinds number 0 to 9 in declaration order.
/// </summary>
public enum ChatEventType
{
    UpdateFileStatus,
    UpdateSelection,
    AddMarkedText,
    SolutionOpened,
    CodeContextBeginAppyIndex,
    CodeContextBeginAutoSync,
    CodeContextAppyIndex,
    CodeContextDeleteFile,
    CodeContextRemoveFile,
    CLICK_CROSS_CHECK,
}

public class ChatEventListenHandler
{
    public delegate void EventHandler(object sender, ChatEventListenArgs e);

    public event EventHandler EventListen;
    public event EventHandler ShowCodeContextEventListen;

    public void PublishEvent(object sender, ChatEventListenArgs e)
    {
        // The null-conditional call does nothing when there are no subscribers; an exception from
        // one handler stops the later ones and reaches the caller.
        EventListen?.Invoke(sender, e);
    }
}

public class ChatEventListenArgs : EventArgs
{
    public string FilePath { get; }
    public ChatEventType EventType { get; }
    public int SelectionEndIndex { get; }
    public int SelectionEnd { get; }
    public string MarkedText { get; }

    public string SymbolId { get; }

    public HorizontalAlignment HorizontalAlignment { get; }

    /// <summary>
    /// Each constructor sets only its own properties; the rest keep their defaults, so strings are
    /// null, indexes are 0 and HorizontalAlignment is Left.
    /// </summary>
    public ChatEventListenArgs(string filePath, ChatEventType eventType, HorizontalAlignment horizontalAlignment)
    {
        FilePath = filePath;
        EventType = eventType;
        HorizontalAlignment = horizontalAlignment;
    }

    public ChatEventListenArgs(string filePath, ChatEventType eventType)
    {
        FilePath = filePath;
        EventType = eventType;
    }

    public ChatEventListenArgs(ChatEventType eventType)
    {
        EventType = eventType;
    }

    public ChatEventListenArgs(int selectionEndIndex, int selectionEnd, ChatEventType eventType)
    {
        SelectionEndIndex = selectionEndIndex;
        SelectionEnd = selectionEnd;
        EventType = eventType;
    }

    public ChatEventListenArgs(int selectionEndIndex, string markedText, string symbolId, ChatEventType eventType)
    {
        SelectionEndIndex = selectionEndIndex;
        MarkedText = markedText;
        SymbolId = symbolId;
        EventType = eventType;
    }
}
