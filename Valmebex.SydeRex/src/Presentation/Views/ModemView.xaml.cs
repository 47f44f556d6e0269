/*
 * Copies the state of two toggle switches, period and HTTP, into the bound ModemViewModel. Each
 * switch has a checked and an unchecked handler, and both read the switch's current IsChecked
 * rather than assuming a value, so the view model always gets the switch's actual state.
 */
using Valmebex.SydeRex.Application.ViewModels;
using System.Windows;
using System.Windows.Controls;
using ToggleSwitch;

namespace Valmebex.SydeRex.Presentation.Views
{
    public partial class ModemView : UserControl
    {
        public ModemView()
        {
            InitializeComponent();
        }

        private void Period_Checked(object sender, RoutedEventArgs e)
        {
            ModemViewModel ModemVM = this.DataContext as ModemViewModel;
            // Events raised while no ModemViewModel is bound are ignored.
            if (ModemVM != null)
            {
                // The cast requires this handler to be wired only to HorizontalToggleSwitch
                // controls.
                HorizontalToggleSwitch toggle = (HorizontalToggleSwitch)sender;
                ModemVM.ModemEveryChecked = toggle.IsChecked;
            }
        }

        /// <summary>
        /// Mirrors Period_Checked so that switching off also updates ModemEveryChecked.
        /// </summary>
        private void Period_UnChecked(object sender, RoutedEventArgs e)
        {
            ModemViewModel ModemVM = this.DataContext as ModemViewModel;
            if (ModemVM != null)
            {
                HorizontalToggleSwitch toggle = (HorizontalToggleSwitch)sender;
                ModemVM.ModemEveryChecked = toggle.IsChecked;
            }
        }

        private void HTTP_Checked(object sender, RoutedEventArgs e)
        {
            ModemViewModel ModemVM = this.DataContext as ModemViewModel;
            if (ModemVM != null)
            {
                HorizontalToggleSwitch toggle = (HorizontalToggleSwitch)sender;
                ModemVM.HTTPChecked = toggle.IsChecked;
            }
        }

        /// <summary>
        /// Mirrors HTTP_Checked so that switching off also updates HTTPChecked.
        /// </summary>
        private void HTTP_UnChecked(object sender, RoutedEventArgs e)
        {
            ModemViewModel ModemVM = this.DataContext as ModemViewModel;
            if (ModemVM != null)
            {
                HorizontalToggleSwitch toggle = (HorizontalToggleSwitch)sender;
                ModemVM.HTTPChecked = toggle.IsChecked;
            }
        }


    }
}
