/*
 * Edits an image-valued property of an HMI component through a combo box that lists a browse
 * entry, a no-image entry and the images of the root item that owns the editor's page. The
 * SelectedImage dependency property binds two-way, and its change callback moves the combo
 * selection to the matching image and records an image link on the page. A combo selection of an
 * image writes that image's LoadedImage back into SelectedImage. Each handler finds the root
 * through the DataContext, and most do nothing when it is not an HMIPropertyItemDescriptor or the
 * page owner is not a RootItem.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace Jalvador.PlugIns.HMIDesigner
{
	using HMIComponents;

	/// <summary>
	/// Interaction logic for ImagePropertyControl.xaml
	/// </summary>
	public partial class ImagePropertyControl : UserControl
    {
        /// <summary>
        /// Binds two-way by default, so a value chosen in the combo flows back to the bound source;
        /// the callback also runs for changes the combo itself caused.
        /// </summary>
        public static readonly DependencyProperty SelectedImageProperty = DependencyProperty.Register("SelectedImage", typeof(System.Drawing.Image), typeof(ImagePropertyControl), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnSelectedImageChanged));

        /// <summary>
        /// Built once, on first load, and reused; the container wraps root.Images itself, so images
        /// added later show up without rebuilding the list.
        /// </summary>
        private CompositeCollection _imageList;

        public System.Drawing.Image SelectedImage
		{
			get { return (System.Drawing.Image)GetValue(SelectedImageProperty); }
			set { SetValue(SelectedImageProperty, value); }
		}

        private static void OnSelectedImageChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			ImagePropertyControl c = (ImagePropertyControl)d;
			RootItem root = c.GetRootItem();
			System.Drawing.Image newimg = e.NewValue as System.Drawing.Image;

			Jalvador.HMIComponents.HMIImage himg = null;

			if (c.__cbImages != null)
			{
				if (newimg != null && root != null)
				{
					// Get the HMIImage associated with the new image
					string imageName = newimg.Tag as string;
					// Matches on the file name kept in the image's Tag; with no match himg stays
					// null.
					himg = root.Images.FirstOrDefault((himg1) => himg1.FileName == imageName);
				}

				// Setting only on a difference avoids re-entering SelectionChanged when the combo
				// already shows this item.
				if (c.__cbImages.SelectedItem != himg)		// selected item is the null image if himg is null
					c.__cbImages.SelectedItem = himg;
			}

			// Links are recorded only when a non-null image actually changed; clearing the image
			// records nothing.
			if (e.NewValue != e.OldValue && newimg != null)
			{
				// Mark image as linked (constantly)
				HMIPropertyItemDescriptor sender = c.DataContext as HMIPropertyItemDescriptor;
				if (root != null && sender != null)
					root.AddImageLink(himg, sender.Editor.Page);
			}
		}

        public ImagePropertyControl()
        {
            InitializeComponent();
        }

		private RootItem GetRootItem()
		{
			HMIPropertyItemDescriptor dc = this.DataContext as HMIPropertyItemDescriptor;
			if (dc == null) return null;
			return dc.Editor.Page.Owner as RootItem;
		}

		private void ComboBox_Loaded(object sender, System.Windows.RoutedEventArgs e)
		{
			ComboBox cb = sender as ComboBox;

			RootItem root = GetRootItem();

			if (root != null)
			{
				if (_imageList == null)
				{
					_imageList = new CompositeCollection();
					CollectionContainer cc = new CollectionContainer() { Collection = root.Images };
					_imageList.Add(this.Resources["sBrowseForImage"]);
					_imageList.Add(this.Resources["sNoImage"]);
					_imageList.Add(cc);
				}

				cb.ItemsSource = _imageList;

				// SelectedImage may have been set before the combo loaded, so the selection is
				// synced once the items exist.
				SetSelectedInCombo();
			}
		}

		private void ComboBox_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
		{
			ComboBox cb = sender as ComboBox;

            HMIPropertyItemDescriptor item = this.DataContext as HMIPropertyItemDescriptor;
			if (item != null)
			{
				RootItem root = item.Editor.Page.Owner as RootItem;

				if (root != null)
				{
					// Only null or an HMIImage changes the property; the browse and no-image
					// entries fall through here and are handled by their own Selected handlers.
					if (cb.SelectedItem == null)
					{
						this.SelectedImage = null;
					}
					else if (cb.SelectedItem is Jalvador.HMIComponents.HMIImage)
					{
						this.SelectedImage = (cb.SelectedItem as Jalvador.HMIComponents.HMIImage).LoadedImage;
					}
				}
			}
		}

		private void SetSelectedInCombo()
		{
			System.Drawing.Image sel = this.SelectedImage;
			RootItem root = GetRootItem();
			Jalvador.HMIComponents.HMIImage himg = null;
			// Matches by the loaded image object through IsMyLoadedImage rather than by the Tag
			// file name used in the change callback.
			if (sel != null)
				himg = root.Images.FirstOrDefault((himg1) => himg1.IsMyLoadedImage(sel));

			if (__cbImages.SelectedItem != himg)		// selected item is the null image if not in list
				__cbImages.SelectedItem = himg;
		}

		private void ComboBox_DropDownOpened(object sender, EventArgs e)
		{
            HMIPropertyItemDescriptor item = this.DataContext as HMIPropertyItemDescriptor;
			if (item != null)
			{
				RootItem root = item.Editor.Page.Owner as RootItem;

				if (root != null)
				{
					// If combo box thumbnails aren't initialized, do it
					foreach (Jalvador.HMIComponents.HMIImage himg in root.Images)
					{
                        // Reading LoadedImage is the only step taken for an image lacking a
                        // thumbnail; any exception is ignored so one unreadable image does not
                        // stop the loop.
                        if (himg.ThumbnailImage == null)
                        {
                            System.Drawing.Image img = null;
                            try
                            {
                                img = himg.LoadedImage;
                            }
                            catch (Exception) { }
                        }
					}
				}
			}
		}

        private void BrowseForImageItem_Selected(object sender, RoutedEventArgs e)
		{
			// Queued on the dispatcher so the browse runs after the current selection event has
			// finished.
			Dispatcher.BeginInvoke(new Action(() =>
			{
				RootItem root = GetRootItem();
                HMIPropertyItemDescriptor item = this.DataContext as HMIPropertyItemDescriptor;
				// Calls browse for images
				List<Jalvador.HMIComponents.HMIImage> images = root.AddImage(null);

				if (images != null && images.Any())
				{
					// Mark each image as linked (constantly)
					foreach (Jalvador.HMIComponents.HMIImage himg in images)
						root.AddImageLink(himg, item.Editor.Page);
					// Select it
					this.SelectedImage = images[0].LoadedImage;
				}

				// Moves the combo off the browse entry, back to the current image or to the null
				// image if browsing added nothing.
				SetSelectedInCombo();
			}));
		}

        private void NoImageItem_Selected(object sender, RoutedEventArgs e)
		{
			// Set image to null and put it into the combo box
			Dispatcher.BeginInvoke(new Action(() =>
			{
				this.SelectedImage = null;
				SetSelectedInCombo();
			}));
		}
	}
}
