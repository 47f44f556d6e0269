/*
 * Code-behind for the view of a CommandViewModel: a button with its label and tooltip that runs its
 * command; constructing it just loads that markup through InitializeComponent.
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
