using System;
using System.Threading;

namespace Valmebex.Threading
{
    /// <summary>
    /// Provides get/set methods for ISubroutines.
    /// </summary>
    public interface ISubroutine
    {
        /// <summary>
        /// Gets the SynchronizationContext associated to the subroutine.
        /// </summary>
        SynchronizationContext SyncContext { get; }

        /// <summary>
        /// Starts execution of the subroutine.
        /// </summary>
        void Execute();

        /// <summary>
        /// Occurs when execution of the subroutine has finished.
        /// </summary>
        event EventHandler Completed;
    }
}
