using System;
using Valmebex.Phocus.PhocusCore.Exceptions;

namespace Valmebex.Phocus.PhocusCore.Commands
{
    /// <summary>
    /// A reply value that does not fit the field it is parsed into.
    /// </summary>
    public class InvalidFormatException : PhocusCommandException
    {
        public PhocusCommand Command { get; private set; }
        public int FieldIndex { get; private set; }

        public InvalidFormatException(PhocusCommand command, string data, int fieldIndex, Exception innerException)
            : base(string.Format("{0}: field {1} cannot be parsed from '{2}'", command.CommandPrefix, fieldIndex, data), innerException)
        {
            Command = command;
            FieldIndex = fieldIndex;
        }
    }
}
