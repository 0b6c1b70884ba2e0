// Stand-in for the NuGet package Community.VisualStudio.Toolkit (not served by the package
// registry here), with only the members this extension calls. Written over the real VS SDK.
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using Microsoft.VisualStudio.Shell;

namespace Community.VisualStudio.Toolkit
{
    internal interface IToolkitToolWindow
    {
        Type PaneType { get; }
        string GetTitle(int toolWindowId);
        Task<FrameworkElement> CreateAsync(int toolWindowId, CancellationToken cancellationToken);
        void Bind(ToolkitPackage package);
    }

    /// <summary>
    /// A tool window registered by RegisterToolWindows: its pane (of type <see cref="PaneType"/>)
    /// is created by the package with <see cref="CreateAsync"/>'s element as Content.
    /// </summary>
    public abstract class BaseToolWindow<T> : IToolkitToolWindow where T : BaseToolWindow<T>, new()
    {
        // The instance RegisterToolWindows made for T.
        private static BaseToolWindow<T> s_registered;
        private ToolkitPackage _ownerPackage;

        public abstract string GetTitle(int toolWindowId);

        /// <summary>The ToolWindowPane subclass (with a [Guid] and a parameterless constructor) hosting the content.</summary>
        public abstract Type PaneType { get; }

        public abstract Task<FrameworkElement> CreateAsync(int toolWindowId, CancellationToken cancellationToken);

        void IToolkitToolWindow.Bind(ToolkitPackage package)
        {
            _ownerPackage = package;
            s_registered = this;
        }

        /// <summary>
        /// Shows the tool window with instance <paramref name="id"/>, creating it when it does not
        /// exist and <paramref name="create"/> is true; returns its pane, or null.
        /// </summary>
        public static async Task<ToolWindowPane> ShowAsync(int id = 0, bool create = true)
        {
            BaseToolWindow<T> tool = s_registered
                ?? throw new InvalidOperationException($"{typeof(T).Name} is not registered: call RegisterToolWindows() in the package's InitializeAsync.");
            ToolkitPackage package = tool._ownerPackage;
            await package.JoinableTaskFactory.SwitchToMainThreadAsync(package.DisposalToken);
            return await package.ShowToolWindowAsync(tool.PaneType, id, create, package.DisposalToken);
        }
    }

    /// <summary>The base of the panes named by BaseToolWindow&lt;T&gt;.PaneType.</summary>
    public class ToolkitToolWindowPane : ToolWindowPane
    {
        public ToolkitToolWindowPane()
        {
        }
    }

    public static class WindowGuids
    {
        public const string SolutionExplorer = "3ae79031-e1bc-11d0-8f78-00a0c9110057";
    }
}
