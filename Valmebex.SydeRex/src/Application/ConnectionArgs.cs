/*
 * Carries one device reference as message data. The setter is private, so the device given to the
 * constructor cannot be replaced afterwards.
 */
using System;

namespace Valmebex.SydeRex.Application
{
    /// <summary>
    /// Arguments for a 'FromScreen' Message in the Mediator pattern.
    /// </summary>
    public class ConnectionArgs : System.EventArgs
    {
        /// <summary>
        /// The device this message relates to.
        /// </summary>
        public PhocusDevice Device { get; private set; }

        /// <summary>
        /// Initialises a new instance of a 'ConnectionArgs' class.
        /// </summary>
        /// <param name="device">The device this message relates to.</param>
        public ConnectionArgs(PhocusDevice device)
        {
            Device = device;
        }
    }           
}
