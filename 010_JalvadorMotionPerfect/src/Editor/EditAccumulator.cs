using System;
using System.Collections.Generic;
using Jalvador.CommunicationsLibrary;

namespace Jalvador.MotionPerfect.Editor
{
	/// <summary>
	/// Queue of the line edits made in the editor that still have to be sent to the controller.
	/// Each entry keeps the line it had in the controller when it was recorded (edits are sent in
	/// order, so that is where the controller has it when its turn comes) and the line where its
	/// text now is in the editor (moved by the lines added or removed after it).
	/// </summary>
	public class EditAccumulator
	{
		public enum EditType
		{
			None,
			Change,
			Add,
			Remove,
			DocumentReplace,
		}

		public class EditEntry
		{
			public EditType _type;
			/// <summary>Zero-based line of the text in the editor; -1 once that line was removed.</summary>
			public int _lineEditor;
			/// <summary>Zero-based line in the controller when this entry is applied.</summary>
			public int _lineController;

			public EditEntry(EditType type, int line)
			{
				_type = type;
				_lineEditor = line;
				_lineController = line;
			}
		}

		private List<EditEntry> _edits = new List<EditEntry>();

		public List<EditEntry> Edits
		{
			get { return _edits; }
		}

		public bool IsEmpty { get; private set; }

		/// <summary>True while an add, a removal or a whole-document replace is pending.</summary>
		public bool LineCountChanged { get; private set; }

		public EditAccumulator()
		{
			Reset();
		}

		public void Reset()
		{
			_edits.Clear();
			UpdateState();
		}

		/// <summary>
		/// Records an edit of the given zero-based line. A change of a line whose add or change is
		/// already pending adds nothing: the text is read from the editor when it is sent.
		/// </summary>
		public void Add(EditType type, int line)
		{
			switch (type)
			{
			case EditType.Change:
				foreach (EditEntry e in _edits)
				{
					if (e._lineEditor == line && (e._type == EditType.Change || e._type == EditType.Add))
						return;
				}
				break;
			case EditType.Add:
				foreach (EditEntry e in _edits)
				{
					if (e._lineEditor >= line)
						e._lineEditor++;
				}
				break;
			case EditType.Remove:
				foreach (EditEntry e in _edits)
				{
					if (e._lineEditor == line)
					{
						// the line is gone: its pending change is covered by the removal
						if (e._type == EditType.Change)
							e._type = EditType.None;
						e._lineEditor = -1;
					}
					else if (e._lineEditor > line)
						e._lineEditor--;
				}
				break;
			}
			_edits.Add(new EditEntry(type, line));
			UpdateState();
		}

		/// <summary>
		/// Recomputes IsEmpty and LineCountChanged after Edits was changed directly.
		/// </summary>
		public void UpdateState()
		{
			bool empty = true, lineCount = false;
			foreach (EditEntry e in _edits)
			{
				if (e._type == EditType.None)
					continue;
				empty = false;
				if (e._type != EditType.Change)
					lineCount = true;
			}
			IsEmpty = empty;
			LineCountChanged = lineCount;
		}

		/// <summary>
		/// True when the zero-based editor line has an add or a change still to be sent.
		/// </summary>
		public bool IsLineEdited(int line)
		{
			foreach (EditEntry e in _edits)
			{
				if (e._lineEditor == line && (e._type == EditType.Change || e._type == EditType.Add))
					return true;
			}
			return false;
		}
	}

	/// <summary>
	/// The controller refused an edit of a program line.
	/// </summary>
	public class ApplyEditsException : ApplicationException
	{
		public ApplyEditsException(ErrorContext error, int editorLineNumber)
			: base(error == null ? string.Empty : error.ErrorString)
		{
			ErrorNumber = error == null ? 0 : error.ErrorNumber;
			EditorLineNumber = editorLineNumber;
		}

		public int ErrorNumber { get; private set; }

		/// <summary>Zero-based editor line of the refused edit.</summary>
		public int EditorLineNumber { get; private set; }
	}
}
