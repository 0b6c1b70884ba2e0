using System;
using Microsoft.VisualStudio.Shell.Interop;

namespace Norlelio.Docify.CodeVistaNet.Event
{
    public class ShellPropertyEventsHandler : IVsShellPropertyEvents
    {
        public event EventHandler BeforeShutdown;

        public int OnShellPropertyChange(int propid, object var)
        {
            // The event named BeforeShutdown is raised only for the shell-initialized property id;
            // every other property change is ignored.
            if (propid == (int)__VSSPROPID4.VSSPROPID_ShellInitialized)
            {
                BeforeShutdown?.Invoke(this, EventArgs.Empty);
            }
            // Zero is S_OK, so this handler never reports a failure to the shell.
            return 0;
        }
    }
}
