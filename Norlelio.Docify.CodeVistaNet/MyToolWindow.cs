/*
 * Defines the "CODEVISTA: CHAT" tool window. Its pane uses the stock tool-window icon, and its
 * content is a MyToolWindowControl whose view model receives the current color theme ID.
 * CreateAsync reads the theme first. The theme comes from the user settings store on the main
 * thread: the ColorTheme string under the ApplicationPrivateSettings path is split on '*', and its
 * third part is parsed as a Guid. A missing setting, a part count other than three or an
 * unparsable third part all yield Guid.Empty.
 */
using Community.VisualStudio.Toolkit;
using Microsoft.VisualStudio.Imaging;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System;
using System.Windows;
using Microsoft.VisualStudio.Settings;
using Microsoft.VisualStudio.Shell.Settings;
using NLog.Targets.Wrappers;
using Norlelio.Docify.CodeVistaNet.EventBroker;

namespace Norlelio.Docify.CodeVistaNet
{
    using Community.VisualStudio.Toolkit;
    using Microsoft.VisualStudio.Shell;
    using System.Runtime.InteropServices;

 public class MyToolWindow : BaseToolWindow<MyToolWindow>
    {
        private readonly ConversationHistoryEventHandler _eventBroker;
        public override string GetTitle(int toolWindowId)
        {
            return "CODEVISTA: CHAT";
        }
        public override Type PaneType => typeof(Pane);

        /// <summary>
        /// This GUID identifies the pane class to the shell.
        /// </summary>
        [Guid("32745026-58f5-42c5-9477-a40d19eecce0")]
        internal class Pane : ToolkitToolWindowPane
        {
            public Pane()
            {
                BitmapImageMoniker = KnownMonikers.ToolWindow;
            }
        }
        public override async Task<FrameworkElement> CreateAsync(int toolWindowId, CancellationToken cancellationToken)
        {
            Guid currentTheme = await GetCurrentThemeAsync(cancellationToken);

            return new MyToolWindowControl()
            {
                DataContext = new MyToolWindowViewModel(currentTheme)
            };
        }
        private async Task<Guid> GetCurrentThemeAsync(CancellationToken cancellationToken)
        {
            // The settings store is read on the main thread, so the method switches there first.
            await ThreadHelper.JoinableTaskFactory.SwitchToMainThreadAsync(cancellationToken);

            var settingsManager = new ShellSettingsManager(await VS.Services.GetSettingsManagerAsync());
            SettingsStore settingsStore = settingsManager.GetReadOnlySettingsStore(SettingsScope.UserSettings);

            var path = @"ApplicationPrivateSettings\Microsoft\VisualStudio";

             if (settingsStore.CollectionExists(path) &&
                 settingsStore.PropertyExists(path, "ColorTheme"))
             {
                string settingsValue = settingsStore.GetString(path, "ColorTheme");
                string[] themeParts = settingsValue.Split('*');

                // The setting must split into exactly three '*'-separated parts, and only the
                // third is parsed as the theme GUID.
                if (themeParts.Length == 3 && Guid.TryParse(themeParts[2], out var themeId))
                {
                    return themeId;
                }
             }
            return Guid.Empty;
        }
    }
}
