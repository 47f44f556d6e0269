/*
 * Code-behind that only loads its markup: two buttons in a stack panel, plus a visual-state group
 * holding Closable and NotClosable states.
 */
using System.Windows;
using System.Windows.Controls;

namespace Valmebex.SydeRex.Presentation
{
    /// <summary>
    /// Interaction logic for HotlinkView.xaml
    /// </summary>
    public partial class HotlinkView : UserControl
    {
        public HotlinkView()
        {
            InitializeComponent();
        }
    }
}
