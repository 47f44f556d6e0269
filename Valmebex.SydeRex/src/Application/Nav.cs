/*
 * Lazily creates and hands out one shared NavigationService<Page> bound to the
 * MessageKeys.Navigate key. The first caller of Service creates it, and every later caller gets
 * the same instance.
 */
using System.Threading;
using System.Windows.Controls;
using Valmebex.MVVM.Messaging;

namespace Valmebex.SydeRex.Application
{
    /// <summary>
    /// Global navigation service.
    /// </summary>
    public static class Nav
    {
        #region Fields
        /// <summary>
        /// Instance of a Locker used to control read and write operations from multiple thread instances.
        /// </summary>
        static readonly ReaderWriterLockSlim padlock = new ReaderWriterLockSlim();
        /// <summary>
        /// Local variable for the service instance.
        /// </summary>
        static NavigationService<Page> m_Service = null;
        #endregion


        #region Public Properties
        /// <summary>
        /// Gets the instance of the global navigation service.
        /// </summary>
        public static NavigationService<Page> Service
        {
            get
            {
                // The Monitor lock on padlock lets only one thread at a time into this block. The
                // null check and the creation therefore cannot interleave between threads.
                lock (padlock)
                {
                    // Lock for writing to ensure another thread hasn't already written to this value.
                    padlock.EnterUpgradeableReadLock();
                    if (m_Service == null)
                    {
                        try
                        {
                            // ReaderWriterLockSlim allows moving from the upgradeable read lock
                            // held here to the write lock. This only works when the write lock is
                            // taken inside it, as here.
                            padlock.EnterWriteLock();
                            m_Service = new NavigationService<Page>(MessageKeys.Navigate);
                        }
                        finally
                        {
                            // Ensure write lock is exited.
                            padlock.ExitWriteLock();
                        }
                    }
                    //Exit read lock to allow other threads to access instance.
                    padlock.ExitUpgradeableReadLock();
                    // The instance is never reset after creation, so the same service is returned
                    // for the life of the process.
                    return m_Service;
                }
            }
        }
        #endregion
    }
}
