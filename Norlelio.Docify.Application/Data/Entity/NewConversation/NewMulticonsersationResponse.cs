/*
 * Response for one newly created conversation: the ResponseBase members plus a single "data"
 * object with the same fields as a list item, except IsSelected.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Norlelio.Docify.Application.Data.Entity.NewConversation
{
    public class NewMunticonversationResponse : ResponseBase
    {
        [JsonProperty("data")]
        public NewMunticonversationData Data { get; set; }
    }

    /// <summary>
    /// Declared apart from MunticonversationData, so the two types cannot stand in for each other
    /// even though their JSON keys overlap.
    /// </summary>
    public class NewMunticonversationData
    {
        [JsonProperty("_id")]
        public string Id { get; set; }


        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("owner")]
        public string Owner { get; set; }

        [JsonProperty("updatedAt")]
        public string UpdatedAt { get; set; }

        [JsonProperty("tags")]
        public List<string> Tags { get; set; }

        [JsonProperty("createdAt")]
        public string CreatedAt { get; set; }

        [JsonProperty("isDeleted")]
        public bool IsDeleted { get; set; }

        [JsonProperty("autoCreated")]
        public bool AutoCreated { get; set; }


        [JsonProperty("isSummarizeName")]
        public bool IsSummarizeName { get; set; }

        [JsonProperty("isActive")]
        public bool IsActive { get; set; }
    }
}
