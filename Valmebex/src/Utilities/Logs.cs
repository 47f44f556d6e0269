/*
 * Writes tagged messages to a daily text log in the shared data folder, reads entries back and
 * removes logs not accessed for a week. Static Message, Warning and Error calls go through the
 * lazy singleton, whose PutMessage queues text and starts a short-lived thread that drains the
 * queue into WriteOutput and then raises MessagePosted. writeLock serialises file writes, log-file
 * switches and history reads, while the queue's own lock keeps writes in enqueue order. The file
 * name is "Log v", then the assembly version, then the day as yyyy.MM.dd, and SetCompanyName,
 * WebAppLogFile and RefreshLogFile rebuild it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace Valmebex.Utilities
{
    /// <summary>
    /// Event payload for a posted message; its timestamp is taken when the args are built, after
    /// the line has already been written to the file.
    /// </summary>
    public class MessageOutputEventArgs : EventArgs
	{
		public MessageOutputEventArgs()
		{
			PreferredDateFormat = CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern + " " + CultureInfo.CurrentCulture.DateTimeFormat.LongTimePattern;
			TimeStamp = DateTime.Now;
		}

		public string PreferredDateFormat { get; set; }
		public DateTime TimeStamp { get; set; }
		public string Message { get; set; }

		/// <summary>
		/// Leading CR/LF are dropped so that multi-line messages start on the timestamp line.
		/// </summary>
		public override string ToString()
		{
			return String.Format("{0} {1}", TimeStamp.ToString(PreferredDateFormat), Message.TrimStart('\r', '\n'));
		}
	}

	public sealed class Log : IMessageOutputProvider
	{
		#region Regex

		/// <summary>
		/// Matches lines written by WriteOutput: '&gt;', the invariant timestamp, a tab, the tag, a
		/// tab, then the rest. The tag is matched lazily up to the first tab, so for an Error line
		/// the content group holds "ERROR", a tab and the message.
		/// </summary>
		private static Regex m_LogLineRegex = new Regex(@">(?<timestamp>\d{4}/\d\d/\d\d\s\d\d:\d\d:\d\d(?:\.\d{0,4})?)\t(?<tag>.+?)\t(?<content>.+)");

		#endregion

		private static Log m_Instance = null;
		private static object singletonLock = new object();
		private static object writeLock = new object();
        private static string m_Company = "Valmebex";
		private const int ARCHIVED_DURATION = -7;
		private const string EXTENSION_TXT = ".txt";
		private const string FILE_PREFIX = "Log v";
        private static Assembly assembly = null;
        /// <summary>
        /// Static fields initialise in text order, so m_Company and a null assembly are already set
        /// here and the entry assembly decides the folder name.
        /// </summary>
        private static string m_RootPath = DataLocation.GetSharedDataLocation(assembly, m_Company).FullName;

		public event EventHandler<MessageOutputEventArgs> MessagePosted;

        public static string RootPathToLogFile
        {
            get
            {
                // A path set through SetRootPath survives only if it contains "App_Data"; any
                // other value is replaced on each read by the shared data location built from the
                // current company and assembly.
                if (!m_RootPath.Contains("App_Data"))
                {
                    //Default to ProgramData
                    m_RootPath = DataLocation.GetSharedDataLocation(assembly, m_Company).FullName;
                }
                return m_RootPath;
            }
        }

        public static string AudioPath { get; set; }

        public static void SetRootPath(string path)
        {
            m_RootPath = path;
        }

        public static void SetAudioPath(string path)
        {
            AudioPath = path;
        }

		public bool CanProvideHistory
		{
			get { return true; }
		}
		public static FileInfo LogFile { get; private set; }

		/// <summary>
		/// Lazy singleton created under singletonLock; the setter swaps the instance without taking
		/// the lock.
		/// </summary>
		public static Log OutputProvider
		{
			get
			{
				lock (singletonLock)
				{
					if (m_Instance == null) m_Instance = new Log();
					return m_Instance;
				}
			}
			set { m_Instance = value; }
		}

        /// <summary>
        /// Changing the company moves later log files, because RootPathToLogFile rebuilds the path
        /// from m_Company.
        /// </summary>
        public static void SetCompanyName(string value)
        {
            m_Company = value;
            try
            {
                LogFile = new FileInfo(System.IO.Path.Combine(RootPathToLogFile, String.Format("Log v{0} {1}.txt", Assembly.GetEntryAssembly().GetName().Version.ToString(), DateTime.Now.ToString("yyyy.MM.dd"))));
            }
            catch { }
        }

        /// <summary>
        /// Runs before first use of Log. Any failure, such as having no entry assembly, is
        /// swallowed and leaves LogFile null, and then WriteOutput drops every message until a log
        /// file is set.
        /// </summary>
        static Log()
        {
            try
            {
                LogFile = new FileInfo(System.IO.Path.Combine(RootPathToLogFile, String.Format("Log v{0} {1}.txt", Assembly.GetEntryAssembly().GetName().Version.ToString(), DateTime.Now.ToString("yyyy.MM.dd"))));
                DeleteOldFiles();
            }
            catch { }
        }

		Queue<String> m_MessageQueue = new Queue<String>();
		Thread m_QueueThread = null;
		private Log() { }

        private static void DeleteOldFiles(Assembly productAssembly = null)
        {
            // Stores the passed assembly as a side effect (null when called from the static
            // constructor), and RootPathToLogFile then uses it to name the folder.
            assembly = productAssembly;
            String[] files = Directory.GetFiles(RootPathToLogFile);
            foreach (String s in files)
            {
                FileInfo f = new FileInfo(s);
                // Only files with the log prefix and the .txt extension whose last access is more
                // than seven days old are deleted, since ARCHIVED_DURATION is -7 days.
                if (f.LastAccessTime < DateTime.Now.AddDays(ARCHIVED_DURATION)
                    && f.Name.StartsWith(FILE_PREFIX)
                    && f.Extension == EXTENSION_TXT)
                    f.Delete();
            }
        }

        /// <summary>
        /// Names the log after the given assembly rather than the entry assembly. Calling it
        /// repeatedly rolls over to a new file once the date in the current name no longer matches
        /// today.
        /// </summary>
        public static void WebAppLogFile(Assembly productAssembly)
        {
            assembly = productAssembly;
            try
            {
                if (LogFile == null)
                {
                    LogFile = new FileInfo(System.IO.Path.Combine(RootPathToLogFile, String.Format("Log v{0} {1}.txt", productAssembly.GetName().Version.ToString(), DateTime.Now.ToString("yyyy.MM.dd"))));
                }
                else
                {
                    if (!LogFile.Name.Contains(DateTime.Now.ToString("yyyy.MM.dd")))
                    {
                        LogFile = new FileInfo(System.IO.Path.Combine(RootPathToLogFile, String.Format("Log v{0} {1}.txt", productAssembly.GetName().Version.ToString(), DateTime.Now.ToString("yyyy.MM.dd"))));
                    }
                }
                DeleteOldFiles(productAssembly);
            }
            catch { }
        }

        public static void RefreshLogFile()
        {
            // Taking writeLock keeps the switch from happening in the middle of a write or a
            // history read.
            lock (writeLock)
            {
                try
                {
                    LogFile = new FileInfo(System.IO.Path.Combine(RootPathToLogFile, String.Format("Log v{0} {1}.txt", Assembly.GetEntryAssembly().GetName().Version.ToString(), DateTime.Now.ToString("yyyy.MM.dd"))));
                }
                catch { }
            }
        }

		private void PutMessage(String message)
		{
			lock (m_MessageQueue)
			{
				Debug.WriteLine(message);
				m_MessageQueue.Enqueue(message);	//	queue the file writing so we don't have to wait till complete

				// The drain thread ends as soon as the queue is empty, so a new one is started
				// whenever none is alive.
				if (m_QueueThread == null || !m_QueueThread.IsAlive)
				{
					//	in the interests of conserving resources, close down the writing thread once the main thread isn't doing anything for a few seconds
					m_QueueThread = new Thread(p => HandleQueue());
					m_QueueThread.Start();
				}
			}
		}

		private void HandleQueue()
		{
			while (true)
			{
				String message = null;
				lock (m_MessageQueue)
				{
					// The thread ends when it finds the queue empty under the lock, so PutMessage
					// starts a new one for any later message.
					if (m_MessageQueue.Count == 0) { m_QueueThread = null; return; }
					// Writing inside the queue lock keeps file order equal to enqueue order; the
					// event is raised outside it so handlers do not hold up producers.
					message = m_MessageQueue.Dequeue();
					WriteOutput(message);
				}
				if (!String.IsNullOrEmpty(message) && MessagePosted != null) MessagePosted(this, new MessageOutputEventArgs { Message = message });
			}
		}

		private void WriteOutput(string message)
		{
			lock (writeLock)
			{
				if (LogFile == null) return;

				try
				{
					FileStream fStream = null;

					if (!Directory.Exists(LogFile.DirectoryName)) Directory.CreateDirectory(LogFile.DirectoryName);

					// Refresh updates the cached Exists flag so the next call appends rather than
					// recreating the file.
					if (!LogFile.Exists)
					{
						fStream = LogFile.Create();
						LogFile.Refresh();
                    } else {						
						fStream = LogFile.Open(FileMode.Append, FileAccess.Write);
					}
					// The file is opened and closed for every message, so each line is on disk
					// once the call returns; write errors are ignored so logging never throws.
					using (fStream)
					{
						using (StreamWriter writer = new StreamWriter(fStream))
						{
							writer.WriteLine(String.Format(">{0}\t{1}", DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss.ffff", CultureInfo.InvariantCulture), message));
						}
					}
				}
				catch (UnauthorizedAccessException) { /*	UAC won't allow us to write to this part of the file system	*/ }
				catch (Exception)
                {
				}
			}
		}

		public static void Message(String tag, String message)
		{
			OutputProvider.PutMessage(String.Format("{0}\t{1}", tag, message));
		}

        /// <summary>
        /// Error lines carry an ERROR field after the tag and Warning lines a WARNING field, which
        /// tells them apart in parsed or history output.
        /// </summary>
        public static void Error(String tag, String message)
        {
            OutputProvider.PutMessage(String.Format("{0}\tERROR\t{1}", tag, message));
        }

        /// <summary>
		/// Logs a message along with an exception and its stacktrace.
		/// </summary>
		/// <param name="tag">TAG the error originated from</param>
		/// <param name="message">Error message</param>
		/// <param name="ex">Exception</param>
		public static void Error(String tag, String message, Exception ex)
		{
            // Writes two entries: the message, then the exception text and stack trace as a second
            // Error entry. Nothing is logged when tag or ex is null.
            if (tag == null || ex == null)
                return;

            OutputProvider.PutMessage(String.Format("{0}\tERROR\t{1}", tag, message));
            Error(tag, ex.ToString() + Environment.NewLine + ex.StackTrace);
		}

        public static void Warning(String tag, String message)
        {
            OutputProvider.PutMessage(String.Format("{0}\tWARNING\t{1}", tag, message));
        }

		/// <summary>
		/// Logs an exception and its stacktrace.
		/// </summary>
		/// <param name="tag">TAG the error originated from</param>
		/// <param name="ex">Exception</param>
		public static void Error(String tag, Exception ex)
		{
            if (tag == null || ex == null)
                return;

			Error(tag, ex.ToString() + Environment.NewLine + ex.StackTrace);
		}

		/// <summary>
		/// On no match or an unparseable timestamp, all outputs keep their defaults and false is
		/// returned.
		/// </summary>
		public static Boolean TryParseLine(String line, out String tag, out DateTime timestamp, out String message)
		{
			Match m = m_LogLineRegex.Match(line);
			timestamp = default(DateTime);
			tag = message = String.Empty;

			if (m.Success)
			{
				try
				{
					timestamp = DateTime.Parse(m.Groups["timestamp"].Value, CultureInfo.InvariantCulture.DateTimeFormat);
					tag = m.Groups["tag"].Value;
					message = m.Groups["content"].Value;
					return true;
				}
				catch
				{ }
			}

			return false;
		}

		public IEnumerable<String> GetLogHistory(int maxEntries)
		{
			lock (writeLock)
			{
				List<String> messages = new List<String>();
				StringBuilder sb = new StringBuilder();

				if (LogFile != null && LogFile.Exists)
				{
					using (FileStream fs = LogFile.OpenRead())
					{
						StreamReader reader = new StreamReader(fs);

						while (!reader.EndOfStream)
						{
							string line = reader.ReadLine();
							if (line.Length == 0) { }
							else
							{
								// A line starting with '>' begins a new entry. Other non-empty
								// lines, such as stack trace lines, are appended to the current
								// entry, and blank lines are dropped.
								if (line[0] == '>')
								{
									if (sb.Length > 0) messages.Add(sb.ToString().Trim('\r', '\n').TrimStart('>'));
									sb.Clear();
								}
								sb.AppendLine(line);
							}
						}
						if (sb.Length > 0) messages.Add(sb.ToString().Trim('\r', '\n').TrimStart('>'));

						reader.Close();
					}
				}

				// Keeps the newest entries: with 10 entries and maxEntries 3, Skip(7) returns the
				// last three; a maxEntries at or above the count returns all of them.
				return messages.Skip(Math.Max(0, messages.Count - maxEntries));
			}
		}
	}
}
