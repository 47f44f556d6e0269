/*
 * Code-behind for a help panel whose table lists every entry of the shared LCF colour collection.
 */
using Valmebex.SydeRex.Foundation;
using System.Windows.Controls;

namespace Valmebex.SydeRex.Presentation.HelpViews
{

    public partial class DataViewHelp : UserControl
    {

        public DataViewHelp()
        {
            InitializeComponent();
            LCFHelpTable.ItemsSource = LCFColour.LCFCollection;
        }

    }
}
