/*
 * A one-way binding converter that builds tooltip text for an IWorkHistoryEntry. It writes a title
 * line through a localized format string, then a connection line, appending the user's connection
 * description in parentheses when one is present.
 */
using Jalvador.SharedLibrary.Properties;
using System;
using System.Windows;
using System.Windows.Data;

namespace Jalvador.SharedLibrary.UI
{
    public class ProjectInfo2ToolTipConverter : IValueConverter
    {
        #region IValueConverter Members

        object IValueConverter.Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (!(value is IWorkHistoryEntry))
            {
                // UnsetValue makes the binding use its fallback or default value for anything that
                // is not an entry.
                return DependencyProperty.UnsetValue;
            }
            IWorkHistoryEntry projectInfo = value as IWorkHistoryEntry;

            System.Text.StringBuilder tipBuilder = new System.Text.StringBuilder(512);
            tipBuilder.AppendFormat(Localizable.MsgProjectX, projectInfo.Title);

            // A newline starts the second line and a tab separates label from value, giving for
            // example "label:<tab>desc" or "label:<tab>desc (user)".
            if (string.IsNullOrEmpty(projectInfo.ConnectionUserDescription))
            {
                tipBuilder.AppendFormat("\n{0}:\t{1}", Localizable.MsgConnection, projectInfo.ConnectionDescription);
            }
            else
            {
                tipBuilder.AppendFormat("\n{0}:\t{1} ({2})", Localizable.MsgConnection, projectInfo.ConnectionDescription, projectInfo.ConnectionUserDescription);
            }

            return tipBuilder.ToString();
        }

        object IValueConverter.ConvertBack(object value, Type targetType, object parameter,
           System.Globalization.CultureInfo culture)
        {
            // DoNothing leaves the bound source untouched.
            return Binding.DoNothing;
        }

        #endregion
    }
}
