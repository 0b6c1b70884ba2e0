/*
 * Empty request body type; serializing it yields an object with no members.
 */
using Newtonsoft.Json;

namespace Norlelio.Docify.Application.Data.Entity.NewConversation
{
    public class NewMunticonversationRequest
    {
        public NewMunticonversationRequest()
        {
        }
    }
}
