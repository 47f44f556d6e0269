using System;

namespace Valmebex.Utilities
{
    /// <summary>
    /// Get/set methods for writing to a message output window.
    /// </summary>
    public interface IMessageOutputProvider
    {
        /// <summary>
        /// Occurs when a message has been posted.
        /// </summary>
        event EventHandler<MessageOutputEventArgs> MessagePosted;
    }
}
