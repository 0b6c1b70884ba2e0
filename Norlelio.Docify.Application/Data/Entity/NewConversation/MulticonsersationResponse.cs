/*
 * Response for a conversation list: the ResponseBase members plus a "data" array whose items carry
 * ids, names, tags, timestamps and state flags.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Norlelio.Docify.Application.Data.Entity.NewConversation
{
    public class MunticonversationResponse : ResponseBase
    {
        [JsonProperty("data")]
        public List<MunticonversationData> MunticonversationDatas { get; set; }
    }

    public class MunticonversationData
    {
        [JsonProperty("_id")]
        public string Id { get; set; }


        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("owner")]
        public string Owner { get; set; }

        /// <summary>
        /// Timestamps are kept as the raw strings from the payload, with no date parsing; callers
        /// that need ordering or arithmetic must parse them first.
        /// </summary>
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

        /// <summary>
        /// IsSelected exists only on list items and is absent from the single
        /// NewMunticonversationData shape.
        /// </summary>
        [JsonProperty("isSelected")]
        public bool IsSelected { get; set; }
    }
}
