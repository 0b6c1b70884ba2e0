/*
 * Pairs a text value with a dictionary of extra values, both settable after construction. The
 * constructor stores the dictionary reference as given, so later changes to that dictionary show
 * through this object.
 */
#pragma warning disable VSTHRD010
#pragma warning disable VSTHRD109
#pragma warning disable VSTHRD100
using System.Collections.Generic;

namespace Norlelio.Docify.CodeVistaNet.Model
{
    public class CompletionCacheModel
    {
        public CompletionCacheModel(string text, Dictionary<string, object> otherData) 
        {
            Text = text;
            OtherData = otherData;
        }
        public string Text { get; set; }
        public Dictionary<string, object> OtherData { get; set; }
    }
}
