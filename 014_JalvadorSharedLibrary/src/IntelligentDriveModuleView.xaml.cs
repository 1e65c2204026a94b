/*
 * Code-behind for a drive module view that lets the user toggle big diagram images and reset the
 * row heights of the diagram and drive list. It also re-initializes the drives of the bound module
 * on a background thread inside the main window's error handling.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Jalvador.CommunicationsLibrary;

namespace Jalvador.SharedLibrary
{
	/// <summary>
	/// Interaction logic for IntelligentDriveModuleView.xaml
	/// </summary>
	public partial class IntelligentDriveModuleView : UserControl, IView
	{
		public IntelligentDriveModuleView()
		{
			this.InitializeComponent();
            // Ties the attached UseBigImages flag to DiagramViewModel.UseBigImages on the current
            // data context.
            this.SetBinding(DiagramControl.UseBigImagesProperty, "DiagramViewModel.UseBigImages");
		}

        private void SizeButton_Clicked(object sender, RoutedEventArgs e)
        {
            DiagramControl.SetUseBigImages(this, !DiagramControl.GetUseBigImages(this));
            AdjustDiagramHeight();
        }

        private void ReInitializeDrives_Clicked(object sender, RoutedEventArgs e)
        {
            var dataContext = (sender as FrameworkElement)?.DataContext;
            // Does nothing when the clicked element's data context is not an
            // IntelligentDriveModuleViewModel or has no Control.
            var module = (dataContext as IntelligentDriveModuleViewModel)?.Control;
            if(null == module)
                return;

            // re-init the drives...
            MPSingletons.MainWindow.RunTryCatchBlock(() =>
                CancelableOperation.ExecuteInThread((oc) => module.Initialize(true, true, oc), new SimpleCommunicationsContext()),
                false);
        }

        private void GridSplitter_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            AdjustDiagramHeight();
        }

        private void AdjustDiagramHeight()
        {
            // ClearValue drops locally set heights, such as those left by dragging the splitter,
            // so both rows fall back to their non-local heights.
            __rdDiagram.ClearValue(RowDefinition.HeightProperty);
            __rdDrivesList.ClearValue(RowDefinition.HeightProperty);
        }

        #region IView Members

        System.Windows.Media.GeneralTransform IView.TransformToVisual(System.Windows.Media.Visual a)
        {
            return this.TransformToVisual(a);
        }

        #endregion
    }
}
