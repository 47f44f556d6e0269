/*
 * Carries the dialog view model to show. The class is internal, does not derive from EventArgs,
 * and Dialog stays null until assigned.
 */
using Valmebex.SydeRex.Application.ViewModels;

namespace Valmebex.SydeRex.Application.EventArgs
{
    /// <summary>
    /// Arguments for showing a dialog.
    /// </summary>
    class ShowDialogEventArgs
    {
        /// <summary>
        /// The <see cref="DialogViewModel"/> to show.
        /// </summary>
        public DialogViewModel Dialog
        {
            get;
            set;
        }
    }
}
