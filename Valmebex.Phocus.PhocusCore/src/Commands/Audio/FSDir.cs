/*
 * Parses the FSDIR reply into a list of recordings and a free-space count. Each response key that
 * parses as an integer index becomes a FileDetails entry, and its value is matched against
 * INFO_REGEX for size, hex ID and recording time. A key that is not an index gives the free count
 * instead. Any exception stops the parse and returns false, keeping the entries built so far.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Valmebex.Phocus.PhocusCore.Fields;

namespace Valmebex.Phocus.PhocusCore.Commands.Audio
{
    public class FSDir : PhocusCommand
    {
        #region Private

        private const String COMMAND = "FSDIR";
        /// <summary>
        /// Matches, for example, "2048\tAudio recording (1A2F, 3/14/21 9:05:07)", giving size 2048,
        /// id 1A2F and rectime "3/14/21 9:05:07"; each date and time part may have one or two
        /// digits.
        /// </summary>
        private const String INFO_REGEX_STRING = @"^(?<size>\d+)\t" +
            @"Audio recording \((?<id>[0-9A-Fa-f]+), (?<rectime>\d{1,2}/\d{1,2}/\d{1,2} \d{1,2}:\d{1,2}:\d{1,2})\)$";
        private static Regex INFO_REGEX = new Regex(INFO_REGEX_STRING);

        #endregion

        #region Public Properties

        public FieldInt32 Free { get { return (FieldInt32)Fields[0]; } }
        public class FileDetails
        {
            public FieldInt32 Index { get; private set; }
            public FieldInt32 Size { get; private set; }
            public FieldHex Id { get; private set; }
            public FieldDateTime RecTime { get; private set; }

            public FileDetails()
            {
                Index = new FieldInt32();
                Size = new FieldInt32();
                Id = new FieldHex();
                RecTime = new FieldDateTime(FieldDateTime.DisplayType.LongDateTime);
            }
        }

        public List<FileDetails> IndexList { get; set;}

        #endregion

        #region Constructor

        /// <summary>
        /// Creates a new command. 
        /// </summary>
        /// <param name="strSendPrefix">Send prefix for this command (defaults to a forward slash).</param>

        public FSDir(string strSendPrefix = "/")
            : base(COMMAND, strSendPrefix, "")
        {
            Fields.Add(new FieldInt32()); // free bytes
            IndexList = new List<FileDetails>();
        }

        #endregion

        #region Overrides

        /// <summary>
        /// Parses the response.
        /// </summary>
        /// <param name="commandResult">Raw lines from the response of the command with key/value pairs.</param>
        /// <returns>True if success; otherwise false.</returns>

        protected override bool OnParse(Dictionary<string, string> commandResult)
        {
            // Cleared on every parse so the list holds only the latest response, not an
            // accumulation.
            IndexList.Clear();

            foreach (KeyValuePair<string, string> kvPair in commandResult)
            {
                try
                {
                    FileDetails fileDetails = new FileDetails();

                    // Whether the key parses as a number is what separates file lines from the
                    // free-space line.
                    if (fileDetails.Index.Parse(kvPair.Key))
                    {
                        Match match = INFO_REGEX.Match(kvPair.Value);

                        // If the value does not match, the entry is still added with its fields
                        // left at their defaults.
                        if (match.Success)
                        {
                            fileDetails.Size.Parse(match.Groups["size"].Value);
                            fileDetails.Id.Parse(match.Groups["id"].Value);
                            fileDetails.RecTime.Parse(match.Groups["rectime"].Value);
                        }

                        IndexList.Add(fileDetails);
                    }
                    else
                    {
                        // Only the last line will have the right key so this will only happen once.
                        string[] lastLine = kvPair.Value.Split('p');
                        // Only the text before the first 'p' in the value is parsed as the free
                        // count.
                        Free.Parse(lastLine[0]);
                    }
                }
                catch { return false; }
            }

            return true;
        }

        #endregion
    }
}
