using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using Community.VisualStudio.Toolkit;
using EnvDTE;
using EnvDTE80;
using Norlelio.Docify.Domain.Enums;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using NLog;
using NLog.Config;
using NLog.Targets;
using Task = System.Threading.Tasks.Task;
using Norlelio.Docify.Domain.Users.UserCase;
using Norlelio.Docify.Domain.Logging.UseCase;

namespace Norlelio.Docify.CodeVistaNet
{
    /// <summary>
    /// This is the class that implements the package exposed by this assembly.
    /// </summary>
    /// <remarks>
    /// <para>
    /// The minimum requirement for a class to be considered a valid package for Visual Studio
    /// is to implement the IVsPackage interface and register itself with the shell.
    /// This package uses the helper classes defined inside the Managed Package Framework (MPF)
    /// to do it: it derives from the Package class that provides the implementation of the
    /// IVsPackage interface and uses the registration attributes defined in the framework to
    /// register itself and its components with the shell. These attributes tell the pkgdef creation
    /// utility what data to put into .pkgdef file.
    /// </para>
    /// <para>
    /// To get loaded into VS, the package must be referred by &lt;Asset Type="Microsoft.VisualStudio.VsPackage" ...&gt; in .vsixmanifest file.
    /// </para>
    /// </remarks>
    [PackageRegistration(UseManagedResourcesOnly = true, AllowsBackgroundLoading = true)]
    [InstalledProductRegistration("Contoso-AI", "CodeVista is a cutting-edge AI tool developed by Contoso AI Lab that enhances coding efficiency. It offers smart code suggestions, autocompletes lines, and generates functions based on context and comments. Supporting various programming languages and integrating seamlessly with IDEs like Visual Studio Code, CodeVista accelerates development, reduces boilerplate code, and minimizes errors. Ideal for both experienced developers and beginners, it provides real-time guidance and examples.", "1.1.0")]
    [ProvideAppCommandLine("vistalogin", typeof(NorlelioDocifyCodeVistaNetPackage), Arguments = "1", DemandLoad = 1)]
    [ProvideToolWindow(typeof(MyToolWindow.Pane), Style = VsDockStyle.Tabbed, Window = WindowGuids.SolutionExplorer)]
    [ProvideMenuResource("Menus.ctmenu", 1)]
    [Guid(PackageGuids.NorlelioDocifyCodeVistaNetString)]
    public sealed class NorlelioDocifyCodeVistaNetPackage : ToolkitPackage, IDisposable
    {
        private ILogin _loginService;
        private ILogging _loggingService;
        private Domain.Chat.Repository.IChatUserCase _chatService;
        /// <summary>
        /// Guards Dispose so cleanup runs at most once.
        /// </summary>
        private bool disposed;

        protected override async Task InitializeAsync(CancellationToken cancellationToken, IProgress<ServiceProgressData> progress)
        {
            this.RegisterToolWindows();
            // The DTE and shell services below are used from the UI thread, so the switch must
            // come before them.
            await this.JoinableTaskFactory.SwitchToMainThreadAsync(cancellationToken);
            LoggingConfiguration config = new LoggingConfiguration();
            // One file per day under a fixed folder, named from the day, month and year of the
            // event.
            var logfile = new FileTarget("logfile")
            {
                FileName = Path.Combine("C:\\CodeVistaEvent", "log_${date:format=dd-MM-yyyy}.txt"),
                Layout = "${longdate}|${level:uppercase=true}|${logger}|Error Code: ${event-properties:ErrorCode}|${message}|${exception:format=toString,stacktrace}"
            };

            // Only Error and Fatal reach the file; lower levels are dropped.
            config.AddRule(LogLevel.Error, LogLevel.Fatal, logfile);
            LogManager.Configuration = config;
            Logger logger = LogManager.GetCurrentClassLogger();
            try
            {
                // Logged at Error level so it passes the Error-and-above rule and lands in the
                // file.
                logger.Error("Code Vista is running...");
                // The locator must be initialized before the Resolve calls below.
                ServiceLocatorSingleton.Initialize();

                await this.RegisterCommandsAsync();
                _loginService = ServiceLocator.Resolve<ILogin>();
                _loggingService = ServiceLocator.Resolve<ILogging>();
                _chatService = ServiceLocator.Resolve<Domain.Chat.Repository.IChatUserCase>();

                // Find cmd line argument
                object cmdlineObject = await this.GetServiceAsync(typeof(SVsAppCommandLine));
                IVsAppCommandLine cmdline = cmdlineObject as IVsAppCommandLine;
                Microsoft.Assumes.Present(cmdline);
                object dteObject = await this.GetServiceAsync(typeof(DTE));
                DTE2 dte = (DTE2)dteObject;
                Microsoft.Assumes.Present(dte);
                int isPresent;
                // arg holds the value given with /vistalogin; a failing HRESULT throws into the
                // outer catch, which skips the shell lookup and solution events handler.
                ErrorHandler.ThrowOnFailure(cmdline.GetOption("vistalogin", out isPresent, out string arg));

                // The login callback runs only when the switch carries a non-empty value.
                if (!string.IsNullOrEmpty(arg))
                {
                    // Failures in the callback or event logging are logged, and the shell lookup
                    // and solution events handler still run.
                    try
                    {
                        // initial login session using arg
                        await _loginService.HandleCallBack(arg);
                        // logging

                        string ideVersion = "";

                        // Builds the label sent with the events, e.g. Name "Microsoft Visual
                        // Studio" with Version "17.4" gives "Microsoft Visual Studio 2022";
                        // versions not listed use the bare name.
                        switch (dte.Version)
                        {
                            case "17.0":
                            case "17.1":
                            case "17.2":
                            case "17.3":
                            case "17.4":
                            case "17.5":
                            case "17.6":
                            case "17.7":
                            case "17.8":
                            case "17.9":
                                ideVersion = dte.Name + " 2022";
                                break;
                            case "16.0":
                            case "16.1":
                            case "16.2":
                            case "16.3":
                            case "16.4":
                            case "16.5":
                            case "16.6":
                            case "16.7":
                            case "16.8":
                            case "16.9":
                            case "16.10":
                            case "16.11":
                                ideVersion = dte.Name + " 2019";
                                break;
                            default:
                                ideVersion = dte.Name;
                                break;
                        }
                        // Both events are sent only after HandleCallBack returns; if it throws,
                        // neither is logged.
                        await _loggingService.LogEvent(ideVersion, EventCategory.AUTHEN.ToString(), AuthenEvent.CLICK_LOGIN.ToString(), null);
                        await _loggingService.LogEvent(ideVersion, EventCategory.AUTHEN.ToString(), AuthenEvent.LOGIN_SUCCESS.ToString(), null);


                    }
                    catch (Exception ex)
                    {
                        logger.Error(ex, "Sign-in with the vistalogin argument failed");
                    }

                }
                IVsShell shellService = await GetServiceAsync(typeof(SVsShell)) as IVsShell;
                Microsoft.Assumes.Present(shellService);
                new DteSolutionEventsHandler(dte);
            }
            catch (Exception e)
            {
                logger.Error(e, "Code Vista failed to initialize");
            }
        }

        private void OnPasteCommandExecuted(string Guid, int ID, object CustomIn, object CustomOut)
        {
            // Paste event triggered
            if (Guid == VSConstants.CMDSETID.StandardCommandSet97_string && ID == 22)
            {
                System.Windows.Forms.MessageBox.Show("Paste event triggered!");
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (!disposed)
            {

                // Cleanup runs only on explicit disposal, never from the finalizer path.
                if (disposing)
                {

                    // Run blocks until CleanupAsync completes, so the session save and log
                    // submission finish before base disposal.
                    ThreadHelper.JoinableTaskFactory.Run(async () =>
                    {
                        await CleanupAsync();
                    });

                }
                // If CleanupAsync throws, the exception propagates and this flag stays false.
                disposed = true;
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Uses the services resolved in InitializeAsync. Does nothing when they were never resolved
        /// or the user is not logged in; polling stops before the conversation is saved and logs are submitted.
        /// </summary>
        public async Task CleanupAsync()
        {
            if (_loginService != null && await _loginService.IsLogined(true, false))
            {
                _loggingService.StopPolling();
                _loginService.StopPolling();
                //chat auto save
                await _chatService.SaveConversationIdAsync();
                // logging
                await _loggingService.SubmitLog();
                //git logging 
                await _loggingService.SubmitGitLogging();
            }
        }

        /// <summary>
        /// Dispose the object since we no longer need it
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Calls Dispose(false), which skips CleanupAsync.
        /// </summary>
        ~NorlelioDocifyCodeVistaNetPackage()
        {
            Dispose(false);
        }

    }
}
