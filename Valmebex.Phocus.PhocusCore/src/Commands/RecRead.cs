/*
 * Builds the RECREAD request for one record index and turns the logger's reply, already split into
 * a key-to-text dictionary, into a PhocusLogger. OnParse first reads the logger-wide keys (serial,
 * content type, timestamp, deployment readings, commissioning flags). It then fills one LogEpoch
 * along a branch chosen by the TYPE key, gathers histogram bins, and finally passes the same
 * dictionary to OnParseLoggerModem, whose result becomes the return value. Every step shares one
 * reused value variable and the LoggerData instance created at the start of each parse, so the
 * commissioning flag is read before the epoch branches that test it. GPS text in ddmm.mm form goes
 * through ConvertDegreesAngleToCoordinates, and its sign is then repaired from the confidence
 * code.
 */
using Valmebex.Phocus.PhocusCore.Data;
using Valmebex.Phocus.PhocusCore.Fields;
using Valmebex.Utilities;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;

namespace Valmebex.Phocus.PhocusCore.Commands
{
    /// <summary>
    /// Retrieves the recorded data and settings from the unit and sets the communication file index number
    /// </summary>
    public class RecRead : PhocusCommand
    {
        #region fields

        /// <summary>
        /// Keys whose comma-separated counts are joined, in this list order, into one histogram. A
        /// histogram is stored only when all seven keys are present in the reply.
        /// </summary>
        private static List<string> BINS_PARAMETERS = new List<string>
        {
            BINS0014_PARAMETER,
            BINS1529_PARAMETER,
            BINS3044_PARAMETER,
            BINS4559_PARAMETER,
            BINS6074_PARAMETER,
            BINS7589_PARAMETER,
            "BINS 90-99"
        };

        /// <summary>
        /// Regular expression to match any digits in a string
        /// </summary>
        private static Regex DigitsRegex = new Regex(@"\d+");

        /// <summary>
        /// Regular expression to match a number with its sign and decimals in a string
        /// </summary>
        private static Regex NumberRegex = new Regex(@"-?\d+(\.\d+)?");

        /// <summary>
        /// GPS confidence code of a position in the southern and western hemispheres
        /// </summary>
        private const int GPS_SOUTH_WEST = 254;

        /// <summary>
        /// GPS confidence code of a position in the southern and eastern hemispheres
        /// </summary>
        private const int GPS_SOUTH_EAST = 252;

        /// <summary>
        /// GPS confidence code of a position in the northern and western hemispheres
        /// </summary>
        private const int GPS_NORTH_WEST = 253;

        #region String fields

        /// <summary>
        /// The command tag
        /// </summary>
        private const string TAG = "RECREAD command";

        /// <summary>
        /// The COMMAND
        /// </summary>
        private const string COMMAND = "RECREAD";

        /// <summary>
        /// The serial parameter
        /// </summary>
        private const string SERIAL_PARAMETER = "REC LOGGER ID";

        /// <summary>
        /// The record content
        /// </summary>
        private const string REC_CONTENT = "REC CONTENT";

        /// <summary>
        /// The record timestamp
        /// </summary>
        private const string REC_TIMESTAMP = "REC TIMESTAMP";
        /// <summary>
        /// The record timestamp2
        /// </summary>
        private const string TIMESTAMP = "TIMESTAMP";

        /// <summary>
        /// The record location
        /// </summary>
        private const string REC_LOCATION = "REC LOCATION";

        /// <summary>
        /// The record comms mode
        /// </summary>
        private const string REC_COMMS_MODE = "REC COMMS MODE";

        /// <summary>
        /// The start date time parameter
        /// </summary>
        private const string START_DATE_TIME_PARAMETER = "EPOCH TIME";

        /// <summary>
        /// The epoch number parameter
        /// </summary>
        private const string EPOCH_NUMBER_PARAMETER = "EPOCH NUMBER";

        /// <summary>
        /// The epoch log id parameter
        /// </summary>
        private const string EPOCH_LOGID_PARAMETER = "LOG ID";

        /// <summary>
        /// The epoch type parameter
        /// </summary>
        private const string EPOCH_TYPE_PARAMETER = "TYPE";

        /// <summary>
        /// The epoch length parameter
        /// </summary>
        private const string EPOCH_LENGTH_PARAMETER = "LENGTH";

        /// <summary>
        /// The CNV parameter
        /// </summary>
        private const string CNV_PARAMETER = "CNV";

        /// <summary>
        /// The LCF parameter
        /// </summary>
        private const string LCF_PARAMETER = "LCF";

        /// <summary>
        /// The status parameter
        /// </summary>
        private const string STATUS_PARAMETER = "RESULT";

        /// <summary>
        /// The battery voltage parameter
        /// </summary>
        private const string BATTERY_VOLTAGE_PARAMETER = "BATTERY";

        /// <summary>
        /// The coulomb parameter
        /// </summary>
        private const string COULOMB_PARAMETER = "DISCHARGED";

        /// <summary>
        /// The temperature parameter
        /// </summary>
        private const string TEMPERATURE_PARAMETER = "TEMPERATURE";

        /// <summary>
        /// Key for the noise-logging outlier threshold, read as a single integer.
        /// </summary>
        private const string OUTLIER_THRESH = "OUTLIER THRESH";
        /// <summary>
        /// Key for a comma list of at least three integers, stored as TH4, TH3 and TH2 in that
        /// order.
        /// </summary>
        private const string TH = "TH";
        /// <summary>
        /// Key for a comma list of at least three integers, stored as CNT4, CNT3 and CNT2 in that
        /// order.
        /// </summary>
        private const string CNT = "CNT";

        /// <summary>
        /// The config guid parameter
        /// </summary>
        private const string CONFIG_GUID_PARAMETER = "CONFIG GUID";

        /// <summary>
        /// The GPS parameter
        /// </summary>
        private const string GPS_PARAMETER = "GPS";

        /// <summary>
        /// The bins timestamp parameter
        /// </summary>
        private const string BINS_TIME_PARAMETER = "TIMESTAMP";
        /// <summary>
        /// The bins14 parameter
        /// </summary>
        private const string BINS0014_PARAMETER = "BINS 00-14";
        /// <summary>
        /// The bins15 parameter
        /// </summary>
        private const string BINS1529_PARAMETER = "BINS 15-29";
        /// <summary>
        /// The bins30 parameter
        /// </summary>
        private const string BINS3044_PARAMETER = "BINS 30-44";
        /// <summary>
        /// The bins45 parameter
        /// </summary>
        private const string BINS4559_PARAMETER = "BINS 45-59";
        /// <summary>
        /// The bins60 parameter
        /// </summary>
        private const string BINS6074_PARAMETER = "BINS 60-74";
        /// <summary>
        /// The bins75 parameter
        /// </summary>
        private const string BINS7589_PARAMETER = "BINS 75-89";
        /// <summary>
        /// The bins91 parameter
        /// </summary>
        private const string BINS9099_PARAMETER = "BINS 91-99";

        /// <summary>
        /// Key whose integer gives how many survey station entries, keyed "0", "1" and so on, are
        /// read.
        /// </summary>
        private const string SURVEY_COUNT = "STATIONS";

        /// <summary>
        /// Key whose text is searched for COMMISSIONED, which decides whether a GPS position is
        /// stored on the logger or on the epoch.
        /// </summary>
        private const string FLAGS = "FLAGS";
       
        /// <summary>
        /// The BCCH (BCCH) parameter
        /// </summary>
        private const string BCCH = "BCCH";
        /// <summary>
        /// The BSIC parameter
        /// </summary>
        private const string BSIC = "BSIC";
        /// <summary>
        /// The RSSI parameter
        /// </summary>
        private const string RSSI = "RSSI";
        /// <summary>
        /// The MCC parameter
        /// </summary>
        private const string MCC = "MCC";
        /// <summary>
        /// The MNC parameter
        /// </summary>
        private const string MNC = "MNC";
        /// <summary>
        /// The LAC parameter
        /// </summary>
        private const string LAC = "LAC";
        /// <summary>
        /// The cell identifier parameter
        /// </summary>
        private const string CELL_ID = "CELL ID";
        /// <summary>
        /// The status parameter
        /// </summary>
        private const string STATUS = "STATUS";
        /// <summary>
        /// The BER parameter
        /// </summary>
        private const string BER = "BER";

        #endregion

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets the comms request index.
        /// </summary>
        /// <value>
        /// The comms request index.
        /// </value>
        public FieldInt32 Index { get { return ((FieldInt32)Fields[0]); } }

        /// <summary>
        /// Gets or sets the data of the logger that was parsed from the response.
        /// </summary>
        /// <value>
        /// The logger data.
        /// </value>
        public PhocusLogger LoggerData { get; set; }

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="RecRead"/> class.
        /// </summary>
        public RecRead()
            : base(COMMAND, "/")
        {
            // The only field, at index 0, backs the Index property and carries the record index in
            // the request.
            Fields.Add(new FieldInt32());
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RecRead" /> class.
        /// </summary>
        /// <param name="index">The index.</param>
        public RecRead(int index)
            : this()
        {
            // Sets the record index sent with the request; the field starts out unset when the
            // parameterless constructor is used.
            Index.Value = index;
        }

        #endregion
        #region Methods

        #region Parsing

        /// <summary>
        /// Called when TryParse.
        /// </summary>
        /// <param name="commandResult">The command result.</param>
        /// <returns>True if successful otherwise false</returns>
        protected override bool OnParse(Dictionary<string, string> commandResult)
        {
			// A null reply fails at once and leaves LoggerData as it was.
			if (commandResult == null)
            {
                // Returning here skips creating a new PhocusLogger, so an earlier parse result
                // stays readable.
                return false;
            }
            // Any exception below is logged and gives a false result. LoggerData has already been
            // replaced by then, so after a failure it holds whatever was parsed before the throw.
            try
            {

                // read logger data from command results
                LoggerData = new PhocusLogger();

                // Reused as the out target of every TryGetValue, so it holds only the text of the
                // most recently looked-up key.
                string value = string.Empty;

                // Serial Number
                if (commandResult.TryGetValue(SERIAL_PARAMETER, out value))
                {
                    // The logger ID arrives as hexadecimal text, so "1A2B" becomes 6699. Non-hex
                    // text throws and fails the whole parse.
                    LoggerData.Serial = Convert.ToInt32(value, 16);
                }

                //Recording Content
                if (commandResult.TryGetValue(REC_CONTENT, out value))
                {
                    // Content text is mapped to RecContent by EnumHelper. Deployment content turns
                    // on the location and battery block below.
                    LoggerData.RecType = EnumHelper.FromString<RecContent>(value);
                }

                //Recording Timestamp
                if (commandResult.TryGetValue(REC_TIMESTAMP, out value))
                {
                    // Timestamps use two-digit years and the invariant culture. The text must
                    // match dd/MM/yy HH:mm:ss exactly, or ParseExact throws and the parse fails.
                    LoggerData.RecTimestamp = DateTime.ParseExact(value, "dd/MM/yy HH:mm:ss", DateTimeFormatInfo.InvariantInfo, DateTimeStyles.None);
                }
                //5.2 TIMESTAMP
                else if (commandResult.TryGetValue(TIMESTAMP, out value))
                {
                    // The plain TIMESTAMP key is consulted for the record time only when REC
                    // TIMESTAMP is absent.
                    LoggerData.RecTimestamp = DateTime.ParseExact(value, "dd/MM/yy HH:mm:ss", DateTimeFormatInfo.InvariantInfo, DateTimeStyles.None);
                }

                // Commission logs
                if (LoggerData.RecType == RecContent.Deployment)
                {
                    // Location
                    // Cannot change recording parameters if location is not available //
                    if (commandResult.TryGetValue(REC_LOCATION, out value))
                    {
                        // The position arrives as lat,lon,confidence text in ddmm.mm form. Fewer
                        // than three comma parts makes the indexing throw and fails the parse.
                        string[] locationData = value.Split(',');
                        // Converts ddmm.mm to decimal degrees with the float overload, using
                        // invariant parsing so a dot is always the decimal separator.
                        var lat = ConvertDegreesAngleToCoordinates(float.Parse(locationData[0], CultureInfo.InvariantCulture.NumberFormat));
                        var lon = ConvertDegreesAngleToCoordinates(float.Parse(locationData[1], CultureInfo.InvariantCulture.NumberFormat));
                        // When the text before the decimal point parses to zero, as in "0000.30",
                        // the latitude's sign comes from the confidence code. Codes 254 and 252
                        // force it negative, 253 forces it positive, and any other code leaves it
                        // alone. For example, "0000.30" with code 254 gives 0.30 / 60 = 0.005,
                        // which becomes -0.005.
                        var gpsConfidence = Int32.Parse(locationData[2]);

                        // sign is lost with integer conversion
                        if (int.Parse(locationData[0].Split('.')[0]) == 0)
                        {
                            // if S then must be -ve
                            if (gpsConfidence == GPS_SOUTH_WEST || gpsConfidence == GPS_SOUTH_EAST)
                            {
                                if (lat > 0.0f)
                                {
                                    lat *= -1;
                                }
                            }

                            // if N then must be +ve
                            if (gpsConfidence == GPS_NORTH_WEST && lat < 0.0f)
                            {
                                lat *= -1;
                            }
                        }

                        // The same rule applies to longitude: codes 254 and 253 force it negative,
                        // 252 forces it positive, and other codes leave it unchanged. The check
                        // runs only when the whole part of the longitude text is zero.
                        if (int.Parse(locationData[1].Split('.')[0]) == 0)
                        {
                            // if W then must be -ve
                            if (gpsConfidence == GPS_SOUTH_WEST || gpsConfidence == GPS_NORTH_WEST)
                            {
                                if (lon > 0.0f)
                                {
                                    lon *= -1;
                                }
                            }

                            // if E then must be +ve
                            if (gpsConfidence == GPS_SOUTH_EAST && lon < 0.0f)
                            {
                                lon *= -1;
                            }
                        }

                        // Replaces any earlier logger location. The raw confidence integer is cast
                        // straight to GpsConfidence.
                        LoggerData.Location = new Valmebex.Data.Location
                        {
                            Latitude = lat,
                            Longitude = lon,
                            Confidence = (Valmebex.Data.GpsConfidence) gpsConfidence
                        };
                    }

                    // Unit Battery
                    if (commandResult.TryGetValue(BATTERY_VOLTAGE_PARAMETER, out value))
                    {
                        // Takes the first signed decimal number in the text, so a unit suffix such
                        // as "3.61V" yields 3.61. Text without a number leaves BatteryVoltage
                        // untouched.
                        Match match = NumberRegex.Match(value);
                        if (match.Success)
                        {
                            // Parsed with the invariant number format, so the decimal point is
                            // always '.'.
                            LoggerData.BatteryVoltage = Convert.ToSingle(match.Value, CultureInfo.InvariantCulture.NumberFormat);
                        }
                    }

                    //Coulomb
                    if (commandResult.TryGetValue(COULOMB_PARAMETER, out value))
                    {
                        // Splits the text into unsigned digit runs. There must be at least two,
                        // otherwise the second indexer throws and the parse fails. The second run,
                        // assigned last, is the value BatteryRemain keeps.
                        MatchCollection matches = DigitsRegex.Matches(value);
                        if (matches[0].Success)
                        {
                            LoggerData.BatteryRemain = Convert.ToInt32(matches[0].Value);
                        }
                        if (matches[1].Success)
                        {
                            LoggerData.BatteryRemain = Convert.ToSingle(matches[1].Value, CultureInfo.InvariantCulture.NumberFormat);
                        }
                    }

                    // Temperature
                    if (commandResult.TryGetValue(TEMPERATURE_PARAMETER, out value))
                    {
                        // A negative reading keeps its sign because NumberRegex allows a leading
                        // minus.
                        Match match = NumberRegex.Match(value);
                        if (match.Success)
                        {
                            LoggerData.Temperature = Convert.ToSingle(match.Value, CultureInfo.InvariantCulture.NumberFormat);
                        }
                    }
                }

                // Read after the deployment block and before the epoch branches, because the
                // NOISE_LOGGING and RECORDING branches skip their own GPS handling when
                // IsCommissioned is set here.
                if (commandResult.TryGetValue(FLAGS, out value))
                {
                    if (value.Contains("COMMISSIONED"))
                    {
                        // Once set, this flag also tells later callers that the logger-wide
                        // Location, not the epoch's, holds the position.
                        LoggerData.IsCommissioned = true;

                        // For a commissioned logger, the GPS key sets the logger-wide Location
                        // with the same parsing and sign rule as the deployment location.
                        if (commandResult.TryGetValue(GPS_PARAMETER, out value))
                        {
                            string[] gpsData = value.Split(',');
                            var lat = ConvertDegreesAngleToCoordinates(float.Parse(gpsData[0], CultureInfo.InvariantCulture.NumberFormat));
                            var lon = ConvertDegreesAngleToCoordinates(float.Parse(gpsData[1], CultureInfo.InvariantCulture.NumberFormat));
                            var gpsConfidence = Int32.Parse(gpsData[2]);

                            // sign is lost with integer conversion
                            if (int.Parse(gpsData[0].Split('.')[0]) == 0)
                            {
                                // if S then must be -ve
                                if (gpsConfidence == GPS_SOUTH_WEST || gpsConfidence == GPS_SOUTH_EAST)
                                {
                                    if (lat > 0.0f)
                                    {
                                        lat *= -1;
                                    }
                                }

                                // if N then must be +ve
                                if (gpsConfidence == GPS_NORTH_WEST && lat < 0.0f)
                                {
                                    lat *= -1;
                                }
                            }

                            if (int.Parse(gpsData[1].Split('.')[0]) == 0)
                            {
                                // if W then must be -ve
                                if (gpsConfidence == GPS_SOUTH_WEST || gpsConfidence == GPS_NORTH_WEST)
                                {
                                    if (lon > 0.0f)
                                    {
                                        lon *= -1;
                                    }
                                }

                                // if E then must be +ve
                                if (gpsConfidence == GPS_SOUTH_EAST && lon < 0.0f)
                                {
                                    lon *= -1;
                                }
                            }
                            
                            // Overwrites any location set earlier from REC LOCATION in this parse.
                            LoggerData.Location = new Valmebex.Data.Location
                            {
                                Latitude = lat,
                                Longitude = lon,
                                Confidence = (Valmebex.Data.GpsConfidence) gpsConfidence
                            };
                        }
                    }
                }
                // Per Epoch Data
                LogEpoch epoch = new LogEpoch();

                // Start date and time
                if (commandResult.TryGetValue(START_DATE_TIME_PARAMETER, out value))
                {
                    // The start time is the key of the epoch in LoggerData.Epochs, so the epoch is
                    // registered only when this key is present.
                    epoch.StartDateTime = DateTime.ParseExact(value, "dd/MM/yy HH:mm:ss", DateTimeFormatInfo.InvariantInfo, DateTimeStyles.None);
                    // This lookup reuses value. In Drive-by comms mode, the record timestamp
                    // parsed earlier replaces the epoch start time before the epoch is added.
                    if (commandResult.TryGetValue(REC_COMMS_MODE, out value) && value == "Drive-by")
                    {
                        epoch.StartDateTime = LoggerData.RecTimestamp;
                    }
                    // Added before the remaining epoch keys are read; the fields set below go on
                    // this same epoch variable.
                    LoggerData.Epochs.Add(epoch.StartDateTime, epoch);
                }

                //Log id
                if (commandResult.TryGetValue(EPOCH_LOGID_PARAMETER, out value))
                {
                    // Hexadecimal text, like the logger ID, so non-hex text fails the parse.
                    epoch.LogId = Convert.ToInt32(value, 16);
                }

                // Epoch type
                if (commandResult.TryGetValue(EPOCH_TYPE_PARAMETER, out value))
                {
                    // Only the first digit run of the type text is used. Its integer is cast to
                    // EpochLogType for both the epoch and the logger, so surrounding words are
                    // ignored.
                    Match match = DigitsRegex.Match(value);
                    if (match.Success)
                    {
                        epoch.Type = (EpochLogType)Convert.ToInt32(match.Value);
                        LoggerData.EpochType = (EpochLogType)Convert.ToInt32(match.Value);
                    }
                }

                // Chooses which keys are read. A type outside the three cases below reads none
                // here, and a missing TYPE leaves whatever default epoch.Type holds.
                switch (epoch.Type)
                {
                    case EpochLogType.NOISE_LOGGING:
                        {
							if (commandResult.TryGetValue(OUTLIER_THRESH, out value))
							{
								// Plain decimal text is required; Convert.ToInt32 throws on
								// anything else and the parse fails.
								epoch.OutlierThresh = Convert.ToInt32(value);
							}

							if (commandResult.TryGetValue(TH, out value))
							{
								// Expects at least three comma values. The first goes to TH4 and
								// the third to TH2, so the list is stored in descending suffix
								// order.
								string[] thData = value.Split(',');
								epoch.TH4 = Convert.ToInt32(thData[0]);
								epoch.TH3 = Convert.ToInt32(thData[1]);
								epoch.TH2 = Convert.ToInt32(thData[2]);
							}

							if (commandResult.TryGetValue(CNT, out value))
							{
								// Same layout as TH: the first value goes to CNT4, the second to
								// CNT3 and the third to CNT2.
								string[] cntData = value.Split(',');
								epoch.CNT4 = Convert.ToInt32(cntData[0]);
								epoch.CNT3 = Convert.ToInt32(cntData[1]);
								epoch.CNT2 = Convert.ToInt32(cntData[2]);
							}


							if (commandResult.TryGetValue(EPOCH_LENGTH_PARAMETER, out value))
							{
								// The epoch length is read as a 64-bit integer into Duration.
								epoch.Duration = Convert.ToInt64(value);
							}

							// Sample count
							if (commandResult.TryGetValue(CNV_PARAMETER, out value))
							{
								// Stored as-is from the CNV key.
								epoch.CNV = Convert.ToInt32(value);
							}

							// Processing duration
							if (commandResult.TryGetValue(LCF_PARAMETER, out value))
							{
								// Stored as-is from the LCF key.
								epoch.LCF = Convert.ToInt32(value);
							}

							// Epoch status
							if (commandResult.TryGetValue(STATUS_PARAMETER, out value))
							{
								// Only the first digit run is cast to EpochStatusEnum, so any text
								// around the code is ignored.
								Match match = DigitsRegex.Match(value);
								if (match.Success)
								{
									epoch.Status = (EpochStatusEnum)Convert.ToInt32(match.Value);
								}
							}


							// Battery Voltage
							if (commandResult.TryGetValue(BATTERY_VOLTAGE_PARAMETER, out value))
							{
								Match match = NumberRegex.Match(value);
								if (match.Success)
								{
									// Per-epoch voltage reads the same key as the deployment
									// block, but this value is stored on the epoch.
									epoch.BatteryVoltage = Convert.ToSingle(match.Value, CultureInfo.InvariantCulture.NumberFormat);
								}
							}
							//Coulumb
							if (commandResult.TryGetValue(COULOMB_PARAMETER, out value))
							{
								// The per-epoch coulomb text must hold two digit runs. The first
								// becomes the integer CoulombCount and the second the float
								// BatteryRemain.
								MatchCollection matches = DigitsRegex.Matches(value);
								if (matches[0].Success)
								{
									epoch.CoulombCount = Convert.ToInt32(matches[0].Value);
								}
								if (matches[1].Success)
								{
									epoch.BatteryRemain = Convert.ToSingle(matches[1].Value, CultureInfo.InvariantCulture.NumberFormat);
								}
							}

							// Temperature
							if (commandResult.TryGetValue(TEMPERATURE_PARAMETER, out value))
							{
								Match match = NumberRegex.Match(value);
								if (match.Success)
								{
									// Signed decimal temperature, for example "-4.5C" gives -4.5.
									epoch.Temperature = Convert.ToSingle(match.Value, CultureInfo.InvariantCulture.NumberFormat);
								}
							}

							// Configuration GUID
							if (commandResult.TryGetValue(CONFIG_GUID_PARAMETER, out value))
							{
								// The configuration GUID is hexadecimal text read into a 64-bit
								// integer.
								epoch.ConfigGuid = Convert.ToInt64(value, 16);
							}

                            // Epoch location, unless the logger is commissioned
                            if (commandResult.TryGetValue(GPS_PARAMETER, out value) && !LoggerData.IsCommissioned)
                            {
                                // The epoch gets its own Location only for loggers not flagged as
                                // commissioned. It uses the same zero-whole-part sign rule as the
                                // other GPS blocks.
                                string[] gpsData = value.Split(',');
                                var lat = ConvertDegreesAngleToCoordinates(float.Parse(gpsData[0], CultureInfo.InvariantCulture.NumberFormat));
                                var lon = ConvertDegreesAngleToCoordinates(float.Parse(gpsData[1], CultureInfo.InvariantCulture.NumberFormat));
                                var gpsConfidence = Int32.Parse(gpsData[2]);

                                // sign is lost with integer conversion
                                if (int.Parse(gpsData[0].Split('.')[0]) == 0)
                                {
                                    // if S then must be -ve
                                    if (gpsConfidence == GPS_SOUTH_WEST || gpsConfidence == GPS_SOUTH_EAST)
                                    {
                                        if (lat > 0.0f)
                                        {
                                            lat *= -1;
                                        }
                                    }

                                    // if N then must be +ve
                                    if (gpsConfidence == GPS_NORTH_WEST && lat < 0.0f)
                                    {
                                        lat *= -1;
                                    }
                                }

                                if (int.Parse(gpsData[1].Split('.')[0]) == 0)
                                {
                                    // if W then must be -ve
                                    if (gpsConfidence == GPS_SOUTH_WEST || gpsConfidence == GPS_NORTH_WEST)
                                    {
                                        if (lon > 0.0f)
                                        {
                                            lon *= -1;
                                        }
                                    }

                                    // if E then must be +ve
                                    if (gpsConfidence == GPS_SOUTH_EAST && lon < 0.0f)
                                    {
                                        lon *= -1;
                                    }
                                }

                                epoch.Location = new Valmebex.Data.Location
                                {
                                    Latitude = lat,
                                    Longitude = lon,
                                    Confidence = (Valmebex.Data.GpsConfidence) gpsConfidence
                                };
                            }
						}
                        break;

                // A survey reply fills LoggerData.Survey rather than any epoch field.
                case EpochLogType.SURVEY:

                    LoggerSurvey survey = new LoggerSurvey();

                    //Indepedend Timestamp for survey
                    if (commandResult.TryGetValue(TIMESTAMP, out value))
                    {
                        // The survey timestamp is kept apart from the record timestamp and uses
                        // the same exact format.
                        survey.Timestamp = DateTime.ParseExact(value, "dd/MM/yy HH:mm:ss", DateTimeFormatInfo.InvariantInfo, DateTimeStyles.None);
                    }

                    // With no STATIONS key the count stays zero, and the survey is stored with no
                    // stations.
                    int numStations = 0;
                    if (commandResult.TryGetValue(SURVEY_COUNT, out value))
                    {
                        numStations = Int32.Parse(value);
                    }

                    for(int i=0; i < numStations; i++)
                    {
                        // Station entries are keyed by their zero-based index as text. A missing
                        // index is skipped rather than failing the parse.
                        if (commandResult.TryGetValue(i.ToString(), out value))
                        {
                            // Only the second (BSIC) and fourth (RSSI) comma fields are read.
                            // Fewer than four fields throws and fails the whole parse.
                            string[] stationData = value.Split(',');

                            string bsic = stationData[1]; // (BSIC)
                            // Parsed outside the inner try, so a non-numeric RSSI reaches the
                            // outer catch and fails the parse.
                            int rssi = Int32.Parse(stationData[3]);  // (RSSI)

                            try
                            {
                                // Keeps the strongest RSSI per BSIC. Entries for "12" at 20 and
                                // then at 35 leave 35, and 35 followed by 20 also leaves 35.
                                if (survey.Data.ContainsKey(bsic))
                                {
                                    if (rssi > survey.Data[bsic])
                                    {
                                        // update 
                                        survey.Data[bsic] = rssi;
                                    }
                                }
                                //first occurrence
                                else
                                {
                                    survey.Data.Add(bsic, rssi);
                                }
                            }
                            catch
                            {
                                //can't add to dictioary for some reason
                                //skip this station
                            }

                        }
                    }
                    // Assigned even when no station was read, replacing any earlier survey.
                    LoggerData.Survey = survey;

                    break;
                 
                // A recording reply sets logger-wide location and battery values rather than epoch
                // values.
                case EpochLogType.RECORDING:

                   
                        // Location
                        // Cannot change recording parameters if location is not available
                        if (commandResult.TryGetValue(GPS_PARAMETER, out value) && !LoggerData.IsCommissioned)
                        {
                            // Location is taken only when the logger is not commissioned, since a
                            // commissioned logger's position came from the FLAGS block.
                            string[] gpsData = value.Split(',');
                            var lat = ConvertDegreesAngleToCoordinates(float.Parse(gpsData[0], CultureInfo.InvariantCulture.NumberFormat));
                            var lon = ConvertDegreesAngleToCoordinates(float.Parse(gpsData[1], CultureInfo.InvariantCulture.NumberFormat));
                            var gpsConfidence = Int32.Parse(gpsData[2]);

                            // sign is lost with integer conversion
                            if (int.Parse(gpsData[0].Split('.')[0]) == 0)
                            {
                                // if S then must be -ve
                                if (gpsConfidence == GPS_SOUTH_WEST || gpsConfidence == GPS_SOUTH_EAST)
                                {
                                    if (lat > 0.0f)
                                    {
                                        lat *= -1;
                                    }
                                }

                                // if N then must be +ve
                                if (gpsConfidence == GPS_NORTH_WEST && lat < 0.0f)
                                {
                                    lat *= -1;
                                }
                            }

                            if (int.Parse(gpsData[1].Split('.')[0]) == 0)
                            {
                                // if W then must be -ve
                                if (gpsConfidence == GPS_SOUTH_WEST || gpsConfidence == GPS_NORTH_WEST)
                                {
                                    if (lon > 0.0f)
                                    {
                                        lon *= -1;
                                    }
                                }

                                // if E then must be +ve
                                if (gpsConfidence == GPS_SOUTH_EAST && lon < 0.0f)
                                {
                                    lon *= -1;
                                }
                            }

                            LoggerData.Location = new Valmebex.Data.Location
                            {
                                Latitude = lat,
                                Longitude = lon,
                                Confidence = (Valmebex.Data.GpsConfidence) gpsConfidence
                            };
                        }


                        // Unit Battery
                        if (commandResult.TryGetValue(BATTERY_VOLTAGE_PARAMETER, out value))
                        {
                            Match match = NumberRegex.Match(value);
                            if (match.Success)
                            {
                                // Stored on the logger, as in the deployment block.
                                LoggerData.BatteryVoltage = Convert.ToSingle(match.Value, CultureInfo.InvariantCulture.NumberFormat);
                            }
                        }

                        //Coulomb
                        if (commandResult.TryGetValue(COULOMB_PARAMETER, out value))
                        {
                            // Only the second digit run is used here, so the text needs at least
                            // two runs or the indexer throws and the parse fails.
                            MatchCollection matches = DigitsRegex.Matches(value);
                            if (matches[1].Success)
                            {
                                LoggerData.BatteryRemain = Convert.ToSingle(matches[1].Value, CultureInfo.InvariantCulture.NumberFormat);
                            }
                        }
                    break;
                }

                // LS+ Bins
                if (epoch.Type == EpochLogType.NOISE_LOGGING || epoch.Type == EpochLogType.INTERMEDIATE_BINS)
                {
                    // Check we have all the bins
                    List<int> bins = new List<int>();
                    // Collects every bin group in list order. The first missing key discards all
                    // bins gathered so far.
                    foreach (var key in BINS_PARAMETERS)
                    {
                        if (commandResult.TryGetValue(key, out value))
                        {
                            // Each group is parsed as it is enumerated by AddRange, so a single
                            // non-integer count throws and fails the whole parse.
                            var values = value.Split(',').Select(p => Int32.Parse(p));
                            bins.AddRange(values);
                        }
                        else
                        {
                            bins = null;
                            break;
                        }
                    }
                    // A complete bin set is stored only if a TIMESTAMP key also exists. That time
                    // becomes the histogram's key in epoch.Histograms.
                    if (bins != null && commandResult.TryGetValue(TIMESTAMP, out value))
                    {
                        var timestamp = DateTime.ParseExact(value, "dd/MM/yy HH:mm:ss", DateTimeFormatInfo.InvariantInfo, DateTimeStyles.None);
                        epoch.Histograms.Add(timestamp, bins);
                    }


                    // Epoch measurement number
                    if (commandResult.TryGetValue(EPOCH_NUMBER_PARAMETER, out value))
                    {
                        Convert.ToInt32(value);
                    }
                }

                // Cell data is parsed from the same dictionary for every epoch type. Its result
                // alone decides the return value of OnParse, and only a successful modem parse is
                // appended to LogModems.
                var loggerModem = new LogModem();
                if (OnParseLoggerModem(ref loggerModem, commandResult))
                {
                    LoggerData.LogModems.Add(loggerModem);
                    return true;
                }
                else
                {
                    // Everything parsed above stays in LoggerData even though the result is false.
                    return false;
                }
            }
            catch (Exception ex)
            {
               // The exception is logged under the RECREAD tag before the parse reports failure.
               Log.Error(TAG, ex);
                return false;
            }
        }

        /// <summary>
        /// Fills the modem's cell fields from the reply. Per-field number errors are absorbed,
        /// missing keys leave their field untouched, and any other exception makes the method
        /// return false.
        /// </summary>
        private bool OnParseLoggerModem(ref LogModem modem, Dictionary<string, string> commandResult)
        {
            try
            {
                string value = string.Empty;

                // BCCH (BCCH)
                if (commandResult.TryGetValue(BCCH, out value))
                {
                    try
                    {
                        // Non-numeric or out-of-range text sets the field to null instead of
                        // failing. The same pattern covers Cell ID, BSIC, LAC, MCC and MNC.
                        modem.BCCH = Convert.ToInt32(value);
                    }
                    catch (OverflowException)
                    {
                        modem.BCCH = null;
                    }
                    catch (FormatException)
                    {
                        modem.BCCH = null;
                    }
                }

                // Cell ID
                if (commandResult.TryGetValue(CELL_ID, out value))
                {
                    try
                    {
                        modem.CellID = Convert.ToInt32(value);
                    }
                    catch (OverflowException)
                    {
                        modem.CellID = null;
                    }
                    catch (FormatException)
                    {
                        modem.CellID = null;
                    }
                }

                // RSSI
                if (commandResult.TryGetValue(RSSI, out value))
                {
                    // Takes the first unsigned digit run, so a minus sign in the text is not kept:
                    // "-75 dBm" gives 75. Text with no digits leaves RSSI unset.
                    Match match = DigitsRegex.Match(value);
                    if (match.Success)
                    {
                        modem.RSSI = Convert.ToInt32(match.Value, CultureInfo.InvariantCulture.NumberFormat);
                    }
                }

                // BSIC
                if (commandResult.TryGetValue(BSIC, out value))
                {
                    try
                    {
                        modem.BSIC = Convert.ToInt32(value);
                    }
                    catch (OverflowException)
                    {
                        modem.BSIC = null;
                    }
                    catch (FormatException)
                    {
                        modem.BSIC = null;
                    }
                }

                // LAC
                if (commandResult.TryGetValue(LAC, out value))
                {
                    try
                    {
                        modem.LAC = Convert.ToInt32(value);
                    }
                    catch (OverflowException)
                    {
                        modem.LAC = null;
                    }
                    catch (FormatException)
                    {
                        modem.LAC = null;
                    }
                }

                // MCC
                if (commandResult.TryGetValue(MCC, out value))
                {
                    try
                    {
                        modem.MCC = Convert.ToInt32(value);
                    }
                    catch (OverflowException)
                    {
                        modem.MCC = null;
                    }
                    catch (FormatException)
                    {
                        modem.MCC = null;
                    }
                }

                // MNC
                if (commandResult.TryGetValue(MNC, out value))
                {
                    try
                    {
                        modem.MNC = Convert.ToInt32(value);
                    }
                    catch (OverflowException)
                    {
                        modem.MNC = null;
                    }
                    catch (FormatException)
                    {
                        modem.MNC = null;
                    }
                }

                // BER
                if (commandResult.TryGetValue(BER, out value))
                {
                    try
                    {
                        modem.BER = Convert.ToInt32(value);
                    }
                    catch (OverflowException)
                    {
                        modem.BER = null;
                    }
                    catch (FormatException)
                    {
                        // BER handles errors differently from the other fields: out-of-range text
                        // gives null, but non-numeric text gives -1.
                        modem.BER = -1;
                    }
                }
                // Get Rec Staus
                if (commandResult.TryGetValue(STATUS, out value))
                {
                    // Compared after ToUpper, so letter case in the reply does not matter. Any
                    // other text maps to Other.
                    if (value.ToUpper() == "SUITABLE")
                    {
                        modem.Status = RecStatus.Suitable;
                    }
                    else if (value.ToUpper() == "LOW RSSI")
                    {
                        modem.Status = RecStatus.LowRSSI;
                    }
                    else
                    {
                        // for 4.3 could be hex string
                        modem.Status = RecStatus.Other;
                    }
                }

                // Reached whenever no unexpected exception occurred, even when none of the modem
                // keys was present.
                return true;

            }
            catch
            {
                // Any exception not caught per field, such as one from ToUpper or a property
                // setter, makes OnParse return false.
                return false;
            }
        }
        #endregion Parsing

        /// <summary>
        /// Converts degrees angle to coordinates (standard form).
        /// </summary>
        /// <param name="degreesAngle">The degrees angle, i.e 0321.23 = 3 degrees 21.23 minutes.</param>
        /// <returns>Coordinates.</returns>
        public float ConvertDegreesAngleToCoordinates(float degreesAngle)
        {
            // Casts before dividing, so integer division drops the minutes: 5130.5 gives 51
            // degrees.
            int lineDegree = (int)degreesAngle / 100;
            // The remainder keeps the minutes with their decimals (30.5 here) and carries the
            // input's sign.
            float angleMinSec = (degreesAngle % 100);

            // Minutes become a fraction of a degree: 51 + 30.5 / 60 = 51.5083. A negative input
            // such as -130.0 gives -1 + (-30 / 60) = -1.5.
            return lineDegree + (angleMinSec / 60);
        }

        /// <summary>
        /// Converts degrees, minutes and seconds to coordinates.
        /// Example For Positive Values: location = "3145.3729" and isLongitude = false.
        ///     output = 31 + (45/60) + (37.29/3600) =  31.760
        /// Example For Negative Values: location = "-17911.5234" and isLongitude = true.
        ///     output = (179 + (11/60) + (52.34/3600)) * (-1) = -179.198
        /// </summary>
        /// <param name="location">The location.</param>
        /// <param name="isLongitude">if set to <c>true</c> [is longitude].</param>
        /// <returns></returns>
        public float ConvertDegreesAngleToCoordinates(string location, bool isLongitude)
        {
            // The sign is recorded first, because '+' and '-' are then trimmed from both ends of
            // the text.
            var isNegative = location.StartsWith("-");
            location = location.Trim('+');
            location = location.Trim('-');

            // The text must contain a decimal point; otherwise the second split part does not
            // exist and indexing it throws.
            var degreesPart = location.Split('.')[0];
            var minutesPart = location.Split('.')[1];

            float lineDegree = 0;
            float angleMin = 0;

            // Longitude carries three degree digits and latitude two. The rest of the whole part
            // is whole minutes, so "3145" as latitude gives 31 degrees and 45 minutes.
            if (isLongitude)
            {
                lineDegree = (float.Parse(new string(degreesPart.Take(3).ToArray())));
                angleMin = (float.Parse(new string(degreesPart.Skip(3).ToArray())));
            }
            else
            {
                lineDegree = (float.Parse(new string(degreesPart.Take(2).ToArray())));
                angleMin = (float.Parse(new string(degreesPart.Skip(2).ToArray())));
            }

            // The first two digits after the point are whole seconds and the rest are their
            // decimals, so "3729" becomes 37.29.
            var angleSec = float.Parse(new string(minutesPart.Take(2).ToArray()) + "." + new string(minutesPart.Skip(2).ToArray()), CultureInfo.InvariantCulture);

            // For "3145.3729" as latitude: 31 + 45 / 60 + 37.29 / 3600 = 31.7604.
            var coordinate = lineDegree + (angleMin / 60) + ((angleSec / 3600));

            // The sign read at the start is applied last, so "-17911.5234" as longitude gives 179
            // + 11 / 60 + 52.34 / 3600, negated to about -179.198.
            if (isNegative)
            {
                coordinate = coordinate * (-1);
            }

            return coordinate;
        }

        #endregion Methods
    }
}
