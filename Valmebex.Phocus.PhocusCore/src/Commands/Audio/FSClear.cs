using System;
using Valmebex.Phocus.PhocusCore.Fields;

namespace Valmebex.Phocus.PhocusCore.Commands.Audio
{
    public class FSClear : PhocusCommand
    {
        #region Private

        private const String COMMAND = "FSCLEAR";

        #endregion

        #region Constructor

        /// <summary>
        /// Creates a new command. 
        /// </summary>
        /// <param name="strSendPrefix">Send prefix for this command (defaults to a forward slash).</param>

        public FSClear(string strSendPrefix = "/")
            : base(COMMAND, strSendPrefix, "")
        {
        }

        #endregion
    }
}
