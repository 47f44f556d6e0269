/*
 * Represents one logger in a selectable list: its serial, shown as a hexadecimal display name,
 * plus selection and group flags. The select command toggles IsSelected, and every assignment to
 * IsSelected raises Logfuncselected so a listener can react.
 */
using System;
using Valmebex.MVVM;

namespace Valmebex.SydeRex.Application.ViewModels
{
   public class LoggerViewModel : ViewModel
    {
        #region Events

        public event EventHandler Logfuncselected;

        #endregion

        #region Declarations

        #region Serial

        private Int64 m_Serial;
        public Int64 Serial
        {
            get
            {
                return m_Serial;
            }
            set
            {
                m_Serial = value;
                // Formats the serial as uppercase hex without a prefix, e.g. 255 becomes "FF"; a
                // negative value shows its 64-bit two's complement form.
                this.DisplayName = value.ToString("X");
                OnPropertyChanged(() => Serial);
            }
        }

        #endregion

        #region IsSelected

        private Boolean m_IsSelected;
        public Boolean IsSelected
        {
            get
            {
                return m_IsSelected;
            }
            set
            {
                m_IsSelected = value;
                OnPropertyChanged(() => IsSelected);
                // The event fires after the property notification on every assignment, even one
                // that keeps the same value.
                OnLogfuncselected();
            }
        }

        #endregion

        #region IsInGroup

        private Boolean m_IsInGroup;
        public Boolean IsInGroup
        {
            get
            {
                return m_IsInGroup;
            }
            set
            {
                m_IsInGroup = value;
                OnPropertyChanged(() => IsInGroup);

            }
        }

        #endregion


        #region Commands

        private RelayCommand m_SelectCommand;
        public RelayCommand SelectCommand
        {
            get
            {
                return m_SelectCommand;
            }
            set
            {
                m_SelectCommand = value;
                OnPropertyChanged(() => SelectCommand);
            }
        }


        #endregion

        #endregion

        #region Constructors

        public LoggerViewModel()
        {
            // The command parameter is ignored; each execution flips the current selection.
            SelectCommand = new RelayCommand(p => { ChangeSelection(); });
        }

        #endregion

        #region Methods

        private void ChangeSelection()
        {
            IsSelected = !IsSelected;
        }

        #endregion

        #region Events Methods  

        public void OnLogfuncselected()
        {
            // Copying the delegate to a local first means a handler removed on another thread
            // between the null check and the call cannot cause a null reference.
            EventHandler handler = Logfuncselected;
            if (handler != null)
            {
                handler(this, System.EventArgs.Empty);
            }
        }

        #endregion
    }
}
