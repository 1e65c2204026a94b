using System;
using System.Windows;

namespace Jalvador.PlugIns.IECProjectProvider
{
    /// <summary>
    /// The one toolbox content the FBD and LD editors share: the function blocks of the project
    /// whose editor was created last (K5ControlBase activates it for its project).
    /// </summary>
    public static class DefaultToolBoxContent
    {
        private static IECToolboxContent _instance;

        public static IECToolboxContent Instance
        {
            get
            {
                if (_instance == null)
                    _instance = new IECToolboxContent();
                return _instance;
            }
        }

        public static UIElement Content
        {
            get { return Instance.Content; }
        }
    }
}
