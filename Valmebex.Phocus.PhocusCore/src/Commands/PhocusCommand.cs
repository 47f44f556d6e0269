/*
 * Base for the device text commands: each instance holds a command name, send and receive prefixes
 * and an ordered Fields list that subclasses fill in their constructors. ToString renders the send
 * prefix, the name and, when any field is written, "=" plus comma-separated values chosen by
 * CommandFormat and each field's priority. Incoming text is checked with VerifyResponse or
 * VerifyPrefix, trimmed by RemovePrefix and cut into values by SplitFields, and OnParse hands
 * values to fields by position. IsReadOnly suppresses field values in every format but ForceAll.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Valmebex.Phocus.PhocusCore.Fields;
using System.Xml.Serialization;

namespace Valmebex.Phocus.PhocusCore.Commands
{
    public class PhocusCommand : BaseCommand
    {
        /// <summary>
        /// Both are empty, so send and receive text differ only when a subclass passes another
        /// prefix such as COMMS_PREFIX.
        /// </summary>
        public const String SEND_PREFIX = "";
        public const String RECEIVE_PREFIX = "";
        public const String HELP_PREFIX = "?";
        public const String COMMS_PREFIX = "/";

        public const Char FieldDelimeter = ',';
        public const String CommandDelimeter = "=";

        /// <summary>
        /// Commands start volatile and writable; IsVolatile raises a property change on set,
        /// IsReadOnly does not.
        /// </summary>
        private bool m_IsVolatile = true;
        private bool m_IsReadOnly = false;

        [XmlIgnore]
        public bool IsVolatile
        {
            get
            {
                return m_IsVolatile;
            }

            set
            {
                m_IsVolatile = value;
                OnPropertyChanged("IsVolatile");
            }
        }

        [XmlIgnore]
        public String SendPrefix { get; set; }
        [XmlIgnore]
        public String ReceivePrefix { get; set; }
        /// <summary>
        /// The only one of the three prefixes not marked XmlIgnore, so it is the one kept when the
        /// command is XML-serialized.
        /// </summary>
        public String CommandPrefix { get; set; }

        /// <summary>
        /// True when any field has a priority other than Normal, ReadOnly fields included.
        /// </summary>
        public bool AlwaysSend
        {
            get
            {
                return HasAlwaysSend();
            }
        }

        [XmlIgnore]
        public bool IsReadOnly
        {
            get
            {
                return m_IsReadOnly;
            }
            set
            {
                m_IsReadOnly = value;
            }
        }

        private System.Text.RegularExpressions.Regex m_SplitRegex;

        public PhocusCommand(String strCommandPrefix, String strSendPrefix = SEND_PREFIX, String strReceivePrefix = RECEIVE_PREFIX)
        {
            // The pattern "(?<![$$])," splits on commas not preceded by '$', so "a,b$,c" yields
            // "a" and "b$,c"; the bracket lists '$' twice, which still matches that one character.
            m_SplitRegex = new System.Text.RegularExpressions.Regex(String.Format("(?<![{0}]){1}", @"$$", FieldDelimeter));
            CommandPrefix = strCommandPrefix;
            SendPrefix = strSendPrefix;
            ReceivePrefix = strReceivePrefix;
        }

        public override string ToString()
        {
            return ToString(PhocusCommand.CommandFormat.ForceAll);
        }

        /// <summary>
        /// Builds prefix and body separately so the "=" is added only once some field value has
        /// been written; otherwise just the prefix is returned.
        /// </summary>
        public virtual String ToString(CommandFormat format)
        {
            StringBuilder prefix = new StringBuilder(SendPrefix + GetPrefix(format));

            StringBuilder commandBuilder = new StringBuilder();

            bool bCommandHasUpdates = false;

            foreach (FieldBase field in this.Fields)
            {
                // A delimiter goes before every field but the first even when that field is then
                // skipped, so positions are kept: with three fields rendering as a, b, c and the
                // middle one ReadOnly, a Normal-format body reads "a,,c".
                if (this.Fields.IndexOf(field) != 0)
                {
                    commandBuilder.Append(FieldDelimeter);
                }

                // ForceAll writes every field's full value and ignores both IsReadOnly and
                // priorities; the parameterless ToString uses it.
                if (format == PhocusCommand.CommandFormat.ForceAll)
                {
                    commandBuilder.Append(field.ToString());
                    bCommandHasUpdates = true;
                    continue;
                }

                // A read-only command writes no values in other formats, so bCommandHasUpdates
                // stays false and only the prefix is returned, e.g. "/CFGSYNC" for CFGSync.
                if (IsReadOnly == false)
                {
                    switch (field.Priority)
                    {
                        // Normal priority lands here and reaches the check after the switch; every
                        // other case ends with continue.
                        default:
                            break;
                        case FieldPriority.ReadOnly:
                            continue;
                        case FieldPriority.OnlyWhenChanged:
                            // OnlyWhenChanged fields are left out of queries and otherwise
                            // rendered with ToString(true) in every format.
                            if (format == PhocusCommand.CommandFormat.Query)
                            {
                                continue;
                            }
                            else
                            {
                                commandBuilder.Append(field.ToString(true));
                                bCommandHasUpdates = true;
                            }
                            continue;
                        // Always fields are written in every format, Query included.
                        case FieldPriority.Always:
                            commandBuilder.Append(field.ToString());
                            bCommandHasUpdates = true;
                            continue;
                        case FieldPriority.AlwaysNeverQuery:
                            if (format == PhocusCommand.CommandFormat.Query)
                            {
                                continue;
                            }
                            else
                            {
                                commandBuilder.Append(field.ToString());
                                bCommandHasUpdates = true;
                            }
                            continue;
                    }

                    // Normal-priority fields are left out of queries; in ChangesOnly they are
                    // rendered with ToString(true), in Normal and Help with ToString(false).
                    if (format != PhocusCommand.CommandFormat.Query)
                    {
                        commandBuilder.Append(field.ToString(format == PhocusCommand.CommandFormat.ChangesOnly));
                        bCommandHasUpdates = true;
                    }
                }
            }

            // Example: CFGMDMRetry in Query format with both fields at Normal priority writes
            // nothing, so the result is "CFGMDMRETRY" without "=".
            if (bCommandHasUpdates)
            {
                prefix.Append(CommandDelimeter);
                return prefix.ToString() + commandBuilder.ToString();
            }
            else
            {
                return prefix.ToString();
            }
        }

        /// <summary>
        /// The last four members share values with Query or Normal, so a switch or comparison
        /// cannot tell them apart; Help has no case of its own in ToString and renders like Normal.
        /// </summary>
        public enum CommandFormat
        {
            ForceAll,
            Normal,
            ChangesOnly,
            Query,
            Help,
            CommandWithSymbolOnly = Query,
            CommandWithValue = Normal,
            Serial = Normal,
            Binary = Normal
        }

        /// <summary>
        /// The default check is only the case-insensitive prefix test in StartsWith.
        /// </summary>
        public virtual bool VerifyResponse(String a_Data)
        {
            return StartsWith(a_Data);
        }

        protected virtual String GetPrefix(CommandFormat format)
        {
            return CommandPrefix;
        }

        /// <summary>
        /// Returns false only for null input; a field that fails or throws while parsing ends in an
        /// InvalidFormatException carrying the entry text and field index.
        /// </summary>
        protected override bool OnParse(Dictionary<string, string> commandResult)
        {
            bool bAllParsedOK = true;

            if (commandResult == null)
            {
                return false;
            }

            // Entries beyond Fields.Count are ignored, and with fewer entries the trailing fields
            // keep their values.
            int nParseCount = Math.Min(commandResult.Count, this.Fields.Count);
            int nFieldIndex = 0;

            //Parse results for fields.
            foreach (KeyValuePair<string, string> p in commandResult)
            {
                // Entries map to fields by position in the dictionary's enumeration order; keys
                // are read only for the exception text.
                if (nFieldIndex >= nParseCount)
                {
                    break;
                }
                if (p.Value.Length > 0)  // Some fields are not returned
                {
                    try
                    {
                        if (!this.Fields[nFieldIndex].Parse(p.Value))
                        {
                            bAllParsedOK = false;
                            throw new InvalidFormatException(this, p.ToString(), nFieldIndex, null);
                        }
                    }
                    catch(Exception ex)
                    {
                        // Wraps any exception, including one raised just above for a false Parse,
                        // with this command and the index of the failing field.
                        throw new InvalidFormatException(this, p.ToString(), nFieldIndex, ex);
                    }
                }
                // The index advances for empty values too, so a blank entry skips its field
                // without shifting later values onto it.
                ++nFieldIndex;
            }

            return bAllParsedOK;
        }

        /// <summary>
        /// Case-insensitive and prefix-only: with empty prefixes a CFGMDM instance also accepts
        /// "cfgmdmretry=3,5", since that text begins with "CFGMDM"; VerifyPrefix compares the whole
        /// name instead.
        /// </summary>
        protected bool StartsWith(String strCommand)
        {
            return ((strCommand.StartsWith(SendPrefix + CommandPrefix, StringComparison.InvariantCultureIgnoreCase)) || 
                (strCommand.StartsWith(ReceivePrefix + CommandPrefix, StringComparison.InvariantCultureIgnoreCase)));
        }

        /// <summary>
        /// Splits on every ',' not preceded by '$', leaving the '$' inside the piece.
        /// </summary>
        protected String[] SplitFields(String strCommand)
        {
            return m_SplitRegex.Split(strCommand);
        }

        /// <summary>
        /// Strips at most one of the two prefixes, send first; StartsWith with an empty string is
        /// true, so an empty SendPrefix matches and removes nothing. Example for CFGSync:
        /// "/CFGSYNC=pool,1" becomes "CFGSYNC=pool,1" and then "pool,1".
        /// </summary>
        protected String RemovePrefix(String strCommand)
        {
            //Remove Command Type
            if (strCommand.StartsWith(SendPrefix, StringComparison.InvariantCultureIgnoreCase))
            {
                strCommand = strCommand.Remove(0, SendPrefix.Length);
            }
            else if (strCommand.StartsWith(ReceivePrefix, StringComparison.InvariantCultureIgnoreCase))
            {
                strCommand = strCommand.Remove(0, ReceivePrefix.Length);
            }

            //Remove Command Prefix
            String commandPlusEquals = (this.Fields.Count == 0) ? CommandPrefix : CommandPrefix + CommandDelimeter;
            // Commands with fields expect "NAME=" and lose it together with the "="; fieldless
            // commands lose only the name; text without the expected start is returned as it is.
            if (strCommand.StartsWith(commandPlusEquals, StringComparison.InvariantCultureIgnoreCase))
            {
                strCommand = strCommand.Remove(0, commandPlusEquals.Length);
            }

            return strCommand;
        }

        private bool HasAlwaysSend()
        {
            // Find returns the first field whose priority is not Normal, or null when none match,
            // which is also the result for an empty Fields list.
            FieldBase field = this.Fields.Find((candidate) => { return (candidate.Priority != FieldPriority.Normal); });

            return (field != null);
        }

        public virtual bool VerifyPrefix(String prefixToCheck)
        {
            // Cuts at the first "=" and compares what is before it to CommandPrefix ignoring case,
            // so "cfgsync=a,1" matches CFGSync; text without "=" is compared whole.
            int charIndex = prefixToCheck.IndexOf(PhocusCommand.CommandDelimeter, 0);
            if (charIndex >= 0)
            {
                // Uses the class constants rather than this instance's prefixes; both are empty,
                // so no trimming happens and "/CFGSYNC=x" does not match.
                String trimChars = PhocusCommand.SEND_PREFIX + PhocusCommand.RECEIVE_PREFIX;
                prefixToCheck = prefixToCheck.Remove(charIndex);
                if (trimChars.Length > 0)
                {
                    prefixToCheck = prefixToCheck.TrimStart(trimChars.ToCharArray());
                }
            }

            return prefixToCheck.ToUpper() == CommandPrefix.ToUpper();
        }
    }
}
