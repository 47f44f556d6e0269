namespace Valmebex.Phocus.PhocusCore.Commands
{
    /// <summary>
    /// Resets the target logger
    /// </summary>
    public class Reset : PhocusCommand
    {
        /// <summary>
        /// The command
        /// </summary>
        private const string COMMAND = "RESET";

        /// <summary>
        /// Initializes a new instance of the <see cref="Reset"/> class.
        /// </summary>
        public Reset()
            : base(COMMAND)
        {
        }
    }
}
