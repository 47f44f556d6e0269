using Valmebex.Phocus.PhocusCore.Fields;

namespace Valmebex.Phocus.PhocusCore.Commands
{
    /// <summary>
    /// Queries or sets the working mode of the comms device (MODE: n, n a ModeEnum number)
    /// </summary>
    public class Mode : PhocusCommand
    {
        private const string COMMAND = "MODE";

        public FieldEnum<ModeEnum> DeviceMode { get { return ((FieldEnum<ModeEnum>)Fields[0]); } }

        public Mode()
            : base(COMMAND, "/")
        {
            Fields.Add(new FieldEnum<ModeEnum>());
        }

        public Mode(ModeEnum mode) : this()
        {
            DeviceMode.Value = mode;
        }
    }
}
