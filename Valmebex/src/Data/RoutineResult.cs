/*
 * Collects an outcome flag plus messages grouped under string IDs, each group built up in one
 * StringBuilder.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Linq;

namespace Valmebex.Data
{
    public class RoutineResult
    {
        public bool Success { get; set; }
        public Dictionary<string, StringBuilder> Messages { get; set; }

        public RoutineResult()
        {
            this.Messages = new Dictionary<string, StringBuilder>();
        }

        /// <summary>
        /// Each message, first or later, ends with the platform newline, so "a" then "b" under one
        /// ID read as two lines.
        /// </summary>
        public void AddMessage(string id, string message)
        {
            if (this.Messages.ContainsKey(id))
                this.Messages[id].AppendLine(message);
            else
                this.Messages.Add(id, new StringBuilder(message + Environment.NewLine));
        }

        /// <summary>
        /// True once any ID has been added; Success is set separately and is not tied to this.
        /// </summary>
        public bool HasMessages
        {
            get
            {
                return Messages.Any();
            }
        }
    }
}
