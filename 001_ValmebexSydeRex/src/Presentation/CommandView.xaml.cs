/*
 * Code-behind for a view whose markup holds only an empty grid; constructing it just loads that
 * markup through InitializeComponent.
 */
using System.Windows.Controls;

namespace Valmebex.SydeRex.Presentation
{
    /// <summary>
    /// Interaction logic for CommandView.xaml
    /// </summary>
    public partial class CommandView : UserControl
    {
        public CommandView()
        {
            InitializeComponent();
        }
    }
}
