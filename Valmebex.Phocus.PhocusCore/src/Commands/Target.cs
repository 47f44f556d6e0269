using Valmebex.Phocus.PhocusCore.Fields;
using Valmebex.Utilities;
using System;

namespace Valmebex.Phocus.PhocusCore.Commands
{
    /// <summary>
    /// Set the serial number of the target logger for subsequent commands
    /// </summary>
    public class Target : PhocusCommand
    {
        /// <summary>
        /// The command
        /// </summary>
        private const string COMMAND = "TARGET";
        /// <summary>
        /// The command tag
        /// </summary>
        private const string TAG = "TARGET command";

        /// <summary>
        /// Gets the device serial.
        /// </summary>
        /// <value>
        /// The device serial.
        /// </value>
        public FieldHex Serial { get { return ((FieldHex)Fields[0]); } }

        /// <summary>
        /// Initializes a new instance of the <see cref="Target"/> class.
        /// </summary>
        public Target()
            : base(COMMAND, "/")
        {
            Fields.Add(new FieldHex());
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Target" /> class.
        /// </summary>
        /// <param name="serial">The serial.</param>
        public Target(int serial) : this()
        {
            Serial.Value = serial;
        }
        /// <summary>
        /// Initializes a new instance of the <see cref="Target" /> class.
        /// </summary>
        /// <param name="hexSerial">The hexadecimal serial.</param>
        public Target(string hexSerial) : this(System.Convert.ToInt32(hexSerial, 16))
        {
        }
    }
}
