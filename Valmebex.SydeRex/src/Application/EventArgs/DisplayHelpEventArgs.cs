/*
 * Carries the help view model to show. It does not derive from EventArgs.
 */
using Valmebex.SydeRex.Application.HelpViewModels;
using System;

namespace Valmebex.SydeRex.Application.EventArgs
{
    public class DisplayHelpEventArgs
    {
        public HelpViewModel Content { get; set; }
    }
}
