/*
 * Code-behind for a XAML resource dictionary; the constructor loads its markup through
 * InitializeComponent.
 */
using System.Windows;

namespace Norlelio.Docify.CodeVistaNet.Resources
{
    public partial class StyleResource: ResourceDictionary
    {
        public StyleResource()
        {
            InitializeComponent();
        }
    }
}
