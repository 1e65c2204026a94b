/*
 * Picks a Style for command entries using the same tests as the template selector: checkable, then
 * with an image, then without one. When the container's DataContext is not a command, it returns
 * no style. In that case, if the item is a ControlCommandContainer and the container is a
 * MenuItem, it turns that menu item into a submenu. The submenu's header is the container's name,
 * its items are the container's entries, and this same selector styles those entries. The three
 * styles are supplied through the properties.
 */
using System.Windows;
using System.Windows.Controls;
using Jalvador.PlugIns.IECProjectProvider.Controls;
using Jalvador.PlugIns.IECProjectProvider.IEC61331;

namespace Jalvador.PlugIns.IECProjectProvider.Windows
{
    public class WindowStyleSelector : StyleSelector
    {
        private Style _normalTemplate;
        private Style _checkedTemplate;
        private Style _normalTemplateNoImg;

        public Style NormalTemplate
        {
            get { return _normalTemplate; }
            set { _normalTemplate = value; }
        }

        public Style CheckedTemplate
        {
            get { return _checkedTemplate; }
            set { _checkedTemplate = value; }
        }

        public Style NormalTemplateNoImg
        {
            get { return _normalTemplateNoImg; }
            set { _normalTemplateNoImg = value; }
        }


        public override Style SelectStyle(object item, DependencyObject container)
        {
            FrameworkElement elemnt = container as FrameworkElement;
            if (elemnt == null)
                return base.SelectStyle(item, container);
            IControlCommand command = elemnt.DataContext as IControlCommand;
            if (command == null)
            {
                ControlCommandContainer commandContainer = item as ControlCommandContainer;
                if (commandContainer != null)
                {
                    MenuItem menu = container as MenuItem;
                    if (menu != null)
                    {
                        menu.Header = commandContainer.Name;
                        // Reusing this selector lets nested containers become submenus in turn, at
                        // any depth.
                        menu.ItemContainerStyleSelector = this;
                        menu.ItemsSource = commandContainer;

                    }
                }
                // Null leaves the item's default style, both for submenus set up here and for any
                // other entry without a command.
                return null; //no special style
            }

            if (command.IsCheckable)
                return _checkedTemplate;

            if (command.ImageUri != null)
                return _normalTemplate;
            else
                return _normalTemplateNoImg;
        }
    }
}
