using System;
using System.Diagnostics;
using System.IO;

namespace BlueCieloECM.TagLinkSynchronizer.Logging
{
    /// <summary>
	/// Summary description for LogFileTraceListener.
	/// </summary>
	internal class LogFileTraceListener : TraceListener
	{
		protected StreamWriter _logFile;
		private string _fileName;
		private bool _appendDate;
		/// <summary>
		/// Every constructor overwrites this initial value, so it only matters if a new constructor
		/// is added without setting the level.
		/// </summary>
		private TraceLevel _traceLevel = TraceLevel.Error;

        #region Properties

        /// <summary>
        /// The trace level that determines which messages are written to the log
        /// </summary>
        public TraceLevel TraceLevel { get { return _traceLevel; } set { _traceLevel = value; } }
        /// <summary>
        /// Determines wether the TraceLevel is exclusive or not
        /// </summary>
        public bool TraceLevelExclusive { get; set; }
        /// <summary>
        /// The name of the logfile including path.
        /// </summary>
        public string FileName { get { if (!AppendDate) return _fileName; else return Path.Combine(Path.GetDirectoryName(_fileName), Path.GetFileNameWithoutExtension(_fileName) + "_" + System.DateTime.Now.ToString("yyyyMMdd") + Path.GetExtension(_fileName)); } }
        /// <summary>
        /// Appends the current date to the filename.
        /// </summary>
        public bool AppendDate 
		{
			get { return _appendDate; }
			set 
			{
				// The file is closed before the flag changes so the handle opened under the old
				// FileName is released; reopening then uses the name built from the new value.
				if (_appendDate != value)
				{
					CloseLogFile();
					_appendDate = value;
					OpenLogFile();
				}
			}
		}
        #endregion

        /// <summary>
        /// Creates a new instance of the LogFileTraceListener class.
        /// </summary>
        /// <param name="fileName">The full path to the file to write the log to.</param>
        public LogFileTraceListener(string fileName)
		{
			_fileName = fileName; 
			_appendDate = false;
			_traceLevel = TraceLevel.Info;
		}

		/// <summary>
		/// Creates a new instance of the LogFileTraceListener class.
		/// </summary>
		/// <param name="fileName">The full path to the file to write the log to.</param>
		/// <param name="appendDate">True to append the current date to the log file, otherwise false.</param>
		public LogFileTraceListener(string fileName, bool appendDate)
		{
			_fileName = fileName;
			_appendDate = appendDate;
			_traceLevel = TraceLevel.Info;
		}
		
		/// <summary>
		/// Creates a new instance of the LogFileTraceListener class.
		/// </summary>
		/// <param name="fileName">The full path to the file to write the log to.</param>
		/// <param name="appendDate">True to append the current date to the log file, otherwise false.</param>
		public LogFileTraceListener(string fileName, bool appendDate, TraceLevel traceLevel)
		{
			_fileName = fileName;
			_appendDate = appendDate;
			_traceLevel = traceLevel;
		}

		/// <summary>
		/// Destroys this instance of LogFileTraceListener.
		/// </summary>
		~LogFileTraceListener() 
		{
		}

		/// <summary>
		/// Closes the log file.
		/// </summary>
		public override void Close() 
		{
			CloseLogFile();
			base.Close();
		}
		
		/// <summary>
		/// Writes a message to the log
		/// </summary>
		/// <param name="message">The message to write to the log.</param>
		public override void WriteLine(string message)
		{
			if (_traceLevel >= TraceLevel.Info) WriteToLog(message);
		}

		/// <summary>
		/// Writes a message to the log
		/// </summary>
		/// <param name="message">The message to write to the log.</param>
		public override void Write(string message)
		{
			if (_traceLevel >= TraceLevel.Info) WriteToLog(message);
		}

		/// <summary>
		/// Only Error, Information and Warning are filtered here; any other event type, such as
		/// Critical or Verbose, is always written.
		/// </summary>
		public override void TraceEvent(TraceEventCache eventCache, string source, TraceEventType eventType, int id, string message)
		{
			bool doNotLog = false;

			// In exclusive mode an event type is written only when the level equals its own level
			// exactly, so Info lets Information through but not Error or Warning.
			if (TraceLevelExclusive)
			{
				if (eventType == TraceEventType.Error && _traceLevel != TraceLevel.Error) doNotLog = true;
				if (eventType == TraceEventType.Information && _traceLevel != TraceLevel.Info) doNotLog = true;
				if (eventType == TraceEventType.Warning && _traceLevel != TraceLevel.Warning) doNotLog = true;
			}
			else
			{
				// Each level includes the ones below it: Info (3) lets Error (1) and Warning (2)
				// through, and Verbose (4) lets all three through.
				if (eventType == TraceEventType.Error && _traceLevel < TraceLevel.Error) doNotLog = true;
				if (eventType == TraceEventType.Information && _traceLevel < TraceLevel.Info) doNotLog = true;
				if (eventType == TraceEventType.Warning && _traceLevel < TraceLevel.Warning) doNotLog = true;
			}
			
			if (!doNotLog) WriteToLog(string.Format("[{0}] {1}", eventType.ToString(), message));
		}

		/// <summary>
		/// FileName is evaluated on each open, so with AppendDate set, writes after midnight go to
		/// the next day's file.
		/// </summary>
		private void OpenLogFile()
		{
			CloseLogFile();
			if (!Directory.Exists(Path.GetDirectoryName(Path.GetFullPath(FileName)))) Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(FileName)));
			// Append keeps earlier entries, and FileShare.Read lets other programs read the log
			// while it is open.
			_logFile = new StreamWriter(new FileStream(FileName, FileMode.Append, FileAccess.Write, FileShare.Read));
			_logFile.AutoFlush = true;
		}

		private void CloseLogFile()
		{
			// A closed writer's stream reports CanWrite as false, so calling this twice or before
			// any open does nothing.
			if (_logFile != null && _logFile.BaseStream.CanWrite)
			{
				_logFile.Flush();
				_logFile.Close();
				_logFile = null;
			}
		}
		
		private void WriteToLog(string message)
		{
			// Each message opens and closes the file, so it is not held between writes and the
			// dated name is rechecked every time.
			OpenLogFile();
			_logFile.Write(DateTime.Now.ToString());
			_logFile.Write(" ");
			_logFile.WriteLine(message);
			CloseLogFile();
		}
	}
}
