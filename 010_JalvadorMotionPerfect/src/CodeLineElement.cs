using System;
using System.Collections.ObjectModel;
using System.Xml;
using Jalvador.SharedLibrary;

namespace Jalvador.MotionPerfect
{
	/// <summary>
	/// Something kept on a zero-based line of a program (label, breakpoint, bookmark, include).
	/// </summary>
	public class CodeLineElement : NotifyPropertyChangedBase
	{
		private int _line;
		public int Line
		{
			get { return _line; }
			set
			{
				if (_line != value)
				{
					_line = value;
					NotifyPropertyChanged("Line");
					OnLineChanged();
				}
			}
		}

		protected virtual void OnLineChanged()
		{
		}
	}

	/// <summary>
	/// Elements kept in line order, moved along when lines are added or removed above them.
	/// </summary>
	public class CodeLineElementCollection<T> : ObservableCollection<T> where T : CodeLineElement
	{
		public void AddSorted(T element)
		{
			int index = 0;
			while (index < Count && this[index].Line <= element.Line)
				index++;
			Insert(index, element);
		}

		/// <summary>
		/// delta lines were added (delta &gt; 0) or removed (delta &lt; 0) at startLine. Elements
		/// on removed lines are dropped, the ones below move by delta.
		/// </summary>
		public void AdjustLineNumbers(int startLine, int delta)
		{
			if (delta == 0)
				return;
			for (int i = Count - 1; i >= 0; i--)
			{
				T element = this[i];
				if (delta < 0 && element.Line >= startLine && element.Line < startLine - delta)
					RemoveAt(i);
				else if (element.Line >= startLine)
					element.Line += delta;
			}
		}

		public T FindAtLine(int line)
		{
			foreach (T element in this)
			{
				if (element.Line == line)
					return element;
			}
			return null;
		}

		/// <summary>
		/// Writes &lt;listName&gt;&lt;itemName Line="n"/&gt;&lt;/listName&gt;; writeAttributes adds
		/// an element's other attributes.
		/// </summary>
		protected void WriteLines(XmlWriter writer, string listName, string itemName, Action<T> writeAttributes)
		{
			writer.WriteStartElement(listName);
			foreach (T element in this)
			{
				writer.WriteStartElement(itemName);
				writer.WriteAttributeString("Line", element.Line.ToString());
				if (writeAttributes != null)
					writeAttributes(element);
				writer.WriteEndElement();
			}
			writer.WriteEndElement();
		}

		/// <summary>
		/// Adds the element create makes for each itemName child with a Line attribute, unless
		/// that line has one already.
		/// </summary>
		protected void ReadLines(XmlElement node, string itemName, Func<XmlElement, int, T> create)
		{
			foreach (XmlNode child in node.ChildNodes)
			{
				XmlElement element = child as XmlElement;
				int line;
				if (element == null || element.Name != itemName || !int.TryParse(element.GetAttribute("Line"), out line))
					continue;
				if (FindAtLine(line) == null)
					AddSorted(create(element, line));
			}
		}
	}
}
