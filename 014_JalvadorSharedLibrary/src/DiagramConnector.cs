using System;
using System.Windows;
using System.Windows.Media.Animation;

namespace Jalvador.SharedLibrary
{
    // Stores important information about a connector.
    public class DiagramConnector
    {
        // General constructor.
        public DiagramConnector(IDiagramModuleView moduleView, string name, Point offset)
        {
            if (moduleView == null)
            {
                // The parameter is reported as "module" although it is named moduleView; a null
                // view is rejected so ModuleView is never null.
                throw new ArgumentNullException("module");
            }

            ModuleView = moduleView;
            Name = name;
            // Name and Offset are not checked; Offset is relative to the module view, not the
            // diagram.
            Offset = offset;
        }

        // Returns this connector's Diagram Module.
        public IDiagramModuleView ModuleView { get; private set; }

        // Returns or sets this connector's name.
        public string Name { get; set; }

        // Returns or sets the relative position of this connector reference point.
        public Point Offset { get; set; }

        // Returns the connector reference point in the coordinates of the given visual.
        public Point GetOffsetToVisual(System.Windows.Media.Visual visual)
        {
            return ModuleView.TransformToVisual(visual, Offset);
        }
    }
}
