/*
 * Code-behind for a file list view whose date range pickers start on the current day; other
 * behaviour comes from its XAML and view model.
 */
using Valmebex.SydeRex.Application.ViewModels;
using Valmebex.SydeRex.Foundation;
using Valmebex.SydeRex.Foundation.View;
using System;
using System.Windows;
using System.Windows.Controls;

namespace Valmebex.SydeRex.Presentation.Views
{
    /// <summary>
    /// Interaction logic for FilesView.xaml
    /// </summary>
    public partial class FilesView : UserControl
    {
        public FilesView()
        {
            InitializeComponent();
            // Setting both pickers to now makes the initial range cover only today.
            DateFrom.SelectedDate = DateTime.Now;
            DateTo.SelectedDate = DateTime.Now;
        }



        public void GetSelected(int p_index)
        {
            try
            {
            }
            catch (Exception ex)
            {
                ViewLog.Out("error obtaining filename for index " + p_index.ToString(), ex);
            }
        }

    }
}
