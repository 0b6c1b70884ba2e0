namespace Norlelio.Docify.CodeVistaNet.Model
{
    /// <summary>
    /// A slash command offered while typing '/' in the chat box.
    /// </summary>
    public class CommandSuggestion
    {
        public string Command { get; set; }
        public string Description { get; set; }
    }
}
