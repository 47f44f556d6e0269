using Valmebex.Phocus.PhocusCore.Fields;

namespace Valmebex.Phocus.PhocusCore.Commands
{
    /// <summary>
    /// Turns the automatic readback of the comms device off (0) or on (1)
    /// </summary>
    public class CHG : PhocusCommand
    {
        private const string COMMAND = "CHG";

        public FieldInt32 AutoReadback { get { return ((FieldInt32)Fields[0]); } }

        public CHG(int autoReadback)
            : base(COMMAND, "/")
        {
            Fields.Add(new FieldInt32());
            AutoReadback.Value = autoReadback;
        }
    }
}
