namespace Valmebex.Phocus.PhocusCore.Commands
{
    /// <summary>
    /// Wakes the logger
    /// </summary>
    public class Wake :PhocusCommand
    {
        /// <summary>
        /// The command
        /// </summary>
        private const string COMMAND = "WAKE";

        /// <summary>
        /// Initializes a new instance of the <see cref="Wake"/> class.
        /// </summary>
        public Wake()
            : base(COMMAND)
        {
        }
    }
}
