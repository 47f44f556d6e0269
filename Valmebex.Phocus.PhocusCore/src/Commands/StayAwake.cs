using Valmebex.Phocus.PhocusCore.Fields;

namespace Valmebex.Phocus.PhocusCore.Commands
{
    /// <summary>
    /// Specifies if the logger should return to sleep after processing this command
    /// </summary>
    public class StayAwake : PhocusCommand
    {
        /// <summary>
        /// The COMMAND string
        /// </summary>
        private const string COMMAND = "STAYAWAKE";

        /// <summary>
        /// Gets the 'Awake' field value, that specifies if the logger should return to sleep after processing this command
        /// </summary>
        /// <value>
        /// The awake.
        /// </value>
        public FieldString Awake { get { return ((FieldString)Fields[0]); } }

        /// <summary>
        /// Initializes a new instance of the <see cref="StayAwake" /> class.
        /// </summary>
        public StayAwake() :
            base(COMMAND)
        {
            Fields.Add(new FieldString());
            Awake.Value = "b";
        }
    }
}
