/*
 * Shows a line of text with one segment in bold. Setting DataSource splits its Text into three
 * runs that the constructor builds once, so each change only rewrites the text of those runs.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.Interfaces;

namespace Jalvador.MotionPerfect.Editor
{
    internal class FindResultPresenter : TextBlock
    {
        public TextSegment DataSource { get { return (TextSegment)GetValue(DataSourceProperty); } set { SetValue(DataSourceProperty, value); } }
        public static readonly DependencyProperty DataSourceProperty = DependencyProperty.Register("DataSource", typeof(TextSegment), typeof(FindResultPresenter), new FrameworkPropertyMetadata(OnDataSourceChanged));
        private static void OnDataSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
            FindResultPresenter sender = (FindResultPresenter)d;
            TextSegment value = e.NewValue as TextSegment;
            sender.InitContent(value);
        }
        private Run[] _inlines;
        public FindResultPresenter() {
            // Run 1 is the bold middle run, and the three runs are added to Inlines in fixed order
            // only here.
            _inlines = new Run[3];
            for (int i = 0; i < _inlines.Length; i++) {
                _inlines[i] = new Run();
            }
            _inlines[1].FontWeight = FontWeight.FromOpenTypeWeight(700);
            Inlines.AddRange(_inlines);
        }
        private void InitContent(TextSegment data) {
            // For example, Text "axis speed" with SegmentPos 5 and SegmentLength 5 gives "axis ",
            // then bold "speed", then an empty tail; a null segment or a zero length shows the
            // whole text unbolded.
            if (data != null && data.SegmentLength > 0) {
                _inlines[0].Text = data.Text.Substring(0, data.SegmentPos);
                _inlines[1].Text = data.Text.Substring(data.SegmentPos, data.SegmentLength);
                _inlines[2].Text = data.Text.Substring(data.SegmentPos + data.SegmentLength);
            } else {
                _inlines[0].Text = string.Empty;
                _inlines[1].Text = string.Empty;
                _inlines[2].Text = data != null ? data.Text : string.Empty;
            }
        }
    }
}
