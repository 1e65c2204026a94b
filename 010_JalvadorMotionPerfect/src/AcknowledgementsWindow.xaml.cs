/*
 * Shows a dialog listing acknowledgements: the app's "Acknowledgements" FlowDocument resource
 * comes first, followed by the blocks each plug-in in the current solution supplies. The
 * constructor builds this combined list once. Both the close button and the Escape key end the
 * dialog with a true result. Hyperlinks open in an external process through the main window's
 * RunTryCatchBlock.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Navigation;
using Jalvador.CommunicationsLibrary;
using Jalvador.SharedLibrary;

namespace Jalvador.MotionPerfect
{
    /// <summary>
    /// Interaction logic for AcknowledgementsWindow.xaml
    /// </summary>
    public partial class AcknowledgementsWindow : Window
    {
        public AcknowledgementsWindow()
        {
            InitializeComponent();
            var blocks = new List<System.Windows.Documents.Block>();
            var docBlocks = (App.Current.Resources["Acknowledgements"] as FlowDocument).Blocks;
            //copy to a list of block
            blocks.AddRange(docBlocks);
            //add the acknowledgements of the plug-ins
            foreach (IPlugInInfo pInf in MainWindow.Instance.SolutionItem.PlugInInfos)
            {
                var acks = pInf.Acknowledgements;
                // A plug-in whose Acknowledgements is null is skipped, so it adds nothing to the
                // list.
                if (acks != null)
                    blocks.AddRange(acks);
            }
            //add the list to the viewer's document
            this.__docViewer.Document.Blocks.AddRange(blocks);
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
        }

        private void Window_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                this.DialogResult = true;
                // Marking the key handled keeps Escape from reaching other handlers after the
                // dialog has closed.
                e.Handled = true;
            }
        }

        private void hlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            MainWindow.Instance.RunTryCatchBlock(() =>
            {
                // The URI is passed to the shell as a file name, so it opens in whatever program
                // is registered for it.
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(e.Uri.AbsoluteUri));
            });
            // Handling the event stops the hyperlink from also trying to navigate inside the
            // document viewer.
            e.Handled = true;
        }
    }
}
