/*
 * Hosts an editor window for the property data bindings and event action lists attached to the
 * controls of an HMIEditorControl page, working on cloned copies so the editor is untouched until
 * OK. The constructor clones and validates each host's binding and action list, then a deferred
 * dispatcher call fills two ListViews and creates a ValidityStatusObserver. The observer tracks
 * every item, revalidates changed items on the dispatcher, and keeps overall validity and modified
 * flags. Buttons and context menus add, delete and retarget rows. OK revalidates everything and
 * writes the copies back to the hosts by control and member name inside one undo group; any other
 * close asks before discarding changes.
 */
#region Imports

using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Sid.Windows.Controls;
using Jalvador.HMIComponents.Editor;
using Jalvador.HMIComponents;
using Jalvador.HMIComponents.Properties;
using Jalvador.TGDLib;
using System.Windows.Threading;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using Jalvador.SharedLibrary;
using System.Windows.Data;
using Jalvador.PlugIns.HMIDesigner.Properties;

#endregion

namespace Jalvador.PlugIns.HMIDesigner
{
   /// <summary>
   /// Interaction logic for BindingsWindow.xaml
   /// </summary>
   public partial class BindingsWindow : Window, INotifyPropertyChanged
   {
      /// <summary>
      /// Raised by the property setters below; XAML bindings see these properties because the
      /// window is its own DataContext.
      /// </summary>
      public event PropertyChangedEventHandler PropertyChanged;
      /// <summary>
      /// Each setter calls this only when the stored value actually changes, so bindings are not
      /// refreshed for repeated assignments.
      /// </summary>
      public void NotifyPropertyChanged( string propertyName )
      {
         if ( PropertyChanged != null )
            PropertyChanged( this, new PropertyChangedEventArgs( propertyName ) );
      }
      /// <summary>
      /// Returns the same validator instance stored by the constructor.
      /// </summary>
      private IBindingAndEventActionValidator Validator
      {
         get { return _validator; }
      }

      #region Data

      /// <summary>
      /// Working copies shown in the ListViews; being observable, adds and removes reach both the
      /// lists and the ValidityStatusObserver without extra calls.
      /// </summary>
      private ObservableCollection<PropertyDataBinding> _propertyBindings = new ObservableCollection<PropertyDataBinding>( );
      private ObservableCollection<EventActionList> _eventActions = new ObservableCollection<EventActionList>( );
      
      #endregion

      #region Constructors

      /// <summary>
      /// Both arguments are required and a null one throws ArgumentNullException; the window sets
      /// itself as DataContext before InitializeComponent so XAML bindings resolve against its own
      /// properties.
      /// </summary>
      public BindingsWindow( HMIEditorControl editor, IBindingAndEventActionValidator validator )
      {
         Title = String.Format( Properties.Localizable.TitleBindingsEditorX, editor.Page.Name );

         this.DataContext = this;
         _tooltipFieldError = new ErrorTooltip( this );

         if ( validator == null )
            throw new ArgumentNullException( "validator" );
         _validator = validator;
         ValidatorHelper.SetValidator( this, validator );

         if ( editor == null )
            throw new ArgumentNullException( "editor" );
         _editor = editor;
         // Only the stored layout flag is read here; the panels are moved later by SetTabbedView,
         // which needs the named elements that InitializeComponent creates.
         _tabbedView = Settings.Default.BindingsWindow_TabedView;

         InitializeComponent( );
         // Keeps the events panel margin from XAML, because tabbed layout zeroes it and split
         // layout must restore it.
         _splitterSpaceHolder = __viewEventsHolder.Margin;
         // Set now so the field shows a value before the deferred block runs; that block sets it
         // again from the editor.
         BindingsRefreshTime = editor.BindingRefreshPeriod;

         // _lastTabActive is static, so the tab chosen in the previous window in this process is
         // selected again.
         Grid.SetRow( __tabbedView, 0 );
         __tabbedView.SelectedIndex = _lastTabActive;
         SetTabbedView( _tabbedView );

         // Delay the following until after the UI has been constructed & displayed, so that the work
         // being done here (setting DataContext etc.) runs in parallel with the UI rendering.
         //
         this.Dispatcher.BeginInvoke(
            new System.Action( ( ) =>
            {
               // Clone the existing propertyDataBindings and eventActions
               //
               foreach ( ContentHost host in _editor.Hosts )
               {
                  // Hosts without a binding or action list add no row, so the lists contain only
                  // members that already have one.
                  foreach ( ContentHost.PropertyHost ph in host.PropertyHosts )
                     if ( ph.Binding != null )
                     {
                        // Each clone is validated at once so its IsValid is current before the row
                        // is displayed and before the observer reads it.
                        PropertyDataBinding cloned = ph.Binding.Clone( );
                        cloned.ValidateAgainst( _validator );
                        _propertyBindings.Add( cloned );
                     }
                  foreach ( ContentHost.EventHost eh in host.EventHosts )
                     if ( eh.ActionList != null )
                     {
                        EventActionList cloned = eh.ActionList.Clone( );
                        cloned.ValidateAgainst( _validator );
                        _eventActions.Add( cloned );
                     }
               }
               // refresh time
               BindingsRefreshTime = editor.BindingRefreshPeriod;

               // Detect when ListView content has finished loading
               //
               if ( _propertyBindings.Count > 0 )
                  __PropertyBindingsList.ItemContainerGenerator.StatusChanged += PropertyBindingsItemContainerGenerator_StatusChanged;
               else
                  IsPropertyBindingsContentLoaded = true;

               // An empty list never produces containers, so its loaded flag is set at once;
               // otherwise the StatusChanged handler sets it, and it is subscribed before
               // ItemsSource is assigned so the generation triggered by that assignment is seen.
               if ( _eventActions.Count > 0 )
                  __EventBindingsList.ItemContainerGenerator.StatusChanged += EventActionsItemContainerGenerator_StatusChanged;
               else
                  IsEventActionsContentLoaded = true;

               // Data sources for the ListView
               __PropertyBindingsList.ItemsSource = _propertyBindings;
               // The observer is created last, after both collections are filled, so its
               // constructor subscribes to every cloned item; until then ValidityObserver is null.
               __EventBindingsList.ItemsSource = _eventActions;

               // Observe the validity status
               //
               ValidityObserver = new ValidityStatusObserver( _propertyBindings, _eventActions, _validator );
            } ) );
      }
      #endregion
      #region Validity Observer

      /// <summary>
      /// Notifies on change because it is assigned only in the deferred block, after XAML bindings
      /// to its flags have already read the null value.
      /// </summary>
      public ValidityStatusObserver ValidityObserver
      {
         get { return _validityObserver; }
         set
         {
            if ( value != _validityObserver )
            {
               _validityObserver = value;
               NotifyPropertyChanged( "ValidityObserver" );
            }
         }
      }

      #endregion
      #region Event Handlers

      /// <summary>
      /// Status changes several times; only ContainersGenerated sets the flag, and the handler
      /// stays attached, so later generations just reassign true, which the setter ignores.
      /// </summary>
      void PropertyBindingsItemContainerGenerator_StatusChanged( object sender, EventArgs e )
      {
         ItemContainerGenerator gen = sender as ItemContainerGenerator;
         if ( gen.Status == System.Windows.Controls.Primitives.GeneratorStatus.ContainersGenerated )
            IsPropertyBindingsContentLoaded = true;
      }

      /// <summary>
      /// Same rule as for property bindings, applied to the event action list view.
      /// </summary>
      void EventActionsItemContainerGenerator_StatusChanged( object sender, EventArgs e )
      {
         ItemContainerGenerator gen = sender as ItemContainerGenerator;
         if ( gen.Status == System.Windows.Controls.Primitives.GeneratorStatus.ContainersGenerated )
            IsEventActionsContentLoaded = true;
      }

      /// <summary>
      /// Selects the item and focuses its list; the error tooltip appears only if ContainerFromItem
      /// returns a generated container for the item, otherwise just the selection changes.
      /// </summary>
      private void ErrorOnItem( object item, ListView view, string errorMessage )
      {
         // Switch to the tab
         //
         view.SelectedItem = item;
         view.BringIntoView( );
         view.Focus( );

         // Now attempt to focus the item container
         UIElement itemContainer = ( UIElement )view.ItemContainerGenerator.ContainerFromItem( item );
         if ( itemContainer != null )
            _tooltipFieldError.Show( itemContainer,
                                     errorMessage,
                                     false );
      }

      /// <summary>
      /// Checks run in a fixed order and only the first failure is reported per click: invalid
      /// property binding, then invalid event action, then a non-positive refresh time when
      /// bindings exist; only when all pass are the copies written back.
      /// </summary>
      private void ButtonOk_Click( object sender, RoutedEventArgs e )
      {
         // Check that all PropertyBindings, EventActions are valid
         //
         PropertyDataBinding invalidPropertyBinding;
         EventActionList invalidEventAction;

         // Check for invalid bindings
         //
         if ( ( invalidPropertyBinding = CheckAllValid( _propertyBindings ) ) != null )
         {
            // Ding error noise
            MPMessageBox.Show( Window: this, Title: Properties.Localizable.TitleInvalidBindings, Text: Properties.Localizable.MsgInvalidBindings );

            // Switch to the tab
            //
            ErrorOnItem( invalidPropertyBinding, __PropertyBindingsList, Properties.Localizable.MsgInvalidOrIncompleteData );
         }
         // Check for invalid event handlers
         //
         else if ( ( invalidEventAction = CheckAllValid( _eventActions ) ) != null )
         {
            // Ding error noise
            MPMessageBox.Show( Window: this, Title: Properties.Localizable.TitleInvalidActions, Text: Properties.Localizable.MsgInvalidActions );

            // Switch to the tab
            //
            ErrorOnItem( invalidEventAction, __EventBindingsList, Properties.Localizable.MsgInvalidOrIncompleteData );
         }
         else if ( ( _propertyBindings.Count > 0 ) && ( BindingsRefreshTime <= 0 ) )
         {
            // The refresh time matters only when property bindings exist: 0 with no bindings
            // passes, 0 with one binding stops here.
            MPMessageBox.Show( Window: this, Title: Properties.Localizable.MsgInvalidValue, Text: Properties.Localizable.MsgRefreshTimeGreaterThanZero );
            // Selecting the text and focusing the box lets the user retype the value directly.
            __RefreshTimeValue.SelectAll( );
            __RefreshTimeValue.Focus( );
            _tooltipFieldError.Show( __RefreshTimeValue,
                                     Properties.Localizable.MsgInvalidValue,
                                     false );
         }
         else
         {
            // Records whether the undo group really opened, so CloseUndoGroup runs in finally only
            // to match a successful open, even if an assignment throws.
            bool undoGroupOpen = false;

            try
            {
               // Inside the group the observer first detaches from every working copy and drops
               // its collections, so the copies are no longer tracked once handed to the hosts.
               undoGroupOpen = _editor.OpenUndoGroup( Properties.Localizable.StrModifyPropertyBindingsAndEventActions );

               // Stop observation of changes to property bindings
               if ( _validityObserver != null )
                  _validityObserver.Dispose( );

               // Assign edited actions and bindings back to server and page
               foreach ( ContentHost host in _editor.Hosts )
               {
                  var controlName = host.Content.Name;
                  // Each property host receives the first working binding whose UIControl equals
                  // the host content name and whose UIMember equals the descriptor name; a host
                  // with no match gets null, which is how deleted rows remove bindings. If two
                  // rows target one member, the earlier row wins.
                  foreach ( var ph in host.PropertyHosts )
                     ph.Binding = _propertyBindings.FirstOrDefault( pb => pb.UIControl == controlName && pb.UIMember == ph.Descriptor.Name );
                  // Event hosts follow the same name matching, so a deleted action list clears the
                  // host's ActionList.
                  foreach ( var eh in host.EventHosts )
                     eh.ActionList = _eventActions.FirstOrDefault( ea => ea.UIControl == controlName && ea.UIMember == eh.Descriptor.Name );
               }
               // The refresh period is written inside the same undo group as the bindings.
               _editor.BindingRefreshPeriod = BindingsRefreshTime;
            }
            finally
            {
               if ( undoGroupOpen )
                  _editor.CloseUndoGroup( );
            }

            // Reached only when the try block did not throw; setting DialogResult closes the
            // window, and OnClosing skips the discard prompt because it is true.
            DialogResult = true;
         }
      }

      /// <summary>
      /// Revalidates items in enumeration order and stops at the first invalid one, returning it,
      /// or null when all pass. Example: A valid, B invalid, C unchecked gives B, and C is not
      /// revalidated.
      /// </summary>
      private T CheckAllValid<T>( IEnumerable<T> collection ) where T : ControlValidationBase
      {
         return
            collection.FirstOrDefault( cv =>
            {
               cv.ValidateAgainst( _validator );
               return !cv.IsValid;
            } );
      }

      /// <summary>
      /// Both return the live working collections, so callers see every edit made in the window.
      /// </summary>
      public IEnumerable<PropertyDataBinding> Bindings { get { return _propertyBindings; } }
      public IEnumerable<EventActionList> EventActions { get { return _eventActions; } }

      /// <summary>
      /// Both delete buttons share DeleteCommon; only the target collection differs.
      /// </summary>
      private void DeleteBinding_Click( object sender, RoutedEventArgs e )
      {
         DeleteCommon( sender, e, _propertyBindings );
      }

      private void DeleteEventActionList_Click( object sender, RoutedEventArgs e )
      {
         DeleteCommon( sender, e, _eventActions );
      }

      /// <summary>
      /// Removes the row whose delete button was clicked.
      /// </summary>
      private void DeleteCommon<T>( object sender, RoutedEventArgs e, ObservableCollection<T> items ) where T : class
      {
         // The clicked button's DataContext is the row item; if it is not a T nothing is removed,
         // yet the event is still marked handled. A removal reaches the observer, which
         // unsubscribes the item and sets DataModified.
         var item = ( sender as FrameworkElement )?.DataContext as T;
         if ( item != null )
            items.Remove( item );
         e.Handled = true;
      }

      /// <summary>
      /// The menu item's DataContext is a WinForms control supplied by
      /// PageControlContextMenu_Loaded, and its CommandParameter must be the parent ContextMenu,
      /// whose DataContext is the row being edited.
      /// </summary>
      private void OnControlName_Click( object sender, RoutedEventArgs e )
      {
         MenuItem me = sender as MenuItem;
         if ( me != null )
         {
            System.Windows.Forms.Control control = me.DataContext as System.Windows.Forms.Control;
            if ( control == null )
               return;
            // Get parent context menu
            var contextMenu = me.CommandParameter as ContextMenu;
            if ( contextMenu != null )
            {
               ControlValidationBase cvb = contextMenu.DataContext as ControlValidationBase;
               if ( cvb != null )
               {
                  // Only the control name changes; the member stays, so the row stays valid only
                  // if the new control has that member too.
                  cvb.UIControl = control.Name;
                  cvb.ValidateAgainst( _validator );
                  // Update defaults
                  UpdateBindingDefaults( cvb );
               }
            }
         }
      }

      /// <summary>
      /// Same pattern as OnControlName_Click, but the menu items are member descriptors supplied by
      /// ControlMemberContextMenu_Loaded.
      /// </summary>
      private void OnControlMember_Click( object sender, RoutedEventArgs e )
      {
         MenuItem me = sender as MenuItem;
         if ( me != null )
         {
            MemberDescriptor memberDescriptor = me.DataContext as MemberDescriptor;
            if ( memberDescriptor == null )
               return;
            // Get parent context menu
            var contextMenu = me.CommandParameter as ContextMenu;
            if ( contextMenu != null )
            {
               ControlValidationBase cvb = contextMenu.DataContext as ControlValidationBase;
               if ( cvb != null )
               {
                  cvb.UIMember = memberDescriptor.Name;

                  PropertyDataBinding pdb = cvb as PropertyDataBinding;
                  // The allowed mode is requested only when both names are non-empty, so a row
                  // with a member but no control keeps its previous AllowedMode.
                  if ( ( pdb != null ) && ( !String.IsNullOrEmpty( pdb.UIControl ) ) && ( !String.IsNullOrEmpty( pdb.UIMember ) ) )
                     pdb.AllowedMode = _validator.GetAllowedBindingMode( pdb.UIControl, pdb.UIMember );
                  cvb.ValidateAgainst( _validator );
                  UpdateBindingDefaults( cvb );
               }
            }
         }
      }

      /// <summary>
      /// Applies only to property bindings whose control and member are both valid; it overwrites
      /// Mode and WriteEvent with the validator's defaults, replacing any earlier user choice.
      /// Event action lists are unaffected.
      /// </summary>
      private void UpdateBindingDefaults( ControlValidationBase cvb )
      {
         if ( ( cvb.HasValidUIControl ) && ( cvb.HasValidUIMember ) )
         {
            PropertyDataBinding pdb = cvb as PropertyDataBinding;
            if ( pdb != null )
            {
               pdb.Mode = _validator.GetAllowedBindingMode( cvb.UIControl, cvb.UIMember );
               pdb.WriteEvent = _validator.GetDefaultWriteEvent( cvb.UIControl, cvb.UIMember );
            }
         }
      }

      #endregion

      /// <summary>
      /// The control list is reassigned each time the menu loads, so it reflects the validator's
      /// current Controls.
      /// </summary>
      private void PageControlContextMenu_Loaded( object sender, RoutedEventArgs e )
      {
         ContextMenu contextMenu = sender as ContextMenu;
         if ( contextMenu != null )
         {
            if ( _editor == null )
               return;

            contextMenu.ItemsSource = _validator.Controls;
         }
      }

      /// <summary>
      /// Finds the host whose content name equals the row's UIControl; when none matches, control
      /// is null and is passed on as is. Members are sorted by name, and rows of any other type
      /// leave ItemsSource unchanged.
      /// </summary>
      private void ControlMemberContextMenu_Loaded( object sender, RoutedEventArgs e )
      {
         ContextMenu contextMenu = sender as ContextMenu;
         if ( contextMenu != null )
         {
            ControlValidationBase cvb = contextMenu.DataContext as ControlValidationBase;
            if ( cvb != null )
            {
               string controlName = cvb.UIControl;
               ContentHost host = _editor.Hosts.FirstOrDefault( hc => hc.Content.Name == controlName );
               var control = ( host == null ) ? default( System.Windows.Forms.Control ) : host.Content;

               if ( cvb is PropertyDataBinding )
                  contextMenu.ItemsSource =
                     _editor.GetPropertyList( control, true ).OrderBy( pd => pd.Name );
               else
                  if ( cvb is EventActionList )
                     contextMenu.ItemsSource =
                        _editor.GetEventList( control ).OrderBy( ed => ed.Name );
            }
         }
      }

      // Add Property / EventActionBase Binding to list
      //
      private void ButtonNew_Click( object sender, RoutedEventArgs e )
      {
         // The button's Tag holds the Type of row to add, so one handler serves both lists; any
         // other Tag does nothing.
         FrameworkElement fe = sender as FrameworkElement;
         ListView list;

         // Add a Property Binding
         //
         if ( typeof( PropertyDataBinding ).Equals( fe.Tag ) )
         {
            // New rows start with null names, so they are invalid until a control and member are
            // chosen, and they take the window's current refresh time.
            _propertyBindings.Add( new PropertyDataBinding( null, null, null, HMIBindingMode.ReadOnly, HMIBindingMode.ReadWrite, null, BindingsRefreshTime ) );
            list = __PropertyBindingsList;
         }
         // Add an Event Handler
         //
         else if ( typeof( EventActionList ).Equals( fe.Tag ) )
         {
            _eventActions.Add( new EventActionList( null ) );
            list = __EventBindingsList;
         }
         else
            return;

         // Get the last item in the collection and scroll it into view
         //
         object newBinding = list.Items.GetItemAt( list.Items.Count - 1 );
         // Add appends, so the last item is the new row; scrolling also lets its container be
         // generated.
         list.ScrollIntoView( newBinding );

         // Focus the new binding list
         //
         UIElement bindingListItem = list.ItemContainerGenerator.ContainerFromItem( list.SelectedItem ) as UIElement;
         // Focus goes to the container of the currently selected item, and only if one has been
         // generated.
         if ( bindingListItem != null )
            bindingListItem.Focus( );
      }

      /// <summary>
      /// The in-place index editor enters edit mode as soon as it loads.
      /// </summary>
      private void IndexControl_Loaded( object sender, RoutedEventArgs e )
      {
         InPlaceIntEditorControl control = sender as InPlaceIntEditorControl;
         if ( control != null )
            control.IsInEditMode = true;
      }

      #region Others

      /// <summary>
      /// Bound to the refresh time field; ButtonOk_Click requires a positive value when any
      /// property binding exists.
      /// </summary>
      public int BindingsRefreshTime
      {
         get { return _bindingsRefreshTime; }
         set
         {
            if ( value != _bindingsRefreshTime )
            {
               _bindingsRefreshTime = value;
               NotifyPropertyChanged( "BindingsRefreshTime" );
            }
         }
      }

      /// <summary>
      /// Set once containers exist, or immediately for an empty list; nothing here resets it to
      /// false.
      /// </summary>
      public bool IsPropertyBindingsContentLoaded
      {
         get { return _isPropertyBindingsContentLoaded; }
         set
         {
            if ( value != _isPropertyBindingsContentLoaded )
            {
               _isPropertyBindingsContentLoaded = value;
               NotifyPropertyChanged( "IsPropertyBindingsContentLoaded" );
            }
         }
      }

      /// <summary>
      /// Same rule as IsPropertyBindingsContentLoaded, for the event actions list.
      /// </summary>
      public bool IsEventActionsContentLoaded
      {
         get { return _isEventActionsContentLoaded; }
         set
         {
            if ( value != _isEventActionsContentLoaded )
            {
               _isEventActionsContentLoaded = value;
               NotifyPropertyChanged( "IsEventActionsContentLoaded" );
            }
         }
      }

      /// <summary>
      /// The setter only stores and notifies; panels move only in SetTabbedView, and _tabbedView is
      /// what OnClosed saves.
      /// </summary>
      public bool TabbedView
      {
         get { return _tabbedView; }
         set
         {
            if ( _tabbedView != value )
            {
               _tabbedView = value;
               NotifyPropertyChanged( "TabbedView" );
            }
         }
      }
      #endregion

      private void Button_SplitView( object sender, RoutedEventArgs e )
      {
         SetTabbedView( false );
      }

      private void Button_TabbedView( object sender, RoutedEventArgs e )
      {
         SetTabbedView( true );
      }

      /// <summary>
      /// Moves the two holder panels between the __Main grid and the tab items. Each move checks
      /// where the panel sits now, so repeated calls never add a panel twice, since an element can
      /// have only one logical parent.
      /// </summary>
      private void SetTabbedView( bool tabbedView )
      {
         // If not yet loaded, return
         if ( __tabPropertiesView == null )
            return;

         if ( tabbedView )
         {
            if ( __tabPropertiesView.Content == null )
            {
               __Main.Children.Remove( __viewPropertiesHolder );
               __tabPropertiesView.Content = __viewPropertiesHolder;
            }
            if ( __tabEventView.Content == null )
            {
               __Main.Children.Remove( __viewEventsHolder );
               // Inside a tab the events panel needs no splitter margin; split layout restores the
               // saved one.
               __viewEventsHolder.Margin = new Thickness( 0d );
               __tabEventView.Content = __viewEventsHolder;
            }
            __tabbedView.Visibility = Visibility.Visible;
         }
         else
         {
            if ( __tabPropertiesView.Content == __viewPropertiesHolder )
            {
               __tabPropertiesView.Content = null;
               __Main.Children.Add( __viewPropertiesHolder );
            }
            if ( __tabEventView.Content == __viewEventsHolder )
            {
               __tabEventView.Content = null;
               __viewEventsHolder.Margin = _splitterSpaceHolder;
               __Main.Children.Add( __viewEventsHolder );
            }
            __tabbedView.Visibility = Visibility.Hidden;
         }
      }

      /// <summary>
      /// Stores the selected tab in the static field for the next window, and saves and propagates
      /// the layout setting only when it differs from the stored one.
      /// </summary>
      protected override void OnClosed( EventArgs e )
      {
         base.OnClosed( e );

         _lastTabActive = __tabbedView.SelectedIndex;

         if ( _tabbedView != Settings.Default.BindingsWindow_TabedView )
         {
            Settings.Default.BindingsWindow_TabedView = _tabbedView;
            Settings.Default.Save( );
            MPSingletons.App.PropagateSettingsChangesCrossDomains<Settings>( );
         }
      }

      /// <summary>
      /// Base runs first so Cancel reflects other handlers. The prompt appears only when the window
      /// was not accepted, the close is not already cancelled and the observer recorded changes;
      /// answering No keeps the window open.
      /// </summary>
      protected override void OnClosing( CancelEventArgs e )
      {
         base.OnClosing( e );
         if ( ( DialogResult != true ) && ( !e.Cancel ) && ( _validityObserver.DataModified ) )
         {
            var dialogResult = MPMessageBox.Show( Window: this,
                                                  Title: Properties.Localizable.StrDiscardChanges,
                                                  Text: Properties.Localizable.StrDiscardChangesMsg,
                                                  Buttons: TaskDialogButton.Yes | TaskDialogButton.No,
                                                  DefaultResult: TaskDialogResult.No );

            if ( dialogResult == TaskDialogResult.No )
               e.Cancel = true;
         }
      }

      private ErrorTooltip _tooltipFieldError;
      private HMIEditorControl _editor;
      private IBindingAndEventActionValidator _validator;
      /// <summary>
      /// Events panel margin taken from XAML, restored whenever split layout is shown.
      /// </summary>
      private Thickness _splitterSpaceHolder;
      private ValidityStatusObserver _validityObserver;
      private int _bindingsRefreshTime;
      private bool _isPropertyBindingsContentLoaded;
      private bool _isEventActionsContentLoaded;
      /// <summary>
      /// Static, so it is shared by all windows of this type in the process.
      /// </summary>
      private static int _lastTabActive;
      private bool _tabbedView;

      #region ValidityStatusObserver class

      /// <summary>
      /// Subscribes to each property binding and to each action inside each event action list,
      /// revalidates changed items through the dispatcher, and exposes AllPropertyBindingsValid,
      /// AllEventHandlersValid and DataModified for the window to bind to.
      /// </summary>
      public class ValidityStatusObserver : Jalvador.SharedLibrary.NotifyPropertyChangedBase, IDisposable
      {
         public ValidityStatusObserver( ObservableCollection<PropertyDataBinding> propertyBindings,
                                        ObservableCollection<EventActionList> eventActions,
                                        IBindingAndEventActionValidator validator )
         {
            if ( propertyBindings == null )
               throw new ArgumentNullException( "propertyBindings" );
            _propertyBindings = propertyBindings;

            if ( eventActions == null )
               throw new ArgumentNullException( "eventActions" );
            _eventActions = eventActions;

            if ( validator == null )
               throw new ArgumentNullException( "validator" );
            _validator = validator;

            // Subscribe to changes to the Valid status
            //
            foreach ( var binding in _propertyBindings )
               SubscribePropertyBindingToNotifyChanged( binding, true );
            foreach ( var actionList in _eventActions )
               SubscribeEventsToNotifyChanged( actionList, true );

            // Respond to changes to the collections of bindings
            //
            _propertyBindings.CollectionChanged +=
               ( s, e ) =>
               {
                  // Add subscribes new items and Remove unsubscribes old ones; other actions only
                  // recompute the status. Every collection change sets DataModified.
                  switch ( e.Action )
                  {
                     case NotifyCollectionChangedAction.Add:
                        foreach ( var newItem in e.NewItems )
                           SubscribePropertyBindingToNotifyChanged( newItem as PropertyDataBinding, true );
                        break;
                     case NotifyCollectionChangedAction.Remove:
                        foreach ( var oldItem in e.OldItems )
                           SubscribePropertyBindingToNotifyChanged( oldItem as PropertyDataBinding, false );
                        break;
                  }
                  UpdatePropertyBindingsStatus( );
                  DataModified = true;
               };
            _eventActions.CollectionChanged +=
               ( s, e ) =>
               {
                  switch ( e.Action )
                  {
                     case NotifyCollectionChangedAction.Add:
                        foreach ( var newItem in e.NewItems )
                           SubscribeEventsToNotifyChanged( newItem as EventActionList, true );
                        break;
                     case NotifyCollectionChangedAction.Remove:
                        foreach ( var oldItem in e.OldItems )
                           SubscribeEventsToNotifyChanged( oldItem as EventActionList, false );
                        break;
                  }
                  UpdateEventHandlersStatus( );
                  DataModified = true;
               };

            // Initial status is computed once here; DataModified stays false because subscribing
            // raises nothing.
            UpdatePropertyBindingsStatus( );
            UpdateEventHandlersStatus( );
         }

         #region IDisposable Members

         /// <summary>
         /// Detaches from every item and nulls both collections, after which the status methods
         /// report true.
         /// </summary>
         public void Dispose( )
         {
            // Individiual Bindings and Actions
            //
            foreach ( var pb in _propertyBindings )
               SubscribePropertyBindingToNotifyChanged( pb, false );

            foreach ( var actionList in _eventActions )
               SubscribeEventsToNotifyChanged( actionList, false );

            // Avoid memory leaks on closing
            //
            _propertyBindings = null;
            _eventActions = null;
         }

         #endregion

         #region Event Handlers

         /// <summary>
         /// Handles changes to an action list's inner Actions collection, keeping per-action
         /// subscriptions in step.
         /// </summary>
         private void ActionListItemCollectionChanged( object sender, NotifyCollectionChangedEventArgs e )
         {
            var collection = sender as ObservableCollection<EventActionBase>;
            if ( collection != null )
            {
               switch ( e.Action )
               {
                  case NotifyCollectionChangedAction.Add:
                     foreach ( var newItem in e.NewItems )
                     {
                        var eab = newItem as EventActionBase;
                        if ( eab != null )
                        {
                           // Removing before adding keeps at most one subscription even if the
                           // same action is added again.
                           eab.PropertyChanged -= new PropertyChangedEventHandler( PropertyChangedOfBindingOrEvent );
                           eab.PropertyChanged += new PropertyChangedEventHandler( PropertyChangedOfBindingOrEvent );
                        }
                     }
                     break;
                  case NotifyCollectionChangedAction.Remove:
                     foreach ( var oldItem in e.OldItems )
                     {
                        var eab = oldItem as EventActionBase;
                        if ( eab != null )
                           eab.PropertyChanged -= new PropertyChangedEventHandler( PropertyChangedOfBindingOrEvent );
                     }
                     break;
               }

               UpdateEventHandlersStatus( );

               DataModified = true;
            }
         }

         /// <summary>
         /// IsValid changes are skipped so that a validation result neither schedules another
         /// validation nor marks the data modified.
         /// </summary>
         private void PropertyChangedOfBindingOrEvent( object sender, PropertyChangedEventArgs e )
         {
            if ( e.PropertyName != "IsValid" )
            {
               ValidationBase vb = sender as ValidationBase;
               // The dictionary holds one pending operation per item: three quick edits to one
               // binding before the dispatcher runs give one ValidateAgainst call. The entry is
               // removed when the operation runs, allowing the next one.
               if ( ( vb != null ) && ( !_scheduledValidations.Keys.Contains( vb ) ) )
                  _scheduledValidations[ vb ] =
                     Dispatcher.CurrentDispatcher.BeginInvoke(
                        new System.Action( ( ) =>
                        {
                           vb.ValidateAgainst( _validator );
                           _scheduledValidations.Remove( vb );
                           // Actions are EventActionBase items, so their revalidation updates the
                           // event handler status.
                           if ( vb is PropertyDataBinding )
                              UpdatePropertyBindingsStatus( );
                           else if ( vb is EventActionBase )
                              UpdateEventHandlersStatus( );
                        } ) );

               // Set for every change except IsValid, even when a validation is already pending.
               DataModified = true;
            }
         }
         #endregion

         /// <summary>
         /// Always unsubscribes first, so subscribe true leaves exactly one handler on both
         /// PropertyChanged and MCSourcePropertyChanged, and false just detaches.
         /// </summary>
         private void SubscribePropertyBindingToNotifyChanged( PropertyDataBinding pb, bool subscribe )
         {
            if ( pb != null )
            {
               pb.PropertyChanged -= PropertyChangedOfBindingOrEvent;
               pb.MCSourcePropertyChanged -= PropertyChangedOfBindingOrEvent;
               if ( subscribe )
               {
                  pb.PropertyChanged += PropertyChangedOfBindingOrEvent;
                  pb.MCSourcePropertyChanged += PropertyChangedOfBindingOrEvent;
               }
            }
         }

         /// <summary>
         /// Covers each action now in the list plus the Actions collection, so later additions are
         /// picked up by ActionListItemCollectionChanged.
         /// </summary>
         private void SubscribeEventsToNotifyChanged( EventActionList al, bool subscribe )
         {
            if ( al != null )
            {
               foreach ( var ea in al.Actions )
               {
                  ea.PropertyChanged -= PropertyChangedOfBindingOrEvent;
                  if ( subscribe )
                     ea.PropertyChanged += PropertyChangedOfBindingOrEvent;
               }

               al.Actions.CollectionChanged -= ActionListItemCollectionChanged;
               if ( subscribe )
                  al.Actions.CollectionChanged += ActionListItemCollectionChanged;
            }
         }

         /// <summary>
         /// True when the collection is null after Dispose, and for an empty collection because All
         /// returns true.
         /// </summary>
         private void UpdatePropertyBindingsStatus( )
         {
            AllPropertyBindingsValid =
               ( _propertyBindings == null ) || _propertyBindings.All( b => b.IsValid );
         }

         private void UpdateEventHandlersStatus( )
         {
            // A list with no actions counts as valid, since the inner All is true for it.
            AllEventHandlersValid =
               ( _eventActions == null ) || _eventActions.All( el => el.Actions.All( a => a.IsValid ) );
         }

         /// <summary>
         /// Private setters notify only on change, so XAML bound to the flags updates just when
         /// overall validity flips.
         /// </summary>
         public bool AllPropertyBindingsValid
         {
            get { return _allPropertyBindingsValid; }
            private set
            {
               if ( _allPropertyBindingsValid != value )
               {
                  _allPropertyBindingsValid = value;
                  NotifyPropertyChanged( "AllPropertyBindingsValid" );
               }
            }
         }

         public bool AllEventHandlersValid
         {
            get { return _allEventHandlersValid; }
            private set
            {
               if ( _allEventHandlersValid != value )
               {
                  _allEventHandlersValid = value;
                  NotifyPropertyChanged( "AllEventHandlersValid" );
               }
            }
         }

         public bool DataModified
         {
            get { return _dataModified; }
            private set
            {
               if ( _dataModified != value )
               {
                  _dataModified = value;
                  NotifyPropertyChanged( "DataModified" );
               }
            }
         }

         /// <summary>
         /// Keys are items with a validation waiting on the dispatcher.
         /// </summary>
         private Dictionary<ValidationBase, DispatcherOperation> _scheduledValidations = new Dictionary<ValidationBase, DispatcherOperation>( );

         // Selected evented actions & associated data
         private ObservableCollection<PropertyDataBinding> _propertyBindings;
         private ObservableCollection<EventActionList> _eventActions;
         private IBindingAndEventActionValidator _validator;

         private bool _allPropertyBindingsValid;
         private bool _allEventHandlersValid;
         private bool _dataModified;
      } // BindingsWindow.ValidityStatusObserver

      #endregion
   } // BindingsWindow
} // Jalvador.PlugIns.HMIDesigner
