/*
 * A view model that holds one flag, LowBattery. Its setter stores the value and raises a
 * property-change notification so that bound views refresh.
 */
using System.Linq.Expressions;
using System.Windows;
using Valmebex.MVVM;

namespace Valmebex.SydeRex.Foundation
{
    internal class DataTableSerialCellModel : CommandViewModel
    {
        private bool m_LowBattery;
        public bool LowBattery
        {
            get { return this.m_LowBattery; }
            // The notification is raised on every set, even when the new value equals the old one.
            set { this.m_LowBattery = value; this.OnPropertyChanged(() => this.LowBattery); }
        }
        #region " Constructor "
        public DataTableSerialCellModel()
        {
        }
        #endregion
    }
}
