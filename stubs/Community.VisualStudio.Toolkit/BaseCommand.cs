// Stand-in for the NuGet package Community.VisualStudio.Toolkit (not served by the package
// registry here), with only the members this extension calls. Written over the real VS SDK.
using System;
using System.ComponentModel.Design;
using Microsoft.VisualStudio.Shell;
using Task = System.Threading.Tasks.Task;

namespace Community.VisualStudio.Toolkit
{
    /// <summary>
    /// Binds a BaseCommand&lt;T&gt; class to a command of the command table. Without a Guid the
    /// command set is the package class's [Guid].
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
    public sealed class CommandAttribute : Attribute
    {
        public CommandAttribute(int id)
        {
            Id = id;
        }

        public CommandAttribute(string guid, int id)
        {
            Guid = new Guid(guid);
            Id = id;
        }

        /// <summary>The command set; Guid.Empty means the package's own Guid.</summary>
        public Guid Guid { get; }

        public int Id { get; }
    }

    internal interface IToolkitCommand
    {
        OleMenuCommand Bind(AsyncPackage package, CommandID id);
    }

    /// <summary>
    /// A menu command created by RegisterCommandsAsync. Deliberately exposes no member named
    /// "Package", so that Package.GetGlobalService in subclasses means the VS SDK class.
    /// </summary>
    public abstract class BaseCommand<T> : IToolkitCommand where T : class, new()
    {
        private AsyncPackage _ownerPackage;

        OleMenuCommand IToolkitCommand.Bind(AsyncPackage package, CommandID id)
        {
            _ownerPackage = package;
            return new OleMenuCommand(OnExecute, id);
        }

        /// <summary>Runs when the command is invoked, on the package's JoinableTaskFactory.</summary>
        protected virtual Task ExecuteAsync(OleMenuCmdEventArgs e)
        {
            return Task.CompletedTask;
        }

        private void OnExecute(object sender, EventArgs e)
        {
            var args = e as OleMenuCmdEventArgs ?? new OleMenuCmdEventArgs(null, IntPtr.Zero);
            var jtf = _ownerPackage?.JoinableTaskFactory ?? ThreadHelper.JoinableTaskFactory;
            _ = jtf.RunAsync(async () =>
            {
                try
                {
                    await ExecuteAsync(args);
                }
                catch (Exception ex)
                {
                    ActivityLog.TryLogError(typeof(T).FullName, ex.ToString());
                }
            });
        }
    }
}
