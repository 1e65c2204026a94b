/*
 * Handler shape that receives one ProgramStateEvent and no sender argument.
 */
namespace Jalvador.SharedLibrary
{
    public delegate void ProgramStateChangedHandler(ProgramStateEvent e);
}
