/*
 * Code-behind for a settings view that does nothing beyond loading the components defined in its
 * XAML.
 */
using System.Windows;
using System.Windows.Controls;
using Valmebex.SydeRex.Foundation.View;
using System.Net.NetworkInformation;

namespace Valmebex.SydeRex.Presentation.Views
{
    /// <summary>
    /// Interaction logic for SettingsPhocus.xaml
    /// </summary>
    public partial class SettingsPhocus : UserControl
    {
        public SettingsPhocus()
        {
            InitializeComponent();
        }
    }
}
