/*
 * Tracks a set of toolbox components and keeps at most one of them selected. When any tracked
 * component reports IsSelected becoming true, every other tracked component is set to false and
 * ToolSelected is raised with the selected one. AddComponent and RemoveComponent add or remove the
 * component and its PropertyChanged handler together.
 */
using System.Collections.Generic;

namespace Jalvador.SharedLibrary
{
	/// <summary>
	/// Summary description for ToolBoxComponentListner.
	/// </summary>
	public class ToolBoxComponentListener
	{
        #region Constructors

        public ToolBoxComponentListener()
        {

        }

        #endregion

        #region Public Methods

		public void AddComponent(IToolBoxComponent component)
		{
			_components.Add(component);
            // Adding the same component twice stores it twice and subscribes twice, so the handler
            // then runs twice for each of its changes.
            component.PropertyChanged += component_PropertyChanged;
		}

        void component_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsSelected")
            {
                // make sure we have only one tool selected at time
                IToolBoxComponent comp = sender as IToolBoxComponent;
                if (comp != null && comp.IsSelected)
                {
                    foreach (IToolBoxComponent c in _components)
                    {
                        if (c != comp)
                        {
                            // Each of these assignments can re-enter this handler for that
                            // component, but its IsSelected is now false, so the branch is skipped
                            // and no cascade follows.
                            c.IsSelected = false;
                        }
                    }

                    // Raised after the others are cleared, so handlers see only comp selected.
                    OnToolSelected(comp);
                }
            }
        }

	    public void RemoveComponent(IToolBoxComponent component)
		{
			_components.Remove(component);
            // Removes one subscription added by AddComponent.
            component.PropertyChanged -= component_PropertyChanged;
		}

        private void OnToolSelected(IToolBoxComponent component)
        {
            if (ToolSelected != null)
            {
                // The event is raised with this listener as sender and the newly selected
                // component as argument.
                ToolSelected(this, component);
            }
        }

        #endregion

		#region Public Properties

		public ObservableCollectionEx<IToolBoxComponent> Components
		{
			get { return _components; }
		}

        public event ToolSelectedEventHandler ToolSelected;

        #endregion

        #region Private Vars

        ObservableCollectionEx<IToolBoxComponent> _components = new ObservableCollectionEx<IToolBoxComponent>();

		#endregion

	}
}
