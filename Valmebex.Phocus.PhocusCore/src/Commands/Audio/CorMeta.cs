using System;
using System.Collections.Generic;
using System.Linq;
using Valmebex.Phocus.PhocusCore.Fields;

namespace Valmebex.Phocus.PhocusCore.Commands.Audio
{
    public class CorMeta : PhocusCommand
    {
        #region Private

        private const String COMMAND = "CORMETA";

        #endregion

        #region Public Properties

        public FieldInt32 index { get { return (FieldInt32)Fields[0]; } }

        public Int32 NoiseSamples { get; set; }
        public Int32 NoiseRate { get; set; }
        public Int32 NoiseDepth { get; set; }
        public Int32 RadioSamples { get; set; }
        public Int32 RadioRate { get; set; }
        public Int32 RadioDepth { get; set; }

        #endregion

        #region Constructor

        /// <summary>
        /// Creates a new command. 
        /// </summary>
        /// <param name="strSendPrefix">Send prefix for this command (defaults to a forward slash).</param>

        public CorMeta(string strSendPrefix = "/")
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
                NoiseSamples = Int32.Parse(commandResult["NOISE SAMPLES"]);
                RadioSamples = Int32.Parse(commandResult["RADIO SAMPLES"]);
            }
            catch { return false; }
            
            // We don't really have to worry about whether these are present in the file.  
            // If they aren't then we can just set them to something suitable for what each rev of code is using.
            try
            {
                NoiseRate = Int32.Parse(commandResult["NOISE RATE"]);
                if (NoiseRate==0) NoiseRate = 5000;
                
                NoiseDepth = Int32.Parse(commandResult["NOISE BITS"]);
                if (NoiseDepth==0) NoiseDepth = 12;
                
                RadioRate = Int32.Parse(commandResult["RADIO RATE"]);
                if (RadioRate==0) RadioRate = 5000;
                
                RadioDepth = Int32.Parse(commandResult["RADIO BITS"]);
                if (RadioDepth==0) RadioDepth = 12;

            }
            catch 
            { 
                NoiseRate = 5000;
                NoiseDepth = 12;
                RadioRate = 5000;
                RadioDepth = 12;
            }

            return true;
        }

        #endregion
    }
}
