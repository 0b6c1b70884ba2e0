using Mapster;
using Norlelio.Docify.Application.Data.Entity.ChatMessage;
using Norlelio.Docify.Domain.Chat.Model;

namespace Norlelio.Docify.Application.Configuration
{
    /// <summary>
    /// Global Mapster settings: entities and models share member names that differ only in case
    /// (AccessToken and accessToken), and a few members sit at another depth.
    /// </summary>
    public class RegisterMapsterConfiguration
    {
        public static void RegisterConfiguration()
        {
            TypeAdapterConfig.GlobalSettings.Default.NameMatchingStrategy(NameMatchingStrategy.IgnoreCase);
            TypeAdapterConfig<ChatCompletedResponse, ChatCompletedMessageModel>.NewConfig()
                .Map(dest => dest.Content, src => src.Payload.Content);
        }
    }
}
