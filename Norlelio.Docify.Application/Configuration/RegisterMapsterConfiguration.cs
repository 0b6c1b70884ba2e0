using Mapster;
using Norlelio.Docify.Application.Data.Entity.ChatMessage;
using Norlelio.Docify.Domain.Chat.Model;
using Norlelio.Docify.Domain.CodeContext.Model;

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
            // The code context panel's tree nodes and the indexed files name the path and the
            // name differently. A stored file comes back ticked, marked indexed or failed.
            TypeAdapterConfig<FileModel, SolutionItemModel>.NewConfig()
                .Map(dest => dest.FilePath, src => src.FullFilePath)
                .Map(dest => dest.Name, src => src.FileName)
                .Map(dest => dest.IsSelected, src => (bool?)true)
                .Map(dest => dest.IsUploaded, src => src.Indexed ? true : src.IsFailed ? false : (bool?)null);
            TypeAdapterConfig<SolutionItemModel, FileModel>.NewConfig()
                .Map(dest => dest.FullFilePath, src => src.FilePath)
                .Map(dest => dest.FileName, src => src.Name);
        }
    }
}
