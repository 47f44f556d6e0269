/*
 * Forwards day checkbox changes to the bound DriveByViewModel, using the checkbox label as the day
 * name.
 */
using Valmebex.SydeRex.Application.ViewModels;
using System;
using System.Windows;
using System.Windows.Controls;

namespace Valmebex.SydeRex.Presentation.Views
{
    /// <summary>
    /// Interaction logic for DriveByView.xaml
    /// </summary>
    public partial class DriveByView : UserControl
    {
        public DriveByView()
        {
            InitializeComponent();
        }
        private void SetDayHandler(object sender, RoutedEventArgs e)
        {
            // The label text must be the day name SetDay expects; IsChecked becomes 1 when checked
            // and 0 when unchecked or unset.
            CheckBox cb = (CheckBox)sender;
            (this.DataContext as DriveByViewModel).SetDay(cb.Content.ToString(), Convert.ToInt32(cb.IsChecked));
        }
    }
}
