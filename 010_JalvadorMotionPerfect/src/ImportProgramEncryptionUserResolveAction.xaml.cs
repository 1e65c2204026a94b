namespace Jalvador.MotionPerfect
{
	using System;
	using Jalvador.MotionPerfect.LocalResources;
	using Sid.Windows.Controls;
	using System.Windows.Controls;
	using System.Windows;
	using Jalvador.SharedLibrary;

	/// <summary>
	///  Interaction logic for ImportProgramEncryptionUserResolveAction.xaml
	/// </summary>
	public partial class ImportProgramEncryptionUserResolveAction : UserControl
	{
		#region Fields

		/// <summary>
		/// The parent window.
		/// </summary>
		private TaskDialogWindow parentWindow;

		#endregion

		#region Constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="Jalvador.MotionPerfect.ImportProgramEncryptionUserResolveAction"/> class.
		/// </summary>
		/// <param name="parentWindow">
		/// The parent window.
		/// </param>
        /// <param name="p">The project item whose encryption group is shown.</param>
        /// <exception cref="ArgumentNullException">
		///  parentWindow is null.
		/// </exception>
		public ImportProgramEncryptionUserResolveAction(TaskDialogWindow parentWindow, IProjectItem p)
		{
			// Only the window is checked; a null p fails below with a NullReferenceException.
			if (parentWindow == null)
			{
				throw new ArgumentNullException("parentWindow");
			}

			this.parentWindow = parentWindow;

			// Must come before the named controls below are used, since they exist only after the
			// markup is loaded.
			InitializeComponent();

			string group = p.EncryptionGroup;
			// A null or empty group is shown under the default group name in the header and both
			// button texts.
			if (String.IsNullOrEmpty(group)) group = StringTable.StrDefaultGroup;
			
			__header.Text = String.Format(StringTable.StrEncryptionUsrXCollisionMsg, group);
			__btnSameGroupHeader.Details = String.Format(StringTable.StrSameKeyAndGroupDetais, group);
			__btnChangeGroupHeader.Details = String.Format(StringTable.StrChangeTheGroupDetails, group);

			// Starts as canceled so closing the window without a button counts as a cancel;
			// ChangeGroup keeps its default of false.
			Canceled = true;
		}

		#endregion

		#region Properties

		/// <summary>
		///  Gets or sets a value indicating whether or not to change the group.
		/// </summary>
		/// <remarks>Value is only set once the user
		///  has answered the question.</remarks>
		public bool ChangeGroup { get; set; }

		/// <summary>
		///  Gets or sets a value indicating whether or not the operation is cancelled.
		/// </summary>
		/// <remarks>Value is only set once the user
		///  has answered the question.</remarks>
		public bool Canceled { get; set; }

		#endregion

		#region Methods

		/// <summary>
		///  Same button is clicked.
		/// </summary>
		/// <param name="sender">Sender object.</param>
		/// <param name="e">EventArgs.</param>
		private void SameGroupButton_Click(object sender, RoutedEventArgs e)
		{
			ChangeGroup = false;
			Canceled = false;
			// Setting DialogResult already closes a modal window, so the Close call after it adds
			// nothing when shown with ShowDialog.
			parentWindow.DialogResult = true;
			parentWindow.Close();
		}

		/// <summary>
		///  The group change button is clicked.
		/// </summary>
		/// <param name="sender">Sender object.</param>
		/// <param name="e">EventArgs.</param>
		private void ChangeGroupButton_Click(object sender, RoutedEventArgs e)
		{
			// Only meaningful when Canceled is false; the caller should check Canceled first.
			ChangeGroup = true;
			Canceled = false;
			parentWindow.DialogResult = true;
			parentWindow.Close();
		}

		/// <summary>
		///  The Cancel button is pressed.
		/// </summary>
		/// <param name="sender">Sender object.</param>
		/// <param name="e">EventArgs.</param>
		private void CancelButton_Click(object sender, RoutedEventArgs e)
		{
			Canceled = true;
			// Canceled is set again here because it may be read after a false result regardless of
			// how the window closed.
			parentWindow.DialogResult = false;
			parentWindow.Close();
		}

		#endregion
	}
}
