/*
 * Code-behind for a WPF user control that adds no logic beyond loading its markup.
 */
using System.Windows.Controls;

namespace Norlelio.Docify.CodeVistaNet.ToolWindows
{
    /// <summary>
    /// Interaction logic for MessageUserControl.xaml
    /// </summary>
    public partial class MessageUserControl : UserControl
    {
        public MessageUserControl()
        {
            // InitializeComponent is generated from the XAML and builds the control's visual tree.
            this.InitializeComponent();
        }
    }
}
