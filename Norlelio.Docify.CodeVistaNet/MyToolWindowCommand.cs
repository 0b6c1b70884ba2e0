using System.Threading.Tasks;
using Community.VisualStudio.Toolkit;
using Microsoft.VisualStudio.Shell;

namespace Norlelio.Docify.CodeVistaNet
{
    /// <summary>
    /// Id PackageIds.MyCommand must match the button id declared in the command table.
    /// </summary>
    [Command(PackageIds.MyCommand)]
    internal sealed class MyToolWindowCommand : BaseCommand<MyToolWindowCommand>
    {
        protected override Task ExecuteAsync(OleMenuCmdEventArgs e)
        {
            return MyToolWindow.ShowAsync(id: 0, create: true);
        }
    }
}
