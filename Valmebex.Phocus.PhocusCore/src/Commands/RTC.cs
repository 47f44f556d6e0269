using Valmebex.Phocus.PhocusCore.Fields;
using System;
using System.ComponentModel;
using System.Text;
using System.Text.RegularExpressions;

namespace Valmebex.Phocus.PhocusCore.Commands
{
    /// <summary>
    /// Sets the Real Time Clock of the logger
    /// </summary>
    public class RTC : PhocusCommand
    {
        #region enums

        /// <summary>
        /// RTC sync enums
        /// </summary>
        public enum RTCEnum
        {
            /// <summary>
            /// The local UTC time
            /// </summary>
            Local,
            /// <summary>
            /// The sync with UTC GPS time, time difference automatically calculated and date changed
            /// </summary>
            Difference,
            Set = Difference
        }

        /// <summary>
        /// The status of the RTC
        /// </summary>
        [DefaultValue(RTCStatusEnum.Unset)]
        public enum RTCStatusEnum
        {
            /// <summary>
            /// The unset - the mode of the Real Time Clock has not been set yet
            /// </summary>
            Unset,
            /// <summary>
            /// The GPS set - the RTC has been set by a GPS
            /// </summary>
            GPSSet,
            /// <summary>
            /// The host set - the RTC has been set by the host machine
            /// </summary>
            SetByHost
        }

        #endregion enums

        #region Private members

        /// <summary>
        /// The COMMAND string
        /// </summary>
        private const string COMMAND = "RTC";
        /// <summary>
        /// The dateTime command format
        /// </summary>
        private const string DATETIME_COMMAND_FORMAT = "dd,MM,yy,HH,mm,ss";

        /// <summary>
        /// Regular expression to match command
        /// </summary>
        private static Regex m_CommandRegex = new Regex(@"(?<commandDate>\d{2}/\d{2}/\d{2} \d{2}:\d{2}:\d{2}) (?<state>[U]|[G]|[S])");

        #endregion Private members

        #region Public properties

        /// <summary>
        /// Gets the device date time.
        /// </summary>
        /// <value>
        /// The device date time.
        /// </value>
        public FieldDateTime DeviceDateTime { get { return ((FieldDateTime)Fields[0]);} }

        /// <summary>
        /// Gets the parameter.
        /// </summary>
        /// <value>
        /// The parameter.
        /// </value>
        public FieldEnum<RTCEnum> Parameter { get { return ((FieldEnum<RTCEnum>)Fields[1]);} }

        /// <summary>
        /// Gets the status of the real time clock.
        /// </summary>
        /// <value>
        /// The status.
        /// </value>
        public RTCStatusEnum Status { get; private set; }

        /// <summary>
        /// Gets a value indicating whether update required.
        /// </summary>
        /// <value>
        /// <c>true</c> if update required; otherwise, <c>false</c>.
        /// </value>
        public bool UpdateRequired { get { return Status != RTCStatusEnum.GPSSet; } }

        #endregion Public properties

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="RTC"/> class.
        /// </summary>
        /// <param name="strSendPrefix">The string send prefix.</param>
        public RTC(string strSendPrefix = "")
            : base(COMMAND, strSendPrefix)
        {
            Fields.Add(new FieldDateTime(FieldDateTime.DisplayType.DateTimeComma) { Priority = FieldPriority.OnlyWhenChanged }); // dateTime = dd,MM,yy,HH,mm,ss
            Fields.Add(new FieldEnum<RTCEnum>() { Priority = FieldPriority.OnlyWhenChanged });
            Status = RTCStatusEnum.Unset;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RTC"/> class.
        /// </summary>
        /// <param name="dateTime">The date time.</param>
        /// <param name="strSendPrefix">The string send prefix.</param>
        public RTC(DateTime dateTime, string strSendPrefix = "")
            : this(strSendPrefix)
        {
            DeviceDateTime.Value = dateTime;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RTC"/> class.
        /// </summary>
        /// <param name="parameter">The parameter.</param>
        /// <param name="strSendPrefix">The string send prefix.</param>
        public RTC(RTCEnum parameter, string strSendPrefix = "")
            : this(strSendPrefix)
        {
            Parameter.Value = parameter;
        }

        #endregion Constructors

        #region Methods

        #region Parse methods

        /// <summary>
        /// Tries to parse command from dictionary.
        /// </summary>
        /// <param name="commandResult">The command result.</param>
        /// <returns>Success  if was successful</returns>
        protected override bool OnParse(System.Collections.Generic.Dictionary<string, string> commandResult)
        {
            // results are in the form: RTC=24/04/13 11:24:16 G

            // state     status
            // U         Unset
            // G         GPSSet
            // S         SetByHost
            // Only a packet of an update request will have this format

            if (commandResult.ContainsKey(COMMAND))
            {
                Match match = m_CommandRegex.Match(commandResult[COMMAND]);
                if (match.Success)
                {
                    string dateAndTime = match.Groups["commandDate"].Value;
                    dateAndTime = dateAndTime.Replace('/', ',').Replace(' ', ',').Replace(':', ',');

                    if (DeviceDateTime.Parse(dateAndTime))
                    {
                        string state = match.Groups["state"].Value;
                        Status = EnumHelper.FromString<RTCStatusEnum>(state);
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Converts to string.
        /// </summary>
        /// <param name="format">The format.</param>
        /// <returns>A string</returns>
        public override string ToString(CommandFormat format)
        {
            StringBuilder sb = new StringBuilder(SendPrefix + GetPrefix(format));

            if (format != CommandFormat.Query)
            {
                foreach (FieldBase field in Fields)
                {
                    if (field.IsChanged)
                    {
                        sb.Append("=");
                        sb.Append(field.ToString());
                        break;
                    }
                }
            }

            return sb.ToString();
        }

        #endregion Parse methods

        #endregion Methods
    }
}
