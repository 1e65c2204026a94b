/*
 * A WPF control for choosing an MCSourceBase and filling in its details. The source type is picked
 * with a key gesture or from a context menu listing the validator's TypeUIInfo entries. The detail
 * menus (program, variable, system variable, control, property) fill their items from the
 * validator in their Loaded handlers. Their Click handlers change the bound source and then call
 * ValidateAgainst. The _host object holds the shared state, the hosted source and its validator,
 * and the dependency-property callbacks keep it in step with MCSource, EditableOnly and the
 * attached validator. The type list is cached the first time a validator can be found, so the
 * validator must be attached before that first read.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing.Design;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Threading;
using static Jalvador.CommunicationsLibrary.EDPROG;
using Jalvador.HMIComponents;
using Jalvador.HMIComponents.Editor;
using Jalvador.SharedLibrary;
namespace Jalvador.PlugIns.HMIDesigner
{
	/// <summary>
	/// Interaction logic for BindingMCSourceControl.xaml
	/// </summary>
	public partial class BindingMCSourceControl: System.Windows.Controls.UserControl
	{
		#region Dependency properties
		/// <summary>
		/// Two-way by default; when it changes, the value is pushed onto the hosted source, which
		/// is then revalidated.
		/// </summary>
		public static readonly DependencyProperty EditableOnlyProperty =
			DependencyProperty.Register("EditableOnly", typeof(bool), typeof(BindingMCSourceControl),
			new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, EditableOnlyChangedCallback));
		public bool EditableOnly
		{
			get { return (bool)GetValue(EditableOnlyProperty); }
			set { SetValue(EditableOnlyProperty, value); }
		}

		/// <summary>
		/// Nothing happens while no source is hosted; the flag is copied onto any later source in
		/// MCSourceChangedCallback and GetMCSourceFromType.
		/// </summary>
		private static void EditableOnlyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			BindingMCSourceControl me = d as BindingMCSourceControl;
			if (me != null)
			{
				MCSourceBase mcs = me._host.Hosted;
				if (mcs != null)
				{
					mcs.EditableOnly = me.EditableOnly;
					me._host.SafeValidate(mcs, false);
				}
			}
		}

		/// <summary>
		/// Defaults to the localized prompt that asks the user to click to select a source.
		/// </summary>
		public static readonly DependencyProperty TextProperty =
			DependencyProperty.Register("Text", typeof(string), typeof(BindingMCSourceControl),
			new FrameworkPropertyMetadata(Properties.Localizable.StrClickToSelectMCSource, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
		public string Text
		{
			get { return (string)GetValue(TextProperty); }
			set { SetValue(TextProperty, value); }
		}

		/// <summary>
		/// The types to leave out of the type list. It is passed to GetMCSourceTypes only when
		/// BindingTypes first builds its cache, so changing it later has no effect on the list.
		/// </summary>
		public static readonly DependencyProperty IgnoreProperty =
			DependencyProperty.Register("Ignore", typeof(IList<Type>), typeof(BindingMCSourceControl),
				new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
		public IList<Type> Ignore
		{
			get { return (IList<Type>)GetValue(IgnoreProperty); }
			set { SetValue(IgnoreProperty, value); }
		}

		public static readonly DependencyProperty MCSourceProperty =
			DependencyProperty.Register("MCSource", typeof(MCSourceBase), typeof(BindingMCSourceControl),
			new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, MCSourceChangedCallback));
		public MCSourceBase MCSource
		{
			get { return GetValue(MCSourceProperty) as MCSourceBase; }
			set { SetValue(MCSourceProperty, value); }
		}
		/// <summary>
		/// The new source gets the control's EditableOnly flag before it reaches the host. Setting
		/// null clears the host's source as well.
		/// </summary>
		private static void MCSourceChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			BindingMCSourceControl me = d as BindingMCSourceControl;
			if (me != null)
			{
				Jalvador.HMIComponents.MCSourceBase mcs = (Jalvador.HMIComponents.MCSourceBase)e.NewValue;
				if (mcs != null)
				{
					mcs.EditableOnly = me.EditableOnly;
				}
				me._host.Hosted = mcs;
			}
			
		}
		/// <summary>
		/// Overrides the metadata of the shared validator attached property for this control type,
		/// so that a validator set on or inherited by the control is forwarded to _host.
		/// </summary>
		static BindingMCSourceControl()
		{
			ValidatorHelper.ValidatorProperty.OverrideMetadata(typeof(BindingMCSourceControl), 
				new FrameworkPropertyMetadata(ValidatorChangedCallback));			
		}
		/// <summary>
		/// If a source is already hosted when the validator arrives, it is validated right away;
		/// otherwise validation waits for a source.
		/// </summary>
		private static void ValidatorChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			BindingMCSourceControl me = d as BindingMCSourceControl;
			if (me != null)
			{
				me._host.Validator = e.NewValue as IBindingAndEventActionValidator;
				if (me._host.Validator != null && me._host.Hosted != null)
				 me._host.SafeValidate(me._host.Hosted, false);
			}
		}
		#endregion

		/// <summary>
		/// Holds the current source and the validator, and runs validation on them; every callback
		/// above goes through it.
		/// </summary>
		private readonly ValidationHost<MCSourceBase> _host = new ValidationHost<MCSourceBase>();
		/// <summary>
		/// Built in the constructor from the EmptyContextMenu resource and used to fill most detail
		/// menus.
		/// </summary>
		private ContextMenuEmptySourceHelper _cmEmptySourceHelper;
		/// <summary>
		/// Built from the EmptyContextMenuProgramNotCompiled resource; used only for the variable
		/// menu of a program the validator reports as not compiled.
		/// </summary>
		private ContextMenuEmptySourceHelper _cmEmptySourceProgramNotCompiled;

		public BindingMCSourceControl()
		{
			// The XAML resources must exist before the helpers read them, so InitializeComponent
			// has to run first.
			InitializeComponent();

			IEnumerable cm = Resources["EmptyContextMenu"] as IEnumerable;
			_cmEmptySourceHelper = new ContextMenuEmptySourceHelper(cm);

			cm = Resources["EmptyContextMenuProgramNotCompiled"] as IEnumerable;
			_cmEmptySourceProgramNotCompiled = new ContextMenuEmptySourceHelper(cm);
		}

		/// <summary>
		/// Scans BindingTypes in order and uses the first entry whose key binding matches, so a
		/// duplicate key reaches only the earlier entry. A null type list counts as no match.
		/// </summary>
		private bool GetMCSourceFromKeyGesture(Key key, out MCSourceBase mcs)
		{
			foreach (TypeUIInfo t in BindingTypes ?? Enumerable.Empty<TypeUIInfo>())
			{
				if (t.KeyBinding.Key == key)
				{
					return GetMCSourceFromType(t, this, out mcs);
				}
			}
			mcs = null;
			return false;
		}
		/// <summary>
		/// Shortcut keys pick a type only while no source is bound. Once a source exists, keys go
		/// on to base handling.
		/// </summary>
		protected override void OnPreviewKeyDown(KeyEventArgs e)
		{		
			MCSourceBase mcs;
			if (MCSource == null && GetMCSourceFromKeyGesture(e.Key, out mcs))
			{
				MCSource = mcs;
				e.Handled = true;
			}
			else
				base.OnPreviewKeyDown(e);
		}
		
		/// <summary>
		/// Inside the type menu, a matching key works even when a source is already bound: it
		/// closes the menu and applies the new source.
		/// </summary>
		private void OnMotionCoordinatorSources_PreviewKeyDown(object sender, KeyEventArgs e)
		{
			ContextMenu menu = sender as ContextMenu;
			if (menu == null) return;
			MCSourceBase mcs;
			if (GetMCSourceFromKeyGesture(e.Key, out mcs))
			{
				menu.IsOpen = false;
				e.Handled = true;
				this.MCSource = mcs;
			}
		}

		/// <summary>
		/// Stays null until a validator can be found. After that it is cached for good, so later
		/// changes to Ignore or to the validator do not refresh it.
		/// </summary>
		public IEnumerable<TypeUIInfo> BindingTypes
		{
			get
			{
				if (_bindingTypes == null)
				{
					IBindingAndEventActionValidator validator = ValidatorHelper.GetValidator(this);
					if (validator != null )
						_bindingTypes = new List<TypeUIInfo>(validator.GetMCSourceTypes(Ignore));
				}
				return _bindingTypes;
			}
		}

		List<TypeUIInfo> _bindingTypes;

		private void OnMotionCoordinatorSource_Loaded(object sender, RoutedEventArgs e)
		{
			ContextMenu menu = sender as ContextMenu;
			if (menu != null)
			{
				menu.ItemsSource = this.BindingTypes;
			}
		}
		private void OnMotionCoordinatorSource_Click(object sender, RoutedEventArgs e)
		{
			MenuItem mi = sender as MenuItem;
			if (mi == null) return;
			TypeUIInfo type = mi.DataContext as TypeUIInfo;
			// IsSubclassOf is strict, so an entry whose type is MCSourceBase itself is rejected
			// along with non-source types.
			if (type == null || type.Type == null || !type.Type.IsSubclassOf(typeof(MCSourceBase))) return;

			MCSourceBase mcs;
			// The menu comes through CommandParameter; its PlacementTarget anchors any error
			// tooltip.
			ContextMenu menu = mi.CommandParameter as ContextMenu;
			if (menu == null) return;
			bool created = GetMCSourceFromType(type, menu.PlacementTarget, out mcs);
			// Only items that would stay open are closed here; ordinary items close the menu
			// themselves.
			if (mi.StaysOpenOnClick)
			{
				menu.IsOpen = false;
			}
			if (created)
			{
				this.MCSource = mcs;
			}
		}

		/// <summary>
		/// Returns false and leaves the current source alone when the chosen type is already bound,
		/// so its settings survive. The exception is a program-variable source whose ProgramName
		/// differs from t.Text. For example, with program "A" bound, choosing the entry "B" creates
		/// a new source for "B".
		/// </summary>
		private bool GetMCSourceFromType(TypeUIInfo t, UIElement errorTooltipPlacement, out MCSourceBase mcs)
		{
			if (MCSource != null && MCSource.GetType() == t.Type)
			{
				MCSourceToProgramVariable mpv = MCSource as MCSourceToProgramVariable;
				// For program-variable source, check if a user pressed the source button while selecting another program variable source 
				if (mpv == null || mpv.ProgramName == t.Text)
				{
					mcs = null;
					return false;
				}
			}
			// Needs a public parameterless constructor on t.Type; the earlier click check
			// guarantees only that the type derives from MCSourceBase.
			MCSourceBase mcs1 = Activator.CreateInstance(t.Type) as MCSourceBase;
			mcs1.EditableOnly = this.EditableOnly;
			MCSourceToProgramVariable mpv1 = mcs1 as MCSourceToProgramVariable;
			if (mpv1 != null)
			{
				mpv1.ProgramName = t.Text;
				IBindingAndEventActionValidator validator = ValidatorHelper.GetValidator(this);
				if (validator != null)
				{
					// An uncompiled program shows a tooltip for 2000 ms and yields no source.
					// Without a validator the source is created unchecked.
					bool isProgCompiled = validator.IsProgramCompiled(t.Text, true);
					if (!isProgCompiled)
					{
						ErrorTooltip.ShowAndAutoClose(errorTooltipPlacement, Properties.Localizable.StrProgramIsNotCompiledOrHasErrors, false, 2000);
						mcs = null;
						return false;
					}
				}
			}
			mcs = mcs1;
			return true;
		}

		/// <summary>
		/// Runs the action with the validator and the bound source, when the source is a T.
		/// </summary>
		private void ExecuteForMCSource<T>(ContextMenu menu, Action<IBindingAndEventActionValidator, T> action) where T : MCSourceBase
		{
			// Does nothing unless the bound source is of type T and a validator is reachable.
			T mcs = MCSource as T;
			IBindingAndEventActionValidator validator = ValidatorHelper.GetValidator(this);
			if (mcs != null && validator != null)
				action(validator, mcs);
		}

		/// <summary>
		/// A typed number passes unless the bound source is a T and the validator's check rejects it;
		/// then errorString gets the message.
		/// </summary>
		private bool VerifyValueForMCSource<T>(object sender, int value, string message, Func<IBindingAndEventActionValidator, int, bool> check, ref string errorString) where T : MCSourceBase
		{
			// Passes when no validator is found or when the bound source is some other type.
			IBindingAndEventActionValidator validator = ValidatorHelper.GetValidator(this);
			if (MCSource is T && validator != null && !check(validator, value))
			{
				errorString = message;
				return false;
			}
			return true;
		}

		/// <summary>
		/// Picks a variable for whole access (indexedAccess false), then revalidates the source.
		/// </summary>
		private void OnProgramVariable_Click(object sender, RoutedEventArgs e)
		{
			MenuItem mi = sender as MenuItem;
			if (mi != null)
			{
				VariableEntry var = mi.DataContext as VariableEntry;
				if (var == null) return;
				ContextMenu menu = mi.CommandParameter as ContextMenu;
				ExecuteForMCSource<MCSourceToProgramVariable>(menu, (v, mcs) =>
				{
					mcs.SetVariable(var, false);
					mcs.ValidateAgainst(v);
				});
			}
		}

		/// <summary>
		/// The data context of the two sub-items shown under an array variable: one for the whole
		/// object and one for indexed access.
		/// </summary>
		public class ArrayVariableDataContext
		{
			private VariableEntry _var;
			private MCSourceToProgramVariable _target;
			private bool _indexedAccess;
			private string _uiHeader;

			public ArrayVariableDataContext(VariableEntry var, bool indexedAccess, MCSourceToProgramVariable target, string uiHeader)
			{
				_var = var;
				_indexedAccess = indexedAccess;
				_target = target;
				_uiHeader = uiHeader;
			}

			public string UIHeader { get { return _uiHeader; } }
			/// <summary>
			/// With a target, an item is checked when the target uses this variable and the access
			/// mode matches. For example, if VariableName equals the variable's name and ArrayIndex
			/// is null, the whole-object item gives false != true, which is checked, and the
			/// indexed item gives true != true, which is not. Without a target, only the indexed
			/// item reads as checked.
			/// </summary>
			public bool UIItemChecked
			{
				get
				{
					if (_target != null)
					{
						return _target.VariableName == _var.name && _indexedAccess != (_target.ArrayIndex == null);
					}
					else
					{
						return _indexedAccess;
					}
				}
			}
			/// <summary>
			/// Needs a non-null target; the contexts built in ProgramVariableMenuItem_Loaded always
			/// pass the bound source.
			/// </summary>
			public void Apply()
			{
				_target.SetVariable(_var, _indexedAccess);
			}
		}

		private void OnProgramVariableIndexedAccess_Click(object sender, RoutedEventArgs e)
		{
			MenuItem mi = sender as MenuItem;
			if (mi != null)
			{
				ArrayVariableDataContext vdc = mi.DataContext as ArrayVariableDataContext;
				if (vdc == null) return;
				vdc.Apply();
				// Marking the routed Click handled stops it from bubbling to Click handlers on
				// enclosing menu items.
				e.Handled = true;
			}
		}

		private void ProgramVariableMenuItem_Loaded(object sender, RoutedEventArgs e)
		{
			MenuItem mi = sender as MenuItem;
			if (mi != null)
			{
				if (!mi.IsEnabled) return;	// speedup: ignore disabled entries

				VariableEntry var = mi.DataContext as VariableEntry;
				if (var == null) return;

				ContextMenu menu = mi.FindVisualParent<ContextMenu>();
				
				ExecuteForMCSource<MCSourceToProgramVariable>(menu, (v, mcs) =>
				{
					// A positive length marks an array, which gets the whole-object and indexed
					// sub-items.
					if (var.length > 0)
					{
						ArrayVariableDataContext[] arrayItemsIS = new ArrayVariableDataContext[]
						{
							new ArrayVariableDataContext(var, false, mcs, Jalvador.PlugIns.HMIDesigner.Properties.Localizable.miWholeObject), 
							new ArrayVariableDataContext(var, true, mcs, Jalvador.PlugIns.HMIDesigner.Properties.Localizable.miIndexedValue)
						};
						mi.ItemsSource = arrayItemsIS;
					}
					// Tag holds whether this entry is the variable the bound source currently
					// uses.
					mi.Tag = var.name == mcs.VariableName;
				});
			}
		}

		private void ProgramVariableContextMenu_Loaded(object sender, RoutedEventArgs e)
		{
			ContextMenu cm = sender as ContextMenu;
			ExecuteForMCSource<MCSourceToProgramVariable>(cm, (v, mcs) =>
			{
				IBindingAndEventActionValidator validator = ValidatorHelper.GetValidator(cm);
				// Both branches get the same variable list; only the empty-menu helper differs, by
				// compile state. A missing validator counts as not compiled.
				bool isProgramCompiled = validator != null ? validator.IsProgramCompiled(mcs.ProgramName, false) : false;
				if (isProgramCompiled)
				{
					_cmEmptySourceHelper.SetItemsSource(cm, v.GetProgramVariables(mcs.ProgramName));
				}
				else
				{
					_cmEmptySourceProgramNotCompiled.SetItemsSource(cm, v.GetProgramVariables(mcs.ProgramName));
				}
			});
		}

		private void ProgramVariableContextMenu_Closed(object sender, RoutedEventArgs e)
		{
			// Clear this as workaround for context menu problems
			ContextMenu cm = sender as ContextMenu;
			cm.ItemsSource = null;
		}  
		
		/// <summary>
		/// Checks typed index text against the bound variable's dimensions. It passes when no
		/// element, program-variable source or validator is found, and fails when the variable name
		/// is not among the program's variables.
		/// </summary>
		private bool Verify_ArrayIndexValue(object sender, string value, ref string errorString)
		{
			FrameworkElement fe = sender as FrameworkElement;
			if (fe != null)
			{
				MCSourceToProgramVariable mcs = fe.DataContext as MCSourceToProgramVariable;
				if (mcs != null)
				{
					IBindingAndEventActionValidator validator = ValidatorHelper.GetValidator(fe);
					if (validator != null)
					{
						VariableEntry ve = validator.GetProgramVariables(mcs.ProgramName).FirstOrDefault(v => v.name == mcs.VariableName);
						if (ve != null)
						{
							int[] index = MCSourceToProgramVariable.StringToArray(value, MCSourceToProgramVariable.DefaultElementSeparator);

							int badIndex;
							if (!ve.CheckVarIndexValidity(index, out badIndex))
							{
								// A negative badIndex means the index has the wrong shape rather
								// than a bad value. The message shows the expected form; for a
								// two-dimension index array it builds "(i1,i2,", then the last
								// comma is overwritten to give "(i1,i2)".
								if (badIndex < 0)
								{
									int l = ve.GetIndexArrayLength();
									StringBuilder sb = new StringBuilder(l * 4 + 2);
									sb.Append('(');
									for (int i = 1; i <= l; i++)
									{
										sb.Append('i');
										sb.Append(i.ToString());
										sb.Append(',');
									}
									sb[sb.Length - 1] = ')';
									errorString = string.Format(Properties.Localizable.StrIndexingShouldBeInFormatX, sb.ToString());
								}
								else
								{
									// The dimension is shown 1-based, with a range of 0 to size-1.
									// For example, with dimension_size {4,3} and badIndex 1, the
									// message names index 2 and the range 0..2. When there are no
									// dimension sizes, length-1 is the upper bound.
									errorString = string.Format(Properties.Localizable.StrIndexXShouldBeInRangeYZ, badIndex + 1, 0,
										ve.dimension_size != null ? ve.dimension_size[badIndex] - 1 : ve.length - 1);
								}
								return false;
							}
							return true;
						}
						else
						{
							errorString = Properties.Localizable.StrVariableNotFound;
							return false;
						}
					}
				}
			}
			return true;
		}

		private void ProgramNameContextMenu_Loaded(object sender, RoutedEventArgs e)
		{
			ContextMenu cm = sender as ContextMenu;
			ExecuteForMCSource<MCSourceToProgramVariable>(cm, (v, mcs) =>
			{
				_cmEmptySourceHelper.SetItemsSource(cm, v.ProgramNames);
			});
		}

		private void OnProgramName_Click(object sender, RoutedEventArgs e)
		{
			MenuItem mi = sender as MenuItem;
			if (mi != null)
			{
				string name = mi.DataContext as string;
				if (name == null) return;
				ContextMenu menu = mi.CommandParameter as ContextMenu;
				ExecuteForMCSource<MCSourceToProgramVariable>(menu, (v, ea) =>
				{
					// The new program name is set and then validated, so any error for it is
					// reported right away.
					ea.ProgramName = name;
					ea.ValidateAgainst(v);
				});
			}
		}
		/// <summary>
		/// Shared by every system-variable menu. For an axis source whose name is valid after
		/// validation, AxisParametersUsage records the use along with whether the source is
		/// read-only.
		/// </summary>
		private void SetSysVariable(object sender)
		{
			MenuItem mi = sender as MenuItem;
			if (mi != null)
			{
				string varName = mi.DataContext as string;
				if (varName == null) return;
				ContextMenu menu = mi.CommandParameter as ContextMenu;
				ExecuteForMCSource<MCSourceToSystemVariable>(menu, (v, mcs) =>
				{
					mcs.SysVariableName = varName;
					mcs.ValidateAgainst(v);
					MCSourceToAxis mcsa = mcs as MCSourceToAxis;
					if (mcsa != null && mcsa.HasValidSysVariableName)
					{
						AxisParametersUsage.Instance.RegisterUsage(mcsa.SysVariableName, !mcsa.IsEditable);
					}
				});
			}
		}   

		private void OnProcessSystemVariable_Click(object sender, RoutedEventArgs e)
		{
			SetSysVariable(sender);
		} 
		
		private void ProcessSystemVariableContextMenu_Loaded(object sender, RoutedEventArgs e)
		{
			ContextMenu cm = sender as ContextMenu;
			ExecuteForMCSource<MCSourceToProcessVariable>(cm, (v, mcs) =>
			{
				// Lists the "PROC" category, filtered by EditableOnly.
				_cmEmptySourceHelper.SetItemsSource(cm, v.GetSystemVariables("PROC", EditableOnly));
			});
		}

		private bool Verify_ProcessID(object sender, int value, ref string errorString)
		{
			return VerifyValueForMCSource<MCSourceToProcessVariable>(sender, value, Properties.Localizable.MsgInvalidProcessID, (v, vl) => 
				v.IsProcessIDValid(vl), ref errorString);
		}

		private void OnPortSystemVariable_Click(object sender, RoutedEventArgs e)
		{
			SetSysVariable(sender);
		}

		private void PortSystemVariableContextMenu_Loaded(object sender, RoutedEventArgs e)
		{
			ContextMenu cm = sender as ContextMenu;
			ExecuteForMCSource<MCSourceToPortVariable>(cm, (v, mcs) =>
			{
				// Lists the "PORT" category, filtered by EditableOnly.
				_cmEmptySourceHelper.SetItemsSource(cm, v.GetSystemVariables("PORT", EditableOnly));
			});
		}

		private bool Verify_PortNumber(object sender, int value, ref string errorString)
		{
			return VerifyValueForMCSource<MCSourceToPortVariable>(sender, value, Properties.Localizable.MsgInvalidPortNumber, (v, vl) =>
				v.IsPortValid(vl), ref errorString);
		}

		private void OnSlotSystemVariable_Click(object sender, RoutedEventArgs e)
		{
			SetSysVariable(sender);
		}

		private void SlotSystemVariableContextMenu_Loaded(object sender, RoutedEventArgs e)
		{
			ContextMenu cm = sender as ContextMenu;
			ExecuteForMCSource<MCSourceToSlotVariable>(cm, (v, mcs) =>
			{
				// Lists the "SLOT" category, filtered by EditableOnly.
				_cmEmptySourceHelper.SetItemsSource(cm, v.GetSystemVariables("SLOT", EditableOnly));
			});
		}

		private bool Verify_SlotNumber(object sender, int value, ref string errorString)
		{
			return VerifyValueForMCSource<MCSourceToSlotVariable>(sender, value, Properties.Localizable.MsgInvalidSlotNumber, (v, vl) =>
				v.IsSlotValid(vl), ref errorString);
		}

		private bool Verify_VRIndex(object sender, int value, ref string errorString)
		{
			return VerifyValueForMCSource<MCSourceToVR>(sender, value, Properties.Localizable.MsgVRIndexNotInRange, (v, vl) =>
				v.IsVRIndexValid(vl), ref errorString);
		}

		private bool Verify_TABLEIndex(object sender, int value, ref string errorString)
		{
			return VerifyValueForMCSource<MCSourceToTABLE>(sender, value, Properties.Localizable.MsgTABLEIndexNotInRange, (v, vl) =>
				v.IsTABLEIndexValid(vl), ref errorString);
		}

		private bool Verify_INIndex(object sender, int value, ref string errorString)
		{
			return VerifyValueForMCSource<MCSourceToIN_OUT>(sender, value, Properties.Localizable.MsgINIndexNotInRange, (v, vl) =>
				v.IsINIndexValid(vl), ref errorString);
		}

		private void DigitalIOType_Click(object sender, RoutedEventArgs e)
		{	  
			FrameworkElement element = sender as FrameworkElement;
			if (element != null)
			{
				MCSourceToIN_OUT mcs = element.DataContext as MCSourceToIN_OUT;
				if (mcs != null)
				{
					// The element's Tag must hold a DigitalIOType value, because the unboxing cast
					// needs that exact type.
					mcs.IOType = (MCSourceToIN_OUT.DigitalIOType)element.Tag;
				}
			}
		} 
		
		
		private void OnMotionCoordinatorAxisParameter_Click(object sender, RoutedEventArgs e)
		{			
			MenuItem mi = sender as MenuItem;
			// Items that have sub-items act as group headers, so a click on one is ignored and
			// only leaf parameters are applied.
			if (mi != null && mi.HasItems) return;
			SetSysVariable(sender);
		}
		
		private void AxisParametersContextMenu_Loaded(object sender, RoutedEventArgs e)
		{
			ContextMenu cm = sender as ContextMenu;

			// The usage list (all items, or only the editable ones) comes first in the menu.
			CollectionContainer axisParametersItemsSource =
				new CollectionContainer() { Collection = EditableOnly ? AxisParametersUsage.Instance.EditableItems : AxisParametersUsage.Instance.Items };
			CompositeCollection c = new CompositeCollection();
			c.Add(axisParametersItemsSource);

			// The MoreAxisParameters item is appended only when it is found and a validator is
			// available.
			MenuItem mi = cm.FindResource("MoreAxisParameters") as MenuItem;
			if (mi != null)
			{
				IBindingAndEventActionValidator validator = ValidatorHelper.GetValidator(cm);
				if (validator != null)
				{
					_cmEmptySourceHelper.SetItemsSource(mi, validator.GetSystemVariables("AXIS", EditableOnly));
					c.Add(mi);
					mi.ItemsSource = validator.GetAxisParameterGroups(EditableOnly);
				}				
			}
			
			// The composite list is built in every case but becomes the menu's items only when the
			// bound source is an axis source.
			ExecuteForMCSource<MCSourceToAxis>(cm, (v, mcs) =>
			{				
				cm.ItemsSource = c;
			});			
		}

		private bool Verify_AxisIndex(object sender, int value, ref string errorString)
		{
			return VerifyValueForMCSource<MCSourceToAxis>(sender, value, Properties.Localizable.MsgAXISIndexNotInRange, (v, vl) =>
				v.IsAxisIndexValid(vl), ref errorString);
		}
		
		private void OnGlobalSystemVariable_Click(object sender, RoutedEventArgs e)
		{
			SetSysVariable(sender);
		}

		private void GlobalSystemVariableContextMenu_Loaded(object sender, RoutedEventArgs e)
		{
			ContextMenu cm = sender as ContextMenu;
			ExecuteForMCSource<MCSourceToSystemVariable>(cm, (v, mcs) =>
			{
				// Any system-variable source passes the type check here, since this uses the base
				// type.
				_cmEmptySourceHelper.SetItemsSource(cm, v.GetSystemVariables("Global", EditableOnly));
			});
		}

		private void OnControlName_Click(object sender, RoutedEventArgs e)
		{
			MenuItem mi = sender as MenuItem;
			if (mi != null)
			{
				System.Windows.Forms.Control ctrl = mi.DataContext as System.Windows.Forms.Control;
				if (ctrl == null) return;
				ContextMenu menu = mi.CommandParameter as ContextMenu;
				ExecuteForMCSource<MCSourceToControlProperty>(menu, (v, ea) =>
				{
					// Stores the Windows Forms control's Name, then revalidates.
					ea.ControlName = ctrl.Name;
					ea.ValidateAgainst(v);
				});
			}	
		}

		private void ControlNameContextMenu_Loaded(object sender, RoutedEventArgs e)
		{
			ContextMenu cm = sender as ContextMenu;
			ExecuteForMCSource<MCSourceToControlProperty>(cm, (v, mcs) =>
			{
				_cmEmptySourceHelper.SetItemsSource(cm, v.Controls);
			});
		}

		private void OnPropertyName_Click(object sender, RoutedEventArgs e)
		{
			MenuItem mi = sender as MenuItem;
			if (mi != null)
			{
				PropertyDescriptor pd = mi.DataContext as PropertyDescriptor;
				if (pd == null) return;
				ContextMenu menu = mi.CommandParameter as ContextMenu;
				ExecuteForMCSource<MCSourceToControlProperty>(menu, (v, ea) =>
				{
					ea.PropertyName = pd.Name;
					ea.ValidateAgainst(v);
				});
			}
		}
		private void PropertyNameContextMenu_Loaded(object sender, RoutedEventArgs e)
		{
			ContextMenu cm = sender as ContextMenu;
			ExecuteForMCSource<MCSourceToControlProperty>(cm, (v, ea) =>
			{
				string name = ea.ControlName;
				HMIEditorControl ec = v.EditorControl;
				// Finds the hosted control whose name matches ControlName. If none matches, the
				// menu is left unfilled.
				ContentHost h = ec.Hosts.FirstOrDefault(hc => hc.Content.Name == name);
				if (h != null && h.Content != null)
					_cmEmptySourceHelper.SetItemsSource(cm, ec.GetPropertyList(h.Content, EditableOnly));
			});
		}
		private void IndexControl_Loaded(object sender, RoutedEventArgs e)
		{
			InPlaceIntEditorControl ctrl = sender as InPlaceIntEditorControl;
			if (ctrl != null)
			{
				// Queued on the dispatcher so that edit mode is switched on after the Loaded
				// handling finishes, not during it.
				ctrl.Dispatcher.BeginInvoke(new Action(() =>
				{
					ctrl.IsInEditMode = true;
				}));		
			}
		}
	}
}
