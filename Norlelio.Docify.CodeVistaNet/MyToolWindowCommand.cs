using System.Threading.Tasks;
using Community.VisualStudio.Toolkit;
using Microsoft.VisualStudio.Shell;

namespace Norlelio.Docify.CodeVistaNet
{
    /// <summary>
    /// Id 256 must match the button id declared in the command table.
    /// </summary>
    [Command(256)]
    internal sealed class MyToolWindowCommand : BaseCommand<MyToolWindowCommand>
    {
        protected override Task ExecuteAsync(OleMenuCmdEventArgs e)
        {
            return MyToolWindow.ShowAsync(id: 0, create: true);
        }
    }
}
