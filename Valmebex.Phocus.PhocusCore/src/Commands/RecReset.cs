namespace Valmebex.Phocus.PhocusCore.Commands
{
    /// <summary>
    /// Requests the unit to reset its recording index and to clear all its recording logs
    /// </summary>
    public class RecReset: PhocusCommand
    {
        /// <summary>
        /// The COMMAND
        /// </summary>
        private const string COMMAND = "RECRESET";


        /// <summary>
        /// Initializes a new instance of the <see cref="RecReset"/> class.
        /// </summary>
        public RecReset()
            : base(COMMAND, "/")
        {
        }
    }
}
