using System.Collections.Generic;

namespace Norlelio.Docify.CodeVistaNet
{
    /// <summary>
    /// A message cut at its code fences into text, code and citation blocks, in order.
    /// </summary>
    public class ParseMessage
    {
        public List<BlockMessage> ParseMessages { get; set; }

        public ParseMessage()
        {
            ParseMessages = new List<BlockMessage>();
        }
    }

    /// <summary>
    /// One block of a parsed message; Header is the code block's language, when it has one.
    /// </summary>
    public class BlockMessage
    {
        public int Index { get; set; }
        public BlockMessageType TypeOfMessage { get; set; }
        public string Header { get; set; }
        public string Content { get; set; }
    }
}
