using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using Jalvador.MotionPerfect.LocalResources;

namespace Jalvador.MotionPerfect
{
    /// <summary>
    /// Content of the message shown when a fatal exception ends a controller window's dispatcher
    /// loop: the message and a link that opens the application log (AppLog).
    /// </summary>
    public class AppProblemContent : UserControl
    {
        public AppProblemContent()
        {
            var link = new Hyperlink(new Run(StringTable.StrAppProblemContentLink)) { ToolTip = StringTable.ttAppProblemContentLink };
            link.Click += (s, e) =>
            {
                if (File.Exists(AppLog.FileName))
                    Process.Start(AppLog.FileName);
            };
            var panel = new StackPanel();
            panel.Children.Add(new TextBlock { Text = StringTable.StrAppProblemContentMsg, TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 0, 0, 6) });
            panel.Children.Add(new TextBlock(link));
            Content = panel;
        }
    }
}
