/*
 * Holds a new conversation name, which Newtonsoft.Json serializes under the JSON key "name".
 */
using Newtonsoft.Json;
using Mapster;

namespace Norlelio.Docify.Application.Data.Entity.NewConversation;

public class RenameConversationRequest
{
    [JsonProperty("name")] public string Name { get; set; }

    public RenameConversationRequest(string name)
    {
        Name = name;
    }
}
