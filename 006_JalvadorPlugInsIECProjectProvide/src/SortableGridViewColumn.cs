using System.Windows;
using System.Windows.Controls;
using ICSharpCode.SharpZipLib.Zip;
using Jalvador.CommunicationsLibrary;
using System.Net.NetworkInformation;
using System.Linq;
using Aga.Controls.Tree;

using Jalvador.CommunicationsLibrary;
using Jalvador.SharedLibrary;
using Jalvador.PlugIns.IECProjectProvider.IEC61331;
using Jalvador.PlugIns.IECProjectProvider.Windows;
using Jalvador.PlugIns.IECProjectProvider;

namespace Jalvador.PlugIns.IECProjectProvider
{
    /// <summary>
    /// Grid view column that carries its own sort direction. At most one column in the same
    /// GridView holds a direction other than None.
    /// </summary>
    public class SortableGridViewColumn : GridViewColumn
    {
        public SortableGridViewColumn()
        {
           
        }

        /// <summary>
        /// Gets or sets a value that permits tracking a grid view. The GridViewProperty
        /// is a DependencyProperty.
        /// </summary>
        public GridView GridView
        {
            get { return (GridView)this.GetValue(GridViewProperty); }
            set { this.SetValue(GridViewProperty, value); }
        }

        // Using a DependencyProperty as the backing store for GridView.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty GridViewProperty =
            DependencyProperty.Register("GridView", typeof(GridView), typeof(SortableGridViewColumn));


        /// <summary>
        /// Gets or sets the column's name. The ColumnNameProperty is a DependencyProperty.
        /// </summary>
        public string ColumnName
        {
            get { return (string)this.GetValue(ColumnNameProperty); }
            set { this.SetValue(ColumnNameProperty, value); }
        }

        // Using a DependencyProperty as the backing store for ColumnName.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty ColumnNameProperty =
            DependencyProperty.Register("ColumnName", typeof(string), typeof(SortableGridViewColumn));


        /// <summary>
        /// Gets or sets how the column will be sorted. The SortByProperty is a DependencyProperty.
        /// </summary>
        public SortByMethod SortBy
        {
            get { return (SortByMethod)this.GetValue(SortByProperty); }
            set { this.SetValue(SortByProperty, value); }
        }

        // Using a DependencyProperty as the backing store for SortBy.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty SortByProperty =
            DependencyProperty.Register("SortBy", typeof(SortByMethod), typeof(SortableGridViewColumn),
                                        new PropertyMetadata(SortByMethod.None, OnSortByPropertyChanged));


        /// <summary>
        /// DependencyPropertyChangedCallback method - called after a dependency property changes.
        /// Triggers a reset on other columns so they no longer carry a sort parameter.
        /// </summary>
        /// <param name="sender">The object sending the message.</param>
        /// <param name="e">Event parameters.</param>
        private static void OnSortByPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            SortableGridViewColumn column = sender as SortableGridViewColumn;

            // Clearing a column back to None touches no other column. Without a GridView, other
            // columns cannot be reached and are left as they are.
            if (column != null && column.SortBy != SortByMethod.None && column.GridView != null)
            {
                // Setting each sibling to None runs this callback again for that column, but the
                // None check stops any further spread.
                foreach (SortableGridViewColumn sortCol in column.GridView.Columns.OfType<SortableGridViewColumn>())
                {
                    if (sortCol != column)
                    {
                        // Columns that are not SortableGridViewColumn are skipped by OfType and
                        // are never reset.
                        sortCol.SortBy = SortByMethod.None;
                    }
                }
            }
        }


        /// <summary>
        /// Toggles sort by property to be ascending or descending.
        /// </summary>
        public void ToggleSortProperty()
        {
            // From None or Descending this gives Ascending. Only Ascending gives Descending.
            // Through the callback it also clears the sort on the other columns.
            this.SortBy = (SortBy == SortByMethod.Ascending) ? SortByMethod.Descending : SortByMethod.Ascending;
        }

    }
}
