namespace Jalvador.PlugIns.HMIDesigner
{
  using System.Linq;
  using System.Collections.Generic;
  using System.Collections;
  using System.Windows.Controls;


  /// <summary>
  /// Helper class to set a collection source on an item sinks always resorting to an empty source if the collection
  /// is null of contains zero elements.
  /// </summary>
  class ContextMenuEmptySourceHelper
  {
    IEnumerable _emptyCollection;

    /// <summary>
    /// ctor - provide an imtem source to use in case the source is empty
    /// </summary>
    /// <param name="emptyCollection">Item source to use in case the arguent in the actual call of SetItemsSource is null or empty</param>
    public ContextMenuEmptySourceHelper(IEnumerable emptyCollection)
    {
      _emptyCollection = emptyCollection;
    }

    /// <summary>
    /// Set the collectio sopurce but use the emty source if the source is null or has zero elements.
    /// </summary>
    /// <typeparam name="T">Collection type</typeparam>
    /// <param name="ctrl">Instance of items control</param>
    /// <param name="collection">Collection to set as items source, i fthe source is null or empty the empty item source is set.</param>
    public void SetItemsSource<T>(ItemsControl ctrl, IEnumerable<T> collection)
    {
      // Count() enumerates the whole sequence, so a lazy query runs once here and again when the
      // control reads it. Null and zero elements both fall back to the empty source.
      ctrl.ItemsSource = (collection == null || collection.Count() == 0) ? _emptyCollection : collection;
    }
  }
}
