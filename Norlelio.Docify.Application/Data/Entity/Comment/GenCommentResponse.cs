/*
 * Maps the comment-generation reply: the "data" object holds a list of outputs and an output type
 * string.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Norlelio.Docify.Application.Data.Entity.Comment
{
    public class GenCommentResponse : ResponseBase
    {
        [JsonProperty("data")]
        public GenCommentData Data { get; set; }
    }

    public class GenCommentData
    {
        [JsonProperty("output")]
        public List<CommentOutput> Output { get; set; }

        [JsonProperty("output_type")]
        public string OutputType { get; set; }
    }

    public class CommentOutput
    {
        [JsonProperty("content")]
        public string Content { get; set; }

        /// <summary>
        /// Typed as object so any JSON token shape can bind here without a conversion error.
        /// </summary>
        [JsonProperty("generated_token_num")]
        public object GeneratedTokenNum { get; set; }

        /// <summary>
        /// StartPos binds a JSON integer array, while EndPos stays an untyped object.
        /// </summary>
        [JsonProperty("start_pos")] 
        public List<int> StartPos { get; set; }

        [JsonProperty("end_pos")]
        public object EndPos { get; set; }
    }
}
