/*
 * Wraps another paginator so that each printed page takes its sheet size from a print ticket and
 * carries a bold title line in the top-left margin. The constructor sets the inner paginator's
 * PageSize once, with width and height swapped for landscape. GetPage then places each inner page
 * and a header visual in one container. Page count, source and size pass straight through to the
 * inner paginator. Title can be set at any time before pages are requested.
 */
using System.Drawing.Printing;
using System.Globalization;
using System.Printing;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;

namespace Jalvador.PlugIns.HMIDesigner
{
    /// <summary>
    /// Paginates the page snapshot for printing: the inner paginator's pages at the ticket's sheet size, each
    /// with the document title printed in the top margin.
    /// </summary>
    public class DocumentPaginatorWrapper : DocumentPaginator
    {
        readonly DocumentPaginator _inner;
        readonly PageSettings _pageSettings;
        readonly FontFamily _font;

        public string Title { get; set; }

        public DocumentPaginatorWrapper(DocumentPaginator inner, PageSettings pageSettings, PrintTicket ticket, FontFamily font)
        {
            _inner = inner;
            _pageSettings = pageSettings;
            _font = font;
            // The ticket, its PageMediaSize and both dimensions must all be present; otherwise the
            // inner paginator keeps its own page size.
            if (ticket != null && ticket.PageMediaSize != null && ticket.PageMediaSize.Width.HasValue && ticket.PageMediaSize.Height.HasValue)
            {
                // With no page settings the page counts as portrait.
                bool landscape = pageSettings != null && pageSettings.Landscape;
                double w = ticket.PageMediaSize.Width.Value, h = ticket.PageMediaSize.Height.Value;
                // In landscape the dimensions swap, so a width of 816 and a height of 1056 become
                // a size of 1056 by 816.
                _inner.PageSize = landscape ? new Size(h, w) : new Size(w, h);
            }
        }

        public override DocumentPage GetPage(int pageNumber)
        {
            DocumentPage page = _inner.GetPage(pageNumber);
            // A null or empty title returns the inner page as it is, with no extra visuals.
            if (string.IsNullOrEmpty(Title))
                return page;

            var visual = new ContainerVisual();
            visual.Children.Add(page.Visual);
            var header = new DrawingVisual();
            using (DrawingContext dc = header.RenderOpen())
            {
                // The typeface falls back to Arial when no font was given, and the text is drawn
                // bold, black, at size 12.
                var text = new FormattedText(Title, CultureInfo.CurrentCulture, FlowDirection.LeftToRight,
                                             new Typeface(_font ?? new FontFamily("Arial"), FontStyles.Normal, FontWeights.Bold, FontStretches.Normal),
                                             12, Brushes.Black);
                // PageSettings margins are in hundredths of an inch and WPF units are 1/96 inch,
                // so multiplying by 0.96 converts them: a left margin of 100 gives x = 96. Without
                // page settings the title starts at 40.
                double left = _pageSettings == null ? 40 : _pageSettings.Margins.Left * 0.96;
                dc.DrawText(text, new Point(left, 10));
            }
            // The header is added after the page visual, so it is drawn on top of the page
            // content.
            visual.Children.Add(header);
            // The page keeps the inner page's size, bleed box and content box, so the title does
            // not change the layout.
            return new DocumentPage(visual, page.Size, page.BleedBox, page.ContentBox);
        }

        public override bool IsPageCountValid { get { return _inner.IsPageCountValid; } }

        public override int PageCount { get { return _inner.PageCount; } }

        public override Size PageSize
        {
            get { return _inner.PageSize; }
            // Forwarded to the inner paginator, so a later assignment replaces the size taken from
            // the ticket.
            set { _inner.PageSize = value; }
        }

        public override IDocumentPaginatorSource Source { get { return _inner.Source; } }
    }
}
