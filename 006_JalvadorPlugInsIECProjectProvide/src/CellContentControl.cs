/*
 * A grid cell that shows its value in a TextBlock bound through ContentBinding. A click turns the
 * cell into an editor: a double click by default, or a single click when EditOnDoubleClick is
 * false. On that click the cell swaps in an editor built, started, stopped and queried by
 * EditingElementFactory. When the editor signals through OnEditingElementEndEditing and the
 * factory reports that editing has stopped, the cell commits and puts the TextBlock back. Setting
 * IsReadOnly to true cancels any edit in progress without committing.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;


namespace Jalvador.PlugIns.IECProjectProvider
{
	public class CellContentControl : ContentControl
	{
		public static readonly DependencyProperty IsReadOnlyProperty = DependencyProperty.Register ("IsReadOnly", typeof(bool), typeof(CellContentControl), new FrameworkPropertyMetadata (false, OnIsReadOnlyChanged));
		public static readonly DependencyProperty EditOnDoubleClickProperty = DependencyProperty.Register ("EditOnDoubleClick", typeof(bool), typeof(CellContentControl), new FrameworkPropertyMetadata (true));

		#region isReadOnly Dependency property
		
		private static void OnIsReadOnlyChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			var control = sender as CellContentControl;
			// Turning read-only on ends an open edit with commit false, discarding the editor's
			// pending value.
			if (control.IsReadOnly)
			{
				control.EndEdit(false);
			}
		}

		public bool IsReadOnly
		{
			get { return (bool)GetValue (IsReadOnlyProperty); }
			set{ SetValue (IsReadOnlyProperty, value); }
		}
		#endregion


		#region editOnDoubleClick Dependency property
		public bool EditOnDoubleClick
		{
			get { return (bool)GetValue (EditOnDoubleClickProperty); }
			set{ SetValue (EditOnDoubleClickProperty, value); }
		}
		#endregion
		
		#region contentBinding property
		
		private BindingBase _contentBinding;
		
		public BindingBase ContentBinding
		{
			get { return _contentBinding; }
			set
			{
				if (_contentBinding != value)
				{
					_contentBinding = value;
					// A different binding is applied to the TextBlock at once, and a null one
					// clears its text.
					ApplyContentBinding();
				}
			}
		}

		private static void OnContentBindingChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			var control = sender as CellContentControl;
			control.ApplyContentBinding();
		}
		#endregion
		
		#region EditingElementStyle property
		
		
		private Style _editingElementStyle;
		
		public Style EditingElementStyle
		{
			get { return _editingElementStyle; }
			
			set { _editingElementStyle = value; }
			
		}
		
		#endregion

		#region public methods
		
		//the TextBlock displaying the main content of cell
		TextBlock _content = new TextBlock();
		
		public CellContentControl()
		{
			_content.HorizontalAlignment = HorizontalAlignment.Stretch;
			_content.VerticalAlignment = VerticalAlignment.Stretch;
			_content.MouseDown += new MouseButtonEventHandler(OnContentMouseDown);
			//set self content property to created TextBlock
			Content = _content;
		}

		void ApplyContentBinding()
		{
			if (ContentBinding == null)
				_content.ClearValue(TextBlock.TextProperty);
			else
				_content.SetBinding(TextBlock.TextProperty, ContentBinding);
		}

		void OnContentMouseDown(object sender, MouseButtonEventArgs e)
		{
			// With the default true, only a click whose ClickCount is 2 starts editing. With
			// false, only a ClickCount of 1 does, so the second click of a double click is
			// ignored.
			if ((EditOnDoubleClick && e.ClickCount == 2) || (!EditOnDoubleClick && e.ClickCount == 1))
			{
				BeginEdit();
			}

		}
		
		//the currently active editing element
		private object _editingElement;
		
		public object EditingElement
		{
			get { return _editingElement; }
			private set { _editingElement = value; }
		}
		
		//factory handling the cell editing element 
		private ICellContentControlFactoryBase _editingElementFactory;		
		public ICellContentControlFactoryBase EditingElementFactory
		{
			get { return _editingElementFactory; }
			set { _editingElementFactory = value; }
		}
		
		//begin edit:
		public void BeginEdit()
		{
			// Read-only cells ignore edit requests. Otherwise EditingElementFactory must already
			// be set, because it is used without a check.
			if (IsReadOnly) return;

			//1. create new editing element:
			_editingElement = _editingElementFactory.CreateEditingElement(EditingElementStyle, this);
			//2. set it as self content
			Content = _editingElement;
			//3. start editing
			_editingElementFactory.BeginEdit(_editingElement);
		}
		
		//end edit
		public void EndEdit(bool commit)
		{
			if (_editingElement != null)
			{
				// The factory finishes the editor first, and the field is cleared before the
				// TextBlock returns, so a second EndEdit call does nothing.
				_editingElementFactory.EndEdit(_editingElement, commit);
				_editingElement = null;
				
				Content = _content;
				// The binding is applied again so the restored TextBlock shows the current source
				// value.
				ApplyContentBinding();
			}
		}

		public void OnEditingElementEndEditingCore(object sender, EventArgs args)
		{

			// Only a signal from the current editor counts, and only once the factory reports that
			// it has stopped editing. Signals from an old editor, or from one still editing, are
			// ignored, and otherwise the edit is committed.
			if (sender == _editingElement && !_editingElementFactory.IsEditing (_editingElement))
			{
				EndEdit (true);
			}
		}
		#endregion

		//-----------> re-route editing ending events from libraries to this control
		public void OnEditingElementEndEditing(object sender, RoutedEventArgs args)
		{
			// Adapts the routed-event signature that EditableCell.IsEditingChanged uses to the
			// shared core handler.
			OnEditingElementEndEditingCore (sender, args);
		}
	}
	
	//---------------------Factories creating and driving the editing element of a cell
	public interface ICellContentControlFactoryBase
	{
		/// <summary>
		/// The owning cell is passed so the factory can wire the editor's end-of-editing event back
		/// to it.
		/// </summary>
		object CreateEditingElement(Style editingElementStyle, CellContentControl control);
		
		/// <summary>
		/// Called right after the editor has become the cell's Content.
		/// </summary>
		void BeginEdit (object editingElement);
		
		/// <summary>
		/// A commit of false asks the factory to discard the edit.
		/// </summary>
		void EndEdit (object editingElement, bool commit);

		/// <summary>
		/// The cell asks this to tell whether an end-of-editing signal really finished the edit.
		/// </summary>
		bool IsEditing (object editingElement);

	}

}
