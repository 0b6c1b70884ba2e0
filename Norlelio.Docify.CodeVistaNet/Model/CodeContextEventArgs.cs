/*
 * Carries a string payload and a CodeContextEventType through an event; both are set once in the
 * constructor and read-only afterwards.
 */
using System;
namespace Norlelio.Docify.CodeVistaNet.Model
{
    public class CodeContextEventArgs : EventArgs
    {
        public string Data { get; }
        public CodeContextEventType EventType { get; }

        public CodeContextEventArgs(string data, CodeContextEventType eventType)
        {
            Data = data;
            EventType = eventType;
        }
    }
}
