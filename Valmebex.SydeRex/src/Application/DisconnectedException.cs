/*
 * Exception that records which device lost its connection. It passes an empty message and no inner
 * exception to its base.
 */
using Valmebex.SydeRex.Application;
using Valmebex.Phocus.PhocusCore.Exceptions;

namespace Valmebex.SydeRex.Application
{
    public class DisconnectedException : PhocusCommandException
    {
        public PhocusDevice Device { get; private set; }
        public DisconnectedException(PhocusDevice device)
            : base("", null)
        {
            Device = device;
        }
    }
}
