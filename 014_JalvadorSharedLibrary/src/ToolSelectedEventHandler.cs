/*
 * Handler shape that passes a sender and the toolbox component that was selected.
 */
namespace Jalvador.SharedLibrary
{
    public delegate void ToolSelectedEventHandler(object sender, IToolBoxComponent component );
}
