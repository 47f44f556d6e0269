/*
 * Models the CFGHTTPHYQ command as ten fields in the base Fields list. Three integers for server
 * response, transaction and IP timeout come first, then two strings for the HTTP domain and path,
 * then the port and the noise and radio rate and depth integers. Each accessor casts a fixed
 * index, so the field types added in the constructor must match the casts slot for slot.
 * CFGHTTPWriteHyQ does not derive from PhocusCommand and holds no state.
 */
using System.Collections.Generic;
using Valmebex.Phocus.PhocusCore.Fields;


namespace Valmebex.Phocus.PhocusCore.Commands.Configuration
{
    /// <summary>
    /// This command configures the settings used when sending data via HTTP.
    /// Return: CFGHTTPHYQ [SERVER_RESPONSE] [SERVER_TRANSACTION] [IPTIMEOUT] [HTTP_DOMAIN] [HTTP_PATH] [HTTP_PORT]
    /// [NOISE RATE] [NOISE DEPTH] [RADIO RATE] [RADIO DEPTH]
    /// </summary>
    public class CFGHTTPHYQ : PhocusCommand
    {
        private const string COMMAND = "CFGHTTPHYQ";
        public FieldInt32 response { get { return (FieldInt32)Fields[0]; } }
        public FieldInt32 transaction { get { return (FieldInt32)Fields[1]; } }
        public FieldInt32 ip_timeout { get { return (FieldInt32)Fields[2]; } }
        public FieldString domain { get { return (FieldString)Fields[3]; } }
        public FieldString path { get { return (FieldString)Fields[4]; } }
        public FieldInt32 port { get { return (FieldInt32)Fields[5]; } }
        public FieldInt32 noise_rate { get { return (FieldInt32)Fields[6]; } }
        public FieldInt32 noise_depth { get { return (FieldInt32)Fields[7]; } }
        public FieldInt32 radio_rate { get { return (FieldInt32)Fields[8]; } }
        public FieldInt32 radio_depth { get { return (FieldInt32)Fields[9]; } }

        public CFGHTTPHYQ(string strSendPrefix = "")
            : base(CFGHTTPHYQ.COMMAND, strSendPrefix)
        {
            Fields.Add(new FieldInt32());
            Fields.Add(new FieldInt32());
            Fields.Add(new FieldInt32());
            // Slots 3 and 4 are the only FieldString entries; domain and path cast them to
            // FieldString, so any other type here would fail that cast.
            Fields.Add(new FieldString());
            Fields.Add(new FieldString());
            Fields.Add(new FieldInt32());
            Fields.Add(new FieldInt32());
            Fields.Add(new FieldInt32());
            Fields.Add(new FieldInt32());
            Fields.Add(new FieldInt32());
        }

        protected override bool OnParse(Dictionary<string, string> commandResult)
        {
            return true;
        }
    }

    public class CFGHTTPWriteHyQ
    {
        public CFGHTTPWriteHyQ()
        {

        }
    }
}
