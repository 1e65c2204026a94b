/*
 * Builds and keeps up to date the toolbox content for a project's function blocks, in one category
 * of user-defined blocks and one of library blocks. Activate builds the categories once through
 * InitializeCategories, then empties both, points the shared listener at the new project and
 * refills them from its UDFBs and LibFBs collections, subscribing to their change events. Those
 * events go through UpdateCategory, which keeps each category and the listener in step with adds,
 * removes and resets. Each component is registered with ToolboxListener when it enters a category
 * and unregistered before it leaves, and UpdateComponents follows each batch.
 */
namespace Jalvador.PlugIns.IECProjectProvider
{
  using System;
  using System.Collections.Generic;
  using System.Collections.ObjectModel;
  using System.Collections.Specialized;
  using System.Linq;
  using System.Resources;
  using System.Windows;
  using System.Windows.Controls;
  using Jalvador.SharedLibrary;
  using Jalvador.PlugIns.IECProjectProvider.Controls;

  public class IECToolboxContent
  {
    /// <summary>
    /// The WPF control handed out by Content; the constructor lets items be dragged out of it but
    /// not dropped onto it.
    /// </summary>
    private ToolBoxContentControl _uiContent;
    /// <summary>
    /// The project collections being watched, kept so that Activate can unsubscribe from the
    /// previous project's collections before it watches new ones.
    /// </summary>
    private ObservableCollection<FunctionBlockInfo> _udfbSource;
    private ObservableCollection<FunctionBlockInfo> _libsSource;
    /// <summary>
    /// Listener that every toolbox component is registered with; FillCategories receives it by
    /// reference, and InitializeCategories gives it to the UI control.
    /// </summary>
    public FunctionBlockToolBoxComponent.FunctionBlockComponentListener ToolboxListener;
    /// <summary>
    /// Set at the end of InitializeCategories so the categories are built only once, whatever
    /// project later activations bring.
    /// </summary>
    private bool _categoriesInitialized;
    private ToolBoxCategory _udfbCategory;
    private ToolBoxCategory _libsCategory;

    public IECToolboxContent()
    {
      this._uiContent = new ToolBoxContentControl();
      this._uiContent.AllowDrag = true;
      this._uiContent.AllowDrop = false;
    }

    public System.Windows.UIElement Content
    {
      get
      {
        return this._uiContent;
      }
    }

    private void InitializeCategories(IEC61331.IECProject context)
    {
      if (this._categoriesInitialized)
        return;

      List<ToolBoxCategory> componentLists = null;
      // componentLists starts null and is passed by reference; the lines after this call add to it
      // and read it, so they rely on FillCategories having filled it.
      FunctionBlockToolBoxComponent.FillCategories(ref componentLists, ref this.ToolboxListener, context.GetAllAvailableBlocks(false, true), false, ref this._udfbCategory, ref this._libsCategory);
      // Makes sure both categories exist, creating an empty one under the localized name format
      // when FillCategories did not supply it, because Activate and UpdateCategory use both
      // without null checks.
      if (this._udfbCategory == null)
      {
        this._udfbCategory = new ToolBoxCategory(string.Format(Jalvador.PlugIns.IECProjectProvider.Properties.Localizable.FormatFunctionBlock, FunctionBlockToolBoxComponent.CategoryUdfbsName), new ObservableCollectionEx<IToolBoxComponent>());
        componentLists.Add(this._udfbCategory);
      }
      if (this._libsCategory == null)
      {
        this._libsCategory = new ToolBoxCategory(string.Format(Jalvador.PlugIns.IECProjectProvider.Properties.Localizable.FormatFunctionBlock, FunctionBlockToolBoxComponent.CategoryLibrariesName), new ObservableCollectionEx<IToolBoxComponent>());
        componentLists.Add(this._libsCategory);
      }

      // The UI gets its own collection, so sorting it by name leaves componentLists in the order
      // FillCategories gave.
      this._uiContent.Categories = new ObservableCollectionEx<ToolBoxCategory>();
      foreach (ToolBoxCategory lstItm in componentLists)
        this._uiContent.Categories.Add(lstItm);
      this._uiContent.Categories.Sort((c1, c2) => c1.Name.CompareTo(c2.Name));
      // The active category is the first in componentLists' order, not the first after the sort
      // above.
      if (componentLists.Count > 0)
        componentLists[0].IsActive = true;

      this._uiContent.ComponentListener = this.ToolboxListener;
      this._categoriesInitialized = true;
    }

    #region IToolBoxContentProvider
    public void Activate(IEC61331.IECProject context)
    {
      // Without a project there is nothing to build yet; the categories are made on the first
      // activation that has one.
      if (context == null && !this._categoriesInitialized)
        return;
      this.InitializeCategories(context);

      // Unsubscribes from the previous project's collections so that their changes stop reaching
      // these categories and the handlers are not attached twice.
      if (this._libsSource != null)
        this._libsSource.CollectionChanged -= new NotifyCollectionChangedEventHandler(_libsSource_CollectionChanged);
      if (this._udfbSource != null)
        this._udfbSource.CollectionChanged -= new NotifyCollectionChangedEventHandler(_udfbSource_CollectionChanged);

      // remove blocks from toolbox
      foreach (IToolBoxComponent tbc in this._udfbCategory.Components)
        this.ToolboxListener.RemoveComponent(tbc);
      foreach (IToolBoxComponent tbc in this._libsCategory.Components)
        this.ToolboxListener.RemoveComponent(tbc);
      // The categories are cleared only after the loops above have unregistered each component
      // from the listener.
      this._udfbCategory.Components.Clear();
      this._libsCategory.Components.Clear();

      // set new context
      this.ToolboxListener.Context = context;

      // insert blocks in toolbox
      if (context != null)
      {
        // udfbs
        foreach (FunctionBlockInfo fbi in context.UDFBs)
        {
          FunctionBlockToolBoxComponent toolBoxComponent = new FunctionBlockToolBoxComponent(fbi);
          this._udfbCategory.Components.Add(toolBoxComponent);
          this.ToolboxListener.AddComponent(toolBoxComponent);
        }
        // Keeps the category in name order; UpdateCategory sorts again after every add or reset.
        this._udfbCategory.Components.Sort((c1, c2) => c1.Name.CompareTo(c2.Name));
        // Kept for the next Activate; with a null context the old references stay, and removing a
        // handler that is no longer attached does nothing.
        this._udfbSource = context.UDFBs;
        this._udfbSource.CollectionChanged += new NotifyCollectionChangedEventHandler(_udfbSource_CollectionChanged);

        // libs
        foreach (FunctionBlockInfo fbi in context.LibFBs)
        {
          FunctionBlockToolBoxComponent toolBoxComponent = new FunctionBlockToolBoxComponent(fbi);
          this._libsCategory.Components.Add(toolBoxComponent);
          this.ToolboxListener.AddComponent(toolBoxComponent);
        }
        this._libsCategory.Components.Sort((c1, c2) => c1.Name.CompareTo(c2.Name));
        this._libsSource = context.LibFBs;
        this._libsSource.CollectionChanged += new NotifyCollectionChangedEventHandler(_libsSource_CollectionChanged);
      }

      // Runs on every activation, including one with a null context that leaves both categories
      // empty.
      this.ToolboxListener.UpdateComponents();
    }

    public void Deactivate(IEC61331.IECProject context)
    {
      // Clears the listener's project only when it is the one being deactivated, so deactivating
      // an older project does not detach the current one.
      if (this.ToolboxListener != null &&
           this.ToolboxListener.Context == context)
      {
        this.ToolboxListener.Context = null;
      }
    }
    #endregion

    void _libsSource_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
      this.UpdateCategory(this._libsCategory, this._libsSource, e);
    }

    void _udfbSource_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
      this.UpdateCategory(this._udfbCategory, this._udfbSource, e);
    }

    /// <summary>
    /// Applies one collection change to a category: adds create and register components, removes
    /// find the matching component by its FunctionBlock reference, and resets rebuild everything
    /// from source.
    /// </summary>
    private void UpdateCategory(ToolBoxCategory category, ObservableCollection<FunctionBlockInfo> source, NotifyCollectionChangedEventArgs e)
    {
      switch (e.Action)
      {
        case NotifyCollectionChangedAction.Add:
          foreach (FunctionBlockInfo fbi in e.NewItems.OfType<FunctionBlockInfo>())
          {
            FunctionBlockToolBoxComponent toolBoxComponent = new FunctionBlockToolBoxComponent(fbi);
            category.Components.Add(toolBoxComponent);
            this.ToolboxListener.AddComponent(toolBoxComponent);
          }
          category.Components.Sort((c1, c2) => c1.Name.CompareTo(c2.Name));
          break;

        case NotifyCollectionChangedAction.Remove:
          foreach (FunctionBlockInfo fbi in e.OldItems.OfType<FunctionBlockInfo>())
          {
            // Each removed block takes out only the first component whose FunctionBlock is that
            // same object.
            foreach (FunctionBlockToolBoxComponent tbc in category.Components.OfType<FunctionBlockToolBoxComponent>())
            {
              if (tbc.FunctionBlock == fbi)
              {
                this.ToolboxListener.RemoveComponent(tbc);
                category.Components.Remove(tbc);
                // Leaves the loop right after Remove, since continuing to enumerate a collection
                // just modified would fail.
                break;
              }
            }
          }
          break;

        // A reset gives no item lists, so the category is rebuilt from the whole source
        // collection.
        case NotifyCollectionChangedAction.Reset:
          foreach (IToolBoxComponent tbc in category.Components)
            this.ToolboxListener.RemoveComponent(tbc);
          category.Components.Clear();

          foreach (FunctionBlockInfo fbi in source)
          {
            FunctionBlockToolBoxComponent toolBoxComponent = new FunctionBlockToolBoxComponent(fbi);
            category.Components.Add(toolBoxComponent);
            this.ToolboxListener.AddComponent(toolBoxComponent);
          }
          category.Components.Sort((c1, c2) => c1.Name.CompareTo(c2.Name));
          break;
      }

      // Also reached for Replace and Move actions, which match no case above.
      this.ToolboxListener.UpdateComponents();
    }
  }
}
