/*
 * Keeps one shared string, reachable through Instance, that starts empty, changes only through
 * SetStringValue and can be written to the console.
 */
using System;

namespace Norlelio.Docify.Application.Services
{
    public sealed class SingletonClipboard
    {
        private static readonly SingletonClipboard _instance = new SingletonClipboard();

        private SingletonClipboard()
        {
            ClipboardValue = "";
        }

        public static SingletonClipboard Instance => _instance;

        public string ClipboardValue { get; private set; }

        /// <summary>
        /// Accepts null; printing then shows only the label.
        /// </summary>
        public void SetStringValue(string value)
        {
            ClipboardValue = value;
        }

        public void DisplayStringValue()
        {
            Console.WriteLine("String Value: " + ClipboardValue);
        }
    }

}
