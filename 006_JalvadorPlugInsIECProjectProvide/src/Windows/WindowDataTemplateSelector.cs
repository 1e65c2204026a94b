/*
 * Picks a DataTemplate for command entries by looking at the DataContext of the container, not at
 * the item passed in. The container must be a FrameworkElement, or no template is returned. A
 * DataContext that is not an IControlCommand gets the separator template. Otherwise checkable
 * commands win over image ones, and commands without an image get the plain template. The four
 * templates are supplied through the properties, usually from XAML.
 */
using System.Windows;
using System.Windows.Controls;
using Jalvador.PlugIns.IECProjectProvider.Controls;
using Jalvador.PlugIns.IECProjectProvider.IEC61331;

namespace Jalvador.PlugIns.IECProjectProvider.Windows
{
    public class WindowDataTemplateSelector : DataTemplateSelector
    {
        private DataTemplate _separatorTemplate;
        private DataTemplate _normalTemplate;
        private DataTemplate _checkedTemplate;               
        private DataTemplate _normalTemplateNoImg;

        public DataTemplate NormalTemplate
        {
            get { return _normalTemplate; }
            set { _normalTemplate = value; }
        }

        public DataTemplate CheckedTemplate
        {
            get { return _checkedTemplate; }
            set { _checkedTemplate = value; }
        }

        public DataTemplate NormalTemplateNoImg
        {
            get { return _normalTemplateNoImg; }
            set { _normalTemplateNoImg = value; }
        }

        public DataTemplate SeparatorTemplate
        {
            get { return _separatorTemplate; }
            set { _separatorTemplate = value; }
        }
        

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {          
            FrameworkElement elemnt = container as FrameworkElement;
            if (elemnt == null)
                return null;

            // Any DataContext that is not a command, including null, is treated as a separator.
            IControlCommand command = elemnt.DataContext as IControlCommand;
            if (command == null)
            {
                return _separatorTemplate;                
            }

            // Checked first, so a checkable command with an image still gets the checked template.
            if (command.IsCheckable)
                return _checkedTemplate;

            if (command.ImageUri != null)
                return _normalTemplate;
            else
                return _normalTemplateNoImg;
        }

    }
}
