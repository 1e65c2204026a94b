/*
 * A StackPanel that shows an icon next to a message. Both values are forwarded to named parts from
 * its XAML; EditableCell uses one as its error tooltip content.
 */
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows;

namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// Interaction logic for IconAndMessage.xaml
    /// </summary>
    public partial class IconAndMessage : StackPanel
    {
        /// <summary>
        /// Returns null, and ignores writes, while the __Content part does not exist.
        /// </summary>
        public object Content
        {
            get
            {
                return __Content == null ? null : __Content.Content;
            }
            set
            {
                if (__Content != null)
                    __Content.Content = value;
            }
        }
        public ImageSource Image
        {
            get
            {
                return __Image == null ? null : __Image.Source;
            }
            set
            {
                if (__Image != null)
                    __Image.Source = value;
            }
        }

        public IconAndMessage()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Chains to this() so that InitializeComponent has created the named parts before image
        /// and message are assigned.
        /// </summary>
        public IconAndMessage(ImageSource image, object message)
            : this()
        {
            this.Content = message;
            this.Image = image;
        }
    }
}
