/*
 * Shows a modal picker over a project's items, as either a flat list or a tree. Both controls are
 * fed by one view of project.Items, which is sorted and optionally filtered. The constructor
 * builds that view. It also shows or hides the header, the button image, the button text and the
 * tip, depending on which arguments are given. Double-clicking an item sets a true dialog result
 * and runs the button's command with that item's data context. The OK button only sets the result.
 */
using Jalvador.SharedLibrary;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;

namespace Jalvador.MotionPerfect
{
    /// <summary>
    /// Interaction logic for ProgramSelectorWnd.xaml
    /// </summary>
    public partial class ProgramSelectorWnd : Window
    {
        /// <summary>
        /// Set by the first item double-click and never cleared, so every later double-click during
        /// this window's lifetime does nothing.
        /// </summary>
        private bool _alreadyClosing = false;

        public ProgramSelectorWnd(string title, object header, ImageSource btnImage, string btnText, 
            System.Windows.Input.ICommand btnCommand, Jalvador.SharedLibrary.IProject project, 
            SelectionMode smode, FilterEventHandler filter, bool fullRecursive)
        {
            Loaded += (s, ea) => this.HideMinimizeAndMaximizeButtons();
            InitializeComponent();
            Title = title;
            
            // Configure the header
            if (header != null)
            {
                __header.Content = header;
            }
            else
            {
                __header.Visibility = Visibility.Collapsed;
            }

            // Only one of the two controls is shown: fullRecursive picks the tree, otherwise the
            // flat list is used. Both use the same ascending sort, by Descriptor.ItemType first
            // and then by DisplayName within each type.
            if (!fullRecursive)
            {
                __List.Visibility = Visibility.Visible;
                __Tree.Visibility = Visibility.Collapsed;

                // Configure the parameter-selecting list
                ListView list = __List;
                if (list != null)
                {
                    // smode is applied to the list only, but it still decides whether the tip
                    // below is shown in either mode.
                    list.SelectionMode = smode;

                    CollectionViewSource cvs = new CollectionViewSource();
                    cvs.Source = project.Items;
                    cvs.SortDescriptions.Add(new System.ComponentModel.SortDescription("Descriptor.ItemType", System.ComponentModel.ListSortDirection.Ascending));
                    cvs.SortDescriptions.Add(new System.ComponentModel.SortDescription("DisplayName", System.ComponentModel.ListSortDirection.Ascending));
                    // The filter is attached to this view only; with a null filter every item of
                    // project.Items is listed.
                    if (filter != null)
                        cvs.Filter += filter;
                    list.ItemsSource = cvs.View;
                }
            }
            else
            {
                __List.Visibility = Visibility.Collapsed;
                __Tree.Visibility = Visibility.Visible;

                TreeView tree = __Tree;
                CollectionViewSource cvs = new CollectionViewSource();
                cvs.Source = project.Items;
                cvs.SortDescriptions.Add(new System.ComponentModel.SortDescription("Descriptor.ItemType", System.ComponentModel.ListSortDirection.Ascending));
                cvs.SortDescriptions.Add(new System.ComponentModel.SortDescription("DisplayName", System.ComponentModel.ListSortDirection.Ascending));
                if (filter != null)
                    cvs.Filter += filter;
                tree.ItemsSource = cvs.View;
            }


            // Configure the default button: image and/or text
            if (btnImage != null)
            {
                __btnImage.Source = btnImage;
            }
            else
            {
                __btnImage.Visibility = Visibility.Collapsed;
            }

            // An empty string counts as missing, just like null, so that part of the button is
            // collapsed.
            if (!String.IsNullOrEmpty(btnText))
            {
                __btnText.Text = btnText;
            }
            else
            {
                __btnText.Visibility = Visibility.Collapsed;
            }

            // The command associated
            if (btnCommand != null)
            {
                __btn.Command = btnCommand;
            }

            // disable the tip
            if (smode != SelectionMode.Extended)
            {     
                __tip.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Shorthand that always shows the flat list rather than the tree.
        /// </summary>
        public ProgramSelectorWnd(string title, object header, ImageSource btnImage, string btnText,
            System.Windows.Input.ICommand btnCommand, Jalvador.SharedLibrary.IProject project,
            SelectionMode smode, FilterEventHandler filter)
            : this(title, header, btnImage, btnText, btnCommand, project, smode, filter, false)
        { }


        /// <summary>
        /// Handles a double-click from either a ListViewItem or a TreeViewItem. It is marked
        /// handled first so that it is not processed further up the element tree.
        /// </summary>
        private void OnItemDoubleClick(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
            if (!_alreadyClosing)
            {
                _alreadyClosing = true;
                if (__btn.Command != null)
                {
                    ListViewItem item = sender as ListViewItem;
                    if (item != null)
                    {
                        if (item.DataContext != null)
                        {
                            // Setting DialogResult on a window opened with ShowDialog closes it,
                            // and the command then runs with the clicked item's data context.
                            this.DialogResult = true;
                            __btn.Command.Execute(item.DataContext);
                        }
                    }
                    else
                    {
                        // Reached for any sender that is not a ListViewItem, which in tree mode is
                        // the double-clicked TreeViewItem; an item with no data context is
                        // ignored.
                        TreeViewItem tItem = sender as TreeViewItem;
                        if (tItem != null && tItem.DataContext != null)
                        {
                            this.DialogResult = true;
                            __btn.Command.Execute(tItem.DataContext);
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Only sets a true result; any command assigned to the button is executed by the button
        /// itself on click, not here.
        /// </summary>
        private void ButtonOk_Click(object sender, RoutedEventArgs e)
        {
            // default behaviour, just close returning true as result
            this.DialogResult = true;
        }
    }
}
