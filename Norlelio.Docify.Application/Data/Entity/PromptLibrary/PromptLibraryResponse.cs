/*
 * Prompt library response: the ResponseBase members, then a "data" object that itself holds a
 * "data" list of templates and a "metadata" block with total, page and size.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace Norlelio.Docify.Application.Data.Entity.PromptLibrary
{
    public class PromptLibraryResponse : ResponseBase
    {
        /// <summary>
        /// The outer "data" is only a wrapper, so templates are read as DataWrapper.Data rather
        /// than from this property.
        /// </summary>
        [JsonProperty("data")]
        public PromptLibraryDataWrapper DataWrapper { get; set; }
    }

    public class PromptLibraryDataWrapper
    {
        [JsonProperty("data")]
        public List<PromptTemplate> Data { get; set; }

        [JsonProperty("metadata")]
        public Metadata Metadata { get; set; }
    }

    public class PromptTemplate
    {
        [JsonProperty("_id")]
        public string Id { get; set; }

        [JsonProperty("code")]
        public string Code { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("template")]
        public string Template { get; set; }

        [JsonProperty("type")]
        public string Type { get; set; }

        [JsonProperty("tags")]
        public List<string> Tags { get; set; }

        /// <summary>
        /// Unlike the conversation types, these timestamps are DateTime; a missing key leaves
        /// DateTime.MinValue.
        /// </summary>
        [JsonProperty("createdAt")]
        public DateTime CreatedAt { get; set; }

        [JsonProperty("updatedAt")]
        public DateTime UpdatedAt { get; set; }
    }

    /// <summary>
    /// Counters copied from the payload as ints; nothing here checks that the template count agrees
    /// with Size or Total.
    /// </summary>
    public class Metadata
    {
        [JsonProperty("total")]
        public int Total { get; set; }

        [JsonProperty("page")]
        public int Page { get; set; }

        [JsonProperty("size")]
        public int Size { get; set; }
    }
}
