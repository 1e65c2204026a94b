/*
 * Callback shape that passes a main window together with a flag named opened.
 */
namespace Jalvador.SharedLibrary
{
    public delegate void MainWindowOpenDelegate(IMainWindow mw, bool opened);
}
