using System;
using System.Collections.Generic;
using System.Linq;
using Valmebex.Phocus.PhocusCore.Fields;

namespace Valmebex.Phocus.PhocusCore.Commands.Audio
{
    public class CorDL : PhocusCommand
    {
        #region Private

        private const String COMMAND = "CORDL";

        #endregion

        #region Public Properties

        public FieldInt32 Log_ID { get { return (FieldInt32)Fields[0]; } }
        public FieldDateTime TimeStamp { get { return (FieldDateTime)Fields[1]; } }
        public FieldString Type { get { return (FieldString)Fields[2]; } }
        public FieldString Data_Type { get { return (FieldString)Fields[3]; } }
        public FieldInt32 Noise_Pages { get { return (FieldInt32)Fields[4]; } }
        public FieldInt32 Radio_Pages { get { return (FieldInt32)Fields[5]; } }
        public FieldString Sync { get { return (FieldString)Fields[6]; } }
        public FieldString RTC { get { return (FieldString)Fields[7]; } }
        public FieldDateTime Start_Time { get { return (FieldDateTime)Fields[8]; } }
        public FieldInt32 Noise_Gain { get { return (FieldInt32)Fields[9]; } }

        #endregion

        #region Constructor

        /// <summary>
        /// Creates a new command. 
        /// </summary>
        /// <param name="strSendPrefix">Send prefix for this command (defaults to blank).</param>

        public CorDL(string strSendPrefix = "")
            : base(COMMAND, strSendPrefix, "")
        {
            Fields.Add(new FieldInt32()); // Log ID
            Fields.Add(new FieldDateTime()); // Timestamp
            Fields.Add(new FieldString()); // Type
            Fields.Add(new FieldString()); // Data type
            Fields.Add(new FieldInt32()); // Noise pages
            Fields.Add(new FieldInt32()); // Radio pages
            Fields.Add(new FieldString()); // Sync
            Fields.Add(new FieldString()); // RTC
            Fields.Add(new FieldDateTime()); // Start time
            Fields.Add(new FieldInt32()); // Noise gain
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

            return true;
        }

        #endregion
    }
}
