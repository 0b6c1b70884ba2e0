/*
 * Code-behind for a WPF user control, offered in the toolbox through its attribute, whose
 * constructor loads the content defined in its markup.
 */
using System.Windows;
using System.Windows.Controls;

namespace Norlelio.Docify.CodeVistaNet
{
    [ProvideToolboxControl("Norlelio.Docify.CodeVistaNet.UserProfileControl", true)]
    public partial class UserProfileControl : UserControl
    {
        public UserProfileControl()
        {
            this.InitializeComponent();
        }

        private void Button1_Click(object sender, RoutedEventArgs e)
        {
        }
    }
}
