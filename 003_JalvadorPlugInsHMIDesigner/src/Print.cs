/*
 * Prints a snapshot image of a PageEditor's design surface through page setup, preview,
 * print-dialog and direct-print extension methods. Printer queue, print ticket, page settings and
 * title live in thread-static fields, so every editor printed on the same thread shares one setup,
 * and each new thread starts from null. The static constructor fills queue and ticket only on the
 * thread that first touches the class, so InitPageSettings runs early in each public path and
 * rebuilds whatever is still null. Each print path renders the snapshot into a sized FlowDocument
 * and hands its wrapped paginator to a dialog or printer.
 */
using System;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media.Imaging;
using Draw = System.Drawing;
using System.Drawing.Printing;
using System.Printing;
using System.Runtime.InteropServices;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Xps;
using System.Windows.Xps.Packaging;
using System.Windows.Xps.Serialization;
using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.HMIDesigner
{
    public static class Print
    {
        #region Extension

        /// <summary>
        /// Page setup is thread-wide state, so this overload just forwards to the parameterless
        /// dialog.
        /// </summary>
        public static void PageSetupDialog(this PageEditor editor)
        {
            PageSetupDialog();
        }

        #endregion

        #region Private fields

        [DllImport("gdi32.dll")]
        private static extern IntPtr DeleteObject(IntPtr hDc);

        [ThreadStatic]
        private static PageSettings m_PageSettings;

        /// <summary>
        /// Set by the static constructor only on its own thread; elsewhere it stays null until
        /// InitPageSettings fills it.
        /// </summary>
        [ThreadStatic]
        private static PrintQueue m_PrintQueue;

        [ThreadStatic]
        private static PrintTicket m_PrintTicket;

        [ThreadStatic]
        private static string m_DocumentTitle;

        #endregion

        static Print()
        {
            m_PrintQueue = LocalPrintServer.GetDefaultPrintQueue();
            // Cloning keeps later changes to m_PrintTicket off the queue's own DefaultPrintTicket.
            m_PrintTicket = m_PrintQueue.DefaultPrintTicket.Clone();
            m_PrintTicket.PageOrientation = PageOrientation.Landscape;
        }

        public static void PageSetupDialog()
        {
            InitPageSettings();
 
            // Mirror the ticket's orientation into the page settings so the dialog opens on it;
            // only exact Landscape counts here, so ReverseLandscape opens as portrait.
            if (m_PrintTicket.PageOrientation == PageOrientation.Landscape)
            {
                m_PageSettings.Landscape = true;
            }
            else
            {
                m_PageSettings.Landscape = false;
            }

            System.Windows.Forms.PageSetupDialog pageSetupDialog = new System.Windows.Forms.PageSetupDialog();
            pageSetupDialog.EnableMetric = true;
            pageSetupDialog.PageSettings = m_PageSettings;
            // On Cancel nothing changes; on OK, orientation and paper size flow back into the
            // ticket used by later preview and print calls.
            if (pageSetupDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                m_PageSettings = pageSetupDialog.PageSettings;

                m_PrintTicket.PageOrientation = m_PageSettings.Landscape ? 
                    PageOrientation.Landscape : PageOrientation.Portrait;
                // PaperSize is in hundredths of an inch and ConvertToPx turns it into WPF units,
                // e.g. Letter 850 x 1100 becomes 816 x 1056.
                m_PrintTicket.PageMediaSize = ConvertPaperSizeToMediaSize(m_PageSettings.PaperSize);
            }
        }

        public static void PrintPreviewDialog(this PageEditor editor)
        {
            PrintPreviewDialog(editor, string.Empty);
        }

        public static void PrintPreviewDialog(this PageEditor editor, string title)
        {
            m_DocumentTitle = title;

            InitPageSettings();

            var printPreviewWindow = new SharedLibrary.PrintPreviewDialog();
            printPreviewWindow.DocumentViewer.FitToMaxPagesAcross(1);
            printPreviewWindow.DocumentViewer.PrintQueue = m_PrintQueue;
            printPreviewWindow.DocumentViewer.Style = (Style)Application.Current.Resources["HMIPageDocumentViewer"];

            // Only switches the ticket to landscape; a portrait page setting leaves whatever
            // orientation the ticket already has.
            if (m_PageSettings.Landscape)
                m_PrintTicket.PageOrientation = PageOrientation.Landscape;

            // Bring paper orientation to the current page setup
            printPreviewWindow.DocumentViewer.PrintTicket = m_PrintTicket;
            printPreviewWindow.DocumentViewer.PrintQueue.DefaultPrintTicket.PageOrientation = m_PrintTicket.PageOrientation;

            printPreviewWindow.LoadDocument(CreateDocumentPaginatorToPrint(editor));
            // Refits to one page across after the document is loaded, since the earlier
            // FitToMaxPagesAcross ran on an empty viewer.
            System.Windows.Controls.DocumentViewer.FitToMaxPagesAcrossCommand.Execute("1", printPreviewWindow.DocumentViewer);

            printPreviewWindow.ShowDialog();

            // Whatever queue and ticket the viewer holds when the window closes become the shared
            // setup for later calls.
            m_PrintQueue = printPreviewWindow.DocumentViewer.PrintQueue;
            m_PrintTicket = printPreviewWindow.DocumentViewer.PrintTicket;
        }

        public static void PrintDialog(this PageEditor editor)
        {
            PrintDialog(editor, "");
        }

        public static void PrintDialog(this PageEditor editor, string title)
        {
            m_DocumentTitle = title;

            InitPageSettings();

            var printDialogWindow = new SharedLibrary.PrintDialog();
            printDialogWindow.PrintQueue = m_PrintQueue;

            if (m_PageSettings.Landscape)
                m_PrintTicket.PageOrientation = PageOrientation.Landscape;

            printDialogWindow.PrintTicket = m_PrintTicket;
            printDialogWindow.PrintQueue.DefaultPrintTicket.PageOrientation = m_PrintTicket.PageOrientation;

            // Queue and ticket are kept, and the job printed, only when the dialog returns true;
            // cancelling keeps the previous setup.
            if (printDialogWindow.ShowDialog(Window.GetWindow(editor)) == true)
            {
                m_PrintQueue = printDialogWindow.PrintQueue;
                m_PrintTicket = printDialogWindow.PrintTicket;
                printDialogWindow.PrintDocument(CreateDocumentPaginatorToPrint(editor), "PrintJob");
            }
        }

        public static void PrintDirect(this PageEditor editor)
        {
            PrintDirect(editor, string.Empty);
        }

        public static void PrintDirect(this PageEditor editor, string title)
        {
            m_DocumentTitle = title;

            InitPageSettings();

            var printDialogWindow = new SharedLibrary.PrintDialog();
            printDialogWindow.PrintQueue = m_PrintQueue;

            if (m_PageSettings.Landscape)
                m_PrintTicket.PageOrientation = PageOrientation.Landscape;

            printDialogWindow.PrintTicket = m_PrintTicket;
            printDialogWindow.PrintQueue.DefaultPrintTicket.PageOrientation = m_PrintTicket.PageOrientation;

            // No dialog is shown: the job goes straight to the stored queue with the stored
            // ticket.
            printDialogWindow.PrintDocument(CreateDocumentPaginatorToPrint(editor), "PrintDirectJob");
        }

        private static void InitPageSettings()
        {
            // Re-creates the queue and landscape ticket on threads where the static constructor's
            // thread-static values are not visible.
            if (m_PrintQueue == null)
            {
                m_PrintQueue = LocalPrintServer.GetDefaultPrintQueue();
                m_PrintTicket = m_PrintQueue.DefaultPrintTicket.Clone();
                m_PrintTicket.PageOrientation = PageOrientation.Landscape;
            }
            if (m_PageSettings == null)
            {
                // Margins of 40 hundredths of an inch per side, about 38.4 WPF units after
                // ConvertToPx; landscape here also covers ReverseLandscape.
                m_PageSettings = new PageSettings();
                m_PageSettings.Margins = new Margins(40, 40, 40, 40);
                m_PageSettings.Landscape = m_PrintTicket.PageOrientation == PageOrientation.Landscape
                    || m_PrintTicket.PageOrientation == PageOrientation.ReverseLandscape;
            }
        }

        private static DocumentPaginatorWrapper CreateDocumentPaginatorToPrint(PageEditor editor)
        {
            IDocumentPaginatorSource idocument = CreateFlowDocumentToPrint(editor);
            return new DocumentPaginatorWrapper(idocument.DocumentPaginator,m_PageSettings,m_PrintTicket,editor.FontFamily)
            {
                Title = m_DocumentTitle
            };
        }

        private static FlowDocument CreateFlowDocumentToPrint(PageEditor editor)
        {
            // When the editor yields no snapshot an empty FlowDocument is used, so the print path
            // still gets a document.
            FlowDocument doc = CreateFlowDocumentForEditor(editor) ?? new FlowDocument();
            doc.ColumnWidth = m_PageSettings.PrintableArea.Width;
            // Landscape swaps the media dimensions: 816 x 1056 media gives a page 1056 wide and
            // 816 high. Both dimensions must be set, since .Value on a null size throws.
            doc.PageHeight = m_PageSettings.Landscape ? (int)m_PrintTicket.PageMediaSize.Width.Value : (int)m_PrintTicket.PageMediaSize.Height.Value;
            doc.PageWidth = m_PageSettings.Landscape ? (int)m_PrintTicket.PageMediaSize.Height.Value : (int)m_PrintTicket.PageMediaSize.Width.Value;
            doc.PagePadding = ConvertPageMarginsToThickness(m_PageSettings.Margins);
            doc.FontFamily = editor.FontFamily;
            doc.FontSize = editor.FontSize;
            return doc;
        }

        private static FlowDocument CreateFlowDocumentForEditor(PageEditor editor)
        {
            Draw.Bitmap bmp = null;
            // CreateSnapshot fills bmp through the ref argument and may leave it null, in which
            // case no document is built.
            editor.__EditorComponent.EditorControl.CreateSnapshot(ref bmp);
            if (bmp == null)
                return null;

            // GetHbitmap creates a separate GDI bitmap that the managed Bitmap does not own, so
            // finally frees it with DeleteObject even when conversion throws.
            IntPtr hBmp = bmp.GetHbitmap();
            try
            {
                BitmapSource src = Imaging.CreateBitmapSourceFromHBitmap(hBmp, IntPtr.Zero,
                                 Int32Rect.Empty,
                                 BitmapSizeOptions.FromEmptyOptions());

                Image img = new Image();
                img.Source = src;

                BlockUIContainer con = new BlockUIContainer(img);
                return new FlowDocument(con);
            }
            finally
            {
                DeleteObject(hBmp);
            }
        }

        private static PageMediaSize ConvertPaperSizeToMediaSize(PaperSize paperSize)
        {
            return new PageMediaSize(
                ConvertToPx(paperSize.Width),
                ConvertToPx(paperSize.Height));
        }

        private static Thickness ConvertPageMarginsToThickness(Margins margins)
        {
            return new Thickness
            {
                Left = ConvertToPx(margins.Left),
                Top = ConvertToPx(margins.Top),
                Right = ConvertToPx(margins.Right),
                Bottom = ConvertToPx(margins.Bottom),
            };
        }

        /// <summary>
        /// Multiplies by 0.96 to turn hundredths of an inch into 1/96-inch WPF units: 100 becomes
        /// 96, one inch.
        /// </summary>
        private static double ConvertToPx(double inch)
        {
            return inch * 0.96;
        }

    }
}
