// Stand-in for the NuGet package Community.VisualStudio.Toolkit (not served by the package
// registry here), with only the members this extension calls. Written over the real VS SDK.
using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using Task = System.Threading.Tasks.Task;

namespace Community.VisualStudio.Toolkit
{
    /// <summary>
    /// An AsyncPackage that creates the panes of the tool windows registered with
    /// <see cref="ToolkitRegistrationExtensions.RegisterToolWindows"/>: it is their asynchronous
    /// factory, gives their title, and sets each new pane's Content to the tool window's
    /// CreateAsync result.
    /// </summary>
    public abstract class ToolkitPackage : AsyncPackage
    {
        // Pane type -> tool window registered for it.
        private readonly Dictionary<Type, IToolkitToolWindow> _toolWindows = new Dictionary<Type, IToolkitToolWindow>();

        internal void AddToolWindow(IToolkitToolWindow toolWindow)
        {
            lock (_toolWindows)
            {
                _toolWindows[toolWindow.PaneType] = toolWindow;
            }
        }

        private IToolkitToolWindow FindToolWindow(Type paneType)
        {
            lock (_toolWindows)
            {
                return paneType != null && _toolWindows.TryGetValue(paneType, out IToolkitToolWindow tool) ? tool : null;
            }
        }

        private IToolkitToolWindow FindToolWindow(Guid paneGuid)
        {
            lock (_toolWindows)
            {
                return _toolWindows.Values.FirstOrDefault(t => t.PaneType.GUID == paneGuid);
            }
        }

        public override IVsAsyncToolWindowFactory GetAsyncToolWindowFactory(Guid toolWindowType)
        {
            // The shell asks on its own thread; the base lookup is the SDK's own answer.
#pragma warning disable VSTHRD010
            return FindToolWindow(toolWindowType) != null ? this : base.GetAsyncToolWindowFactory(toolWindowType);
#pragma warning restore VSTHRD010
        }

        protected override string GetToolWindowTitle(Type toolWindowType, int id)
        {
            IToolkitToolWindow tool = FindToolWindow(toolWindowType);
            return tool != null ? tool.GetTitle(id) : base.GetToolWindowTitle(toolWindowType, id);
        }

        /// <summary>The FrameworkElement built here is the creation context handed to <see cref="InstantiateToolWindow(Type, object)"/>.</summary>
        protected override async Task<object> InitializeToolWindowAsync(Type toolWindowType, int id, CancellationToken cancellationToken)
        {
            IToolkitToolWindow tool = FindToolWindow(toolWindowType);
            if (tool == null)
            {
                return await base.InitializeToolWindowAsync(toolWindowType, id, cancellationToken);
            }
            // WPF elements belong to the UI thread.
            await JoinableTaskFactory.SwitchToMainThreadAsync(cancellationToken);
            return await tool.CreateAsync(id, cancellationToken);
        }

        protected override WindowPane InstantiateToolWindow(Type toolWindowType, object context)
        {
            if (FindToolWindow(toolWindowType) != null && context is FrameworkElement content)
            {
                var pane = (WindowPane)Activator.CreateInstance(toolWindowType, nonPublic: true);
                pane.Content = content;
                return pane;
            }
            return base.InstantiateToolWindow(toolWindowType, context);
        }
    }

    public static class ToolkitRegistrationExtensions
    {
        /// <summary>
        /// Registers every non-abstract BaseToolWindow&lt;T&gt; subclass of the package's assembly:
        /// one instance each, bound to this package, which then creates its pane.
        /// </summary>
        public static void RegisterToolWindows(this ToolkitPackage package)
        {
            if (package == null) throw new ArgumentNullException(nameof(package));
            foreach (Type type in LoadableTypes(package.GetType().Assembly))
            {
                if (type.IsAbstract || !DerivesFromGeneric(type, typeof(BaseToolWindow<>)))
                    continue;
                var tool = (IToolkitToolWindow)Activator.CreateInstance(type, nonPublic: true);
                tool.Bind(package);
                package.AddToolWindow(tool);
            }
        }

        /// <summary>
        /// Creates every non-abstract BaseCommand&lt;T&gt; subclass of the package's assembly that
        /// carries a <see cref="CommandAttribute"/>, and adds its OleMenuCommand to the package's
        /// OleMenuCommandService. The command set defaults to the package class's [Guid].
        /// </summary>
        public static async Task RegisterCommandsAsync(this AsyncPackage package)
        {
            if (package == null) throw new ArgumentNullException(nameof(package));
            await package.JoinableTaskFactory.SwitchToMainThreadAsync(package.DisposalToken);
            var commandService = await package.GetServiceAsync(typeof(IMenuCommandService)) as OleMenuCommandService;
            if (commandService == null)
                throw new InvalidOperationException("The package has no OleMenuCommandService.");

            Guid packageGuid = package.GetType().GUID;
            foreach (Type type in LoadableTypes(package.GetType().Assembly))
            {
                CommandAttribute attribute = type.GetCustomAttribute<CommandAttribute>();
                if (type.IsAbstract || attribute == null || !DerivesFromGeneric(type, typeof(BaseCommand<>)))
                    continue;
                object instance;
                try
                {
                    instance = Activator.CreateInstance(type, nonPublic: true);
                }
                catch (TargetInvocationException ex) when (ex.InnerException != null)
                {
                    System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(ex.InnerException).Throw();
                    throw;
                }
                var command = (IToolkitCommand)instance;
                var id = new CommandID(attribute.Guid == Guid.Empty ? packageGuid : attribute.Guid, attribute.Id);
                commandService.AddCommand(command.Bind(package, id));
            }
        }

        private static IEnumerable<Type> LoadableTypes(Assembly assembly)
        {
            try
            {
                return assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException ex)
            {
                return ex.Types.Where(t => t != null);
            }
        }

        private static bool DerivesFromGeneric(Type type, Type genericDefinition)
        {
            for (Type t = type.BaseType; t != null; t = t.BaseType)
            {
                if (t.IsGenericType && t.GetGenericTypeDefinition() == genericDefinition)
                    return true;
            }
            return false;
        }
    }
}
