/*
 * Describes code-context records read and written as JSON through Json.NET attribute names.
 * Embedded is one synced file entry whose Contexts list holds a Context per code symbol, each with
 * its parent, file path and source text. Keys mix snake_case and camelCase, so each attribute name
 * is what binds a property to its key.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Norlelio.Docify.Application.Data.Entity.CodeContext
{
    public class Embedded
    {
        [JsonPropertyAttribute("_id")]
        public string Id { get; set; }
        [JsonPropertyAttribute("user_id")]
        public string UserId { get; set; }
        [JsonPropertyAttribute("time_sync")]
        public long TimeSync { get; set; }
        [JsonPropertyAttribute("local_file_path")]
        public string LocalFilePath { get; set; }
        [JsonPropertyAttribute("token")]
        public long Token { get; set; }
        [JsonPropertyAttribute("createdAt")]
        public System.DateTimeOffset CreatedAt { get; set; }
        [JsonPropertyAttribute("updatedAt")]
        public System.DateTimeOffset UpdatedAt { get; set; }
        /// <summary>
        /// Left null when the "contexts" key is absent, so callers get no list rather than an empty
        /// one.
        /// </summary>
        [JsonPropertyAttribute("contexts")]
        public List<Context> Contexts { get; set; }
        [JsonPropertyAttribute("workplacePath")]
        public string WorkplacePath { get; set; }
    }

    /// <summary>
    /// Repeats the user, sync time, local path and token fields of Embedded for a single symbol.
    /// </summary>
    public class Context
    {
        [JsonPropertyAttribute("user_id")]
        public string UserId { get; set; }
        [JsonPropertyAttribute("symbol_id")]
        public string SymbolId { get; set; }
        [JsonPropertyAttribute("symbol_name")]
        public string SymbolName { get; set; }
        [JsonPropertyAttribute("symbol_type")]
        public string SymbolType { get; set; }
        [JsonPropertyAttribute("parent_id")]
        public string ParentId { get; set; }
        [JsonPropertyAttribute("parent_name")]
        public string ParentName { get; set; }
        [JsonPropertyAttribute("file_path")]
        public string FilePath { get; set; }
        [JsonPropertyAttribute("time_sync")]
        public long TimeSync { get; set; }
        [JsonPropertyAttribute("local_file_path")]
        public string LocalFilePath { get; set; }
        [JsonPropertyAttribute("token")]
        public long Token { get; set; }
        [JsonPropertyAttribute("code")]
        public string Code { get; set; }
    }

    /// <summary>
    /// Carries only a camelCase "filePath" key, unlike the snake_case "file_path" in Context.
    /// </summary>
    public class Metadata
    {
        [JsonPropertyAttribute("filePath")]
        public string FilePath { get; set; }
    }
}
