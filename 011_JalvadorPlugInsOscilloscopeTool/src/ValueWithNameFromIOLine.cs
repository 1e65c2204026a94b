/*
 * Index entries that mirror a live IO line or axis: the number, name and description come from the
 * source object, and later changes on it are copied in through weak property-change events. Both
 * the event subscription and the stored reference are weak, so an entry does not keep its source
 * alive. Dispose detaches the listener only if the source still exists.
 */
using System.ComponentModel;
using Jalvador.SharedLibrary;
using System;
using System.Windows;

namespace Jalvador.PlugIns.OscilloscopeTool
{
	
	internal class ValueWithNameFromIOLine : ValueWithNameBase, IWeakEventListener
	{
		private WeakReference _line;
		public ValueWithNameFromIOLine(IIOLine line) : base(line.Index, line.NameOrIndex, IOHwToString.ToString(line.Bank, true))
		{
			_line = new WeakReference(line);
			// Only NameOrIndex changes are delivered; the description stays as built here.
			PropertyChangedEventManager.AddListener(line, this, "NameOrIndex");
		}

		public bool ReceiveWeakEvent(Type managerType, object sender, EventArgs e)
		{
			// Returning true tells the manager the event was handled; any other manager type
			// returns false.
			if (managerType == typeof(PropertyChangedEventManager))
			{
				var line = sender as IIOLine;
				var args = e as PropertyChangedEventArgs;
				if (line != null && args != null)
				{
					if (args.PropertyName == "NameOrIndex")
						Name = line.NameOrIndex;
				}
				return true;
			}
			return false;
		}

		public override void Dispose()
		{
			var line = _line.Target as IIOLine;
			if (line != null)
			{
				PropertyChangedEventManager.RemoveListener(line, this, "NameOrIndex");
			}
		}

	}
	internal class ValueWithNameFromAxis : ValueWithNameBase, IWeakEventListener 
	{
		private WeakReference _axis;
		public ValueWithNameFromAxis(IAxis axis) : base(axis.Index, axis.FriendlyNameWithIndex, axis.TypeName)
		{
			_axis = new WeakReference(axis);
			// An empty property name subscribes to every property change; the handler below picks
			// out FriendlyNameWithIndex and TypeName.
			PropertyChangedEventManager.AddListener(axis, this, string.Empty);
		}

		public bool ReceiveWeakEvent(Type managerType, object sender, EventArgs e)
		{
			if (managerType == typeof(PropertyChangedEventManager))
			{
				var axis = sender as Jalvador.SharedLibrary.IAxis;
				var args = e as PropertyChangedEventArgs;
				if (axis != null && args != null)
				{
					if (args.PropertyName == "FriendlyNameWithIndex")
						Name = axis.FriendlyNameWithIndex;
					if (args.PropertyName == "TypeName")
						Description = axis.TypeName;
				}
				return true;
			}
			return false;
		}
		public override void Dispose()
		{
			var axis = _axis.Target as IAxis;
			if (axis != null)
			{
				PropertyChangedEventManager.RemoveListener(axis, this, string.Empty);
			}
		}
	}
}
