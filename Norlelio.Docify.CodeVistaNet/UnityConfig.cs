/*
 * Builds the extension's Unity container. It fills a VariableConfig from AppConfigResourcePRO
 * values and defines three local-storage configurations that differ in file name and encryption.
 * It then registers the application services, the repository, the storage instances and the
 * event-broker handlers. Order matters: several registrations call Resolve while the container is
 * still being filled, for the named storages, LoggingService and CodeContextService. Everything
 * those calls need must therefore be registered above them. The finished container is also kept in
 * a static field so GetInstance can return it later.
 */
using Norlelio.Docify.Application.Configuration;
using Norlelio.Docify.Application.Interfaces;
using Norlelio.Docify.Application.Interfaces.Repository;
using Norlelio.Docify.Application.Services;
using Norlelio.Docify.CodeVistaNet.EventBroker;
using Norlelio.Docify.CodeVistaNet.EventBroker.ChatEventListen;
using Norlelio.Docify.CodeVistaNet.EventBroker.FeedBack;
using Norlelio.Docify.CodeVistaNet.EventBroker.InlineChat;
using Norlelio.Docify.CodeVistaNet.EventBroker.PromptLibrary;
using Norlelio.Docify.CodeVistaNet.EventBroker.UpdateFileStatus;
using Norlelio.Docify.Domain.Chat.Repository;
using Norlelio.Docify.Domain.CodeContext.UseCase;
using Norlelio.Docify.Domain.CommentCode.UseCase;
using Norlelio.Docify.Domain.Common.UseCase;
using Norlelio.Docify.Domain.Completions.UseCase;
using Norlelio.Docify.Domain.CrossCheck.UseCase;
using Norlelio.Docify.Domain.FeedBack.UseCase;
using Norlelio.Docify.Domain.ForceUpdate.UseCase;
using Norlelio.Docify.Domain.Logging.UseCase;
using Norlelio.Docify.Domain.NewConversation.UseCase;
using Norlelio.Docify.Domain.PromptLibrary.UseCase;
using Norlelio.Docify.Domain.Users.UserCase;
using Norlelio.Docify.Infastructure.Common.ALRATRAService;
using Norlelio.Docify.Infastructure.LocalStorage;
using Norlelio.Docify.Infastructure.RequestMaker;
using Unity;
using Unity.Injection;

namespace Norlelio.Docify.CodeVistaNet;

public static class UnityConfig
{
    /// <summary>
    /// Null until RegisterServices runs; every call replaces it with a new container.
    /// </summary>
    private static UnityContainer container;

    /// <summary>
    /// Each call builds a fresh container. Callers holding an earlier container keep that one,
    /// while GetInstance returns the newest.
    /// </summary>
    public static IUnityContainer RegisterServices()
    {
        container = new UnityContainer();

        // The int.Parse calls throw FormatException when a resource is not a plain integer, for
        // example "30s", and that aborts the whole registration. The string values are copied
        // across unchanged.
        VariableConfig? variableConfig = new()
        {
            NonAI_AuthPath = AppConfigResourcePRO.NonAI_AuthPath,
            NonAI_RenewTokenPath = AppConfigResourcePRO.NonAI_RenewTokenPath,
            NonAI_Uri = AppConfigResourcePRO.NonAI_UriAuth,
            NonAI_VerifiedPath = AppConfigResourcePRO.NonAI_VerifiedPath,
            NonAI_UserProfile = AppConfigResourcePRO.NonAI_UserProfile,
            NonAI_UserSelectProfile = AppConfigResourcePRO.NonAI_UserSelectProfile,
            NonAI_VerifiedPathExternal = AppConfigResourcePRO.NonAI_VerifiedPathExternal,
            NonAI_UserInfo = AppConfigResourcePRO.NonAI_UserInfo,
            NonAI_UriChat = AppConfigResourcePRO.NonAI_UriChat,
            NonAI_UriVault = AppConfigResourcePRO.NonAI_UriVault,
            NonAI_HistoryPath = AppConfigResourcePRO.NonAI_HistoryPath,
            NonAI_ChatInitPath = AppConfigResourcePRO.NonAI_ChatInitPath,
            NonAI_LogEventPath = AppConfigResourcePRO.NonAI_LogEventPath,
            NonAI_LogErrorPath = AppConfigResourcePRO.NonAI_LogErrorPath,
            NonAI_LogErrorSplunkPath = AppConfigResourcePRO.NonAI_LogErrorSplunkPath,
            NonAI_LogGitPath = AppConfigResourcePRO.NonAI_LogGitPath,
            NonAI_Socket_EndPoint = AppConfigResourcePRO.NonAI_Socket_EndPoint,
            NonAI_Socket_Path = AppConfigResourcePRO.NonAI_Socket_Path,
            StorageEncryptKey = AppConfigResourcePRO.StorageEncryptKey,
            StorageFileName = AppConfigResourcePRO.StorageFileName,
            StorageEncryptionSalt = AppConfigResourcePRO.StorageEncryptionSalt,
            NonAI_CompletionPath = AppConfigResourcePRO.NonAI_CompletionPath,
            NonAI_SuggestQuestionPath = AppConfigResourcePRO.NonAI_SuggestQuestionPath,
            NonAI_GenCommentPath = AppConfigResourcePRO.NonAI_GenCommentPath,
            NonAI_GenerateSAS = AppConfigResourcePRO.NonAI_GenerateSAS,
            NonAI_FileUpLoadPath = AppConfigResourcePRO.NonAI_FileUpLoadPath,
            NonAI_DeleteUpLoadPath = AppConfigResourcePRO.NonAI_DeleteUpLoadPath,
            NonAI_ContextIndexed = AppConfigResourcePRO.NonAI_ContextIndexed,
            MaxtimeRetry = int.Parse(AppConfigResourcePRO.MaxtimeRetry),
            SecondInterval = int.Parse(AppConfigResourcePRO.SecondInterval),
            IntervalSecondSendLog = int.Parse(AppConfigResourcePRO.IntervalSecondSendLog),
            IntervalSecondRefreshToken = int.Parse(AppConfigResourcePRO.IntervalSecondRefreshToken),
            LogNumberSize = int.Parse(AppConfigResourcePRO.LogNumberSize),
            PageSizeHistory = int.Parse(AppConfigResourcePRO.PageSizeHistory),
            NonAI_NewConversation = AppConfigResourcePRO.NonAI_NewConversation,
            NonAI_PromptsSent7days = AppConfigResourcePRO.NonAI_PromptsSent7days,
            NonAI_PromptsSent30days = AppConfigResourcePRO.NonAI_PromptsSent30days,
            NonAI_FeedBack = AppConfigResourcePRO.NonAI_FeedBack,
            NonAI_FeedBackUpFile = AppConfigResourcePRO.NonAI_FeedBackUpFile,
            NonAi_CheckUpgradeVersion = AppConfigResourcePRO.NonAi_CheckUpgradeVersion,
            NonAI_CrossCheck = AppConfigResourcePRO.NonAI_CrossCheck,
            NonAI_PromptLibrary = AppConfigResourcePRO.NonAI_PromptLibrary,
        };

        // Only this configuration has encryption enabled; the code-generated and code-context
        // stores below write plain JSON. All three share the same salt.
        LocalStorageConfiguration configStorageCustomPrompt = new LocalStorageConfiguration
        {
            Filename = "localStorage.json",
            EnableEncryption = true,
            EncryptionSalt = variableConfig.StorageEncryptionSalt
        };

        LocalStorageConfiguration configStorageCodeGenerated = new LocalStorageConfiguration
        {
            Filename = "codeGenerated.json",
            EnableEncryption = false,
            EncryptionSalt = variableConfig.StorageEncryptionSalt
        };

        LocalStorageConfiguration configStorageCodeContext = new LocalStorageConfiguration
        {
            Filename = "codeContext.json",
            EnableEncryption = false,
            EncryptionSalt = variableConfig.StorageEncryptionSalt
        };

        // Registered as a singleton. Unity builds one VariableConfig through the constructor that
        // accepts a VariableConfig and passes it the instance filled in above.
        container.RegisterSingleton<IVariableConfig, VariableConfig>(new InjectionConstructor(variableConfig));

        // Registrations without a lifetime are transient, so each Resolve or injection gets a new
        // instance.
        container.RegisterType<IChatUserCase, ChatService>();
        container.RegisterType<ILogin, LoginService>();
        container.RegisterType<IRequestAPI, RequestAPI>();
        container.RegisterType<IAlratraRepository, AlratraRepository>();
        container.RegisterType<IUserUseCase, UserService>();
        container.RegisterType<ICompletionUseCase, CompletionService>();

        // The unnamed registrations serve the custom-prompt store, localStorage.json, and are what
        // a plain Resolve of ILocalStorage returns.
        container.RegisterType<ILocalStorageConfiguration, LocalStorageConfiguration>(new InjectionConstructor(configStorageCustomPrompt));
        // EnableEncryption is set to true a few lines above, so the first branch is the one taken.
        // The else branch would leave Unity to choose the LocalStorage constructor itself.
        if (configStorageCustomPrompt.EnableEncryption)
        {
            // Picks the LocalStorage constructor that takes a configuration and a string, passing
            // the encrypted configuration and the string literal.
            container
            .RegisterType<ILocalStorage, LocalStorage>(new InjectionConstructor(configStorageCustomPrompt, "<storage-password>"));
        }
        else
        {
            container
           .RegisterType<ILocalStorage, LocalStorage>();
        }

        // Named registrations sit beside the unnamed ones without replacing them; "ConfigLogging"
        // carries the unencrypted codeGenerated.json configuration.
        container.RegisterType<ILocalStorageConfiguration, LocalStorageConfiguration>("ConfigLogging",
          new InjectionConstructor(configStorageCodeGenerated));
        // The named configuration is resolved right away, so "ConfigLogging" must already be
        // registered. Every LocalStorage built under "LocalStorageLogging" receives that same
        // resolved configuration object.
        container.RegisterType<ILocalStorage, LocalStorage>("LocalStorageLogging",
            new InjectionConstructor(container.Resolve<ILocalStorageConfiguration>("ConfigLogging")));

        // The arguments are resolved once here. A singleton, so the working folder, the queue and
        // the timer belong to the one LoggingService every part resolves.
        container.RegisterSingleton<ILogging, LoggingService>(new InjectionConstructor(
            container.Resolve<IVariableConfig>(),
            container.Resolve<ILocalStorage>("LocalStorageLogging"),
            container.Resolve<IAlratraRepository>(),
            container.Resolve<IUserUseCase>(),
            container.Resolve<ILogin>()
            )
        );

        // The type is registered with the container, but its static RegisterConfiguration is
        // called directly here, once per RegisterServices call.
        container.RegisterType<RegisterMapsterConfiguration>();
        RegisterMapsterConfiguration.RegisterConfiguration();

        container.RegisterType<ICommentCodeUseCase, CommentCodeService>();
        container.RegisterType<ICommonUseCase, CommonService>();

        // The code-context store uses codeContext.json without encryption, under its own names so
        // it does not clash with the logging and custom-prompt registrations.
        container.RegisterType<ILocalStorageConfiguration, LocalStorageConfiguration>("configStorageCodeContext",
         new InjectionConstructor(configStorageCodeContext));
        container.RegisterType<ILocalStorage, LocalStorage>("LocalStorageCodeContext",
            new InjectionConstructor(container.Resolve<ILocalStorageConfiguration>("configStorageCodeContext")));
        // Needs ICommonUseCase, so CommonService must be registered above this line. A singleton,
        // so the working folder and polling belong to one CodeContextService.
        container.RegisterSingleton<ICodeContextUseCase, CodeContextService>(new InjectionConstructor(
            container.Resolve<IVariableConfig>(),
            container.Resolve<ILocalStorage>("LocalStorageCodeContext"),
            container.Resolve<IAlratraRepository>(),
            container.Resolve<ILogin>(),
             container.Resolve<ICommonUseCase>()
            )
        );

        #region Event broker
        // The event-broker handlers are singletons so that a publisher and every other part
        // resolving the same handler share one instance. For example, DteSolutionEventsHandler
        // publishes on the ChatEventListenHandler everyone else resolves.
        container.RegisterSingleton<ConversationHistoryEventHandler>();
        container.RegisterSingleton<CodeContextEventHandler>();
        container.RegisterSingleton<FeedBackEventHandler>();
        container.RegisterSingleton<ChatEventListenHandler>();

        #endregion
        // Transient use-case services. None of them is resolved during registration, so their
        // position after the handlers does not affect the build.
        container.RegisterType<INewConversationUseCase, ConversationService>();
        container.RegisterType<IFeedBackUseCase, FeedBackService>();
        container.RegisterType<IForceUpdateUseCase, ForceUpdateService>();
        container.RegisterType<ICrossCheckUseCase, CrossCheckService>();
        container.RegisterType<IPromptLibraryUseCase, PromptLibraryService>();

        // Two more broker handlers, also singletons, so every resolver shares one instance of
        // each.
        container.RegisterSingleton<PromptLibraryEventHandler>();
        container.RegisterSingleton<InlineChatEventHandler>();
        // The same container is stored in the static field, so GetInstance returns this instance
        // until RegisterServices is called again.
        return container;
    }

    /// <summary>
    /// Returns the container from the last RegisterServices call, or null if it has not run yet.
    /// </summary>
    public static IUnityContainer GetInstance()
    {
        return container;
    }
}
