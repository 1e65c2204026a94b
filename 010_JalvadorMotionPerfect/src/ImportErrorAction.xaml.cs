/*
 * Shows an import error for one line inside a task dialog and records whether the user chose
 * abort, skip or skip all, setting the parent's dialog result to false for abort and true for
 * either skip.
 */
using System.Windows;
using System.Windows.Controls;
using Jalvador.MotionPerfect.LocalResources;
using Sid.Windows.Controls;
using System;

namespace Jalvador.MotionPerfect
{
	/// <summary>
	/// Interaction logic for ImportErrorAction.xaml
	/// </summary>
	public partial class ImportErrorAction : UserControl
	{
		public ActionType Action { get; private set; }

		public string ErrorMessage { get; set; }

		public ImportErrorAction(TaskDialogWindow parentWindow, string line, string errorMessage)
		{
			ErrorMessage = String.Format(StringTable.StrLoadErrorMessageFormat, line, errorMessage);
			DataContext = this;
			// Abort is the default, so a dialog closed without any button click reads as abort.
			Action = ActionType.Abort;
			InitializeComponent();
			__btnAbort.Click += (o, e) => { Action = ActionType.Abort; parentWindow.DialogResult = false; };
			__btnSkip.Click += (o, e) => { Action = ActionType.Skip; parentWindow.DialogResult = true; };
			__btnSkipAll.Click += (o, e) => { Action = ActionType.SkipAll; parentWindow.DialogResult = true; };
		}

		public enum ActionType
		{
			Abort = 0,
			Skip = 1,
			SkipAll = 2,
		}
	}
}
