/*
 * Event data for showing a log: a title, an output provider and optional content items. Only the
 * title and provider are set by the constructor.
 */
using Valmebex.SydeRex.Application;
using Valmebex.Utilities;
using System.Collections;
using System.Collections.Generic;

namespace Valmebex.SydeRex.Application.EventArgs
{
    public class DisplayLogEventArgs : System.EventArgs
    {
        public IMessageOutputProvider OutputProvider { get; set; }

        public string Title { get; set; }

        /// <summary>
        /// Stays null until a caller assigns it, because the constructor leaves it unset.
        /// </summary>
        public IEnumerable<object> Content { get; set; }

        public DisplayLogEventArgs(string title, IMessageOutputProvider outputProvider)
        {
            Title = title;
            OutputProvider = outputProvider;

        }
    }
}
