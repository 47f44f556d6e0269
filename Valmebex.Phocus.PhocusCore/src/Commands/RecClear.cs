namespace Valmebex.Phocus.PhocusCore.Commands
{
    /// <summary>
    /// Clears the record store of the comms device
    /// </summary>
    public class RecClear : PhocusCommand
    {
        private const string COMMAND = "RECC";

        public RecClear()
            : base(COMMAND, "/")
        {
        }
    }
}
