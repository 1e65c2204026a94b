using System;
using System.IO;
using System.Windows;
using Microsoft.Win32;
using Jalvador.SharedLibrary;
using Jalvador.MotionPerfect.LocalResources;

namespace Jalvador.MotionPerfect
{
	/// <summary>
	/// Writes the lines a terminal receives to a log file while a log file is set.
	/// </summary>
	public class TerminalLog : NotifyPropertyChangedBase
	{
		/// <summary>Extension of terminal log files.</summary>
		public const string LogString = "log";

		protected string _logFile = string.Empty;
		private StreamWriter _writer;

		/// <summary>
		/// The file written to; setting it closes the previous one, empty stops logging.
		/// </summary>
		public string LogFile
		{
			get { return _logFile; }
			set
			{
				value = value ?? string.Empty;
				if (_logFile != value || (_writer == null && value.Length > 0))
				{
					Close();
					_logFile = value;
					NotifyPropertyChanged("LogFile");
				}
			}
		}

		/// <summary>
		/// Asks for the log file, starting from the current one. Returns it, or empty when the
		/// user cancelled.
		/// </summary>
		public string ChooseLogFile(Window parent)
		{
			var dlg = new SaveFileDialog();
			dlg.Title = StringTable.TitleSelectLogFile;
			dlg.Filter = StringTable.FilterLogFiles;
			dlg.DefaultExt = LogString;
			dlg.OverwritePrompt = false;
			if (!string.IsNullOrEmpty(_logFile))
			{
				dlg.FileName = Path.GetFileName(_logFile);
				string folder = Path.GetDirectoryName(_logFile);
				if (!string.IsNullOrEmpty(folder))
					dlg.InitialDirectory = folder;
			}
			if (dlg.ShowDialog(parent) != true)
				return string.Empty;
			LogFile = dlg.FileName;
			return LogFile;
		}

		/// <summary>Receives each completed terminal line.</summary>
		public virtual void LineAdded(object sender, TerminalOutputVT100.LineAddedEventArgs e)
		{
			DoEcho(e.String);
		}

		/// <summary>
		/// Appends a line to the log file, when one is set. Write errors are logged and stop the
		/// logging.
		/// </summary>
		protected void DoEcho(string text)
		{
			if (string.IsNullOrEmpty(_logFile))
				return;
			try
			{
				if (_writer == null)
					_writer = new StreamWriter(_logFile, true);
				_writer.WriteLine(text);
				_writer.Flush();
			}
			catch (Exception ex)
			{
				Logger.LogMessage(LogMessageType.Error, ex.Message);
				LogFile = string.Empty;
			}
		}

		/// <summary>Closes the file; the next line opens it again.</summary>
		public void Close()
		{
			if (_writer != null)
			{
				try { _writer.Dispose(); }
				catch (Exception) { }
				_writer = null;
			}
		}
	}

	/// <summary>
	/// A macro button of the terminal: the command it sends and whether it is shown.
	/// </summary>
	public class ButtonData : NotifyPropertyChangedBase
	{
		private string _title;
		private string _command;
		private bool _isVisible;

		public ButtonData()
			: this(string.Empty, string.Empty, true)
		{
		}

		public ButtonData(string title, string command, bool isVisible)
		{
			_title = title;
			_command = command;
			_isVisible = isVisible;
		}

		public string Title
		{
			get { return _title; }
			set { if (_title != value) { _title = value; NotifyPropertyChanged("Title"); } }
		}

		public string Command
		{
			get { return _command; }
			set { if (_command != value) { _command = value; NotifyPropertyChanged("Command"); } }
		}

		public bool IsVisible
		{
			get { return _isVisible; }
			set { if (_isVisible != value) { _isVisible = value; NotifyPropertyChanged("IsVisible"); } }
		}
	}
}
