using System;
using System.Collections.Generic;
using System.Linq;
using Valmebex.Phocus.PhocusCore.Fields;

namespace Valmebex.Phocus.PhocusCore.Commands.Audio
{
    public class Cordump : PhocusCommand
    {
        #region Private

        private const String COMMAND = "CORDUMP";

        #endregion

        #region Public Properties

        public FieldInt32 file { get { return (FieldInt32)Fields[0]; } }

        public String SoundString { get; private set; }

        #endregion

        #region Constructor

        /// <summary>
        /// Creates a new command. 
        /// </summary>
        /// <param name="strSendPrefix">Send prefix for this command (defaults to a forward slash).</param>

        public Cordump(string strSendPrefix = "/")
            : base(COMMAND, strSendPrefix, "")
        {
            Fields.Add(new FieldInt32()); // file
        }

        #endregion

        #region Overrides

        /// <summary>
        /// Parses the response.
        /// </summary>
        /// <param name="commandResult">Raw lines from the response of the command with key/value pairs.</param>
        /// <returns>True if success; otherwise false.</returns>

        protected override bool OnParse(Dictionary<string, string> commandResult)
        {
            try
            {
                SoundString = commandResult["AUDIO"];
                return true;
            }
            catch { return false; }
        }

        public void SetSound(string content)
        {
            SoundString = content;

        }
        #endregion
    }
}
