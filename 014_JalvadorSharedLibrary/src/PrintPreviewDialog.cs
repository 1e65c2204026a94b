/*
 * Renders a paginator into an in-memory XPS package, registers it in the PackageStore under a
 * unique pack URI and shows the resulting fixed document in a viewer. Each new load, and the
 * window's closing, releases the previous package by removing it from the store and closing it.
 * The viewer prints with its own PrintQueue and PrintTicket when a queue is set and a document is
 * loaded, and otherwise falls back to the standard print command.
 */
using System;
using System.IO;
using System.IO.Packaging;
using System.Printing;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Xps;
using System.Windows.Xps.Packaging;

namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// Print preview window: the document laid out as XPS in memory and shown in a viewer whose Print button
    /// prints to the chosen queue with the chosen ticket.
    /// </summary>
    public class PrintPreviewDialog : Window
    {
        readonly PrintPreviewDocumentViewer _viewer = new PrintPreviewDocumentViewer();
        Package _package;
        Uri _packageUri;

        public PrintPreviewDialog()
        {
            Title = "Print Preview";
            Width = 800;
            Height = 600;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            Content = _viewer;
            Closed += (s, e) => ReleasePackage();
        }

        public PrintPreviewDocumentViewer DocumentViewer { get { return _viewer; } }

        public void LoadDocument(DocumentPaginator paginator)
        {
            // Releasing first lets one dialog load several documents in turn without leaving
            // earlier packages registered.
            ReleasePackage();
            var stream = new MemoryStream();
            _package = Package.Open(stream, FileMode.Create, FileAccess.ReadWrite);
            // A new GUID on each load keeps the URI unique, because PackageStore.AddPackage
            // rejects a URI that is already registered.
            _packageUri = new Uri("pack://preview" + Guid.NewGuid().ToString("N") + ".xps");
            PackageStore.AddPackage(_packageUri, _package);
            var xps = new XpsDocument(_package, CompressionOption.NotCompressed, _packageUri.AbsoluteUri);
            XpsDocument.CreateXpsDocumentWriter(xps).Write(paginator);
            // The viewer reads its pages from the package, so the package stays open while it is
            // shown and is released when the window closes.
            _viewer.Document = xps.GetFixedDocumentSequence();
        }

        void ReleasePackage()
        {
            // The URI is removed from the store before the package is closed.
            if (_packageUri != null) PackageStore.RemovePackage(_packageUri);
            if (_package != null) _package.Close();
            _package = null;
            _packageUri = null;
        }
    }

    /// <summary>
    /// Document viewer that prints to its own queue and ticket.
    /// </summary>
    public class PrintPreviewDocumentViewer : DocumentViewer
    {
        public PrintQueue PrintQueue { get; set; }

        public PrintTicket PrintTicket { get; set; }

        protected override void OnPrintCommand()
        {
            // With no queue of its own or no document loaded, the viewer falls back to the
            // standard print path.
            if (PrintQueue == null || Document == null)
            {
                base.OnPrintCommand();
                return;
            }
            // The document goes straight to the chosen queue with no dialog, using PrintTicket as
            // it is set, even if that is null.
            XpsDocumentWriter writer = PrintQueue.CreateXpsDocumentWriter(PrintQueue);
            writer.Write(Document.DocumentPaginator, PrintTicket);
        }
    }
}
