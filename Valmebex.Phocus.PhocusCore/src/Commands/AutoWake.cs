using Valmebex.Phocus.PhocusCore.Fields;

namespace Valmebex.Phocus.PhocusCore.Commands
{
    /// <summary>
    /// Sets whether the comms device wakes the targeted logger by itself
    /// </summary>
    public class AutoWake : PhocusCommand
    {
        private const string COMMAND = "AUTOWAKE";

        public FieldFlag Enabled { get { return ((FieldFlag)Fields[0]); } }

        public AutoWake(bool enabled)
            : base(COMMAND, "/")
        {
            Fields.Add(new FieldFlag());
            Enabled.Value = enabled;
        }
    }
}
