using System;
using Microsoft.VisualStudio.Shell.Interop;

namespace Norlelio.Docify.CodeVistaNet.Event
{
    public class ShellPropertyEventsHandler : IVsShellPropertyEvents
    {
        public event EventHandler BeforeShutdown;

        public int OnShellPropertyChange(int propid, object var)
        {
            // BeforeShutdown is raised when the shell turns zombie, that is when it starts to shut
            // down; every other property change is ignored.
            if (propid == (int)__VSSPROPID.VSSPROPID_Zombie && var is bool isZombie && isZombie)
            {
                BeforeShutdown?.Invoke(this, EventArgs.Empty);
            }
            // Zero is S_OK, so this handler never reports a failure to the shell.
            return 0;
        }
    }
}
