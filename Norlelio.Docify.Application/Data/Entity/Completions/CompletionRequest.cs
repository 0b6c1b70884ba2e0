/*
 * Describes a code-completion request: a file path, a multiline flag, and the document text split
 * around a point given both as a single Offset and as a line/character Position.
 */
using Newtonsoft.Json;

namespace Norlelio.Docify.Application.Data.Entity.Completions
{
    public class CompletionRequest
    {
        [JsonProperty("path")]
        public string Path { get; set; }

        [JsonProperty("multiline")] 
        public bool Multiline { get; set; }

        [JsonProperty("document")] 
        public CompletionDocument Document { get; set; }
    }

    public class CompletionDocumentPosition
    {
        [JsonProperty("line")]
        public int Line { get; set; }

        [JsonProperty("character")]
        public int Character { get; set; }
    }

    public class CompletionDocument
    {
        [JsonProperty("tabSize")]
        public int TabSize { get; set; }

        [JsonProperty("completePrefix")]
        public string CompletePrefix { get; set; }

        [JsonProperty("completeSuffix")]
        public string CompleteSuffix { get; set; }

        /// <summary>
        /// Nothing here derives Offset from Position or the reverse, so callers must set both so
        /// that they agree.
        /// </summary>
        [JsonProperty("offset")]
        public int Offset { get; set; }

        [JsonProperty("position")]
        public CompletionDocumentPosition Position { get; set; }
    }

}
